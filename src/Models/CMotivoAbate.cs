/*
 * Pairs a write-off reason key with its description text.
 */
namespace Dradetix.Models
{
    public class CMotivoAbate
    {
        public int Pk_MotivoAbate { get; set; }
        public string Descricao { get; set; }

        /// <summary>
        /// Descricao starts empty rather than null.
        /// </summary>
        public CMotivoAbate()
        {
            this.Descricao = "";
        }

        public CMotivoAbate(int Id, string Descricao)
        {
            this.Pk_MotivoAbate = Id;
            this.Descricao = Descricao;
        }
    }
}
