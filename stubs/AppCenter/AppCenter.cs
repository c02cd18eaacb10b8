// Stand-in for Microsoft.AppCenter.AppCenter, Microsoft.AppCenter.Analytics.Analytics and
// Microsoft.AppCenter.Crashes: nothing is sent anywhere; what the app gives is written to stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            var nombres = services == null ? string.Empty : string.Join(", ", services.Select(s => s?.Name));
            Console.Error.WriteLine("[AppCenter] Start(" + appSecret + "; " + nombres + ")");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>
        /// Writes the exception to stderr and ignores properties, unlike App Center, which reports
        /// a handled error to its service.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("[AppCenter] TrackError: " + exception);
        }
    }
}
