namespace MVI_Search.Plugins.Messages
{
    /// <summary>
    /// Request of the service's SearchPerson: the traits to search people by.
    /// </summary>
    public class PersonSearchRequest : VeisRequest
    {
        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string FamilyName { get; set; }

        public string BirthDate { get; set; }

        public string SocialSecurityNumber { get; set; }

        public string Gender { get; set; }

        public string MMN { get; set; }

        public string PhoneNumber { get; set; }

        public string Address { get; set; }

        public string POBC { get; set; }

        public string POBS { get; set; }

        public string Edipi { get; set; }

        public string PatientIdentifier { get; set; }

        public string IdentifierClassCode { get; set; }

        public bool IsAttended { get; set; }
    }

    /// <summary>
    /// Request of the service's DeterministicSearch: the same traits as a person search.
    /// </summary>
    public class DeterministicSearchRequest : PersonSearchRequest
    {
    }

    /// <summary>
    /// Reply of SearchPerson and DeterministicSearch: the people found, or the service's messages.
    /// </summary>
    public class PersonSearchResponse
    {
        public PatientPerson[] Person { get; set; }

        public bool ExceptionOccured { get; set; }

        public string MVIMessage { get; set; }

        public string CORPDbMessage { get; set; }
    }

    /// <summary>
    /// One person found by a search.
    /// </summary>
    public class PatientPerson
    {
        public Name[] NameList { get; set; }

        public string FullName { get; set; }

        public string BirthDate { get; set; }

        public string SocialSecurityNumber { get; set; }

        public string GenderCode { get; set; }

        public string PhoneNumber { get; set; }

        public PatientAddress Address { get; set; }

        public string FullAddress { get; set; }

        public string BranchOfService { get; set; }

        public string DeceasedDate { get; set; }

        public bool IdentifyTheft { get; set; }

        public string RecordSource { get; set; }

        public string Url { get; set; }

        public string EdiPi { get; set; }

        public string VeteranSensitivityLevel { get; set; }

        public CorrespondingIDs[] CorrespondingIdList { get; set; }
    }

    /// <summary>
    /// One name of a person; NameType is "Legal", "Alias" and the like.
    /// </summary>
    public class Name
    {
        public string NameType { get; set; }

        public string GivenName { get; set; }

        public string MiddleName { get; set; }

        public string FamilyName { get; set; }
    }

    /// <summary>
    /// A person's structured address.
    /// </summary>
    public class PatientAddress
    {
        public string StreetAddressLine { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }
    }
}
