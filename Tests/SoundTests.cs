/*
 * Tests of music playback and of the content build for sounds, run inside the engine. The music
 * test decodes an Ogg file itself, plays it as a song, then requests buffer after buffer from the
 * music's dynamic sound through reflection and compares the submitted left-channel samples with
 * the decoded ones. The build test puts a WAV into the art folder, runs the build mode and loads
 * the resulting XNB through the content manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one at a time, which these need since they share the engine
/// and the music's static stream.
/// </summary>
[Collection("engine")]
public class SoundTests
{
    private static DynamicSound Stream()
    {
        // Music keeps its stream in a private static field, so reflection is the only way to reach
        // it.
        return (DynamicSound)typeof(Music).GetField("_stream", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    private static short[] Left(byte[] pBuffer)
    {
        // Each frame is four bytes, a left then a right 16-bit sample; this keeps the left one.
        return Enumerable.Range(0, pBuffer.Length / 4).Select(i => BitConverter.ToInt16(pBuffer, i * 4)).ToArray();
    }

    /// <summary>
    /// A mono file's samples, as 16-bit values.
    /// </summary>
    private static short[] Decoded(string pFile)
    {
        using (NVorbis.VorbisReader reader = new NVorbis.VorbisReader(pFile))
        {
            // Room beyond TotalSamples, so the read stops at the file's end rather than the
            // array's; count says how many came.
            float[] samples = new float[reader.TotalSamples + 4096];
            int count = reader.ReadSamples(samples, 0, samples.Length);
            // Clamped to -1..1 and scaled by 32767, the conversion the comparisons below expect
            // the player to make.
            return samples.Take(count).Select(v => (short)(Math.Max(-1f, Math.Min(1f, v)) * short.MaxValue)).ToArray();
        }
    }

    private static short[] Buffers(int pCount)
    {
        // Each request refills the same buffer, so its left channel is copied out before the next
        // one.
        return Enumerable.Range(0, pCount).SelectMany(i => { Stream().OnSoundDataRequested(); return Left(Stream().buffer); }).ToArray();
    }

    [Fact]
    public void MusicDecodesAnOggSongIntoTheSamplesItSubmits()
    {
        Engine.Do(() =>
        {
            short[] decoded = Decoded("data/tone441.ogg");
            Song song = new Song(OggSong.Load("data/tone441.ogg"), "tone");
            song.Play(false);
            Assert.Equal("tone", Music.currentSong);
            DynamicSound stream = Stream();
            stream.OnSoundDataRequested();
            short[] left = Left(stream.buffer);
            // 10 ms of a 441 Hz tone at half volume: about 4.4 cycles, so 8 or 9 sign changes.
            int changes = Enumerable.Range(1, left.Length - 1).Count(i => (left[i - 1] < 0) != (left[i] < 0));
            Assert.InRange(changes, 8, 9);
            Assert.InRange(left.Max(), 12000, 20000);
            // The right channel, at byte 2 of each frame, must equal the left.
            Assert.Equal(left, Left(stream.buffer).Select((s, i) => BitConverter.ToInt16(stream.buffer, i * 4 + 2)).ToArray());

            // Over the buffers each decoded sample comes once, in order; past its end a song that
            // does not loop gives silence, and one that loops goes on from its first sample.
            short[] submitted = left.Concat(Buffers(30)).ToArray();
            Assert.Equal(decoded, submitted.Take(decoded.Length));
            Assert.All(submitted.Skip(decoded.Length), s => Assert.Equal(0, s));
            song.Play(true);
            // Play(true) starts over from the first sample and wraps around, for 30 buffers of 441
            // frames.
            Assert.Equal(decoded.Concat(decoded).Take(30 * 441), Buffers(30));

            // Stopping a song that is not playing leaves the current one alone.
            new Song(null, "other").Stop();
            Assert.Equal("tone", Music.currentSong);
            song.Stop();
            Assert.Equal("", Music.currentSong);
        });
    }

    [Fact]
    public void BuildCompilesArtFolderWavsIntoXnbsThatTheContentManagerLoads()
    {
        string assets = Path.Combine(AppContext.BaseDirectory, "../../assets");
        string art = Path.Combine(assets, "sfx_test");
        string xnb = Path.Combine(AppContext.BaseDirectory, "Content/sfx_test/beep.xnb");
        Directory.CreateDirectory(art);
        // 2205 samples at MakeWav's default 22050 Hz make 100 ms.
        short[] samples = Enumerable.Range(0, 2205).Select(i => (short)(i % 100 * 100)).ToArray();
        System.IO.File.WriteAllBytes(Path.Combine(art, "beep.wav"), XnbConverterTests.MakeWav(samples));
        try
        {
            Engine.Do(() =>
            {
                Assembly game = Platform_Code.gameAssembly;
                WindowsMain.DoMain(new[] { "-build" }, typeof(GameSetup), "witchisl");
                // Restored so later tests see the game assembly from before the build.
                Platform_Code.gameAssembly = game;
            });
            Assert.True(System.IO.File.Exists(xnb));
            SoundData sound = Engine.Get(() => Assets.Load<SoundData>("sfx_test/beep"));
            Assert.Equal(100, (int)((SoundEffect)sound.nativeObject).Duration.TotalMilliseconds);
        }
        finally
        {
            // The tests' art folder exists only for this test; the editors would save into it.
            Directory.Delete(assets, true);
            Directory.Delete(Path.GetDirectoryName(xnb), true);
        }
    }
}
