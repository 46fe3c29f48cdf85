/*
 * Piano-roll pane for the music editor: notes sit on a 7-unit grid, pitch falls as y grows, and
 * only the editor's selected layer is edited and drawn. Update turns left-drags into notes through
 * AddNote, removes notes with RemoveNote and previews keys with NoteOn and NoteOff; Space toggles
 * playback. While playing, OPL calls ProcessSample once per rendered sample, which moves the
 * playhead and starts, bends and stops each note's voice as the playhead crosses it.
 * BeginRendering draws the grid, the notes, the drag preview, the key column, bar numbers and the
 * playhead.
 */
using DuckGame;
using ElfedoraEngine;
using System;
using System.Collections.Generic;

public class NotesViewport : ZoomingViewport
{
	private enum NVState
	{
		None,
		DraggingNote
	}

	private NotesViewport.NVState _state;

	public MusicEditor _editor
	{
		get
		{
			return this._baseEditorType as MusicEditor;
		}
	}

	private ulong _playPosition;

	private ulong _playPositionLerp;

	private Vec2 _noteDragStart;

	private int _lastNoteOn;

	private bool _playing;

	private Note _hover;

	private List<Note> _selection = new List<Note>();

	public NotesViewport(EditorBase pEditor, string pName, Point pPosition, Point pSize) : base(pName, pPosition, pSize, 4f, pEditor)
	{
		this.color = new Color(199, 199, 199);
	}

	/// <summary>
	/// Maps a grid y to a key as 47 minus the row index: y 0 gives 47, y -168 (row -24) gives 71,
	/// and each row further down lowers the key by one.
	/// </summary>
	private int NoteFromY(float pY)
	{
		return 127 - Math.Round(pY / 7f) - 80;
	}

	public override void Update()
	{
		// Stopping rewinds the playhead to 0 and stops every note, so each start plays from the
		// beginning.
		if (Keyboard.Pressed(Keys.Space))
		{
			this._playing = !this._playing;
			if (!this._playing)
			{
				this._playPosition = 0uL;
				this._editor.StopAllNotes();
			}
		}
		// Clicks on a dialogue or outside the window draw no notes.
		if (this._state == NotesViewport.NVState.None && this.inFocus)
		{
			if (Mouse.left == InputState.Pressed)
			{
				this._state = NotesViewport.NVState.DraggingNote;
				// The start snaps to the 7-unit cell under the mouse, and the previous preview key
				// is released before the new one sounds so previews do not pile up.
				this._noteDragStart = Math.Snap(this.mousePosition, 7f, 7f);
				int key = this.NoteFromY(this._noteDragStart.y);
				this._editor.NoteOff(this._lastNoteOn);
				this._editor.NoteOn(key);
				this._lastNoteOn = key;
			}
			// Right-click removes the first note under the cursor, using an 8 by 7 hit box. The
			// loop stops right after the removal so it does not keep enumerating a changed
			// collection. A layer with no note list yet has nothing to remove.
			if (this._editor.notes.ContainsKey(this._editor._layers[this._editor._selectedLayer]))
			foreach (Note note in this._editor.notes[this._editor._layers[this._editor._selectedLayer]])
			{
				if (this.mousePosition.x > note.position.x && this.mousePosition.x < note.position.x + 8f && this.mousePosition.y > note.position.y && this.mousePosition.y < note.position.y + 7f && Mouse.right == InputState.Pressed)
				{
					this._editor.RemoveNote(note, null);
					break;
				}
			}
		}
		if (this._state == NotesViewport.NVState.DraggingNote)
		{
			Vec2 dragEnd = Math.Snap(this.mousePosition, 7f, 7f);
			// While the mouse stays in the starting column, moving up or down moves the note's
			// start row and retunes the preview; once the mouse leaves that column the start row
			// stays fixed and the drag sets only the end cell.
			if (dragEnd.x == this._noteDragStart.x)
			{
				if (this._noteDragStart.y != dragEnd.y)
				{
					int key = this.NoteFromY(dragEnd.y);
					this._editor.NoteOff(this._lastNoteOn);
					this._editor.NoteOn(key);
					this._lastNoteOn = key;
				}
				this._noteDragStart.y = dragEnd.y;
			}
			if (Mouse.left == InputState.Released)
			{
				this._editor.NoteOff(this._lastNoteOn);
				this._state = NotesViewport.NVState.None;
				Vec2 noteDragStart = this._noteDragStart;
				// Stored notes run left to right: a leftward drag swaps the ends, and startKey is
				// read from the row of the left end.
				if (dragEnd.x < noteDragStart.x)
				{
					Vec2 swap = dragEnd;
					dragEnd = noteDragStart;
					noteDragStart = swap;
				}
				this._editor.AddNote(new Note
				{
					position = noteDragStart,
					endPosition = dragEnd,
					startKey = this.NoteFromY(noteDragStart.y)
				}, null);
			}
		}
		// _playPositionLerp climbs toward _playPosition by 100 a frame and is set equal once it
		// passes it or when the position drops, as after a stop.
		if (this._playPositionLerp < this._playPosition)
		{
			this._playPositionLerp += 100uL;
		}
		if (this._playPositionLerp > this._playPosition || this._playPosition < this._playPositionLerp)
		{
			this._playPositionLerp = this._playPosition;
		}
		// After the base update moves the camera, it is held at x of -15 or more and y between
		// -176 and 579.
		base.Update();
		if (this.camera.x < -15f)
		{
			this.camera.x = -15f;
		}
		if (this.camera.y < -176f)
		{
			this.camera.y = -176f;
		}
		if (this.camera.y > 579f)
		{
			this.camera.y = 579f;
		}
	}

