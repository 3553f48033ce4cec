/*
 * Tests the manager (responsável) endpoints end to end through the shared server fixture. The
 * endpoints cover linking managers to locations and user accounts, refusing clashes and deletions,
 * and logging removals and RGPD views. Each test sends HTTP requests as the admin or as accounts
 * it creates. It then checks the results both in the API listings and directly in the
 * AccessControl and InventarioBd tables. The database is shared across the collection, so every
 * test uses names and logins that no other test uses, which the Single lookups depend on.
 */
using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Dradetix.Tests
{
    [Collection("Servidor")]
    public class ResponsaveisTests
    {
        private readonly ServidorTeste s;

        /// <summary>
        /// xUnit injects the one ServidorTeste of the Servidor collection, so records made here
        /// stay visible to the other test classes.
        /// </summary>
        public ResponsaveisTests(ServidorTeste s)
        {
            this.s = s;
        }

        /// <summary>
        /// Reads the key of the account with this login from the first row's first column; with no
        /// such login Rows[0] throws, and Convert.ToInt32 turns the boxed database value into an
        /// int.
        /// </summary>
        private static int PkUtilizador(string login)
        {
            return Convert.ToInt32(SQL.Q(BdItem.AccessControl, "SELECT PK_Utilizador FROM Utilizadores WHERE Login = @L", SQL.Parameter("L", login)).Rows[0][0]);
        }

        /// <summary>
        /// True when at least one row links the user to a profile of that name; the join matches
        /// membership rows to profiles by profile key, so tests can see the Gestor profile granted
        /// or withheld.
        /// </summary>
        private static bool TemPerfil(int pkUtilizador, string perfil)
        {
            return SQL.Q(BdItem.AccessControl,
                "SELECT 1 FROM UtilizadoresNoPerfil up INNER JOIN AplicacoesPerfis p ON p.PK_PerfilDaAplicacao = up.FK_PerfilDaAplicacao WHERE up.FK_Utilizador = @U AND p.NomePerfil = @P",
                SQL.Parameter("U", pkUtilizador), SQL.Parameter("P", perfil)).Rows.Count > 0;
        }

        /// <summary>
        /// Finds a manager's key by name in the admin listing; Single throws when the name is
        /// missing or appears twice, so callers must pick names unique across the shared database.
        /// </summary>
        private int PkGestor(string nome)
        {
            return (int)s.Admin().Get("api/responsavel").Json().Single(r => (string)r["nome"] == nome)["pk_Responsavel"];
        }

        [Fact]
        public void LocaisComResponsavel()
        {
            var admin = s.Admin();
            // The create response is not checked here; PkGestor fails on the next line if the
            // manager was not created.
            admin.Enviar("POST", "api/responsavel", new { Nome = "Resp Biblioteca" });
            int resp = PkGestor("Resp Biblioteca");
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/reslocal", new { NomeLocal = "Biblioteca", Fk_Responsavel = resp }).StatusCode);
            // A location may be saved without Fk_Responsavel.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/reslocal", new { NomeLocal = "Arrecadação" }).StatusCode);
            var locais = admin.Get("api/reslocal").Json();
            Assert.Equal("Resp Biblioteca", (string)locais.Single(l => (string)l["nomeLocal"] == "Biblioteca")["nomeResponsavel"]);
            var arrecadacao = locais.Single(l => (string)l["nomeLocal"] == "Arrecadação");
            // A location with no manager still appears in the listing, with an empty manager name
            // rather than being left out.
            Assert.Equal("", (string)arrecadacao["nomeResponsavel"]);
            int pk = (int)arrecadacao["pk_Local"];

            // The manager is assigned later by PUT and read back through fk_Responsavel on the
            // listing.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/reslocal/" + pk, new { Pk_Local = pk, NomeLocal = "Arrecadação", Fk_Responsavel = resp }).StatusCode);
            Assert.Equal(resp, (int)admin.Get("api/reslocal").Json().Single(l => (int)l["pk_Local"] == pk)["fk_Responsavel"]);
            // A PUT whose body lacks NomeLocal is refused, and the response body carries the
            // validation message.
            Assert.Equal("Indique o Nome do Local", admin.Enviar("PUT", "api/reslocal/" + pk, new { Pk_Local = pk }).Texto());
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/reslocal/" + pk).StatusCode);
            // Deleting writes exactly one removal log entry, keyed by the location's key.
            Assert.Equal(1, LocaisTests.Log("RESPONSAVEL LOCAL REMOVIDO", pk));
            Assert.DoesNotContain(admin.Get("api/reslocal").Json(), l => (int)l["pk_Local"] == pk);
        }

        [Fact]
        public void GestorDeUmUtilizador()
        {
            var admin = s.Admin();
            Apoio.CriaUtilizador("resp_marta", "segredo1", "Administrativo");
            int marta = PkUtilizador("resp_marta");
            // Linking a manager to an account at creation also gives that account the Gestor
            // profile, which TemPerfil checks next.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/responsavel", new { Nome = "Marta Silva", NIF = "123456789", IdUtilizador = marta }).StatusCode);
            Assert.True(TemPerfil(marta, "Gestor"));
            var gestor = admin.Get("api/responsavel").Json().Single(r => (int)r["idUtilizador"] == marta);
            // Listing fields come back camel-cased, so NIF is read as nIF and Pk_Responsavel as
            // pk_Responsavel.
            Assert.Equal("123456789", (string)gestor["nIF"]);
            int pk = (int)gestor["pk_Responsavel"];

            // One manager per user account; keeping its own account is no clash.
            var dup = admin.Enviar("POST", "api/responsavel", new { Nome = "Outra", IdUtilizador = marta });
            Assert.Equal(HttpStatusCode.BadRequest, dup.StatusCode);
            Assert.Equal("Já existe um gestor associado ao mesmo utilizador", dup.Texto());
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/responsavel/" + pk, new { Pk_Responsavel = pk, Nome = "Marta S. Silva", NIF = "123456789", IdUtilizador = marta }).StatusCode);
            Assert.Equal("Marta S. Silva", (string)admin.Get("api/responsavel").Json().Single(r => (int)r["pk_Responsavel"] == pk)["nome"]);
            admin.Enviar("POST", "api/responsavel", new { Nome = "Sem Conta 1" });
            // The route carries 0 while the body carries Sem Conta 1's key; linking that second
            // manager to marta's account still returns the clash message.
            Assert.Equal("Já existe um gestor associado ao mesmo utilizador",
                admin.Enviar("PUT", "api/responsavel/0", new { Pk_Responsavel = PkGestor("Sem Conta 1"), Nome = "Sem Conta 1", IdUtilizador = marta }).Texto());
            // Managers without a user account do not clash with each other.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/responsavel", new { Nome = "Sem Conta 2" }).StatusCode);
            // A two-digit NIF fails validation with this message.
            Assert.Equal("NIF inválido", admin.Enviar("POST", "api/responsavel", new { Nome = "NIF Curto", NIF = "12" }).Texto());

            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/responsavel/" + pk).StatusCode);
            // The removal log keeps the name and NIF as they were at deletion, so it shows the
            // renamed Marta S. Silva, not the name given at creation.
            Assert.Equal(1, SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Log WHERE Accao = 'RESPONSAVEL REMOVIDO' AND Id = @Id AND Descricao = 'Nome:Marta S. Silva, NIF:123456789'",
                SQL.Parameter("Id", pk)).Rows.Count);
        }

        [Fact]
        public void NaoApagaGestorComRegistos()
        {
            var admin = s.Admin();
            admin.Enviar("POST", "api/responsavel", new { Nome = "Gestor Ocupado" });
            admin.Enviar("POST", "api/responsavel", new { Nome = "Gestor Substituto" });
            int ocupado = PkGestor("Gestor Ocupado"), substituto = PkGestor("Gestor Substituto");
            // The item names ocupado as its manager, and the rows below add an occurrence on that
            // item and a forwarding row from substituto to ocupado.
            int bem = LocaisTests.CriaBem(9501, "Fotocopiadora", fkResponsavel: ocupado);
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_Ocorrencia (Data, FK_Inventario, Descricao) VALUES (now(), @Id, 'Avaria')", SQL.Parameter("Id", bem));
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_OcorrEncaminhamento (FK_Responsavel, FK_ResponsavelDestino) VALUES (@R, @D)",
                SQL.Parameter("R", substituto), SQL.Parameter("D", ocupado));

            // Both deletions are refused: ocupado is referenced by the item and as forwarding
            // destination, substituto only as forwarding origin, so the I_OcorrEncaminhamento row
            // alone is enough to block it.
            foreach (int pk in new[] { ocupado, substituto })
            {
                var r = admin.Enviar("DELETE", "api/responsavel/" + pk);
                Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
                Assert.Equal("Não pode apagar este registo. O gestor tem registos associados", r.Texto());
            }
            // The refusal leaves no removal log entry for ocupado.
            Assert.Equal(0, LocaisTests.Log("RESPONSAVEL REMOVIDO", ocupado));
        }

        [Fact]
        public void RegistoRGPDDaConsulta()
        {
            var admin = s.Admin();
            admin.Enviar("POST", "api/responsavel", new { Nome = "Gestor Visto", NIF = "234567891" });
            int pk = PkGestor("Gestor Visto");
            // Posting the manager's data to the RGPD route records that the admin viewed this
            // person's identification.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/responsavel/RGPD", new { Pk_Responsavel = pk, Nome = "Gestor Visto", NIF = "234567891" }).StatusCode);
            // Rows[0] throws when no matching log row exists, so this lookup is itself an
            // assertion.
            var log = SQL.Q(BdItem.AccessControl, "SELECT Vista, LoginUtilizador, NIFTitular, TipoTitular FROM RGPD_Log WHERE IdTitular = @Id AND NomeTitular = 'Gestor Visto'",
                SQL.Parameter("Id", pk)).Rows[0];
            Assert.Equal("Responsável-Identificação", (string)log["Vista"]);
            Assert.Equal("admin", (string)log["LoginUtilizador"]);
            Assert.Equal("234567891", (string)log["NIFTitular"]);
            Assert.Equal(8, Convert.ToInt32(log["TipoTitular"]));
        }

        [Fact]
        public void AssociarGestorAUtilizador()
        {
            var admin = s.Admin();
            Apoio.CriaUtilizador("resp_nuno", "segredo2", "Administrativo");
            Apoio.CriaUtilizador("resp_ines", "segredo3", "Administrativo");
            int nuno = PkUtilizador("resp_nuno"), ines = PkUtilizador("resp_ines");
            admin.Enviar("POST", "api/responsavel", new { Nome = "Técnico de Informática" });
            int pk = PkGestor("Técnico de Informática");

            // Associating an account with a manager that has none sets idUtilizador and grants the
            // account the Gestor profile.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/responsavel/utilizador/associa", new { Pk_Responsavel = pk, IdUtilizador = nuno }).StatusCode);
            Assert.Equal(nuno, (int)admin.Get("api/responsavel").Json().Single(r => (int)r["pk_Responsavel"] == pk)["idUtilizador"]);
            Assert.True(TemPerfil(nuno, "Gestor"));

            // A second association is refused once the manager has an account; StartsWith allows
            // further text after the message.
            var ja = admin.Enviar("POST", "api/responsavel/utilizador/associa", new { Pk_Responsavel = pk, IdUtilizador = ines });
            Assert.Equal(HttpStatusCode.BadRequest, ja.StatusCode);
            Assert.StartsWith("Este responsável já tem um utilizador associado", ja.Texto());
            Assert.StartsWith("O responsável que pretende associar ao utilizador, não é válido",
                admin.Enviar("POST", "api/responsavel/utilizador/associa", new { Pk_Responsavel = 987654, IdUtilizador = ines }).Texto());
            // ines sends the request with her own Atk token and gets the Supervisor refusal, not
            // the already-associated one, even though the manager already has an account.
            Assert.Equal("Só utilizadores com perfil Supervisor é que podem executar esta tarefa",
                s.Cliente(s.Atk("resp_ines", "segredo3")).Enviar("POST", "api/responsavel/utilizador/associa", new { Pk_Responsavel = pk, IdUtilizador = ines }).Texto());
            // None of the refused requests gave ines the Gestor profile.
            Assert.False(TemPerfil(ines, "Gestor"));
        }

        [Fact]
        public void GestorDoUtilizadorAtual()
        {
            Apoio.CriaUtilizador("resp_rui", "segredo4", "Gestor");
            var rui = s.Cliente(s.Atk("resp_rui", "segredo4"));
            // The first call makes the manager record of a Gestor, named after the account.
            var info = rui.Get("api/responsavel/utilizador/idResponsavel").Json();
            // valorStr carries the new record's name, the login here, which is how PkGestor finds
            // it in the admin listing.
            Assert.Equal("resp_rui", (string)info["valorStr"]);
            Assert.Equal(PkGestor("resp_rui"), (int)info["id"]);
            // A second call returns the same key, so the record is reused rather than made again.
            Assert.Equal((int)info["id"], (int)rui.Get("api/responsavel/utilizador/idResponsavel").Json()["id"]);
            // Callers without the Gestor profile, the admin and an Administrativo account, get id
            // 0.
            Assert.Equal(0, (int)s.Admin().Get("api/responsavel/utilizador/idResponsavel").Json()["id"]);
            Apoio.CriaUtilizador("resp_ana", "segredo5", "Administrativo");
            Assert.Equal(0, (int)s.Cliente(s.Atk("resp_ana", "segredo5")).Get("api/responsavel/utilizador/idResponsavel").Json()["id"]);
        }

        [Fact]
        public void GestoresComoUtilizadores()
        {
            var admin = s.Admin();
            Apoio.CriaUtilizador("resp_vera", "segredo6", "Administrativo");
            int vera = PkUtilizador("resp_vera");
            admin.Enviar("POST", "api/responsavel", new { Nome = "Vera Costa", NIF = "345678912", IdUtilizador = vera });
            admin.Enviar("POST", "api/responsavel", new { Nome = "Gestor Sem Conta" });

            // The service is constructed and called directly in the test process, not through the
            // HTTP host.
            var lista = new ResponsaveisService().GetResponsaveisComoUtilizador();
            var v = lista.Single(r => r.IdUtilizador == vera);
            Assert.Equal("Vera Costa", v.Nome);
            Assert.Equal("345678912", v.NIF);
            Assert.Equal(PkGestor("Vera Costa"), v.Pk_Responsavel);
            // Managers without an account are left out, and every returned entry has a positive
            // account key.
            Assert.DoesNotContain(lista, r => r.Nome == "Gestor Sem Conta");
            Assert.All(lista, r => Assert.True(r.IdUtilizador > 0));
        }
    }
}
