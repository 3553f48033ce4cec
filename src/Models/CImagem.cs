using InvDAL.DAL;

namespace Dradetix.Models
{
    /// <summary>
    /// An asset photo as the front end shows it; the bytes go out as base64.
    /// </summary>
    public class CImagem
    {
        public int Pk_Imagem { get; set; }
        public byte[] Imagem { get; set; }

        public CImagem(I_Imagem img)
        {
            Pk_Imagem = img.Pk_Imagem;
            Imagem = img.Imagem;
        }
    }
}
