/*
 * Reads the ExtensionsSecurityConfiguration section from the config file that
 * ConfigurationLocation resolves for the key "EC". It exposes connStr, the SQL Server connection
 * string that the request/response handler reads once into a static field and passes to every
 * insert, select and update method of the logging classes.
 */
using System;
using DALNOVAN.Integration.Servicebus.Core;

namespace DALNOVAN.Integration.Servicebus.Extensions.Configuration
{
    /// <summary>
    /// Configure Security configuration element
    /// </summary>
    public class ExtensionsSecurityConfiguration : ObjectConfigHandler
    {
        /// <summary>
        /// Gets the Security configuration element for the current configuration
        /// </summary>
        public static ExtensionsSecurityConfiguration Current
        {
            // Each access builds a new reader and reads the file again, because nothing here
            // caches the result.
            get
            {
                CustomConfigurationFileReader ccfr = new CustomConfigurationFileReader();
                ExtensionsSecurityConfiguration esc;
                esc = ccfr.GetCustomConfig<ExtensionsSecurityConfiguration>(
                    ConfigurationLocation.ConfigDefiningAssemblyPath,
                    ConfigurationLocation.GetConfigFilePath("EC"),
                    "ExtensionsSecurityConfiguration");
                // A missing section is raised as an exception instead of a null. In the handler's
                // static field initializer, this exception therefore stops the handler type from
                // initializing.
                if (null == esc)
                {
                    throw new Exception("The ExtensionsSecurityConfiguration Security configuration section has not been specified");
                }
                return esc;
            }
        }

        public string connStr { get; set; }

    }
}
