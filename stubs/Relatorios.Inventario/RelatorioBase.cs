// Stands in for the maker's report library Relatorios.Inventario (Telerik Reporting reports): what
// every report shares. A report is built from its data object and gives its content to the plain
// renderer of InovarMais.Reporting (ToPDF, ToWord2007); it keeps no state but that data, so reports
// can be built and rendered in parallel.
using System.Globalization;
using InovarMais.Reporting.Renderizacao;

namespace Relatorios.Inventario
{
    public abstract class RelatorioBase
    {
        internal abstract Documento Conteudo();

        static readonly CultureInfo Pt = CultureInfo.GetCultureInfo("pt-PT");

        /// <summary>An amount with two decimals, in Portuguese notation ("1 234,50").</summary>
        internal static string Valor(double v)
        {
            return v.ToString("#,##0.00", Pt);
        }

        internal static string SimNao(bool b)
        {
            return b ? "Sim" : "Não";
        }
    }
}
