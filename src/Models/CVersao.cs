/*
 * Plain holder of a version text, company name and title.
 */
namespace Dradetix.Models
{
    public class CVersao
    {
        public string Versao { get; set; }
        public string Company { get; set; }
        public string Titulo { get; set; }
    }
}
