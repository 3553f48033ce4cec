// Stands in for the maker's Amortizacoes library (namespace Amortizacoes): the asset, value-change,
// disposal and schedule-row types that CInventario hands to AmortizacaoService from 2016 on.
// Written from CInventario's calls, not from the library.
using System;
using System.Collections.Generic;

namespace Amortizacoes
{
    /// <summary>
    /// One row of a depreciation schedule. Tipo is the row's kind ("Normal", "Alteracao",
    /// "Abate"), TipoVisivel the text shown for it; CodTipo the acquisition or change code the
    /// row carries.
    /// </summary>
    public class Amortizacao
    {
        public DateTime Data { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public decimal Taxa { get; set; }
        public int VidaUtil { get; set; }
        public string CodTipo { get; set; }
        public string Tipo { get; set; }
        public decimal ValorAmortizacao { get; set; }
        public decimal ValorVariacao { get; set; }
        public string Descricao { get; set; }
        public string TipoVisivel { get; set; }
        public int MesesRestantes { get; set; }

        public Amortizacao()
        {
            CodTipo = "";
            Tipo = "";
            Descricao = "";
            TipoVisivel = "";
        }

        public Amortizacao(DateTime data, decimal valorBruto, decimal valorLiquido, decimal taxa, int vidaUtil, string codTipo, string tipo,
            decimal valorAmortizacao, decimal valorVariacao, string descricao, string tipoVisivel, int mesesRestantes)
        {
            Data = data;
            ValorBruto = valorBruto;
            ValorLiquido = valorLiquido;
            Taxa = taxa;
            VidaUtil = vidaUtil;
            CodTipo = codTipo;
            Tipo = tipo;
            ValorAmortizacao = valorAmortizacao;
            ValorVariacao = valorVariacao;
            Descricao = descricao;
            TipoVisivel = tipoVisivel;
            MesesRestantes = mesesRestantes;
        }
    }

    /// <summary>
    /// The asset as the schedule starts from it: at Data it is worth ValorLiquido of ValorBruto,
    /// with VidaUtil years of life left at Taxa percent of ValorBruto a year.
    /// </summary>
    public class Inventario
    {
        public Abate Abate { get; set; }
        public string CodigoTipoAq { get; set; }
        public DateTime Data { get; set; }
        public decimal Taxa { get; set; }
        public decimal ValorBruto { get; set; }
        public decimal ValorLiquido { get; set; }
        public int VidaUtil { get; set; }
        public DateTime? DataAmortizTotal { get; set; }
        public DateTime DataAquisicao { get; set; }
        public List<Alteracao> LstAlteracao { get; set; }

        public Inventario()
        {
            LstAlteracao = new List<Alteracao>();
        }
    }

    /// <summary>The disposal: an empty CodTipoAbate means the asset has none.</summary>
    public class Abate
    {
        public string CodTipoAbate { get; set; }
        public DateTime Data { get; set; }
        public string Tipo { get; set; }
        public decimal ValorAbate { get; set; }
    }

    /// <summary>A value change: Valor is added, or taken off when Diminuicao; VidaUtil years are added to the life left (taken off when Diminuicao).</summary>
    public class Alteracao
    {
        public string CodTipoAlt { get; set; }
        public DateTime Data { get; set; }
        public decimal Taxa { get; set; }
        public decimal Valor { get; set; }
        public int VidaUtil { get; set; }
        public bool Diminuicao { get; set; }
    }
}
