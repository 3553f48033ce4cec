namespace Dradetix.Services
{
    public static partial class Utils
    {

        /// <summary>The last n characters (all of a shorter text; "" for null).</summary>
        public static string StrRight(string texto, int n)
        {
            if (string.IsNullOrEmpty(texto)) return "";
            return texto.Length <= n ? texto : texto.Substring(texto.Length - n);
        }

    }
}
