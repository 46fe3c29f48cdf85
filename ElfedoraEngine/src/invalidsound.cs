/*
 * A sound that plays nothing: it keeps pitch, pan, loop and volume so callers can set and read
 * them as on a real sound, reports Stopped at all times, and its play, stop, pause and unpool
 * calls do nothing.
 */
using System;

public class InvalidSound : Sound
{
	private float _pitch;

	private float _pan;

	private bool _isLooped;

    private float _volume;

    public override float pitch
	{
		get
		{
			return this._pitch;
		}
		set
		{
			this._pitch = value;
		}
	}

	public override float pan
	{
		get
		{
			return this._pan;
		}
		set
		{
			this._pan = value;
		}
	}

	public override bool isLooped
	{
		get
		{
			return this._isLooped;
		}
		set
		{
			this._isLooped = value;
		}
	}

	public override SoundState state
	{
		get
		{
			return SoundState.Stopped;
		}
	}

    public override float volume
    {
        get
        {
            // The constructor stores vol unclamped, so the getter clamps it again; a vol of 1.5
            // reads back as 1.
            return Math.Min(1f, Math.Max(0f, this._volume));
        }
        set
        {
            this._volume = Math.Min(1f, Math.Max(0f, value));
        }
    }

	public override void Play()
	{
	}

	public override void Stop()
	{
	}

	public override void Unpooled()
	{
	}

	public override void Pause()
	{
	}

	public InvalidSound(string sound, float vol, float pitch, float pan, bool looped)
	{
		this._name = sound;
		this._volume = vol;
		this._pitch = pitch;
		this._pan = pan;
		this._isLooped = looped;
	}
}
