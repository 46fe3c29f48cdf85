using System.IO;

/// <summary>
/// A sound whose sample data is provided by the game instead of loaded from an asset.
/// </summary>
public class DynamicSound : Sound, IDynamicSoundHook
{
	protected Platform_DynamicSound _base;

	protected bool gettingBuffer
	{
		get
		{
			return _base.gettingBuffer;
		}
		set
		{
			_base.gettingBuffer = value;
		}
	}
	
	public bool valid
	{
		get
		{
			return _base.valid;
		}
	}

	public float[] floatBuffer
	{
		get
		{
			return _base.floatBuffer;
		}
	}

	public byte[] buffer
	{
		get
		{
			return _base.buffer;
		}
	}

	/// <summary>
	/// Only pCount bytes starting at pOffset in pBuffer are submitted.
	/// </summary>
	protected void SubmitBuffer(byte[] pBuffer, int pOffset, int pCount)
	{
		_base.Porting_SubmitBuffer(pBuffer, pOffset, pCount);
	}

	public static DynamicSound CreateInstance(string pSound, float pVolume, float pPitch, float pPan, bool pLooped)
	{
		// The sound is created without an asset name.
		DynamicSound result = new DynamicSound(null, pVolume, pPitch, pPan, pLooped);
		((Platform_Sound)result._base).Porting_Initialize(null, pVolume, pPitch, pPan, pLooped);
		return result;
	}

	protected DynamicSound(string pSound, float pVolume, float pPitch, float pPan, bool pLooped)
	{
		_name = pSound;
		_base = Platform_DynamicSound.Create(this);
		((Platform_Sound)_base).Porting_Initialize(null, pVolume, pPitch, pPan, pLooped);
		((Platform_Sound)_base).volume = pVolume;
	}
	
	public override void Play()
	{
		// Every control call does nothing while the platform sound is invalid.
		if (valid)
		{
			((Platform_Sound)_base).Porting_Play(SFX.volume);
		}
	}

	public override void Pause()
	{
		if (valid)
		{
			((Platform_Sound)_base).Porting_Pause();
		}
	}

	public void Resume()
	{
		if (valid)
		{
			_base.Porting_Resume();
		}
	}

	public override void Stop()
	{
		if (valid)
		{
			((Platform_Sound)_base).Porting_Stop();
		}
	}
	


	/// <summary>
	/// Override this to supply sample data, for example through SubmitBuffer.
	/// </summary>
	public virtual void OnSoundDataRequested()
	{
		
	}

	public void Terminate()
	{
		if (valid)
		{
			_base.Porting_Terminate();
		}
	}
}
