namespace MVI_Search.Plugins.Models
{
    /// <summary>
    /// The reply of the health sensitivity service (JSON form, looked up by ICN).
    /// </summary>
    public class ESRSensitiveObject
    {
        public ESRSensitiveData Data { get; set; }
    }

    public class ESRSensitiveData
    {
        public SensitivityInfo SensitivityInfo { get; set; }

        public EnrollmentDeterminationInfo EnrollmentDeterminationInfo { get; set; }
    }

    public class SensitivityInfo
    {
        public string SensityFlag { get; set; }
    }

    public class EnrollmentDeterminationInfo
    {
        public PrimaryEligibility PrimaryEligibility { get; set; }
    }

    public class PrimaryEligibility
    {
        public string Type { get; set; }
    }

    /// <summary>
    /// The reply of the benefits sensitivity service (JSON form, looked up by participant id or file number).
    /// </summary>
    public class SensitiveObject
    {
        public SensitiveData[] Data { get; set; }
    }

    public class SensitiveData
    {
        public SensitivityLevel Return1 { get; set; }
    }

    public class SensitivityLevel
    {
        public string ScrtyLevelTypeCd { get; set; }
    }
}
