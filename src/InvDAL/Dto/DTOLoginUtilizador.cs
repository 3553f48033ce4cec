using System;
using System.Web.Security;

namespace InvDAL.Dto
{
    /// <summary>
    /// A local account of the users database, handed out as a MembershipUser.
    /// </summary>
    public class DTOLoginUtilizador : MembershipUser
    {
        private readonly string userName;
        private readonly int pkUtilizador;
        private string email;

        public DTOLoginUtilizador(int pkUtilizador, string userName, string email, string nome, DateTime criadoEm)
        {
            this.pkUtilizador = pkUtilizador;
            this.userName = userName;
            this.email = email;
            Nome = nome;
            CriadoEm = criadoEm;
        }

        public string Nome { get; set; }
        public DateTime CriadoEm { get; private set; }
        public override string UserName { get { return userName; } }
        public override object ProviderUserKey { get { return pkUtilizador; } }
        public override string Email { get { return email; } set { email = value; } }
        public override DateTime CreationDate { get { return CriadoEm; } }
        public override string ProviderName { get { return "InovarMembership"; } }
    }
}
