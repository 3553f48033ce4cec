using MembershipRolesProfiles;
using System;
using System.Collections.Generic;
using InvDAL.DAL;
using InvDAL.AcessoMenusAlunos;
using System.Linq;
using System.Web;
using SubSonic;
using System.Data;
using Dradetix.Services.SNC;

/// <summary>
/// Tarefas de arranque, são tarefas que são corridas no Application start
/// </summary>
namespace Dradetix.Services
{
    /// <summary>
    /// Expandir esta class sempre que haja uma nova migração com alterações a introduzir
    /// nos dados existentes, para ser processado no Start do site.
    /// Ver Global.asax e obter referências de quando esta class é alterada.
    /// </summary>
    public class TarefasArranqueService
    {
        /// <summary>
        /// Lock and flag are static, so across all instances in the process RunTasks starts at most
        /// once.
        /// </summary>
        static readonly object sem = new object();
        static bool s_tarefasExecutadas = false;        

        /// <summary>
        /// A task counts as done once a row with its name exists in I_TarefasCorrArranque.
        /// </summary>
        public bool TarefaExiste(string NomeTarefa)
        {
            DataSet Ds = DB.Select().From(I_TarefasCorrArranque.Schema)
                    .Where(I_TarefasCorrArranque.Columns.Tarefa).IsEqualTo(NomeTarefa).ExecuteDataSet();
            return Ds.Tables[0].Rows.Count > 0;
        }

        void GravaTarefa(string NomeTarefa)
        {
            if (!TarefaExiste(NomeTarefa))
            {
                // Checks again before inserting, so an existing name is not saved twice.
                new I_TarefasCorrArranque { Tarefa = NomeTarefa }.Save();
            }
        }

        public void ProcessaTarefas(string Utilizador)
        {
            lock (sem)
            {
                if (s_tarefasExecutadas)
                {
                    return;                    
                }
                // Set before RunTasks, so a failing run is not retried until the process restarts.
                s_tarefasExecutadas = true;
            }
            RunTasks(Utilizador);
        }


        
        void RunTasks(string Utilizador)
        {
            try
            {
                // Instancia classe que processa tarefas corridas no arranque da aplicação                                  
                ContabilidadeSNC ctSNC = new ContabilidadeSNC();
                ServicoLog log = new ServicoLog();

                // Processa eqivalências das referências DRADETIX para SNC A000001
                string NomeTarefa = "DRADETIX_SNC_2017_2018_V4";
                if (!TarefaExiste(NomeTarefa))
                {
                    // The name is saved after the work, so a task that throws runs again at the
                    // next start.
                    ctSNC.ProcessaEquivalenciaDRADETIX_SNC();
                    GravaTarefa(NomeTarefa);
                    log.RegistarLog("Tarefas Arranque", 0, NomeTarefa, "Executado com sucesso", Utilizador);
                }
            }
            catch (Exception ex)
            {
                ServicoLog log = new ServicoLog();
                // Errors are logged and swallowed so a failing task does not stop the site from
                // starting.
                log.RegistarLog("Erros Tarefas Arranque", 0, "", ex.ToString(), Utilizador);
            }
        }        

        /// <summary>
        /// Processa tarefas síncronas
        /// </summary>
        /// <param name="Utilizador"></param>
        public void TarefasSincronas(string Utilizador)
        {
            // Each task runs once per database, keyed by its name; a changed task needs a new name
            // such as the V3 to V4 step below.
            try
            {
                ServicoLog log = new ServicoLog();
                string NomeTarefa = "DRADETIX_CRIAPERFIL_GESTOR_RESPONSAVEL_V3";                
                // Profiles are created before menus are granted to them, since the menu calls
                // refer to "Gestor" and "Responsável" by name.
                if (!TarefaExiste(NomeTarefa))
                {
                    Utils.CriaPerfil("Gestor", new List<string>() { "Menu Utilizadores", "Acesso Menus" });                    
                    Utils.CriaPerfil("Responsável", new List<string>() { "Menu Utilizadores", "Acesso Menus", "Menu de Dados Gerais" });
                    Utils.AdicionaMenuPerfis(10, "Menu gestão", new List<string>() { "Supervisor", "Gestor", "Responsável" });
                    Utils.AdicionaMenuPerfis(11, "Menu manutenção", new List<string>() { "Supervisor", "Gestor", "Responsável" });                    
                    Utils.AtualizaAcessosMenuPerfil(2, "Menu de Dados Gerais", new List<string>() { "Responsável" }, true, true, true, false);
                    Utils.AtualizaAcessosMenuPerfil(6, "Menu Configurações", new List<string>() { "Gestor" }, false, false, false, true);
                    GravaTarefa(NomeTarefa);
                    log.RegistarLog("Tarefas Arranque", 0, NomeTarefa, "Executado com sucesso", Utilizador);
                }

                NomeTarefa = "DRADETIX_CRIAPERFIL_GESTOR_RESPONSAVEL_V4";                
                if (!TarefaExiste(NomeTarefa))
                {
                    Utils.AtualizaAcessosMenuPerfil(6, "Menu Tabelas", new List<string>() { "Gestor" }, false, false, false, true);
                    GravaTarefa(NomeTarefa);
                    log.RegistarLog("Tarefas Arranque", 0, NomeTarefa, "Executado com sucesso", Utilizador);
                }

                // Once any task throws, the tasks after it in this method are skipped for this
                // call; a task's name is saved only after its work, so they run at the next call.
                NomeTarefa = "DRADETIX_CRIAPERFIL_ADMINISTRATIVO";
                if (!TarefaExiste(NomeTarefa))
                {
                    Utils.CriaPerfil("Administrativo", new List<string>() { "Menu Utilizadores", "Acesso Menus" });
                    GravaTarefa(NomeTarefa);
                    log.RegistarLog("Tarefas Arranque", 0, NomeTarefa, "Executado com sucesso", Utilizador);
                }
            }
            catch (Exception ex)
            {
                ServicoLog log = new ServicoLog();
                log.RegistarLog("Erros Tarefas Arranque", 0, "", ex.ToString(), Utilizador);
            }
        }
    }
}
