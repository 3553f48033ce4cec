namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>
        /// The first n characters of the text (all of it when shorter; "" for null).
        /// </summary>
        public static string StrLeft(string texto, int n)
        {
            if (texto == null)
                return "";
            return texto.Length <= n ? texto : texto.Substring(0, n);
        }
    }
}
