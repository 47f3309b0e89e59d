using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DALNOVAN.Integration.Servicebus.Core;

namespace DALNOVAN.Integration.Servicebus.Extensions
{
    /// <summary>
    /// Base message
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class MessageBaseExtensions : MessageBase
    {
        /// <summary>
        /// Gets or sets logging information
        /// </summary>
        [DataMember(IsRequired = false)]
        public MessageLogging MessageLogging { get; set; }
        
        /// <summary>
        /// Gets or sets failure details
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<FailureDetail> FailureDetails { get; set; }
    }
}
