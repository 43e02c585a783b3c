/*
 * Client for the support endpoint: each method posts one named action with the session id and its
 * own fields. Departments are listed so that SendMessage can open a ticket in one. Tickets are
 * requested by index and count, and a ticket's id is then used to read its messages, add an answer
 * or close it.
 */
using System;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;
using Calvalin.BelroVex.Common.Requests;

namespace Calvalin.BelroVex.Common.Apis
{
    /// <summary>
    /// Support tickets and their messages (ServerUrl.Support).
    /// </summary>
    public class SupportApi : ApiBase
    {
        public SupportApi(RequestExecutor executor) : base(executor, ServerUrl.Support)
        {
        }

        public void GetDepartments(string sid, Action<DepartmentList> callback)
        {
            Post("get_departments", callback, ("sid", sid));
        }

        /// <summary>
        /// Opens a new ticket.
        /// </summary>
        public void SendMessage(string sid, string subject, string department, string text, Action<ApiResponse> callback)
        {
            Post("send_message", callback, ("sid", sid), ("subject", subject), ("department", department), ("text", text));
        }

        public void GetTickets(string sid, int index, int count, Action<TicketList> callback)
        {
            Post("get_tickets", callback, ("sid", sid), ("index", index), ("count", count));
        }

        public void GetTicketMessages(string sid, long ticketId, Action<TicketMessages> callback)
        {
            Post("get_ticket_messages", callback, ("sid", sid), ("ticketId", ticketId));
        }

        public void CloseTicket(string sid, long ticketId, Action<ApiResponse> callback)
        {
            Post("close_ticket", callback, ("sid", sid), ("ticketId", ticketId));
        }

        /// <summary>
        /// Adds a message to an existing ticket, whereas SendMessage opens a new one.
        /// </summary>
        public void SendAnswer(string sid, long ticketId, string message, Action<ApiResponse> callback)
        {
            Post("send_answer", callback, ("sid", sid), ("ticketId", ticketId), ("message", message));
        }
    }
}
