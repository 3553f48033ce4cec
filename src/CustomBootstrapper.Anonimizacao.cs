using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;

public partial class CustomBootstrapper
{
    /// <summary>
    /// Replaces the personal data of the local accounts (all but the administrator) with neutral
    /// values, so that a copy of a school's database can be used for tests and demonstrations.
    /// </summary>
    private void AnonimizaBaseDados(NancyContext ctx)
    {
        SQL.X(BdItem.AccessControl,
            "UPDATE Utilizadores SET Nome = 'Utilizador ' || PK_Utilizador, Email = '' WHERE PK_Utilizador <> @Admin",
            SQL.Parameter("Admin", InvDAL.InovarMembership.PK_ADMIN));
    }
}
