namespace Dradetix.Models
{
    /// <summary>
    /// A functional classification: its code and description.
    /// </summary>
    public class ClFuncional
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }

        public ClFuncional(string codigo, string descricao)
        {
            this.Codigo = codigo;
            this.Descricao = descricao;
        }
    }
}
