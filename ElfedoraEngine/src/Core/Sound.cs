using System;
using System.IO;
using NVorbis;

/// <summary>
/// A playable sound; every member does nothing until a kind of sound overrides it.
/// </summary>
public class Sound
{
    protected string _name;

    public virtual float pitch { get; set; }
    public virtual float pan { get; set; }
    public virtual bool isLooped { get; set; }
    public virtual float volume { get; set; }
    public virtual SoundState state { get { return SoundState.Stopped; } }

    public virtual void Play() { }
    public virtual void Pause() { }
    public virtual void Stop() { }
    public virtual void Unpooled() { }
}

public static class SFX
{
    /// <summary>
    /// Multiplies the volume of every sound effect played.
    /// </summary>
    public static float volume { get; set; } = 1f;
}

/// <summary>
/// Plays one song at a time: the Ogg Vorbis data of a Song, decoded as it plays and streamed
/// through a DynamicSound.
/// </summary>
public static class Music
{
    private static MusicStream _stream;
    private static string _currentSong = "";

    /// <summary>
    /// The playing song's name; empty when none plays.
    /// </summary>
    public static string currentSong { get { return _currentSong; } }

    public static void Play(Song pSong, bool pLoop)
    {
        Stop();
        _stream = new MusicStream(pSong, pLoop);
        _currentSong = pSong.name;
        _stream.Play();
    }

    public static void Stop()
    {
        if (_stream != null)
        {
            _stream.Stop();
            _stream.Terminate();
            _stream = null;
        }
        _currentSong = "";
    }

    /// <summary>
    /// Fills each buffer the platform asks for with the next decoded samples, as 16-bit stereo at
    /// 44100 Hz; at the end it starts again when looping, else it gives silence.
    /// </summary>
    internal class MusicStream : DynamicSound
    {
        private const int OutputRate = 44100;
        private byte[] _data;
        private VorbisReader _reader;
        private bool _loop;
        private float[] _decoded = new float[0];
        // The decoded frames not used yet, at the start of _decoded, and where in them the next
        // buffer starts.
        private int _kept;
        private double _position;

        public MusicStream(Song pSong, bool pLoop) : base(pSong.name, 1f, 0f, 0f, pLoop)
        {
            _data = pSong.data.ToArray();
            _loop = pLoop;
            _reader = new VorbisReader(new MemoryStream(_data), true);
        }

        public override void OnSoundDataRequested()
        {
            if (buffer == null)
                return;
            int frames = buffer.Length / 4;
            int channels = _reader.Channels;
            double step = (double)_reader.SampleRate / OutputRate;
            int needed = (int)(_position + frames * step) + 1;
            if (_decoded.Length < needed * channels)
                Array.Resize(ref _decoded, needed * channels);
            while (_kept < needed)
            {
                int got = _reader.ReadSamples(_decoded, _kept * channels, (needed - _kept) * channels) / channels;
                if (got > 0)
                {
                    _kept += got;
                    continue;
                }
                if (!_loop)
                    break;
                // A new reader: after a seek back to 0, NVorbis can decode fewer frames than the
                // file holds.
                _reader = new VorbisReader(new MemoryStream(_data), true);
            }
            for (int i = 0; i < frames; i++)
            {
                int source = (int)(_position + i * step);
                for (int c = 0; c < 2; c++)
                {
                    float v = source < _kept ? _decoded[source * channels + System.Math.Min(c, channels - 1)] : 0f;
                    short s = (short)(System.Math.Max(-1f, System.Math.Min(1f, v)) * short.MaxValue);
                    buffer[i * 4 + c * 2] = (byte)s;
                    buffer[i * 4 + c * 2 + 1] = (byte)(s >> 8);
                }
            }
            // The frames used are dropped and the rest kept for the next buffer.
            _position += frames * step;
            int used = (int)_position;
            _position -= used;
            _kept = System.Math.Max(0, _kept - used);
            Array.Copy(_decoded, used * channels, _decoded, 0, _kept * channels);
            SubmitBuffer(buffer, 0, buffer.Length);
        }
    }
}

/// <summary>
/// The content build (-build) and the loading of DLLs that sit beside the executable.
/// </summary>
public static class Platform_ContentBuilder
{
    /// <summary>
    /// Loads every DLL beside the executable that is not loaded yet; one that cannot load is
    /// skipped.
    /// </summary>
    public static void LoadDLLs()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        foreach (string dll in Directory.GetFiles(dir, "*.dll"))
        {
            string name = Path.GetFileNameWithoutExtension(dll);
            if (Array.Exists(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == name))
                continue;
            try
            {
                System.Reflection.Assembly.LoadFrom(dll);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Compiles each file under the art folder that an XNB reader handles into the matching .xnb
    /// under Content/.
    /// </summary>
    public static void InitiateBuild(string[] pArgs)
    {
        File.System_Startup();
        string art = File.gameDirectory + "../../assets/";
        string content = File.gameDirectory + "Content/";
        foreach (Galnerex.XNB.IXNBContentReader reader in Galnerex.XNB.XNBReaders.all)
        {
            foreach (string source in Directory.GetFiles(art, "*." + reader.Extension, SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(art, source);
                string target = Path.Combine(content, Path.ChangeExtension(relative, ".xnb"));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                typeof(Galnerex.XNB.XNBConverter).GetMethod("Compile").MakeGenericMethod(reader.GetType()).Invoke(null, new object[] { source, target });
                Console.Log("Built " + relative + " into " + Path.ChangeExtension(relative, ".xnb"), ConsoleSection.Content);
            }
        }
    }
}
