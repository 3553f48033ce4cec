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

        /// <summary>A log entry whose detail is a key and its value (such as "LstIds" and "[1,2]"); origem 0 is none.</summary>
        public void RegistarLog(int origem, string accao, int id, string chave, string valor, string utilizador)
        {
            RegistarLog(accao, id, chave, valor, utilizador, origem == 0 ? null : origem.ToString());
        }
    }
}
