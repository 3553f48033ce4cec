using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.Dto;

namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>The assets of one room (building, floor and room as given).</summary>
        public List<DTOInventario> ListarInventarioLocalizacao(int IdEdificio, int IdPiso, int IdSala)
        {
            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "SELECT Pk_Inventario, NumInventario, Nome FROM I_Inventario WHERE FK_Edificio = @Ed AND FK_Piso = @Piso AND FK_Sala = @Sala ORDER BY NumInventario",
                SQL.Parameter("Ed", IdEdificio), SQL.Parameter("Piso", IdPiso), SQL.Parameter("Sala", IdSala));
            return dt.Rows.Cast<DataRow>().Select(ParaDTOInventario).ToList();
        }

        /// <summary>Every asset, keyed by Pk_Inventario.</summary>
        public Dictionary<int, DTOInventario> DevDcInventario()
        {
            DataTable dt = SQL.Q(BdItem.InventarioBd, "SELECT Pk_Inventario, NumInventario, Nome FROM I_Inventario");
            return dt.Rows.Cast<DataRow>().Select(ParaDTOInventario).ToDictionary(x => x.Pk_Inventario);
        }

        private static DTOInventario ParaDTOInventario(DataRow r)
        {
            return new DTOInventario
            {
                Pk_Inventario = r.Try(I_Inventario.Columns.Pk_Inventario, 0),
                NumInventario = r.Try(I_Inventario.Columns.NumInventario, 0),
                Nome = r.Try(I_Inventario.Columns.Nome, "")
            };
        }

        /// <summary>Acquisition codes ("01"…) by key.</summary>
        public Dictionary<int, string> DevDcCodigoAquisicao()
        {
            return DevDcCodigos("SELECT Pk_CodAquisicao AS Pk, Codigo FROM I_CodAquisicao");
        }

        /// <summary>Disposal codes ("01"…) by key.</summary>
        public Dictionary<int, string> DevDcCodigoAbate()
        {
            return DevDcCodigos("SELECT Pk_CodAbate AS Pk, Codigo FROM I_CodAbate");
        }

        /// <summary>Activity codes by key.</summary>
        public Dictionary<int, string> DevDcCodigoAtividade()
        {
            return DevDcCodigos("SELECT Pk_Actividades AS Pk, Actividade AS Codigo FROM I_Actividade");
        }

        /// <summary>Value-change codes (AV, GR, DE, VE) by key.</summary>
        public Dictionary<int, string> DevDcCodigoAlteracao()
        {
            return DevDcCodigos("SELECT Pk_CodAlteracao AS Pk, Codigo FROM I_CodAlteracao");
        }

        private static Dictionary<int, string> DevDcCodigos(string sql)
        {
            var dc = new Dictionary<int, string>();
            foreach (DataRow r in SQL.Q(BdItem.InventarioBd, sql).Rows)
                dc[r.Try("Pk", 0)] = r.Try("Codigo", "");
            return dc;
        }

        /// <summary>The highest inventory number in use (0 when there is none).</summary>
        public int CarregaUltimoNumEventario()
        {
            DataTable dt = SQL.Q(BdItem.InventarioBd, "SELECT MAX(NumInventario) AS Ultimo FROM I_Inventario");
            return dt.Rows.Count == 0 ? 0 : dt.Rows[0].Try("Ultimo", 0);
        }

        /// <summary>
        /// Creates (pk 0) or updates an asset with its acquisition (value, acquisition and expense
        /// types). Returns the saved row, or null with Erro filled when the inventory number is taken.
        /// </summary>
        public I_Inventario GravaInventario(int Pk, int NumInventario, string Classificacao, int Fk_ClassificacaoInventario, int Fk_Local,
            DateTime Data, string NumRequisicaoOficial, int Fk_Actividade, string ClassificacaoEconomica, string ClassificacaoPatrimonial,
            string ClassificacaoFuncional, string RefMarca, string Modelo, string Cor, double Comprimento, double Largura, double Altura,
            string Observacao, int Fk_Fornecedor, int FK_Imagem, int FK_Sala, int FK_Edificio, int FK_Piso, string Nome, string NumFactura,
            int Fk_Responsavel, string NumInvInicial, ref string Erro, string Utilizador, string OutrosElementos, string NotasAdicionais,
            double Valor, int Fk_MotivoAbate, string ContaSNC, int Fk_CodAquisicao, string RDF, int Fk_TipoDespesaAquisicao,
            DateTime? DataAmortizTotal = null, string NSerie = null)
        {
            DataTable dt = SQL.Q(BdItem.InventarioBd, "SELECT Pk_Inventario FROM I_Inventario WHERE NumInventario = @Num AND Pk_Inventario <> @Pk",
                SQL.Parameter("Num", NumInventario), SQL.Parameter("Pk", Pk));
            if (dt.Rows.Count > 0)
            {
                Erro = "O Nº de Inventário " + NumInventario + " já existe";
                return null;
            }
            var inv = Pk > 0 ? new I_Inventario(Pk) : new I_Inventario();
            inv.NumInventario = NumInventario;
            inv.Designacao = Classificacao;
            inv.Fk_ClassificacaoInventario = Fk_ClassificacaoInventario;
            inv.Fk_Local = Fk_Local;
            inv.Data = Data;
            inv.NumRequisicaoOficial = NumRequisicaoOficial;
            inv.Fk_Actividade = Fk_Actividade;
            inv.ClassificacaoEconomica = ClassificacaoEconomica;
            inv.ClassificacaoPatrimonial = ClassificacaoPatrimonial;
            inv.ClassificacaoFuncional = ClassificacaoFuncional;
            inv.RefMarca = RefMarca;
            inv.Modelo = Modelo;
            inv.Cor = Cor;
            inv.Comprimento = Comprimento;
            inv.Largura = Largura;
            inv.Altura = Altura;
            inv.Observacao = Observacao;
            inv.Fk_Fornecedor = Fk_Fornecedor;
            inv.FK_Imagem = FK_Imagem;
            inv.FK_Sala = FK_Sala;
            inv.FK_Edificio = FK_Edificio;
            inv.FK_Piso = FK_Piso;
            inv.Nome = Nome;
            inv.NumFactura = NumFactura;
            inv.Fk_Responsavel = Fk_Responsavel;
            inv.OutroNumInventario = NumInvInicial;
            inv.OutrosElementos = OutrosElementos;
            inv.NotasAdicionais = NotasAdicionais;
            inv.ContaSNC = ContaSNC;
            inv.RDF = RDF;
            inv.NSerie = NSerie;
            if (DataAmortizTotal.HasValue)
                inv.DataAmortizTotal = DataAmortizTotal.Value;
            inv.Save(Utilizador);

            var aq = new I_InventarioAquisicao(I_InventarioAquisicao.Columns.Fk_Inventario, inv.Pk_Inventario);
            aq.Fk_Inventario = inv.Pk_Inventario;
            aq.Valor = Valor;
            aq.Fk_CodAquisicao = Fk_CodAquisicao;
            aq.Fk_TipoDespesaAquisicao = Fk_TipoDespesaAquisicao;
            aq.Save(Utilizador);
            return inv;
        }

        /// <summary>Deletes the asset with its acquisition, disposal, value changes, cost centres and saved depreciation.</summary>
        public void ApagarInventario(int Pk)
        {
            foreach (var sql in new[]
            {
                "DELETE FROM I_InventarioAquisicao WHERE Fk_Inventario = @Pk", "DELETE FROM I_InventarioAbate WHERE Fk_Inventario = @Pk",
                "DELETE FROM I_InventarioAlteracao WHERE Fk_Inventario = @Pk", "DELETE FROM I_CentroCustos WHERE FK_Inventario = @Pk",
                "DELETE FROM I_AmortizacaoInventario WHERE FkInventario = @Pk", "DELETE FROM I_Inventario WHERE Pk_Inventario = @Pk"
            })
                SQL.X(BdItem.InventarioBd, sql, SQL.Parameter("Pk", Pk));
        }
    }
}
