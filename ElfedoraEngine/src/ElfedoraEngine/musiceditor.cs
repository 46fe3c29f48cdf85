/*
 * Edits songs whose notes are kept in per-layer lists and played through an OPL instance. Update
 * reads the computer keyboard as a piano, handles the Ctrl file shortcuts, and then advances the
 * OPL. RenderLayer draws the notes viewport, a clickable piano, and for each OPL operator an
 * envelope preview with knobs and a volume slider that are changed by vertical drags. Save and
 * Load convert between the layer lists and an ElfSongData chunk. AddNote and RemoveNote record
 * each as the other's inverse in currentActionList. Key state lives in the static _keyBed, so
 * every editor instance shares it.
 */
using System;
using System.Collections.Generic;

namespace ElfedoraEngine
{
	public class MusicEditor : EditorBase
	{
		/// <summary>
		/// Keyed by layer name. Every name in _layers needs an entry, because Save and AddNote
		/// index this dictionary directly; Initialize creates the entry for "1".
		/// </summary>
		public Dictionary<string, List<Note>> notes = new Dictionary<string, List<Note>>();
		/// <summary>
		/// _selectedLayer indexes this list, so its order matters.
		/// </summary>
		public List<string> _layers = new List<string> { "1" };
		private Sprite _sprite = new Sprite("notexture");
		private Sprite _keys = new Sprite("engine/musiceditor/pianoKeys", 12, 24);
		private Font _editorFont = new Font("engine/musiceditor/musiceditor_4");
		/// <summary>
		/// A key's position in this list gives its note number, starting at -12 for Z. The 13th
		/// key, Q, is note 0, and P is note 16, so only Q through P light up _keyBed[0..16].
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
		/// The ints become PianoKey frames through the implicit conversion, and a key's index is
		/// the note number it plays. Frame 3 is a narrow black key; frames 0 to 2 are white key
		/// shapes.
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
		/// <summary>
		/// The parameter being dragged, or null. While it is set, no other control reacts to hover
		/// or clicks.
		/// </summary>
		private OPLParameter _grab;
		private Vec2 _mouseGrabPosition;
		private bool _controlHover;
		/// <summary>
		/// Recomputed on every draw. It stays Zero when the grabbed control was not drawn on that
		/// pass.
		/// </summary>
		private Vec2 _grabPositionScreen = Vec2.Zero;

		public override string fileExtension => "elfsong";

		// The editors' screen: its viewports take the UI as a quarter of the window's pixels.
		protected override Resolution resolution => new Resolution(new Point(320, 200), 4f, true);

		/// <summary>
		/// Reads the file as ElfSongData and hands it to the chunk overload.
		/// </summary>
		public override void Load(string pPath)
		{
			Load(File.Load<ElfSongData>(pPath));
		}

