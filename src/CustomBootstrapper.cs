/*
 * Configures the Nancy application at startup: Portuguese culture, Elmah error logging, connection
 * strings for each database, TLS settings, database updates, an optional one-time anonymization,
 * stateless authentication and startup tasks. Requests are authenticated by ValidateAuthHeader,
 * which accepts either an Atk token or HTTP Basic credentials checked against InovarMembership.
 * Unhandled errors go through SendAppError to the Windows event log and then to Elmah, whose XML
 * log store comes from ElmahServiceProviderQueryHandler. Files under the app folder are served as
 * static content.
 */
using Dradetix.Models;
using Dradetix.Services;
using Elmah;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL;
using InvDAL.DAL;
using InvDAL.Dto;
using InvDAL.SubSonicHelper.ConnString;
using Nancy;
using Nancy.Authentication.Stateless;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.Elmah;
using Nancy.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;


public partial class CustomBootstrapper : DefaultNancyBootstrapper
{
    public const string KEY_API_KEY = "apikey";
    public const string APIKEY = "YOUR_API_KEY";

    protected override void ConfigureApplicationContainer(Nancy.TinyIoc.TinyIoCContainer container)
    {

    }

    protected override void ConfigureConventions(NancyConventions nancyConventions)
    {
        // Maps the app URL prefix to the app folder, so a request for app/x.js is served from disk
        // without any route.
        nancyConventions.StaticContentsConventions.Add(
            StaticContentConventionBuilder.AddDirectory("app", "app"));
        base.ConfigureConventions(nancyConventions);
    }

    private void SendAppStartInfo()
    {
    }

    /// <summary>
    /// Builds one text from the whole exception chain and writes it to the Windows event log as an
    /// error entry, using the outer exception's Source as the log source.
    /// </summary>
    public void SendAppError(Exception ex)
    {
        List<i9.Telemetry.KeenIO.AppError.Info> Erros = new List<i9.Telemetry.KeenIO.AppError.Info>();
        string Nomeescola = "";
        string NIF = "";
        Dradetix.Helpers.ApplicationHelper.GetFromApplication(ref Nomeescola, ref NIF);
        string os = Dradetix.Services.Utils.GetOSInfo();
        string type = ex.GetType().FullName;
        string fulltext = "Type = " + type + Environment.NewLine;
        Exception excAtual = ex;
        // Walks from the outer exception inward: an exception with one inner exception yields two
        // items and two message and stack-trace blocks in fulltext, each item keeping the outer
        // type name.
        while (excAtual != null)
        {
            i9.Telemetry.KeenIO.AppError.Info item = new i9.Telemetry.KeenIO.AppError.Info();
            item.OSInfo = os;
            item.NIF = NIF;
            item.NomeEscola = Nomeescola;
            item.Type = type;
            item.StackTrace = excAtual.Message + Environment.NewLine + excAtual.StackTrace;
            fulltext += item.StackTrace + Environment.NewLine;
            if (excAtual.Data != null)
            {
                foreach (var key in excAtual.Data.Keys)
                {
                    item.Data += key + ": " + excAtual.Data[key] + Environment.NewLine;
                }
                fulltext += "Data: " + Environment.NewLine + item.Data;
            }
            item.Source = excAtual.Source;
            // An exception that was never thrown, or comes from a method with no declaring type,
            // leaves that part empty.
            item.Target = excAtual.TargetSite?.DeclaringType?.FullName + " / " + excAtual.TargetSite?.MetadataToken.ToString();
            fulltext += "Source: " + excAtual.Source + Environment.NewLine;
            fulltext += "Target: " + item.Target + Environment.NewLine;
            excAtual = excAtual.InnerException;
            Erros.Add(item);
        }
        // Writing to the event log can fail, for instance when the source isn't registered or
        // permissions are lacking; such failures are swallowed so reporting an error doesn't raise
        // a second one.
        try
        {
            EventLog eventLog = new EventLog();
            eventLog.Source = ex.Source;
            //Log the Entry 
            eventLog.WriteEntry(fulltext, EventLogEntryType.Error);
        }
        catch { }
    }

