using MVI_Search.Plugins.Models;

namespace MVI_Search.Plugins
{
    /// <summary>
    /// The settings of one search run, read from the Active Settings record and the user.
    /// </summary>
    public class Config
    {
        public string OrgOverride { get; set; }

        public string OrgName { get; set; }

        public bool GetSensitiveInfo { get; set; }

        public bool EnableAuditing { get; set; }

        public bool LogTimer { get; set; }

        public bool LogSoap { get; set; }

        public VeisConfiguration VeisConfiguration { get; set; }

        public string UserName { get; set; }

        public string StationNumber { get; set; }

        public string CssName { get; set; }

        public string UserSensLevel { get; set; }

        /// <summary>
        /// The audit address, read from the settings the first time an audit is sent.
        /// </summary>
        public string AuditUrl { get; set; } = "";
    }
}
