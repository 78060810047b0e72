namespace RaltaTor.Helpers
{
    /// <summary>
    /// Where the backend is. The address comes from the setting RALTATOR_API_HOST (scheme, host and port,
    /// without a trailing slash), so a build can point at any backend without a code change.
    /// </summary>
    public static class ApiHelper
    {
        public static string apiHost = System.Environment.GetEnvironmentVariable("RALTATOR_API_HOST");
        public static string cardGateway = System.Environment.GetEnvironmentVariable("RALTATOR_CARD_GATEWAY");
    }
}
