/*
 * Stopwatch timer whose elapsed is the stopwatch time minus every amount passed to Subtract,
 * capped at maxTime unless maxTime is zero, which means no cap. Subclasses override elapsed and
 * the control methods to count time in their own way.
 */
using System;
using System.Diagnostics;
using System.Security;

public class Timer
{
	private TimeSpan _subtract;

    protected TimeSpan _maxTime;

    private Stopwatch _timer = new Stopwatch();

    public virtual TimeSpan elapsed
    {
        get
        {
            if (this._maxTime.TotalSeconds == 0.0 || this._timer.Elapsed - this._subtract < this._maxTime)
            {
                return this._timer.Elapsed - this._subtract;
            }
            return this._maxTime;
        }
    }

    public TimeSpan maxTime
    {
        get
        {
            return this._maxTime;
        }
        set
        {
            this._maxTime = value;
        }
    }

    public Timer(TimeSpan max = default(TimeSpan))
    {
        this._maxTime = max;
    }

    public virtual void Start()
    {
        this._timer.Start();
    }

    public virtual void Stop()
    {
        this._timer.Stop();
    }

    public virtual void Reset()
    {
        // Stops and zeroes the stopwatch but keeps the subtracted total, so elapsed reads below
        // zero until the running stopwatch catches up with it.
        this._timer.Reset();
    }

    public virtual void Restart()
    {
        this._timer.Reset();
        this._timer.Start();
    }

    public virtual void Subtract(TimeSpan s)
    {
        this._subtract += s;
    }
}
