using Dradetix.Models;
using InovarMais.Core.Extensions.Data;
using InvDAL.DAL;
using System;
using System.Collections.Generic;
using System.Data;

namespace Dradetix.Services
{
    public partial class MapasService
    {
        /// <summary>Every entity: PK_Entidade → NomeEntidade.</summary>
        public Dictionary<int, string> DevDcNomesEntidades()
        {
            var dc = new Dictionary<int, string>();
            foreach (DataRow r in DB.Select(I_Entidade.Columns.PK_Entidade, I_Entidade.Columns.NomeEntidade).From(I_Entidade.Schema).ExecuteDataSet().Tables[0].Rows)
                dc[r.Try(I_Entidade.Columns.PK_Entidade, 0)] = r.Try(I_Entidade.Columns.NomeEntidade, "");
            return dc;
        }

        /// <summary>
        /// The monthly depreciation map is the reports issue's, on the asset register's
        /// depreciation engine; until it lands there is no map to compare with.
        /// </summary>
        public List<CFAmort> FichaAmortizacoesMensal(int Ano, int Mes, int Tipo, int Nent, string ClassPatri, int Ninv)
        {
            throw new NotImplementedException("O mapa de amortizações mensal ainda não está disponível");
        }
    }
}
