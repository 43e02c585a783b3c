/*
 * Response wrapping a list of Message records in the support model.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.SupportApiData
{
    public class MessageList:ApiResponse
    {
        public List<Message> Messages { get; set; }
    }
}
