/*
 * Runs a timer that Update drives once per frame. The current date is a stored base plus the
 * engine time elapsed since a reference timestamp, in seconds or milliseconds. A single callback
 * delegate fires every CallbackInterval and then once when the current date reaches BeginDate +
 * Duration. Pausing moves the reference forward by each frame's delta so that the elapsed time
 * stays frozen.
 */
using System;

public class TimeLine
{
    #region 属性

    /// <summary> 时间线 ID</summary>
    public ulong LineId { get; private set; }

    private long m_CurrentDate = 0L;

    /// <summary> 当前时间 </summary>
    public long CurrentDate
    {
        // With a base of 100 and 2.7 s elapsed, the date is 102 in second mode, because the
        // fraction is truncated, and 2800 in millisecond mode.
        get { return m_CurrentDate + (m_UseMillisecond ? (long)(ElapseTime * 1000.0f) : (int)ElapseTime); }
        set
        {
            m_CurrentDate = value;
            // Resets the reference timestamp, so the elapsed time counts again from zero after the
            // new base.
            m_RealTime = GetTime();
            ElapseTime = 0.0f;
        }
    }
    /// <summary> 开始时间 </summary>
    public long BeginDate { get; private set; }
    /// <summary> 持续时间 </summary>
    public long Duration { get; private set; }
    /// <summary> 回调 </summary>

    private event Action<TimeLine> Callback = null;
    /// <summary> 时间线结束 </summary>
    public long EndDate { get; private set; }
    /// <summary> 经过的时间 </summary>
    public float ElapseTime { get; private set; }
    private float m_RealTime = 0.0f;

    private int m_CallbackInterval = 0;
    /// <summary> 回调间隔 </summary>
    public int CallbackInterval
    {
        get { return m_CallbackInterval; }
        set
        {
            m_CallbackInterval = value;
            // Negative intervals are clamped to 0, which turns off periodic callbacks. Every
            // assignment fires the callback once and restarts the interval from now.
            if (m_CallbackInterval <= 0)
            {
                m_CallbackInterval = 0;
            }

            CallbackFun();
            m_CallbackDate = this.CurrentDate;
        }
    }
    /// <summary> 回调时间 </summary>
    private long m_CallbackDate = 0L;

    private bool m_EndCalled = false;
    /// <summary> 是否真实运行时间 (即不能被 Time.timeScale 控制) </summary>
    private bool m_UseRealTime = false;
    /// <summary> 是否毫秒精度 </summary>
    private bool m_UseMillisecond = false;
    /// <summary> 是否暂停 </summary>
    private bool m_Pause = false;
    /// <summary> 倒计时 </summary>
    public long Countdown
    {
        get
        {
            // With EndDate 60 and the current date 45 this gives 15. It gives 0 once the end is
            // reached.
            return this.CurrentDate < this.EndDate ? this.EndDate - this.CurrentDate : 0;
        }
    }

    /// <summary> 顺时针 </summary>
    public long Clockwise
    {
        get
        {
            // Gives the time since BeginDate, and the full Duration once the end has been reached.
            return CurrentDate < this.EndDate ? this.CurrentDate - this.BeginDate : this.Duration;
        }
    }
    /// <summary> 是否已销毁 </summary>
    public bool Destroyed { get; private set; }
    #endregion

    #region 公开

    public TimeLine(ulong lineId, long currentDate, long beginDate, long duration, bool useRealTime, bool useMillisecond, Action<TimeLine> callback)
    {
        this.Init(lineId, currentDate, beginDate, duration, useRealTime, useMillisecond, callback);
    }

    public void Init(ulong lineId, long currentDate, long beginDate, long duration, bool useRealTime, bool useMillisecond, Action<TimeLine> callback)
    {
        this.LineId = lineId;
        m_CurrentDate = currentDate;
        this.BeginDate = beginDate;
        this.Duration = duration;
        // Adds the callback to any handlers already attached instead of replacing them.
        this.Callback += callback;
        m_UseRealTime = useRealTime;
        m_UseMillisecond = useMillisecond;

        // For example, BeginDate 10 and Duration 30 give an end of 40.
        this.EndDate = this.BeginDate + this.Duration;
        m_RealTime = this.GetTime();
        this.ElapseTime = 0.0f;
        m_EndCalled = false;
        m_Pause = false;
        this.Destroyed = false;
    }

    public void Pause()
    {
        m_Pause = true;
    }

    public void Resume()
    {
        m_Pause = false;
    }

    public void Reset()
    {
        // Assigning the base to itself drops the time elapsed so far, so the clock returns to its
        // base date, and the end fires again when it is reached.
        this.CurrentDate = m_CurrentDate;
        m_CallbackDate = this.CurrentDate;
        m_EndCalled = false;
        m_Pause = false;
        this.CallbackFun();
    }

    #endregion

    #region API Warp
    private float GetTime()
    {
        return !m_UseRealTime ? UnityEngine.Time.time : UnityEngine.Time.realtimeSinceStartup;
    }

    private float GetDeltaTime()
    {
        return !m_UseRealTime ? UnityEngine.Time.deltaTime : UnityEngine.Time.unscaledDeltaTime;
    }
    #endregion

    #region 更新

    public void Update()
    {
        if (m_Pause)
        {
            // While paused, the reference moves forward by each frame's delta, so GetTime minus
            // the reference, and with it the current date, stays the same.
            m_RealTime += this.GetDeltaTime();
        }
        this.ElapseTime = this.GetTime() - m_RealTime;
        if (this.IsEnd())
        {
            // The end callback fires once until Reset clears the flag. Interval callbacks stop
            // after the end.
            if (!m_EndCalled)
            {
                this.CallbackFun();
                m_EndCalled = true;
            }
        }
        else
        {
            if (m_CallbackInterval > 0)
            {
                // Fires at most once per frame and moves the callback date by one interval. With
                // an interval of 5, a callback date of 0 and the current date at 12, it fires now
                // (date becomes 5) and again on the next frame (10).
                if (m_CallbackDate <= this.CurrentDate - m_CallbackInterval)
                {
                    m_CallbackDate += m_CallbackInterval;
                    CallbackFun();
                }
            }
        }
    }

    private void CallbackFun()
    {
        try
        {
            if (this.Callback != null)
            {
                this.Callback(this);
            }
        }
        catch (Exception e)
        {
            // Handler exceptions are logged and not rethrown, so Update still marks the end as
            // called.
            LogUtils.LogException(e);
        }
    }
    public void RemoveCallback(Action<TimeLine> callback)
    {
        Callback -= callback;
    }
    public bool IsEnd()
    {
        return this.CurrentDate >= this.EndDate;
    }

    public void Destroy()
    {
        // Only sets the flag. The timeline keeps working if Update is called, and it is up to the
        // owner to check the flag.
        this.Destroyed = true;
    }

    #endregion
}
