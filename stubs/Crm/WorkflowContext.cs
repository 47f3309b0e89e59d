// Stand-in for the CRM server's workflow execution context: the users and organization of a run.
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Workflow;

namespace Crm
{
    /// <summary>
    /// The workflow context the host gives to MVI_Search.Plugins: users and organization name; every other member
    /// throws NotSupportedException.
    /// </summary>
    public class WorkflowContext : IWorkflowContext
    {
        public Guid UserId { get; set; }

        public Guid InitiatingUserId { get; set; }

        public string OrganizationName { get; set; }

        /// <summary>
        /// Every member from here down throws NotSupportedException in this stub, unlike the
        /// context the CRM server passes to a workflow activity, which supplies values such as
        /// Depth, MessageName and InputParameters.
        /// </summary>
        public string StageName => throw new NotSupportedException();
        public int WorkflowCategory => throw new NotSupportedException();
        public int WorkflowMode => throw new NotSupportedException();
        public IWorkflowContext ParentContext => throw new NotSupportedException();
        public int Mode => throw new NotSupportedException();
        public int IsolationMode => throw new NotSupportedException();
        public int Depth => throw new NotSupportedException();
        public string MessageName => throw new NotSupportedException();
        public string PrimaryEntityName => throw new NotSupportedException();
        public Guid? RequestId => throw new NotSupportedException();
        public string SecondaryEntityName => throw new NotSupportedException();
        public ParameterCollection InputParameters => throw new NotSupportedException();
        public ParameterCollection OutputParameters => throw new NotSupportedException();
        public ParameterCollection SharedVariables => throw new NotSupportedException();
        public Guid BusinessUnitId => throw new NotSupportedException();
        public Guid OrganizationId => throw new NotSupportedException();
        public Guid PrimaryEntityId => throw new NotSupportedException();
        public EntityImageCollection PreEntityImages => throw new NotSupportedException();
        public EntityImageCollection PostEntityImages => throw new NotSupportedException();
        public EntityReference OwningExtension => throw new NotSupportedException();
        public Guid CorrelationId => throw new NotSupportedException();
        public bool IsExecutingOffline => throw new NotSupportedException();
        public bool IsOfflinePlayback => throw new NotSupportedException();
        public bool IsInTransaction => throw new NotSupportedException();
        public Guid OperationId => throw new NotSupportedException();
        public DateTime OperationCreatedOn => throw new NotSupportedException();
    }
}
