/*
 * Streams generated audio through an XNA DynamicSoundEffectInstance at 44.1 kHz stereo. When the
 * instance raises BufferNeeded, Callback_GetSoundData asks the hook for data twice, and data
 * reaches the instance through Porting_SubmitBuffer. Porting_Initialize must run first, since it
 * creates the instance and sizes the shared buffers. Porting_Terminate detaches the handler before
 * disposing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Buffer = System.Buffer;

public class Platform_DynamicSoundXNA : Platform_DynamicSound
{
	protected SoundEffectInstance _instance;

	/// <summary>
	/// Typed view of _instance; the cast holds because Porting_Initialize stores a
	/// DynamicSoundEffectInstance there.
	/// </summary>
	DynamicSoundEffectInstance dynamicInstance => (DynamicSoundEffectInstance)_instance;
	
	public override float pitch
	{
		get{ return _instance.Pitch; }
		set{ _instance.Pitch = value; }
	}
	public override float pan
	{
		get{ return _instance.Pan; }
		set{ _instance.Pan = value; }
	}
	public override bool isLooped
	{
		get{ return _instance.IsLooped; }
		set{ _instance.IsLooped = value; }
	}
	public override SoundState state
	{
		get{ return (SoundState)_instance.State; }
	}
	public override float volume 
	{
		// Clamps to 0..1 on read as well, so a stored 1.5 reads back as 1 and -0.2 reads back as
		// 0.
		get{ return Math.Min(1f, Math.Max(0f, _volume)); }
		set{
			_volume = _instance.Volume = Math.Min(1f, Math.Max(0f, value));
		}
	}

	public override void Porting_Initialize(object pNativeObject, float pVolume, float pPitch, float pPan, bool pLooped)
	{
		try{
			_instance = new DynamicSoundEffectInstance(44100, AudioChannels.Stereo);
			// XNA uses 16-bit PCM, so 10 ms at 44100 Hz stereo is 441 frames × 2 channels × 2
			// bytes = 1764 bytes; floatBuffer then holds 882 values, one per 16-bit sample.
			buffer = new byte[dynamicInstance.GetSampleSizeInBytes(TimeSpan.FromMilliseconds(10))];
			floatBuffer = new float[buffer.Length / 2];
			dynamicInstance.BufferNeeded += Callback_GetSoundData;
		}
		catch{
			// A failure anywhere in setup marks the sound invalid instead of throwing.
			valid = false;
		}
	}

	private void Callback_GetSoundData(object sender, EventArgs e)
	{
		// XNA DynamicSoundEffectInstances are supposed to be continuously submitting buffers.
		// This can cause their state to automatically switch from Playing to Stopped if their update thread
		// isn't able to execute their events as fast as they're coming.
		if (volume == 0f || !valid)
		{
			// A muted or invalid sound still submits a zeroed buffer of the full size.
			for (int i = 0; i < buffer.Count(); i++)
				buffer[i] = 0;
			Porting_SubmitBuffer(buffer, 0, buffer.Count());
			return;
		}
		
		// Waits while another callback has the flag set.
		while(gettingBuffer){ }
		gettingBuffer = true; // prevent obscure crashes from spooling too many buffers
		_hook.OnSoundDataRequested();
		_hook.OnSoundDataRequested(); // ask for two buffers
		gettingBuffer = false;
	}

	public override void Porting_SubmitBuffer(byte[] pBuffer, int pOffset, int pCount)
	{
		// A negative offset submits the whole array instead of a slice.
		if (pOffset >= 0)
			dynamicInstance.SubmitBuffer(pBuffer, pOffset, pCount);
		else
			dynamicInstance.SubmitBuffer(pBuffer);
	}

	public override void Porting_Play(float pVolumeMultiplier)
	{
		_instance.Play();
		_instance.Volume = volume * pVolumeMultiplier;
		iSaidStop = false;
	}
	
	public override void Porting_Pause()
	{
		_instance.Pause();
	}
	
	public override void Porting_Stop()
	{
		if (_instance != null)
			_instance.Stop();
		// Recorded even when _instance is null, so the stop request is still kept.
		iSaidStop = true;
	}
	
	public override void Porting_Resume()
	{
		_instance.Resume();
		_instance.Volume = volume;
		iSaidStop = false;
	}
	
	public override void Porting_Terminate()
	{
		dynamicInstance.BufferNeeded -= Callback_GetSoundData;
		_instance.Dispose();
	}
}
