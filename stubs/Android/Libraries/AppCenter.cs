// Stand-in for Microsoft App Center (crash and analytics reporting service): reports go to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>Nothing to connect to here: the services report to standard error.</summary>
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            string tag = properties != null && properties.TryGetValue("Tag", out var t) ? t : "";
            Console.Error.WriteLine("app error reported [" + tag + "]: " + exception.GetType().Name + ": " + exception.Message);
        }
    }
}
