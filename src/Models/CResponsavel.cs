using InvDAL.DAL;
using System.Collections.Generic;

namespace Dradetix.Models
{
    /// <summary>
    /// A manager (gestor), with the user account it is linked to (IdUtilizador, 0 for none).
    /// </summary>
    public class CResponsavel
    {
        public int Pk_Responsavel { get; set; }
        public string Nome { get; set; }
        public string NIF { get; set; }
        public int IdUtilizador { get; set; }

        public CResponsavel()
        {
        }

        public CResponsavel(I_Responsavel r)
        {
            Pk_Responsavel = r.Pk_Responsavel;
            Nome = r.Nome;
            NIF = r.NIF;
            IdUtilizador = r.Fk_Utilizador;
        }

        /// <summary>
        /// "" when the manager can be saved, else the reason it cannot.
        /// </summary>
        public string RespostaErro()
        {
            if (string.IsNullOrWhiteSpace(Nome))
                return "Indique o Nome";
            if (!string.IsNullOrEmpty(NIF) && (NIF.Length != 9 || !long.TryParse(NIF, out long n)))
                return "NIF inválido";
            return "";
        }

        /// <summary>
        /// A new user account for this manager. It keeps the given list of profiles itself, so
        /// profiles added to that list afterwards are the ones ActualizaPerfis saves.
        /// </summary>
        public CUtilizador ToUtilizador(string login, string email, string passw, List<CPerfisUtilizador> perfis)
        {
            return new CUtilizador { Login = login, Email = email, Password = passw, CPassword = passw, Nome = Nome, Perfis = perfis };
        }
    }
}
