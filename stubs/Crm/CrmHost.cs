// Stand-in for the CRM server that hosts MVI_Search.Plugins: runs its workflow activities with an in-memory
// organization service and a workflow context, as the server's workflow runtime would.
using System;
using System.Activities;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using MVI_Search.Plugins;

namespace Crm
{
    /// <summary>
    /// One CRM organization: its records and its workflow context. Every activity run shares the records.
    /// </summary>
    public class CrmHost
    {
        public OrganizationService Service { get; } = new OrganizationService();

        public WorkflowContext Context { get; } = new WorkflowContext();

        /// <summary>
        /// Reads the organization name and user id (root attributes) and the records of a seed file.
        /// A record's values are elements named by type: string, bool, int, guid, or reference
        /// (with entity and id attributes and the display name as text).
        /// </summary>
        public static CrmHost Load(string seedFile)
        {
            var seed = XElement.Load(seedFile);
            var host = new CrmHost();
            host.Context.OrganizationName = (string)seed.Attribute("organization");
            host.Context.UserId = host.Context.InitiatingUserId = (Guid)seed.Attribute("user");
            foreach (var element in seed.Elements("record"))
            {
                var record = new Entity((string)element.Attribute("entity"), (Guid?)element.Attribute("id") ?? Guid.Empty);
                foreach (var value in element.Elements())
                {
                    record[(string)value.Attribute("name")] = Value(value);
                }
                host.Service.Create(record);
            }
            return host;
        }

        /// <summary>
        /// Runs the named activity of MVI_Search.Plugins on the request JSON and returns its Response; a failing
        /// activity throws its InvalidPluginExecutionException.
        /// </summary>
        public string Run(string activityName, string request)
        {
            var type = typeof(BaseAction).Assembly.GetType("MVI_Search.Plugins." + activityName, true);
            var invoker = new WorkflowInvoker((Activity)Activator.CreateInstance(type));
            invoker.Extensions.Add(Context);
            invoker.Extensions.Add(Service);
            return (string)invoker.Invoke(new Dictionary<string, object> { { "Request", request } })["Response"];
        }

        private static object Value(XElement value)
        {
            switch (value.Name.LocalName)
            {
                case "string": return value.Value;
                case "bool": return (bool)value;
                case "int": return (int)value;
                case "guid": return (Guid)value;
                case "reference": return new EntityReference((string)value.Attribute("entity"), (Guid)value.Attribute("id")) { Name = value.Value };
                default: throw new NotSupportedException("Seed value type " + value.Name);
            }
        }
    }
}
