/*
 * Three-operator FM synthesizer that renders note voices into a DynamicSound buffer. NoteOn adds
 * an OPLNote voice to _keys, and NoteOff marks it inactive, which starts its release. Each
 * OnSoundDataRequested call fills the buffer sample by sample: on two of every three samples it
 * first calls _notes.ProcessSample so the piano roll can start, bend and stop voices, then sums
 * every live voice, while the third sample repeats the last value. The mix is soft-clipped,
 * low-pass filtered, copied to both channels, converted to 16-bit bytes and submitted, and
 * finished voices are removed afterwards.
 */
using System;
using System.Collections.Generic;

public class OPLNote
{
	public int key;

	public float pitchOffset;

	public bool active;

	public double carrierWave;

	public double modulatorWave;

	public double modulatorWave2;

	public float amplitude;

	public float time;

	public float releaseTime;

	public bool finished;
}

/// <summary>
/// One-pole low-pass: each Update moves output toward the input by the fraction ePow, which is 1 -
/// e^(-delta * cutoff). The 140 and 0.001360544 used by OPL give an ePow of about 0.173; the
/// constructors without a delta leave ePow at 0, so output stays put until an Update with a delta
/// sets it.
/// </summary>
internal class LowPassFilter
{
    public float output;

    public float cutOffFrequency;

    public float ePow;

    public LowPassFilter()
	{
	}

    public LowPassFilter(float pCutoff)
    {
        this.cutOffFrequency = pCutoff;
    }

    public LowPassFilter(float pCutoff, float pDelta)
    {
        this.cutOffFrequency = pCutoff;
        this.ePow = 1f - Math.Exp(-pDelta * pCutoff);
    }

    public float Update(float pInput)
    {
        return this.output += (pInput - this.output) * this.ePow;
    }

    public float Update(float pInput, float pDelta)
    {
        this.SetDeltaTime(pDelta);
        return this.output += (pInput - this.output) * this.ePow;
    }

    private void SetDeltaTime(float pDelta)
    {
        if (pDelta >= 0f)
        {
            this.ePow = 1f - Math.Exp(-pDelta * this.cutOffFrequency);
            return;
        }
        this.ePow = 0f;
    }
}

public class OPLOperator
{
	public List<OPLParameter> parameters = new List<OPLParameter>();
}

public class OPLParameter
{
	public string name;

	public float value;

	public float min;

	public float max = 1f;

	public float maxTime = 1f;
}

public class OPL : DynamicSound
{
	public NotesViewport _notes;

	private long sample;

	private LowPassFilter filter = new LowPassFilter(140f, 0.001360544f);

	public List<OPLOperator> operators = new List<OPLOperator>();

	private List<OPLNote> _keys = new List<OPLNote>();

	/// <summary>
	/// The twelfth root of two, so each key step is one semitone.
	/// </summary>
	private double semitoneRatio = 1.0594631433486938;

	private double baseHertz = 252.36300659179688;

	/// <summary>
	/// The rate the voices are synthesized at: two of every three 44100 Hz output samples.
	/// </summary>
	private double sampleRate = 29400.0;

	public static OPL CreateInstance(float pVolume)
	{
		OPL result = new OPL();
		((Platform_Sound)result._base).Porting_Initialize(null, pVolume, 0f, 0f, false);
		return result;
	}

	private OPL() : base("", 1f, 0f, 0f, false)
	{
		// Each operator gets five parameters in the order Attack, Decay, Sustain, Release, Volume;
		// the render loop reads them by index 0 to 4, so this order must stay.
		for (int i = 0; i < 3; i++)
		{
			this.operators.Add(new OPLOperator
			{
				parameters = new List<OPLParameter>
				{
					new OPLParameter
					{
						name = "Attack",
						value = 0.1f
					},
					new OPLParameter
					{
						name = "Decay",
						value = 0.2f
					},
					new OPLParameter
					{
						name = "Sustain",
						value = 0.9f
					},
					new OPLParameter
					{
						name = "Release",
						value = 0.1f
					},
					new OPLParameter
					{
						name = "Volume",
						value = 1f
					}
				}
			});
		}
	}

	public void Update()
	{
	}

	public OPLNote NoteOn(int pKey)
	{
		OPLNote note = new OPLNote
		{
			key = pKey
		};
		note.time = 0f;
		note.releaseTime = 0f;
		note.active = true;
		// Amplitude starts at 0.1, and the render loop eases it toward 1 while the voice sounds.
		note.amplitude = 0.1f;
		this._keys.Add(note);
		return note;
	}

	public void NoteOff(int pKey)
	{
		foreach (OPLNote current in this._keys)
		{
			if (current.key == pKey)
			{
				current.active = false;
			}
		}
	}

	public void NoteOff(OPLNote pNote)
	{
		pNote.active = false;
	}

	public void NotesClear()
	{
		// Only starts the release of each voice; voices stay in _keys until they fade out.
		foreach (OPLNote current in this._keys)
		{
			this.NoteOff(current);
		}
	}

