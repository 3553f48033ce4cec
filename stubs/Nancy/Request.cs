// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Nancy
{
    /// <summary>
    /// An incoming request. The body is read once into a seekable stream; url-encoded and
    /// multipart/form-data bodies are parsed into Form and Files when the request is built.
    /// </summary>
    public class Request
    {
        public Request(string method, Url url, Stream body = null,
                       IDictionary<string, IEnumerable<string>> headers = null, string ip = null)
        {
            // Here a null method falls back to GET and a null url becomes a default Url. Nancy's
            // own Request constructor throws on an empty method or a null url.
            Method = (method ?? "GET").ToUpperInvariant();
            Url = url ?? new Url();
            Headers = new RequestHeaders(headers);
            UserHostAddress = ip;
            // This stub always copies the whole body into memory. Nancy's RequestStream can switch
            // a large body over to a temporary file.
            Body = ToSeekable(body);
            Query = ParseUrlEncoded(Url.Query);
            Form = new DynamicDictionary();
            Files = new List<HttpFile>();
            ParseBody();
        }

        /// <summary>Short form for tests: `new Request("GET", "/api/x?a=1")`.</summary>
        public Request(string method, string pathAndQuery, string body = null, string contentType = null)
            : this(method, new Url("http://localhost" + (pathAndQuery.StartsWith("/") ? "" : "/") + pathAndQuery),
                   body == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(body)),
                   contentType == null ? null : new Dictionary<string, IEnumerable<string>> { { "Content-Type", new[] { contentType } } },
                   "127.0.0.1")
        {
        }

        public string Method { get; private set; }
        public Url Url { get; private set; }
        /// <summary>App-relative path with a leading '/', without the query string.</summary>
        public string Path { get { return Url.Path; } }
        public RequestHeaders Headers { get; private set; }
        public dynamic Query { get; set; }
        public dynamic Form { get; set; }
        public IEnumerable<HttpFile> Files { get; private set; }
        /// <summary>The body, a seekable stream positioned at 0.</summary>
        public Stream Body { get; private set; }
        public string UserHostAddress { get; set; }

        private static Stream ToSeekable(Stream body)
        {
            var ms = new MemoryStream();
            if (body != null)
            {
                if (body.CanSeek) body.Position = 0;
                body.CopyTo(ms);
            }
            ms.Position = 0;
            return ms;
        }

        internal static DynamicDictionary ParseUrlEncoded(string text)
        {
            var d = new DynamicDictionary();
            if (string.IsNullOrEmpty(text)) return d;
            foreach (var pair in text.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                var key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                var val = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                // Repeated keys keep the values joined by commas, as a query string list would read.
                d[key] = d.ContainsKey(key) ? (string)d[key] + "," + val : val;
            }
            return d;
        }

        private void ParseBody()
        {
            var ct = Headers.ContentType ?? "";
            if (ct.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                Form = ParseUrlEncoded(Encoding.UTF8.GetString(((MemoryStream)Body).ToArray()));
            }
            else if (ct.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                var boundary = HeaderParam(ct, "boundary");
                if (!string.IsNullOrEmpty(boundary)) ParseMultipart(((MemoryStream)Body).ToArray(), boundary);
            }
        }

        // Reads `name=value` or `name="value"` out of a header such as Content-Type or Content-Disposition.
        internal static string HeaderParam(string header, string name)
        {
            foreach (var part in header.Split(';'))
            {
                var p = part.Trim();
                if (!p.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase)) continue;
                var v = p.Substring(name.Length + 1).Trim();
                return v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"' ? v.Substring(1, v.Length - 2) : v;
            }
            return null;
        }

        private void ParseMultipart(byte[] data, string boundary)
        {
            var files = (List<HttpFile>)Files;
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(data, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                if (start + 1 < data.Length && data[start] == '-' && data[start + 1] == '-') break; // closing delimiter
                start = SkipLineBreak(data, start);
                int next = IndexOf(data, delimiter, start);
                if (next < 0) break;
                int end = next;                                   // the part ends before "\r\n--boundary"
                if (end >= 2 && data[end - 2] == '\r' && data[end - 1] == '\n') end -= 2;
                else if (end >= 1 && data[end - 1] == '\n') end -= 1;
                ReadPart(data, start, end, files);
                pos = next;
            }
        }

        private void ReadPart(byte[] data, int start, int end, List<HttpFile> files)
        {
            int headerEnd = IndexOf(data, new byte[] { 13, 10, 13, 10 }, start);
            int bodyStart = headerEnd + 4;
            if (headerEnd < 0 || headerEnd > end)
            {
                headerEnd = IndexOf(data, new byte[] { 10, 10 }, start);
                bodyStart = headerEnd + 2;
                if (headerEnd < 0 || headerEnd > end) return;
            }
            var headers = Encoding.UTF8.GetString(data, start, headerEnd - start)
                .Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            string disposition = headers.FirstOrDefault(h => h.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase));
            string type = headers.FirstOrDefault(h => h.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase));
            if (disposition == null) return;
            var name = HeaderParam(disposition, "name") ?? "";
            var fileName = HeaderParam(disposition, "filename");
            int length = Math.Max(0, end - bodyStart);
            if (fileName == null)
            {
                Form[name] = Encoding.UTF8.GetString(data, bodyStart, length);
                return;
            }
            var stream = new MemoryStream(length);
            stream.Write(data, bodyStart, length);
            stream.Position = 0;
            files.Add(new HttpFile
            {
                Key = name,
                Name = System.IO.Path.GetFileName(fileName.Replace('\\', '/')),
                ContentType = type == null ? "application/octet-stream" : type.Substring(type.IndexOf(':') + 1).Trim(),
                Value = stream
            });
        }

        private static int SkipLineBreak(byte[] data, int i)
        {
            if (i < data.Length && data[i] == '\r') i++;
            if (i < data.Length && data[i] == '\n') i++;
            return i;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }

    /// <summary>Request headers; names ignore case. A missing header gives an empty sequence.</summary>
    public class RequestHeaders : IEnumerable<KeyValuePair<string, IEnumerable<string>>>
    {
        private readonly Dictionary<string, IEnumerable<string>> headers =
            new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);

        public RequestHeaders(IDictionary<string, IEnumerable<string>> headers)
        {
            if (headers == null) return;
            foreach (var kv in headers) this.headers[kv.Key] = kv.Value.ToList();
        }

        public IEnumerable<string> this[string name]
        {
            get
            {
                IEnumerable<string> v;
                return headers.TryGetValue(name, out v) ? v : Enumerable.Empty<string>();
            }
        }

        /// <summary>The Authorization header, or null when the request has none.</summary>
        public string Authorization { get { return this["Authorization"].FirstOrDefault(); } }
        public string Host { get { return this["Host"].FirstOrDefault(); } }
        public string ContentType { get { return this["Content-Type"].FirstOrDefault(); } }
        public IEnumerable<string> Keys { get { return headers.Keys; } }

        public IEnumerator<KeyValuePair<string, IEnumerable<string>>> GetEnumerator() { return headers.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The request address. Path is app-relative (leading '/'), Query keeps its leading '?'.</summary>
    public class Url
    {
        public Url() { Scheme = "http"; HostName = "localhost"; BasePath = ""; Path = "/"; Query = ""; }

        /// <summary>Parses an absolute URL (no base path).</summary>
        public Url(string absoluteUrl) : this()
        {
            var u = new Uri(absoluteUrl);
            Scheme = u.Scheme;
            HostName = u.Host;
            Port = u.IsDefaultPort ? (int?)null : u.Port;
            Path = Uri.UnescapeDataString(u.AbsolutePath);
            Query = u.Query;
        }

        public string Scheme { get; set; }
        public string HostName { get; set; }
        public int? Port { get; set; }
        public string BasePath { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }

        /// <summary>scheme://host[:port]</summary>
        public string SiteBase
        {
            get { return Scheme + "://" + HostName + (Port.HasValue ? ":" + Port.Value : ""); }
        }

        public override string ToString() { return SiteBase + BasePath + Path + Query; }

        public static implicit operator string(Url url) { return url == null ? null : url.ToString(); }
    }

    /// <summary>An uploaded file. Name is the file name, Key the form field, Value a seekable MemoryStream.</summary>
    public class HttpFile
    {
        public string ContentType { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public Stream Value { get; set; }
    }
}
