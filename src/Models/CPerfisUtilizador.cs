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

        public CPerfisUtilizador()
        {
        }

        /// <summary>
        /// A link of the user to the profile; the last flag (a new link) is not kept, since
        /// ActualizaPerfis saves every profile marked Pertence.
        /// </summary>
        public CPerfisUtilizador(int pkUtilizadorNoPerfil, int fkUtilizador, int fkPerfilDaAplicacao, bool pertence, bool novo)
        {
            PK_UtilizadorNoPerfil = pkUtilizadorNoPerfil;
            FK_Utilizador = fkUtilizador;
            FK_PerfilDaAplicacao = fkPerfilDaAplicacao;
            Pertence = pertence;
        }
    }
}
