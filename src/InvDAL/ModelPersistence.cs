using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json;
using System.Data;

namespace InvDAL
{
    /// <summary>
    /// Keeps a model as JSON under a key in the inventory database. Reading maps by property
    /// name, so a model saved as one type can be read back as another with the same properties.
    /// </summary>
    public static class ModelPersistence
    {
        public static T DeSerializeModel<T>(string chave)
        {
            DataTable dt = SQL.Q(BdItem.InventarioBd, "SELECT Conteudo FROM I_ModelosPersistidos WHERE Chave = @Chave", SQL.Parameter("Chave", chave));
            if (dt.Rows.Count == 0 || dt.Rows[0][0] == System.DBNull.Value)
                return default(T);
            return JsonConvert.DeserializeObject<T>((string)dt.Rows[0][0]);
        }

        public static void SerializeModel<T>(T modelo, string chave)
        {
            SQL.X(BdItem.InventarioBd,
                "INSERT INTO I_ModelosPersistidos (Chave, Conteudo) VALUES (@Chave, @Conteudo) " +
                "ON CONFLICT (Chave) DO UPDATE SET Conteudo = EXCLUDED.Conteudo",
                SQL.Parameter("Chave", chave), SQL.Parameter("Conteudo", JsonConvert.SerializeObject(modelo)));
        }
    }
}
