/*
 * Each constant's value equals its own name, so raw SQL can build table names from these
 * identifiers instead of repeating literals. Being const, the strings are compiled into every
 * assembly that uses them; changing one needs those callers rebuilt too.
 */
namespace InvDAL.DAL
{
    /// <summary>
    /// The inventory database's table names, as the generated DAL gave them (for raw SQL and "T.*").
    /// </summary>
    public static partial class Tables
    {
        public const string I_Actividade = "I_Actividade";
        public const string I_AnexoIntervencoes = "I_AnexoIntervencoes";
        public const string I_CentroCustos = "I_CentroCustos";
        public const string I_ClassificacaoInventario = "I_ClassificacaoInventario";
        public const string I_CodAbate = "I_CodAbate";
        public const string I_CodAlteracao = "I_CodAlteracao";
        public const string I_CodAquisicao = "I_CodAquisicao";
        public const string I_ConferenciasLog = "I_ConferenciasLog";
        public const string I_ConfigEtiquetas = "I_ConfigEtiquetas";
        public const string I_ConfigNotificacoes = "I_ConfigNotificacoes";
        public const string I_Configuracao = "I_Configuracao";
        public const string I_Destaques = "I_Destaques";
        public const string I_DetalhesOcorrencia = "I_DetalhesOcorrencia";
        public const string I_Documento = "I_Documento";
        /// <summary>
        /// Top of the location chain: I_Piso rows point here by FK_Edificio, and the building
        /// delete removes its rooms, then floors, then itself in that order.
        /// </summary>
        public const string I_Edificio = "I_Edificio";
        public const string I_Entidade = "I_Entidade";
        public const string I_Estado = "I_Estado";
        public const string I_Fornecedor = "I_Fornecedor";
        public const string I_IntervencoesInventario = "I_IntervencoesInventario";
        /// <summary>
        /// The asset table that the listings, location filters and the TemBens checks query.
        /// </summary>
        public const string I_Inventario = "I_Inventario";
        /// <summary>
        /// An asset counts as written off when one of its rows here has Fk_CodAbate &gt; 0; the
        /// location list both filters on and counts these.
        /// </summary>
        public const string I_InventarioAbate = "I_InventarioAbate";
        public const string I_InventarioAlteracao = "I_InventarioAlteracao";
        /// <summary>
        /// The acquisition filter matches an asset when a row here links it to the requested
        /// Fk_CodAquisicao.
        /// </summary>
        public const string I_InventarioAquisicao = "I_InventarioAquisicao";
        public const string I_Local = "I_Local";
        public const string I_ManutencaoInventario = "I_ManutencaoInventario";
        public const string I_OcorrEncaminhamento = "I_OcorrEncaminhamento";
        public const string I_Ocorrencia = "I_Ocorrencia";
        public const string I_OcorrenciaGestor = "I_OcorrenciaGestor";
        /// <summary>
        /// Floors link up by FK_Edificio and down to I_Sala by FK_Piso.
        /// </summary>
        public const string I_Piso = "I_Piso";
        public const string I_PlanoManutIntervencoes = "I_PlanoManutIntervencoes";
        public const string I_PlanoManutencao = "I_PlanoManutencao";
        public const string I_Responsavel = "I_Responsavel";
        public const string I_Sala = "I_Sala";
        public const string I_TarefasCorrArranque = "I_TarefasCorrArranque";
        public const string I_TipoDespesaAquisicao = "I_TipoDespesaAquisicao";
    }
}
