/*
 * Content readers for XNB files and the registry the converter finds them in. Each reader turns
 * one content type's body between its XNB form and a plain file; the registry maps the reader name
 * written in an XNB file to its instance and back, and the build matches source files to readers
 * by extension. Sound effects are the one registered type: Compress parses a WAV's chunks into the
 * sound effect body, and Decompress rebuilds a WAV from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galnerex.XNB
{
    /// <summary>
    /// The platform byte after the magic: 'w' is XNA on Windows.
    /// </summary>
    public enum XNBPlatform : byte
    {
        Windows = (byte)'w'
    }

    [Flags]
    public enum XNBFlags : byte
    {
        Compressed = 0x80
    }

    /// <summary>
    /// Turns one content type's XNB body into its plain file (Decompress) and back (Compress).
    /// </summary>
    public interface IXNBContentReader
    {
        string Extension { get; }
        void Compress(XNBBinaryReader reader, XNBBinaryWriter writer, string fileName);
        void Decompress(XNBBinaryReader reader, XNBBinaryWriter writer);
    }

    public static class XNBReaders
    {
        /// <summary>
        /// One instance per reader name; Get&lt;T&gt; and GetName scan these entries.
        /// </summary>
        private static Dictionary<string, IXNBContentReader> _readers = new Dictionary<string, IXNBContentReader>
        {
            { "Microsoft.Xna.Framework.Content.SoundEffectReader", new SoundEffectReader() }
        };

        /// <summary>
        /// By the reader name written in a file; an assembly name after a comma is ignored.
        /// </summary>
        public static IXNBContentReader Get(string pReaderName)
        {
            IXNBContentReader reader;
            // "Name, Assembly" becomes "Name" before the lookup, which is case-sensitive.
            if (!_readers.TryGetValue(pReaderName.Split(',')[0].Trim(), out reader))
                throw new XNBUnsupportedException("No reader for " + pReaderName);
            return reader;
        }

        public static IXNBContentReader Get<T>() where T : IXNBContentReader
        {
            foreach (IXNBContentReader reader in _readers.Values)
                if (reader is T)
                    return reader;
            throw new XNBUnsupportedException("No reader of type " + typeof(T).Name);
        }

        public static string GetName(IXNBContentReader pReader)
        {
            foreach (KeyValuePair<string, IXNBContentReader> pair in _readers)
                if (pair.Value == pReader)
                    return pair.Key;
            throw new XNBUnsupportedException("Unknown reader " + pReader.GetType().Name);
        }

        /// <summary>
        /// All readers, for the content build to match files by extension.
        /// </summary>
        public static IEnumerable<IXNBContentReader> all { get { return _readers.Values; } }
    }

    /// <summary>
    /// A sound effect: the WAVEFORMATEX header and PCM data of a .wav file, then loop start,
    /// loop length and duration.
    /// </summary>
    public class SoundEffectReader : IXNBContentReader
    {
        public string Extension { get { return "wav"; } }

        public void Compress(XNBBinaryReader reader, XNBBinaryWriter writer, string fileName)
        {
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                throw new XNBParseException(fileName + " is not a RIFF file");
            // The RIFF size is skipped; the chunk loop goes by the stream length instead.
            reader.ReadInt32();
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                throw new XNBParseException(fileName + " is not a WAVE file");
            byte[] format = null, data = null;
            // A chunk header needs 8 bytes; the loop ends at the end of the stream or once both
            // chunks are found, and other chunks are read and dropped.
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length && (format == null || data == null))
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                byte[] body = reader.ReadBytes(size);
                // RIFF chunks are padded to an even size, so an odd one is followed by a pad byte
                // unless the file ends there.
                if (size % 2 == 1 && reader.BaseStream.Position < reader.BaseStream.Length)
                    reader.ReadByte();
                if (id == "fmt ")
                    format = body;
                else if (id == "data")
                    data = body;
            }
            if (format == null || data == null)
                throw new XNBParseException(fileName + " has no fmt or data chunk");
            if (format.Length < 18)
                Array.Resize(ref format, 18);
            int sampleRate = BitConverter.ToInt32(format, 4);
            int blockAlign = BitConverter.ToInt16(format, 12);
            // Frames: 1000 bytes of mono 16-bit data with block align 2 give 500.
            int samples = blockAlign > 0 ? data.Length / blockAlign : 0;

            writer.Write(format.Length);
            writer.Write(format);
            writer.Write(data.Length);
            writer.Write(data);
            // Loop start 0, loop length the whole sound.
            writer.Write(0);
            writer.Write(samples);
            // Milliseconds in 64-bit arithmetic so long sounds don't overflow: 2205 * 1000 / 22050
            // = 100.
            writer.Write(sampleRate > 0 ? (int)(samples * 1000L / sampleRate) : 0);
        }

        public void Decompress(XNBBinaryReader reader, XNBBinaryWriter writer)
        {
            byte[] format = reader.ReadBytes(reader.ReadInt32());
            byte[] data = reader.ReadBytes(reader.ReadInt32());
            reader.ReadInt32(); // loop start
            reader.ReadInt32(); // loop length
            reader.ReadInt32(); // duration

            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // "WAVE", the fmt chunk with its 8-byte header, and the data chunk with its own.
            writer.Write(4 + 8 + format.Length + 8 + data.Length);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(format.Length);
            writer.Write(format);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(data.Length);
            writer.Write(data);
        }
    }
}
