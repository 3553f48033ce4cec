using System;

namespace Dradetix.Models
{
    /// <summary>
    /// An acquisition as the accounting program takes it: the asset, its date and value, its
    /// accounts (patrimonial class, SNC account) and its acquisition and expense types.
    /// </summary>
    public class CInventarioResumido
    {
        public int IdInventario { get; set; }
        public int NumInventario { get; set; }
        public string Nome { get; set; }
        public DateTime Data { get; set; }
        public double Valor { get; set; }
        public string ClPatrimonial { get; set; }
        public string ContaSNC { get; set; }
        public string ClEconomica { get; set; }
        public string CodAquisicao { get; set; }
        public int TipoDespesa { get; set; }
        public string RDF { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }
    }
}
