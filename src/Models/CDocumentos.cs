using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// A document attached to a part of an asset's record, as listed (without its content).
    /// </summary>
    public class CDocumentos
    {
        public int Pk_Documento { get; set; }
        public int Fk_Inventario { get; set; }
        public string SubParteInventario { get; set; }
        public string NomeDocumento { get; set; }

        public CDocumentos(I_Documento doc)
        {
            Pk_Documento = doc.Pk_Documento;
            Fk_Inventario = doc.Fk_Inventario;
            SubParteInventario = doc.SubParteInventario;
            NomeDocumento = doc.NomeDocumento;
        }
    }
}
