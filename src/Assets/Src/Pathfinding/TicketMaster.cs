/*
 * Runs work off the main thread and hands the results back on it. GetTicket wraps a request in a
 * Ticket and puts it in a priority queue shared with the TicketProcessor workers started in Awake.
 * Each worker dequeues a ticket, runs its processingRequest on a thread-pool thread and pushes the
 * result onto a concurrent queue. Update drains that queue on the main thread, a few results per
 * frame, and calls the listener unless ReturnTicket has cancelled the ticket. OnDestroy sets each
 * worker's stop flag, which ends its loop after the current pass.
 */
using Assets.Src.GridLayout;
using Priority_Queue;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Assets.Src.Pathfinding
{
    /// <summary>
    /// One unit of work: processingRequest runs on a worker thread, listener later receives its
    /// result on the main thread, and ticketPriority sets the queue order.
    /// </summary>
    public struct TicketRequest
    {
        public int id;
        public Action<object> listener;
        public TicketPriority ticketPriority;
        public Func<object> processingRequest;

        public TicketRequest(int id, TicketPriority ticketPriority, Action<object> listener, Func<object> processingRequest)
        {
            this.id = id;
            this.ticketPriority = ticketPriority;
            this.listener = listener;
            this.processingRequest = processingRequest;
        }
    }

    /// <summary>
    /// Pairs a worker's result with its ticket so Update can check for cancellation before calling
    /// the listener.
    /// </summary>
    public struct TicketResponse
    {
        public object result;
        public Ticket ticket;

        public TicketResponse(object result, Ticket ticket)
        {
            this.result = result;
            this.ticket = ticket;
        }
    }

    public class TicketMaster : MonoBehaviour
    {
        /// <summary>
        /// The number of worker threads that run in parallel to handle the processing tasks
        /// </summary>
        public int workerCount = 3;

        /// <summary>
        /// The limit of results that are dispatched per frame. Might need some fine tuning
        /// </summary>
        public int maxResultsPerUpdate = 4;

        /// <summary>
        /// Shared with every TicketProcessor. The queue dequeues the smallest priority value first,
        /// and the integer value of TicketPriority is used as that value.
        /// </summary>
        private SimplePriorityQueue<Ticket, int> tickets = new SimplePriorityQueue<Ticket, int>();
        /// <summary>
        /// Filled by worker threads and emptied only in Update, so listeners run on the main
        /// thread.
        /// </summary>
        private ConcurrentQueue<TicketResponse> finishedTickets = new ConcurrentQueue<TicketResponse>();
        private List<TicketProcessor> ticketProcessors = new List<TicketProcessor>();
        /// <summary>
        /// Counts the results dispatched in the current Update call; it is reset at the start of
        /// each frame.
        /// </summary>
        private int resultsPerUpdate;

        private void Awake()
        {
            // Each worker loops until OnDestroy stops it, occupying one thread-pool thread until
            // then.
            for (int i = 0; i < workerCount; ++i)
            {
                // Each processor gets the same two queues, so any worker can take any ticket.
                ticketProcessors.Add(new TicketProcessor(tickets, finishedTickets));
                ThreadPool.QueueUserWorkItem(ticketProcessors[i].DoWork);
            }

            // These values are only logged, to show how much of the pool the workers take up.
            ThreadPool.GetAvailableThreads(out int workerThreadsAvailable, out int completionThreadsAvailable);
            ThreadPool.GetMinThreads(out int minWorkerThreads, out int minCompletionThreads);
            ThreadPool.GetMaxThreads(out int maxWorkerThreads, out int maxCompletionThreads);

            Debug.Log("Ticket master started with (worker/completion) threads " +
                $"max: ({maxWorkerThreads}/{maxCompletionThreads}) " + 
                $"min: ({minWorkerThreads}/{minCompletionThreads}) " +
                $"available: ({workerThreadsAvailable}/{completionThreadsAvailable}))");
        }

        private void OnDestroy()
        {
            // Each worker notices the flag at its next loop check, so a request that is already
            // running finishes first.
            ticketProcessors.ForEach(p => p.Stop());
        }

        private void Update()
        {
            resultsPerUpdate = 0;
            // Caps dispatching at maxResultsPerUpdate per frame to spread listener cost across
            // frames. With the default 4 and 10 finished results, 4 go out this frame, 4 the next
            // and 2 after that. Cancelled tickets still use up a slot.
            while (resultsPerUpdate < maxResultsPerUpdate && finishedTickets.TryDequeue(out TicketResponse ticketResponse))
            {
                resultsPerUpdate++;

                // Cancelled tickets are dropped here. Their request may already have run, but the
                // listener never sees the result.
                if (!ticketResponse.ticket.IsCancelled)
                {
                    ticketResponse.ticket.ticketRequest.listener?.Invoke(ticketResponse.result);
                }
            }
        }

        /// <summary>
        /// Get a ticket to process some data in another thread
        /// </summary>
        /// <param name="ticketRequest">The TicketRequest object with the required properties <see cref="TicketRequest"/> </param>
        /// <returns>The ticket object</returns>
        public Ticket GetTicket(TicketRequest ticketRequest)
        {
            // Both delegates are required because a worker invokes processingRequest and Update
            // invokes listener without further checks.
            if (ticketRequest.listener == null || ticketRequest.processingRequest == null)
            {
                throw new ArgumentException("Must parse a valid listener and processingRequest");
            }

            Ticket ticket = new Ticket(ticketRequest.id, ticketRequest);

            // The priority is cast to int for the queue, and workers can take the ticket as soon
            // as it is enqueued.
            tickets.Enqueue(ticket, (int)ticketRequest.ticketPriority);
            return ticket;
        }

        /// <summary>
        /// Return / Cancel a ticket. The listener will not be called anymore
        /// </summary>
        public void ReturnTicket(Ticket ticket)
        {
            // Null is accepted so a caller can pass a ticket field that currently holds no ticket.
            if (ticket == null)
            {
                return;
            }

            // Removes the ticket if no worker has taken it yet. If one has, the flag alone stops
            // Update from delivering the result.
            tickets.TryRemove(ticket);
            ticket.IsCancelled = true;
        }

        /// <summary>
        /// Queues a batch of path requests against a Pathfinder using temporary tiles, so priority
        /// order and cancellation can be seen in the log output.
        /// </summary>
        private void RunTestCase()
        {
            Pathfinder tempPathfinder = FindObjectOfType<Pathfinder>();
            // 40 x-values times 4 y-values queue 160 Medium tickets.
            for (int x = -20; x < 20; ++x)
            {
                // Copies the loop variables so each lambda captures its own x and y; a for loop's
                // variable is shared across all its iterations.
                int x_scoped = x;
                for (int y = -2; y < 2; ++y)
                {
                    int y_scoped = y;
                    GetTicket(new TicketRequest
                    {
                        id = GetInstanceID(),
                        listener = result =>
                        {
                            Stack<Point2D> path = result as Stack<Point2D>;
                            Debug.Log($"({x_scoped},{y_scoped}): Got a path response with {path.Count} steps");
                        },
                        processingRequest = () =>
                        {
                            Tile tempStartTile = new Tile() { location = new Point2D(x_scoped, y_scoped) };
                            Tile tempEndTile = new Tile() { location = new Point2D(20, 4) };
                            return tempPathfinder.GetPath(tempStartTile, tempEndTile);
                        },
                        ticketPriority = TicketPriority.Medium,
                    });
                }
            }

            // Queued after the Medium batch but with High priority, so workers take it ahead of
            // any Medium ticket still waiting.
            GetTicket(new TicketRequest
            {
                id = GetInstanceID(),
                listener = result =>
                {
                    Stack<Point2D> path = result as Stack<Point2D>;
                    Debug.Log($"High prio path done: {path.Count} steps");
                },
                processingRequest = () =>
                {
                    Tile tempStartTile = new Tile() { location = new Point2D(-12, 5) };
                    Tile tempEndTile = new Tile() { location = new Point2D(20, 5) };
                    return tempPathfinder.GetPath(tempStartTile, tempEndTile);
                },
                ticketPriority = TicketPriority.High,
            });


            // Low priority, so it is taken only once no higher-priority ticket is waiting.
            GetTicket(new TicketRequest
            {
                id = GetInstanceID(),
                listener = result =>
                {
                    Stack<Point2D> path = result as Stack<Point2D>;
                    Debug.Log($"That one annoying path at the end: {path.Count} steps");
                },
                processingRequest = () =>
                {
                    Tile tempStartTile = new Tile() { location = new Point2D(-12, 5) };
                    Tile tempEndTile = new Tile() { location = new Point2D(20, 5) };
                    return tempPathfinder.GetPath(tempStartTile, tempEndTile);
                },
                ticketPriority = TicketPriority.Low,
            });

            Ticket ticket = GetTicket(new TicketRequest
            {
                id = GetInstanceID(),
                listener = result =>
                {
                    Stack<Point2D> path = result as Stack<Point2D>;
                    Debug.Log($"The ticket that was cancelled. This should not have finished: {path.Count} steps");
                },
                processingRequest = () =>
                {
                    Tile tempStartTile = new Tile()
                    {
                        location = new Point2D(-12, 5)
                    };
                    Tile tempEndTile = new Tile()
                    {
                        location = new Point2D(20, 5)
                    };
                    return tempPathfinder.GetPath(tempStartTile, tempEndTile);
                },
                ticketPriority = TicketPriority.Low,
            });
            // Cancelled right after queuing: it is removed if still waiting, otherwise the
            // IsCancelled check in Update suppresses its log line.
            ReturnTicket(ticket);
        }
    }

    /// <summary>
    /// Worker loop that runs on a thread-pool thread. It shares the pending queue with the other
    /// workers and TicketMaster, and posts its results to the finished queue.
    /// </summary>
    public class TicketProcessor
    {
        private readonly SimplePriorityQueue<Ticket, int> tickets;
        private readonly ConcurrentQueue<TicketResponse> finishedTickets;
        /// <summary>
        /// Set from the main thread by Stop and read on the worker thread as the loop condition.
        /// </summary>
        private bool stop;

        public TicketProcessor(SimplePriorityQueue<Ticket, int> tickets, ConcurrentQueue<TicketResponse> finishedTickets)
        {
            this.tickets = tickets;
            this.finishedTickets = finishedTickets;
        }

        public void Stop()
        {
            stop = true;
        }

        public void DoWork(object state)
        {
            while (!stop)
            {
                Ticket ticket = null;
                int ticketPriority = 0;
                try
                {
                    // An empty queue makes the worker sleep 5 ms before polling again.
                    if (!tickets.TryDequeue(out ticket))
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(5));
                        continue;
                    }

                    // Saved before processing so an aborted ticket can be queued again with its
                    // original priority.
                    ticketPriority = (int)ticket.ticketRequest.ticketPriority;

                    // Every dequeued ticket waits 100 ms before its request runs, and the thread
                    // is held for that time.
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    object result = ticket.ticketRequest.processingRequest.Invoke();

                    TicketResponse response = new TicketResponse(result, ticket);
                    // Results are queued even for tickets cancelled after they were dequeued;
                    // Update filters those out.
                    finishedTickets.Enqueue(response);
                }
                catch(ThreadAbortException)
                {
                    // ticket is still null when the abort came before a dequeue succeeded, so
                    // nothing is put back.
                    if (ticket != null)
                    {
                        // Return the ticket to the queue if we aborted
                        tickets.Enqueue(ticket, ticketPriority);
                    }
                }
                catch(Exception e)
                {
                    // Any other exception is logged and the ticket is dropped; its listener is
                    // never called, and the worker keeps looping.
                    Debug.Log("Ticket processor uncaught exception: " + e);
                }
            }
        }
    }
}
