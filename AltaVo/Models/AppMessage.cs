/*
 * Carries a message record with header, body, flag and link. The two nullable IDs serialize as
 * null when unset, while LastModifUtc defaults to 0.
 */
using System;

namespace AltaVo.Models
{
    public class AppMessage
    {
        public string ID { get; set; }
        public DateTime MessageDate { get; set; }
        public string MessageHeader { get; set; }
        public string MessageBody { get; set; }
        public string MessageFlag { get; set; }
        public string MessageLink { get; set; }
        public int? AppResellerID { get; set; }
        public int? AppTenantID { get; set; }
        public long LastModifUtc { get; set; }
        public AppMessage() { }
    }
}
