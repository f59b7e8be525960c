// Stands in for the EmbedIO 2.x web server (Unosquare.Labs.EmbedIO): only the members this project calls,
// written over System.Net.HttpListener. Server, request context, module base and the extension methods.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unosquare.Labs.EmbedIO.Constants;

namespace Unosquare.Labs.EmbedIO.Constants
{
    public enum HttpVerbs { Any, Delete, Get, Head, Options, Patch, Post, Put }
    public enum RoutingStrategy { Wildcard, Regex }
}

namespace Unosquare.Labs.EmbedIO
{
    /// <summary>One request and its response.</summary>
    public interface IHttpContext
    {
        HttpListenerRequest Request { get; }
        HttpListenerResponse Response { get; }
        WebServer WebServer { get; }
    }

    internal sealed class HttpContext : IHttpContext
    {
        public HttpContext(HttpListenerContext c, WebServer s) { Request = c.Request; Response = c.Response; WebServer = s; }
        public HttpListenerRequest Request { get; }
        public HttpListenerResponse Response { get; }
        public WebServer WebServer { get; }
    }

    /// <summary>A module is asked for each request in registration order; true means it answered.</summary>
    public abstract class WebModuleBase
    {
        public WebServer Server { get; internal set; }
        public abstract Task<bool> HandleRequestAsync(IHttpContext context);
    }

    public class WebServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly List<WebModuleBase> _modules = new List<WebModuleBase>();
        volatile bool _disposed;

        public WebServer(string urlPrefix, RoutingStrategy strategy = RoutingStrategy.Regex)
        {
            // The strategy is only stored in this stub and nothing here reads it, whereas EmbedIO
            // uses it to decide how module routes are matched against request paths.
            UrlPrefix = urlPrefix.EndsWith("/") ? urlPrefix : urlPrefix + "/";
            RoutingStrategy = strategy;
            _listener.Prefixes.Add(UrlPrefix);
        }

        public string UrlPrefix { get; }
        public RoutingStrategy RoutingStrategy { get; }
        public IReadOnlyList<WebModuleBase> Modules => _modules;

        public void RegisterModule(WebModuleBase module) { module.Server = this; _modules.Add(module); }

        public T Module<T>() where T : WebModuleBase => _modules.OfType<T>().FirstOrDefault();

        /// <summary>Starts listening at once (a busy port throws here) and serves until Dispose or cancellation.</summary>
        public Task RunAsync(CancellationToken ct = default)
        {
            _listener.Start();
            return ServeAsync(ct);
        }

        async Task ServeAsync(CancellationToken ct)
        {
            using (ct.Register(Dispose))
            {
                while (!_disposed)
                {
                    HttpListenerContext c;
                    try { c = await _listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) when (_disposed) { break; }
                    _ = Task.Run(() => HandleAsync(c));
                }
            }
        }

        async Task HandleAsync(HttpListenerContext c)
        {
            var context = new HttpContext(c, this);
            try
            {
                bool handled = false;
                foreach (var module in _modules)
                    if (handled = await module.HandleRequestAsync(context).ConfigureAwait(false)) break;
                if (!handled) c.Response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("EmbedIO stand-in: " + c.Request.HttpMethod + " " + c.Request.RawUrl + ": " + ex);
                try { c.Response.StatusCode = (int)HttpStatusCode.InternalServerError; } catch { }
            }
            finally { try { c.Response.Close(); } catch { } }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try { _listener.Close(); } catch { }
        }
    }

    /// <summary>Gives each client a session cookie; never answers a request itself.</summary>
    public class LocalSessionModule : WebModuleBase
    {
        public const string CookieName = "__session";
        /// <summary>
        /// In this stub a session never expires and holds only its last request time; EmbedIO's
        /// LocalSessionModule drops sessions older than its Expiration.
        /// </summary>
        public ConcurrentDictionary<string, DateTime> Sessions { get; } = new ConcurrentDictionary<string, DateTime>();

        public override Task<bool> HandleRequestAsync(IHttpContext context)
        {
            var id = context.Request.Cookies[CookieName]?.Value;
            if (id == null || !Sessions.ContainsKey(id))
            {
                id = Guid.NewGuid().ToString("N");
                context.Response.SetCookie(new Cookie(CookieName, id, "/"));
            }
            Sessions[id] = DateTime.Now;
            return Task.FromResult(false);
        }
    }

    public static class Extensions
    {
        public static WebServer WithLocalSession(this WebServer server)
        {
            server.RegisterModule(new LocalSessionModule());
            return server;
        }

        public static async Task<T> ParseJsonAsync<T>(this IHttpContext context)
        {
            // JSON is UTF-8 unless the client names another charset.
            var named = (context.Request.ContentType ?? "").IndexOf("charset=", StringComparison.OrdinalIgnoreCase) >= 0;
            using (var reader = new StreamReader(context.Request.InputStream, named ? context.Request.ContentEncoding : Encoding.UTF8))
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync().ConfigureAwait(false));
        }

        public static void NoCache(this IHttpContext context)
        {
            context.Response.Headers["Expires"] = "Mon, 26 Jul 1997 05:00:00 GMT";
            context.Response.Headers["Cache-Control"] = "no-store, no-cache, must-revalidate, max-age=0";
            context.Response.Headers["Pragma"] = "no-cache";
        }

        /// <summary>Writes the whole body and reports the request as answered.</summary>
        public static async Task<bool> WriteAsync(this IHttpContext context, byte[] body, string contentType, HttpStatusCode status = HttpStatusCode.OK)
        {
            var r = context.Response;
            r.StatusCode = (int)status;
            r.ContentType = contentType;
            r.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
                await r.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
            return true;
        }
    }
}
