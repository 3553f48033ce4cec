/*
 * Checks the version and configuration endpoints over HTTP, plus two pieces of service logic that
 * are called directly. The configuration tests read the whole object, change a few fields, PUT it
 * back through a helper that sends raw JSON, and read the result again from several routes. The
 * remaining tests check who may save, how error replies map exceptions to status codes, and the
 * order in which profiles are listed.
 */
using Dradetix.Models;
using Dradetix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Dradetix.Tests
{
    [Collection("Servidor")]
    public class ConfiguracaoTests
    {
        private readonly ServidorTeste s;

        public ConfiguracaoTests(ServidorTeste s)
        {
            this.s = s;
        }

        private static HttpResponseMessage Put(HttpClient c, string json)
        {
            // The route always targets configuration 1, and the body is raw text, so tests can
            // send partial or invalid JSON.
            return c.PutAsync("api/configuracao/1", new StringContent(json, Encoding.UTF8, "application/json")).Result;
        }

        [Fact]
        public void Versoes()
        {
            var c = s.Cliente();
            var v = c.Get("api/versao").Json();
            Assert.Equal(11, (int)v["app"]);
            // The database version equals the second dot-separated part of the app version, e.g.
            // "1.54.3" → "54".
            Assert.Equal(((string)v["version"]).Split('.')[1], (string)v["dBVersion"]);
            // Authority is the host and port of the test server's base address.
            Assert.Equal(s.Base.Authority, (string)v["uRL"]);
            Assert.Equal("Norvia", (string)c.Get("api/versao/local").Json()["company"]);
            Assert.Equal("Softexemplo", (string)c.Get("api/testes").Json()["company"]);
        }

        [Fact]
        public void LerEGravarConfiguracao()
        {
            var admin = s.Admin();
            // As the front end does: the configuration read, changed and sent back whole.
            var conf = s.Cliente().Get("api/configuracao").Json();
            conf["nomeEscola"] = "Escola Básica de Teste";
            conf["nIF"] = "500000000";
            conf["anoLetivo"] = 2025;
            conf["co1"] = "Linha 1";
            var r = Put(admin, conf.ToString());
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            var j = s.Cliente().Get("api/configuracao").Json();
            Assert.Equal("Escola Básica de Teste", (string)j["nomeEscola"]);
            Assert.Equal("Linha 1", (string)j["co1"]);
            // The saved school name also appears in the version answer.
            Assert.Equal("Escola Básica de Teste", (string)s.Cliente().Get("api/versao").Json()["nomeEscola"]);
            var ano = s.Cliente().Get("api/configuracao/anoletivo").Json();
            Assert.Equal(2025, (int)ano["anoLetivo"]);
            // The school year is expected to start on 1 September of the saved anoLetivo.
            Assert.Equal(new DateTime(2025, 9, 1), (DateTime)ano["dataInicio"]);

            // A body holding only the key and an empty name gives 400 with the name message; a NIF
            // containing a letter also gives 400.
            r = Put(admin, "{\"pk_Configuaracao\":1,\"nomeEscola\":\"\"}");
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Indique o Nome da Escola", r.Texto());
            Assert.Equal(HttpStatusCode.BadRequest, Put(admin, "{\"pk_Configuaracao\":1,\"nomeEscola\":\"X\",\"nIF\":\"12A\"}").StatusCode);
        }

        [Fact]
        public void GravarConfiguracaoPedeUtilizadorComDireitos()
        {
            // Without credentials the save gets 401, while a Gestor login gets 400 with a
            // permission message instead.
            Assert.Equal(HttpStatusCode.Unauthorized, Put(s.Cliente(), "{\"pk_Configuaracao\":1,\"nomeEscola\":\"X\"}").StatusCode);
            Apoio.CriaUtilizador("gestor1", "gestor1pw", "Gestor");
            var r = Put(s.Cliente(s.Atk("gestor1", "gestor1pw")), "{\"pk_Configuaracao\":1,\"nomeEscola\":\"X\"}");
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Não tem permissões", r.Texto());
        }

        [Fact]
        public void MensagemDeErroSegueAExcecaoDaAplicacao()
        {
            // The app exception is found both inside an AggregateException and as an inner
            // exception, and its status is used; a default-constructed one gives 400, and an
            // unrelated exception gives 500.
            var r = Utils.EnviarMensagemErro(new AggregateException(new DradetixAppException(Nancy.HttpStatusCode.Forbidden, "Proibido")));
            Assert.Equal(Nancy.HttpStatusCode.Forbidden, r.StatusCode);
            Assert.Equal(Nancy.HttpStatusCode.BadRequest, Utils.EnviarMensagemErro(new Exception("x", new DradetixAppException())).StatusCode);
            Assert.Equal(Nancy.HttpStatusCode.InternalServerError, Utils.EnviarMensagemErro(new InvalidOperationException("y")).StatusCode);
        }

        [Fact]
        public void PerfisOrdenados()
        {
            var lista = new List<CTipoPerfil> { new CTipoPerfil(1, "Outro"), new CTipoPerfil(2, "Gestor"), new CTipoPerfil(3, "Supervisor"), new CTipoPerfil(4, "Administrativo") };
            // The expected order differs from both the input order and the id order: Supervisor,
            // Gestor and Administrativo come first and other profiles after.
            Assert.Equal(new[] { "Supervisor", "Gestor", "Administrativo", "Outro" }, CLogin.GetListaPerisOrdem(lista).Select(p => p.NomePerfil).ToArray());
        }
    }
}
