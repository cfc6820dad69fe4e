/*
 * Runs delegates from a frame-driven loop. Schedule and UnSchedule only queue requests in two
 * pending collections. Each Update call first applies removals, then additions, then advances
 * every active entry by Time.deltaTime. An entry can wait out an initial delay and stop after a
 * duration counted from when it was added. It either runs on every Update with that frame's time,
 * or at a fixed interval with the interval as its argument. Deferring changes keeps _scheduleFuns
 * unchanged while it is enumerated, so callbacks may schedule or unschedule freely.
 */
using UnityEngine;
using System.Collections.Generic;

public class SchedulerInfo
{
    public SchedulerFun func;
    public bool isToggle;
    public float delay;
    public float delta;
    public float duration;
    /// <summary>
    /// Seconds since the entry was added or last rescheduled, including the delay period.
    /// </summary>
    public float elapsed;
    /// <summary>
    /// Time gathered toward the next interval call; the interval is subtracted after each call so
    /// any surplus carries over.
    /// </summary>
    public float lastToggle;
}

public class Scheduler
{
    /// <summary>
    /// Keyed by delegate; delegates with the same target and method compare equal, so a new
    /// delegate made from the same method finds the existing entry.
    /// </summary>
    public static Dictionary<SchedulerFun, SchedulerInfo> _scheduleFuns = new Dictionary<SchedulerFun, SchedulerInfo>();
    public static Dictionary<SchedulerFun, SchedulerInfo> _scheduleAddFuns = new Dictionary<SchedulerFun, SchedulerInfo>();
    public static List<SchedulerFun> _scheduleDelFuns = new List<SchedulerFun>();

    public static void Schedule(SchedulerFun func,
                                float delta    = 0,
                                float delay    = 0,
                                float duration = -1)
    {
        if (func == null)
            return;

        SchedulerInfo si;
        // Scheduling the same function again before Update overwrites the pending settings instead
        // of queueing it twice.
        if (!_scheduleAddFuns.TryGetValue(func, out si))
        {
            si = new SchedulerInfo();
            _scheduleAddFuns.Add(func, si);
        }
        
        si.delay    = delay;
        si.delta    = delta;
        si.duration = duration;
        si.func     = func;
    }

    public static void UnSchedule(SchedulerFun func)
    {
        if (func != null)
            _scheduleDelFuns.Add(func);
    }
    
    public static void Update()
    {
        // Removals run before additions, so UnSchedule followed by Schedule in the same frame
        // leaves the function scheduled.
        foreach (SchedulerFun func in _scheduleDelFuns)
        {
            if (_scheduleFuns.ContainsKey(func))
                _scheduleFuns.Remove(func);
        }
        
        _scheduleDelFuns.Clear();

        foreach(var e in _scheduleAddFuns)
        {
            SchedulerInfo si;
            // An already active function keeps its entry but restarts all its timing from zero.
            if (_scheduleFuns.TryGetValue(e.Key, out si))
            {
                si.delay    = e.Value.delay;
                si.delta    = e.Value.delta;
                si.duration = e.Value.duration;
                si.func     = e.Value.func;
                si.elapsed  = 0f;
                si.lastToggle = 0f;
                si.isToggle = false;
            }
            else
            {
                _scheduleFuns.Add(e.Key, e.Value);
            }
        }
        
        _scheduleAddFuns.Clear();

        foreach (var e in _scheduleFuns)
        {
            SchedulerInfo si = e.Value;

            float dt = Time.deltaTime;

            si.elapsed += dt;

            if (!si.isToggle)
            {
                if (si.delay > 0)
                {
                    if (si.elapsed >= si.delay)
                    {
                        si.isToggle = true;
                        // Only the time past the delay counts: with delay 1 and elapsed going from
                        // 0.9 to 1.1, dt becomes 0.1.
                        dt = si.elapsed - si.delay;
                    }
                }
                else
                {
                    si.isToggle = true;
                }
            }

            if (si.isToggle)
            {
                // Duration is compared with elapsed, which includes the delay, so delay 1 and
                // duration 3 give about two seconds of activity.
                if (si.duration >= 0 &&
                    si.elapsed >= si.duration)
                {
                    si.isToggle = false;
                    // Trims dt to the part before the end: duration 2, elapsed 2.05 and dt 0.1
                    // give 0.05; the entry itself is removed on the next Update.
                    dt += si.duration - si.elapsed;
                    _scheduleDelFuns.Add(si.func);
                }

                if (si.delta > 0)
                {
                    si.lastToggle += dt;
                    // At most one call per Update even if several intervals have passed; the
                    // backlog stays in lastToggle for later frames.
                    if (si.lastToggle >= si.delta)
                    {
                        si.func(si.delta);
                        si.lastToggle -= si.delta;
                    }
                }
                else
                {
                    si.func(dt);
                }
            }
        }
    }
}
