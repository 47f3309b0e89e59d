// Stand-in for the CRM server that hosts MVI_Search.Plugins: a command line runner of its workflow activities.
using System;
using System.IO;
using System.Linq;
using Microsoft.Xrm.Sdk;

namespace Crm
{
    /// <summary>
    /// mono Crm.exe &lt;ActivityName&gt; '&lt;Request JSON&gt;' ['&lt;Request JSON&gt;' ...]: runs the activity on each
    /// request against the records of seed.xml (shared by the requests of the run) and prints each
    /// Response, or the message of the InvalidPluginExecutionException. Exits 1 when a request failed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono Crm.exe <ActivityName> '<Request JSON>' ['<Request JSON>' ...]");
                return 2;
            }
            var host = CrmHost.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml"));
            var failed = false;
            foreach (var request in args.Skip(1))
            {
                try
                {
                    Console.WriteLine(host.Run(args[0], request));
                }
                catch (InvalidPluginExecutionException ex)
                {
                    Console.WriteLine("InvalidPluginExecutionException: " + ex.Message);
                    failed = true;
                }
            }
            return failed ? 1 : 0;
        }
    }
}
