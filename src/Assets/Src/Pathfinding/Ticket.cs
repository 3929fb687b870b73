namespace Assets.Src.Pathfinding
{
    /// <summary>
    /// The queue serves the lowest number first.
    /// </summary>
    public enum TicketPriority
    {
        High,
        Medium,
        Low
    }

    /// <summary>
    /// A queued TicketRequest; cancelling it keeps its listener from running.
    /// </summary>
    public class Ticket
    {
        public Ticket(int id, TicketRequest ticketRequest)
        {
            this.id = id;
            this.ticketRequest = ticketRequest;
        }

        public int id { get; }

        public TicketRequest ticketRequest { get; set; }

        public bool IsCancelled { get; set; }
    }
}
