using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.Dto;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// The asset register: the asset with its acquisition, disposal and value changes.
    /// </summary>
    public partial class InventarioService
    {
        /// <summary>
        /// The assets that match every filter given, by inventory number. search is looked for in
        /// the name, classification, number, brand, model and serial number (the classification
        /// alone, whole, with classifExata); aquisicao &gt; 0 keeps that acquisition code key; abate 1
        /// keeps the assets not disposed of and 2 those disposed of; porData keeps those acquired from
        /// di to df; numExato keeps the numbers from ni (when ≥ 0) to nf (when ≥ 0); idsInventario and
        /// idsResponsavel, when given, keep those assets and those managers' assets.
        /// </summary>
        public List<DTOInventario> ListarInventarioAvancado(string search, int aquisicao, int abate, bool classifExata, bool porData,
            DateTime di, DateTime df, bool numExato, int ni, int nf, List<int> idsInventario, List<int> idsResponsavel)
        {
            var param = new List<SqlParameter>();
            string sql = "SELECT i.Pk_Inventario, i.NumInventario, i.Nome, i.Designacao, i.Data, i.Fk_Responsavel, " +
                         "i.FK_Edificio, i.FK_Piso, i.FK_Sala, e.Descricao AS NomeEdificio, p.Descricao AS NomePiso, s.Descricao AS NomeSala, " +
                         "COALESCE(ab.Fk_CodAbate, 0) AS Fk_CodAbate " +
                         "FROM I_Inventario i " +
                         "LEFT JOIN I_InventarioAquisicao aq ON aq.Fk_Inventario = i.Pk_Inventario " +
                         "LEFT JOIN I_InventarioAbate ab ON ab.Fk_Inventario = i.Pk_Inventario " +
                         "LEFT JOIN I_Edificio e ON e.PK_Edificio = i.FK_Edificio " +
                         "LEFT JOIN I_Piso p ON p.PK_Piso = i.FK_Piso " +
                         "LEFT JOIN I_Sala s ON s.PK_Sala = i.FK_Sala " +
                         "WHERE 1 = 1 ";
            if (aquisicao > 0)
            {
                sql += "AND aq.Fk_CodAquisicao = @Aquisicao ";
                param.Add(SQL.Parameter("Aquisicao", aquisicao));
            }
            if (abate == 1)
                sql += "AND COALESCE(ab.Fk_CodAbate, 0) = 0 ";
            else if (abate == 2)
                sql += "AND COALESCE(ab.Fk_CodAbate, 0) > 0 ";
            if (!string.IsNullOrWhiteSpace(search))
            {
                if (classifExata)
                {
                    sql += "AND i.Designacao = @Search ";
                    param.Add(SQL.Parameter("Search", search));
                }
                else
                {
                    sql += "AND (UPPER(i.Nome) LIKE UPPER(@Search) OR UPPER(i.Designacao) LIKE UPPER(@Search) OR CAST(i.NumInventario AS varchar(20)) LIKE @Search " +
                           "OR UPPER(i.RefMarca) LIKE UPPER(@Search) OR UPPER(i.Modelo) LIKE UPPER(@Search) OR UPPER(i.NSerie) LIKE UPPER(@Search)) ";
                    param.Add(SQL.Parameter("Search", "%" + search.Trim() + "%"));
                }
            }
            if (porData)
            {
                sql += "AND i.Data >= @DataInicial AND i.Data < @DataFinal ";
                param.Add(SQL.Parameter("DataInicial", di.Date));
                param.Add(SQL.Parameter("DataFinal", df.Date.AddDays(1)));
            }
            if (numExato && ni >= 0)
            {
                sql += "AND i.NumInventario >= @NumInicial ";
                param.Add(SQL.Parameter("NumInicial", ni));
            }
            if (numExato && nf >= 0)
            {
                sql += "AND i.NumInventario <= @NumFinal ";
                param.Add(SQL.Parameter("NumFinal", nf));
            }
            if (idsInventario != null)
                sql += "AND i.Pk_Inventario IN " + Dradetix.Services.Utils.BuildIN(idsInventario) + " ";
            if (idsResponsavel != null)
                sql += "AND i.Fk_Responsavel IN " + Dradetix.Services.Utils.BuildIN(idsResponsavel) + " ";
            sql += "ORDER BY i.NumInventario, i.Pk_Inventario";

            var lista = new List<DTOInventario>();
            foreach (DataRow r in SQL.Q(BdItem.InventarioBd, sql, param.ToArray()).Rows)
            {
                lista.Add(new DTOInventario
                {
                    Pk_Inventario = r.Try(I_Inventario.Columns.Pk_Inventario, 0),
                    NumInventario = r.Try(I_Inventario.Columns.NumInventario, 0),
                    Nome = r.Try(I_Inventario.Columns.Nome, ""),
                    Designacao = r.Try(I_Inventario.Columns.Designacao, ""),
                    Data = r.Try(I_Inventario.Columns.Data, new DateTime(1900, 1, 1)),
                    Fk_Responsavel = r.Try(I_Inventario.Columns.Fk_Responsavel, 0),
                    FK_Edificio = r.Try(I_Inventario.Columns.FK_Edificio, 0),
                    FK_Piso = r.Try(I_Inventario.Columns.FK_Piso, 0),
                    FK_Sala = r.Try(I_Inventario.Columns.FK_Sala, 0),
                    Localizacao = DTOInventario.ControiNomeLocalizacao("", r.Try("NomeEdificio", ""), r.Try("NomePiso", ""), r.Try("NomeSala", "")),
                    TemAbate = r.Try(I_InventarioAbate.Columns.Fk_CodAbate, 0) > 0
                });
            }
            return lista;
        }

        /// <summary>The highest inventory number in use, 0 when there is none.</summary>
        public int CarregaUltimoNumInventario()
        {
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT COALESCE(MAX(NumInventario), 0) FROM I_Inventario");
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>
        /// False when the accounting program already holds depreciation under that number for
        /// another asset, or under another number for this one (pk), so that the number cannot be
        /// taken or changed. erro is left for the caller to fill.
        /// </summary>
        public bool PodeAlterarUsarNumInventario(int pk, int numInv, ref string erro)
        {
            var dt = SQL.Q(BdItem.ContabilidadeBd,
                "SELECT FkInventario, NumInventario FROM D_POCEAmortizacoesValores WHERE NumInventario = @Num OR FkInventario = @Pk",
                SQL.Parameter("Num", numInv), SQL.Parameter("Pk", pk));
            foreach (DataRow r in dt.Rows)
            {
                int fkInventario = r.Try("FkInventario", 0), numInventario = r.Try("NumInventario", 0);
                if ((numInventario == numInv && fkInventario != pk) || (pk > 0 && fkInventario == pk && numInventario != numInv))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Saves the asset (pk 0 makes a new one) with its acquisition (value, code and expense type)
        /// and its disposal record (the reason); a new asset gets an empty disposal record. Null, with
        /// erro, when the asset is not there or its number is not valid or already in use.
        /// </summary>
        public I_Inventario GravaInventario(int pk, int numInv, string classificacao, int fkClassificacaoInventario, int fkLocal, DateTime data,
            string numRequisicaoOficial, int fkActividade, string ceconomica, string cpatrimonial, string cfuncional, string refMarca,
            string modelo, string cor, double comprimento, double largura, double altura, string observacao, int fkFornecedor,
            int fkImagem, int fkSala, int fkEdificio, int fkPiso, string nome, string numFactura, int fkResponsavel, string numInvInicial,
            ref string erro, string utilizador, string outrosElementos, string notasAdicionais, double valor, int fkMotivoAbate,
            string contaSNC, int fkCodAquisicao, string rdf, int fkTipoDespesaAquisicao, DateTime? dataAmortizTotal = null, string nSerie = null)
        {
            var inv = pk > 0 ? new I_Inventario(pk) : new I_Inventario();
            if (pk > 0 && inv.IsNew)
            {
                erro = "O Bem não existe";
                return null;
            }
            if (numInv <= 0)
            {
                erro = "O nº de inventário não é válido";
                return null;
            }
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT COUNT(*) FROM I_Inventario WHERE NumInventario = @Num AND Pk_Inventario <> @Pk",
                SQL.Parameter("Num", numInv), SQL.Parameter("Pk", pk));
            if (Convert.ToInt32(dt.Rows[0][0]) > 0)
            {
                erro = "Já existe um Bem com o nº de inventário " + numInv;
                return null;
            }
            inv.NumInventario = numInv;
            inv.Designacao = classificacao;
            inv.Fk_ClassificacaoInventario = fkClassificacaoInventario;
            inv.Fk_Local = fkLocal;
            inv.Data = data;
            inv.NumRequisicaoOficial = numRequisicaoOficial;
            inv.Fk_Actividade = fkActividade;
            inv.ClassificacaoEconomica = ceconomica;
            inv.ClassificacaoPatrimonial = cpatrimonial;
            inv.ClassificacaoFuncional = cfuncional;
            inv.RefMarca = refMarca;
            inv.Modelo = modelo;
            inv.Cor = cor;
            inv.Comprimento = comprimento;
            inv.Largura = largura;
            inv.Altura = altura;
            inv.Observacao = observacao;
            inv.Fk_Fornecedor = fkFornecedor;
            inv.FK_Imagem = fkImagem;
            inv.FK_Sala = fkSala;
            inv.FK_Edificio = fkEdificio;
            inv.FK_Piso = fkPiso;
            inv.Nome = nome;
            inv.NumFactura = numFactura;
            inv.Fk_Responsavel = fkResponsavel;
            inv.OutroNumInventario = numInvInicial;
            inv.OutrosElementos = outrosElementos;
            inv.NotasAdicionais = notasAdicionais;
            inv.ContaSNC = contaSNC;
            inv.RDF = rdf;
            inv.NSerie = nSerie;
            inv.SetColumnValue(I_Inventario.Columns.DataAmortizTotal, dataAmortizTotal);
            inv.Save(utilizador);

            var aq = new I_InventarioAquisicao(I_InventarioAquisicao.Columns.Fk_Inventario, inv.Pk_Inventario);
            aq.Fk_Inventario = inv.Pk_Inventario;
            aq.Fk_CodAquisicao = fkCodAquisicao;
            aq.Fk_TipoDespesaAquisicao = fkTipoDespesaAquisicao;
            aq.Valor = valor;
            aq.Save(utilizador);

            var ab = CarregaInventarioAbate(inv.Pk_Inventario);
            if (ab.IsNew)
                ab.Fk_Inventario = inv.Pk_Inventario;
            ab.Fk_MotivoAbate = fkMotivoAbate;
            ab.Save(utilizador);
            return inv;
        }

        /// <summary>The asset of that key (IsNew when there is none).</summary>
        public I_Inventario CarregaInventarioPorPk(int pk)
        {
            return new I_Inventario(pk);
        }

        /// <summary>The asset's acquisition (IsNew when it has none).</summary>
        public I_InventarioAquisicao CarregaInventarioAquisicao(int pkInventario)
        {
            return new I_InventarioAquisicao(I_InventarioAquisicao.Columns.Fk_Inventario, pkInventario);
        }

        /// <summary>The asset's disposal record (IsNew when it has none).</summary>
        public I_InventarioAbate CarregaInventarioAbate(int pkInventario)
        {
            return new I_InventarioAbate(I_InventarioAbate.Columns.Fk_Inventario, pkInventario);
        }

        /// <summary>Deletes the asset with its acquisition, disposal, value changes and depreciation.</summary>
        public void ApagarInventario(int pk)
        {
            I_Amortizacao.Delete(I_Amortizacao.Columns.FkInventario, pk);
            I_AmortizacaoInventario.Delete(I_AmortizacaoInventario.Columns.Fk_Inventario, pk);
            I_InventarioAlteracao.Delete(I_InventarioAlteracao.Columns.Fk_Inventario, pk);
            I_InventarioAbate.Delete(I_InventarioAbate.Columns.Fk_Inventario, pk);
            I_InventarioAquisicao.Delete(I_InventarioAquisicao.Columns.Fk_Inventario, pk);
            I_Inventario.Delete(pk);
        }

        /// <summary>Saves the acquisition record pk, or the asset's own when pk is 0.</summary>
        public void GravaInventarioAquisicao(int pk, int fkInventario, int fkCodAquisicao, int fkTipoDespesaAquisicao, double valor,
            double valorContrato, int numeroRendas, DateTime dataInicio, DateTime dataTermo, double valorRenda, double valorResidual, bool opcaoCompra)
        {
            var aq = pk > 0 ? new I_InventarioAquisicao(pk) : CarregaInventarioAquisicao(fkInventario);
            aq.Fk_Inventario = fkInventario;
            aq.Fk_CodAquisicao = fkCodAquisicao;
            aq.Fk_TipoDespesaAquisicao = fkTipoDespesaAquisicao;
            aq.Valor = valor;
            aq.ValorContrato = valorContrato;
            aq.NumeroRendas = numeroRendas;
            aq.DataInicio = dataInicio;
            aq.DataTermo = dataTermo;
            aq.ValorRenda = valorRenda;
            aq.ValorResidual = valorResidual;
            aq.OpcaoCompra = opcaoCompra;
            aq.Save();
        }

        /// <summary>Saves the disposal record pk, or the asset's own when pk is 0 (code 0: no disposal).</summary>
        public void GravaInventarioAbate(int pk, int fkInventario, int fkCodAbate, DateTime data, double receita, string classificacaoReceita,
            int fkMotivoAbate, string utilizador)
        {
            var ab = pk > 0 ? new I_InventarioAbate(pk) : CarregaInventarioAbate(fkInventario);
            ab.Fk_Inventario = fkInventario;
            ab.Fk_CodAbate = fkCodAbate;
            ab.Data = data;
            ab.Receita = receita;
            ab.ClassificacaoReceita = classificacaoReceita;
            ab.Fk_MotivoAbate = fkMotivoAbate;
            ab.Save(utilizador);
        }

        /// <summary>The asset's value changes in date order.</summary>
        public I_InventarioAlteracaoCollection CarregaInventarioAlteracao(int pkInventario)
        {
            return Carrega<I_InventarioAlteracao, I_InventarioAlteracaoCollection>(
                "SELECT Pk_InventarioAlteracao FROM I_InventarioAlteracao WHERE Fk_Inventario = @Pk ORDER BY Data, Pk_InventarioAlteracao",
                SQL.Parameter("Pk", pkInventario));
        }

        /// <summary>Saves the value change pk, or a new one when pk is 0.</summary>
        public void GravaInventarioAlteracao(int pk, int fkInventario, int fkCodAlteracao, DateTime data, double valor, int vidaUtil,
            double taxa, string utilizador)
        {
            var alt = pk > 0 ? new I_InventarioAlteracao(pk) : new I_InventarioAlteracao();
            alt.Fk_Inventario = fkInventario;
            alt.Fk_CodAlteracao = fkCodAlteracao;
            alt.Data = data;
            alt.ValorAlteracao = valor;
            alt.VidaUtil = vidaUtil;
            alt.TaxaAmortisacao = taxa;
            alt.Save(utilizador);
        }

        /// <summary>False when the change falls in a closed (locked) civil year.</summary>
        public bool PodeApagarLinhaAlteracao(int pk)
        {
            var alt = new I_InventarioAlteracao(pk);
            if (alt.IsNew)
                return true;
            var ano = new I_Ano(I_Ano.Columns.Ano, alt.Data.Year);
            return ano.IsNew || !ano.Bloqueado;
        }

        public void ApagarInventarioAlteracao(int pk)
        {
            I_InventarioAlteracao.Delete(pk);
        }

        /// <summary>The records whose keys the query returns, in its order.</summary>
        private static C Carrega<T, C>(string sql, params SqlParameter[] parametros) where T : ActiveRecord<T>, new() where C : BindingListEx<T>, new()
        {
            var lista = new C();
            foreach (DataRow r in SQL.Q(BdItem.InventarioBd, sql, parametros).Rows)
            {
                var t = new T();
                t.LoadByKey(r[0]);
                lista.Add(t);
            }
            return lista;
        }
    }
}
