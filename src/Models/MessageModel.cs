/*
 * Holds one message's IDs, subject, body in two forms, sender name and number, and its dates.
 * SentDate and SentTime are separate DateTime values, and New and Status are free strings.
 */
using System;

namespace SymeRia.Models
{
    public class MessageModel
    {
        public int MessageID { get; set; }
        public short CompanyID { get; set; }
        public int UnitID { get; set; }
        public string MsgSubject { get; set; }
        public string MsgBody { get; set; }
        public string MsgBodyNoHtml { get; set; }
        public string SenderName { get; set; }
        public int FromSSN { get; set; }
        public DateTime SentDate { get; set; }
        public DateTime SentTime { get; set; }
        public string New { get; set; }
        public DateTime ShortDate { get; set; }
        public string From { get; set; }
        public string Status { get; set; }
    }
}
