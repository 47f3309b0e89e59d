// Stand-in for the bus framework's configuration reader: a settings file is an XML file whose
// sections are elements; a section's attributes fill the same-named properties of its class.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DALNOVAN.Integration.Servicebus.Core
{
    /// <summary>
    /// Base of a class that a settings section is read into.
    /// </summary>
    public abstract class ObjectConfigHandler
    {
    }

    public static class ConfigurationLocation
    {
        /// <summary>
        /// The folder of the assembly that defines the configuration: settings files lie beside it.
        /// </summary>
        public static string ConfigDefiningAssemblyPath
        {
            get { return Path.GetDirectoryName(typeof(ConfigurationLocation).Assembly.Location); }
        }

        /// <summary>
        /// The settings file of a configuration key, relative to ConfigDefiningAssemblyPath: "EC" gives EC.config.
        /// </summary>
        public static string GetConfigFilePath(string key)
        {
            return key + ".config";
        }
    }

    public class CustomConfigurationFileReader
    {
        /// <summary>
        /// Reads the section named sectionName of the settings file into a new T, or null when the
        /// file has no such section.
        /// </summary>
        public T GetCustomConfig<T>(string assemblyPath, string configFilePath, string sectionName) where T : ObjectConfigHandler, new()
        {
            XElement section = XDocument.Load(Path.Combine(assemblyPath, configFilePath))
                .Descendants(sectionName).FirstOrDefault();
            if (section == null)
            {
                return null;
            }
            T config = new T();
            foreach (XAttribute attribute in section.Attributes())
            {
                var property = typeof(T).GetProperty(attribute.Name.LocalName);
                property.SetValue(config, Convert.ChangeType(attribute.Value, property.PropertyType));
            }
            return config;
        }
    }
}