    /// <summary>
    /// Set once the anonymization hook has run; it is checked outside and again inside s_lock, so
    /// only the first request to finish triggers it, even when several finish together.
    /// </summary>
    private static bool s_InitializedAlready = false;
    private static object s_lock = new object();
    protected override void ApplicationStartup(Nancy.TinyIoc.TinyIoCContainer container, IPipelines pipelines)
    {
        // Numbers and dates are read and written in the Portuguese format, whatever the machine's locale.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("pt-PT");
        // Elmah asks ElmahServiceProviderQueryHandler for its services, which is where the XML
        // error log is set up.
        Elmah.ServiceCenter.Current = ElmahServiceProviderQueryHandler;
        // InovarMais Core para connection strings 
        SQL.SetConnectionString(BdItem.InventarioBd, SubSonic.DataService.GetInstance("Inventario").DefaultConnectionString);
        SQL.SetConnectionString(BdItem.AccessControl, SubsonicProviderHelpers.BuildConnectionUtilizadores());
        SQL.SetConnectionString(BdItem.ContabilidadeBd, SubSonic.DataService.GetInstance("SubsonicProviderContabilidade").DefaultConnectionString);
        SQL.SetConnectionString(BdItem.IdentificacaoBd, SubSonic.DataService.GetInstance("SubsonicProviderIdentificacao").DefaultConnectionString);
        SQL.SetConnectionString(BdItem.Imagens, SubSonic.DataService.GetInstance("SubsonicProviderImagens").DefaultConnectionString);
        SQL.SetConnectionString(BdItem.MisiBd, SubSonic.DataService.GetInstance("SubsonicProviderMisi").DefaultConnectionString);
        SQL.SetConnectionString(BdItem.RmDados, SubSonic.DataService.GetInstance("SubSonicProviderInovarPessoal").DefaultConnectionString);

        // A runtime that rejects the TLS 1.3 flag throws here; the catch then sets TLS 1.2 alone.
        try
        {
            // Use TLS 1.2 up to TLS 1.3
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
        }
        catch
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        // The connection strings registered above must be set by now, since the updater works on
        // InventarioBd and AccessControl by their BdItem. Each database is prepared, one Run
        // applies the updates, and then each is closed, in that order.
        var bdsUpdater = new BDsUpdater(1, new BdItem[] { BdItem.InventarioBd, BdItem.AccessControl });
        bdsUpdater.PrepareUpdates(BdItem.InventarioBd);
        bdsUpdater.PrepareUpdates(BdItem.AccessControl);
        bdsUpdater.Run();
        bdsUpdater.CloseUpdates(BdItem.InventarioBd);
        bdsUpdater.CloseUpdates(BdItem.AccessControl);

        var runAnonymized = ConfigurationManager.AppSettings["runAnonymized"];
        // Accepts "true" or "1" in any letter case; any other value, or a missing key, leaves the
        // hook out.
        if (!string.IsNullOrWhiteSpace(runAnonymized) && new string[] { "true", "1" }.Contains(runAnonymized.ToLower()))
            pipelines.AfterRequest += (ctx) =>
            {
                // Use a lock to prevent twice initialization.
                if (s_InitializedAlready) return;

                lock (s_lock)
                {
                    // initialisation logic here
                    if (s_InitializedAlready) return;

                    s_InitializedAlready = true;

                    // Runs after the first request completes, with that request's context, once
                    // per process.
                    AnonimizaBaseDados(ctx);
                }
            };


        // Each request's identity comes from ValidateAuthHeader with the Authorization header, the
        // first Atk header value (null if absent) and the path; a null result leaves the request
        // anonymous, which SecureNancyModule routes reject.
        StatelessAuthenticationConfiguration configuration =
            new StatelessAuthenticationConfiguration(ctx =>
            {
                return ValidateAuthHeader(
                  ctx.Request.Headers.Authorization
                  , ctx.Request.Headers["Atk"].FirstOrDefault()
                  , ctx.Request.Path
                  );
            });


        SendAppStartInfo();

        //On Error return other information error
        pipelines.OnError +=
                               (ctx, ex) =>
                               {
                                   // Order: event log first, then Elmah, then the error message
                                   // response that is returned to the client.
                                   SendAppError(ex);
                                   // send to Elmah
                                   var signal = ErrorSignal.FromCurrentContext();
                                   signal.Raise(ex);
                                   return Dradetix.Services.Utils.EnviarMensagemErro(ex);
                               };

        //Enables Auth
        StatelessAuthentication.Enable(pipelines, configuration);

        Elmahlogging.Enable(pipelines, "elmah");

        // TAREFAS
        var origem = "Bootstrapper";
        // Startup tasks run last, after all the configuration above, with "Bootstrapper" as their
        // origin.
        var arranqueService = new TarefasArranqueService();
        arranqueService.ProcessaTarefas(origem);
        arranqueService.TarefasSincronas(origem);
    }

