/*
 * Drives the music editor's synth and note playback on the engine thread, reaching its private
 * OPL, note window and play state through reflection. Render pulls whole buffers from the OPL and
 * keeps one 16-bit sample out of every four bytes, and Frequency turns those samples into a pitch
 * by counting sign changes, so pitch, fading and silence can be checked as numbers. Each test
 * opens a new MusicEditor with Engine.Open, which runs two frames before the test touches it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElfedoraEngine;
using Xunit;

[Collection("engine")]
public class MusicEditorTests
{
    private static T Private<T>(object pOwner, string pName)
    {
        return (T)pOwner.GetType().GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pOwner);
    }

    /// <summary>
    /// The left channel of the next pBuffers buffers the synth fills.
    /// </summary>
    private static List<short> Render(OPL pOpl, int pBuffers)
    {
        List<short> samples = new List<short>();
        for (int b = 0; b < pBuffers; b++)
        {
            pOpl.OnSoundDataRequested();
            // The first two bytes of each four-byte frame are read as one 16-bit sample.
            for (int i = 0; i < pOpl.buffer.Length; i += 4)
                samples.Add(BitConverter.ToInt16(pOpl.buffer, i));
        }
        return samples;
    }

    private static double Frequency(List<short> pSamples)
    {
        // A sine crosses zero twice a cycle, so cycles are half the sign changes over the seconds
        // spanned at 44100 samples a second: 10 changes in 441 samples give 5 / 0.01 = 500.
        int changes = Enumerable.Range(1, pSamples.Count - 1).Count(i => (pSamples[i - 1] < 0) != (pSamples[i] < 0));
        return changes / 2.0 / (pSamples.Count / 44100.0);
    }

    [Fact]
    public void AHeldKeySoundsAtItsPitchAndFadesAfterRelease()
    {
        MusicEditor editor = Engine.Open<MusicEditor>();
        Engine.Do(() =>
        {
            OPL opl = Private<OPL>(editor, "_opl");
            // Without the two modulators the carrier is a plain sine at the key's pitch.
            opl.operators[0].parameters[4].value = 0;
            opl.operators[1].parameters[4].value = 0;
            editor.NoteOn(12);
            Render(opl, 10);
            // After 10 buffers are dropped, key 12 must sound at twice the reference within 1
            // percent and key 7 at 2^(7/12) times it, a twelfth of an octave a key.
            Assert.InRange(Frequency(Render(opl, 50)), 252.363 * 2 * 0.99, 252.363 * 2 * 1.01);
            editor.NoteOff(12);
            editor.NoteOn(7);
            Render(opl, 10);
            List<short> held = Render(opl, 50);
            Assert.InRange(Frequency(held), 252.363 * Math.Pow(2, 7 / 12.0) * 0.99, 252.363 * Math.Pow(2, 7 / 12.0) * 1.01);
            editor.NoteOff(7);
            Render(opl, 60);
            // After 60 buffers of release, the loudest of the next 5 must be under a twentieth of
            // the held note's peak.
            Assert.True(Render(opl, 5).Max(s => Math.Abs((int)s)) < held.Max(s => Math.Abs((int)s)) / 20);
        });
    }

    [Fact]
    public void AnEnvelopeKnobAtItsBottomIsInstantAndTheSynthKeepsSounding()
    {
        MusicEditor editor = Engine.Open<MusicEditor>();
        Engine.Do(() =>
        {
            OPL opl = Private<OPL>(editor, "_opl");
            List<OPLParameter> carrier = opl.operators[2].parameters;
            // Attack, Decay, Sustain and Release: Attack at 0, then Release at 0, then Decay at
            // 0 under a full Sustain, each followed by a note at the default knobs.
            float[] defaults = carrier.Take(4).Select(p => p.value).ToArray();
            foreach (float[] knobs in new[] { new[] { 0f, 0.2f, 0.9f, 0.1f }, new[] { 0.1f, 0.2f, 0.9f, 0f }, new[] { 0.1f, 0f, 1f, 0.1f } })
            {
                for (int k = 0; k < 4; k++)
                    carrier[k].value = knobs[k];
                editor.NoteOn(12);
                Render(opl, 10);
                Assert.DoesNotContain(opl.floatBuffer, float.IsNaN);
                editor.NoteOff(12);
                List<short> released = Render(opl, 1);
                Assert.DoesNotContain(opl.floatBuffer, float.IsNaN);
                // Only the second case has Release at 0; there the first buffer after NoteOff must
                // stay under 300 once its first 50 samples have passed.
                if (knobs[3] == 0f)
                    Assert.True(released.Skip(50).Max(s => Math.Abs((int)s)) < 300);
                Render(opl, 20);
                for (int k = 0; k < 4; k++)
                    carrier[k].value = defaults[k];
                editor.NoteOn(12);
                // With the defaults back, a new note must pass 3000 within 5 buffers, so the
                // extreme setting left the synth sounding; 40 buffers of release follow before the
                // next case.
                Assert.True(Render(opl, 5).Max(s => Math.Abs((int)s)) > 3000);
                editor.NoteOff(12);
                Render(opl, 40);
            }
        });
    }

    [Fact]
    public void PlaybackSwitchesNotesOnAndOffAtTheirPositions()
    {
        MusicEditor editor = Engine.Open<MusicEditor>();
        Note note = new Note { position = new Vec2(56, 0), endPosition = new Vec2(56, 0), startKey = 47 };
        Engine.Do(() => editor.notes["1"].Add(note));
        Engine.Press(Keys.Space);
        Engine.Do(() =>
        {
            NotesViewport notes = Private<NotesViewport>(editor, "_notesWindow");
            // After the Space press the play position goes back to 0 and the note's oplNote is
            // cleared, so the count starts at a known sample.
            typeof(NotesViewport).GetField("_playPosition", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(notes, 0UL);
            note.oplNote = null;
            // 56 px a second: the note's cell runs from 1 s to 63/56 s.
            for (int i = 0; i < 44000; i++)
                notes.ProcessSample();
            Assert.Null(note.oplNote);
            for (int i = 0; i < 200; i++)
                notes.ProcessSample();
            Assert.NotNull(note.oplNote);
            Assert.Equal(47, note.oplNote.key);
            for (int i = 0; i < 5500; i++)
                notes.ProcessSample();
            Assert.Null(note.oplNote);
        });
        Engine.Press(Keys.Space);
    }

    [Fact]
    public void ALayerWithNoNoteListYetIsPassedOverInEditingAndPlayback()
    {
        MusicEditor editor = Engine.Open<MusicEditor>();
        // Layer 2 has no list in notes; it is selected for two frames of editing, then one sample
        // is processed with _playing forced on, and since Engine.Do rethrows, the test passes only
        // if neither step throws.
        Engine.Do(() => { editor._layers.Add("2"); editor._selectedLayer = 1; Mouse.position = new Vec2(150, 80); });
        try
        {
            Engine.Frames(2);
            Engine.Do(() =>
            {
                NotesViewport notes = Private<NotesViewport>(editor, "_notesWindow");
                typeof(NotesViewport).GetField("_playing", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(notes, true);
                notes.ProcessSample();
                typeof(NotesViewport).GetField("_playing", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(notes, false);
            });
        }
        finally
        {
            Engine.Do(() => { editor._layers.Remove("2"); editor._selectedLayer = 0; });
        }
    }

    [Fact]
    public void ASavedSongLoadsBackWithTheSameNotes()
    {
        MusicEditor editor = Engine.Open<MusicEditor>();
        string path = Path.Combine(Path.GetTempPath(), "song_" + Guid.NewGuid().ToString("N") + ".elfsong");
        Engine.Do(() =>
        {
            editor.AddNote(new Note { position = new Vec2(7, 14), endPosition = new Vec2(21, 28), startKey = 45 });
            editor.AddNote(new Note { position = new Vec2(35, 0), endPosition = new Vec2(35, 0), startKey = 47 });
            // Save returns the data for the path and File.Save writes it; ClearProject must empty
            // layer 1 before Load fills it again in the same order.
            File.Save(editor.Save(path), path);
            editor.ClearProject();
            Assert.Empty(editor.notes["1"]);
            editor.Load(path);
            System.IO.File.Delete(path);
            Assert.Equal(new[] { new Vec2(7, 14), new Vec2(35, 0) }, editor.notes["1"].Select(n => n.position));
            Assert.Equal(new[] { new Vec2(21, 28), new Vec2(35, 0) }, editor.notes["1"].Select(n => n.endPosition));
            Assert.Equal(new[] { 45, 47 }, editor.notes["1"].Select(n => n.startKey));
        });
    }

    [Fact]
    public void ADragMovesAKnobOrSliderByThePointersMoveSinceTheLastDraw()
    {
        MusicEditor editor = Engine.Open<MusicEditor>();
        List<OPLParameter> carrier = Engine.Get(() => Private<OPL>(editor, "_opl").operators[0].parameters);
        // The first operator's Attack knob, then its Volume slider (grabbed above its knob).
        foreach ((int parameter, Vec2 at, float moveDown, float expected) in new[] { (0, new Vec2(9, 75), -50f, 0.75f), (4, new Vec2(58, 60), 26f, 0.24f) })
        {
            Engine.Do(() => { carrier[parameter].value = parameter == 0 ? 0.25f : 0.5f; Mouse.position = at; });
            // Click runs one frame with the button Pressed, then sets it back to None, so the drag
            // holds it Down again by hand.
            Engine.Click(InputState.Pressed);
            Vec2 grab = Engine.mouse.mousePos;
            // The move is seen by the first of three updates before the next draw.
            Engine.mouse.left = InputState.Down;
            Engine.mouse.next = grab + new Vec2(0, moveDown);
            Engine.Updates(2);
            Engine.Frames(1);
            Assert.Equal(expected, Engine.Get(() => carrier[parameter].value), 3);
            // The pointer is back at the grab point afterwards, so the later updates see no
            // further move.
            Assert.Equal(grab, Engine.mouse.mousePos);
            Engine.Click(InputState.Released);
        }
    }
}
