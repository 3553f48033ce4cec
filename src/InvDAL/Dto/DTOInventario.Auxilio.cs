/*
 * Extra descriptive fields of an asset, split into a second part of the same DTO.
 * ParaDTOInventario and the location listing set none of them, so there they stay null, 0 or 0.0.
 */
namespace InvDAL.Dto
{
    /// <summary>
    /// The fields that make two assets identical (the maintenance tools count and redate them).
    /// </summary>
    public partial class DTOInventario
    {
        public string Classificacao { get; set; }
        /// <summary>
        /// Height, length and width are plain doubles with no unit stated.
        /// </summary>
        public double Altura { get; set; }
        public double Comprimento { get; set; }
        public double Largura { get; set; }
        public string Ceconomica { get; set; }
        public string Cfuncional { get; set; }
        public string Cpatrimonial { get; set; }
        public string Cor { get; set; }
        public string Modelo { get; set; }
        public string RefMarca { get; set; }
        public string Observacao { get; set; }
        public string NumRequisicaoOficial { get; set; }
        public string NumFactura { get; set; }
        /// <summary>
        /// These foreign keys are 0 when unset, the same convention the location keys use.
        /// </summary>
        public int Fk_Actividade { get; set; }
        public int Fk_ClassificacaoInventario { get; set; }
        public int Fk_Fornecedor { get; set; }
    }
}
