using System;

namespace MVI_Search.Plugins.Messages
{
    /// <summary>
    /// The members every request to the search service carries: message id, organization, user and logging flags.
    /// </summary>
    public abstract class VeisRequest
    {
        public string MessageId { get; set; }

        public string OrganizationName { get; set; }

        public Guid UserId { get; set; }

        public string UserFirstName { get; set; }

        public string UserLastName { get; set; }

        public string FetchMessageProcessType { get; set; }

        public bool Debug { get; set; }

        public bool LogSoap { get; set; }

        public bool LogTiming { get; set; }
    }
}
