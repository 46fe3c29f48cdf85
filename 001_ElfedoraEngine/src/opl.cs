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
/// One-pole low-pass: each Update moves output by the fraction ePow toward the input.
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
        // ePow = 1 - e^(-delta * cutoff). With 140 and 0.001360544 the product is about 0.19, so
        // ePow is about 0.17.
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
        // A negative delta sets ePow to 0, which freezes the output.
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
	/// 2^(1/12): key k sounds at baseHertz * 2^(k/12), so key 12 is twice baseHertz.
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
		// New notes start at amplitude 0.1 and rise toward 1 while sounding.
		OPLNote oPLNote = new OPLNote
		{
			key = pKey
		};
		oPLNote.time = 0f;
		oPLNote.releaseTime = 0f;
		oPLNote.active = true;
		oPLNote.amplitude = 0.1f;
		this._keys.Add(oPLNote);
		return oPLNote;
	}

	/// <summary>
	/// Releases every held note with this key, not just the newest.
	/// </summary>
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

	/// <summary>
	/// Only releases notes; they leave _keys once their amplitude has decayed.
	/// </summary>
	public void NotesClear()
	{
		foreach (OPLNote current in this._keys)
		{
			this.NoteOff(current);
		}
	}

	public override void OnSoundDataRequested()
	{
		float num = 0f;
		for (int i = 0; i < this.floatBuffer.Length / 2; i++)
		{
			this.sample += 1L;
			this.floatBuffer[i * 2] = 0f;
			this.floatBuffer[i * 2 + 1] = 0f;
			float num2 = 0f;
			// Every third sample skips synthesis and ProcessSample and repeats the previous value.
			// Envelope and playback time therefore advance on 2 of every 3 samples.
			if (this.sample % 3L != 0L)
			{
				this._notes.ProcessSample();
				int num3 = 0;
				foreach (OPLNote current in this._keys)
				{
					// A released note keeps sounding until its amplitude reaches zero. Then it is
					// flagged finished.
					if (current.active || current.amplitude > 0f)
					{
						float num4 = 0f;
						float num5 = 0f;
						float num6 = 0f;
						for (int j = 0; j < 3; j++)
						{
							float time = current.time;
							float num7 = 0f;
							OPLParameter oPLParameter = this.operators[j].parameters[0];
							OPLParameter oPLParameter2 = this.operators[j].parameters[1];
							OPLParameter oPLParameter3 = this.operators[j].parameters[2];
							OPLParameter oPLParameter4 = this.operators[j].parameters[3];
							// Attack length is value squared times maxTime. Attack 0.1 gives 0.01,
							// which is 500 steps of 2E-05; an attack of 0 is at the level at once.
							float num8 = oPLParameter.value * oPLParameter.value;
							num7 = time >= num8 * oPLParameter.maxTime ? 1f : time / (num8 * oPLParameter.maxTime);
							float num9 = time - num8 * oPLParameter.maxTime;
							if (num9 > 0f)
							{
								// Past the attack, the level falls toward Sustain in proportion to
								// the time over the attack, and it is clamped so it never drops
								// below Sustain. A decay of 0 is at Sustain at once.
								num7 -= oPLParameter2.value > 0f ? num9 / (oPLParameter2.value * oPLParameter2.maxTime) * (num7 - oPLParameter3.value) : num7 - oPLParameter3.value;
								if ((double)num7 < (double)oPLParameter3.value)
								{
									num7 = oPLParameter3.value;
								}
							}
							if (!current.active)
							{
								// A release of 0 ends the note at once.
								num7 *= oPLParameter4.value > 0f ? 1f - current.releaseTime / (oPLParameter4.value * oPLParameter4.maxTime) : 0f;
							}
							// Operator 0 sets the first modulation depth, operator 1 the second,
							// and operator 2 the carrier output level.
							if (j == 0)
							{
								num6 = num7 * this.operators[j].parameters[4].value;
							}
							if (j == 1)
							{
								num5 = num7 * this.operators[j].parameters[4].value;
							}
							if (j == 2)
							{
								num4 = num7 * this.operators[j].parameters[4].value;
							}
						}
						if (!current.active)
						{
							current.releaseTime += 2E-05f;
						}
						else
						{
							current.time += 2E-05f;
						}
						num3++;
						int key = current.key;
						double num10 = this.baseHertz * Math.Pow(this.semitoneRatio, (double)((float)key + current.pitchOffset));
						current.carrierWave += num10 / this.sampleRate;
						// Modulators run 7 and 4 semitones above the carrier and share its pitch
						// slide.
						double num11 = this.baseHertz * Math.Pow(this.semitoneRatio, (double)((float)(key + 7) + current.pitchOffset));
						current.modulatorWave += num11 / this.sampleRate;
						double num12 = this.baseHertz * Math.Pow(this.semitoneRatio, (double)((float)(key + 4) + current.pitchOffset));
						current.modulatorWave2 += num12 / this.sampleRate;
						double num13 = Math.Sin(6.2831854820251465 * current.modulatorWave) * (double)(num6 * 4f);
						double num14 = Math.Sin(6.2831854820251465 * current.modulatorWave + num13) * (double)(num5 * 4f);
						double num15 = Math.Sin(6.2831854820251465 * current.carrierWave + num14) * 0.4000000059604645 * (double)num4 * (double)current.amplitude;
						if (!current.active && num4 < 0.01f)
						{
							current.amplitude = Lerp.Value(current.amplitude, 0f, 0.01f);
						}
						else
						{
							current.amplitude = Lerp.Value(current.amplitude, 1f, 0.01f);
						}
						num2 += (float)num15;
					}
					else
					{
						current.finished = true;
					}
				}
			}
			else
			{
				num2 = num;
			}
			num = num2;
			this.floatBuffer[i * 2] += (float)num2;
			// Tanh soft-limits the summed voices before filtering. The right channel copies the
			// left, so the output is mono.
			this.floatBuffer[i * 2] = Math.Tanh(this.floatBuffer[i * 2]);
			this.floatBuffer[i * 2] = this.filter.Update(this.floatBuffer[i * 2]);
			this.floatBuffer[i * 2 + 1] = this.floatBuffer[i * 2];
		}
		int num16 = this.floatBuffer.Length;
		if (num16 > 0)
		{
			for (int k = 0; k < num16; k++)
			{
				// Clamped to the 16-bit range and written little-endian, low byte first. buffer
				// must be twice the length of floatBuffer.
				short num17 = (short)Math.Max(Math.Min(32767f * this.floatBuffer[k], 32767f), -32768f);
				this.buffer[k * 2] = (byte)(num17 & 255);
				this.buffer[k * 2 + 1] = (byte)(num17 >> 8 & 255);
			}
			this.SubmitBuffer(this.buffer, -1, -1);
		}
		// Finished notes are removed only after the loop, because the list cannot change while it
		// is being enumerated.
		this._keys.RemoveAll((OPLNote x) =>
		{
			return x.finished;
		});
	}
}
