// Stands in for the accounting program's data layer (ContabilidadeDAL.DALDTOs): an account of a
// chart of accounts, as its services hand it out and take it in.
namespace ContabilidadeDAL.DALDTOs
{
    public class DTOContas
    {
        public int _IdConta;
        public string _CodigoConta;
        public string _DescricaoConta;
        public bool _ContaAtiva;
        public bool _ContaApagada;
        public string _Classificacao;
        public string _ClassificacaoAA;
        public string _FonteFinanc;
        public string _Actividade;
        public double _VidaUtil;
        public string _TipoContaReceitaDespesa;
        public string _RubricaBCL1;
        public string _RubricaBCL2;
        public bool _RubricaNegativa;
        public string _Observacoes;
        public bool ContaBaseGerar;

        public DTOContas(int idConta, string codigoConta, string descricaoConta, bool contaAtiva, bool contaApagada,
            string classificacao, string classificacaoAA, string fonteFinanc, string actividade, double vidaUtil,
            string tipoContaReceitaDespesa, string rubricaBCL1, string rubricaBCL2, bool rubricaNegativa, string observacoes,
            bool contaBaseGerar)
        {
            _IdConta = idConta;
            _CodigoConta = codigoConta;
            _DescricaoConta = descricaoConta;
            _ContaAtiva = contaAtiva;
            _ContaApagada = contaApagada;
            _Classificacao = classificacao;
            _ClassificacaoAA = classificacaoAA;
            _FonteFinanc = fonteFinanc;
            _Actividade = actividade;
            _VidaUtil = vidaUtil;
            _TipoContaReceitaDespesa = tipoContaReceitaDespesa;
            _RubricaBCL1 = rubricaBCL1;
            _RubricaBCL2 = rubricaBCL2;
            _RubricaNegativa = rubricaNegativa;
            _Observacoes = observacoes;
            ContaBaseGerar = contaBaseGerar;
        }
    }
}
