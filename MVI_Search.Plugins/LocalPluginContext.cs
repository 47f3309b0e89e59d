using System;
using System.Activities;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Workflow;

namespace MVI_Search.Plugins
{
    /// <summary>
    /// What an activity needs from its host for one run: the activity context, the workflow
    /// execution context and an organization service acting as the workflow's user.
    /// </summary>
    public class LocalPluginContext : IDisposable
    {
        /// <summary>
        /// Reads the workflow context and the service factory from the activity context's extensions.
        /// </summary>
        public LocalPluginContext(CodeActivityContext context)
        {
            ActivityContext = context;
            WorkflowExecutionContext = context.GetExtension<IWorkflowContext>();
            var factory = context.GetExtension<IOrganizationServiceFactory>();
            OrganizationService = factory.CreateOrganizationService(WorkflowExecutionContext.UserId);
        }

        /// <summary>
        /// The context of the running activity, where its arguments are read and set.
        /// </summary>
        public CodeActivityContext ActivityContext { get; private set; }

        /// <summary>
        /// The organization service of the workflow's user.
        /// </summary>
        public IOrganizationService OrganizationService { get; private set; }

        /// <summary>
        /// The workflow execution context (users, organization).
        /// </summary>
        public IWorkflowContext WorkflowExecutionContext { get; private set; }

        /// <summary>
        /// Holds nothing to release; the using blocks of the activities end here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
