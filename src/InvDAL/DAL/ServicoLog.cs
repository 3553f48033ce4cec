using InovarMais.Core;
using InovarMais.Core.Shared;

namespace InvDAL.DAL
{
    /// <summary>
    /// The program's activity log (table I_Log).
    /// </summary>
    public class ServicoLog
    {
        public void RegistarLog(string accao, int id, string descricao, string detalhe, string utilizador, string origem = null)
        {
            SQL.X(BdItem.InventarioBd,
                "INSERT INTO I_Log (Accao, Id, Descricao, Detalhe, Utilizador, Origem, Data) VALUES (@Accao, @Id, @Descricao, @Detalhe, @Utilizador, @Origem, now())",
                SQL.Parameter("Accao", accao), SQL.Parameter("Id", id), SQL.Parameter("Descricao", descricao),
                SQL.Parameter("Detalhe", detalhe), SQL.Parameter("Utilizador", utilizador), SQL.Parameter("Origem", origem));
        }
    }
}
