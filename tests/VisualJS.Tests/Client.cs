/*
 * Plays the browser's part against VisualJS.Page.Handle inside the test process. Each request
 * builds a fake request with its query, sets it as the current context, captures what Handle
 * writes and parses it as JSON. Connect sends cmd=connect and keeps the clientId and the whole
 * answer. Call, Listen and Close then send cmd=call, cmd=listen and cmd=close with that id. Call
 * and Listen return the answer's "messages" list after asserting that no "error" entry is present.
 * Test parallelization is turned off for the assembly, since every request goes through the one
 * static HttpContext.Current.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisualJS.Tests
{
    /// <summary>
    /// A browser's side of the handler page: each request goes through VisualJS.Page.Handle().
    /// </summary>
    public class Client
    {
        public string Id;
        public Dictionary<string, object> Connected;

        public static string Get(string query)
        {
            StringWriter writer = new StringWriter();
            // Handle reads the static current context, so this request must be installed before
            // the call. The writer receives the response body.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "Handler.aspx", query, writer));
            try
            {
                VisualJS.Page.Handle();
                // Flush pushes the buffered response into the writer before its text is read.
                HttpContext.Current.Response.Flush();
            }
            finally
            {
                // Cleared even when Handle throws, so a failed request does not leave its context
                // behind for the next one.
                HttpContext.Current = null;
            }
            return writer.ToString();
        }

        public static Dictionary<string, object> Json(string query)
        {
            // With JavaScriptSerializer, nested objects come back as dictionaries and arrays as
            // ArrayList, which the casts below rely on.
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Get(query));
        }

        public static Client Connect(string query = "")
        {
            Dictionary<string, object> answer = Json("cmd=connect&" + query);
            return new Client { Id = (string)answer["clientId"], Connected = answer };
        }

        public string Code
        {
            // Joins the strings of the connect answer's "code" array into one script text.
            get { return string.Join("", ((ArrayList)Connected["code"]).ToArray()); }
        }

        /// <summary>
        /// Calls a method of the connection's controller; answers the queued messages.
        /// </summary>
        public List<string> Call(string method, params string[] args)
        {
            // The first name in the connect answer's "objects" list is taken as the controller.
            // Each argument becomes a repeated, URL-encoded arg parameter, in order.
            string query = "cmd=call&id=" + Id + "&object=" + HttpUtility.UrlEncode((string)((ArrayList)Connected["objects"])[0]) + "&method=" + method;
            foreach (string a in args) query += "&arg=" + HttpUtility.UrlEncode(a);
            return Messages(Json(query));
        }

        public List<string> Listen()
        {
            return Messages(Json("cmd=listen&id=" + Id));
        }

        public void Close()
        {
            Json("cmd=close&id=" + Id);
        }

        static List<string> Messages(Dictionary<string, object> answer)
        {
            // A failing answer fails the assertion with the server's error text as its message, so
            // callers see that text in the thrown exception.
            Assert.False(answer.ContainsKey("error"), answer.ContainsKey("error") ? (string)answer["error"] : "");
            List<string> list = new List<string>();
            foreach (object m in (ArrayList)answer["messages"]) list.Add((string)m);
            return list;
        }
    }
}
