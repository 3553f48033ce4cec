/*
 * Serves the lookup tables behind the asset register: disposal and acquisition codes, activities,
 * value-change codes, expense types, asset classes, entities and suppliers, all read from the
 * inventory database. Lists run a whole-table SELECT in a fixed order and load every row into a
 * collection. Single records are built from their key; a key with no row gives a new record, so a
 * later Save inserts it. PodeApagarEntidade is the check to run before ApagarEntidade, which
 * deletes without checking.
 */
using System.Collections.Generic;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>
        /// The school's configuration (row 1).
        /// </summary>
        public I_Configuracao DaConfiguracao()
        {
            // Always key 1; with no such row the record comes back new, with no values loaded.
            return new I_Configuracao(1);
        }

        public I_CodAbateCollection CarregaCodigoAbate()
        {
            var l = new I_CodAbateCollection();
            // Ordered by Codigo, so lists show the codes in ascending code order rather than key
            // order.
            l.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_CodAbate ORDER BY Codigo"));
            return l;
        }

        /// <summary>
        /// The reasons of a write-off, key → description.
        /// </summary>
        public Dictionary<int, string> DevDcMotivosAbate()
        {
            // The columns are renamed Pk and Nome because DevDcNomes builds the dictionary from
            // columns with those names.
            return DevDcNomes("SELECT Pk_MotivoAbate AS Pk, Descricao AS Nome FROM I_MotivoAbate ORDER BY Pk_MotivoAbate");
        }

        public I_ActividadeCollection CarregaActividades()
        {
            var l = new I_ActividadeCollection();
            // Sorted by key, so activities keep their insertion order.
            l.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_Actividade ORDER BY Pk_Actividades"));
            return l;
        }

        public I_CodAquisicaoCollection CarregaCodigoAquisicao()
        {
            var l = new I_CodAquisicaoCollection();
            l.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_CodAquisicao ORDER BY Codigo"));
            return l;
        }

        public I_CodAlteracaoCollection CarregaCodigoAlteracao()
        {
            var l = new I_CodAlteracaoCollection();
            l.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_CodAlteracao ORDER BY Pk_CodAlteracao"));
            return l;
        }

        public I_TipoDespesaAquisicaoCollection CarregaTipoDespesasAquisicao()
        {
            var l = new I_TipoDespesaAquisicaoCollection();
            l.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_TipoDespesaAquisicao ORDER BY Pk_TipoDespesaAquisicao"));
            return l;
        }

        /// <summary>
        /// The asset classes ordered Classe, Tipo, Bem, so that each class's and type's header row
        /// (Tipo or Bem "0"/"00") comes before its members.
        /// </summary>
        public I_ClassificacaoInventarioCollection CarregaClassificacaoInventario()
        {
            var l = new I_ClassificacaoInventarioCollection();
            l.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_ClassificacaoInventario ORDER BY Classe, Tipo, Bem"));
            return l;
        }

        public I_ClassificacaoInventario CarregaClassificacao(int id)
        {
            return new I_ClassificacaoInventario(id);
        }

        public List<I_Entidade> CarregaEntidades()
        {
            var l = new I_EntidadeCollection();
            l.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_Entidade ORDER BY PK_Entidade"));
            // Unlike the other lists, this one returns a plain List taken from the collection.
            return l.GetList();
        }

        public I_Entidade CarregaEntidadePorPk(int pk)
        {
            return new I_Entidade(pk);
        }

        /// <summary>
        /// Saves the entity with that key; key 0 adds one.
        /// </summary>
        public I_Entidade SaveEntidade(int pk, string nomeEntidade, string abreviatura, string utilizador)
        {
            // A key with no row gives a new record, so Save inserts it and records utilizador as
            // the author.
            var e = new I_Entidade(pk);
            e.NomeEntidade = nomeEntidade;
            e.Abreviatura = abreviatura;
            e.Save(utilizador);
            return e;
        }

        /// <summary>
        /// False, with the reason in erro, when the entity does not exist or buildings or assets
        /// belong to it.
        /// </summary>
        public bool PodeApagarEntidade(int pk, ref string erro)
        {
            if (new I_Entidade(pk).IsNew)
            {
                erro = "A entidade não existe";
                return false;
            }
            // LIMIT 1 is enough because only the existence of a row matters; buildings are checked
            // before assets, so that message wins when both exist.
            if (SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Edificio WHERE Fk_Entidade = @Pk LIMIT 1", SQL.Parameter("Pk", pk)).Rows.Count > 0)
            {
                erro = "A entidade tem edifícios associados";
                return false;
            }
            if (SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Inventario WHERE Fk_Entidade = @Pk LIMIT 1", SQL.Parameter("Pk", pk)).Rows.Count > 0)
            {
                erro = "A entidade tem bens associados";
                return false;
            }
            return true;
        }

        public void ApagarEntidade(int pk)
        {
            // Deletes the row by key alone; run PodeApagarEntidade first.
            I_Entidade.Delete(pk);
        }

        public I_FornecedorCollection CarregaFornecedor()
        {
            var l = new I_FornecedorCollection();
            l.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_Fornecedor ORDER BY Nome"));
            return l;
        }

        /// <summary>
        /// Saves the supplier with that key; key 0 adds one.
        /// </summary>
        public void GravaFornecedor(int pk, string nome, string nif, string utilizador)
        {
            // The name and NIF are stored exactly as passed; nothing here checks them.
            var f = new I_Fornecedor(pk);
            f.Nome = nome;
            f.NIF = nif;
            f.Save(utilizador);
        }

        public I_Fornecedor CarregaFornecedorPorPk(int pk)
        {
            return new I_Fornecedor(pk);
        }

        public void ApagarFornecedor(int pk)
        {
            // Deletes only the supplier row, by key.
            I_Fornecedor.Delete(pk);
        }
    }
}
