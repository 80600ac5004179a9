// Plain stand-in for the MoPub SDK's MoPubBase (consent status and SDK configuration types).
public class MoPubBase
{
    public static class Consent
    {
        public enum Status
        {
            Unknown,
            Denied,
            DoNotTrack,
            PotentialWhitelist,
            Consented,
        }
    }

    public class SdkConfiguration
    {
        public string AdUnitId;
    }
}
