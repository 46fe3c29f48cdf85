/*
 * Wraps one XNA SoundEffectInstance, created from a SoundEffect by Porting_Initialize, and passes
 * pitch, pan, looping and state through to it. Volume is clamped to 0..1 and stored in _volume as
 * well as on the instance. Play therefore scales the stored value, while Stop and Pause zero only
 * the instance's volume. Porting_Initialize must run before any other member, since every member
 * reads _instance.
 */
using System;
using Microsoft.Xna.Framework.Audio;

public class Platform_SoundXNA : Platform_Sound
{
    protected SoundEffectInstance _instance;

    public virtual bool IsDisposed
    {
        get { return _instance.IsDisposed; }
    }

    public override float pitch
    {
        get { return _instance.Pitch; }
        set { _instance.Pitch = value; }
    }

    public override float pan
    {
        get { return _instance.Pan; }
        set { _instance.Pan = value; }
    }

    public override bool isLooped
    {
        get { return _instance.IsLooped; }
        set { _instance.IsLooped = value; }
    }

    public override SoundState state
    {
        get { return (SoundState)_instance.State; }
    }

    public override float volume
    {
        // Clamped to 0..1 on both read and write.
        get { return Math.Min(1, Math.Max(0, _volume)); }
        set { _volume = _instance.Volume = Math.Min(1, Math.Max(0, value)); }
    }

    public override void Porting_Initialize(object pNativeObject, float pVolume, float pPitch, float pPan, bool pLooped)
    {
        _instance = GetSoundEffectInstance(pNativeObject, pVolume, pPitch, pPan, pLooped);
    }

    private static SoundEffectInstance GetSoundEffectInstance(object pNativeObject, float vol = 1f, float pitch = 0f, float pan = 0f, bool looped = false)
    {
        // pNativeObject must be a SoundEffect; anything else makes the as-cast null and this call
        // throw.
        SoundEffectInstance instance = (pNativeObject as SoundEffect).CreateInstance();
        // Only volume is clamped here; pitch and pan are passed through as given.
        instance.Volume = Math.Min(1, Math.Max(0, vol));
        instance.Pitch = pitch;
        instance.Pan = pan;
        instance.IsLooped = looped;
        return instance;
    }

    public override void Porting_Play(float pVolumeMultiplier)
    {
        // The product is clamped again, so a multiplier above 1 cannot push volume over 1.
        _instance.Volume = Math.Min(1, Math.Max(0, volume * pVolumeMultiplier));
        _instance.Play();
    }

    public override void Porting_Stop()
    {
        // Zeroing volume first silences the sound before Stop or Pause takes effect; Play sets the
        // volume again.
        _instance.Volume = 0f;
        _instance.Stop();
    }

    public override void Porting_Pause()
    {
        // The volume property still reads _volume, so the next Play sets the instance volume from
        // it again after this pause.
        _instance.Volume = 0f;
        _instance.Pause();
    }
}
