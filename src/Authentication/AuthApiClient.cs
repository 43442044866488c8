namespace Authentication
{
    internal sealed class HeroNameAvailabilityResult
    {
        public bool Available { get; set; }
    }

    /// <summary>
    /// Response shape for a ticket list; Tickets is left as deserialized and may be null if the
    /// field is absent.
    /// </summary>
    internal sealed class SupportTicketListResult
    {
        public SupportTicketSummary[] Tickets { get; set; }
    }

    internal sealed class SupportTicketResult
    {
        /// <summary>
        /// Holds one ticket with its message thread.
        /// </summary>
        public SupportTicketSummary Ticket { get; set; }
        public SupportTicketMessage[] Messages { get; set; }
    }

    internal sealed class SupportTicketSummary
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string Subject { get; set; }
        public string Status { get; set; }
        public string Platform { get; set; }
        public string ClientVersion { get; set; }
        /// <summary>
        /// Timestamps are kept as the server's strings and are not parsed here.
        /// </summary>
        public string CreatedAt { get; set; }
        public string UpdatedAt { get; set; }
        public string LastMessageAt { get; set; }
        public string ClosedAt { get; set; }
    }

    internal sealed class SupportTicketMessage
    {
        public int Id { get; set; }
        public string AuthorType { get; set; }
        public string OperatorLabel { get; set; }
        public string Message { get; set; }
        public string CreatedAt { get; set; }
    }

}
