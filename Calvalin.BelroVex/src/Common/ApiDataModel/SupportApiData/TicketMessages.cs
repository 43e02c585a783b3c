/*
 * Response wrapping the TicketMessage entries in its Messages list.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.SupportApiData
{
    public class TicketMessages:ApiResponse
    {
        public List<TicketMessage> Messages { get; set; }
    }
}
