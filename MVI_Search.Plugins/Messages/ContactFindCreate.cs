using System;

namespace MVI_Search.Plugins.Messages
{
    /// <summary>
    /// Request of FindCreateContactAction: the person to find by SSN, or to create.
    /// </summary>
    public class ContactFindCreateRequest
    {
        public Models.Person Person { get; set; }
    }

    /// <summary>
    /// Response of FindCreateContactAction: the contact's id and whether it is sensitive.
    /// </summary>
    public class ContactFindCreateResponse
    {
        public Guid Id { get; set; }

        public bool IsSensitive { get; set; }
    }
}
