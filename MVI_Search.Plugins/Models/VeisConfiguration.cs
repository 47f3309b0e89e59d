namespace MVI_Search.Plugins.Models
{
    /// <summary>
    /// How the search service is reached: its sign-in values and its address and key.
    /// </summary>
    public class VeisConfiguration
    {
        public CRMAuthTokenConfiguration CRMAuthInfo { get; set; }

        public VEISSvcLOBConfiguration SvcConfigInfo { get; set; }
    }

    /// <summary>
    /// The sign-in values of the search service (read from the settings, not used to fetch a token here).
    /// </summary>
    public class CRMAuthTokenConfiguration
    {
        public string ClientApplicationId { get; set; }

        public string ClientSecret { get; set; }

        public string TenantId { get; set; }

        public string ResourceId { get; set; }
    }

    /// <summary>
    /// The search service's address and its subscription key.
    /// </summary>
    public class VEISSvcLOBConfiguration
    {
        public string SvcLOBServiceUrl { get; set; }

        public string ApimSubscriptionKey { get; set; }
    }
}
