using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// A named place and the manager responsible for it (NomeResponsavel only in the listing).
    /// </summary>
    public class CResLocal
    {
        public int Pk_Local { get; set; }
        public string NomeLocal { get; set; }
        public int Fk_Responsavel { get; set; }
        public string NomeResponsavel { get; set; }

        public CResLocal()
        {
        }

        public CResLocal(I_Local l)
        {
            Pk_Local = l.Pk_Local;
            NomeLocal = l.NomeLocal;
            Fk_Responsavel = l.Fk_Responsavel;
        }

        /// <summary>
        /// "" when the place can be saved, else the reason it cannot.
        /// </summary>
        public string RespostaErro()
        {
            if (string.IsNullOrWhiteSpace(NomeLocal))
                return "Indique o Nome do Local";
            return "";
        }
    }
}
