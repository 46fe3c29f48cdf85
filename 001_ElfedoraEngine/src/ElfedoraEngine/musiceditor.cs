using System;
using System.Collections.Generic;

namespace ElfedoraEngine
{
	public class MusicEditor : EditorBase
	{
		public Dictionary<string, List<Note>> notes = new Dictionary<string, List<Note>>();
		public List<string> _layers = new List<string> { "1" };
		private Sprite _sprite = new Sprite("notexture");
		private Sprite _keys = new Sprite("engine/musiceditor/pianoKeys", 12, 24);
		private Font _editorFont = new Font("engine/musiceditor/musiceditor_4");
		/// <summary>
		/// Chromatic order. Update numbers these from -12, so Z..M sound the octave below the
		/// on-screen keys and Q..P match _keyBed[0..16].
		/// </summary>
		private List<Keys> _playKeys = new List<Keys>
		{
			Keys.Z,
			Keys.S,
			Keys.X,
			Keys.D,
			Keys.C,
			Keys.V,
			Keys.G,
			Keys.B,
			Keys.H,
			Keys.N,
			Keys.J,
			Keys.M,
			Keys.Q,
			Keys.Num2,
			Keys.W,
			Keys.Num3,
			Keys.E,
			Keys.R,
			Keys.Num5,
			Keys.T,
			Keys.Num6,
			Keys.Y,
			Keys.Num7,
			Keys.U,
			Keys.I,
			Keys.Num9,
			Keys.O,
			Keys.Num0,
			Keys.P
		};
		private static Sprite _sliderKnobSprite = new Sprite("engine/musiceditor/sliderKnob");
		private static Sprite _knobSprite = new Sprite("engine/musiceditor/knob", 11, 10);
		/// <summary>
		/// Each int becomes a new PianoKey, so entries are distinct and IndexOf(_keyBed[i]) is i.
		/// Frame 3 keys use the top hit strip and are drawn in front; pressed adds 4 to the frame.
		/// </summary>
		public static List<PianoKey> _keyBed = new List<PianoKey>
		{
			0,
			3,
			1,
			3,
			2,
			0,
			3,
			1,
			3,
			1,
			3,
			2,
			0,
			3,
			1,
			3,
			2,
			0,
			3,
			1,
			3,
			1,
			3,
			2,
			0,
			3,
			1,
			3,
			2
		};
		public int _selectedLayer;
		private NotesViewport _notesWindow;
		private OPL _opl;
		private float pos;
		private OPLParameter _grab;
		private Vec2 _mouseGrabPosition;
		private bool _controlHover;
		private Vec2 _grabPositionScreen = Vec2.Zero;

		public override string fileExtension => "elfsong";

		// The editors' screen: its viewports take the UI as a quarter of the window's pixels.
		protected override Resolution resolution => new Resolution(new Point(320, 200), 4f, true);

		public override void Load(string pPath)
		{
			Load((DataChunk)File.Load<ElfSongData>(pPath));
		}

		/// <summary>
		/// Each layer's notes go into the song as a list of chunks, one a note.
		/// </summary>
		public override DataChunk Save(string pSaveName, bool pBackup = false)
		{
			ElfSongData data = new ElfSongData();
			data.SetPath(pSaveName);
			data.AddProperty("layers", new List<string>(_layers));
			foreach (string layer in _layers)
			{
				List<DataChunk> layerNotes = new List<DataChunk>();
				foreach (Note note in notes[layer])
				{
					DataChunk chunk = new DataChunk();
					chunk.AddProperty("position", note.position);
					chunk.AddProperty("endPosition", note.endPosition);
					chunk.AddProperty("length", note.length);
					chunk.AddProperty("startKey", note.startKey);
					layerNotes.Add(chunk);
				}
				data.AddProperty("notes:" + layer, layerNotes);
			}
			return data;
		}

