using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galnerex.XNB
{
    public static class XNBConverter
    {
        public static void Decompile(string fileName)
        {
            using (XNBBinaryReader reader = new XNBBinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                // Check magic byte
                if (Encoding.ASCII.GetString(reader.ReadBytes(3)) != "XNB")
                    throw new XNBParseException("File is not a valid XNB file");

                byte platform = reader.ReadByte();
                if (!System.Enum.IsDefined(typeof(XNBPlatform), platform))
                    throw new XNBParseException("XNB platform invalid");

                byte formatVersion = reader.ReadByte();
                XNBFlags flagBits = (XNBFlags)reader.ReadByte();

                if (flagBits.HasFlag(XNBFlags.Compressed))
                    throw new XNBUnsupportedException("Parser does not support Compressed XNB format");

                uint fileSize = reader.ReadUInt32();

                int typeReaderCount = reader.Read7BitEncodedInt();
                List<IXNBContentReader> readers = new List<IXNBContentReader>();

                for (; typeReaderCount > 0; typeReaderCount--)
                {
                    string foundName = reader.ReadString();
                    reader.ReadInt32(); // Reader version number.. we don't really care

                    readers.Add(XNBReaders.Get(foundName));
                }

                if (reader.Read7BitEncodedInt() != 0)
                    throw new XNBUnsupportedException("Shared resources not supported");

                int primaryAssetIndex = reader.Read7BitEncodedInt();

                // The index is 1-based into the type-reader list, so index 1 selects readers[0]; 0
                // marks a null asset, in which case nothing is written and the stream must already
                // be at its end.
                if (primaryAssetIndex != 0)
                {
                    IXNBContentReader contentReader = readers[primaryAssetIndex - 1];

                    // We can now finally write the Decompiled XNB
                    using (XNBBinaryWriter writer = new XNBBinaryWriter(File.Create(Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "." + contentReader.Extension))))
                    {
                        contentReader.Decompress(reader, writer);
                    }
                }

                // Reaching here with bytes left means the content reader did not consume the whole
                // asset, or extra data followed it.
                if (reader.BaseStream.Length != reader.BaseStream.Position)
                    throw new XNBParseException("End of stream expected");
            }
        }
        public static void Compile<T>(string fileName, string outputFileName) where T : IXNBContentReader
        {
            IXNBContentReader reader = XNBReaders.Get<T>();

            using (XNBBinaryWriter writer = new XNBBinaryWriter(File.Create(outputFileName)))
            {
                // Header layout: bytes 0-2 magic, 3 platform, 4 format version, 5 flags, 6-9 total
                // file size, so the size field starts at offset 6.
                writer.Write(System.Text.Encoding.ASCII.GetBytes("XNB"));
                writer.Write((byte)'w');
                writer.Write((byte)0x05); // XNA Game 4.0
                writer.Write((byte)0x00); // Uncompressed
                // Placeholder for the file size, overwritten at the end because the length is only
                // known once the body is written.
                writer.Write(-1); // i hate this
                writer.Write7BitEncodedInt(1);
                writer.Write(XNBReaders.GetName(reader));
                writer.Write(0); // Ignore version, 

                writer.Write7BitEncodedInt(0);
                writer.Write7BitEncodedInt(1);

                using (XNBBinaryReader rawReader = new XNBBinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    reader.Compress(rawReader, writer, fileName);
                }

                // The stream length after Compress covers the whole file including the header; it
                // is truncated to int for the 4-byte size field.
                long fileSize = writer.BaseStream.Length;
                writer.BaseStream.Seek(6, SeekOrigin.Begin);

                writer.Write((int)fileSize);
            }
        }
    }
}
