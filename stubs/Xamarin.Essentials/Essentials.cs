// Stands in for Xamarin.Essentials (the phone platform's APIs, whose served package throws off a phone):
// VersionTracking, Permissions, Connectivity and Share, answering for this machine.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        /// <summary>Version of the running program (the entry assembly, else the caller's assembly).</summary>
        public static string CurrentVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version.ToString();
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => new T().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => new T().RequestAsync();

        /// <summary>A desktop process has no per-app permission prompts: every permission is held.</summary>
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class StorageWrite : BasePermission { }
        public class StorageRead : BasePermission { }
        public class Camera : BasePermission { }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
            => NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath)); }
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest() { }
        public ShareFileRequest(ShareFile file) { File = file; }
        public ShareFileRequest(string title, ShareFile file) { Title = title; File = file; }
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        /// <summary>No share sheet here: names the shared file on the console.</summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null) throw new ArgumentException("No file to share", nameof(request));
            var path = request.File.FullPath;
            Console.WriteLine("[Share] " + (request.Title ?? "") + ": " + path
                + (System.IO.File.Exists(path) ? " (" + new FileInfo(path).Length + " bytes)" : " (missing)"));
            return Task.CompletedTask;
        }
    }
}
