/*
 * One flat row type serves both directions: FindCreateContactAction reads it from the "Person" of
 * its input, and MVISearchAction answers a JSON list of it. In that list, a search that finds
 * nobody comes back as a row carrying ExceptionMessage rather than as a thrown error.
 */
using System;

namespace MVI_Search.Plugins.Models
{
    /// <summary>
    /// A person as the activities read it from a request and write it to a response (JSON).
    /// </summary>
    public class Person
    {
        public Guid Id { get; set; }

        public Guid personId { get; set; }

        public string FullName { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// For a sensitive person the tests get SSN and DOBString back masked with X characters
        /// instead of the digits.
        /// </summary>
        public string SSN { get; set; }

        public string DOBString { get; set; }

        public string MVIDOBString { get; set; }

        public string Gender { get; set; }

        public string MMN { get; set; }

        public string POBC { get; set; }

        public string POBS { get; set; }

        public string FullAddress { get; set; }

        public string PrimaryPhone { get; set; }

        public string BranchOfService { get; set; }

        public string DeceasedDate { get; set; }

        public bool IdentityTheft { get; set; }

        public string RecordSource { get; set; }

        public string SearchType { get; set; }

        public bool IsAttended { get; set; }

        public string ClassCode { get; set; }

        public string ICN { get; set; }

        public string PatientMviIdentifier { get; set; }

        public string PatientId { get; set; }

        public string SiteId { get; set; }

        /// <summary>
        /// ParticipantID, FileNumber and EDIPI start as empty strings, not null; the tests pick the
        /// one row with a file number by FileNumber != "".
        /// </summary>
        public string ParticipantID { get; set; } = "";

        public string FileNumber { get; set; } = "";

        public string EDIPI { get; set; } = "";

        /// <summary>
        /// Holds text whose form depends on the call: a number such as "2" in a find-or-create
        /// request, where only a level above zero marks the contact sensitive.
        /// </summary>
        public string VeteranSensitivityLevel { get; set; }

        public string url { get; set; }

        public bool ExceptionOccured { get; set; }

        public string ExceptionMessage { get; set; }

        public string ReturnMessage { get; set; }
    }
}