		public override void Load(DataChunk pData)
		{
			ClearProject();
			_layers = pData.GetProperty<List<string>>("layers");
			foreach (string layer in _layers)
			{
				notes[layer] = new List<Note>();
				foreach (DataChunk chunk in pData.GetProperty<List<DataChunk>>("notes:" + layer))
				{
					notes[layer].Add(new Note
					{
						position = chunk.GetProperty<Vec2>("position"),
						endPosition = chunk.GetProperty<Vec2>("endPosition"),
						length = chunk.GetProperty<float>("length"),
						startKey = chunk.GetProperty<int>("startKey")
					});
				}
			}
			_selectedLayer = 0;
		}

		public override void ClearProject()
		{
			if (_opl != null)
				StopAllNotes();
			foreach (List<Note> layerNotes in notes.Values)
				layerNotes.Clear();
		}

		public void AddNote(Note pNote, string pLayer = null)
		{
			if (pLayer == null)
			{
				pLayer = _layers[_selectedLayer];
			}
			// The action pairs this call with its inverse, RemoveNote. A layer missing from notes
			// throws KeyNotFoundException.
			currentActionList.Add(new EditorAction<Note, string>(AddNote, RemoveNote, pNote, pLayer));
			notes[pLayer].Add(pNote);
		}

		public void RemoveNote(Note pNote, string pLayer = null)
		{
			if (pLayer == null)
			{
				pLayer = _layers[_selectedLayer];
			}
			currentActionList.Add(new EditorAction<Note, string>(RemoveNote, AddNote, pNote, pLayer));
			// An absent note leaves the list unchanged, but the action is still recorded.
			notes[pLayer].Remove(pNote);
		}

		public void RemoveNotes(Vec2 pPosition, string pLayer = null)
		{
			if (pLayer == null)
			{
				pLayer = _layers[_selectedLayer];
			}
			// Matches are gathered first because RemoveNote edits the list being enumerated.
			List<Note> list = new List<Note>();
			foreach (Note item in notes[pLayer])
			{
				// Every note within 0.1 units of the position is removed, so duplicates there all
				// go.
				if ((item.position - pPosition).length < 0.1f)
				{
					list.Add(item);
				}
			}
			foreach (Note item2 in list)
			{
				RemoveNote(item2, pLayer);
			}
		}

		public static void Knob(Vec2 pPosition, OPLParameter pParameter, int pDepth)
		{
			Knob(pPosition.x, pPosition.y, pParameter, pDepth);
		}

		public static void Knob(float pX, float pY, OPLParameter pParameter, int pDepth)
		{
			// The last 4 frames are never picked. Example: value 0.5, range 0..1, 14 frames gives
			// frame 5.
			_knobSprite.frame = Math.Round(pParameter.value / (pParameter.max - pParameter.min) * (float)(_knobSprite.numFrames - 4));
			Draw.Sprite(_knobSprite, pX, pY, pDepth);
		}

		public static float knobWidth
		{
			get
			{
				return _knobSprite.width;
			}
		}

		public static float knobHeight
		{
			get
			{
				return _knobSprite.height;
			}
		}

		public override void Initialize()
		{
			// Only layer "1" exists, matching the default _layers entry.
			notes["1"] = new List<Note>();
			_opl = OPL.CreateInstance(1f);
			_notesWindow = new NotesViewport(this, "NOTES WINDOW", new Point(67, 11), new Point(1004, 568));
			_opl._notes = _notesWindow;
			_opl.Play();
			Layer.Add(_notesWindow);
			backgroundColor = (Color)0x828282u;
		}

		public void NoteOn(int pNote)
		{
			_opl.NoteOn(pNote);
		}

		public void NoteOn(Note pNote)
		{
			pNote.oplNote = _opl.NoteOn(pNote.startKey);
		}

		public void NoteOff(int pKey)
		{
			_opl.NoteOff(pKey);
		}

		public void NoteOff(Note pNote)
		{
			_opl.NoteOff(pNote.oplNote);
			pNote.oplNote = null;
		}

