using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL.AcessoMenusAlunos;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InvDAL
{
    /// <summary>
    /// Brings each database's tables up to date at start. InventarioBd gets the scripts in
    /// InvDAL/Schema (embedded in this assembly) and then the accounting program's tables (the same
    /// database here), AccessControl the users database's own schema.
    /// Every script can run again on a database that already has its tables.
    /// </summary>
    public class BDsUpdater
    {
        private readonly int escola;
        private readonly BdItem[] bds;
        private readonly Dictionary<BdItem, List<string>> scripts = new Dictionary<BdItem, List<string>>();

        public BDsUpdater(int escola, BdItem[] bds)
        {
            this.escola = escola;
            this.bds = bds;
        }

        public void PrepareUpdates(BdItem bd)
        {
            var lista = new List<string>();
            if (bd == BdItem.InventarioBd)
            {
                var asm = Assembly.GetExecutingAssembly();
                foreach (var nome in asm.GetManifestResourceNames().Where(n => n.Contains(".Schema.") && n.EndsWith(".sql")).OrderBy(n => n))
                    using (var r = new StreamReader(asm.GetManifestResourceStream(nome)))
                        lista.Add(r.ReadToEnd());
                lista.Add(ContabilidadeDAL.Esquema.Sql());
            }
            else if (bd == BdItem.AccessControl)
                lista.Add(MembershipRolesProfiles.Esquema.Sql());
            scripts[bd] = lista;
        }

        public void Run()
        {
            foreach (var bd in bds.Where(b => scripts.ContainsKey(b)))
                foreach (var script in scripts[bd])
                    SQL.X(bd, script, SQL.EmptyParam);
        }

        /// <summary>
        /// After the tables exist: the users database gets its first administrator and the
        /// inventory database the menu rights of the Supervisor profile, when they are missing,
        /// and its first year (the current civil year, selected) when it has none.
        /// </summary>
        public void CloseUpdates(BdItem bd)
        {
            if (!scripts.Remove(bd))
                return;
            if (bd == BdItem.AccessControl)
                InovarMembership.CriaAdministradorInicial();
            else if (bd == BdItem.InventarioBd)
            {
                if (ModelPersistence.DeSerializeModel<List<configuracaodeAcesso>>(AcessoMenus.CHAVE_CONFIGURACAO) == null)
                    ModelPersistence.SerializeModel(AcessoMenus.AcessosPerfil("Supervisor", null, true), AcessoMenus.CHAVE_CONFIGURACAO);
                new DAL.InventarioService().CarregaVerificaAnos();
            }
        }
    }
}
