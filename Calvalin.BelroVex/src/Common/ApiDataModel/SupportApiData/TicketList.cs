/*
 * Response wrapping Ticket records, though its list property is named Messages.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.SupportApiData
{
    public class TicketList:ApiResponse
    {
        public List<Ticket> Messages { get; set; }
    }
}
