/*
 * Drives Scheduler by hand: each test schedules Record, steps frames of fixed deltaTime through
 * Frames and checks the values Record logged. The constructor empties all three static scheduler
 * tables so no entry carries over between tests. Frames is internal so SharedZlibHelperTests can
 * pump the scheduler too.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Scheduler and SharedZlibHelper.CompressionProvider are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SchedulerTests
{
    private readonly List<float> _calls = new List<float>();

    public SchedulerTests()
    {
        Scheduler._scheduleFuns.Clear();
        Scheduler._scheduleAddFuns.Clear();
        Scheduler._scheduleDelFuns.Clear();
    }

    private void Record(float t)
    {
        _calls.Add(t);
    }

    internal static void Frames(int count, float dt = 0.3f)
    {
        for (int i = 0; i < count; ++i)
        {
            Time.deltaTime = dt;
            Scheduler.Update();
        }
    }

    [Fact]
    public void DeltaEntryIsCalledOncePerDeltaWithTheDelta()
    {
        // At 0.3 per frame the 0.5 delta is first reached on the second frame, and each call gets
        // the delta itself, not the elapsed time.
        Scheduler.Schedule(Record, 0.5f);
        Frames(1);
        Assert.Empty(_calls);
        Frames(1);
        Assert.Equal(new[] { 0.5f }, _calls);
        Frames(2);
        Assert.Equal(new[] { 0.5f, 0.5f }, _calls);
    }

    [Fact]
    public void DurationEntryStopsAfterItAndLeavesTheTable()
    {
        // Frames end at 0.3, 0.6, 0.9 and 1.2 seconds; the fourth call gets only the 0.1 left
        // before the 1-second duration ends.
        Scheduler.Schedule(Record, 0, 0, 1);
        Frames(4);
        Assert.Equal(4, _calls.Count);
        Assert.Equal(0.1f, _calls[3], 3);
        Frames(2);
        Assert.Equal(4, _calls.Count);
        Assert.Empty(Scheduler._scheduleFuns);
    }

    [Fact]
    public void UnScheduleStopsAnEntry()
    {
        Scheduler.Schedule(Record);
        Frames(1);
        Scheduler.UnSchedule(Record);
        Frames(2);
        Assert.Single(_calls);
    }

    [Fact]
    public void FirstCallAfterADelayGetsThePartOfTheFramePastTheDelay()
    {
        // Frames end at 0.3, 0.6 and 0.9, then at 1.2, which is 0.2 past the 1-second delay.
        Scheduler.Schedule(Record, 0, 1);
        Frames(3);
        Assert.Empty(_calls);
        Frames(1);
        Assert.Equal(0.2f, Assert.Single(_calls), 3);

        // With a delta, the first interval call comes once the delta has run past the delay.
        _calls.Clear();
        // Removes the first entry so only the new one can record.
        Scheduler._scheduleFuns.Clear();
        Scheduler.Schedule(Record, 0.5f, 1);
        Frames(4);
        Assert.Empty(_calls);
        Frames(1);
        Assert.Equal(new[] { 0.5f }, _calls);
    }

    [Fact]
    public void RescheduledRunningEntryWaitsOutItsDelayAgain()
    {
        Scheduler.Schedule(Record, 0, 1);
        Frames(4);
        // If the old timing kept running, Record would be called in the next three frames.
        Scheduler.Schedule(Record, 0, 1);
        _calls.Clear();
        Frames(3);
        Assert.Empty(_calls);
        Frames(1);
        Assert.Equal(0.2f, Assert.Single(_calls), 3);
    }
}
