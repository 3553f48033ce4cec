namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>The classification with that key (an empty one when there is none).</summary>
        public I_ClassificacaoInventario CarregaClassificacaoInventario(int id)
        {
            return CarregaClassificacao(id);
        }

        /// <summary>The activity with that key (an empty one when there is none).</summary>
        public I_Actividade CarregaActividade(int id)
        {
            return new I_Actividade(id);
        }

        /// <summary>The name of the acquisition code with that key ("" when there is none).</summary>
        public string DevolveNomeAquisicao(int id)
        {
            return new I_CodAquisicao(id).Designacao ?? "";
        }

        /// <summary>The supplier's name ("" when there is none).</summary>
        public string DevolveNomeFornecedor(int id)
        {
            return new I_Fornecedor(id).Nome ?? "";
        }

        /// <summary>The name of the disposal code with that key ("" when there is none).</summary>
        public string DevolveNomeAbate(int id)
        {
            return new I_CodAbate(id).Designacao ?? "";
        }
    }
}
