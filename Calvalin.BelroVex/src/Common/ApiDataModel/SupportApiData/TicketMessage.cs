/*
 * Ticket message record; Date stays a string, so any parsing is left to callers.
 */
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel.SupportApiData
{
    public class TicketMessage
    {
        public Sender Sender { get; set; }

        public string Date { get; set; }
        public string Text { get; set; }
        public string Answer { get; set; }
    }
}
