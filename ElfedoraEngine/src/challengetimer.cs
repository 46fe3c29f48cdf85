/*
 * Measures time by counting frames: each Update call while started adds 1/60 second, so elapsed
 * follows the number of calls rather than the clock. Start and Stop only switch counting on or
 * off, and elapsed is capped at the constructor's max unless that max is zero.
 */
using System;

public class ChallengeTimer : Timer
{
	private float _time;

	private bool _active;

    public override TimeSpan elapsed
    {
        get
        {
            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, (int)(this._time * 1000f));
            if (this._maxTime.TotalSeconds == 0.0 || timeSpan < this._maxTime)
            {
                return timeSpan;
            }
            return this._maxTime;
        }
    }

    public ChallengeTimer(TimeSpan max = default(TimeSpan)) : base(default(TimeSpan))
    {
        this._maxTime = max;
    }

    public void Update()
    {
        if (this._active)
        {
            this._time += 1f / 60f;
        }
    }

    public override void Start()
    {
        this._active = true;
    }

    public override void Stop()
    {
        this._active = false;
    }

    public override void Reset()
    {
        this._time = 0f;
        this._active = false;
    }

    public override void Restart()
    {
        // Zeroes the count but leaves counting on or off as it was.
        this._time = 0f;
    }
}
