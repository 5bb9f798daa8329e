/*
 * Bundles the data for one email: the recipients as a single comma-separated string, a subject,
 * notes, a reply-to address, a work order and a list of attachments.
 */
using FacilityManager.Utils;
using System.Collections.Generic;

namespace FacilityManager.Models
{
    public class EmailRequest
    {
        public string EmailToCommaSeparated { get; set; }
        public string EmailSubject { get; set; }
        public string Notes { get; set; }
        public string ReplyToEmail {get; set; }
        public WorkOrder WorkOrder { get; set; }
        public List<Attachment> EmailAttachments { get; set; }
    }
}