    /// <summary>
    /// Returns the identity for a request, or null to leave it unauthenticated.
    /// </summary>
    protected Nancy.Security.IUserIdentity ValidateAuthHeader(string authHeader, string AutToken, string Path)
    {
        string PathAux = Path.ToLower();
        // The login path, with or without a trailing slash and in any case, gets no identity, so
        // the login route runs without one.
        if (PathAux == "/api/login/" || PathAux == "/api/login")
            return null;

        // An Atk token takes precedence: when one is present its verification alone decides, and
        // an invalid token returns null even if a Basic header is also sent.
        if (!string.IsNullOrEmpty(AutToken))
        {
            var dadosToken = Utils.VerificaAuthToken(AutToken);
            if (dadosToken != null)
                return new UserIdentity { UserName = dadosToken.Utilizador, TipoUtilizador = dadosToken.TipoUt };
            else
                return null;
        }
        else if (string.IsNullOrEmpty(authHeader))
            return null;

        // caso seja Basic  AUTHENTICATION
        authHeader = authHeader.Replace("Basic ", "");
        // Base64 has no space character, so any space left after the prefix is read as '+';
        // malformed Base64 makes FromBase64String throw.
        authHeader = authHeader.Replace(" ", "+");
        authHeader = Encoding.UTF8.GetString(Convert.FromBase64String(authHeader));
        // Splitting at the first colon only lets passwords contain colons: "ana:a:b" gives user
        // "ana" and password "a:b".
        string[] paramDecoded = authHeader.Split(new char[] { ':' }, 2);
        if (paramDecoded.Length < 2)
            return null;

        var username = paramDecoded[0];
        var password = paramDecoded[1];

        // The user must exist before the password is checked; failing either check gives null.
        DTOLoginUtilizador Utilizador = InovarMembership.GetUser(username);
        
        if (Utilizador == null)
            return null; // nao existe

        var isValid = InovarMembership.ValidateUser(username, password);
        if (!isValid)
            return null;
        
        // Basic logins carry an empty TipoUtilizador, unlike token logins, which take it from the
        // token.
        return new UserIdentity { UserName = username, TipoUtilizador = "" };
    }

    /// <summary>
    /// Gives Elmah an XML-file error log in the errors folder under the application root, named
    /// DRADETIX, layered over any service provider passed in as the context.
    /// </summary>
    private static IServiceProvider ElmahServiceProviderQueryHandler(object context)
    {
        var rootPathProvider = new DefaultRootPathProvider();
        var container = new ServiceContainer(context as IServiceProvider);
        container.AddService(typeof(ErrorLog),
            new XmlFileErrorLog(Path.Combine(rootPathProvider.GetRootPath(), "errors")) { ApplicationName = "DRADETIX" });
        return container;
    }
}
