/*
 * XML-serializable record that identifies a ticket by id, with its subject, status, sender and
 * department, each written as its own element.
 */
using System;
using System.Xml.Serialization;
using Calvalin.BelroVex.Common.Enums;

namespace BelroVex.UI
{
    [Serializable]
    public class TicketMessagesContent
    {
        [XmlElement]
        public long TicketId;

        [XmlElement]
        public string Subject;

        [XmlElement]
        public TicketStatus TicketStatus;

        [XmlElement]
        public Sender TicketSender;

        [XmlElement]
        public string Department;
    }
}
