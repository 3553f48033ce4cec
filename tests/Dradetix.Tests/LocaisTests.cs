/*
 * Runs end-to-end checks on the building, floor and room routes, the locations listing, moving
 * assets between places, and the assets-by-location query, all against the shared test server.
 * Each test builds its own building tree through the admin client's POST calls, and the assets
 * come from direct INSERTs into I_Inventario. Outcomes are checked both through the API responses
 * and through direct SQL reads of the tables and of I_Log. JSON replies carry status and msg
 * fields, while refused PUT and DELETE calls return a plain-text body.
 */
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// Being in the xUnit "Servidor" collection makes these tests share one collection fixture and
    /// run one after another with the other tests in that collection.
    /// </summary>
    [Collection("Servidor")]
    public class LocaisTests
    {
        /// <summary>
        /// The fixture that xUnit injects through the constructor. It provides the admin and
        /// per-user clients used by every test.
        /// </summary>
        private readonly ServidorTeste s;

        public LocaisTests(ServidorTeste s)
        {
            this.s = s;
        }

        /// <summary>A building with two floors, the first with one room and the second with two.</summary>
        private int[] CriaEdificio(string nome, int fkEntidade = 0)
        {
            var admin = s.Admin();
            // A successful POST answers with the new record under "conteudo", using camel-cased
            // keys such as pK_Edificio. Each later call reads the previous key to link the child
            // to its parent.
            int ed = (int)admin.Enviar("POST", "api/edificio", new { Descricao = nome, FK_Entidade = fkEntidade }).Json()["conteudo"]["pK_Edificio"];
            int p0 = (int)admin.Enviar("POST", "api/piso", new { Descricao = "Piso 0", FK_Edificio = ed }).Json()["conteudo"]["pK_Piso"];
            int p1 = (int)admin.Enviar("POST", "api/piso", new { Descricao = "Piso 1", FK_Edificio = ed }).Json()["conteudo"]["pK_Piso"];
            int s01 = (int)admin.Enviar("POST", "api/sala", new { Descricao = "Sala 0.1", FK_Piso = p0 }).Json()["conteudo"]["pK_Sala"];
            int s11 = (int)admin.Enviar("POST", "api/sala", new { Descricao = "Sala 1.1", FK_Piso = p1 }).Json()["conteudo"]["pK_Sala"];
            int s12 = (int)admin.Enviar("POST", "api/sala", new { Descricao = "Sala 1.2", FK_Piso = p1 }).Json()["conteudo"]["pK_Sala"];
            // The index map is fixed: 0 building, 1 floor 0, 2 floor 1, 3 room 0.1, 4 room 1.1, 5
            // room 1.2. Every test addresses places through these positions.
            return new[] { ed, p0, p1, s01, s11, s12 };
        }

        /// <summary>An asset written straight to the register (its own routes are another part's).</summary>
        internal static int CriaBem(int num, string nome, int ed = 0, int piso = 0, int sala = 0, int fkResponsavel = 0)
        {
            // Omitted location arguments are stored as 0. For example, CriaBem(9301, "Extintor",
            // ed, piso) gives an asset with a floor but FK_Sala 0. RETURNING hands back the new
            // Pk_Inventario as the single cell.
            return Convert.ToInt32(SQL.Q(BdItem.InventarioBd,
                "INSERT INTO I_Inventario (NumInventario, Nome, FK_Edificio, FK_Piso, FK_Sala, Fk_Responsavel) VALUES (@N, @Nome, @Ed, @Piso, @Sala, @Resp) RETURNING Pk_Inventario",
                SQL.Parameter("N", num), SQL.Parameter("Nome", nome), SQL.Parameter("Ed", ed), SQL.Parameter("Piso", piso), SQL.Parameter("Sala", sala),
                SQL.Parameter("Resp", fkResponsavel)).Rows[0][0]);
        }

        internal static int Log(string accao, int id)
        {
            // Counts the I_Log rows for one action text and id. The tests expect 1 after a removal
            // and 0 after a refused one.
            return SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Log WHERE Accao = @A AND Id = @Id", SQL.Parameter("A", accao), SQL.Parameter("Id", id)).Rows.Count;
        }

        [Fact]
        public void EdificiosEmArvore()
        {
            // The entity is inserted straight into I_Entidade, so its name can be checked joined
            // to the building's description below.
            int ent = Convert.ToInt32(SQL.Q(BdItem.InventarioBd, "INSERT INTO I_Entidade (NomeEntidade) VALUES ('Câmara Municipal') RETURNING PK_Entidade").Rows[0][0]);
            string nome = Unico("Bloco");
            var ids = CriaEdificio(nome, ent);
            string semEntidade = Unico("Pavilhão");
            // Created without FK_Entidade, so this building falls back to the school's name from
            // I_Configuracao.
            s.Admin().Enviar("POST", "api/edificio", new { Descricao = semEntidade });

            var arvore = s.Admin().Get("api/edificio").Json();
            // Single also asserts that the building appears exactly once at the top level of the
            // tree.
            var ed = arvore.Single(e => (int)e["pK_Edificio"] == ids[0]);
            Assert.Equal(nome + " - Câmara Municipal", (string)ed["edificioEntidade"]);
            // Floors come back in creation order. Their rooms nest under lstSala, which the next
            // line reads for floor 1 (index 1).
            Assert.Equal(new[] { "Piso 0", "Piso 1" }, ed["lstPiso"].Select(p => (string)p["descricao"]));
            Assert.Equal(new[] { "Sala 1.1", "Sala 1.2" }, ed["lstPiso"][1]["lstSala"].Select(x => (string)x["descricao"]));
            // A building without entity takes the school's name.
            string escola = (string)SQL.Q(BdItem.InventarioBd, "SELECT NomeEscola FROM I_Configuracao WHERE Pk_Configuracao = 1").Rows[0][0];
            Assert.Equal(escola, (string)arvore.Single(e => (string)e["descricao"] == semEntidade)["nomeEntidade"]);

            // api/piso/{id} lists only that building's floors. The plain api/piso and api/sala
            // lists are checked just to contain the new rows.
            Assert.Equal(new[] { ids[1], ids[2] }, s.Admin().Get("api/piso/" + ids[0]).Json().Select(p => (int)p["pK_Piso"]));
            Assert.Contains(s.Admin().Get("api/piso").Json(), p => (int)p["pK_Piso"] == ids[2]);
            Assert.Contains(s.Admin().Get("api/sala").Json(), x => (int)x["pK_Sala"] == ids[5] && (int)x["fK_Piso"] == ids[2]);
        }

        [Fact]
        public void AlterarEApagarEdificioPisoESala()
        {
            var admin = s.Admin();
            var ids = CriaEdificio(Unico("Bloco"));
            string novo = Unico("Bloco Novo");
            // Each PUT repeats the key in the body next to the one in the route.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/edificio/" + ids[0], new { PK_Edificio = ids[0], Descricao = novo }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/piso/" + ids[1], new { PK_Piso = ids[1], Descricao = "Rés-do-chão", FK_Edificio = ids[0] }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/sala/" + ids[3], new { PK_Sala = ids[3], Descricao = "Secretaria", FK_Piso = ids[1] }).StatusCode);
            var ed = admin.Get("api/edificio").Json().Single(e => (int)e["pK_Edificio"] == ids[0]);
            Assert.Equal(novo, (string)ed["descricao"]);
            Assert.Equal("Secretaria", (string)ed["lstPiso"].Single(p => (string)p["descricao"] == "Rés-do-chão")["lstSala"].Single()["descricao"]);

            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/sala/" + ids[3]).StatusCode);
            // Room 0.1 (ids[3]) is gone from here on, so floor 0 has no rooms left.
            Assert.Equal(1, Log("SALA REMOVIDA", ids[3]));
            // A floor goes with its rooms.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/piso/" + ids[2]).StatusCode);
            Assert.Equal(1, Log("PISO REMOVIDO", ids[2]));
            // Checks the cascade straight in the table: rooms 1.1 and 1.2 must no longer reference
            // floor ids[2].
            Assert.Equal(0, SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Sala WHERE FK_Piso = @P", SQL.Parameter("P", ids[2])).Rows.Count);
            // A building goes with its floors and their rooms.
            int sala = (int)admin.Enviar("POST", "api/sala", new { Descricao = "Sala 0.2", FK_Piso = ids[1] }).Json()["conteudo"]["pK_Sala"];
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/edificio/" + ids[0]).StatusCode);
            Assert.Equal(1, Log("EDIFICIO REMOVIDO", ids[0]));
            Assert.DoesNotContain(admin.Get("api/edificio").Json(), e => (int)e["pK_Edificio"] == ids[0]);
            // The UNION returns no rows only if both the floor ids[1] and the new room are gone.
            Assert.Equal(0, SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Piso WHERE PK_Piso = @P UNION SELECT 1 FROM I_Sala WHERE PK_Sala = @S",
                SQL.Parameter("P", ids[1]), SQL.Parameter("S", sala)).Rows.Count);

            // The route carries 0 while the body carries 987654. The error names 987654, showing
            // that the key in the body is the one looked up.
            var r = admin.Enviar("PUT", "api/piso/0", new { PK_Piso = 987654, Descricao = "Piso", FK_Edificio = 1 });
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Erro ao Processar Registo: O registo 987654 não existe", r.Texto());
        }

        [Fact]
        public void NaoApagaLocaisComBens()
        {
            var admin = s.Admin();
            var ids = CriaEdificio(Unico("Bloco"));
            // Placing the asset in building, floor 1 and room 1.2 makes each of the three levels
            // refuse deletion with its own message.
            CriaBem(9101, "Quadro", ids[0], ids[2], ids[5]);

            var r = admin.Enviar("DELETE", "api/sala/" + ids[5]);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Não pode apagar este registo. A sala tem bens associados", r.Texto());
            Assert.Equal("Não pode apagar este registo. O piso tem bens associados", admin.Enviar("DELETE", "api/piso/" + ids[2]).Texto());
            Assert.Equal("Não pode apagar este registo. O edifício tem bens associados", admin.Enviar("DELETE", "api/edificio/" + ids[0]).Texto());
            // A refused delete writes no log entry.
            Assert.Equal(0, Log("PISO REMOVIDO", ids[2]));
            // The other floor holds no asset.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/piso/" + ids[1]).StatusCode);
        }

        [Fact]
        public void ValidacaoEDireitosNasTabelas()
        {
            var admin = s.Admin();
            // A description of only a space is treated as missing.
            var r = admin.Enviar("POST", "api/edificio", new { Descricao = " " }).Json();
            Assert.False((bool)r["status"]);
            Assert.Equal("Indique a Descrição do Edifício", (string)r["msg"]);
            Assert.Equal("Indique o Edifício", (string)admin.Enviar("POST", "api/piso", new { Descricao = "Piso 9" }).Json()["msg"]);
            Assert.Equal("Indique o Piso", (string)admin.Enviar("POST", "api/sala", new { Descricao = "Sala 9" }).Json()["msg"]);
            // For a failing PUT the message comes back as the plain response text, not in a JSON
            // msg field.
            Assert.Equal("Indique a Descrição da Sala", admin.Enviar("PUT", "api/sala/1", new { PK_Sala = 1, FK_Piso = 1 }).Texto());

            // A Gestor has no rights on "Menu Tabelas".
            Apoio.CriaUtilizador("loc_gestor", "segredo5", "Gestor");
            // The new user's client comes from s.Atk with the same credentials created on the
            // previous line.
            var gestor = s.Cliente(s.Atk("loc_gestor", "segredo5"));
            var ids = CriaEdificio(Unico("Bloco"));
            // ids[1] is floor 0, so the room request is valid apart from the user's rights.
            var novo = gestor.Enviar("POST", "api/sala", new { Descricao = "Sala 9", FK_Piso = ids[1] }).Json();
            Assert.False((bool)novo["status"]);
            Assert.Equal("Não tem permissões", (string)novo["msg"]);
            Assert.Equal("Não tem permissões", gestor.Enviar("PUT", "api/edificio/" + ids[0], new { PK_Edificio = ids[0], Descricao = "X" }).Texto());
            var apagar = gestor.Enviar("DELETE", "api/piso/" + ids[1]);
            Assert.Equal(HttpStatusCode.BadRequest, apagar.StatusCode);
            Assert.Equal("Não tem permissões", apagar.Texto());
        }

        [Fact]
        public void ListagemDeLocais()
        {
            string nome = Unico("Bloco");
            var ids = CriaEdificio(nome);
            // Six rows per building: one for the building itself, one for each of the two floors,
            // and one for each of the three rooms (1 + 2 + 3).
            var lista = s.Admin().Get("api/locais/listagem").Json().Where(l => (int)l["fkEdificio"] == ids[0]).ToList();
            Assert.Equal(6, lista.Count);
            var sala = lista.Single(l => (int)l["fkSala"] == ids[4]);
            Assert.Equal(ids[2], (int)sala["fkPiso"]);
            Assert.EndsWith(nome + " - Piso 1 - Sala 1.1", (string)sala["descricao"]);
            // The building's own row has fkPiso 0 and an empty nomePiso. Floor rows have fkSala 0,
            // as the next line shows.
            Assert.Equal("", (string)lista.Single(l => (int)l["fkPiso"] == 0)["nomePiso"]);
            Assert.Equal("Piso 0", (string)lista.Single(l => (int)l["fkPiso"] == ids[1] && (int)l["fkSala"] == 0)["nomePiso"]);
        }

        [Fact]
        public void MudarBensDeLocal()
        {
            var admin = s.Admin();
            var ids = CriaEdificio(Unico("Bloco"));
            // Both assets start with no location (all foreign keys 0), so the move alone puts them
            // in room 1.2.
            int a = CriaBem(9201, "Mesa"), b = CriaBem(9202, "Cadeira");
            var destino = new { LstIdsInv = new[] { a, b }, IdEdificio = ids[0], IdPiso = ids[2], IdSala = ids[5] };
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/locais/mudarDeLocal", destino).StatusCode);
            var bens = admin.Get("api/cadastroloc?ed=" + ids[0] + "&pi=" + ids[2] + "&sa=" + ids[5]).Json();
            // The two assets are listed in inventory-number order and are the only ones in room
            // 1.2.
            Assert.Equal(new[] { 9201, 9202 }, bens.Select(x => (int)x["numInventario"]));
            Assert.EndsWith("Piso 1 - Sala 1.2", (string)bens[0]["localizacao"]);

            // A destination without IdSala is rejected, even with a valid building and floor.
            Assert.Equal("Indique a sala de destino", admin.Enviar("POST", "api/locais/mudarDeLocal", new { LstIdsInv = new[] { a }, IdEdificio = ids[0], IdPiso = ids[2] }).Texto());
            var semBens = admin.Enviar("POST", "api/locais/mudarDeLocal", new { IdEdificio = ids[0], IdPiso = ids[2], IdSala = ids[5] });
            Assert.Equal(HttpStatusCode.BadRequest, semBens.StatusCode);
            Assert.Equal("Não indicou que bens pretende mover de local", semBens.Texto());
            // An "Administrativo" profile is refused, and the message names Supervisor as the
            // required profile.
            Apoio.CriaUtilizador("loc_admin", "segredo6", "Administrativo");
            Assert.Equal("Só utilizadores com perfil Supervisor é que podem mudal bens de local",
                s.Cliente(s.Atk("loc_admin", "segredo6")).Enviar("POST", "api/locais/mudarDeLocal", destino).Texto());
        }

        [Fact]
        public void BensPorLocalizacao()
        {
            var admin = s.Admin();
            var ids = CriaEdificio(Unico("Bloco"));
            int piso = CriaBem(9301, "Extintor", ids[0], ids[2]);
            int sala = CriaBem(9302, "Computador", ids[0], ids[2], ids[4]);
            int abatido = CriaBem(9303, "Impressora", ids[0], ids[2], ids[4]);
            CriaBem(9304, "Projetor", ids[0], ids[1], ids[3]);
            // 9303 gets a write-off row, so the pos filter has one asset to include or exclude.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_InventarioAbate (Fk_Inventario, Fk_CodAbate) VALUES (@Id, 1)", SQL.Parameter("Id", abatido));
            // Acquisition code 4 is set only on 9302, which is what the n=4 query below must
            // return alone.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_InventarioAquisicao (Fk_Inventario, Fk_CodAquisicao) VALUES (@Id, 4)", SQL.Parameter("Id", sala));
            // Returns the inventory numbers in response order for a given query string.
            Func<string, int[]> nums = q => admin.Get("api/cadastroloc?" + q).Json().Select(x => (int)x["numInventario"]).ToArray();

            // lcomp (true unless given) takes what lies under the part given; false takes that place only.
            Assert.Equal(new[] { 9301, 9302, 9303, 9304 }, nums("ed=" + ids[0]));
            // Floor 1 takes 9301 (floor only) plus 9302 and 9303 in room 1.1. 9304 is left out
            // because it sits on floor 0.
            Assert.Equal(new[] { 9301, 9302, 9303 }, nums("ed=" + ids[0] + "&pi=" + ids[2]));
            // With lcomp=false only 9301 remains, since its FK_Sala is 0 and it lies on the floor
            // itself rather than in one of its rooms.
            Assert.Equal(new[] { 9301 }, nums("ed=" + ids[0] + "&pi=" + ids[2] + "&lcomp=false"));
            // pos: 1 leaves out what was written off, 2 takes only that; n: one acquisition code.
            Assert.Equal(new[] { 9301, 9302 }, nums("ed=" + ids[0] + "&pi=" + ids[2] + "&pos=1"));
            Assert.Equal(new[] { 9303 }, nums("ed=" + ids[0] + "&pos=2"));
            Assert.Equal(new[] { 9302 }, nums("ed=" + ids[0] + "&n=4"));
            // The single written-off asset also reports temAbate and its key, tying the row to the
            // I_InventarioAbate insert above.
            var bem = admin.Get("api/cadastroloc?ed=" + ids[0] + "&pos=2").Json().Single();
            Assert.True((bool)bem["temAbate"]);
            Assert.Equal(abatido, (int)bem["pk_Inventario"]);
        }

        [Fact]
        public void CorrigirLocalDeUmBem()
        {
            var admin = s.Admin();
            var ids = CriaEdificio(Unico("Bloco"));
            int bem = CriaBem(9401, "Estante", ids[0], ids[1], ids[3]);
            // Moves the asset from floor 0, room 0.1 to floor 1, room 1.1. The query on the next
            // line confirms it is the only asset there.
            var r = admin.Enviar("PUT", "api/cadastroloc/mudar/" + bem, new { Pk_Inventario = bem, FK_Edificio = ids[0], FK_Piso = ids[2], FK_Sala = ids[4], IdErro = 0 });
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Equal(9401, (int)admin.Get("api/cadastroloc?ed=" + ids[0] + "&pi=" + ids[2] + "&sa=" + ids[4]).Json().Single()["numInventario"]);

            // An unknown Pk_Inventario in the body gives BadRequest with a plain-text error, even
            // though the route carries 0.
            var semBem = admin.Enviar("PUT", "api/cadastroloc/mudar/0", new { Pk_Inventario = 987654, FK_Edificio = ids[0] });
            Assert.Equal(HttpStatusCode.BadRequest, semBem.StatusCode);
            Assert.Equal("Erro ao Processar Registo: O bem indicado não existe", semBem.Texto());
            Apoio.CriaUtilizador("loc_gestor2", "segredo7", "Gestor");
            // A Gestor is refused for this correction too, with the same message as for the
            // location tables.
            Assert.Equal("Não tem permissões", s.Cliente(s.Atk("loc_gestor2", "segredo7"))
                .Enviar("PUT", "api/cadastroloc/mudar/" + bem, new { Pk_Inventario = bem, FK_Edificio = ids[0] }).Texto());
        }
    }
}
