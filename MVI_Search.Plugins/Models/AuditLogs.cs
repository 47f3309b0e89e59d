/*
 * Plain property bags with no logic of their own: every member is a public auto-property, and
 * nothing is validated, defaulted or shared between the three types. The audit checks in
 * MVISearchPluginsTests look for JSON keys spelled like these properties (Type, SSN, Veteran,
 * Accessed) in the posted entries, so the property names are what a reader of the log searches on.
 */
using System;

namespace MVI_Search.Plugins.Models
{
    /// <summary>
    /// An audit entry of a person search request or of one person in its response.
    /// </summary>
    public class MVILog
    {
        /// <summary>
        /// The audit tests expect "Request" on the entry of a search request and "Response" on the
        /// entry of a person in its answer.
        /// </summary>
        public string Type { get; set; }

        public string RequestType { get; set; }

        public string Organization_Name { get; set; }

        public string UserName { get; set; }

        public string SessionId { get; set; }

        public DateTime CreatedOn { get; set; }

        public bool Attended { get; set; }

        public string ClassCode { get; set; }

        public string Source { get; set; }

        public string ICN { get; set; }

        public string EDIPI { get; set; }

        public string SSN { get; set; }

        public string First { get; set; }

        public string Middle { get; set; }

        public string Last { get; set; }

        public string DOB { get; set; }

        public string Sex { get; set; }

        public string MMN { get; set; }

        public string POBC { get; set; }

        public string POBS { get; set; }

        public string Address { get; set; }

        public string Phone { get; set; }
    }

    /// <summary>
    /// An audit entry of a selected-person response.
    /// </summary>
    public class MVILog2
    {
        public string Organization_Name { get; set; }

        public string UserName { get; set; }

        public string SessionId { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ICN { get; set; }

        public string IDs { get; set; }

        public string EDIPI { get; set; }

        public string SSN { get; set; }

        public string DOB { get; set; }

        public string Phone { get; set; }
    }

    /// <summary>
    /// An audit entry of an access to a sensitive record.
    /// </summary>
    public class SensitiveLog
    {
        public string Organization_Name { get; set; }

        public string Who_Accessed { get; set; }

        public string Veteran { get; set; }

        public bool Sensitive_Veteran { get; set; }

        /// <summary>
        /// In the tests, a person left out of a VRE search answer is logged with Accessed false.
        /// </summary>
        public bool Accessed { get; set; }

        /// <summary>
        /// Unlike CreatedOn in the other two entry types, the access time is kept as text, so its
        /// format is whatever the writer puts in.
        /// </summary>
        public string Access_Time { get; set; }

        public string HDR_Response_Code { get; set; }

        public string SessionId { get; set; }
    }
}
