namespace MVI_Search.Plugins.Messages
{
    /// <summary>
    /// Request of the service's SelectedPerson: the person whose corresponding ids are asked for.
    /// </summary>
    public class SelectedPersonRequest : VeisRequest
    {
        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string FamilyName { get; set; }

        public string SocialSecurityNumber { get; set; }

        public string Edipi { get; set; }

        public string ICN { get; set; }

        public string RawValueFromMvi { get; set; }

        public bool noAddPerson { get; set; }
    }

    /// <summary>
    /// Reply of SelectedPerson: the person's traits and the ids other systems know the person by.
    /// </summary>
    public class CorrespondingIdsResponse
    {
        public CorrespondingIDs[] CorrespondingIdList { get; set; }

        public string OrganizationName { get; set; }

        public string FirstName { get; set; }

        public string FamilyName { get; set; }

        public string FullName { get; set; }

        public string DateofBirth { get; set; }

        public string SocialSecurityNumber { get; set; }

        public string PhoneNumber { get; set; }

        public string FullAddress { get; set; }

        public string Edipi { get; set; }

        public string ParticipantId { get; set; }

        public bool ExceptionOccured { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// One id of a person: who assigned it (authority, facility), its type (NI, PI) and its value.
    /// </summary>
    public class CorrespondingIDs
    {
        public string AssigningAuthority { get; set; }

        public string AssigningFacility { get; set; }

        public string IdentifierType { get; set; }

        public string PatientIdentifier { get; set; }

        public string RawValueFromMvi { get; set; }
    }
}
