// Stands in for the maker's report library Relatorios.Inventario (Telerik Reporting reports): the
// identification sheet of movable assets (ficha de identificação de bens móveis), one sheet per
// asset. The renderer prints each field as a "label: value" line under the sheet's headings, and the
// photograph when there is one.
using System.Collections.Generic;
using InovarMais.Reporting.Renderizacao;

namespace Relatorios.Inventario
{
    public class FichaIdMoveis : RelatorioBase
    {
        readonly List<Dados> dados;

        public FichaIdMoveis(Dados dados) { this.dados = new List<Dados> { dados }; }

        /// <summary>One sheet per asset, in one document.</summary>
        public FichaIdMoveis(List<Dados> dados) { this.dados = dados; }

        public class Dados
        {
            public string Ministerio;
            public string SecretariaEstado;
            public string Organismo;
            public string Capitulo;
            public string Divisao;
            public string SDivisao;
            public string IDENTIFICACAOENTIDADE_Proprietaria;
            public string IDENTIFICACAOBEM_DesignacaoReferenciaBem;
            public string IDENTIFICACAOBEM_ClassificacaoBem;
            public string IDENTIFICACAOBEM_ClassificacaoBem_ClasseTipoSBEMAtividNumInventario;
            public string IDENTIFICACAOBEM_Localizacao_edificioPisoSalaServico;
            public string IDENTIFICACAOBEM_TipoAquisicao;
            public string IDENTIFICACAOBEM_DataAquisicao;
            public string IDENTIFICACAOBEM_EntidadeFornecedora;
            public string IDENTIFICACAOBEM_NumFatura;
            public string IDENTIFICACAOBEM_RequisicaoOficial;
            public string IDENTIFICACAOBEM_RequisicaoOficial_Livro;
            public string IDENTIFICACAOBEM_DataEntradaFuncionamento;
            public string IDENTIFICACAOBEM_VidaUtilEstimada;
            public string IDENTIFICACAOBEM_TaxaAmortizacao;
            public string DESCRICAO_Referencia1Marca;
            public string DESCRICAO_Referencia2Modelo;
            public string DESCRICAO_Referencia3Cor;
            public string DESCRICAO_Comprimento;
            public string DESCRICAO_Largura;
            public string DESCRICAO_Altura;
            public string VALORIZACAOREGISTO_Aquisicao;
            public string VALORIZACAOREGISTO_Producao;
            public string VALORIZACAOREGISTO_JustoValor;
            public string VALORIZACAOREGISTO_DespesasCompraIncluidas;
            public string VALORIZACAOREGISTO_ValorTotal;
            public string VALORIZACAOREGISTO_NumRendas;
            public string VALORIZACAOREGISTO_ValorRendas;
            public string VALORIZACAOREGISTO_Inicio;
            public string VALORIZACAOREGISTO_Termo;
            public string VALORIZACAOREGISTO_ValorResidual;
            public string VALORIZACAOREGISTO_OpcaoCompra;
            public string VALORIZACAOREGISTO_EconomicaOrcamental;
            public string VALORIZACAOREGISTO_Patrimonial;
            public string VALORIZACAOREGISTO_Funcional;
            public string VALORIZACAOREGISTO_AmortizacaoAnual;
            public string VALORIZACAOREGISTO_AlteracoesPatrimoniais;
            public string VALORIZACAOREGISTO_AlteracoesPatrimoniais_TipoValorVidaUtilMesAnoValorAtual;
            public string OUTROSELEMENTOS_contratosAssistencia;
            public string OUTROSELEMENTOS_ConservacaoReparacoesRelevantes;
            public string NOTASADICIONAIS;
            public string ABATE_tipoAbate;
            public string ABATE_receitaCobrada;
            public string ABATE_classificacaoReceita;
            public string ABATE_classificacaoReceita_dataLancamento;
            public string OBSERVACOESESPECIAIS;
            public byte[] OBSERVACOESESPECIAIS_fotografia;
            public string AFETACAO_funcionario;
            public string AFETACAO_centroCustos;
            public string CONTROLOPATRIMONIAL_DataUltimoControlo;
        }

