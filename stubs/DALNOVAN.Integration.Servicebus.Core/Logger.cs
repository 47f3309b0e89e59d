// Stand-in for the bus framework's logger: each line goes to standard error and to
// DALNOVAN.Servicebus.log beside this assembly.
using System;
using System.IO;

namespace DALNOVAN.Integration.Servicebus.Core
{
    public class Logger
    {
        public static readonly Logger Instance = new Logger();

        public static string LogFilePath
        {
            get { return Path.Combine(ConfigurationLocation.ConfigDefiningAssemblyPath, "DALNOVAN.Servicebus.log"); }
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        private void Write(string level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
            Console.Error.WriteLine(line);
            lock (this)
            {
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }
    }
}
