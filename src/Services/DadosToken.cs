namespace Dradetix.Services
{
    /// <summary>
    /// What a sign-in token stands for: the data given to Utils.CriaAuthToken.
    /// </summary>
    public class DadosToken
    {
        public string Utilizador { get; set; }
        public string TipoUt { get; set; }
        public int PK_Utilizador { get; set; }
        public bool UtilizadorInovar { get; set; }
        public string LoginInovar { get; set; }
        public int PK_Sessao { get; set; }
    }
}
