using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Src.Pathfinding;
using UnityEngine;
using Xunit;

public class TicketMasterTests
{
    [Fact]
    public void Job3_WorkRunsOnAWorkerAndItsResultReachesTheListenerInUpdate()
    {
        var level = Play.Level();
        var mainThread = Environment.CurrentManagedThreadId;
        int workerThread = 0, listenerThread = 0;
        Stack<Point2D> path = null;
        level.ticketMaster.GetTicket(new TicketRequest(1, TicketPriority.High,
            result =>
            {
                listenerThread = Environment.CurrentManagedThreadId;
                path = (Stack<Point2D>)result;
            },
            () =>
            {
                workerThread = Environment.CurrentManagedThreadId;
                return level.pathfinder.GetPath(level.Tile(-16, 0), level.Tile(16, 0));
            }));

        Assert.True(Play.Run(2, () => path != null));
        Assert.Equal(41, path.Count);
        Assert.NotEqual(mainThread, workerThread);
        Assert.Equal(mainThread, listenerThread);
    }

    /// <summary>
    /// A scene holding only a TicketMaster with one worker, so the order of the work can be seen.
    /// </summary>
    private static TicketMaster LoneTicketMaster(int maxResultsPerUpdate)
    {
        Engine.NewScene();
        var ticketMaster = new GameObject("TicketMaster").AddComponent<TicketMaster>();
        ticketMaster.workerCount = 1;
        ticketMaster.maxResultsPerUpdate = maxResultsPerUpdate;
        Engine.LoadScene();
        return ticketMaster;
    }

    private static TicketRequest Request(List<string> done, string name, TicketPriority priority, Func<object> work = null)
    {
        return new TicketRequest(0, priority, result => done.Add(name), work ?? (() => name));
    }

    [Fact]
    public void HighRunsBeforeLowAndResultsAreCappedPerFrame()
    {
        var ticketMaster = LoneTicketMaster(2);
        var done = new List<string>();
        var busy = new ManualResetEventSlim();
        var release = new ManualResetEventSlim();
        var finished = 0;
        ticketMaster.GetTicket(Request(done, "blocker", TicketPriority.Low, () =>
        {
            busy.Set();
            release.Wait();
            return Interlocked.Increment(ref finished);
        }));
        Assert.True(busy.Wait(2000));
        foreach (var (name, priority) in new[] { ("low", TicketPriority.Low), ("medium", TicketPriority.Medium), ("high", TicketPriority.High) })
        {
            ticketMaster.GetTicket(Request(done, name, priority, () => Interlocked.Increment(ref finished)));
        }

        release.Set();
        Assert.True(SpinWait.SpinUntil(() => finished == 4, 3000));
        Thread.Sleep(50);
        Engine.Frame(0.02f);
        Assert.Equal(new[] { "blocker", "high" }, done);
        Engine.Frame(0.02f);
        Assert.Equal(new[] { "blocker", "high", "medium", "low" }, done);
    }

    [Fact]
    public void ReturnedTicketsNeverReachTheirListener()
    {
        var ticketMaster = LoneTicketMaster(4);
        var done = new List<string>();
        var busy = new ManualResetEventSlim();
        var release = new ManualResetEventSlim();
        var finished = 0;
        var running = ticketMaster.GetTicket(Request(done, "running", TicketPriority.Low, () =>
        {
            busy.Set();
            release.Wait();
            return Interlocked.Increment(ref finished);
        }));
        Assert.True(busy.Wait(2000));
        var queued = ticketMaster.GetTicket(Request(done, "queued", TicketPriority.Low, () => Interlocked.Increment(ref finished)));
        ticketMaster.ReturnTicket(queued);
        ticketMaster.ReturnTicket(running);
        ticketMaster.ReturnTicket(null);
        release.Set();
        Play.Run(0.4f);

        Assert.Equal(1, finished);
        Assert.Empty(done);
    }

    [Fact]
    public void RequestsWithoutListenerOrWorkAreRefused()
    {
        var ticketMaster = LoneTicketMaster(4);
        Assert.Throws<ArgumentException>(() => ticketMaster.GetTicket(new TicketRequest(0, TicketPriority.High, null, () => 1)));
        Assert.Throws<ArgumentException>(() => ticketMaster.GetTicket(new TicketRequest(0, TicketPriority.High, r => { }, null)));
    }
}
