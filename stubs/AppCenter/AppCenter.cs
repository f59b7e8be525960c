// Stands in for Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes (the crash and analytics service):
// events and errors are written to the console, one line each, instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
            => Console.WriteLine("[AppCenter] event: " + name + Crashes.Crashes.Format(properties));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }
    }

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var files = attachments?.Where(a => a != null).Select(a => a.FileName).ToArray();
            Console.Error.WriteLine("[AppCenter] error: " + (exception == null ? "(null)" : exception.GetType().FullName + ": "
                + exception.Message.Replace('\n', ' ')) + Format(properties)
                + (files?.Length > 0 ? " attachments: " + string.Join(", ", files) : ""));
        }

        internal static string Format(IDictionary<string, string> properties)
            => properties == null || properties.Count == 0 ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}
