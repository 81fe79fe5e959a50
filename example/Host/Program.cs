/*
 * Serves the ASP.NET site in the folder above the program's directory, through HttpListener on
 * 127.0.0.1. Main creates the site's application domain with an AspNetHost in it and gives each
 * request to a pool thread running Serve. Process runs the page through HttpRuntime with a
 * WorkerRequest that buffers status, content type and body. It returns them as a Reply, which
 * Serve writes out.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Host
{
    /// <summary>
    /// The example's web server: serves the site folder (the parent of this program's bin/) on
    /// 127.0.0.1 through the ASP.NET runtime in-process, one worker request per HTTP request.
    /// GET requests with query strings only; the host's part and nothing more.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The first argument, if any, is the port; a non-numeric one makes int.Parse throw.
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            // A base directory such as C:\app\bin\ loses its trailing separator, so
            // GetDirectoryName yields C:\app, the site folder.
            string site = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            AspNetHost host = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", site);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving " + site + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // GetContext blocks until a request arrives; serving on pool threads lets requests
                // overlap.
                ThreadPool.QueueUserWorkItem(_ => Serve(host, context));
            }
        }

        static void Serve(AspNetHost host, HttpListenerContext context)
        {
            string page = context.Request.Url.AbsolutePath.TrimStart('/');
            // An empty path maps to Default.aspx, and the query loses its '?': /?a=1 gives
            // Default.aspx with a=1.
            Reply reply = host.Process(page == "" ? "Default.aspx" : page, context.Request.Url.Query.TrimStart('?'));
            context.Response.StatusCode = reply.Status;
            if (reply.ContentType != null) context.Response.ContentType = reply.ContentType;
            context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Serializable, so the reply that Process returns through the proxy reaches Serve as a copy.
    /// </summary>
    [Serializable]
    public class Reply
    {
        public int Status = 200;
        public string ContentType;
        public byte[] Body;
    }

    /// <summary>
    /// Lives in the site's application domain and hands it the requests.
    /// </summary>
    public class AspNetHost : MarshalByRefObject
    {
        public Reply Process(string page, string query)
        {
            WorkerRequest request = new WorkerRequest(page, query);
            HttpRuntime.ProcessRequest(request);
            // Waits until EndOfRequest sets Done before the buffered body is read.
            request.Done.WaitOne();
            request.Reply.Body = request.Body.ToArray();
            return request.Reply;
        }

        public override object InitializeLifetimeService()
        {
            // A null lease keeps the host's proxy from expiring while Main still uses it.
            return null;
        }
    }

    class WorkerRequest : SimpleWorkerRequest
    {
        internal readonly Reply Reply = new Reply();
        internal readonly MemoryStream Body = new MemoryStream();
        internal readonly ManualResetEvent Done = new ManualResetEvent(false);

        public WorkerRequest(string page, string query)
            : base(page, query, TextWriter.Null)
        {
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Reply.Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Only the Content-Type header is kept for the reply.
            if (index == HeaderContentType) Reply.ContentType = value;
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            Body.Write(data, 0, length);
        }

        public override void EndOfRequest()
        {
            Done.Set();
        }
    }
}
