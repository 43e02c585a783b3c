/*
 * Returns one zero-based page: page 2 at 10 per page skips 20 and takes up to 10; past the end it
 * yields an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;

namespace BelroVex.UI
{
    public static class TicketExtensions
    {
        public static IList<Ticket> GetPage(this List<Ticket> messages, int curPage, int messagesPerPage)
        {
            return messages.Skip(curPage*messagesPerPage).Take(messagesPerPage).ToList();
        }
    }
}
