using System.Activities;
using Microsoft.Xrm.Sdk.Workflow;

namespace MVI_Search.Plugins
{
    /// <summary>
    /// Base of the plug-in's workflow activities: each reads a Request JSON and writes a Response JSON.
    /// </summary>
    public abstract class BaseAction : CodeActivity
    {
        /// <summary>
        /// The request as JSON, the workflow's input argument.
        /// </summary>
        [Input("Request")]
        public InArgument<string> Request { get; set; }

        /// <summary>
        /// The response as JSON, the workflow's output argument.
        /// </summary>
        [Output("Response")]
        public OutArgument<string> Response { get; set; }
    }
}
