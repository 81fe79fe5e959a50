// Stand-in for the comet library's server side (PokeIn.Comet.CometWorker and its settings and
// connection types): the library can't be had, so this keeps the connected clients, their
// objects and queued messages, and answers the handler page's requests over a small GET protocol
// of its own (see the README), answering in JSON.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using PokeIn.Internal;

namespace PokeIn.Comet
{
    public delegate void DefineClassObjects(ConnectionDetails details, ref Dictionary<string, object> classList);

    public delegate void ClientDisconnectedDelegate(string clientId);

    public class ConnectionDetails
    {
        public string ClientId { get; internal set; }

        /// <summary>
        /// The values of the connect request.
        /// </summary>
        public NameValueCollection RequestParams { get; internal set; }
    }

    public static class CometSettings
    {
        public static Encoding SerializationEncoding = Encoding.UTF8;

        /// <summary>
        /// The URL prefix under which Handle serves resources.
        /// </summary>
        public static string ResourceTarget = "";
    }

    public static class CometWorker
    {
        class Client
        {
            internal Dictionary<string, object> Objects;
            internal readonly List<string> Messages = new List<string>();
        }

        static readonly Dictionary<string, Client> clients = new Dictionary<string, Client>();
        static long clientCounter;

        public static event DefineClassObjects OnClientConnected;
        public static event ClientDisconnectedDelegate OnClientDisconnected;

        public static void AddLog(string line)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("u") + " " + line);
        }

        public static void SendToClient(string clientId, string message)
        {
            Client c = Find(clientId);
            if (c == null) return;
            lock (c.Messages) c.Messages.Add(message);
        }

        public static void SendToAll(string message)
        {
            lock (clients)
            {
                foreach (Client c in clients.Values)
                    lock (c.Messages) c.Messages.Add(message);
            }
        }

        public static int ActiveClientCount
        {
            get { lock (clients) return clients.Count; }
        }

        public static string GetApplicationPath()
        {
            return HttpRuntime.AppDomainAppVirtualPath;
        }

        static Client Find(string clientId)
        {
            Client c = null;
            if (clientId != null)
                lock (clients) clients.TryGetValue(clientId, out c);
            return c;
        }

        /// <summary>
        /// Answers the handler page's request (HttpContext.Current): cmd=connect, call, listen or
        /// close, else the resource named by the URL after CometSettings.ResourceTarget.
        /// </summary>
        public static void Handle()
        {
            HttpContext context = HttpContext.Current;
            HttpRequest request = context.Request;
            string cmd = request.QueryString["cmd"];
            object answer;
            try
            {
                if (cmd == null)
                {
                    Resource(context);
                    return;
                }
                string id = request.QueryString["id"];
                switch (cmd)
                {
                    case "connect":
                        answer = Connect(request);
                        break;
                    case "call":
                        answer = Call(id, request.QueryString["object"], request.QueryString["method"], request.QueryString.GetValues("arg"));
                        break;
                    case "listen":
                        answer = Listen(id);
                        break;
                    case "close":
                        answer = Close(id);
                        break;
                    default:
                        throw new ArgumentException("unknown command " + cmd);
                }
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                context.Response.StatusCode = 400;
                answer = new Dictionary<string, object> { { "error", ex.Message } };
            }
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(JSON.Value(answer));
        }

        static void Resource(HttpContext context)
        {
            string url = context.Request.RawUrl;
            string target = CometSettings.ResourceTarget;
            ResourceManager.Resource r = null;
            if (target != "" && url.StartsWith(target))
            {
                string name = url.Substring(target.Length).TrimStart('/');
                int query = name.IndexOf('?');
                if (query >= 0) name = name.Substring(0, query);
                r = ResourceManager.Serve(HttpUtility.UrlDecode(name));
            }
            if (r == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = r.ContentType;
            context.Response.BinaryWrite(r.Data);
        }

        static object Connect(HttpRequest request)
        {
            long n = Interlocked.Increment(ref clientCounter);
            // Digits at positions 3 and 4, which the form registry buckets by.
            string id = "cid" + (n % 100).ToString("D2") + "-" + Guid.NewGuid().ToString("N");
            ConnectionDetails details = new ConnectionDetails { ClientId = id, RequestParams = new NameValueCollection(request.QueryString) };
            Client client = new Client { Objects = new Dictionary<string, object>() };
            lock (clients) clients.Add(id, client);
            Dictionary<string, object> classList = new Dictionary<string, object>();
            try
            {
                if (OnClientConnected != null) OnClientConnected(details, ref classList);
            }
            catch
            {
                lock (clients) clients.Remove(id);
                throw;
            }
            client.Objects = classList;
            List<string> code = new List<string>();
            List<string> objects = new List<string>();
            foreach (KeyValuePair<string, object> entry in classList)
            {
                if (entry.Value is ModuleDefiner) code.Add(((ModuleDefiner)entry.Value).Code.ToString());
                else objects.Add(entry.Key);
            }
            return new Dictionary<string, object> { { "clientId", id }, { "code", code }, { "objects", objects } };
        }

        static Client Known(string id)
        {
            Client c = Find(id);
            if (c == null) throw new ArgumentException("unknown client " + id);
            return c;
        }

        static object Call(string id, string objectName, string methodName, string[] args)
        {
            Client c = Known(id);
            object target;
            if (objectName == null || !c.Objects.TryGetValue(objectName, out target) || target is ModuleDefiner)
                throw new ArgumentException("unknown object " + objectName);
            MethodInfo method = target.GetType().GetMethod(methodName ?? "", BindingFlags.Instance | BindingFlags.Public);
            if (method == null) throw new ArgumentException("unknown method " + methodName);
            ParameterInfo[] parameters = method.GetParameters();
            args = args ?? new string[0];
            if (args.Length != parameters.Length)
                throw new ArgumentException(methodName + " takes " + parameters.Length + " arguments");
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                values[i] = Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
            method.Invoke(target, values);
            return Listen(id);
        }

        static object Listen(string id)
        {
            Client c = Known(id);
            string[] messages;
            lock (c.Messages)
            {
                messages = c.Messages.ToArray();
                c.Messages.Clear();
            }
            return new Dictionary<string, object> { { "messages", messages } };
        }

        static object Close(string id)
        {
            Known(id);
            try
            {
                if (OnClientDisconnected != null) OnClientDisconnected(id);
            }
            finally
            {
                lock (clients) clients.Remove(id);
            }
            return new Dictionary<string, object> { { "closed", id } };
        }
    }
}
