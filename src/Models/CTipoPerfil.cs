using InvDAL.AcessoMenusAlunos;
using System.Collections.Generic;
using System.Linq;

namespace Dradetix.Models
{
    /// <summary>
    /// A profile of DRADETIX with its menu rights.
    /// </summary>
    public class CTipoPerfil
    {
        public int IdPerfil { get; set; }
        public string NomePerfil { get; set; }
        public string NomeAntigo { get; set; }
        public List<CConfiguracaoAcesso> Acessos { get; set; }

        public CTipoPerfil()
        {
        }

        public CTipoPerfil(int id, string nome)
        {
            IdPerfil = id;
            NomePerfil = nome;
            Acessos = new List<CConfiguracaoAcesso>();
        }

        /// <summary>
        /// Default rights on every menu: none, or all of them with todos (Supervisor).
        /// </summary>
        public void InicializarAcessos(bool todos = false)
        {
            Acessos = AcessoMenus.AcessosPerfil(NomePerfil, null, todos).Select(a => new CConfiguracaoAcesso(a)).ToList();
        }

        public bool NomeValido()
        {
            return !string.IsNullOrWhiteSpace(NomePerfil) && NomePerfil.Trim().Length <= 100;
        }

        /// <summary>
        /// Gives this profile's access entries the profile's current name.
        /// </summary>
        public void ActualizarNomePerfilAcessos()
        {
            foreach (var a in Acessos ?? new List<CConfiguracaoAcesso>())
                a.NomePerfil = NomePerfil;
        }
    }
}
