// Stands in for the accounting program's data layer (ContabilidadeDAL.DALDTOs): an economic
// classification (code Val1.Val2.Val3[.Val4.Val5]) as it is saved for an economic year.
namespace ContabilidadeDAL.DALDTOs
{
    public class DTOClassificacaoEconomica
    {
        public int _IdClassificacao;
        public string _Val1;
        public string _Val2;
        public string _Val3;
        public string _Valor;
        public string _Val4;
        public string _Val5;
        public string _Descricao;
        public string _Observacoes;
        public bool _Ativa;
        public bool _Apagada;

        public DTOClassificacaoEconomica(int idClassificacao, string val1, string val2, string val3, string valor, string val4,
            string val5, string descricao, string observacoes, bool ativa, bool apagada)
        {
            _IdClassificacao = idClassificacao;
            _Val1 = val1;
            _Val2 = val2;
            _Val3 = val3;
            _Valor = valor;
            _Val4 = val4;
            _Val5 = val5;
            _Descricao = descricao;
            _Observacoes = observacoes;
            _Ativa = ativa;
            _Apagada = apagada;
        }
    }
}
