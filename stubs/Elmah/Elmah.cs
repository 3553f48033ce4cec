// Stand-in for Elmah written for this project (Dradetix): the members its code uses, not Elmah's source.
// It works outside ASP.NET: nothing here needs an HttpContext.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;

namespace Elmah
{
    /// <summary>Gives the services (notably the ErrorLog) for a context, which may be null.</summary>
    public delegate IServiceProvider ServiceProviderQueryHandler(object context);

    public static class ServiceCenter
    {
        private static readonly ErrorLog FallbackLog = new MemoryErrorLog();
        private static ServiceProviderQueryHandler current;

        /// <summary>
        /// The handler that finds services. The default one offers an in-memory ErrorLog; the
        /// application replaces it (CustomBootstrapper gives an XmlFileErrorLog on &lt;root&gt;/errors).
        /// Setting null restores the default.
        /// </summary>
        public static ServiceProviderQueryHandler Current
        {
            get { return current ?? Default; }
            set { current = value; }
        }

        public static IServiceProvider Default(object context)
        {
            var container = new ServiceContainer();
            container.AddService(typeof(ErrorLog), FallbackLog);
            return container;
        }

        public static IServiceProvider GetServiceProvider(object context)
        {
            return Current(context) ?? Default(context);
        }
    }

    /// <summary>One recorded error.</summary>
    [Serializable]
    public class Error
    {
        public Error() { Time = DateTime.Now; }

        /// <summary>Fills the fields from the exception (its innermost one names the type and message).</summary>
        public Error(Exception e) : this()
        {
            if (e == null) throw new ArgumentNullException("e");
            Exception = e;
            var root = e.GetBaseException();
            Type = root.GetType().FullName;
            Message = root.Message;
            Source = root.Source;
            Detail = e.ToString();
            HostName = Environment.MachineName;
            var principal = Thread.CurrentPrincipal;
            User = principal != null && principal.Identity != null ? principal.Identity.Name : "";
        }

        [NonSerialized] private Exception exception;
        public Exception Exception { get { return exception; } set { exception = value; } }
        public string ApplicationName { get; set; }
        public string HostName { get; set; }
        public string Type { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
        public string Detail { get; set; }
        public string User { get; set; }
        public DateTime Time { get; set; }
        public int StatusCode { get; set; }
    }

    public class ErrorLogEntry
    {
        public ErrorLogEntry(ErrorLog log, string id, Error error)
        {
            Log = log;
            Id = id;
            Error = error;
        }

        public ErrorLog Log { get; private set; }
        public string Id { get; private set; }
        public Error Error { get; private set; }
    }

    /// <summary>Where errors are kept.</summary>
    public abstract class ErrorLog
    {
        public virtual string Name { get { return GetType().Name; } }
        public string ApplicationName { get; set; }

        /// <summary>Stores the error and returns its id.</summary>
        public abstract string Log(Error error);
        public abstract ErrorLogEntry GetError(string id);
        /// <summary>Adds a page of entries, newest first, to the list; returns the total count.</summary>
        public abstract int GetErrors(int pageIndex, int pageSize, IList<ErrorLogEntry> errorEntryList);

        /// <summary>The log registered with ServiceCenter for the context (context may be null).</summary>
        public static ErrorLog GetDefault(object context)
        {
            return ServiceCenter.GetServiceProvider(context).GetService(typeof(ErrorLog)) as ErrorLog;
        }
    }

    /// <summary>Keeps the last 500 errors in memory (used when the application registers no log).</summary>
    public class MemoryErrorLog : ErrorLog
    {
        private readonly List<ErrorLogEntry> entries = new List<ErrorLogEntry>();

        public override string Log(Error error)
        {
            var id = Guid.NewGuid().ToString();
            lock (entries)
            {
                entries.Add(new ErrorLogEntry(this, id, error));
                if (entries.Count > 500) entries.RemoveAt(0);
            }
            return id;
        }

        public override ErrorLogEntry GetError(string id)
        {
            lock (entries) return entries.FirstOrDefault(e => e.Id == id);
        }

        public override int GetErrors(int pageIndex, int pageSize, IList<ErrorLogEntry> errorEntryList)
        {
            lock (entries)
            {
                foreach (var e in Enumerable.Reverse(entries).Skip(pageIndex * pageSize).Take(pageSize)) errorEntryList.Add(e);
                return entries.Count;
            }
        }
    }