	public void ProcessSample()
	{
		if (this._playing)
		{
			this._playPosition += 1uL;
			// The playhead moves 56 units, eight cells, per 44100 calls; a note sounds from its
			// left edge until the right edge of its end cell at endPosition.x + 7, and the first
			// sample inside it starts its voice while later samples only bend it.
			double playX = (float)this._playPosition / 44100f * 56f;
			if (this._editor.notes.ContainsKey(this._editor._layers[this._editor._selectedLayer]))
			foreach (Note note in this._editor.notes[this._editor._layers[this._editor._selectedLayer]])
			{
				if (note.position.x <= playX && note.endPosition.x + 7f > (float)playX)
				{
					if (note.oplNote == null)
					{
						this._editor.NoteOn(note);
					}
					else
					{
						int startKey = note.startKey;
						int endKey = this.NoteFromY(note.endPosition.y);
						// Pitch glides linearly from startKey to the key of the end row: from key
						// 40 to 44, halfway along gives a pitchOffset of 2 semitones.
						double progress = (playX - note.position.x) / (note.endPosition.x + 7f - note.position.x);
						note.oplNote.pitchOffset = (float)(progress * (endKey - startKey));
					}
				}
				else if (note.endPosition.x + 7f <= playX && note.oplNote != null)
				{
					this._editor.NoteOff(note);
				}
			}
		}
	}

