using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// Expense type of an acquisition, copied as-is from the I_TipoDespesaAquisicao entity.
    /// </summary>
    public class CTipoDespesa
    {
        public int Pk_TipoDespesaAquisicao { get; set; }
        public string Descricao { get; set; }

        public CTipoDespesa(I_TipoDespesaAquisicao o)
        {
            this.Pk_TipoDespesaAquisicao = o.Pk_TipoDespesaAquisicao;
            this.Descricao = o.Descricao;
        }
    }
}