	public override void OnSoundDataRequested()
	{
		float previousMix = 0f;
		for (int i = 0; i < this.floatBuffer.Length / 2; i++)
		{
			this.sample += 1L;
			this.floatBuffer[i * 2] = 0f;
			this.floatBuffer[i * 2 + 1] = 0f;
			float mix = 0f;
			// The counter runs across calls: a sample whose count is a multiple of 3 reuses the
			// previous mix, so voices, playhead and envelopes advance on two of every three
			// samples.
			if (this.sample % 3L != 0L)
			{
				this._notes.ProcessSample();
				foreach (OPLNote note in this._keys)
				{
					// A voice renders while held or still audible; once released with amplitude at
					// 0 or below, it is marked finished and removed after the loop, since _keys
					// cannot change while it is enumerated.
					if (note.active || note.amplitude > 0f)
					{
						float carrierLevel = 0f;
						float modulatorDepth2 = 0f;
						float modulatorDepth = 0f;
						for (int j = 0; j < 3; j++)
						{
							float time = note.time;
							float level = 0f;
							OPLParameter attack = this.operators[j].parameters[0];
							OPLParameter decay = this.operators[j].parameters[1];
							OPLParameter sustain = this.operators[j].parameters[2];
							OPLParameter release = this.operators[j].parameters[3];
							// Attack length is value squared times maxTime. Attack 0.1 gives 0.01,
							// which is 500 steps of 2E-05; an attack of 0 is at the level at once.
							float attackSquared = attack.value * attack.value;
							level = time >= attackSquared * attack.maxTime ? 1f : time / (attackSquared * attack.maxTime);
							float timeAfterAttack = time - attackSquared * attack.maxTime;
							if (timeAfterAttack > 0f)
							{
								// Past the attack, the level falls toward Sustain in proportion to
								// the time over the attack, and it is clamped so it never drops
								// below Sustain. A decay of 0 is at Sustain at once.
								level -= decay.value > 0f ? timeAfterAttack / (decay.value * decay.maxTime) * (level - sustain.value) : level - sustain.value;
								if (level < sustain.value)
								{
									level = sustain.value;
								}
							}
							if (!note.active)
							{
								// A release of 0 ends the note at once.
								level *= release.value > 0f ? 1f - note.releaseTime / (release.value * release.maxTime) : 0f;
							}
							if (j == 0)
							{
								modulatorDepth = level * this.operators[j].parameters[4].value;
							}
							if (j == 1)
							{
								modulatorDepth2 = level * this.operators[j].parameters[4].value;
							}
							if (j == 2)
							{
								carrierLevel = level * this.operators[j].parameters[4].value;
							}
						}
						if (!note.active)
						{
							// Envelope clocks advance 2E-05 per rendered sample; attack and decay
							// read time and release reads releaseTime, so time stops moving once
							// the note is released.
							note.releaseTime += 2E-05f;
						}
						else
						{
							note.time += 2E-05f;
						}
						int key = note.key;
						// The carrier sits at the note's key plus its bend and the modulators 7
						// and 4 semitones higher; phases are kept in cycles, adding hertz over
						// sampleRate each sample.
						double carrierHertz = this.baseHertz * Math.Pow(this.semitoneRatio, key + note.pitchOffset);
						note.carrierWave += carrierHertz / this.sampleRate;
						double modulatorHertz = this.baseHertz * Math.Pow(this.semitoneRatio, key + 7 + note.pitchOffset);
						note.modulatorWave += modulatorHertz / this.sampleRate;
						double modulatorHertz2 = this.baseHertz * Math.Pow(this.semitoneRatio, key + 4 + note.pitchOffset);
						note.modulatorWave2 += modulatorHertz2 / this.sampleRate;
						// Depths are scaled by 4 radians; the first modulator shifts the phase of
						// the second, the second shifts the carrier's, and 0.4 times carrierLevel
						// and amplitude sets the voice's output level.
						double modulator = Math.Sin(6.2831854820251465 * note.modulatorWave) * (modulatorDepth * 4f);
						double modulator2 = Math.Sin(6.2831854820251465 * note.modulatorWave + modulator) * (modulatorDepth2 * 4f);
						double carrier = Math.Sin(6.2831854820251465 * note.carrierWave + modulator2) * 0.4000000059604645 * carrierLevel * note.amplitude;
						if (!note.active && carrierLevel < 0.01f)
						{
							note.amplitude = Lerp.Value(note.amplitude, 0f, 0.01f);
						}
						else
						{
							note.amplitude = Lerp.Value(note.amplitude, 1f, 0.01f);
						}
						mix += (float)carrier;
					}
					else
					{
						note.finished = true;
					}
				}
			}
			else
			{
				mix = previousMix;
			}
			previousMix = mix;
			this.floatBuffer[i * 2] += mix;
			// Tanh keeps the summed voices within -1 to 1 before filtering, and the right channel
			// copies the left, so the output is mono.
			this.floatBuffer[i * 2] = Math.Tanh(this.floatBuffer[i * 2]);
			this.floatBuffer[i * 2] = this.filter.Update(this.floatBuffer[i * 2]);
			this.floatBuffer[i * 2 + 1] = this.floatBuffer[i * 2];
		}
		int sampleCount = this.floatBuffer.Length;
		if (sampleCount > 0)
		{
			for (int k = 0; k < sampleCount; k++)
			{
				// Floats become 16-bit little-endian PCM, low byte first, two bytes per float: 0.5
				// gives 16383, stored as bytes 255 and 63.
				short pcm = (short)Math.Max(Math.Min(32767f * this.floatBuffer[k], 32767f), -32768f);
				this.buffer[k * 2] = (byte)(pcm & 255);
				this.buffer[k * 2 + 1] = (byte)(pcm >> 8 & 255);
			}
			this.SubmitBuffer(this.buffer, -1, -1);
		}
		this._keys.RemoveAll((OPLNote x) =>
		{
			return x.finished;
		});
	}
}
