// Stands in for Unity's web access: WWW, WWWForm, UnityWebRequest, DownloadHandler, AsyncOperation, and Ping.
// Nothing goes over the network: a request is answered at once, in process, by the handler registered with
// WebHost for the longest matching URL prefix; no match, or Application.internetReachability NotReachable, fails
// like a failed host lookup. Each request's path and reply status (or error) go to Debug.Log. No real HTTP,
// cookie jar, redirects, timeouts, progress or upload handlers. Ping does send a real ICMP echo, on a background task.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>One request as a handler sees it (header names case-insensitive; Form parsed from a url-encoded body).</summary>
    public class WebCall
    {
        public string Url;
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class WebReply
    {
        public long Status = 200;
        public string Text;
        public byte[] Bytes;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public string Error;
    }

    /// <summary>Stand-in only: the in-process "internet". Registrations are cleared by Host.Reset.</summary>
    public static class WebHost
    {
        static readonly Dictionary<string, Func<WebCall, WebReply>> handlers = new Dictionary<string, Func<WebCall, WebReply>>();

        static WebHost()
        {
            Host.OnReset += () => handlers.Clear();
        }

        public static void Register(string urlPrefix, Func<WebCall, WebReply> handler)
        {
            handlers[urlPrefix] = handler;
        }

        internal static WebReply Call(string url, byte[] body, Dictionary<string, string> headers)
        {
            var call = new WebCall { Url = url };
            if (headers != null)
                foreach (var h in headers) call.Headers[h.Key] = h.Value;
            if (body != null)
                foreach (var pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    call.Form[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
                }
            var prefix = Application.internetReachability == NetworkReachability.NotReachable ? null
                : handlers.Keys.Where(url.StartsWith).OrderByDescending(k => k.Length).FirstOrDefault();
            var reply = prefix == null
                ? new WebReply { Status = 0, Error = "Cannot resolve destination host" }
                : handlers[prefix](call) ?? new WebReply { Status = 0, Error = "No reply" };
            reply.Bytes ??= Encoding.UTF8.GetBytes(reply.Text ?? "");
            reply.Text ??= reply.Error != null ? "" : Encoding.UTF8.GetString(reply.Bytes);
            if (reply.Error == null && reply.Status >= 400) reply.Error = reply.Status + " Error";
            Debug.Log("web " + new Uri(url).AbsolutePath + " " + (reply.Status > 0 ? reply.Status.ToString() : reply.Error));
            return reply;
        }

        static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        internal static Dictionary<string, string> HeadersOf(WebReply r)
        {
            return new Dictionary<string, string>(r.Headers, StringComparer.OrdinalIgnoreCase);
        }
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); }
        }

        /// <summary>A new dictionary on each read, as in Unity.</summary>
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    /// <summary>Done when constructed. Response header lookups ignore case.</summary>
    public class WWW
    {
        readonly WebReply reply;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            reply = WebHost.Call(url, postData, headers);
        }

        public string error { get { return reply.Error; } }
        public string text { get { return reply.Text; } }
        public Dictionary<string, string> responseHeaders { get { return WebHost.HeadersOf(reply); } }
    }

    /// <summary>Returned by UnityWebRequest.Send; the work is already done.</summary>
    public class AsyncOperation
    {
    }

    /// <summary>Answers a real ICMP echo on a background task; time is in ms, -1 until answered or on failure.</summary>
    public sealed class Ping
    {
        volatile bool done;
        int ms = -1;

        public Ping(string address)
        {
            Task.Run(() =>
            {
                try
                {
                    using (var p = new System.Net.NetworkInformation.Ping())
                    {
                        var r = p.Send(address, 2000);
                        if (r.Status == System.Net.NetworkInformation.IPStatus.Success) ms = (int)r.RoundtripTime;
                    }
                }
                catch (Exception) { }
                done = true;
            });
        }

        public bool isDone { get { return done; } }
        public int time { get { return done ? ms : -1; } }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    /// <summary>GET only; Send() answers at once.</summary>
    public class UnityWebRequest
    {
        string url;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        WebReply reply;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public AsyncOperation Send()
        {
            reply = WebHost.Call(url, null, headers);
            downloadHandler.data = reply.Bytes;
            return new AsyncOperation();
        }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public long responseCode { get { return reply == null ? -1 : reply.Status; } }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return reply == null ? null : WebHost.HeadersOf(reply);
        }
    }
}
