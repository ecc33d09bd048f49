using System;
using System.Collections.Generic;

public class TimerManager
{
    public static TimerManager Singleton { get { return SingleManager.Singleton.GetTimeManager(); } }

    List<TimeLine> timeLines = new List<TimeLine>();

    public void Init()
    {

    }
    public void Update()
    {
        // Walks backwards so that RemoveAt does not skip the next element.
        for (int i = timeLines.Count - 1; i >= 0; i--)
        {
            if (timeLines[i] == null || timeLines[i].IsEnd() || timeLines[i].Destroyed)
            {
                // An ended timeline that is not destroyed gets one last Update, so its end
                // callback can still fire before removal.
                if (timeLines[i] != null && !timeLines[i].Destroyed)
                {
                    timeLines[i].Update();
                }

                timeLines.RemoveAt(i);
            }
            else
            {
                timeLines[i].Update();
            }
        }
    }

    /// <summary>
    /// 清空所有计时
    /// </summary>
    public static void Clear()
    {
        // Marks every timeline destroyed; they leave the list on the next manager Update, so a
        // callback may clear while the manager updates them.
        Singleton.timeLines.ForEach(item => { if (item != null) item.Destroy(); });
    }
    public static void Register(TimeLine timeLine)
    {
        Singleton.timeLines.Add(timeLine);
    }
    /// <summary> 注册一个时间线 (结束时间为 0 的毫秒精度,在游戏暂停期间会暂停计时) </summary>
    /// <param name="duration"> 持续时间 TimeMillisecond </param>
    /// <param name="callback"> 计时回调 </param>
    public static TimeLine RegisterMsec(long duration, Action<TimeLine> callback)
    {
        // Base and begin are 0, so the end date equals the duration.
        return Register(0L, 0L, 0L, duration, false, true, callback);
    }
    /// <summary> 注册一个时间线 (结束时间为 0 的秒精度,在游戏暂停期间会暂停计时) </summary>
    /// <param name="duration"> 持续时间 </param>
    /// <param name="callback"> 计时回调 </param>
    public static TimeLine Register(long duration, Action<TimeLine> callback, bool useRealTime = false)
    {
        return Register(0L, 0L, 0L, duration, useRealTime, false, callback);
    }

    public static TimeLine Register(ulong lineId, long currentDate, long beginDate, long endDate, Action<TimeLine> callback, bool useRealTime = false)
    {
        // Converts an absolute end date into a duration.
        return Register(lineId, currentDate, beginDate, endDate - beginDate, useRealTime, false, callback);
    }

    public static TimeLine Register(ulong lineId, long currentDate, long beginDate, long duration, bool useRealTime, bool useMillisecond, Action<TimeLine> callback)
    {
        // An id of 0 means a fresh id is generated.
        if (lineId == 0)
        {
            lineId = Tools.GetGuidUI64();
        }

        // If the id already exists, that instance is returned as it is. The new arguments and
        // callback are not applied to it.
        var timerLine = GetTimerLine(lineId);
        if (timerLine == null)
        {
            timerLine = new TimeLine(lineId, currentDate, beginDate, duration, useRealTime, useMillisecond, callback);
            Register(timerLine);
        }
        return timerLine;
    }
    /// <summary> 注销一个时间线 </summary>
    public static void UnRegister(TimeLine timeLine)
    {
        // This only marks the timeline. It leaves the list on the next manager Update.
        if (timeLine != null && Singleton.timeLines.Contains(timeLine))
        {
            timeLine.Destroy();
        }
    }
    /// <summary> 获取一个尚未进行的计时器 </summary>
    public static TimeLine GetTimerLine(ulong lineId)
    {
        if (lineId < 0L)
        {
            return null;
        }
        // A timeline that is destroyed but not yet removed is not returned.
        return Singleton.timeLines.Find((item) =>
        {
            return item.LineId == lineId && !item.Destroyed;
        });
    }

    /// <summary> ！！不要乱用,容易造成计时器过多!!</summary>
    public static ulong RegisterPermanent(int interval, Action callback)
    {
        ulong lineId = Tools.GetGuidUI64();
        TimeLine timerLine = null;

        if (callback == null)
        {
            // A long.MaxValue duration from base 0 means the end date is never reached.
            timerLine = new TimeLine(lineId, 0L, 0L, long.MaxValue, false, false, null);
        }
        else
        {
            timerLine = new TimeLine(lineId, 0L, 0L, long.MaxValue, false, false, tmp =>
            {
                callback();
            });
        }

        Register(timerLine);

        // Set after registering because the setter fires the callback once right away.
        timerLine.CallbackInterval = interval;

        // Callers keep this id and pass it to UnRegister(ulong) to stop the timer.
        return lineId;
    }

    public static void UnRegister(ulong lineId)
    {
        TimeLine timerLine = TimerManager.GetTimerLine(lineId);
        if (timerLine == null)
        {
            return;
        }
        UnRegister(timerLine);
    }
}
