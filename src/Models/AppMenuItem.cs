using InovarMais.Core.Shared;

namespace Dradetix.Models
{
    /// <summary>
    /// A companion application in the menu: its id, name, address and icon.
    /// </summary>
    public class AppMenuItem
    {
        public AppItem App { get; set; }
        public string Nome { get; set; }
        public string Url { get; set; }
        public string Imagem { get; set; }

        public AppMenuItem()
        {
        }

        public AppMenuItem(AppItem app, string nome, string url, string imagem)
        {
            App = app;
            Nome = nome;
            Url = url;
            Imagem = imagem;
        }
    }
}
