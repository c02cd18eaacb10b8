// Stand-in for Microsoft.AppCenter.AppCenter, Microsoft.AppCenter.Analytics.Analytics and
// Microsoft.AppCenter.Crashes (Crashes, ErrorAttachmentLog): nothing is sent anywhere; what the app
// gives is written to stderr.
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
    public class ErrorAttachmentLog
    {
    }

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null,
            params ErrorAttachmentLog[] attachments)
        {
            Console.Error.WriteLine("[AppCenter] TrackError: " + exception);
            if (properties != null)
            {
                foreach (var propiedad in properties)
                    Console.Error.WriteLine("[AppCenter]   " + propiedad.Key + " = " + propiedad.Value);
            }
            if (attachments != null && attachments.Length > 0)
                Console.Error.WriteLine("[AppCenter]   " + attachments.Length + " attachment(s)");
        }
    }
}
