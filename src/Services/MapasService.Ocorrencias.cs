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
    }
}
