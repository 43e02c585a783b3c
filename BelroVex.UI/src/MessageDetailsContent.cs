/*
 * XML-serializable record of a message's subject, department, ticket status and text, each written
 * as its own element.
 */
using System;
using Calvalin.BelroVex.Common.Enums;
using System.Xml.Serialization;

namespace BelroVex.UI
{
    [Serializable]
    public class MessageDetailsContent
    {
        [XmlElement]
        public string Subject;

        [XmlElement]
        public string Department;

        [XmlElement]
        public TicketStatus TicketStatus;

        [XmlElement]
        public string Message;
    }
}
