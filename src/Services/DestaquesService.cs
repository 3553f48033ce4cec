using System;
using System.Collections.Generic;
using System.Data;
using InovarMais.Core.Extensions.Data;
using Dradetix.Models;
using InvDAL.DAL;
using SubSonic;
using HtmlSanitizer = Ganss.Xss.HtmlSanitizer;

namespace Dradetix.Services
{
    public class DestaquesService
    {

        /// <summary>
        /// Obter uma lista de objectos do tipo CDestaques que existem na base de dados
        /// </summary>
        /// <returns>Retorna uma lista de objectos do tipo CDestaques</returns>
        public List<CDestaques> GetDestaques()
        {
            var lstDestaques = new List<CDestaques>();
            var dtDestaques = DB.Select().From(I_Destaques.Schema).ExecuteDataSet().Tables[0];
            // 1 January 1900 is the "no date" marker. It must stay equal to the fallback given to
            // Try for Data, or rows without a date would be flagged as having one.
            var dataMin = new DateTime(1900, 1, 1);

            foreach (DataRow item in dtDestaques.Rows)
            {
                var destaque = new CDestaques();
                destaque.Id = item.Try(I_Destaques.Columns.PK_Destaques, 0);
                destaque.Data = item.Try(I_Destaques.Columns.Data, new DateTime(1900, 1, 1));
                destaque.Conteudo = item.Try(I_Destaques.Columns.Conteudo, "");
                destaque.Mostrar = item.Try(I_Destaques.Columns.Mostrar, false);
                destaque.Titulo = item.Try(I_Destaques.Columns.Titulo, "");

                // TemData is true only when the stored date differs from the marker, so a row
                // dated exactly 1900-01-01 reads as having no date.
                if (destaque.Data != dataMin)
                {
                    destaque.TemData = true;
                }

                lstDestaques.Add(destaque);
            }

            return lstDestaques;
        }

        /// <summary>
        /// Obter uma lista de objectos do tipo CDestaques que existem na base de dados e foram selecionados para serem mostrados
        /// </summary>
        /// <returns>Retorna uma lista de objectos do tipo CDestaques que foram selecionados para serem mostrados</returns>
        public List<CDestaques> GetDestaquesAMostrar()
        {
            var lstDestaques = new List<CDestaques>();
            // Only rows with Mostrar stored as 1 are returned. The mapping below is the same as in
            // GetDestaques, so any change there must be made here as well.
            var dtDestaques = DB.Select().From(I_Destaques.Schema).Where(I_Destaques.Columns.Mostrar).IsEqualTo(1).ExecuteDataSet().Tables[0];
            var dataMin = new DateTime(1900, 1, 1);

            foreach (DataRow item in dtDestaques.Rows)
            {
                var destaque = new CDestaques();
                destaque.Id = item.Try(I_Destaques.Columns.PK_Destaques, 0);
                destaque.Data = item.Try(I_Destaques.Columns.Data, new DateTime(1900, 1, 1));
                destaque.Conteudo = item.Try(I_Destaques.Columns.Conteudo, "");
                destaque.Mostrar = item.Try(I_Destaques.Columns.Mostrar, false);
                destaque.Titulo = item.Try(I_Destaques.Columns.Titulo, "");

                if (destaque.Data != dataMin)
                {
                    destaque.TemData = true;
                }

                lstDestaques.Add(destaque);
            }

            return lstDestaques;
        }

        /// <summary>
        /// Obter uma os detalhes de um objecto do tipo CDestaques que existe na base de dados com um determinado ID
        /// </summary>
        /// <returns>Retorna um objectos do tipo CDestaques com todos o seus atributos que foram selecionados</returns>
        public CDestaques GetDestaque(int Id)
        {
            // The same "no date" marker as in the list methods; both must change together.
            var dataMin = new DateTime(1900, 1, 1);

            var destaque = new CDestaques();

            // The row is read directly through the entity here, not through Try, so the values
            // come as the entity exposes them, with no fallback defaults.
            var iDestaque = new I_Destaques(Id);
            destaque.Id = iDestaque.PK_Destaques;
            destaque.Data = iDestaque.Data;
            destaque.Mostrar = iDestaque.Mostrar;
            destaque.Conteudo = iDestaque.Conteudo;
            destaque.Titulo = iDestaque.Titulo;

            if (destaque.Data != dataMin)
            {
                destaque.TemData = true;
            }

            return destaque;
        }

        /// <summary>
        /// Atualizar os dados de um objecto do tipo CDestaques que existe na base de dados com um determinado ID
        /// </summary>
        public void SaveDestaque(CDestaques Info)
        {
            // The content is sanitised before it is stored, so what reaches the database has
            // already had unsafe HTML removed.
            var sanitizer = new HtmlSanitizer();
            // The initializer runs after the constructor has loaded the row for Info.Id, so these
            // four fields overwrite the stored values before Save.
            var iDestaque = new I_Destaques(Info.Id)
            {
                Data = Info.Data,
                Mostrar = Info.Mostrar,
                Conteudo = sanitizer.Sanitize(Info.Conteudo),
                Titulo = Info.Titulo
            };
            iDestaque.Save();
        }

        /// <summary>
        /// Excluir um objecto do tipo CDestaques que existe na base de dados com um determinado ID
        /// </summary>
        public void ApagarDestaque(int Id)
        {
            I_Destaques.Delete(Id);
        }

    }
}
