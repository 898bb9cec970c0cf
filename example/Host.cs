using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace CalvaDor.Common.Example
{
    /// <summary>
    /// The example's host: makes an ASP.NET application on the example folder and runs one page
    /// through it, printing the page's HTML. There is no HTTP server.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
            Console.Write(host.Run(args.Length > 0 ? args[0] : "Default.aspx"));
        }

        public string Run(string page)
        {
            StringWriter html = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", html));
            return html.ToString();
        }
    }
}
