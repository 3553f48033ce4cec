using System;
using System.Collections.Generic;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL.Dto;

namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>
        /// Every year, by Ano. With none yet, the current civil year is added first and selected.
        /// </summary>
        public List<DTOAno> CarregaVerificaAnos()
        {
            var anos = new I_AnoCollection();
            anos.Load(SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_Ano ORDER BY Ano"));
            if (anos.Count == 0)
            {
                var novo = new I_Ano { Ano = DateTime.Today.Year, Bloqueado = false };
                novo.Save();
                AtivaAnoEntidade(novo.Pk_Ano);
                anos.Add(novo);
            }
            return anos.Select(a => new DTOAno(a)).ToList();
        }

        /// <summary>
        /// Saves the year with that key (a key not found adds it).
        /// </summary>
        public void GravaAno(int pkAno, int ano, bool bloqueado, string utilizador)
        {
            var a = new I_Ano(pkAno);
            a.Ano = ano;
            a.Bloqueado = bloqueado;
            a.Save(utilizador);
        }

        /// <summary>
        /// Locks every year.
        /// </summary>
        public void BloqueiaAnos()
        {
            SQL.X(BdItem.InventarioBd, "UPDATE I_Ano SET Bloqueado = 1", SQL.EmptyParam);
        }

        /// <summary>
        /// Makes the year with that key the school's selected one.
        /// </summary>
        public void AtivaAnoEntidade(int pkAno)
        {
            SQL.X(BdItem.InventarioBd, "UPDATE I_Configuracao SET Fk_Ano = @Pk WHERE Pk_Configuracao = 1", SQL.Parameter("Pk", pkAno));
        }

        /// <summary>
        /// Adds the year after the last one (the current civil year when there is none), unlocked.
        /// </summary>
        public void InsereAno()
        {
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_Ano (Ano, Bloqueado) SELECT COALESCE(MAX(Ano) + 1, @Atual), 0 FROM I_Ano",
                SQL.Parameter("Atual", DateTime.Today.Year));
        }

        /// <summary>
        /// The school's selected year, or null when none is selected.
        /// </summary>
        public DTOAno CarregaAnoSelecionado()
        {
            var a = new I_Ano(new I_Configuracao(1).Fk_Ano);
            return a.IsNew ? null : new DTOAno(a);
        }

        /// <summary>
        /// Locks the conference logs of that civil year.
        /// </summary>
        public void TrancarConferenciaLogAnoCivil(int ano)
        {
            SQL.X(BdItem.InventarioBd, "UPDATE I_ConferenciasLog SET Trancado = 1 WHERE AnoCivil = @Ano", SQL.Parameter("Ano", ano));
        }

        /// <summary>
        /// Locks the conference logs of every civil year but that one.
        /// </summary>
        public void TrancarTodasConferenciaLogExcepto(int ano)
        {
            SQL.X(BdItem.InventarioBd, "UPDATE I_ConferenciasLog SET Trancado = 1 WHERE AnoCivil <> @Ano", SQL.Parameter("Ano", ano));
        }
    }
}
