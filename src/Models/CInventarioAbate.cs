/*
 * Carries one write-off record between the I_InventarioAbate data-access entity and callers. The
 * entity constructor copies every stored field except DataStr, which stays null until set
 * elsewhere.
 */
using InvDAL.DAL;
using System;


namespace Dradetix.Models
{
    public class CInventarioAbate
    {
        public int Pk_InventarioAbate { get; set; }
        public int Fk_Inventario { get; set; }
        public int Fk_CodAbate { get; set; }
        public DateTime Data { get; set; }
        public double Receita { get; set; }
        public string ClassificacaoReceita { get; set; }
        public int Fk_MotivoAbate { get; set; }
        public string DataStr { get; set; }

        public CInventarioAbate() { }

        public CInventarioAbate(I_InventarioAbate a)
        {
            this.Pk_InventarioAbate = a.Pk_InventarioAbate;
            this.Fk_Inventario = a.Fk_Inventario;
            this.Fk_CodAbate = a.Fk_CodAbate;
            this.Data = a.Data;
            this.Receita = a.Receita;
            this.ClassificacaoReceita = a.ClassificacaoReceita;
            this.Fk_MotivoAbate = a.Fk_MotivoAbate;
        }

        /// <summary>
        /// The check always returns an empty string, so this record never reports a validation
        /// error.
        /// </summary>
        public string RespostaErro()
        {
            return "";
        }
    }
}
