using InvDAL.AcessoMenusAlunos;

namespace Dradetix.Models
{
    /// <summary>
    /// One profile's rights on one menu. TemAcessoMenu reads the rights by property name
    /// (PCriar, PEditar, PApagar).
    /// </summary>
    public class CConfiguracaoAcesso
    {
        public string NomePerfil { get; set; }
        public int IdMenu { get; set; }
        public string NomeMenu { get; set; }
        public bool PCriar { get; set; }
        public bool PEditar { get; set; }
        public bool PApagar { get; set; }
        public bool SemAcesso { get; set; }

        public CConfiguracaoAcesso()
        {
        }

        public CConfiguracaoAcesso(configuracaodeAcesso acesso)
        {
            NomePerfil = acesso.NomePerfil;
            IdMenu = acesso.IdMenu;
            NomeMenu = acesso.NomeMenu;
            PCriar = acesso.PCriar;
            PEditar = acesso.PEditar;
            PApagar = acesso.PApagar;
            SemAcesso = acesso.SemAcesso;
        }
    }
}
