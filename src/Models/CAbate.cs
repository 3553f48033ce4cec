using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// Write-off code, copied as-is from the I_CodAbate entity.
    /// </summary>
    public class CAbate
    {
        public int Pk_CodAbate { get; set; }
        public string Codigo { get; set; }
        public string Designacao { get; set; }

        public CAbate(I_CodAbate o)
        {
            this.Pk_CodAbate = o.Pk_CodAbate;
            this.Codigo = o.Codigo;
            this.Designacao = o.Designacao;
        }
    }
}