		/// <summary>
		/// Each layer's notes go into the song as a list of chunks, one a note.
		/// </summary>
		public override DataChunk Save(string pSaveName, bool pBackup = false)
		{
			ElfSongData data = new ElfSongData();
			data.SetPath(pSaveName);
			// Copies the list, so later layer edits do not change the chunk.
			data.AddProperty("layers", new List<string>(_layers));
			foreach (string layer in _layers)
			{
				List<DataChunk> layerNotes = new List<DataChunk>();
				// Only position, endPosition, length and startKey are stored; oplNote and
				// lastPlaybar are not. The property key is "notes:" plus the layer name, for
				// example "notes:1".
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

		/// <summary>
		/// Expects the keys that Save writes. The loaded layer list replaces _layers, and each of
		/// its layers gets a fresh note list.
		/// </summary>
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
			// Index 0 is valid only if the loaded song has at least one layer.
			_selectedLayer = 0;
		}

		public override void ClearProject()
		{
			// _opl exists only after Initialize.
			if (_opl != null)
				StopAllNotes();
			// Empties the lists but keeps the dictionary keys and _layers.
			foreach (List<Note> layerNotes in notes.Values)
				layerNotes.Clear();
		}

		/// <summary>
		/// A null layer means the selected layer. The action pairs this method with RemoveNote and
		/// the same arguments, so it can be reversed.
		/// </summary>
		public void AddNote(Note pNote, string pLayer = null)
		{
			if (pLayer == null)
			{
				pLayer = _layers[_selectedLayer];
			}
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
			notes[pLayer].Remove(pNote);
		}

		/// <summary>
		/// Matches are collected first because RemoveNote changes the list that is being iterated.
		/// Each note within 0.1 units of the position is removed with its own undo action.
		/// </summary>
		public void RemoveNotes(Vec2 pPosition, string pLayer = null)
		{
			if (pLayer == null)
			{
				pLayer = _layers[_selectedLayer];
			}
			List<Note> matches = new List<Note>();
			foreach (Note note in notes[pLayer])
			{
				if ((note.position - pPosition).length < 0.1f)
				{
					matches.Add(note);
				}
			}
			foreach (Note note in matches)
			{
				RemoveNote(note, pLayer);
			}
		}

		public static void Knob(Vec2 pPosition, OPLParameter pParameter, int pDepth)
		{
			Knob(pPosition.x, pPosition.y, pParameter, pDepth);
		}

		public static void Knob(float pX, float pY, OPLParameter pParameter, int pDepth)
		{
			// The frame is value / (max - min) * (numFrames - 4), rounded. For a 0..1 range and a
			// value of 0.5, that is half of numFrames - 4.
			_knobSprite.frame = Math.Round(pParameter.value / (pParameter.max - pParameter.min) * (_knobSprite.numFrames - 4));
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

		/// <summary>
		/// Creates the list for layer "1" to match the default _layers. It links the OPL to the
		/// notes viewport, starts it playing, and adds the viewport as a layer whose target
		/// RenderLayer draws.
		/// </summary>
		public override void Initialize()
		{
			notes["1"] = new List<Note>();
			_opl = OPL.CreateInstance(1f);
			// RenderLayer draws this at quarter scale, so 1004×568 pixels cover 251×142 UI units.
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

		/// <summary>
		/// Keeps the returned voice so that NoteOff(Note) can stop that exact voice.
		/// </summary>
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
			// Clearing the voice marks the note as not sounding.
			pNote.oplNote = null;
		}

		/// <summary>
		/// Clears the OPL and drops every note's voice reference, so no note points at a stopped
		/// voice.
		/// </summary>
		public void StopAllNotes()
		{
			_opl.NotesClear();
			foreach (KeyValuePair<string, List<Note>> layer in notes)
			{
				foreach (Note note in layer.Value)
				{
					note.oplNote = null;
				}
			}
		}

		public override void Update()
		{
			// Reset on every update; RenderLayer may later set Hand or HandGrab.
			cursor = EditorCursor.Normal;
			if (Keyboard.Pressed(Keys.Right))
			{
				pos += 5f;
			}
			// note is the note number for each play key. Only note >= 0 has a _keyBed entry to
			// highlight.
			int note = -12;
			// Pressed and Released each send one NoteOn or NoteOff. The highlight uses Down,
			// because RenderLayer clears pressed after each draw.
			foreach (Keys playKey in _playKeys)
			{
				if (Keyboard.Pressed(playKey))
				{
					_opl.NoteOn(note);
				}
				else if (Keyboard.Released(playKey))
				{
					_opl.NoteOff(note);
				}
				if (note >= 0 && Keyboard.Down(playKey))
				{
					_keyBed[note].pressed = true;
				}
				note++;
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
			// The OPL advances after the new key events are sent.
			_opl.Update();
			base.Update();
		}

		public override void RenderLayer(Layer pLayer)
		{
			if (pLayer == Layer.UI)
			{
				Vec2 notesPosition = new Vec2(_notesWindow.viewPosition.x, _notesWindow.viewPosition.y);
				// The 0.25 scale matches the resolution's scale of 4.
				Draw.Tex2D(_notesWindow.target, notesPosition, null, Color.White, 0f, Vec2.Zero, new Vec2(0.25f, 0.25f), 5, hFlip: false, vFlip: false);
				Draw.UIBox("engine/musiceditor/songBorder", new Vec2(66f, 1f), new Vec2(318f, 154f));
				_controlHover = false;
				Vec2 keyPosition = new Vec2(66f, 175f);
				_keys.frame = 0;
				// For each key: hit-test, draw, step to the next key's x, then send NoteOn or
				// NoteOff from the change in its pressed state.
				for (int i = 0; i < _keyBed.Count; i++)
				{
					_keys.frame = _keyBed[i].frame;
					bool clicked = false;
					// Only a fresh click sets clicked. A key held on the keyboard lights up without a
					// second NoteOn, because Update already sent one.
					if (Mouse.left == InputState.Pressed)
					{
						clicked = true;
						if (_keyBed[i].frame == 3)
						{
							// Sprite frames are 12×24. A black key's hit area is x+3 to x+9 across
							// the top 10 rows. A white key's hit area starts 10 rows down, so the
							// top strip beside it is left to the black keys.
							if (Mouse.x > keyPosition.x + 3f && Mouse.x < keyPosition.x - 3f + _keys.width && Mouse.y > keyPosition.y && Mouse.y < keyPosition.y + 10f)
							{
								_keyBed[i].pressed = true;
							}
						}
						else if (Mouse.x > keyPosition.x && Mouse.x < keyPosition.x + _keys.width && Mouse.y > keyPosition.y + 10f && Mouse.y < keyPosition.y + _keys.height)
						{
							_keyBed[i].pressed = true;
						}
					}
					if (_keyBed[i].pressed)
					{
						// A pressed frame sits 4 after its unpressed shape.
						_keys.frame += 4;
					}
					// Black keys draw at depth 0 and white keys at 1, so overlapping keys sort
					// apart.
					Draw.Sprite(_keys, keyPosition, (_keyBed[i].frame == 3) ? 0 : 1);
					// A black key steps 6 and a white key before a black one steps 5. White then
					// black therefore totals 11, the same as the width - 1 step between two white
					// keys.
					if (_keyBed[i].frame == 3)
					{
						keyPosition.x += 6f;
					}
					else if (i < _keyBed.Count - 1 && _keyBed[i + 1].frame == 3)
					{
						keyPosition.x += 5f;
					}
					else
					{
						keyPosition.x += _keys.width - 1;
					}
					// NoteOn fires only for a fresh click on an unlit key. NoteOff fires whenever
					// a key goes from lit to unlit, whatever lit it. The note number is the key's
					// index.
					if (clicked && !_keyBed[i].previousPressed && _keyBed[i].pressed)
					{
						_opl.NoteOn(_keyBed.IndexOf(_keyBed[i]));
					}
					else if (_keyBed[i].previousPressed && !_keyBed[i].pressed)
					{
						_opl.NoteOff(_keyBed.IndexOf(_keyBed[i]));
					}
					// Pressed is cleared after being remembered, so a click or a held key must set
					// it again on each pass.
					_keyBed[i].previousPressed = _keyBed[i].pressed;
					_keyBed[i].pressed = false;
				}
				Draw.UIBox("engine/musiceditor/coloredBorder", new Vec2(1f, 19f), new Vec2(64f, 198f));
				Draw.UIBox("engine/musiceditor/innerBorder", new Vec2(5f, 32f), new Vec2(60f, 52f));
				Draw.UIBox("engine/musiceditor/nameBorder", new Vec2(5f, 29f), new Vec2(31f, 38f));
				_editorFont.Render("Mode", new Vec2(8f, 31f), new Color(87, 87, 87), 0, center: false);
				_grabPositionScreen = Vec2.Zero;
				Vec2 operatorPosition = new Vec2(5f, 56f);
				// Operator panels stack 40 units apart and are labelled 3 - j, counting down from
				// the first one.
				for (int j = 0; j < _opl.operators.Count; j++)
				{
					Draw.UIBox("engine/musiceditor/innerBorder", operatorPosition, operatorPosition + new Vec2(55f, 36f));
					Draw.UIBox("engine/musiceditor/nameBorder", operatorPosition + new Vec2(0f, -3f), operatorPosition + new Vec2(10f, 6f));
					_editorFont.Render((3 - j).ToString(), operatorPosition + new Vec2(3f, -1f), new Color(87, 87, 87), 0, center: false);
					Vec2 envelopePosition = operatorPosition + new Vec2(10f, 1f);
					Draw.UIBox("engine/musiceditor/whiteBoxBorder", envelopePosition, envelopePosition + new Vec2(41f, 16f));
					envelopePosition += new Vec2(1f, 1f);
					Draw.UIBox("engine/musiceditor/whiteBox", envelopePosition, envelopePosition + new Vec2(39f, 14f));
					Vec2 knobPosition = operatorPosition + new Vec2(2f, 17f);
					envelopePosition += new Vec2(1f, 1f);
					float releaseLevel = 0f;
					for (int k = 0; k < _opl.operators[j].parameters.Count; k++)
					{
						OPLParameter parameter = _opl.operators[j].parameters[k];
						if (parameter.name == "Volume")
						{
							// The slider is 26 units tall. Value 1 sits at the top and 0 at the
							// bottom, offset by (1 - value) × 26.
							Vec2 sliderPosition = envelopePosition + new Vec2(2f, -2f);
							float sliderHeight = 26f;
							if (_grab == null && Mouse.x > sliderPosition.x && Mouse.x < sliderPosition.x + 5f && Mouse.y > sliderPosition.y && Mouse.y < sliderPosition.y + sliderHeight)
							{
								_controlHover = true;
								if (Mouse.left == InputState.Pressed)
								{
									_grab = parameter;
									_mouseGrabPosition = Mouse.positionScreen;
								}
							}
							sliderPosition.y += (1f - parameter.value) * sliderHeight;
							if (_grab == parameter)
							{
								// The grab point is the centre of the slider knob.
								_grabPositionScreen = sliderPosition + new Vec2(2f, 2f);
							}
							Draw.Sprite(_sliderKnobSprite, sliderPosition);
						}
						else
						{
							if (_grab == null && Mouse.x > knobPosition.x && Mouse.x < knobPosition.x + knobWidth && Mouse.y > knobPosition.y && Mouse.y < knobPosition.y + knobHeight)
							{
								_controlHover = true;
								if (Mouse.left == InputState.Pressed)
								{
									_grab = parameter;
									_mouseGrabPosition = Mouse.positionScreen;
								}
							}
							// Fixed indices depend on parameter order: 4 is Volume, the Sustain line
							// reads 0, 1 and 3 as attack, decay and release, and Decay reads Sustain
							// at k+1.
							float envelopeHeight = _opl.operators[j].parameters[4].value * 12f;
							// Segments are drawn left to right. Each pale vertical line marks a
							// segment's end. With volume 1 and the other values at 0.5: attack
							// rises 5 wide to 12, decay falls 4.5 wide to 6, sustain runs 37 -
							// 17.5 = 19.5 wide at 5.5, and release falls 8 wide to the baseline,
							// 37 in all.
							if (parameter.name == "Attack")
							{
								float attackWidth = parameter.value * 10f;
								Draw.Line(envelopePosition + new Vec2(attackWidth, 11f - envelopeHeight), envelopePosition + new Vec2(attackWidth, 12f), new Color(214, 214, 214));
								Draw.Line(envelopePosition + new Vec2(0f, 12f), envelopePosition + new Vec2(attackWidth, 12f - envelopeHeight), new Color(87, 87, 87));
								envelopePosition.x += attackWidth;
								releaseLevel = envelopeHeight;
							}
							else if (parameter.name == "Decay")
							{
								float decayWidth = parameter.value * 9f;
								float decayHeight = envelopeHeight;
								// Negative only if Volume is negative.
								if (decayHeight < 0f)
								{
									decayHeight = 0f;
								}
								float sustainLevel = _opl.operators[j].parameters[k + 1].value * decayHeight;
								Draw.Line(envelopePosition + new Vec2(decayWidth, 11f - sustainLevel), envelopePosition + new Vec2(decayWidth, 12f), new Color(214, 214, 214));
								Draw.Line(envelopePosition + new Vec2(0f, 12f - envelopeHeight), envelopePosition + new Vec2(decayWidth, 12f - sustainLevel), new Color(87, 87, 87));
								envelopePosition.x += decayWidth;
							}
							else if (parameter.name == "Sustain")
							{
								float sustainWidth = 37f - (_opl.operators[j].parameters[0].value * 10f + _opl.operators[j].parameters[1].value * 9f + _opl.operators[j].parameters[3].value * 16f);
								float sustainLevel = parameter.value * (envelopeHeight - 1f);
								Draw.Line(envelopePosition + new Vec2(sustainWidth, 11f - sustainLevel), envelopePosition + new Vec2(sustainWidth, 12f), new Color(214, 214, 214));
								Draw.Line(envelopePosition + new Vec2(0f, 11f - sustainLevel), envelopePosition + new Vec2(sustainWidth, 11f - sustainLevel), new Color(87, 87, 87));
								envelopePosition.x += sustainWidth;
								// Release starts from the level this leaves. Attack's level is
								// used only when no Sustain comes between.
								releaseLevel = sustainLevel;
							}
							else if (parameter.name == "Release")
							{
								float releaseWidth = parameter.value * 16f;
								Draw.Line(envelopePosition + new Vec2(0f, 11f - releaseLevel), envelopePosition + new Vec2(releaseWidth, 12f), new Color(87, 87, 87));
								envelopePosition.x += releaseWidth;
							}
							Knob(knobPosition, parameter, 1);
							// The first letter of the parameter's name labels the knob.
							_editorFont.Render(parameter.name[0].ToString(), knobPosition + new Vec2(3f, 11f), new Color(87, 87, 87), 0, center: false);
						}
						// Knobs sit 13 units apart, and the Volume slider also takes a slot.
						knobPosition.x += 13f;
					}
					operatorPosition.y += 40f;
				}
				if (_grab != null)
				{
					// Each draw puts the pointer back at the grab point, so its offset from there
					// is its move since the last draw, however many updates ran: 100 px of
					// vertical drag spans the whole range, and moving up raises the value.
					_grab.value -= (_grab.max - _grab.min) / 100f * (Mouse.positionScreen.y - _mouseGrabPosition.y);
					// The dragged value stays within its own min and max.
					_grab.value = Math.Clamp(_grab.value, _grab.min, _grab.max);
					// When the grabbed control was drawn, the pointer moves to its handle, so the
					// pointer follows the knob or slider as it moves.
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
				// Releasing the button ends the drag, leaving the pointer at the grab point.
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

		/// <summary>
		/// Adds nothing to the base; the editor's own UI comes from RenderLayer.
		/// </summary>
		public override void Render()
		{
			base.Render();
		}
	}
}
