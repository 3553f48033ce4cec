namespace Dradetix.Models
{
    /// <summary>An account of the analytic (cost) plan as the user enters it: its layer (1 to 5), code and text.</summary>
    public class ContaCustos
    {
        public int Pk_Conta { get; set; }
        public int AnoLetivo { get; set; }
        public int Camada { get; set; }
        public string Conta { get; set; }
        public string Descricao { get; set; }
        public bool Ativa { get; set; }
        public string ContaRefletida { get; set; }
    }
}
