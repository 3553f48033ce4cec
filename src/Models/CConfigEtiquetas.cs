namespace Dradetix.Models
{
    /// <summary>
    /// The label layout (sizes in mm, text in pt) and the logo, as printed last. The location is
    /// shown when either of the two flags the front end sends for it is on.
    /// </summary>
    public class CConfigEtiquetas
    {
        public int Id { get; set; }
        public double Altura { get; set; }
        public int NColunas { get; set; }
        public double MargemEsquerda { get; set; }
        public double MargemDireita { get; set; }
        public double MargemSuperior { get; set; }
        public double MargemInferior { get; set; }
        public bool LegendaNoCodigo { get; set; }
        public double LarguraPagina_mm { get; set; }
        public double EspacamentoVertical { get; set; }
        public bool Todos { get; set; }
        public bool MostrarLocal { get; set; }
        public double TamanhoTexto_pt { get; set; }
        public byte[] Logotipo { get; set; }
        public double EspacamentoHorizontal { get; set; }

        public CConfigEtiquetas(int id, double altura, int nColunas, double ml, double mr, double mt, double mb, bool legendaNoCodigo,
            double larguraPagina_mm, double espacamentoVertical, bool todos, bool mostrarLocal, double tamanhoTexto_pt, byte[] logotipo,
            double espacamentoHorizontal, bool mostrarLocalNaEtiqueta)
        {
            Id = id;
            Altura = altura;
            NColunas = nColunas;
            MargemEsquerda = ml;
            MargemDireita = mr;
            MargemSuperior = mt;
            MargemInferior = mb;
            LegendaNoCodigo = legendaNoCodigo;
            LarguraPagina_mm = larguraPagina_mm;
            EspacamentoVertical = espacamentoVertical;
            Todos = todos;
            MostrarLocal = mostrarLocal || mostrarLocalNaEtiqueta;
            TamanhoTexto_pt = tamanhoTexto_pt;
            Logotipo = logotipo;
            EspacamentoHorizontal = espacamentoHorizontal;
        }
    }
}
