namespace TrackAndMonitor.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// The front end an environment entry of SelectEnvironmentPage points at ("Telemetry-Front").
        /// </summary>
        public enum FrontEnvironment
        {
            LTE,
            CI1,
            CI2,
            CI3,
            CI5,
            CIQ,
            CI9,
            PROD,
            CUSTOM_URL
        }
    }
}
