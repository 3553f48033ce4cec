/*
 * Integration tests that drive the incident, forwarding, maintenance-plan, attachment, alert and
 * highlight endpoints over HTTP and check the JSON or message text that comes back. Each test
 * builds its own data first: managers and assets through the data classes, then incidents, plans
 * and interventions through the API. The API helpers find a new record's key by searching for the
 * unique text just saved, so every description or title carries a login, a GUID fragment or an
 * Unico value. The only state shared between tests is the static inventory-number counter,
 * advanced atomically so parallel collections never reuse a number.
 */
using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// Incidents, forwarding between managers, maintenance plans with their interventions and
    /// attachments, alerts and highlights, through the running host. Managers and assets are
    /// written straight to their tables, each test with its own.
    /// </summary>
    [Collection("Servidor")]
    public class OcorrenciasTests
    {
        /// <summary>
        /// Constructor-injected fixture for the "Servidor" collection. Every HTTP client and token
        /// in these tests comes from it.
        /// </summary>
        private readonly ServidorTeste s;
        /// <summary>
        /// Static because xUnit builds a new class instance for each test, and an instance field
        /// would restart at the same value. The first asset created gets 7000001, the next 7000002,
        /// and so on.
        /// </summary>
        private static int numInventario = 7000000;

        /// <summary>
        /// xUnit passes in the one shared fixture of the "Servidor" collection. Tests in the same
        /// collection run one after another, not in parallel.
        /// </summary>
        public OcorrenciasTests(ServidorTeste s)
        {
            this.s = s;
        }

        /// <summary>
        /// Holds the keys a test needs for a manager. PkUtilizador identifies the login account,
        /// PkResponsavel identifies the manager record that assets and forwardings point to, and
        /// Cliente is an HTTP client already authenticated as that user.
        /// </summary>
        private class Gestor
        {
            public string Login;
            public int PkUtilizador;
            public int PkResponsavel;
            public HttpClient Cliente;
        }

        /// <summary>A user with the Gestor profile and the manager record linked to it.</summary>
        private Gestor NovoGestor()
        {
            // "oc" plus the first 10 hex digits of a GUID in "N" format (no hyphens) gives a
            // 12-character login that is fresh on each call. Tests append it to descriptions so
            // text searches match only their own records.
            string login = "oc" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Apoio.CriaUtilizador(login, "segredo1", "Gestor");
            // Looks up the key of the account just created by its unique login. The key is then
            // stored in Fk_Utilizador, which is what links the account to the manager record.
            int pk = Convert.ToInt32(SQL.Q(BdItem.AccessControl, "SELECT PK_Utilizador FROM Utilizadores WHERE Login = @L", SQL.Parameter("L", login)).Rows[0][0]);
            // The name "Gestor " + login is the exact text later tests expect back in fields such
            // as nomeGestorEncaminhado and nomeResponsavel.
            var r = new I_Responsavel { Nome = "Gestor " + login, Fk_Utilizador = pk };
            r.Save("teste");
            // Pk_Responsavel is read after Save, so the record must be saved before the Gestor is
            // built.
            return new Gestor { Login = login, PkUtilizador = pk, PkResponsavel = r.Pk_Responsavel, Cliente = s.Cliente(s.Atk(login, "segredo1")) };
        }

        /// <summary>An asset of that manager; returns its key (its number is NumInv(key)).</summary>
        private int NovoBem(int fkResponsavel)
        {
            // Interlocked.Increment returns the new value, so each asset gets a distinct inventory
            // number even when tests run concurrently. A fkResponsavel of 0 is used elsewhere for
            // an asset with no manager.
            var i = new I_Inventario { NumInventario = Interlocked.Increment(ref numInventario), Nome = "Bem de teste", Fk_Responsavel = fkResponsavel, Data = DateTime.Today };
            i.Save("teste");
            // The table key is returned, not the inventory number. Callers convert it with NumInv
            // when the API expects the number.
            return i.Pk_Inventario;
        }

        /// <summary>Creates an incident on the asset and returns its key.</summary>
        private int NovaOcorrencia(HttpClient c, int pkInventario, string descricao, int fkGestorDestino = 0)
        {
            // PkOcorrencia 0 asks for a new record, and IdEstado 1 reads back as state "A". When
            // fkGestorDestino is not 0, the incident is forwarded on creation and reads back as
            // "RE" instead.
            var r = c.Enviar("POST", "api/ocorrencia/gravar", new { PkOcorrencia = 0, Descricao = descricao, IdEstado = 1, NumInv = NumInv(pkInventario), Nota = "nota", FkGestorDestino = fkGestorDestino });
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            // The key is found through the administrator's list, which shows incidents a Gestor
            // cannot see. Single() fails the test unless the description matches exactly one
            // incident, which is why callers make descriptions unique.
            return (int)s.Admin().Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = descricao }).Json().Single()["pkOcorrencia"];
        }

        /// <summary>
        /// Keeps the server's order, so Assert.Equal against an array also checks the order the API
        /// returned.
        /// </summary>
        private static List<int> Ids(JToken lista, string campo)
        {
            return lista.Select(x => (int)x[campo]).ToList();
        }

        /// <summary>
        /// Today shifted by the given number of days, in yyyy-MM-dd. For example, Data(-1) is
        /// yesterday and Data(0) is today. The API rejects other formats (see "31/12/2030" below)
        /// and returns its dates in this same form.
        /// </summary>
        private static string Data(int dias)
        {
            return DateTime.Today.AddDays(dias).ToString("yyyy-MM-dd");
        }

        [Fact]
        public void CriarAbrirEListarEstadosDeOcorrencia()
        {
            var a = NovoGestor();
            int bem = NovoBem(a.PkResponsavel);
            int oc = NovaOcorrencia(a.Cliente, bem, "Projector avariado " + a.Login);

            var o = a.Cliente.Get("api/ocorrencia/oc/" + oc).Json();
            // A new incident with no forwarding starts in state "A".
            Assert.Equal("A", (string)o["sigla"]);
            Assert.Equal(NumInv(bem), (int)o["numInv"]);
            // idGestorDoBem comes from the asset's manager, not from the user who created the
            // incident. Here they happen to be the same manager.
            Assert.Equal(a.PkResponsavel, (int)o["idGestorDoBem"]);
            // An unknown key gives a JSON null body, not an error status.
            Assert.Equal(JTokenType.Null, a.Cliente.Get("api/ocorrencia/oc/999999").Json().Type);

            var estados = a.Cliente.Get("api/ocorrencia/estados").Json();
            Assert.Contains("RE", estados.Select(e => (string)e["sigla"]));
            Assert.Contains("R", estados.Select(e => (string)e["sigla"]));
        }

        [Fact]
        public void OcorrenciaValidaOsDadosEAsPermissoes()
        {
            // Validation is checked through the administrator, so permission checks cannot hide
            // the data errors.
            var admin = s.Admin();
            // NovoBem(0) creates an asset with no manager. It is used wherever the asset's owner
            // does not matter.
            int bem = NovoBem(0);
            var r = admin.Enviar("POST", "api/ocorrencia/gravar", new { Descricao = "", IdEstado = 1, NumInv = NumInv(bem) });
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            // An empty description is rejected even when the state and asset are valid.
            Assert.Equal("Descrição inválida", r.Texto());
            // State 0 is rejected before any asset check, since no NumInv is sent.
            Assert.Equal("Estado inválido", admin.Enviar("POST", "api/ocorrencia/gravar", new { Descricao = "x", IdEstado = 0 }).Texto());
            // The inventory number must exist. 999999999 is far above the counter's range.
            Assert.Equal("O nº de inventário não existe", admin.Enviar("POST", "api/ocorrencia/gravar", new { Descricao = "x", IdEstado = 1, NumInv = 999999999 }).Texto());

            string login = "ocadm" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // An Administrativo profile is authenticated but may not write incidents.
            Apoio.CriaUtilizador(login, "segredo1", "Administrativo");
            var adm = s.Cliente(s.Atk(login, "segredo1"));
            Assert.Equal("Não tem permissões", adm.Enviar("POST", "api/ocorrencia/gravar", new { Descricao = "x", IdEstado = 1 }).Texto());
            // A client with no credentials is refused before the request body is looked at.
            Assert.Equal(HttpStatusCode.Unauthorized, s.Cliente().Enviar("POST", "api/ocorrencia/lista", new { }).StatusCode);
        }

        [Fact]
        public void OcorrenciaSemBemAbreSe()
        {
            var admin = s.Admin();
            string desc = Unico("Sem bem");
            // Omitting NumInv is allowed, so an incident need not name an asset.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/ocorrencia/gravar", new { Descricao = desc, IdEstado = 1 }).StatusCode);
            int oc = (int)admin.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = desc }).Json().Single()["pkOcorrencia"];
            Assert.Equal(desc, (string)admin.Get("api/ocorrencia/oc/" + oc).Json()["descricao"]);
        }

        [Fact]
        public void NovaOcorrenciaEncaminhadaPassaAReencaminhada()
        {
            var a = NovoGestor();
            var b = NovoGestor();
            int bem = NovoBem(a.PkResponsavel);
            // b.PkResponsavel is passed as the forwarding target at creation time.
            int oc = NovaOcorrencia(a.Cliente, bem, "Encaminhada " + a.Login, b.PkResponsavel);
            var o = a.Cliente.Get("api/ocorrencia/oc/" + oc).Json();
            // Forwarding on creation changes the starting state from "A" to "RE".
            Assert.Equal("RE", (string)o["sigla"]);
            Assert.Equal(b.PkResponsavel, (int)o["idGestorEncaminhado"]);
            // The forwarded manager's name is resolved from the I_Responsavel record written by
            // NovoGestor.
            Assert.Equal("Gestor " + b.Login, (string)o["nomeGestorEncaminhado"]);
        }

        [Fact]
        public void PesquisaDeOcorrencias()
        {
            var admin = s.Admin();
            int bem = NovoBem(0);
            string marca = "m" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Both incidents share one asset and one marker. They differ only in the first words,
            // so each kind of search below can be told apart.
            int o1 = NovaOcorrencia(admin, bem, "Cadeira partida " + marca);
            int o2 = NovaOcorrencia(admin, bem, "Mesa riscada " + marca);
            // The newer incident o2 comes first, so the list is ordered newest first.
            Assert.Equal(new[] { o2, o1 }, Ids(admin.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = marca }).Json(), "pkOcorrencia"));
            // Different letter case still finds o1, and the extra words exclude o2.
            Assert.Equal(new[] { o1 }, Ids(admin.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = "CADEIRA partida " + marca }).Json(), "pkOcorrencia"));
            // Searching by the asset's inventory number returns every incident on that asset.
            Assert.Equal(new[] { o2, o1 }, Ids(admin.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = NumInv(bem).ToString() }).Json(), "pkOcorrencia"));
            // The date filters apply to the incidents' date, and both were created today. A range
            // in 2001 therefore returns nothing.
            Assert.Empty(admin.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = marca, DataInicialStr = "2001-01-01", DataFinalStr = "2001-12-31" }).Json());
            // A range of today to today includes records made today, so both bounds are inclusive
            // at day level.
            Assert.Equal(2, admin.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = marca, DataInicialStr = Data(0), DataFinalStr = Data(0) }).Json().Count());
            // Neither incident is in state 3, so the marker search combined with that state
            // returns nothing.
            Assert.Empty(admin.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = marca, IdEstado = 3 }).Json());
        }

        [Fact]
        public void GestorVeSoAsOcorrenciasQueLheDizemRespeito()
        {
            var admin = s.Admin();
            var a = NovoGestor();
            var b = NovoGestor();
            // Three assets: one owned by A, one owned by B, and one with no manager. The last one
            // lets incidents exist that neither manager owns.
            int bemA = NovoBem(a.PkResponsavel), bemB = NovoBem(b.PkResponsavel), bemOutro = NovoBem(0);
            int doBem = NovaOcorrencia(admin, bemA, "Do bem de A " + a.Login);
            // Every description carries a.Login, even the one about B's asset. A single search
            // then gathers all five incidents for both checks below.
            int deB = NovaOcorrencia(admin, bemB, "Do bem de B " + a.Login);
            int outra = NovaOcorrencia(admin, bemOutro, "De ninguém " + a.Login);
            int paraA = NovaOcorrencia(admin, bemOutro, "Encaminhada a A " + a.Login, a.PkResponsavel);
            int criadaPorA = NovaOcorrencia(a.Cliente, bemOutro, "Criada por A " + a.Login);

            var vistas = Ids(a.Cliente.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = a.Login }).Json(), "pkOcorrencia");
            // A sees three incidents: the one it created, the one forwarded to it, and the one on
            // its own asset. They come newest first. It does not see deB or outra, whose assets
            // belong to B or to nobody.
            Assert.Equal(new[] { criadaPorA, paraA, doBem }, vistas);
            // The administrator sees all five incidents for the same search.
            Assert.Equal(5, admin.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = a.Login }).Json().Count());

            // A forwarding from B to A that ended yesterday shows A nothing of B's.
            Assert.Equal(HttpStatusCode.OK, b.Cliente.Enviar("POST", "api/Encaminhamentos/gravar",
                new { FkResponsavel = b.PkResponsavel, FkResponsavelDestino = a.PkResponsavel, DataInicioStr = Data(-10), DataFimStr = Data(-1) }).StatusCode);
            // Only a forwarding whose period includes today widens what A can see.
            Assert.DoesNotContain(deB, Ids(a.Cliente.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = a.Login }).Json(), "pkOcorrencia"));
            // One that covers today shows A the incidents of B's assets.
            Assert.Equal(HttpStatusCode.OK, b.Cliente.Enviar("POST", "api/Encaminhamentos/gravar",
                new { FkResponsavel = b.PkResponsavel, FkResponsavelDestino = a.PkResponsavel, DataInicioStr = Data(0), DataFimStr = Data(5) }).StatusCode);
            // This second period starts the day after the first one ends, so it is not rejected as
            // a duplicate for the same period.
            Assert.Contains(deB, Ids(a.Cliente.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = a.Login }).Json(), "pkOcorrencia"));
            // The forwarding adds B's assets only. An incident on an asset with no manager stays
            // hidden from A.
            Assert.DoesNotContain(outra, Ids(a.Cliente.Enviar("POST", "api/ocorrencia/lista", new { TextoProcura = a.Login }).Json(), "pkOcorrencia"));
        }

        [Fact]
        public void NotasHistoricoEEncerramento()
        {
            var a = NovoGestor();
            var b = NovoGestor();
            int bem = NovoBem(a.PkResponsavel);
            // o1 is forwarded to B and o2 is not. The history check below relies on this
            // difference.
            int o1 = NovaOcorrencia(a.Cliente, bem, "Primeira " + a.Login, b.PkResponsavel);
            int o2 = NovaOcorrencia(a.Cliente, bem, "Segunda " + a.Login);

            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("POST", "api/ocorrencia/gravar/detalhe", new { FkOcorrencia = o2, Assunto = "Peça", TextoNota = "Encomendada" }).StatusCode);
            var notas = a.Cliente.Get("api/ocorrencia/detalhes/" + o2).Json();
            // Notes come newest first. The second entry has the incident's description as its
            // subject, so creating an incident also records a first note.
            Assert.Equal(new[] { "Peça", "Segunda " + a.Login }, notas.Select(n => (string)n["assunto"]));
            // The note's sender is reported by login, not by the manager's name.
            Assert.Equal(a.Login, (string)notas[0]["emissor"]);

            // The asset's history: one line per incident and note, each with its own forwarding.
            var hist = a.Cliente.Get("api/ocorrencia/inv/" + bem).Json();
            // Three lines: the first note of o1, the first note of o2, and the added "Peça" note.
            Assert.Equal(3, hist.Count());
            Assert.All(hist.Where(h => (int)h["ocorrencia"]["pkOcorrencia"] == o1), h => Assert.Equal("Gestor " + b.Login, (string)h["ocorrencia"]["nomeGestorEncaminhado"]));
            // An incident with no forwarding reports an empty string here, not null.
            Assert.All(hist.Where(h => (int)h["ocorrencia"]["pkOcorrencia"] == o2), h => Assert.Equal("", (string)h["ocorrencia"]["nomeGestorEncaminhado"]));

            // Closing takes a subject and text as well as the key.
            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("POST", "api/ocorrencia/estados/encerrar", new { FkOcorrencia = o2, Assunto = "Resolvida", TextoNota = "Trocada" }).StatusCode);
            // Closing sets state "R".
            Assert.Equal("R", (string)a.Cliente.Get("api/ocorrencia/oc/" + o2).Json()["sigla"]);
            // Closing adds a note, so o2 goes from two notes to three.
            Assert.Equal(3, a.Cliente.Get("api/ocorrencia/detalhes/" + o2).Json().Count());

            var r = a.Cliente.Enviar("POST", "api/ocorrencia/estados/encerrar", new { FkOcorrencia = 999999, Assunto = "x", TextoNota = "y" });
            // Closing an unknown incident returns a message instead of succeeding.
            Assert.Equal("Não foi possivel encerrar a ocorrência", r.Texto());
            // Notes for an unknown incident come back as an empty array, not null or an error.
            Assert.Empty(a.Cliente.Get("api/ocorrencia/detalhes/999999").Json());
        }

        [Fact]
        public void ApagarOcorrenciaSoSemNotas()
        {
            var admin = s.Admin();
            int oc = NovaOcorrencia(admin, NovoBem(0), Unico("Para apagar"));
            // The first note written at creation already counts as a linked record, so a new
            // incident cannot be deleted straight away.
            Assert.Equal("Não é possivel remover esta ocorrência, porque tem registos associados", admin.Enviar("DELETE", "api/ocorrencia/remove/" + oc).Texto());
            // Every note is removed first. After that the incident itself can be deleted.
            foreach (var n in admin.Get("api/ocorrencia/detalhes/" + oc).Json())
                Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/ocorrencia/detalhes/remove/" + (int)n["pkDetalhe"]).StatusCode);
            // Removing a note that does not exist gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, admin.Enviar("DELETE", "api/ocorrencia/detalhes/remove/999999").StatusCode);
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/ocorrencia/remove/" + oc).StatusCode);
            // Once deleted, the incident reads back as JSON null, the same as a key that never
            // existed.
            Assert.Equal(JTokenType.Null, admin.Get("api/ocorrencia/oc/" + oc).Json().Type);
        }

        [Fact]
        public void EncaminhamentosCriarAlterarListarEApagar()
        {
            var a = NovoGestor();
            var b = NovoGestor();
            var c = NovoGestor();
            // PkEncaminhamento 0 asks for a new forwarding. The same object is sent twice to
            // trigger the duplicate check.
            var enc = new { PkEncaminhamento = 0, FkResponsavel = a.PkResponsavel, FkResponsavelDestino = b.PkResponsavel, DataInicioStr = Data(1), DataFimStr = Data(3) };
            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("POST", "api/Encaminhamentos/gravar", enc).StatusCode);
            // A second forwarding from the same manager to the same target over the same dates is
            // refused.
            Assert.Equal("Já existe um encaminhamento para o mesmo gestor no mesmo periodo", a.Cliente.Enviar("POST", "api/Encaminhamentos/gravar", enc).Texto());
            Assert.Equal("Não é possivel o gestor encaminhar para si próprio", a.Cliente.Enviar("POST", "api/Encaminhamentos/gravar",
                new { FkResponsavel = a.PkResponsavel, FkResponsavelDestino = a.PkResponsavel, DataInicioStr = Data(1), DataFimStr = Data(3) }).Texto());
            // Only yyyy-MM-dd dates are accepted. "31/12/2030" fails with a message about the end
            // date.
            Assert.Equal("Data final inválida", a.Cliente.Enviar("POST", "api/Encaminhamentos/gravar",
                new { FkResponsavel = a.PkResponsavel, FkResponsavelDestino = b.PkResponsavel, DataInicioStr = Data(1), DataFimStr = "31/12/2030" }).Texto());

            // B sees the forwarding because it is the target, even though A created it.
            var lista = b.Cliente.Get("api/Encaminhamentos/lista").Json();
            var e = lista.Single();
            Assert.Equal("Gestor " + a.Login, (string)e["nomeResponsavel"]);
            Assert.Equal("Gestor " + b.Login, (string)e["nomeResponsavelDestino"]);
            // C is neither source nor target, so its list is empty.
            Assert.Empty(c.Cliente.Get("api/Encaminhamentos/lista").Json());
            int pk = (int)e["pkEncaminhamento"];
            // The administrator's list includes other managers' forwardings, so this only checks
            // that pk is present.
            Assert.Contains(pk, Ids(s.Admin().Get("api/Encaminhamentos/lista").Json(), "pkEncaminhamento"));

            // Sending the existing key edits the record instead of adding one. Here the target
            // changes to C and the end date to Data(9).
            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("POST", "api/Encaminhamentos/gravar",
                new { PkEncaminhamento = pk, FkResponsavel = a.PkResponsavel, FkResponsavelDestino = c.PkResponsavel, DataInicioStr = Data(1), DataFimStr = Data(9) }).StatusCode);
            // Once retargeted, the forwarding disappears from B's list.
            Assert.Empty(b.Cliente.Get("api/Encaminhamentos/lista").Json());
            // The end date comes back in the same yyyy-MM-dd form the Data helper produces.
            Assert.Equal(Data(9), (string)c.Cliente.Get("api/Encaminhamentos/lista").Json().Single()["dataFimStr"]);

            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("DELETE", "api/Encaminhamentos/remove/" + pk).StatusCode);
            // A no longer has any forwarding after the delete.
            Assert.Empty(a.Cliente.Get("api/Encaminhamentos/lista").Json());

            // This lists the managers that can be chosen as a forwarding target.
            var destinos = a.Cliente.Get("api/Encaminhamentos/lista/responsaveis").Json();
            Assert.Contains(b.PkResponsavel, Ids(destinos, "pk_Responsavel"));
            // A manager record saved without Fk_Utilizador has no login account.
            var semUtilizador = new I_Responsavel { Nome = "Sem conta" };
            semUtilizador.Save("teste");
            // Managers without an account are left out of the target list.
            Assert.DoesNotContain(semUtilizador.Pk_Responsavel, Ids(a.Cliente.Get("api/Encaminhamentos/lista/responsaveis").Json(), "pk_Responsavel"));
        }

        [Fact]
        public void EncaminhamentoPoeAsOcorrenciasDoPeriodoEmReencaminhadaMenosAsResolvidas()
        {
            var a = NovoGestor();
            var b = NovoGestor();
            int bem = NovoBem(a.PkResponsavel);
            // Both incidents sit on A's asset. One is then closed, so the forwarding below meets
            // one open and one resolved incident.
            int aberta = NovaOcorrencia(a.Cliente, bem, "Aberta " + a.Login);
            int resolvida = NovaOcorrencia(a.Cliente, bem, "Resolvida " + a.Login);
            // The response is not checked here. The assertion that "resolvida" stays "R" shows the
            // close took effect.
            a.Cliente.Enviar("POST", "api/ocorrencia/estados/encerrar", new { FkOcorrencia = resolvida, Assunto = "fim", TextoNota = "fim" });

            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("POST", "api/Encaminhamentos/gravar",
                new { FkResponsavel = a.PkResponsavel, FkResponsavelDestino = b.PkResponsavel, DataInicioStr = Data(0), DataFimStr = Data(2) }).StatusCode);
            // Saving a forwarding whose period covers today moves A's open incidents to "RE".
            Assert.Equal("RE", (string)a.Cliente.Get("api/ocorrencia/oc/" + aberta).Json()["sigla"]);
            // Resolved incidents keep state "R" and are not reopened by the forwarding.
            Assert.Equal("R", (string)a.Cliente.Get("api/ocorrencia/oc/" + resolvida).Json()["sigla"]);
        }

        /// <summary>
        /// Creates a plan covering all the given assets in one call. Periodicidade is in days: a
        /// start of 2026-01-01 with 30 gives a first due date of 2026-01-31.
        /// </summary>
        private int NovoPlano(HttpClient c, string titulo, string dataInicio, double periodicidade, params int[] bens)
        {
            var r = c.Enviar("POST", "api/planoManutencao/gravar/lista", new { PkPlano = 0, Titulo = titulo, Descricao = "Descrição " + titulo, DataInicioStr = dataInicio, Periodicidade = periodicidade, LstIdInventario = bens });
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            // The key is found among the first asset's plans by title. bens must have at least one
            // asset, and the title must be unique on that asset or Single() fails.
            return (int)c.Get("api/planoManutencao/inv/" + bens[0]).Json().Single(p => (string)p["titulo"] == titulo)["pkPlano"];
        }

        private int NovaIntervencao(HttpClient c, int plano, string descricao, string data, params int[] bens)
        {
            // Every asset passed in is marked Associado = true. Sending Associado = false on an
            // edit detaches that asset.
            var r = c.Enviar("POST", "api/planoManutencao/gravar/intervencoes", new
            {
                Pk_PlanoIntervencao = 0, FkPlano = plano, DataStr = data, Descricao = descricao,
                lstInvIntervencao = bens.Select(b => new { FkInventario = b, Associado = true }).ToArray()
            });
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            // First() takes the first intervention with that description, so tests use distinct
            // descriptions within a plan.
            return (int)c.Get("api/planoManutencao/intervencoes/" + plano).Json().First(i => (string)i["descricao"] == descricao)["pk_PlanoIntervencao"];
        }

        [Fact]
        public void PlanoParaDoisBensComIntervencao()
        {
            var a = NovoGestor();
            int b1 = NovoBem(a.PkResponsavel), b2 = NovoBem(a.PkResponsavel);
            string titulo = "Filtros " + a.Login;
            int plano = NovoPlano(a.Cliente, titulo, "2026-01-01", 30, b1, b2);

            var lista = a.Cliente.Enviar("POST", "api/planoManutencao/lista/", new { }).Json();
            var p = lista.Single(x => (int)x["pkPlano"] == plano);
            // A plan on more than one asset shows "(Vários)" instead of a single inventory number.
            Assert.Equal("(Vários)", (string)p["numInventario"]);
            // The due date is 2026-01-01 plus 30 days, which is 2026-01-31.
            Assert.Equal("2026-01-31", (string)p["dataAvisoStr"]);
            // The asset order from the server is not part of the contract, so both sides are
            // sorted before comparing.
            Assert.Equal(new[] { b1, b2 }, Ids(a.Cliente.Get("api/planoManutencao/bensAssociados/" + plano).Json(), "pk_Inventario").OrderBy(x => x));

            int interv = NovaIntervencao(a.Cliente, plano, "Limpeza", "2026-02-10", b1);
            var doB1 = a.Cliente.Get("api/planoManutencao/inv/" + b1).Json().Single();
            Assert.Equal("2026-02-10", (string)doB1["dataExecutadaStr"]);
            // After an intervention, the due date counts from the execution date: 2026-02-10 plus
            // 30 days is 2026-03-12.
            Assert.Equal("2026-03-12", (string)doB1["dataAvisoStr"]);
            // The intervention was only on b1. The plan line for b2 shows no execution, as an
            // empty string.
            Assert.Equal("", (string)a.Cliente.Get("api/planoManutencao/inv/" + b2).Json().Single()["dataExecutadaStr"]);

            Assert.Equal(new[] { interv }, Ids(a.Cliente.Get("api/planoManutencao/intervencoes/inv/" + plano + "/" + b1).Json(), "pk_PlanoIntervencao"));
            Assert.Empty(a.Cliente.Get("api/planoManutencao/intervencoes/inv/" + plano + "/" + b2).Json());
            // With the last segment 1, the call returns every asset of the plan, each with an
            // associado flag.
            var todos = a.Cliente.Get("api/planoManutencao/intervencao/bensAssociados/" + plano + "/" + interv + "/1").Json();
            Assert.Equal(new[] { b1 }, todos.Where(x => (bool)x["associado"]).Select(x => (int)x["fkInventario"]));
            Assert.Equal(new[] { b2 }, todos.Where(x => !(bool)x["associado"]).Select(x => (int)x["fkInventario"]));
            // With the last segment 0, only the associated assets come back. Here that is just b1.
            Assert.Single(a.Cliente.Get("api/planoManutencao/intervencao/bensAssociados/" + plano + "/" + interv + "/0").Json());

            // Editing the intervention moves it to the other asset.
            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("POST", "api/planoManutencao/gravar/intervencoes", new
            {
                Pk_PlanoIntervencao = interv, FkPlano = plano, DataStr = "2026-02-10", Descricao = "Limpeza",
                lstInvIntervencao = new[] { new { FkInventario = b1, Associado = false }, new { FkInventario = b2, Associado = true } }
            }).StatusCode);
            // After the edit, b2 is the only associated asset. The intervention keeps its key.
            Assert.Equal(new[] { b2 }, a.Cliente.Get("api/planoManutencao/intervencao/bensAssociados/" + plano + "/" + interv + "/0").Json().Select(x => (int)x["fkInventario"]));
        }

        [Fact]
        public void PlanoValidaOsDados()
        {
            var admin = s.Admin();
            int bem = NovoBem(0);
            // This goes through the single-asset route (FkInventario). A dd/MM/yyyy start date is
            // rejected.
            Assert.Equal("Data de inicio inválida", admin.Enviar("POST", "api/planoManutencao/gravar", new { Titulo = "t", Descricao = "d", DataInicioStr = "01/02/2026", FkInventario = bem }).Texto());
            // The title is checked after the date. This date is valid, so the empty title is what
            // fails.
            Assert.Equal("Titulo inválido", admin.Enviar("POST", "api/planoManutencao/gravar", new { Titulo = "", Descricao = "d", DataInicioStr = "2026-01-01", FkInventario = bem }).Texto());
            Assert.Equal("Não foram selecionados 'Bens' para gravar planos de manutenção",
                admin.Enviar("POST", "api/planoManutencao/gravar/lista", new { Titulo = "t", Descricao = "d", DataInicioStr = "2026-01-01", LstIdInventario = new int[0] }).Texto());
            int plano = NovoPlano(admin, Unico("Validação"), "2026-01-01", 10, bem);
            Assert.Equal("Indique o(s) ben(s) que pretende associar a esta intervenção", admin.Enviar("POST", "api/planoManutencao/gravar/intervencoes",
                new { FkPlano = plano, DataStr = "2026-01-05", Descricao = "d", lstInvIntervencao = new[] { new { FkInventario = bem, Associado = false } } }).Texto());
            Assert.Equal("Data inválida", admin.Enviar("POST", "api/planoManutencao/gravar/intervencoes",
                new { FkPlano = plano, DataStr = "", Descricao = "d", lstInvIntervencao = new[] { new { FkInventario = bem, Associado = true } } }).Texto());
        }

        [Fact]
        public void GravarPlanoDeUmBem()
        {
            var admin = s.Admin();
            int bem = NovoBem(0);
            string titulo = Unico("Revisão");
            // The single-asset route, with a period of a year in days.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/planoManutencao/gravar", new { PkPlano = 0, Titulo = titulo, Descricao = "Anual", DataInicioStr = "2026-01-10", Periodicidade = 365, FkInventario = bem }).StatusCode);
            var p = admin.Get("api/planoManutencao/inv/" + bem).Json().Single();
            Assert.Equal(titulo, (string)p["titulo"]);
            // 2026-01-10 plus 365 days is 2027-01-10, because 2026 is not a leap year.
            Assert.Equal("2027-01-10", (string)p["dataAvisoStr"]);
        }

        [Fact]
        public void ApagarPlanoEIntervencao()
        {
            var admin = s.Admin();
            int bem = NovoBem(0);
            int plano = NovoPlano(admin, Unico("Apagar"), "2026-01-01", 10, bem);
            int interv = NovaIntervencao(admin, plano, "Feita", "2026-01-05", bem);
            // A plan that already has an intervention cannot be deleted.
            Assert.Equal("Não é possivel remover este plano, porque já tem intervenções associadas", admin.Enviar("DELETE", "api/planoManutencao/remove/" + plano).Texto());

            // A finished plan keeps its interventions.
            var pl = new I_PlanoManutencao(plano) { Finalizado = true };
            pl.Save("teste");
            // The intervention route refuses to delete when its plan is finished.
            Assert.Equal("Não pode remover esta intervenção porque o plano de manutenção está encerrado", admin.Enviar("DELETE", "api/planoManutencaoIntervencao/remove/" + interv).Texto());
            pl.Finalizado = false;
            pl.Save("teste");

            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/planoManutencaoIntervencao/remove/" + interv).StatusCode);
            // Deleting an intervention also removes its links to assets.
            Assert.Equal(0, Inteiro("SELECT COUNT(*) FROM I_IntervencoesInventario WHERE Fk_PlanoManutIntervencoes = @P", "P", interv));
            // A second delete of the same intervention reports that the record does not exist.
            Assert.Equal("Não foi possivel remover. O Registo não existe, ou já pode ter sido removido", admin.Enviar("DELETE", "api/planoManutencaoIntervencao/remove/" + interv).Texto());
            // With no interventions left, the plan can be deleted.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/planoManutencao/remove/" + plano).StatusCode);
            // Deleting the plan removes its asset links as well, so the asset then has no plans.
            Assert.Equal(0, Inteiro("SELECT COUNT(*) FROM I_ManutencaoInventario WHERE Fk_PlanoManutencao = @P", "P", plano));
            Assert.Empty(admin.Get("api/planoManutencao/inv/" + bem).Json());
        }

        [Fact]
        public void GestorSoVeOsPlanosDosSeusBens()
        {
            var a = NovoGestor();
            var b = NovoGestor();
            // Each manager creates a plan on its own asset. Both titles include a.Login so they
            // stay unique.
            int planoA = NovoPlano(a.Cliente, "De A " + a.Login, "2026-01-01", 10, NovoBem(a.PkResponsavel));
            int planoB = NovoPlano(b.Cliente, "De B " + a.Login, "2026-01-01", 10, NovoBem(b.PkResponsavel));
            var vistos = Ids(a.Cliente.Enviar("POST", "api/planoManutencao/lista/", new { }).Json(), "pkPlano");
            Assert.Contains(planoA, vistos);
            // The plan list for a Gestor is limited to plans on that manager's assets.
            Assert.DoesNotContain(planoB, vistos);
            Assert.Contains(planoB, Ids(s.Admin().Enviar("POST", "api/planoManutencao/lista/", new { }).Json(), "pkPlano"));
        }

        [Fact]
        public void AnexosDeIntervencao()
        {
            var a = NovoGestor();
            int bem = NovoBem(a.PkResponsavel);
            int plano = NovoPlano(a.Cliente, "Anexos " + a.Login, "2026-01-01", 10, bem);
            int interv = NovaIntervencao(a.Cliente, plano, "Com relatório", "2026-01-03", bem);

            // The form field names are FkPlanoIntervencao and ficheiro, and the upload reads both.
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(interv.ToString()), "FkPlanoIntervencao");
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("relatório da intervenção")), "ficheiro", "relatorio.txt");
            var up = a.Cliente.PostAsync("api/documentos/intervencoes/anexo/upload", form).Result.Json();
            // The upload answers with a JSON object carrying a success flag, the new pkAnexo under
            // dados, and a message.
            Assert.True((bool)up["success"]);
            int anexo = (int)up["dados"]["pkAnexo"];

            var lista = a.Cliente.Get("api/documentos/intervencoes/plano/" + interv).Json();
            Assert.Equal("relatorio.txt", (string)lista.Single()["nomeFicheiro"]);
            // The listing gives the file name but a null content, so the bytes are only returned
            // by the download route.
            Assert.Equal(JTokenType.Null, lista.Single()["anexo"].Type);
            // The intervention list marks interventions that have files.
            Assert.True((bool)a.Cliente.Get("api/planoManutencao/intervencoes/" + plano).Json().Single()["existemAnexos"]);

            string atk = s.Atk(a.Login, "segredo1");
            // The download uses a client with no credentials. The token goes in the tk query
            // string instead.
            var d = s.Cliente().Get("api/downloaddoc/intervencoes/" + anexo + "?tk=" + atk);
            Assert.Equal("relatório da intervenção", d.Texto());
            // A token that does not match any login must not return the file.
            Assert.NotEqual(HttpStatusCode.OK, s.Cliente().Get("api/downloaddoc/intervencoes/" + anexo + "?tk=errado").StatusCode);

            var semId = new MultipartFormDataContent();
            semId.Add(new StringContent("abc"), "FkPlanoIntervencao");
            // A FkPlanoIntervencao that is not a number is refused. The reason comes back in the
            // message field.
            Assert.Equal("Documento não processado por dados incorrectos", (string)a.Cliente.PostAsync("api/documentos/intervencoes/anexo/upload", semId).Result.Json()["message"]);

            // Deleting needs the rights on "Menu Valorização", which a Gestor lacks.
            Assert.Equal("Não tem permissões", a.Cliente.Enviar("DELETE", "api/documentos/intervencoes/anexo/" + anexo).Texto());
            Assert.Equal(HttpStatusCode.OK, s.Admin().Enviar("DELETE", "api/documentos/intervencoes/anexo/" + anexo).StatusCode);
            // After the administrator deletes the file, the intervention has none left.
            Assert.Empty(a.Cliente.Get("api/documentos/intervencoes/plano/" + interv).Json());
        }

        [Fact]
        public void AlertasDeManutencaoEDeOcorrenciasIgnorarEReativar()
        {
            var a = NovoGestor();
            int bem = NovoBem(a.PkResponsavel);
            // Plan "proximo" started 10 days ago with a 20-day period, so it is due 10 days from
            // now. Plan "distante" starts in 10 days, so it is due in 30.
            int proximo = NovoPlano(a.Cliente, "Próximo " + a.Login, Data(-10), 20, bem);
            int distante = NovoPlano(a.Cliente, "Distante " + a.Login, Data(10), 20, bem);
            // The incident is forwarded to A but sits on an asset with no manager. The alert
            // therefore comes from the forwarding alone.
            int oc = NovaOcorrencia(s.Admin(), NovoBem(0), "Alerta " + a.Login, a.PkResponsavel);

            var alertas = a.Cliente.Get("api/alertas").Json();
            // Type 8 alerts are for maintenance, and idTabela holds the plan key.
            var manut = alertas.Where(n => (int)n["tipoNotificacao"] == 8).Select(n => (int)n["idTabela"]).ToList();
            Assert.Contains(proximo, manut);
            // A due date 30 days ahead is outside the alert window, while one 10 days ahead is
            // inside it.
            Assert.DoesNotContain(distante, manut);
            var aviso = alertas.Single(n => (int)n["tipoNotificacao"] == 9 && (int)n["idTabela"] == oc);
            // Type 9 alerts are for forwarded incidents. Their text includes "nº" followed by the
            // incident asset's inventory number.
            Assert.Contains("nº" + NumInv(BemDaOcorrencia(oc)), (string)aviso["descricao"]);
            // A Supervisor gets the maintenance alerts, not the forwarded incidents.
            var doAdmin = s.Admin().Get("api/alertas").Json();
            Assert.Contains(proximo, doAdmin.Where(n => (int)n["tipoNotificacao"] == 8).Select(n => (int)n["idTabela"]));
            Assert.DoesNotContain(doAdmin, n => (int)n["tipoNotificacao"] == 9);

            // Dismissing an alert names its type, its key and the user, as a string.
            var ignorar = new { TipoNotificacao = 8, IdTabela = proximo, EncargoASE = false, IdUtilizador = a.PkUtilizador.ToString(), Descricao = "x" };
            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("POST", "api/alertas/ignora", ignorar).StatusCode);
            // The dismissed alert no longer appears for A.
            Assert.DoesNotContain(a.Cliente.Get("api/alertas").Json(), n => (int)n["tipoNotificacao"] == 8 && (int)n["idTabela"] == proximo);
            // The dismissal is this user's: the Supervisor still sees it.
            Assert.Contains(proximo, s.Admin().Get("api/alertas").Json().Where(n => (int)n["tipoNotificacao"] == 8).Select(n => (int)n["idTabela"]));

            // Reactivation sends an empty body and brings back A's dismissed alerts.
            Assert.Equal(HttpStatusCode.OK, a.Cliente.Enviar("POST", "api/alertas/reativar", new { }).StatusCode);
            Assert.Contains(a.Cliente.Get("api/alertas").Json(), n => (int)n["tipoNotificacao"] == 8 && (int)n["idTabela"] == proximo);
        }

        /// <summary>
        /// Reads the incident's asset key from its record, so the test can check the inventory
        /// number the alert text shows.
        /// </summary>
        private static int BemDaOcorrencia(int pkOcorrencia)
        {
            return new I_Ocorrencia(pkOcorrencia).FK_Inventario;
        }

        [Fact]
        public void AlertaDeOcorrenciaResolvida()
        {
            var a = NovoGestor();
            var admin = s.Admin();
            int oc = NovaOcorrencia(admin, NovoBem(0), "Resolvida " + a.Login, a.PkResponsavel);
            // The close result is not checked. The alert checks below show it took effect.
            admin.Enviar("POST", "api/ocorrencia/estados/encerrar", new { FkOcorrencia = oc, Assunto = "fim", TextoNota = "fim" });
            var alertas = a.Cliente.Get("api/alertas").Json();
            // A resolved incident that was forwarded to A appears as a type 10 alert for A.
            Assert.Contains(alertas, n => (int)n["tipoNotificacao"] == 10 && (int)n["idTabela"] == oc);
            // The forwarding alert (type 9) goes away once the incident is resolved.
            Assert.DoesNotContain(alertas, n => (int)n["tipoNotificacao"] == 9 && (int)n["idTabela"] == oc);
        }

        [Fact]
        public void BensQueOUtilizadorPodeAlterar()
        {
            var a = NovoGestor();
            int meu = NovoBem(a.PkResponsavel), alheio = NovoBem(0), comOcorrencia = NovoBem(0);
            // The incident is created by A on an asset A does not own. That gives A a right to
            // change the asset through authorship alone.
            NovaOcorrencia(a.Cliente, comOcorrencia, "Criada por mim " + a.Login);
            var bens = new[] { meu, alheio, comOcorrencia }.Select(x => new Dradetix.Models.CInventario { Pk_Inventario = x }).ToList();
            // The service is called directly, not over HTTP, so the user key and profiles are
            // passed in by hand.
            var svc = new OcorrenciasService();

            // As a Gestor, A may change its own asset and the one it raised an incident on, but
            // not the third.
            Assert.Equal(new[] { meu, comOcorrencia }, svc.GetInventarioQuePodeMexer(bens, a.PkUtilizador, new List<string> { "Gestor" }).OrderBy(x => x));
            // The Supervisor profile allows every asset in the list.
            Assert.Equal(3, svc.GetInventarioQuePodeMexer(bens, a.PkUtilizador, new List<string> { "Supervisor" }).Count);
            // With no profiles, nothing is allowed.
            Assert.Empty(svc.GetInventarioQuePodeMexer(bens, a.PkUtilizador, new List<string>()));
            // With an unknown user key, nothing is allowed even with the Gestor profile.
            Assert.Empty(svc.GetInventarioQuePodeMexer(bens, 999999, new List<string> { "Gestor" }));
        }

        [Fact]
        public void DestaquesSoOSupervisorGravaEOConteudoESanitizado()
        {
            var admin = s.Admin();
            string titulo = Unico("Inventário");
            // The content mixes allowed tags with a script element to check what is kept on save.
            // The same object is later sent without credentials.
            var d = new { Id = 0, Titulo = titulo, Conteudo = "<p>Começa <b>segunda</b><script>alert(1)</script></p>", Data = DateTime.Today, Mostrar = true };
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/destaques", d).StatusCode);

            var anonimo = s.Cliente();
            var lido = anonimo.Get("api/destaques").Json().Single(x => (string)x["titulo"] == titulo);
            // The p and b tags are kept, while the script element and its text are removed.
            Assert.Equal("<p>Começa <b>segunda</b></p>", (string)lido["conteudo"]);
            // With today's date, temData is true.
            Assert.True((bool)lido["temData"]);
            int id = (int)lido["id"];
            Assert.Contains(id, Ids(anonimo.Get("api/destaques/mostrar/ativos").Json(), "id"));
            Assert.Equal(titulo, (string)anonimo.Get("api/destaques/" + id).Json()["titulo"]);

            // 1900-01-01 is treated as no date, and Mostrar = false hides the highlight.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/destaques/" + id, new { Titulo = titulo, Conteudo = "texto", Data = new DateTime(1900, 1, 1), Mostrar = false }).StatusCode);
            var alterado = anonimo.Get("api/destaques/" + id).Json();
            // temData is false after the edit, which shows the 1900-01-01 date means no date.
            Assert.False((bool)alterado["temData"]);
            // A hidden highlight drops out of the active list but can still be read by id.
            Assert.DoesNotContain(id, Ids(anonimo.Get("api/destaques/mostrar/ativos").Json(), "id"));

            var g = NovoGestor();
            // A Gestor can sign in but is refused, because only the Supervisor profile may change
            // highlights.
            Assert.Equal("Acesso apenas a utilizadores com perfil Supervisor", g.Cliente.Enviar("DELETE", "api/destaques/" + id).Texto());
            var recusado = anonimo.Enviar("POST", "api/destaques", d);
            // Saving without credentials gives 401 with its own message.
            Assert.Equal(HttpStatusCode.Unauthorized, recusado.StatusCode);
            Assert.Equal("Utilizador inválido", recusado.Texto());
            Assert.Equal(HttpStatusCode.Unauthorized, anonimo.Enviar("DELETE", "api/destaques/" + id).StatusCode);
            // Id 0 is refused as invalid data before any lookup.
            Assert.Equal("Dados Inválidos", admin.Enviar("DELETE", "api/destaques/0").Texto());
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/destaques/" + id).StatusCode);
            // After the delete, the highlight is gone even from the full list.
            Assert.DoesNotContain(id, Ids(anonimo.Get("api/destaques").Json(), "id"));
        }
    }
}
