/*
 * Support message record; Status is free text here, unlike Ticket, which uses TicketStatus.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.SupportApiData
{
    public class Message
    {
        public int Id { get; set; }
        public string Subject { get; set; }
        public string Department { get; set; }
        public string Status { get; set; }
        public string Text { get; set; }
    }
}
