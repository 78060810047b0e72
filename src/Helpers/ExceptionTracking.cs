/*
 * Reports a handled exception to App Center Crashes, with the caller's tag attached as a "Tag"
 * property.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace RaltaTor.Helpers
{
    class ExceptionTracking
    {
        public static void logException(string tag, Exception ex)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Tag", tag);
            Crashes.TrackError(ex, data);
        }
    }
}
