/*
 * Drives the room stock-check endpoints over HTTP. Each test inserts its own entity, building,
 * floor, two rooms and assets with direct SQL, then calls api/conferencias and
 * api/mapasconferencias and checks the JSON, text, PDF or Excel answers. The location array from
 * CriaLocal feeds both Query, which puts building, floor, room and entity into the query string,
 * and Linha, which builds the rows a save posts. The first GET of a room's list creates its log
 * for the active year, and the idConf it returns is what lock, unlock, scans and reports use
 * afterwards. Most calls go through one admin client made per test instance; other clients act as
 * a Gestor user or carry a credential in the tk query value.
 */
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// Stock checks of a room: its check list, saved results, locking, barcode scans with the
    /// errors they log, and the printed sheets.
    /// </summary>
    [Collection("Servidor")]
    public class ConferenciasTests
    {
        private readonly ServidorTeste s;
        private readonly HttpClient admin;
        /// <summary>
        /// Static, so every test instance draws inventory numbers from one sequence; CriaBem takes
        /// a lock on it while drawing.
        /// </summary>
        private static readonly Random Aleatorio = new Random();

        public ConferenciasTests(ServidorTeste s)
        {
            this.s = s;
            // Built once per test instance and reused for every admin call in that test.
            admin = s.Admin();
        }

        /// <summary>An entity with one building, one floor and two rooms: { entity, building, floor, room 1, room 2 }.</summary>
        private static int[] CriaLocal()
        {
            // A six-character slice of a new GUID keeps the entity and building names distinct
            // between tests and runs.
            string u = Guid.NewGuid().ToString("N").Substring(0, 6);
            // Each RETURNING key is passed as the foreign key of the next insert, so the chain
            // entity → building → floor → rooms is built from the top down.
            int ent = Inteiro("INSERT INTO I_Entidade (NomeEntidade) VALUES (@N) RETURNING PK_Entidade", "N", "Escola " + u);
            int ed = Inteiro("INSERT INTO I_Edificio (Descricao, Fk_Entidade) VALUES (@N, @E) RETURNING PK_Edificio", "N", "Bloco " + u, "E", ent);
            int piso = Inteiro("INSERT INTO I_Piso (Descricao, FK_Edificio) VALUES ('Piso 0', @E) RETURNING PK_Piso", "E", ed);
            int s1 = Inteiro("INSERT INTO I_Sala (Descricao, FK_Piso) VALUES ('Sala 1', @P) RETURNING PK_Sala", "P", piso);
            int s2 = Inteiro("INSERT INTO I_Sala (Descricao, FK_Piso) VALUES ('Sala 2', @P) RETURNING PK_Sala", "P", piso);
            // Query and Linha read positions 0 to 3 of this array and the tests pass positions 3
            // and 4 as rooms, so changing the order breaks every request the tests build.
            return new[] { ent, ed, piso, s1, s2 };
        }

        /// <summary>An asset with a fresh 9-digit inventory number in the room; returns the number.</summary>
        private static int CriaBem(string nome, int[] l, int sala, bool abatido = false)
        {
            int num;
            // The upper bound of Next is exclusive, so numbers run from 100000000 to 999999998 and
            // always have nine digits, which keeps the barcode from Ean at a fixed length.
            lock (Aleatorio) num = Aleatorio.Next(100000000, 999999999);
            // The asset takes the building and floor from the location array but the room from the
            // caller, so one location can hold assets in either room.
            int pk = Inteiro("INSERT INTO I_Inventario (NumInventario, Nome, Designacao, Data, FK_Edificio, FK_Piso, FK_Sala) VALUES (@N, @Nome, 'Mobiliário', '2024-01-10', @Ed, @P, @S) RETURNING Pk_Inventario",
                "N", num, "Nome", nome, "Ed", l[1], "P", l[2], "S", sala);
            // A row in I_InventarioAbate marks the asset as written off; the first test relies on
            // such assets being left out of the room's check list.
            if (abatido)
                Inteiro("INSERT INTO I_InventarioAbate (Fk_Inventario, Fk_CodAbate, Data) VALUES (@I, 1, '2024-06-01') RETURNING Pk_InventarioAbate", "I", pk);
            return num;
        }

        /// <summary>
        /// Example: 123456789 gives "560" + "123456789" + "0" = "5601234567890"; D9 pads a shorter
        /// number with leading zeros to keep 13 characters.
        /// </summary>
        private static string Ean(int num) { return "560" + num.ToString("D9") + "0"; }

        /// <summary>
        /// Example: for the location {10, 20, 30, 40, 41} and room 40 this gives
        /// "?ed=20&amp;pi=30&amp;sa=40&amp;ent=10&amp;pos=0".
        /// </summary>
        private static string Query(int[] l, int sala) { return "?ed=" + l[1] + "&pi=" + l[2] + "&sa=" + sala + "&ent=" + l[0] + "&pos=0"; }

        private static object Linha(int ano, int[] l, int num, bool conferido)
        {
            // The row always names room l[3], and its asset name is built from the number, e.g.
            // "Bem 123456789"; the save tests assert only the Conferido flag it carries.
            return new { AnoCivil = ano, FK_Entidade = l[0], FK_Edificio = l[1], FK_Piso = l[2], FK_Sala = l[3], NumInventario = num, NomeBem = "Bem " + num, Conferido = conferido };
        }

        private int AnoSelecionado()
        {
            // The answer of api/ano is discarded; only api/ano/ativo supplies the year that is
            // compared with anoCivil and sent in saved rows.
            admin.Get("api/ano");
            return (int)admin.Get("api/ano/ativo").Json()["ano"];
        }

        private HttpClient Gestor()
        {
            // A new login on each call keeps the user from clashing with users made by other tests
            // or by earlier calls.
            string login = "conf" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Apoio.CriaUtilizador(login, "Gestor#1", "Gestor");
            // This client logs in as the new Gestor user, which the tests use as the profile that
            // is not Supervisor.
            return s.Cliente(s.Atk(login, "Gestor#1"));
        }

        [Fact]
        public void ListaDaSalaGuardarTrancarEDesbloquear()
        {
            var l = CriaLocal();
            int ano = AnoSelecionado();
            int a = CriaBem("Mesa", l, l[3]), b = CriaBem("Cadeira", l, l[3]);
            CriaBem("Armário abatido", l, l[3], true);
            CriaBem("Quadro noutra sala", l, l[4]);

            // The first visit creates the year's log; written-off assets and other rooms stay out.
            var lista = admin.Get("api/conferencias" + Query(l, l[3])).Json();
            // This log id is the key that the lock and unlock calls below take.
            int idConf = (int)lista["idConf"];
            Assert.True(idConf > 0);
            Assert.Equal(ano, (int)lista["anoCivil"]);
            Assert.False((bool)lista["estaTrancado"]);
            // Both sides are sorted, so the test does not depend on the order in which linhasConf
            // comes back.
            Assert.Equal(new[] { a, b }.OrderBy(x => x), lista["linhasConf"].Select(x => (int)x["numInventario"]).OrderBy(x => x));
            Assert.All(lista["linhasConf"], x => Assert.False((bool)x["conferido"]));
            // A second GET returns the same id, so the log is made once for the room and year and
            // then reused.
            Assert.Equal(idConf, (int)admin.Get("api/conferencias" + Query(l, l[3])).Json()["idConf"]);

            // Asset a is saved as checked and b as unchecked; the GET that follows shows that each
            // flag was stored per asset.
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/conferencias", new[] { Linha(ano, l, a, true), Linha(ano, l, b, false) }).Texto());
            lista = admin.Get("api/conferencias" + Query(l, l[3])).Json();
            Assert.True((bool)lista["linhasConf"].Single(x => (int)x["numInventario"] == a)["conferido"]);
            Assert.False((bool)lista["linhasConf"].Single(x => (int)x["numInventario"] == b)["conferido"]);
            // Only the tail of the full location path is compared, because its start holds the
            // random entity and building names.
            Assert.EndsWith(" - Piso 0 - Sala 1", (string)lista["linhasConf"][0]["caminhoLocalCompleto"]);

            Assert.Equal("Processado com Sucesso", admin.Enviar("PUT", "api/conferencias/trancar/" + idConf, new { }).Texto());
            // A locked log shows its saved list, even when an asset moves in, and refuses saves.
            CriaBem("Chegou depois", l, l[3]);
            lista = admin.Get("api/conferencias" + Query(l, l[3])).Json();
            Assert.True((bool)lista["estaTrancado"]);
            Assert.Equal(2, lista["linhasConf"].Count());
            // The refusal text ends with the active year read at the start of the test.
            Assert.Equal("Não pode guardar porque está bloqueado no Ano civil " + ano,
                admin.Enviar("POST", "api/conferencias", new[] { Linha(ano, l, b, true) }).Texto());

            Assert.Equal("Processado com Sucesso", admin.Enviar("PUT", "api/conferencias/desbloquear/" + idConf, new { }).Texto());
            lista = admin.Get("api/conferencias" + Query(l, l[3])).Json();
            Assert.False((bool)lista["estaTrancado"]);
            // After the unlock there are 3 rows (a, b and the asset added while locked), so the
            // room's current assets are read again.
            Assert.Equal(3, lista["linhasConf"].Count());
        }

        [Fact]
        public void SoOSupervisorGuardaTrancaEApagaErros()
        {
            var l = CriaLocal();
            int ano = AnoSelecionado();
            int a = CriaBem("Mesa", l, l[3]);
            // The admin GET creates the log first, so the Gestor calls below hit an existing id.
            int idConf = (int)admin.Get("api/conferencias" + Query(l, l[3])).Json()["idConf"];
            var gestor = Gestor();
            // The same refusal text is expected from the save, lock, unlock and error-delete
            // calls.
            const string soSupervisor = "Acesso apenas a utilizadores com perfil Supervisor";

            var r = gestor.Enviar("POST", "api/conferencias", new[] { Linha(ano, l, a, true) });
            // Only the save also checks the 400 status; the other refusals compare only the text.
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal(soSupervisor, r.Texto());
            Assert.Equal(soSupervisor, gestor.Enviar("PUT", "api/conferencias/trancar/" + idConf, new { }).Texto());
            Assert.Equal(soSupervisor, gestor.Enviar("PUT", "api/conferencias/desbloquear/" + idConf, new { }).Texto());
            // The profile refusal is expected for error id 1 whether or not such an error exists.
            Assert.Equal(soSupervisor, gestor.Enviar("DELETE", "api/conferencias/erros/1").Texto());
            // Any user may open the list and scan.
            Assert.Equal(idConf, (int)gestor.Get("api/conferencias" + Query(l, l[3])).Json()["idConf"]);
            // The refused Gestor save left the single row unchecked.
            Assert.False((bool)admin.Get("api/conferencias" + Query(l, l[3])).Json()["linhasConf"][0]["conferido"]);

            // An empty array is refused with its own message.
            Assert.Equal("Lista sem dados", admin.Enviar("POST", "api/conferencias", new object[0]).Texto());
            // Id 0 gets the invalid-record text, while an unknown id such as 987654321 is checked
            // only for a 400 status.
            Assert.Equal("Registo inválido", admin.Enviar("PUT", "api/conferencias/trancar/0", new { }).Texto());
            Assert.Equal(HttpStatusCode.BadRequest, admin.Enviar("PUT", "api/conferencias/trancar/987654321", new { }).StatusCode);
            // Without a building there is nothing to check, and no log is made.
            var vazia = admin.Get("api/conferencias?ed=&pi=&sa=").Json();
            // idConf 0 together with an empty linhasConf is how the answer shows that no log
            // exists.
            Assert.Equal(0, (int)vazia["idConf"]);
            Assert.Empty(vazia["linhasConf"]);
        }

        [Fact]
        public void LeituraEAN13RegistaErrosDeLocalizacao()
        {
            var l = CriaLocal();
            int ano = AnoSelecionado();
            int aqui = CriaBem("Mesa", l, l[3]), ali = CriaBem("Projetor", l, l[4]);
            int idConf = (int)admin.Get("api/conferencias" + Query(l, l[3])).Json()["idConf"];
            // Saving a as checked before the scan lets the first scan report conferido true.
            admin.Enviar("POST", "api/conferencias", new[] { Linha(ano, l, aqui, true) });

            // The barcode goes in the path and the room being checked goes in the query.
            var linha = admin.Get("api/conferencias/EAN13/" + Ean(aqui) + Query(l, l[3])).Json();
            Assert.Equal(aqui, (int)linha["numInventario"]);
            Assert.Equal("Mesa", (string)linha["nomeBem"]);
            Assert.True((bool)linha["conferido"]);
            Assert.False((bool)linha["existeErro"]);
            // fkLog ties the scanned row to the log made by the first GET.
            Assert.Equal(idConf, (int)linha["fkLog"]);

            // An asset recorded in the other room is reported where it is, and the error logged.
            linha = admin.Get("api/conferencias/EAN13/" + Ean(ali) + Query(l, l[3])).Json();
            Assert.True((bool)linha["existeErro"]);
            Assert.False((bool)linha["conferido"]);
            // fK_Sala and the path give the room where the asset is recorded (room 2), not the
            // room being checked.
            Assert.Equal(l[4], (int)linha["fK_Sala"]);
            Assert.EndsWith("Piso 0 - Sala 2", (string)linha["caminhoLocalCompleto"]);

            // A nine-digit number from 987000000 to 987999998, which the test expects to match no
            // asset.
            int inexistente = 987000000 + Aleatorio.Next(0, 999999);
            Assert.True((bool)admin.Get("api/conferencias/EAN13/" + Ean(inexistente) + Query(l, l[3])).Json()["existeErro"]);

            // The error list spans all logs, so it is cut down to this log; its two entries are
            // the misplaced asset and the unknown number, while the first scan logged nothing.
            var erros = admin.Get("api/conferencias/erros").Json().Where(e => (int)e["fkLog"] == idConf).ToList();
            Assert.Equal(2, erros.Count);
            var local = erros.Single(e => (int)e["numInventario"] == ali);
            // The message embeds the path from the scan answer, so both have to describe room 2.
            Assert.Equal("O NºInv " + ali + " existe, mas está situado em " + (string)linha["caminhoLocalCompleto"], (string)local["erro"]);
            Assert.Equal("Projetor", (string)local["nomeBem"]);
            // Here fK_Sala is the room being checked (room 1), unlike the scan answer, which gave
            // the asset's room.
            Assert.Equal(l[3], (int)local["fK_Sala"]);
            Assert.Equal("admin", (string)local["utilizador"]);
            Assert.Equal(ano, (int)local["anoCivil"]);
            Assert.Contains(erros, e => (string)e["erro"] == "O Nº Inv:" + inexistente + " não existe");

            // A room without a log for the year answers the asset and logs nothing.
            linha = admin.Get("api/conferencias/EAN13/" + Ean(aqui) + Query(l, l[4])).Json();
            Assert.False((bool)linha["existeErro"]);
            Assert.Equal(0, (int)linha["fkLog"]);

            int pkErro = (int)local["pK_ErrosConferenciaLog"];
            // The first delete succeeds and a second one on the same id returns the
            // processing-error text, so a delete of a missing id does not pass silently.
            Assert.Equal("Processado com Sucesso", admin.Enviar("DELETE", "api/conferencias/erros/" + pkErro).Texto());
            Assert.Equal("Erro ao processar Registo", admin.Enviar("DELETE", "api/conferencias/erros/" + pkErro).Texto());
            Assert.DoesNotContain(admin.Get("api/conferencias/erros").Json(), e => (int)e["pK_ErrosConferenciaLog"] == pkErro);
        }

        [Fact]
        public void FolhaDeConferenciaEMapaDeErros()
        {
            var l = CriaLocal();
            int ano = AnoSelecionado();
            int a = CriaBem("Mesa de reunião", l, l[3]), b = CriaBem("Cadeira giratória", l, l[3]), fora = CriaBem("Impressora", l, l[4]);
            int idConf = (int)admin.Get("api/conferencias" + Query(l, l[3])).Json()["idConf"];
            // One of the two rows is checked, which gives the "1 de 2" count on the sheet below.
            admin.Enviar("POST", "api/conferencias", new[] { Linha(ano, l, a, true), Linha(ano, l, b, false) });
            // Scanning an asset of room 2 from room 1 logs a location error, so the year's error
            // report has a row to print.
            admin.Get("api/conferencias/EAN13/" + Ean(fora) + Query(l, l[3]));
            var c = s.Cliente();
            // The report routes take their credential in the tk query value; Uri.EscapeDataString
            // keeps any reserved characters intact in the URL.
            string tk = Uri.EscapeDataString(s.Atk());

            var pdf = c.Get("api/mapasconferencias/" + idConf + "?tk=" + tk);
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            // A PDF file starts with the four bytes "%PDF".
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf.Content.ReadAsByteArrayAsync().Result, 0, 4));

            var xls = c.Get("api/mapasconferencias/" + idConf + "?excel=1&tk=" + tk);
            Assert.Equal("ConferenciaBens.xls", xls.Content.Headers.ContentDisposition.FileName.Trim('"'));
            // HSSFWorkbook reads the binary .xls format, and only the first sheet is inspected.
            var folha = new HSSFWorkbook(new MemoryStream(xls.Content.ReadAsByteArrayAsync().Result)).GetSheetAt(0);
            // LastRowNum is zero-based, hence the + 1, while LastCellNum is one past the last cell
            // and serves as the count; a cell that GetCell returns as null becomes "".
            var linhas = Enumerable.Range(0, folha.LastRowNum + 1).Select(i => folha.GetRow(i))
                .Select(r => Enumerable.Range(0, r.LastCellNum).Select(j => r.GetCell(j)?.StringCellValue ?? "").ToArray()).ToList();
            Assert.Contains(linhas, r => r[0] == "Local" && r[1].EndsWith("Piso 0 - Sala 1"));
            // The Conferidos count comes from a saved as checked and b as not.
            Assert.Contains(linhas, r => r[0] == "Conferidos" && r[1] == "1 de 2");
            // Asset rows hold the number, the name and the checked flag as Sim or Não.
            Assert.Contains(linhas, r => r[0] == a.ToString() && r[1] == "Mesa de reunião" && r[2] == "Sim");
            Assert.Contains(linhas, r => r[0] == b.ToString() && r[2] == "Não");

            var erros = c.Get("api/mapasconferencias/erros/" + ano + "?tk=" + tk);
            Assert.Equal("ErrosConferenciaBens.pdf", erros.Content.Headers.ContentDisposition.FileName.Trim('"'));
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(erros.Content.ReadAsByteArrayAsync().Result, 0, 4));

            // The error report has no Excel form; an unknown log has no sheet; the token is required.
            Assert.Equal("Erro. Relatorio Invalido", c.Get("api/mapasconferencias/erros/" + ano + "?excel=1&tk=" + tk).Texto());
            // 987654321 is expected to be no log id, so no sheet can be made for it.
            Assert.Equal(HttpStatusCode.BadRequest, c.Get("api/mapasconferencias/987654321?tk=" + tk).StatusCode);
            var semToken = c.Get("api/mapasconferencias/" + idConf);
            Assert.Equal(HttpStatusCode.Unauthorized, semToken.StatusCode);
            Assert.Equal("Requer autenticação", semToken.Texto());
        }
    }
}
