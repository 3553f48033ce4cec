// Stands in for the accounting program's data layer (ContabilidadeDAL.DALDTOs): the data objects
// its services hand to Dradetix, with only the members Dradetix uses.
using System;
using System.Collections.Generic;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>The ledger table of an economic year and the prefix of its column names.</summary>
    public class TabMLancPoc
    {
        public string _NomeTabela;
        public string _NomeTabelaPCampos;

        public TabMLancPoc(string nomeTabela, string prefixoCampos)
        {
            _NomeTabela = nomeTabela;
            _NomeTabelaPCampos = prefixoCampos;
        }
    }

    /// <summary>One ledger entry.</summary>
    public class DTOLancamentoContaPOC
    {
        public int _PK_LancamentoPOC;
        public int _AnulacaoDePK_LancamentoPOC;
        public string _ContaPOC = "";
        public int _FKAmortizacoes;
        public int _FkAbateBens;
        public DateTime _DataLancamento;
        public double _ValorDebito;
        public double _ValorCredito;
    }

    /// <summary>An account of the SNC chart of a year, as the inventory reads it.</summary>
    public class DTOPlanoSNCInventario
    {
        public string _CodigoConta = "";
        public string _DescricaoConta = "";
        public bool _ContaAtiva;
        public string _Classificacao = "";
        public string _ClassificacaoAA = "";
        public string _FonteFinanc = "";
        public string _Actividade = "";
        public double _VidaUtil;
        public string _TipoContaReceitaDespesa = "";
        public string _RubricaBCL1 = "";
        public string _RubricaBCL2 = "";
        public bool _RubricaNegativa;
        public bool ContaBaseGerar;
    }

    /// <summary>A commitment that buys assets, with its asset lines.</summary>
    public class DTOCompromissoInventario
    {
        public int PK_CompromissosInventario { get; set; }
        public bool EncargoDoSASE { get; set; }
        public DateTime DataRDF { get; set; }
        public string NifFornecedor { get; set; }
        public string NomeFornecedor { get; set; }
        public string ClEconomica { get; set; }
        public string Atividade { get; set; }
        public List<Patrimonio> LstPatrimonio { get; set; }

        public DTOCompromissoInventario()
        {
            NifFornecedor = "";
            NomeFornecedor = "";
            ClEconomica = "";
            Atividade = "";
            LstPatrimonio = new List<Patrimonio>();
        }

        /// <summary>One asset line of the commitment.</summary>
        public class Patrimonio
        {
            public int FK_CompromissosInventario { get; set; }
            public int FK_EncargoProduto { get; set; }
            public int NumInv { get; set; }
            public string ClPatrimonial { get; set; }
            public int FkInv { get; set; }
            public string NomeProduto { get; set; }
            public double PrecoSIva { get; set; }
            public int Qt { get; set; }
            public double ValorIva { get; set; }

            public Patrimonio(int fkCompromisso, int fkEncargoProduto, int numInv, string clPatrimonial, int fkInv, string nomeProduto,
                double precoSIva, int qt, double valorIva)
            {
                FK_CompromissosInventario = fkCompromisso;
                FK_EncargoProduto = fkEncargoProduto;
                NumInv = numInv;
                ClPatrimonial = clPatrimonial ?? "";
                FkInv = fkInv;
                NomeProduto = nomeProduto ?? "";
                PrecoSIva = precoSIva;
                Qt = qt;
                ValorIva = valorIva;
            }
        }
    }

    /// <summary>A level-5 account of the analytic (cost) plan with its parents' codes and names.</summary>
    public class DTODadosAnalitica
    {
        public string CodNivel1 { get; set; }
        public string CodNivel2 { get; set; }
        public string CodNivel3 { get; set; }
        public string CodNivel4 { get; set; }
        public string CodNivel5 { get; set; }
        public string Nivel1 { get; set; }
        public string Nivel2 { get; set; }
        public string Nivel3 { get; set; }
        public string Nivel4 { get; set; }
        public string Nivel5 { get; set; }
        public string ContaRefletida { get; set; }
        public string TipoEnsino { get; set; }
        public int IdEscola { get; set; }
        public int IdNivel { get; set; }
    }

    /// <summary>One line of a trial balance.</summary>
    public class DTOBalancetePOC
    {
        public int PK_BalancetePOCValor { get; set; }
        public string ContaPOC { get; set; }
        public string Descricao { get; set; }
        public double AnoAnteriorDebito { get; set; }
        public double AnoAnteriorCredito { get; set; }
        public double AcumuladoDebito { get; set; }
        public double AcumuladoCredito { get; set; }
        public double SaldoAnteriorDebito { get; set; }
        public double SaldoAnteriorCredito { get; set; }
        public double AtualDebito { get; set; }
        public double AtualCredito { get; set; }
        public double SaldoDebito { get; set; }
        public double SaldoCredito { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsAllowZero { get; set; }

        public DTOBalancetePOC(int pk, string contaPOC, string descricao, double anoAnteriorDebito, double anoAnteriorCredito,
            double acumuladoDebito, double acumuladoCredito, double saldoAnteriorDebito, double saldoAnteriorCredito,
            double atualDebito, double atualCredito, double saldoDebito, double saldoCredito, bool isReadOnly, bool isAllowZero)
        {
            PK_BalancetePOCValor = pk;
            ContaPOC = contaPOC;
            Descricao = descricao;
            AnoAnteriorDebito = anoAnteriorDebito;
            AnoAnteriorCredito = anoAnteriorCredito;
            AcumuladoDebito = acumuladoDebito;
            AcumuladoCredito = acumuladoCredito;
            SaldoAnteriorDebito = saldoAnteriorDebito;
            SaldoAnteriorCredito = saldoAnteriorCredito;
            AtualDebito = atualDebito;
            AtualCredito = atualCredito;
            SaldoDebito = saldoDebito;
            SaldoCredito = saldoCredito;
            IsReadOnly = isReadOnly;
            IsAllowZero = isAllowZero;
        }
    }

    /// <summary>An account of the analytic (cost) plan, as it is saved.</summary>
    public class DTOPlanoAnalitico
    {
        public int Pk_Conta { get; set; }
        public string Conta { get; set; }
        public string Nivel1 { get; set; }
        public string Nivel2 { get; set; }
        public string Nivel3 { get; set; }
        public string Nivel4 { get; set; }
        public string Nivel5 { get; set; }
        public TipoConta Tipo { get; set; }
        public bool Ativa { get; set; }
        public int Camada { get; set; }
        public bool Editavel { get; set; }
        public bool Apagada { get; set; }
        public string ContaRefletida { get; set; }

        public DTOPlanoAnalitico(int pk, string conta, string nivel1, string nivel2, string nivel3, string nivel4, string nivel5,
            TipoConta tipo, bool ativa, int camada, bool editavel, bool apagada, string contaRefletida)
        {
            Pk_Conta = pk;
            Conta = conta;
            Nivel1 = nivel1;
            Nivel2 = nivel2;
            Nivel3 = nivel3;
            Nivel4 = nivel4;
            Nivel5 = nivel5;
            Tipo = tipo;
            Ativa = ativa;
            Camada = camada;
            Editavel = editavel;
            Apagada = apagada;
            ContaRefletida = contaRefletida;
        }

        /// <summary>What an account of the plan records costs of.</summary>
        public class TipoConta
        {
            public ContabilidadeAnaliticaService.TipoCusto TipoCusto { get; set; }
            public ContabilidadeAnaliticaService.TipoEnsino TipoEnsino { get; set; }
            public List<DTORelacaoTurmasDisciplinas> Turmas { get; set; }
            public int IdNivel { get; set; }
            public int IdCurso { get; set; }
            public int IdAno { get; set; }
            public List<DTOAseContaSetor.DadosEscolaAlunos> Alunos { get; set; }

            public TipoConta(ContabilidadeAnaliticaService.TipoCusto tipoCusto, ContabilidadeAnaliticaService.TipoEnsino tipoEnsino,
                List<DTORelacaoTurmasDisciplinas> turmas, int idNivel, int idCurso, int idAno, List<DTOAseContaSetor.DadosEscolaAlunos> alunos)
            {
                TipoCusto = tipoCusto;
                TipoEnsino = tipoEnsino;
                Turmas = turmas;
                IdNivel = idNivel;
                IdCurso = idCurso;
                IdAno = idAno;
                Alunos = alunos;
            }
        }
    }

    /// <summary>A class and subject an analytic account is tied to.</summary>
    public class DTORelacaoTurmasDisciplinas
    {
        public int IdTurma { get; set; }
        public int IdDisciplina { get; set; }
    }

    /// <summary>The school social services' sector accounts.</summary>
    public class DTOAseContaSetor
    {
        /// <summary>A school and its number of pupils.</summary>
        public class DadosEscolaAlunos
        {
            public int IdEscola { get; set; }
            public int NumAlunos { get; set; }
        }
    }
}
