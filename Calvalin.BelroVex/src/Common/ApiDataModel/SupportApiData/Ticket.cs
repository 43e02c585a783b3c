/*
 * Support ticket with a long Id, a typed TicketStatus, and a Sender that is Customer or Support.
 */
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel.SupportApiData
{
    public class Ticket
    {
        public Sender Sender { get; set; }

        public long Id { get; set; }
        public string Subject { get; set; }
        public string Department { get; set; }
        public TicketStatus Status { get; set; }
    }
}
