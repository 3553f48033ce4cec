using InvDAL.Dto;

namespace Dradetix.Models
{
    /// <summary>
    /// One asset of a room's stock check: where it is, whether it was confirmed and whether an
    /// error was logged for it.
    /// </summary>
    public class CLinhaConferencia
    {
        public int AnoCivil { get; set; }
        public int FK_Entidade { get; set; }
        public int FK_Edificio { get; set; }
        public int FK_Piso { get; set; }
        public int FK_Sala { get; set; }
        public int NumInventario { get; set; }
        public string NomeBem { get; set; }
        public bool Conferido { get; set; }
        public bool ExisteErro { get; set; }
        public int FkLog { get; set; }
        public string CaminhoLocalCompleto { get; set; }

        /// <summary>"Entity - Building - Floor - Room", leaving out the parts that are empty.</summary>
        public void SetCaminhoLocalCompleto(string edificio, string piso, string sala, string entidade)
        {
            CaminhoLocalCompleto = DTOInventario.ControiNomeLocalizacao(entidade, edificio, piso, sala);
        }

        /// <summary>The entry kept in the check log's list of verified assets.</summary>
        public CVerificadosConf ToVerficados()
        {
            return new CVerificadosConf { NumInv = NumInventario, Conf = Conferido, Desc = NomeBem };
        }
    }

    /// <summary>An asset of the check log: its number, whether it was confirmed, its name.</summary>
    public class CVerificadosConf
    {
        public int NumInv { get; set; }
        public bool Conf { get; set; }
        public string Desc { get; set; }
    }
}