		public void StopAllNotes()
		{
			_opl.NotesClear();
			foreach (KeyValuePair<string, List<Note>> note in notes)
			{
				foreach (Note item in note.Value)
				{
					item.oplNote = null;
				}
			}
		}

		public override void Update()
		{
			cursor = EditorCursor.Normal;
			if (Keyboard.Pressed(Keys.Right))
			{
				pos += 5f;
			}
			// num is the note number for each play key. Only num >= 0 has a _keyBed entry to
			// highlight.
			int num = -12;
			foreach (Keys playKey in _playKeys)
			{
				if (Keyboard.Pressed(playKey))
				{
					_opl.NoteOn(num);
				}
				else if (Keyboard.Released(playKey))
				{
					_opl.NoteOff(num);
				}
				if (num >= 0 && Keyboard.Down(playKey))
				{
					_keyBed[num].pressed = true;
				}
				num++;
			}
			// File commands, as the editor has no buttons for them: Ctrl+S saves (Save As while
			// the song has no name, or with Shift), Ctrl+O opens and Ctrl+N starts a new song.
			if (Keyboard.Down(Keys.LeftControl) || Keyboard.Down(Keys.RightControl))
			{
				if (Keyboard.Pressed(Keys.S))
					SaveProject(Keyboard.Down(Keys.LeftShift) || Keyboard.Down(Keys.RightShift) ? "" : _currentSaveName);
				if (Keyboard.Pressed(Keys.O))
					OpenProject();
				if (Keyboard.Pressed(Keys.N))
					NewProject();
			}
			_opl.Update();
			base.Update();
		}

