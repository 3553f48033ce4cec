using System.Collections.Generic;

namespace Dradetix.Models
{
    /// <summary>
    /// A person responsible for assets (manager), optionally linked to a user account.
    /// </summary>
    public class CResponsavel
    {
        public int Pk_Responsavel { get; set; }
        public string Nome { get; set; }
        public string NIF { get; set; }
        public int IdUtilizador { get; set; }

        /// <summary>
        /// A new user account for the manager, under his name. The profile list is kept as the
        /// same list, so profiles added to it later are the ones the account gets.
        /// </summary>
        public CUtilizador ToUtilizador(string Login, string Email, string Passw, List<CPerfisUtilizador> Perfis)
        {
            return new CUtilizador { Nome = Nome, Login = Login, Email = Email, Password = Passw, CPassword = Passw, Perfis = Perfis };
        }
    }
}
