using InovarMais.Core;
using InovarMais.Core.Shared;
using System;
using System.Data;

namespace InvDAL.AcessoMenusAlunos
{
    public partial class AcessoMenus
    {
        /// <summary>
        /// The key of the application's profile of that name (case ignored), or 0 when there is none.
        /// </summary>
        public int GetFK_PerfilDaAplicacao(string aplicacao, string nomePerfil)
        {
            DataTable dt = SQL.Q(BdItem.AccessControl,
                "SELECT PK_PerfilDaAplicacao FROM AplicacoesPerfis WHERE Aplicacao = @Aplicacao AND lower(NomePerfil) = lower(@Nome)",
                SQL.Parameter("Aplicacao", aplicacao), SQL.Parameter("Nome", nomePerfil));
            return dt.Rows.Count == 0 ? 0 : Convert.ToInt32(dt.Rows[0][0]);
        }
    }
}
