// Stands in for the EmbedIO 2.x modules (Unosquare.Labs.EmbedIO.Modules): Web API controllers routed by
// attribute, and static files, as this project calls them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO.Constants;

namespace Unosquare.Labs.EmbedIO.Modules
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class WebApiHandlerAttribute : Attribute
    {
        public WebApiHandlerAttribute(HttpVerbs verb, string path) { Verb = verb; Path = path; }
        public HttpVerbs Verb { get; }
        public string Path { get; }
    }

    /// <summary>Base of the controllers: one instance per request.</summary>
    public abstract class WebApiController
    {
        protected WebApiController(IHttpContext context) { HttpContext = context; }

        public IHttpContext HttpContext { get; }

        public virtual void SetDefaultHeaders() => HttpContext.NoCache();

        protected Task<bool> Ok(string content, string contentType = "application/json")
            => HttpContext.WriteAsync(Encoding.UTF8.GetBytes(content ?? ""), contentType + "; charset=utf-8");

        protected Task<bool> InternalServerError(Exception ex, HttpStatusCode code = HttpStatusCode.InternalServerError)
            => HttpContext.WriteAsync(Encoding.UTF8.GetBytes(ex?.Message ?? ""), "text/plain; charset=utf-8", code);
    }

    public class WebApiModule : WebModuleBase
    {
        sealed class Route { public HttpVerbs Verb; public string Path; public Regex Pattern; public MethodInfo Method; public ConstructorInfo Ctor; }

        readonly List<Route> _routes = new List<Route>();

        public void RegisterController<T>() where T : WebApiController => RegisterController(typeof(T));

        public void RegisterController(Type controller)
        {
            var ctor = controller.GetConstructor(new[] { typeof(IHttpContext) })
                ?? throw new ArgumentException(controller + " has no (IHttpContext) constructor");
            foreach (var m in controller.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                foreach (var a in m.GetCustomAttributes<WebApiHandlerAttribute>())
                {
                    if (m.ReturnType != typeof(Task<bool>))
                        throw new ArgumentException(controller + "." + m.Name + " must return Task<bool>");
                    _routes.Add(new Route { Verb = a.Verb, Path = a.Path, Method = m, Ctor = ctor });
                }
        }

        // Regex strategy: each "{name}" matches one path segment; Wildcard strategy: "*" matches anything.
        Regex Pattern(string path)
        {
            var p = Regex.Escape(path.TrimEnd('/'));
            p = Server?.RoutingStrategy == RoutingStrategy.Wildcard
                ? p.Replace(@"\*", ".*")
                : Regex.Replace(p, @"\\\{(\w+)}", "(?<$1>[^/]+)");
            return new Regex("^" + p + "/?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        public override async Task<bool> HandleRequestAsync(IHttpContext context)
        {
            var raw = context.Request.RawUrl ?? "/";
            var path = raw.Split('?')[0];
            foreach (var route in _routes)
            {
                if (route.Verb != HttpVerbs.Any && !route.Verb.ToString().Equals(context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                    continue;
                var match = (route.Pattern ?? (route.Pattern = Pattern(route.Path))).Match(path);
                if (!match.Success) continue;

                var controller = (WebApiController)route.Ctor.Invoke(new object[] { context });
                controller.SetDefaultHeaders();
                var args = route.Method.GetParameters().Select(p =>
                {
                    var g = match.Groups[p.Name];
                    if (!g.Success) return p.HasDefaultValue ? p.DefaultValue : null;
                    var value = Uri.UnescapeDataString(g.Value);
                    return p.ParameterType == typeof(string) ? value : Convert.ChangeType(value, p.ParameterType);
                }).ToArray();
                try { return await ((Task<bool>)route.Method.Invoke(controller, args)).ConfigureAwait(false); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { throw ex.InnerException; }
            }
            return false;
        }
    }

    /// <summary>Serves the files under a folder to GET and HEAD requests.</summary>
    public class StaticFilesModule : WebModuleBase
    {
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html", [".htm"] = "text/html", [".css"] = "text/css", [".js"] = "application/javascript",
            [".json"] = "application/json", [".xml"] = "text/xml", [".txt"] = "text/plain", [".png"] = "image/png",
            [".jpg"] = "image/jpeg", [".gif"] = "image/gif", [".svg"] = "image/svg+xml", [".ico"] = "image/x-icon",
            [".zip"] = "application/zip", [".pdf"] = "application/pdf",
        };
        readonly ConcurrentDictionary<string, Tuple<DateTime, byte[]>> _cache = new ConcurrentDictionary<string, Tuple<DateTime, byte[]>>();

        public StaticFilesModule(string fileSystemPath) { FileSystemPath = Path.GetFullPath(fileSystemPath); }

        public string FileSystemPath { get; }
        public bool UseRamCache { get; set; }
        public string DefaultDocument { get; set; } = "index.html";

        public override async Task<bool> HandleRequestAsync(IHttpContext context)
        {
            var method = context.Request.HttpMethod;
            if (method != "GET" && method != "HEAD") return false;
            var relative = Uri.UnescapeDataString((context.Request.RawUrl ?? "/").Split('?')[0]).TrimStart('/');
            var full = Path.GetFullPath(Path.Combine(FileSystemPath, relative));
            var root = FileSystemPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!(full + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.Ordinal)) return false;
            if (Directory.Exists(full)) full = Path.Combine(full, DefaultDocument);
            if (!File.Exists(full)) return false;

            byte[] body;
            var written = File.GetLastWriteTimeUtc(full);
            if (UseRamCache)
            {
                var entry = _cache.AddOrUpdate(full, f => Tuple.Create(written, File.ReadAllBytes(f)),
                    (f, old) => old.Item1 == written ? old : Tuple.Create(written, File.ReadAllBytes(f)));
                body = entry.Item2;
            }
            else body = File.ReadAllBytes(full);

            Types.TryGetValue(Path.GetExtension(full), out var type);
            return await context.WriteAsync(body, type ?? "application/octet-stream").ConfigureAwait(false);
        }
    }
}
