/*
 * Carries one inventory change record copied from the I_InventarioAlteracao entity and checks it
 * before use. The entity constructor fills only the stored fields, so CodigoAlteracao, Bloqueado
 * and DataStr stay at their defaults until a caller sets them. RespostaErro returns a message
 * text, and an empty string means the record passed.
 */
using InvDAL.DAL;
using System;

namespace Dradetix.Models
{
    public class CInventarioAlteracao
    {
        public int Pk_InventarioAlteracao { get; set; }
        public int Fk_Inventario { get; set; }
        public int Fk_CodAlteracao { get; set; }
        public DateTime Data { get; set; }
        public double ValorAlteracao { get; set; }
        public int VidaUtil { get; set; }
        public double TaxaAmortisacao { get; set; }
        //campos calculados e possíveis de atualizar
        public string CodigoAlteracao { get; set; }
        public bool Bloqueado { get; set; }
        public string DataStr { get; set; }

        public CInventarioAlteracao() { }

        public CInventarioAlteracao(I_InventarioAlteracao o)
        {
            this.Pk_InventarioAlteracao = o.Pk_InventarioAlteracao;
            this.Fk_Inventario = o.Fk_Inventario;
            this.Fk_CodAlteracao = o.Fk_CodAlteracao;
            this.Data = o.Data;
            this.ValorAlteracao = o.ValorAlteracao;
            this.VidaUtil = o.VidaUtil;
            this.TaxaAmortisacao = o.TaxaAmortisacao;
        }

        public string RespostaErro()
        {
            // Zero or negative codes fail, so a new record built with the parameterless
            // constructor (code 0) gets the message until a change code is chosen.
            if (this.Fk_CodAlteracao < 1)
            {
                return "Indique o Código de Alteração";
            }
            return "";
        }
    }
}