		public override void RenderLayer(Layer pLayer)
		{
			if (pLayer == Layer.UI)
			{
				Vec2 vec = new Vec2(_notesWindow.viewPosition.x, _notesWindow.viewPosition.y);
				// The notes viewport target is drawn at quarter scale.
				Draw.Tex2D(_notesWindow.target, vec, null, Color.White, 0f, Vec2.Zero, new Vec2(0.25f, 0.25f), 5, hFlip: false, vFlip: false);
				Draw.UIBox("engine/musiceditor/songBorder", new Vec2(66f, 1f), new Vec2(318f, 154f));
				_controlHover = false;
				Vec2 pPosition = new Vec2(66f, 175f);
				_keys.frame = 0;
				for (int i = 0; i < _keyBed.Count; i++)
				{
					_keys.frame = _keyBed[i].frame;
					bool flag = false;
					// Only a fresh click sets flag. A key held on the keyboard lights up without a
					// second NoteOn, because Update already sent one.
					if (Mouse.left == InputState.Pressed)
					{
						flag = true;
						if (_keyBed[i].frame == 3)
						{
							// The hit box is the top 10 px, inset 3 px on each side. The other
							// keys only react below that strip.
							if (Mouse.x > pPosition.x + 3f && Mouse.x < pPosition.x - 3f + _keys.width && Mouse.y > pPosition.y && Mouse.y < pPosition.y + 10f)
							{
								_keyBed[i].pressed = true;
							}
						}
						else if (Mouse.x > pPosition.x && Mouse.x < pPosition.x + _keys.width && Mouse.y > pPosition.y + 10f && Mouse.y < pPosition.y + _keys.height)
						{
							_keyBed[i].pressed = true;
						}
					}
					if (_keyBed[i].pressed)
					{
						_keys.frame += 4;
					}
					Draw.Sprite(_keys, pPosition, (_keyBed[i].frame == 3) ? 0 : 1);
					// Frame 3 keys advance 6 px, and a key before one advances 5 px, so the keys
					// overlap. The rest overlap by 1 px.
					if (_keyBed[i].frame == 3)
					{
						pPosition.x += 6f;
					}
					else if (i < _keyBed.Count - 1 && _keyBed[i + 1].frame == 3)
					{
						pPosition.x += 5f;
					}
					else
					{
						pPosition.x += _keys.width - 1;
					}
					if (flag && !_keyBed[i].previousPressed && _keyBed[i].pressed)
					{
						_opl.NoteOn(_keyBed.IndexOf(_keyBed[i]));
					}
					else if (_keyBed[i].previousPressed && !_keyBed[i].pressed)
					{
						_opl.NoteOff(_keyBed.IndexOf(_keyBed[i]));
					}
					// pressed is cleared every frame. Update or a click must set it again, or
					// NoteOff follows next frame.
					_keyBed[i].previousPressed = _keyBed[i].pressed;
					_keyBed[i].pressed = false;
				}
				Draw.UIBox("engine/musiceditor/coloredBorder", new Vec2(1f, 19f), new Vec2(64f, 198f));
				Draw.UIBox("engine/musiceditor/innerBorder", new Vec2(5f, 32f), new Vec2(60f, 52f));
				Draw.UIBox("engine/musiceditor/nameBorder", new Vec2(5f, 29f), new Vec2(31f, 38f));
				_editorFont.Render("Mode", new Vec2(8f, 31f), new Color(87, 87, 87), 0, center: false);
				// Only a grabbed Volume slider sets this, which pins the cursor to the slider.
				_grabPositionScreen = Vec2.Zero;
				Vec2 vec2 = new Vec2(5f, 56f);
				for (int j = 0; j < _opl.operators.Count; j++)
				{
					Draw.UIBox("engine/musiceditor/innerBorder", vec2, vec2 + new Vec2(55f, 36f));
					Draw.UIBox("engine/musiceditor/nameBorder", vec2 + new Vec2(0f, -3f), vec2 + new Vec2(10f, 6f));
					_editorFont.Render((3 - j).ToString(), vec2 + new Vec2(3f, -1f), new Color(87, 87, 87), 0, center: false);
					Vec2 vec3 = vec2 + new Vec2(10f, 1f);
					Draw.UIBox("engine/musiceditor/whiteBoxBorder", vec3, vec3 + new Vec2(41f, 16f));
					vec3 += new Vec2(1f, 1f);
					Draw.UIBox("engine/musiceditor/whiteBox", vec3, vec3 + new Vec2(39f, 14f));
					Vec2 vec4 = vec2 + new Vec2(2f, 17f);
					vec3 += new Vec2(1f, 1f);
					// Carries the level reached by Attack or Sustain into the Release line.
					float num = 0f;
					for (int k = 0; k < _opl.operators[j].parameters.Count; k++)
					{
						OPLParameter oPLParameter = _opl.operators[j].parameters[k];
						if (oPLParameter.name == "Volume")
						{
							Vec2 vec5 = vec3 + new Vec2(2f, -2f);
							float num2 = 26f;
							if (_grab == null && Mouse.x > vec5.x && Mouse.x < vec5.x + 5f && Mouse.y > vec5.y && Mouse.y < vec5.y + num2)
							{
								_controlHover = true;
								if (Mouse.left == InputState.Pressed)
								{
									_grab = oPLParameter;
									_mouseGrabPosition = Mouse.positionScreen;
								}
							}
							// Value 1 is the top and 0 is 26 px lower. Example: 0.25 gives 19.5 px
							// down.
							vec5.y += (1f - oPLParameter.value) * num2;
							if ((object)_grab == oPLParameter)
							{
								_grabPositionScreen = vec5 + new Vec2(2f, 2f);
							}
							Draw.Sprite(_sliderKnobSprite, vec5);
						}
						else
						{
							if (_grab == null && Mouse.x > vec4.x && Mouse.x < vec4.x + knobWidth && Mouse.y > vec4.y && Mouse.y < vec4.y + knobHeight)
							{
								_controlHover = true;
								if (Mouse.left == InputState.Pressed)
								{
									_grab = oPLParameter;
									_mouseGrabPosition = Mouse.positionScreen;
								}
							}
							// Fixed indices depend on parameter order. 437 reads 0, 1 and 3 as
							// attack, decay and release, and Decay reads Sustain at k+1.
							float num3 = _opl.operators[j].parameters[4].value * 12f;
							if (oPLParameter.name == "Attack")
							{
								float num4 = oPLParameter.value * 10f;
								float num5 = num3;
								Draw.Line(vec3 + new Vec2(num4, 11f - num5), vec3 + new Vec2(num4, 12f), new Color(214, 214, 214));
								Draw.Line(vec3 + new Vec2(0f, 12f), vec3 + new Vec2(num4, 12f - num5), new Color(87, 87, 87));
								vec3.x += num4;
								num = num5;
							}
							else if (oPLParameter.name == "Decay")
							{
								float num6 = oPLParameter.value * 9f;
								float num7 = num3;
								if (num7 < 0f)
								{
									num7 = 0f;
								}
								float num8 = _opl.operators[j].parameters[k + 1].value * num7;
								Draw.Line(vec3 + new Vec2(num6, 11f - num8), vec3 + new Vec2(num6, 12f), new Color(214, 214, 214));
								Draw.Line(vec3 + new Vec2(0f, 12f - num3), vec3 + new Vec2(num6, 12f - num8), new Color(87, 87, 87));
								vec3.x += num6;
							}
							else if (oPLParameter.name == "Sustain")
							{
								// Sustain fills what is left of 37 px. Example: all 0.5 gives 37 -
								// (5 + 4.5 + 8) = 19.5.
								float num9 = 37f - (_opl.operators[j].parameters[0].value * 10f + _opl.operators[j].parameters[1].value * 9f + _opl.operators[j].parameters[3].value * 16f);
								float num10 = oPLParameter.value * (num3 - 1f);
								Draw.Line(vec3 + new Vec2(num9, 11f - num10), vec3 + new Vec2(num9, 12f), new Color(214, 214, 214));
								Draw.Line(vec3 + new Vec2(0f, 11f - num10), vec3 + new Vec2(num9, 11f - num10), new Color(87, 87, 87));
								vec3.x += num9;
								num = num10;
							}
							else if (oPLParameter.name == "Release")
							{
								float num11 = oPLParameter.value * 16f;
								Draw.Line(vec3 + new Vec2(0f, 11f - num), vec3 + new Vec2(num11, 12f), new Color(87, 87, 87));
								vec3.x += num11;
							}
							Knob(vec4, oPLParameter, 1);
							_editorFont.Render(oPLParameter.name[0].ToString(), vec4 + new Vec2(3f, 11f), new Color(87, 87, 87), 0, center: false);
						}
						vec4.x += 13f;
					}
					vec2.y += 40f;
				}
				if (_grab != null)
				{
					// Each draw puts the pointer back at the grab point, so its offset from there
					// is its move since the last draw, however many updates ran: 100 px of
					// vertical drag spans the whole range, and moving up raises the value.
					_grab.value -= (_grab.max - _grab.min) / 100f * (Mouse.positionScreen.y - _mouseGrabPosition.y);
					_grab.value = Math.Clamp(_grab.value, _grab.min, _grab.max);
					// The slider keeps the cursor on its knob, and knobs hold it at the grab
					// point.
					if (_grabPositionScreen != Vec2.Zero)
					{
						Mouse.position = _grabPositionScreen;
						_mouseGrabPosition = Mouse.positionScreen;
					}
					Mouse.positionScreen = _mouseGrabPosition;
					cursor = EditorCursor.HandGrab;
				}
				else if (_controlHover)
				{
					cursor = EditorCursor.Hand;
				}
				// Releasing ends the grab and puts the cursor back where it was held.
				if (Mouse.left == InputState.Released)
				{
					if (_grab != null)
					{
						Mouse.positionScreen = _mouseGrabPosition;
					}
					_grab = null;
				}
			}
			base.RenderLayer(pLayer);
		}

		public override void Render()
		{
			base.Render();
		}
	}
}
