using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CallAccounting.Tests
{
    /// <summary>
    /// Serves the web site through the project's host script (web.sh: nginx on 127.0.0.1:10008 and
    /// fastcgi-mono-server4) from the test install folder: fresh cas.db and demo_cas.db, the
    /// default Limitation.ini the site writes at start, and Web/ copied from install/Web. Web test
    /// classes share one host: [Collection("Web")].
    /// </summary>
    public sealed class WebHost : IDisposable
    {
        public const string Url = "http://127.0.0.1:10008/";
        static readonly string Repo = Path.GetFullPath(Path.Combine(Install.Dir, "..", ".."));
        Process host;
        /// <summary>The first page the fresh host served: the desktop client's link address.</summary>
        public static string FirstPage;

        public WebHost()
        {
            Script("stop").WaitForExit();
            Install.FreshDatabase();
            Install.FreshDatabase("demo_cas.db");
            File.Delete(Install.Path("Limitation.ini"));
            string web = Install.Path("Web");
            if (Directory.Exists(web)) Directory.Delete(web, true);
            CopyFolder(Path.Combine(Repo, "install", "Web"), web);

            // The port is fixed by the code and shared with anyone else's host on this machine: wait
            // for it, and make sure the host that answers is this one (web.sh ends when its nginx
            // cannot listen).
            for (int attempt = 0; attempt < 3; attempt++)
            {
                for (int i = 0; PortAnswers() && i < 120; i++) Thread.Sleep(1000);
                host = Script("start");
                for (int i = 0; i < 180 && !host.HasExited; i++)
                {
                    try
                    {
                        if (File.Exists(Install.Path("WebHost/nginx.pid")))
                        {
                            FirstPage = new Browser().Get("DEFAULT.ASPX");
                            return;
                        }
                    }
                    catch (WebException) { }
                    Thread.Sleep(1000);
                }
            }
            throw new TimeoutException("the web site did not start on " + Url);
        }

        static Process Script(string command)
        {
            return Process.Start(new ProcessStartInfo("sh", "\"" + Path.Combine(Repo, "web.sh") + "\" " + command + " \"" + Install.Dir + "\"")
            { UseShellExecute = false });
        }

        public void Dispose()
        {
            Script("stop").WaitForExit();
            host.WaitForExit(10000);
        }

        static bool PortAnswers()
        {
            try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", 10008); return true; } }
            catch (SocketException) { return false; }
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }

    [CollectionDefinition("Web")]
    public class WebCollection : ICollectionFixture<WebHost> { }

    /// <summary>
    /// A browser without scripts: keeps the session cookie, follows redirects and posts a page's
    /// form back with its current values (what a browser would send) changed by the given fields.
    /// </summary>
    public class Browser
    {
        readonly CookieContainer cookies = new CookieContainer();
        public string Html = "";
        public Uri Address;
        public string ContentType;

        public string Get(string path) { return Send(new Uri(new Uri(WebHost.Url), path), null); }

        /// <summary>Posts the form: name, value pairs; a null value drops the field.</summary>
        public string Post(params string[] fields)
        {
            return PostTo(WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value), fields);
        }

        /// <summary>Posts the form to another page, as a control with a PostBackUrl does.</summary>
        public string PostTo(string action, params string[] fields)
        {
            var values = FormValues();
            for (int i = 0; i < fields.Length; i += 2)
            {
                if (fields[i + 1] == null) values.Remove(fields[i]);
                else values[fields[i]] = fields[i + 1];
            }
            var body = new StringBuilder();
            foreach (var kv in values)
                body.Append(body.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value));
            return Send(new Uri(Address, action), body.ToString());
        }

        /// <summary>Posts the form as multipart/form-data with one file chosen in a FileUpload.</summary>
        public string PostFile(string fileField, string fileName, string content, params string[] fields)
        {
            var values = FormValues();
            values.Remove(fileField);
            for (int i = 0; i < fields.Length; i += 2) values[fields[i]] = fields[i + 1];
            string boundary = "----cas" + DateTime.Now.Ticks, part = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"";
            var body = new StringBuilder();
            foreach (var kv in values) body.Append(part + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
            body.Append(part + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: text/csv\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n");
            return Send(new Uri(Address, WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value)),
                body.ToString(), "multipart/form-data; boundary=" + boundary);
        }

        /// <summary>Raises a server event as __doPostBack does (LinkButtons, pagers, calendars).</summary>
        public string PostBack(string target, string argument = "")
        {
            return Post("__EVENTTARGET", target, "__EVENTARGUMENT", argument);
        }

        public Dictionary<string, string> FormValues()
        {
            var values = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
            {
                string tag = m.Value, name = Attr(tag, "name"), type = Attr(tag, "type") ?? "text";
                if (name == null || type == "submit" || type == "button" || tag.Contains("disabled=")) continue;
                if (type == "checkbox" && !tag.Contains("checked")) continue;
                values[name] = Attr(tag, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match o = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!o.Success) o = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"");
                if (o.Success) values[m.Groups[1].Value] = WebUtility.HtmlDecode(o.Groups[1].Value);
            }
            return values;
        }

        static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        string Send(Uri uri, string form, string contentType = "application/x-www-form-urlencoded")
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.CookieContainer = cookies;
            request.Timeout = 120000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                byte[] data = Encoding.UTF8.GetBytes(form);
                using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                Address = response.ResponseUri;
                ContentType = response.ContentType;
                return Html = reader.ReadToEnd();
            }
        }
    }
}