	public override void BeginRendering()
	{
		base.BeginRendering();
		Vec2 tl = this.camera.tl;
		// Tiles start on the 56-unit boundary one tile left of and above the camera corner and
		// cover one tile more than the view, so the pattern stays fixed to world space while
		// scrolling; camera x 130 starts them at x 56.
		Draw.Repeating("engine/musiceditor/noteBackground", new Vec2(tl.x - tl.x % 56f - 56f, tl.y - tl.y % 56f - 56f), this._viewSize.toVec2() + new Vec2(56f, 56f), Color.White, 0f, new Vec2(0f, 0f), -5);
		Draw.Repeating("engine/musiceditor/timeOverlay", new Vec2(tl.x - tl.x % 56f - 56f, tl.y - tl.y % 56f - 56f), this._viewSize.toVec2() + new Vec2(56f, 56f), Color.White * 0.15f, 0f, new Vec2(0f, 0f), -5);
		if (this._editor.notes.ContainsKey(this._editor._layers[this._editor._selectedLayer]))
		{
			foreach (Note note in this._editor.notes[this._editor._layers[this._editor._selectedLayer]])
			{
				Vec2 endPosition = note.endPosition;
				Vec2 position = note.position;
				if (endPosition.x < position.x)
				{
					Vec2 swap = endPosition;
					endPosition = position;
					position = swap;
				}
				if (endPosition.y == position.y)
				{
					// A note on one row draws as a box from its start cell to 6 units past the end
					// cell's corner, and that box is also its hover area.
					Rectangle rectangle = new Rectangle(position, endPosition + new Vec2(6f, 6f) - position);
					Draw.UIBox("engine/musiceditor/musicNote", rectangle.tl, rectangle.br, true, -1);
					if (Collision.Point(this.mousePosition, rectangle))
					{
						this._hover = note;
					}
				}
				else
				{
					// A note that changes row draws an end cap on each side and a line of 31
					// segments through 32 points of a curve with five control points, moved 3
					// units down to the row's middle.
					Draw.Sprite("engine/musiceditor/noteEdges:(3,7), f(0)", position, -1);
					position.x += 3f;
					Draw.Sprite("engine/musiceditor/noteEdges:(3,7), f(1)", endPosition + new Vec2(4f, 0f), -1);
					endPosition.x += 4f;
					Vec2 previous = Vec2.Zero;
					for (int i = 0; i < 32; i++)
					{
						Vec2 point = Curve.Calculate(i / 32f, 32, new Vec2[]
						{
							position,
							position + new Vec2(7f, 0f),
							(position + endPosition) / 2f,
							endPosition + new Vec2(-7f, 0f),
							endPosition
						}) + new Vec2(0f, 3f);
						if (i > 0)
						{
							Draw.TexturedLine(Assets.Load<Tex2D>("engine/musiceditor/musicNoteLine"), previous, point, Color.White, 1f, -1);
						}
						previous = point;
					}
				}
			}
		}
		if (this._state == NotesViewport.NVState.DraggingNote)
		{
			Vec2 dragEnd = Math.Snap(this.mousePosition, 7f, 7f);
			Vec2 noteDragStart = this._noteDragStart;
			if (dragEnd.x < noteDragStart.x)
			{
				Vec2 swap = dragEnd;
				dragEnd = noteDragStart;
				noteDragStart = swap;
			}
			if (dragEnd.y == noteDragStart.y)
			{
				Draw.UIBox("engine/musiceditor/musicNote", noteDragStart, dragEnd + new Vec2(6f, 6f), true, -1);
			}
			else
			{
				Draw.Sprite("engine/musiceditor/noteEdges:(3,7), f(0)", noteDragStart, -1);
				noteDragStart.x += 3f;
				Draw.Sprite("engine/musiceditor/noteEdges:(3,7), f(1)", dragEnd + new Vec2(4f, 0f), -1);
				dragEnd.x += 4f;
				Vec2 previous = Vec2.Zero;
				for (int i = 0; i < 32; i++)
				{
					Vec2 point = Curve.Calculate(i / 32f, 32, new Vec2[]
					{
						noteDragStart,
						noteDragStart + new Vec2(7f, 0f),
						(noteDragStart + dragEnd) / 2f,
						dragEnd + new Vec2(-7f, 0f),
						dragEnd
					}) + new Vec2(0f, 3f);
					if (i > 0)
					{
						Draw.TexturedLine(Assets.Load<Tex2D>("engine/musiceditor/musicNoteLine"), previous, point, Color.White, 1f, -1);
					}
					previous = point;
				}
			}
		}
		// The key column has 128 rows of 7 units from y -168; each row's key-bed frame picks a
		// dark or light fill and a top line, and every twelfth row is labelled C with an octave
		// counting down from 10.
		Vec2 rowPosition = new Vec2(tl.x, -168f);
		int octave = 10;
		for (int row = 0; row < 128; row++)
		{
			int keyIndex = row + 5;
			if (MusicEditor._keyBed[keyIndex % 12].frame == 3)
			{
				Draw.Rect(rowPosition, rowPosition + new Vec2(14f, 7f), new Color(87, 87, 87), 4, true, 1f);
			}
			else
			{
				Draw.Rect(rowPosition, rowPosition + new Vec2(14f, 7f), new Color(235, 235, 235), 4, true, 1f);
			}
			if (MusicEditor._keyBed[keyIndex % 12].frame == 0)
			{
				Draw.Line(rowPosition, rowPosition + new Vec2(14f, 0f), new Color(214, 214, 214), 1f, 4);
			}
			if (keyIndex % 12 == 4)
			{
				Draw.Text("C" + octave.ToString(), rowPosition + new Vec2(1f, 1f), null, 5);
				octave--;
			}
			rowPosition.y += 7f;
		}
		Vec2 cursorCell = Math.Snap(this.mousePosition, 7f, 7f);
		Draw.Rect(cursorCell, cursorCell + new Vec2(6f, 6f), new Color(130, 130, 130), 1, false, 1f);
		Draw.Line(tl + new Vec2(14f, 0f), tl + new Vec2(14f, 1143f), new Color(130, 130, 130), 1f, 5);
		Vec2 barPosition = tl;
		Vec2 br = barPosition + new Vec2(this._viewSize.x - 13, 7f);
		Draw.Line(barPosition + new Vec2(0f, 7f), barPosition + new Vec2(this._viewSize.x - 13, 7f), new Color(130, 130, 130), 1f, 0);
		Draw.Repeating("engine/musiceditor/timeBackground", new Vec2(barPosition.x - barPosition.x % 56f - 56f, barPosition.y), br - barPosition, Color.White, 0f, new Vec2(0f, 0f), 0);
		int bar = 1;
		// 32 bar numbers are placed 112 units apart, which is two background tiles per bar.
		for (int i = 0; i < 32; i++)
		{
			Draw.Text(bar.ToString(), barPosition + new Vec2(1f - this.camera.x, 1f), null, 0);
			bar++;
			barPosition.x += 112f;
		}
		// Uses the same scale as ProcessSample, so the line marks where notes are being triggered.
		Vec2 playhead = new Vec2((float)this._playPosition / 44100f * 56f, this.camera.tl.y);
		Draw.Line(playhead + new Vec2(0f, 0f), playhead + new Vec2(0f, 1143f), (Color)0x65DF5Du, 1f, 1);
	}
}
