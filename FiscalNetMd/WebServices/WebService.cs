using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace FiscalNetMd.WebServices
{
    public class WebService
    {
        /// <summary>
        /// Starts the receipt API with ReceiptController on url and keeps it in AppSettings.WebServer (once: a running one stays);
        /// each front end calls it from IDeviceInfo.StartApi.
        /// </summary>
        public static void StartApi(string url = "http://127.0.0.1:65400/")
        {
            if (AppSettings.WebServer != null) return;
            var server = new WebServer(url, RoutingStrategy.Regex);
            server.RegisterModule(new WebApiModule());
            server.Module<WebApiModule>().RegisterController<ReceiptController>();
            AppSettings.WebServer = server;
            server.RunAsync();
        }

        private static void Main(string[] args)
        {
            string url = "http://127.0.0.1:65400/";
            if (args.Length > 0)
                url = args[0];
            // Our web server is disposable. 	
            using (var server = new WebServer(url, RoutingStrategy.Regex ))
            {
            // First, we will configure our web server by adding Modules. 
            // Please note that order DOES matter. 

            // Define the static files module. 
            // Since this is the last module, it can act as a catch-all module 
            // It will match an exact file on the disk given a request path. 

            server.WithLocalSession();
                server.RegisterModule(new StaticFilesModule(AppSettings.MainFolder));
                server.Module<StaticFilesModule>().UseRamCache = true;
                server.RunAsync();

                System.Console.ReadKey(true);
            }
        }
    }
}
