namespace Dradetix.Models
{
    /// <summary>
    /// One asset's depreciation on one cost centre for a month, in short names for the accounting
    /// program: amounts of the previous years (AmAnoAnt), of the year up to the previous month
    /// (AmMesAnt) and of the month (AmMesCorr), already weighted by the centre's share (Perc).
    /// </summary>
    public class AmortCentroCustosSimplificado
    {
        public double Valor { get; set; }
        public int IdInv { get; set; }
        public string Cl6 { get; set; }
        public string Cl42 { get; set; }
        public string Cl48 { get; set; }
        public double AmAnoAnt { get; set; }
        public double AmMesAnt { get; set; }
        public double AmMesCorr { get; set; }
        public string CN1 { get; set; }
        public string CN2 { get; set; }
        public string CN3 { get; set; }
        public string CN4 { get; set; }
        public string CN5 { get; set; }
        public string Desc { get; set; }
        public int NInv { get; set; }
        public double Perc { get; set; }
        public int IdEscola { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }
        public int AnoLetivo { get; set; }
        public string ContaSNC { get; set; }

        public AmortCentroCustosSimplificado(double Valor, int IdInv, string Cl6, string Cl42, string Cl48, double AmAnoAnt,
            double AmMesAnt, double AmMesCorr, string CN1, string CN2, string CN3, string CN4, string CN5, string Desc, int NInv,
            double Perc, int IdEscola, int Ano, int Mes, int AnoLetivo, string ContaSNC)
        {
            this.Valor = Valor;
            this.IdInv = IdInv;
            this.Cl6 = Cl6;
            this.Cl42 = Cl42;
            this.Cl48 = Cl48;
            this.AmAnoAnt = AmAnoAnt;
            this.AmMesAnt = AmMesAnt;
            this.AmMesCorr = AmMesCorr;
            this.CN1 = CN1;
            this.CN2 = CN2;
            this.CN3 = CN3;
            this.CN4 = CN4;
            this.CN5 = CN5;
            this.Desc = Desc;
            this.NInv = NInv;
            this.Perc = Perc;
            this.IdEscola = IdEscola;
            this.Ano = Ano;
            this.Mes = Mes;
            this.AnoLetivo = AnoLetivo;
            this.ContaSNC = ContaSNC;
        }
    }
}
