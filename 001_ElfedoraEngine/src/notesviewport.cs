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
			// Null when the base editor is not a MusicEditor; every use below assumes it is one.
			return (object)this._baseEditorType as MusicEditor;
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
	/// Rows are 7 px tall and higher rows give higher keys: y 0 gives key 47, y 7 gives 46, y -7
	/// gives 48.
	/// </summary>
	private int NoteFromY(float pY)
	{
		return 127 - Math.Round(pY / 7f) - 80;
	}

	public override void Update()
	{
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
				// Snapped to the 7 px grid. The previous preview note is released first so only
				// one key sounds while dragging.
				this._noteDragStart = Math.Snap(this.mousePosition, 7f, 7f);
				int pKey = this.NoteFromY(this._noteDragStart.y);
				this._editor.NoteOff(this._lastNoteOn);
				this._editor.NoteOn(pKey);
				this._lastNoteOn = pKey;
			}
			// Right-click removes the first note under the cursor, using an 8 by 7 hit box. The
			// loop stops right after the removal so it does not keep enumerating a changed
			// collection. A layer with no note list yet has nothing to remove.
			if (this._editor.notes.ContainsKey(this._editor._layers[this._editor._selectedLayer]))
			foreach (Note current in this._editor.notes[this._editor._layers[this._editor._selectedLayer]])
			{
				if (this.mousePosition.x > current.position.x && this.mousePosition.x < current.position.x + 8f && this.mousePosition.y > current.position.y && this.mousePosition.y < current.position.y + 7f && Mouse.right == InputState.Pressed)
				{
					this._editor.RemoveNote(current, null);
					break;
				}
			}
		}
		if (this._state == NotesViewport.NVState.DraggingNote)
		{
			Vec2 vec = Math.Snap(this.mousePosition, 7f, 7f);
			// While the cursor stays in the start column, vertical movement re-pitches the start
			// and the preview. Once the cursor leaves that column the start y is fixed, so
			// vertical movement then makes a slide.
			if (vec.x == this._noteDragStart.x)
			{
				if (this._noteDragStart.y != vec.y)
				{
					int pKey2 = this.NoteFromY(vec.y);
					this._editor.NoteOff(this._lastNoteOn);
					this._editor.NoteOn(pKey2);
					this._lastNoteOn = pKey2;
				}
				this._noteDragStart.y = vec.y;
			}
			if (Mouse.left == InputState.Released)
			{
				this._editor.NoteOff(this._lastNoteOn);
				this._state = NotesViewport.NVState.None;
				Vec2 noteDragStart = this._noteDragStart;
				// Normalized so position is always the left end and startKey comes from the left
				// end's row.
				if (vec.x < noteDragStart.x)
				{
					Vec2 vec2 = vec;
					vec = noteDragStart;
					noteDragStart = vec2;
				}
				this._editor.AddNote(new Note
				{
					position = noteDragStart,
					endPosition = vec,
					startKey = this.NoteFromY(noteDragStart.y)
				}, null);
			}
		}
		// The drawn position catches up by at most 100 samples per update and never overshoots.
		// After a rewind it jumps straight back.
		if (this._playPositionLerp < this._playPosition)
		{
			this._playPositionLerp += 100uL;
		}
		if (this._playPositionLerp > this._playPosition || this._playPosition < this._playPositionLerp)
		{
			this._playPositionLerp = this._playPosition;
		}
		base.Update();
		// Camera limits: x is at least -15, y stays within -176..579.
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

	/// <summary>
	/// Called from the audio thread once per synthesized sample. The time scale is 56 px per second
	/// at 44100 samples, so x 112 is reached after 88200 calls.
	/// </summary>
	public void ProcessSample()
	{
		if (this._playing)
		{
			this._playPosition += 1uL;
			double num = (float)this._playPosition / 44100f * 56f;
			if (this._editor.notes.ContainsKey(this._editor._layers[this._editor._selectedLayer]))
			foreach (Note current in this._editor.notes[this._editor._layers[this._editor._selectedLayer]])
			{
				// A note covers [position.x, endPosition.x + 7), so its last grid cell is
				// included.
				if ((double)current.position.x <= num && current.endPosition.x + 7f > (float)num)
				{
					if (current.oplNote == null)
					{
						this._editor.NoteOn(current);
					}
					else
					{
						int startKey = current.startKey;
						int num2 = this.NoteFromY(current.endPosition.y);
						// Fraction of the note already played. The pitch slides linearly from
						// startKey to the end row's key: start 40, end 44, halfway gives offset 2.
						double num3 = (num - (double)current.position.x) / (double)(current.endPosition.x + 7f - current.position.x);
						current.oplNote.pitchOffset = (float)(num3 * (double)(num2 - startKey));
					}
				}
				else if ((double)(current.endPosition.x + 7f) <= num && current.oplNote != null)
				{
					this._editor.NoteOff(current);
				}
			}
		}
	}

	public override void BeginRendering()
	{
		base.BeginRendering();
		Vec2 tl = this.camera.tl;
		// Starts on a 56 px boundary one tile left and draws one extra tile, so partially visible
		// tiles are covered at any scroll offset.
		Draw.Repeating("engine/musiceditor/noteBackground", new Vec2(tl.x - tl.x % 56f - 56f, tl.y - tl.y % 56f - 56f), this._viewSize.toVec2() + new Vec2(56f, 56f), Color.White, 0f, new Vec2(0f, 0f), -5);
		Draw.Repeating("engine/musiceditor/timeOverlay", new Vec2(tl.x - tl.x % 56f - 56f, tl.y - tl.y % 56f - 56f), this._viewSize.toVec2() + new Vec2(56f, 56f), Color.White * 0.15f, 0f, new Vec2(0f, 0f), -5);
		// The selected layer may have no note list yet. Note drawing is skipped then.
		if (this._editor.notes.ContainsKey(this._editor._layers[this._editor._selectedLayer]))
		{
			foreach (Note current in this._editor.notes[this._editor._layers[this._editor._selectedLayer]])
			{
				Vec2 endPosition = current.endPosition;
				Vec2 position = current.position;
				if (endPosition.x < position.x)
				{
					Vec2 vec = endPosition;
					endPosition = position;
					position = vec;
				}
				if (endPosition.y == position.y)
				{
					Rectangle rectangle = new Rectangle(position, endPosition + new Vec2(6f, 6f) - position);
					Draw.UIBox("engine/musiceditor/musicNote", rectangle.tl, rectangle.br, true, -1);
					if (Collision.Point(this.mousePosition, rectangle))
					{
						this._hover = current;
					}
				}
				else
				{
					Draw.Sprite("engine/musiceditor/noteEdges:(3,7), f(0)", position, -1);
					position.x += 3f;
					Draw.Sprite("engine/musiceditor/noteEdges:(3,7), f(1)", endPosition + new Vec2(4f, 0f), -1);
					endPosition.x += 4f;
					Vec2 a = Vec2.Zero;
					// A slide is drawn as 32 segments of a 5-point curve that leaves and enters
					// flat, 7 px from each end. Point 0 only seeds the previous point.
					for (int i = 0; i < 32; i++)
					{
						Vec2 vec2 = Curve.Calculate((float)i / 32f, 32, new Vec2[]
						{
							position,
							position + new Vec2(7f, 0f),
							(position + endPosition) / 2f,
							endPosition + new Vec2(-7f, 0f),
							endPosition
						}) + new Vec2(0f, 3f);
						if (i > 0)
						{
							Draw.TexturedLine(Assets.Load<Tex2D>("engine/musiceditor/musicNoteLine"), a, vec2, Color.White, 1f, -1);
						}
						a = vec2;
					}
				}
			}
		}
		if (this._state == NotesViewport.NVState.DraggingNote)
		{
			Vec2 vec3 = Math.Snap(this.mousePosition, 7f, 7f);
			Vec2 noteDragStart = this._noteDragStart;
			if (vec3.x < noteDragStart.x)
			{
				Vec2 vec4 = vec3;
				vec3 = noteDragStart;
				noteDragStart = vec4;
			}
			if (vec3.y == noteDragStart.y)
			{
				Draw.UIBox("engine/musiceditor/musicNote", noteDragStart, vec3 + new Vec2(6f, 6f), true, -1);
			}
			else
			{
				Draw.Sprite("engine/musiceditor/noteEdges:(3,7), f(0)", noteDragStart, -1);
				noteDragStart.x += 3f;
				Draw.Sprite("engine/musiceditor/noteEdges:(3,7), f(1)", vec3 + new Vec2(4f, 0f), -1);
				vec3.x += 4f;
				Vec2 a2 = Vec2.Zero;
				for (int i = 0; i < 32; i++)
				{
					Vec2 vec5 = Curve.Calculate((float)i / 32f, 32, new Vec2[]
					{
						noteDragStart,
						noteDragStart + new Vec2(7f, 0f),
						(noteDragStart + vec3) / 2f,
						vec3 + new Vec2(-7f, 0f),
						vec3
					}) + new Vec2(0f, 3f);
					if (i > 0)
					{
						Draw.TexturedLine(Assets.Load<Tex2D>("engine/musiceditor/musicNoteLine"), a2, vec5, Color.White, 1f, -1);
					}
					a2 = vec5;
				}
			}
		}
		// Key bed: 128 rows of 7 px from y -168. Row r uses pattern index (r + 5) % 12. Every row
		// with index 4 gets a C label, counting down from C10.
		Vec2 vec6 = new Vec2(tl.x, -168f);
		int num = 10;
		for (int num2 = 0; num2 < 128; num2++)
		{
			int num3 = num2 + 5;
			if (MusicEditor._keyBed[num3 % 12].frame == 3)
			{
				Draw.Rect(vec6, vec6 + new Vec2(14f, 7f), new Color(87, 87, 87), 4, true, 1f);
			}
			else
			{
				Draw.Rect(vec6, vec6 + new Vec2(14f, 7f), new Color(235, 235, 235), 4, true, 1f);
			}
			if (MusicEditor._keyBed[num3 % 12].frame == 0)
			{
				Draw.Line(vec6, vec6 + new Vec2(14f, 0f), new Color(214, 214, 214), 1f, 4);
			}
			if (num3 % 12 == 4)
			{
				Draw.Text("C" + num.ToString(), vec6 + new Vec2(1f, 1f), null, 5);
				num--;
			}
			vec6.y += 7f;
		}
		Vec2 pPosition = Math.Snap(this.mousePosition, 7f, 7f);
		Draw.Rect(pPosition, pPosition + new Vec2(6f, 6f), new Color(130, 130, 130), 1, false, 1f);
		Draw.Line(tl + new Vec2(14f, 0f), tl + new Vec2(14f, 1143f), new Color(130, 130, 130), 1f, 5);
		Vec2 tl2 = tl;
		Vec2 br = tl2 + new Vec2((float)(this._viewSize.x - 13), 7f);
		Draw.Line(tl2 + new Vec2(0f, 7f), tl2 + new Vec2((float)(this._viewSize.x - 13), 7f), new Color(130, 130, 130), 1f, 0);
		Draw.Repeating("engine/musiceditor/timeBackground", new Vec2(tl2.x - tl2.x % 56f - 56f, tl2.y), br - tl2, Color.White, 0f, new Vec2(0f, 0f), 0);
		// Bar numbers every 112 px, which is 2 seconds at the playback scale.
		int num4 = 1;
		for (int num5 = 0; num5 < 32; num5++)
		{
			Draw.Text(num4.ToString(), tl2 + new Vec2(1f - this.camera.x, 1f), null, 0);
			num4++;
			tl2.x += 112f;
		}
		// Same samples-to-pixels mapping as ProcessSample.
		Vec2 vec7 = new Vec2((float)this._playPosition / 44100f * 56f, this.camera.tl.y);
		Draw.Line(vec7 + new Vec2(0f, 0f), vec7 + new Vec2(0f, 1143f), (Color)0x65DF5Du, 1f, 1);
	}
}
