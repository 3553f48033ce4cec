namespace InvDAL.DAL
{
    /// <summary>
    /// The photo store (the images database).
    /// </summary>
    public class ImagensService
    {
        /// <summary>The photo with that key; an empty one (no bytes) when there is none.</summary>
        public I_Imagem GetObjImagem(int pkImagem)
        {
            return new I_Imagem(pkImagem);
        }
    }
}
