/*
 * Carries one acquisition record between the I_InventarioAquisicao entity and callers, including
 * the contract terms: contract value, number of payments, start and end dates, payment value,
 * residual value and a purchase option flag. The entity constructor copies each stored field one
 * to one, while the two date strings are left null for callers to fill.
 */
using InvDAL.DAL;
using System;


namespace Dradetix.Models
{
    public class CInventarioAquisicao
    {
        public int Pk_InventarioAquisicao { get; set; }
        public int Fk_Inventario { get; set; }
        public int Fk_CodAquisicao { get; set; }
        public int Fk_TipoDespesaAquisicao { get; set; }
        public double Valor { get; set; }
        public double ValorContrato { get; set; }
        public int NumeroRendas { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataTermo { get; set; }
        public double ValorRenda { get; set; }
        public double ValorResidual { get; set; }
        public bool OpcaoCompra { get; set; }
        /// <summary>
        /// These text forms of DataInicio and DataTermo are never set from the entity, so they only
        /// hold a value when a caller assigns one.
        /// </summary>
        public string DataInicioStr { get; set; }
        public string DataTermoStr { get; set; }


        /// <summary>
        /// Numbers start at zero, OpcaoCompra at false and both dates at DateTime.MinValue until
        /// assigned.
        /// </summary>
        public CInventarioAquisicao() { }

        public CInventarioAquisicao(I_InventarioAquisicao aq)
        {
            this.Pk_InventarioAquisicao = aq.Pk_InventarioAquisicao;
            this.Fk_Inventario = aq.Fk_Inventario;
            this.Fk_CodAquisicao = aq.Fk_CodAquisicao;
            this.Fk_TipoDespesaAquisicao = aq.Fk_TipoDespesaAquisicao;
            this.Valor = aq.Valor;
            this.ValorContrato = aq.ValorContrato;
            this.NumeroRendas = aq.NumeroRendas;
            this.DataInicio = aq.DataInicio;
            this.DataTermo = aq.DataTermo;
            this.ValorRenda = aq.ValorRenda;
            this.ValorResidual = aq.ValorResidual;
            this.OpcaoCompra = aq.OpcaoCompra;
        }
    }
}