        internal override Documento Conteudo()
        {
            var doc = new Documento("Ficha de Identificação de Bens Móveis");
            foreach (var d in dados ?? new List<Dados>())
            {
                doc.NovaSeccao()
                    .Campo("Ministério", d.Ministerio)
                    .Campo("Secretaria de Estado", d.SecretariaEstado)
                    .Campo("Organismo", d.Organismo)
                    .Campo("Capítulo", d.Capitulo)
                    .Campo("Divisão", d.Divisao)
                    .Campo("Subdivisão", d.SDivisao)
                    .Subtitulo("Identificação da entidade")
                    .Campo("Proprietária", d.IDENTIFICACAOENTIDADE_Proprietaria)
                    .Subtitulo("Identificação do bem")
                    .Campo("Designação / referência do bem", d.IDENTIFICACAOBEM_DesignacaoReferenciaBem)
                    .Campo("Classificação do bem", d.IDENTIFICACAOBEM_ClassificacaoBem)
                    .Campo("Classe - tipo - bem - atividade - n.º inventário", d.IDENTIFICACAOBEM_ClassificacaoBem_ClasseTipoSBEMAtividNumInventario)
                    .Campo("Localização (edifício - piso - sala)", d.IDENTIFICACAOBEM_Localizacao_edificioPisoSalaServico)
                    .Campo("Tipo de aquisição", d.IDENTIFICACAOBEM_TipoAquisicao)
                    .Campo("Data de aquisição", d.IDENTIFICACAOBEM_DataAquisicao)
                    .Campo("Entidade fornecedora", d.IDENTIFICACAOBEM_EntidadeFornecedora)
                    .Campo("N.º da fatura", d.IDENTIFICACAOBEM_NumFatura)
                    .Campo("Requisição oficial", d.IDENTIFICACAOBEM_RequisicaoOficial)
                    .Campo("Requisição oficial (livro)", d.IDENTIFICACAOBEM_RequisicaoOficial_Livro)
                    .Campo("Data de entrada em funcionamento", d.IDENTIFICACAOBEM_DataEntradaFuncionamento)
                    .Campo("Vida útil estimada", d.IDENTIFICACAOBEM_VidaUtilEstimada)
                    .Campo("Taxa de amortização", d.IDENTIFICACAOBEM_TaxaAmortizacao)
                    .Subtitulo("Descrição")
                    .Campo("Referência 1 (marca)", d.DESCRICAO_Referencia1Marca)
                    .Campo("Referência 2 (modelo)", d.DESCRICAO_Referencia2Modelo)
                    .Campo("Referência 3 (cor)", d.DESCRICAO_Referencia3Cor)
                    .Campo("Comprimento", d.DESCRICAO_Comprimento)
                    .Campo("Largura", d.DESCRICAO_Largura)
                    .Campo("Altura", d.DESCRICAO_Altura)
                    .Subtitulo("Valorização e registo")
                    .Campo("Aquisição", d.VALORIZACAOREGISTO_Aquisicao)
                    .Campo("Produção", d.VALORIZACAOREGISTO_Producao)
                    .Campo("Justo valor", d.VALORIZACAOREGISTO_JustoValor)
                    .Campo("Despesas de compra incluídas", d.VALORIZACAOREGISTO_DespesasCompraIncluidas)
                    .Campo("Valor total", d.VALORIZACAOREGISTO_ValorTotal)
                    .Campo("N.º de rendas", d.VALORIZACAOREGISTO_NumRendas)
                    .Campo("Valor das rendas", d.VALORIZACAOREGISTO_ValorRendas)
                    .Campo("Início", d.VALORIZACAOREGISTO_Inicio)
                    .Campo("Termo", d.VALORIZACAOREGISTO_Termo)
                    .Campo("Valor residual", d.VALORIZACAOREGISTO_ValorResidual)
                    .Campo("Opção de compra", d.VALORIZACAOREGISTO_OpcaoCompra)
                    .Campo("Classificação económica / orçamental", d.VALORIZACAOREGISTO_EconomicaOrcamental)
                    .Campo("Classificação patrimonial", d.VALORIZACAOREGISTO_Patrimonial)
                    .Campo("Classificação funcional", d.VALORIZACAOREGISTO_Funcional)
                    .Campo("Amortização anual", d.VALORIZACAOREGISTO_AmortizacaoAnual)
                    .Campo("Alterações patrimoniais (datas)", d.VALORIZACAOREGISTO_AlteracoesPatrimoniais)
                    .Campo("Alterações patrimoniais (tipo-valor-vida útil-valor atual)", d.VALORIZACAOREGISTO_AlteracoesPatrimoniais_TipoValorVidaUtilMesAnoValorAtual)
                    .Subtitulo("Outros elementos")
                    .Campo("Contratos de assistência", d.OUTROSELEMENTOS_contratosAssistencia)
                    .Campo("Conservação e reparações relevantes", d.OUTROSELEMENTOS_ConservacaoReparacoesRelevantes)
                    .Campo("Notas adicionais", d.NOTASADICIONAIS)
                    .Subtitulo("Abate")
                    .Campo("Tipo de abate", d.ABATE_tipoAbate)
                    .Campo("Receita cobrada", d.ABATE_receitaCobrada)
                    .Campo("Classificação da receita", d.ABATE_classificacaoReceita)
                    .Campo("Data de lançamento", d.ABATE_classificacaoReceita_dataLancamento)
                    .Subtitulo("Afetação")
                    .Campo("Funcionário", d.AFETACAO_funcionario)
                    .Campo("Centro de custos", d.AFETACAO_centroCustos)
                    .Subtitulo("Controlo patrimonial")
                    .Campo("Data do último controlo", d.CONTROLOPATRIMONIAL_DataUltimoControlo)
                    .Subtitulo("Observações especiais")
                    .Campo("", d.OBSERVACOESESPECIAIS)
                    .Imagem(d.OBSERVACOESESPECIAIS_fotografia);
            }
            return doc;
        }
    }
}
