namespace Dradetix.Models
{
    /// <summary>
    /// A profile of DRADETIX and whether the user belongs to it.
    /// </summary>
    public class CPerfisUtilizador
    {
        public int FK_Utilizador { get; set; }
        public int PK_UtilizadorNoPerfil { get; set; }
        public int FK_PerfilDaAplicacao { get; set; }
        public bool Pertence { get; set; }
        public bool Ativo { get; set; }

        public CPerfisUtilizador()
        {
        }

        public CPerfisUtilizador(int PK_UtilizadorNoPerfil, int FK_Utilizador, int FK_PerfilDaAplicacao, bool Pertence, bool Ativo)
        {
            this.PK_UtilizadorNoPerfil = PK_UtilizadorNoPerfil;
            this.FK_Utilizador = FK_Utilizador;
            this.FK_PerfilDaAplicacao = FK_PerfilDaAplicacao;
            this.Pertence = Pertence;
            this.Ativo = Ativo;
        }
    }
}
