using System;

namespace Dradetix.Models
{
    /// <summary>
    /// A highlight (news item). TemData is false when the stored date is the "no date" marker.
    /// </summary>
    public class CDestaques
    {
        public int Id { get; set; }
        public string Titulo { get; set; }
        public string Conteudo { get; set; }
        public DateTime Data { get; set; }
        public bool Mostrar { get; set; }
        public bool TemData { get; set; }
    }
}