    /// <summary>One XML file per error, named error-&lt;UTC time&gt;-&lt;id&gt;.xml, in LogPath (created when missing).</summary>
    public class XmlFileErrorLog : ErrorLog
    {
        public XmlFileErrorLog(string logPath)
        {
            if (string.IsNullOrEmpty(logPath)) throw new ArgumentException("A folder is required.", "logPath");
            LogPath = logPath;
        }

        public string LogPath { get; private set; }

        public override string Log(Error error)
        {
            Directory.CreateDirectory(LogPath);
            var id = Guid.NewGuid().ToString();
            var fileName = string.Format(CultureInfo.InvariantCulture, "error-{0:yyyy-MM-ddHHmmss'Z'}-{1}.xml", error.Time.ToUniversalTime(), id);
            var xml = new XElement("error",
                new XAttribute("errorId", id),
                new XAttribute("application", error.ApplicationName ?? ApplicationName ?? ""),
                new XAttribute("host", error.HostName ?? ""),
                new XAttribute("type", error.Type ?? ""),
                new XAttribute("message", error.Message ?? ""),
                new XAttribute("source", error.Source ?? ""),
                new XAttribute("user", error.User ?? ""),
                new XAttribute("time", error.Time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                new XAttribute("statusCode", error.StatusCode),
                new XElement("detail", error.Detail ?? ""));
            xml.Save(Path.Combine(LogPath, fileName));
            return id;
        }

        public override ErrorLogEntry GetError(string id)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || id.Contains("*") || !Directory.Exists(LogPath))
                return null;
            var file = Directory.GetFiles(LogPath, "error-*-" + id + ".xml").FirstOrDefault();
            return file == null ? null : Read(file);
        }

        public override int GetErrors(int pageIndex, int pageSize, IList<ErrorLogEntry> errorEntryList)
        {
            if (!Directory.Exists(LogPath)) return 0;
            var files = Directory.GetFiles(LogPath, "error-*.xml").OrderByDescending(f => Path.GetFileName(f), StringComparer.Ordinal).ToList();
            foreach (var f in files.Skip(pageIndex * pageSize).Take(pageSize))
            {
                var entry = Read(f);
                if (entry != null) errorEntryList.Add(entry);
            }
            return files.Count;
        }

        private ErrorLogEntry Read(string file)
        {
            try
            {
                var x = XElement.Load(file);
                Func<string, string> a = n => (string)x.Attribute(n) ?? "";
                var error = new Error
                {
                    ApplicationName = a("application"),
                    HostName = a("host"),
                    Type = a("type"),
                    Message = a("message"),
                    Source = a("source"),
                    User = a("user"),
                    Time = DateTime.Parse(a("time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime(),
                    StatusCode = int.Parse(a("statusCode"), CultureInfo.InvariantCulture),
                    Detail = (string)x.Element("detail") ?? "",
                };
                return new ErrorLogEntry(this, a("errorId"), error);
            }
            catch (Exception)
            {
                return null; // an unreadable file is left out of the list
            }
        }
    }

    /// <summary>Sends exceptions to the ErrorLog. FromCurrentContext() works without an HttpContext.</summary>
    public sealed class ErrorSignal
    {
        private static readonly ErrorSignal Instance = new ErrorSignal();
        // Exceptions already logged: the same exception raised twice (e.g. by Nancy.Elmah and by the
        // application's own OnError handler) is written once.
        private static readonly ConditionalWeakTable<Exception, object> Logged = new ConditionalWeakTable<Exception, object>();

        private ErrorSignal() { }

        public static ErrorSignal FromCurrentContext() { return Instance; }

        public void Raise(Exception e) { Raise(e, null); }

        /// <summary>Logs the exception; a failure to log is reported on stderr and never thrown.</summary>
        public void Raise(Exception e, object context)
        {
            if (e == null) return;
            lock (Logged)
            {
                object seen;
                if (Logged.TryGetValue(e, out seen)) return;
                Logged.Add(e, null);
            }
            try
            {
                var log = ErrorLog.GetDefault(context);
                if (log == null) return;
                var error = new Error(e) { ApplicationName = log.ApplicationName };
                log.Log(error);
            }
            catch (Exception failure)
            {
                Console.Error.WriteLine("Elmah: could not log " + e.GetType().Name + ": " + failure.Message);
            }
        }
    }
}
