/*
 * Checks the TicketMaster that runs work off the main thread. Work runs on a worker, and its
 * result reaches the listener on the main thread during a frame. Higher priorities go first,
 * results are capped per frame, returned tickets are dropped, and a destroyed TicketMaster runs
 * nothing more. The later tests hold a lone worker with Occupy and read the done and finished
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Src.Pathfinding;
using UnityEngine;
using Xunit;

public class TicketMasterTests
{
    [Fact]
    public void WorkRunsOnAWorkerAndItsResultReachesTheListenerInUpdate()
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

        // The listener ran inside a frame on the test thread, while the work ran on another
        // thread. 41 points matches the path in GridTests.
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
        // The worker count and the per-frame cap are set between NewScene and LoadScene, as
        // Play.Level changes a level before it loads.
        ticketMaster.workerCount = 1;
        ticketMaster.maxResultsPerUpdate = maxResultsPerUpdate;
        Engine.LoadScene();
        return ticketMaster;
    }

    /// <summary>
    /// xUnit builds a new instance of this class for each test, so these start empty, unset and at
    /// zero every time.
    /// </summary>
    private readonly List<string> done = new List<string>();
    private readonly ManualResetEventSlim release = new ManualResetEventSlim();
    private int finished;

    private TicketRequest Request(string name, TicketPriority priority)
    {
        // The listener records the name, so done shows the delivery order. The work only counts
        // itself in finished.
        return new TicketRequest(0, priority, result => done.Add(name), () => Interlocked.Increment(ref finished));
    }

    /// <summary>
    /// Holds the one worker with a ticket until release is set, so the tickets queued meanwhile wait.
    /// </summary>
    private Ticket Occupy(TicketMaster ticketMaster, string name)
    {
        var busy = new ManualResetEventSlim();
        var ticket = ticketMaster.GetTicket(new TicketRequest(0, TicketPriority.Low, result => done.Add(name), () =>
        {
            busy.Set();
            release.Wait();
            return Interlocked.Increment(ref finished);
        }));
        // Waiting until the worker has started this ticket ensures that the tickets asked for next
        // queue behind it.
        Assert.True(busy.Wait(2000));
        return ticket;
    }

    [Fact]
    public void HighRunsBeforeLowAndResultsAreCappedPerFrame()
    {
        var ticketMaster = LoneTicketMaster(2);
        Occupy(ticketMaster, "blocker");
        ticketMaster.GetTicket(Request("low", TicketPriority.Low));
        ticketMaster.GetTicket(Request("medium", TicketPriority.Medium));
        ticketMaster.GetTicket(Request("high", TicketPriority.High));

        release.Set();
        Assert.True(SpinWait.SpinUntil(() => finished == 4, 3000));
        Thread.Sleep(200);
        Engine.Frame(0.02f);
        // With a cap of 2, the first frame delivers only the blocker and high, and the next
        // delivers medium then low. So high came first though it was queued last.
        Assert.Equal(new[] { "blocker", "high" }, done);
        Engine.Frame(0.02f);
        Assert.Equal(new[] { "blocker", "high", "medium", "low" }, done);
    }

    [Fact]
    public void ReturnedTicketsNeverReachTheirListener()
    {
        var ticketMaster = LoneTicketMaster(4);
        var running = Occupy(ticketMaster, "running");
        var queued = ticketMaster.GetTicket(Request("queued", TicketPriority.Low));
        ticketMaster.ReturnTicket(queued);
        ticketMaster.ReturnTicket(running);
        ticketMaster.ReturnTicket(null);
        release.Set();
        Play.Run(0.4f);

        // Only the blocker's work ran: the queued ticket was dropped before it started, and the
        // running one's result never reached its listener. Returning null is ignored.
        Assert.Equal(1, finished);
        Assert.Empty(done);
    }

    [Fact]
    public void ADestroyedTicketMasterStopsItsWorkers()
    {
        var ticketMaster = LoneTicketMaster(4);
        Engine.NewScene();
        // NewScene destroys the TicketMaster, so a ticket asked for afterwards never runs.
        Thread.Sleep(100);
        ticketMaster.GetTicket(Request("late", TicketPriority.High));
        Thread.Sleep(400);
        Assert.Equal(0, finished);
    }

    [Fact]
    public void RequestsWithoutListenerOrWorkAreRefused()
    {
        var ticketMaster = LoneTicketMaster(4);
        Assert.Throws<ArgumentException>(() => ticketMaster.GetTicket(new TicketRequest(0, TicketPriority.High, null, () => 1)));
        Assert.Throws<ArgumentException>(() => ticketMaster.GetTicket(new TicketRequest(0, TicketPriority.High, r => { }, null)));
    }
}
