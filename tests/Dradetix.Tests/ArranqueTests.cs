/*
 * Checks that starting the test server leaves the inventory and access-control databases set up
 * exactly once, and that the site answers over HTTP. The first test counts rows in the start-up
 * tables. It then reruns the schema updater and the synchronous start-up tasks by hand and expects
 * the same counts, which shows both steps can repeat without adding rows. The second test reads
 * the persisted menu-permission grid, and the third requests the root page, the app script, the
 * login endpoint and the error log. The ServidorTeste comes in through the constructor from the
 * xUnit collection.
 */
using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL;
using InvDAL.AcessoMenusAlunos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Dradetix.Tests
{
    [Collection("Servidor")]
    public class ArranqueTests
    {
        private readonly ServidorTeste s;

        public ArranqueTests(ServidorTeste s)
        {
            this.s = s;
        }

        /// <summary>
        /// Returns the first cell of the first result row as a long. The tabela argument is pasted
        /// into the SQL text as it stands, which is how callers append a WHERE clause to it.
        /// </summary>
        private static long Contar(BdItem bd, string tabela)
        {
            return Convert.ToInt64(SQL.Q(bd, "SELECT COUNT(*) FROM " + tabela, SQL.EmptyParam).Rows[0][0]);
        }

        [Fact]
        public void ArranqueCriaTabelasETarefasCorremUmaVez()
        {
            Assert.Equal(4, Contar(BdItem.InventarioBd, "I_TarefasCorrArranque"));
            Assert.Equal(8, Contar(BdItem.InventarioBd, "I_EquivalenciaContasSNC"));
            // The total before the rerun is kept so that the later count is compared with it
            // rather than with a fixed number.
            long perfis = Contar(BdItem.AccessControl, "AplicacoesPerfis");
            Assert.Equal(4, Contar(BdItem.AccessControl, "AplicacoesPerfis WHERE NomePerfil IN ('Supervisor', 'Gestor', 'Responsável', 'Administrativo')"));

            // A second start: the schema again, then the start-up tasks.
            var bds = new BDsUpdater(1, new[] { BdItem.InventarioBd, BdItem.AccessControl });
            // Both databases are prepared before the single Run and both are closed after it, the
            // same order as a full start.
            bds.PrepareUpdates(BdItem.InventarioBd);
            bds.PrepareUpdates(BdItem.AccessControl);
            bds.Run();
            bds.CloseUpdates(BdItem.InventarioBd);
            bds.CloseUpdates(BdItem.AccessControl);
            // The start-up tasks run again under the name "Teste". The assertions below expect no
            // extra task rows, no extra profiles and still one admin login.
            new TarefasArranqueService().TarefasSincronas("Teste");

            Assert.Equal(4, Contar(BdItem.InventarioBd, "I_TarefasCorrArranque"));
            Assert.Equal(perfis, Contar(BdItem.AccessControl, "AplicacoesPerfis"));
            Assert.Equal(1, Contar(BdItem.AccessControl, "Utilizadores WHERE Login = 'admin'"));
        }

        [Fact]
        public void TarefasDaoAosPerfisOsMenusPorId()
        {
            // Single throws when a profile and menu pair has no entry or more than one, so each
            // pair checked here must appear exactly once in the stored grid.
            var config = ModelPersistence.DeSerializeModel<List<configuracaodeAcesso>>(AcessoMenus.CHAVE_CONFIGURACAO);
            var gestor6 = config.Single(a => a.NomePerfil == "Gestor" && a.IdMenu == 6);
            Assert.Equal("Menu Tabelas", gestor6.NomeMenu);
            Assert.True(gestor6.SemAcesso);
            var resp2 = config.Single(a => a.NomePerfil == "Responsável" && a.IdMenu == 2);
            Assert.True(resp2.PCriar && resp2.PEditar && resp2.PApagar && !resp2.SemAcesso);
            Assert.Equal(new[] { "Gestor", "Responsável", "Supervisor" },
                config.Where(a => a.IdMenu == 10 && a.PCriar).Select(a => a.NomePerfil).OrderBy(n => n).ToArray());
            Assert.False(config.Single(a => a.NomePerfil == "Administrativo" && a.IdMenu == 1).PCriar);
        }

        [Fact]
        public void RaizAppEElmah()
        {
            var c = s.Cliente();
            var raiz = c.Get("");
            Assert.Equal(HttpStatusCode.OK, raiz.StatusCode);
            Assert.Contains("Dradetix", raiz.Texto());
            Assert.Equal(HttpStatusCode.OK, c.Get("app/app.js").StatusCode);

            // Without a token the login endpoint answers Forbidden. The error log page is
            // reachable by the same client and must already list a DradetixAppException entry.
            Assert.Equal(HttpStatusCode.Forbidden, c.Get("api/login").StatusCode);
            var elmah = c.Get("elmah");
            Assert.Equal(HttpStatusCode.OK, elmah.StatusCode);
            Assert.Contains("DradetixAppException", elmah.Texto());
        }
    }
}
