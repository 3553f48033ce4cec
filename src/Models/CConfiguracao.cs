using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// The school's configuration as the front end reads and saves it.
    /// </summary>
    public class CConfiguracao
    {
        public int Pk_Configuaracao { get; set; }
        public string NomeEscola { get; set; }
        public string CodEscola { get; set; }
        public string Director { get; set; }
        public string CoordenadorTecnico { get; set; }
        public double Indice100 { get; set; }
        public int Fk_Ano { get; set; }
        public string Morada { get; set; }
        public string Telefone { get; set; }
        public string FAX { get; set; }
        public string EMail { get; set; }
        public string EndPointContab { get; set; }
        public int AnoLetivo { get; set; }
        public string NIF { get; set; }
        public string Co1 { get; set; }
        public string Co2 { get; set; }
        public string Co3 { get; set; }
        public string Co4 { get; set; }
        public string Co5 { get; set; }

        public CConfiguracao()
        {
        }

        public CConfiguracao(I_Configuracao c)
        {
            if (c == null)
                return;
            Pk_Configuaracao = c.Pk_Configuracao;
            NomeEscola = c.NomeEscola;
            CodEscola = c.CodEscola;
            Director = c.Director;
            CoordenadorTecnico = c.CoordenadorTecnico;
            Indice100 = c.Indice100;
            Fk_Ano = c.Fk_Ano;
            Morada = c.Morada;
            Telefone = c.Telefone;
            FAX = c.Fax;
            EMail = c.EMail;
            EndPointContab = c.EndPointContab;
            AnoLetivo = c.AnoLetivo;
            NIF = c.NIF;
            Co1 = c.CO1;
            Co2 = c.CO2;
            Co3 = c.CO3;
            Co4 = c.CO4;
            Co5 = c.CO5;
        }

        /// <summary>
        /// "" when the configuration can be saved, else the reason it cannot.
        /// </summary>
        public string RespostaErro()
        {
            if (Pk_Configuaracao <= 0)
                return "Configuração inválida";
            if (string.IsNullOrWhiteSpace(NomeEscola))
                return "Indique o Nome da Escola";
            if (!string.IsNullOrEmpty(NIF) && (NIF.Length != 9 || !long.TryParse(NIF, out long n)))
                return "NIF inválido";
            return "";
        }
    }
}
