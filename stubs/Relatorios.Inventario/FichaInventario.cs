// Stands in for the maker's report library Relatorios.Inventario (Telerik Reporting reports): the
// inventory sheet (ficha de inventário). The program only fills its data object (the sheet itself
// goes out as an Excel file); the renderer prints that data.
using InovarMais.Reporting.Renderizacao;

namespace Relatorios.Inventario
{
    public class FichaInventario : RelatorioBase
    {
        readonly Dados dados;

        public FichaInventario(Dados dados) { this.dados = dados; }

        public class Dados
        {
            public bool ABATE;
        }

        internal override Documento Conteudo()
        {
            var doc = new Documento("Ficha de Inventário");
            doc.NovaSeccao().Campo("Abate", SimNao(dados.ABATE));
            return doc;
        }
    }
}
