using InvDAL.DAL;
using System;

namespace Dradetix.Models
{
    /// <summary>
    /// The school year in use: it starts on 1 September and ends on 31 August. AnoLetivo is the
    /// year it starts in, from the configuration, or from today's date when none is set.
    /// </summary>
    public class DefinicoesAnoLetivo
    {
        public const int MES_INICIO = 9;

        public int AnoLetivo { get; set; }
        public int MesInicio { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        public string Descricao { get; set; }

        public static DefinicoesAnoLetivo getDefinicoes()
        {
            var conf = new InventarioService().CarregaConfiguracoes();
            int ano = conf != null && conf.AnoLetivo > 0 ? conf.AnoLetivo
                : (DateTime.Today.Month >= MES_INICIO ? DateTime.Today.Year : DateTime.Today.Year - 1);
            var inicio = new DateTime(ano, MES_INICIO, 1);
            return new DefinicoesAnoLetivo
            {
                AnoLetivo = ano,
                MesInicio = MES_INICIO,
                DataInicio = inicio,
                DataFim = inicio.AddYears(1).AddDays(-1),
                Descricao = ano + "/" + (ano + 1)
            };
        }
    }
}
