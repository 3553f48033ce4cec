/*
 * Starts the program under test once for a whole test collection and hands out HTTP clients that
 * reach it. It recreates the database named in the Inventario connection string, then runs the
 * Nancy host on a loopback port chosen by the OS. Cliente builds clients against that base
 * address, with an optional Atk header and optional Basic credentials.
 */
using Nancy.Hosting.Self;
using Npgsql;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Dradetix.Tests
{
    /// <summary>
    /// The program as its users reach it: a fresh database dradetix_testes, then the host with
    /// CustomBootstrapper on a free local port, as Program.Main starts it.
    /// </summary>
    public class ServidorTeste : IDisposable
    {
        public const string PasswordAdmin = "Dradetix#2026";
        public readonly NancyHost Host;
        public readonly Uri Base;

        public ServidorTeste()
        {
            // Connects to dradetix rather than the target database, because PostgreSQL will not
            // drop the database a session is connected to; the target's name is kept in bd first.
            var cs = new NpgsqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Inventario"].ConnectionString);
            string bd = cs.Database;
            cs.Database = "dradetix";
            using (var c = new NpgsqlConnection(cs.ConnectionString))
            {
                c.Open();
                // Dropping first means each run starts from an empty database, whatever an earlier
                // run left behind.
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + bd, c).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE " + bd, c).ExecuteNonQuery();
            }
            // Port 0 asks the OS for a free port; the listener is stopped at once so the host can
            // bind the same number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Base = new Uri("http://localhost:" + porta + "/");
            Host = new NancyHost(new CustomBootstrapper(), Base);
            Host.Start();
        }

        public HttpClient Cliente(string atk = null, string user = null, string password = null)
        {
            var c = new HttpClient { BaseAddress = Base };
            if (atk != null)
                c.DefaultRequestHeaders.Add("Atk", atk);
            if (user != null)
                c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            return c;
        }

        public void Dispose()
        {
            // Only the host is stopped; the database remains until the next run drops it.
            Host.Dispose();
        }
    }

    /// <summary>
    /// Ties the Servidor collection name to this fixture, so xUnit builds one ServidorTeste for all
    /// classes marked with it and runs those classes one after another.
    /// </summary>
    [CollectionDefinition("Servidor")]
    public class ColecaoServidor : ICollectionFixture<ServidorTeste>
    {
    }
}
