-- Tables of the inventory database (BdItem.InventarioBd) that the program's table classes
-- (InvDAL.DAL) and its raw SQL use: only the columns the code names. Applied by BDsUpdater on
-- every start, after 001; each statement leaves what is already there as it is, so applying it
-- twice changes nothing. Flags (SQL Server bit) are smallint 0/1.

-- The asset register: one row per asset (inventory number, classification, location, supplier, responsible).
CREATE TABLE IF NOT EXISTS I_Inventario (
    Pk_Inventario serial PRIMARY KEY,
    NumInventario int,
    Nome varchar(255),
    Designacao varchar(255),
    Observacao text,
    Data timestamp,
    Comprimento float8,
    Largura float8,
    Altura float8,
    Cor varchar(100),
    Modelo varchar(255),
    RefMarca varchar(255),
    NSerie varchar(255),
    NumRequisicaoOficial varchar(100),
    NumFactura varchar(100),
    RDF varchar(100),
    Fk_Local int,
    Fk_Actividade int,
    Fk_Entidade int,
    FK_Edificio int,
    FK_Piso int,
    FK_Sala int,
    FK_Imagem int,
    Fk_Fornecedor int,
    Fk_Responsavel int,
    Fk_ClassificacaoInventario int,
    ClassificacaoFuncional varchar(100),
    ClassificacaoEconomica varchar(100),
    ClassificacaoPatrimonial varchar(100),
    ContaSNC varchar(50),
    OutroNumInventario varchar(100),
    OutrosElementos text,
    NotasAdicionais text,
    DataAmortizTotal timestamp,
    CreatedOn timestamp,
    ModifiedOn timestamp
);

-- How an asset was acquired: code, expense type, value and contract terms (one row per asset).
CREATE TABLE IF NOT EXISTS I_InventarioAquisicao (
    Pk_InventarioAquisicao serial PRIMARY KEY,
    Fk_Inventario int,
    Fk_CodAquisicao int,
    Fk_TipoDespesaAquisicao int,
    Valor float8,
    ValorContrato float8,
    NumeroRendas int,
    DataInicio timestamp,
    DataTermo timestamp,
    ValorRenda float8,
    ValorResidual float8,
    OpcaoCompra smallint DEFAULT 0
);

-- An asset's write-off (disposal): code, date, revenue and reason (one row per asset).
CREATE TABLE IF NOT EXISTS I_InventarioAbate (
    Pk_InventarioAbate serial PRIMARY KEY,
    Fk_Inventario int,
    Fk_CodAbate int,
    Data timestamp,
    Receita float8,
    ClassificacaoReceita varchar(100),
    Fk_MotivoAbate int
);

-- A change of an asset's value (increase or decrease) with its new useful life and rate.
CREATE TABLE IF NOT EXISTS I_InventarioAlteracao (
    Pk_InventarioAlteracao serial PRIMARY KEY,
    Fk_Inventario int,
    Fk_CodAlteracao int,
    Data timestamp,
    ValorAlteracao float8,
    VidaUtil int,
    TaxaAmortisacao float8
);

-- Acquisition codes ('01'…'09').
CREATE TABLE IF NOT EXISTS I_CodAquisicao (
    Pk_CodAquisicao serial PRIMARY KEY,
    Codigo varchar(10),
    Designacao varchar(255)
);

-- Write-off codes ('01'…'08').
CREATE TABLE IF NOT EXISTS I_CodAbate (
    Pk_CodAbate serial PRIMARY KEY,
    Codigo varchar(10),
    Designacao varchar(255)
);

-- Value-change codes: AV, GR, VE (increases) and DE (decrease); key 2 is GR and key 3 is DE.
CREATE TABLE IF NOT EXISTS I_CodAlteracao (
    Pk_CodAlteracao serial PRIMARY KEY,
    Codigo varchar(10),
    Designacao varchar(255)
);

-- Expense types of an acquisition (1 acquisition, 2 production, 3 fair value, 4 purchase expenses included).
CREATE TABLE IF NOT EXISTS I_TipoDespesaAquisicao (
    Pk_TipoDespesaAquisicao serial PRIMARY KEY,
    Descricao varchar(255)
);

-- Asset classes (Classe.Tipo.Bem) with their depreciation rate and useful life.
CREATE TABLE IF NOT EXISTS I_ClassificacaoInventario (
    Pk_ClassificacaoInventario serial PRIMARY KEY,
    Classe varchar(10),
    Tipo varchar(10),
    Bem varchar(10),
    Designacao varchar(255),
    Classificacao varchar(50),
    TaxaAmortizacao float8,
    VidaUtil float8
);

-- Activities an asset can be assigned to (Actividade is a numeric code).
CREATE TABLE IF NOT EXISTS I_Actividade (
    Pk_Actividades serial PRIMARY KEY,
    Actividade int
);

-- Suppliers.
CREATE TABLE IF NOT EXISTS I_Fornecedor (
    Pk_Fornecedor serial PRIMARY KEY,
    Nome varchar(255),
    NIF varchar(20)
);

-- People responsible for assets (managers), optionally linked to a user account.
CREATE TABLE IF NOT EXISTS I_Responsavel (
    Pk_Responsavel serial PRIMARY KEY,
    Nome varchar(255),
    NIF varchar(20),
    Fk_Utilizador int
);

-- Named places with their responsible.
CREATE TABLE IF NOT EXISTS I_Local (
    Pk_Local serial PRIMARY KEY,
    NomeLocal varchar(255),
    Fk_Responsavel int
);

-- Entities owning the buildings.
CREATE TABLE IF NOT EXISTS I_Entidade (
    PK_Entidade serial PRIMARY KEY,
    NomeEntidade varchar(255),
    Abreviatura varchar(50)
);

-- Buildings of an entity.
CREATE TABLE IF NOT EXISTS I_Edificio (
    PK_Edificio serial PRIMARY KEY,
    Descricao varchar(255),
    Fk_Entidade int
);

-- Floors of a building.
CREATE TABLE IF NOT EXISTS I_Piso (
    PK_Piso serial PRIMARY KEY,
    Descricao varchar(255),
    FK_Edificio int
);

-- Rooms of a floor.
CREATE TABLE IF NOT EXISTS I_Sala (
    PK_Sala serial PRIMARY KEY,
    Descricao varchar(255),
    FK_Piso int
);

-- Documents attached to a part of an asset's record.
CREATE TABLE IF NOT EXISTS I_Documento (
    Pk_Documento serial PRIMARY KEY,
    Fk_Inventario int,
    SubParteInventario varchar(50),
    NomeDocumento varchar(255),
    Documento bytea
);

-- Label settings; row 1 is the fixed record that holds the logo.
CREATE TABLE IF NOT EXISTS I_ConfigEtiquetas (
    PK_ConfigEtiquetas serial PRIMARY KEY,
    Logotipo bytea
);

-- The yearly check of a room: the verified assets (JSON) and whether the check is locked.
CREATE TABLE IF NOT EXISTS I_ConferenciasLog (
    PK_ConferenciasLog serial PRIMARY KEY,
    AnoCivil int,
    FK_Entidade int,
    FK_Edificio int,
    FK_Piso int,
    FK_Sala int,
    Local varchar(500),
    Verificacoes text,
    Trancado smallint DEFAULT 0
);

-- Cost-centre allocations of an asset per school year (analytic accounting levels 1–5).
CREATE TABLE IF NOT EXISTS I_CentroCustos (
    PK_CentroCustos serial PRIMARY KEY,
    FK_Inventario int,
    AnoLetivo int,
    Ano int,
    Valor float8,
    Percentagem float8,
    CodNivel1 varchar(50),
    CodNivel2 varchar(50),
    CodNivel3 varchar(50),
    CodNivel4 varchar(50),
    CodNivel5 varchar(50),
    Nivel1 varchar(255),
    Nivel2 varchar(255),
    Nivel3 varchar(255),
    Nivel4 varchar(255),
    Nivel5 varchar(255),
    NivelEnsino int,
    IdEscola int,
    TipoCusto varchar(50),
    TipoEnsino varchar(50),
    CodigoEscola varchar(50),
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);

-- Highlights (news items) shown to users.
CREATE TABLE IF NOT EXISTS I_Destaques (
    PK_Destaques serial PRIMARY KEY,
    Titulo varchar(255),
    Conteudo text,
    Data timestamp,
    Mostrar smallint DEFAULT 0
);

-- Notifications a user dismissed (Ativo 0) or restored, by identifier.
CREATE TABLE IF NOT EXISTS I_ConfigNotificacoes (
    PK_ConfigNotificacoes serial PRIMARY KEY,
    Identificador varchar(255),
    TipoNotificacao varchar(100),
    Descricao text,
    Ativo smallint DEFAULT 0,
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);

-- Incident states; the code relies on the siglas RE (forwarded) and R (resolved).
CREATE TABLE IF NOT EXISTS I_Estado (
    PK_Estado serial PRIMARY KEY,
    Sigla varchar(10),
    Descricao varchar(255)
);

-- Incidents reported on an asset.
CREATE TABLE IF NOT EXISTS I_Ocorrencia (
    PK_Ocorrencia serial PRIMARY KEY,
    Data timestamp,
    FK_Inventario int,
    Fk_Estado int,
    Descricao text,
    CreatedByIdUtilizador int,
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);

-- Notes (details) of an incident.
CREATE TABLE IF NOT EXISTS I_DetalhesOcorrencia (
    PK_DetalhesOcorrencia serial PRIMARY KEY,
    FK_Ocorrencia int,
    DataHora timestamp,
    Assunto varchar(255),
    Emissor varchar(255),
    TextoNota text
);

-- The manager an incident was forwarded to (one row per incident).
CREATE TABLE IF NOT EXISTS I_OcorrenciaGestor (
    PK_OcorrenciaGestor serial PRIMARY KEY,
    Fk_Ocorrencia int,
    Fk_Gestor int
);

-- Forwarding of a manager's incidents to another manager for a period.
CREATE TABLE IF NOT EXISTS I_OcorrEncaminhamento (
    PK_OcorrEncaminhamento serial PRIMARY KEY,
    FK_Responsavel int,
    FK_ResponsavelDestino int,
    DataInicio timestamp,
    DataFim timestamp
);

-- Maintenance plans.
CREATE TABLE IF NOT EXISTS I_PlanoManutencao (
    PK_PlanoManutencao serial PRIMARY KEY,
    Titulo varchar(255),
    Descricao text,
    DataInicio timestamp,
    Periodicidade float8,
    Finalizado smallint DEFAULT 0
);

-- Assets covered by a maintenance plan.
CREATE TABLE IF NOT EXISTS I_ManutencaoInventario (
    PK_ManutencaoInventario serial PRIMARY KEY,
    Fk_PlanoManutencao int,
    Fk_Inventario int
);

-- Interventions carried out under a maintenance plan.
CREATE TABLE IF NOT EXISTS I_PlanoManutIntervencoes (
    PK_PlanoManutIntervencoes serial PRIMARY KEY,
    FK_PlanoManutencao int,
    Data timestamp,
    Descricao text,
    Observacoes text
);

-- Assets included in an intervention.
CREATE TABLE IF NOT EXISTS I_IntervencoesInventario (
    PK_IntervencoesInventario serial PRIMARY KEY,
    Fk_PlanoManutIntervencoes int,
    Fk_Inventario int
);

-- Files attached to an intervention.
CREATE TABLE IF NOT EXISTS I_AnexoIntervencoes (
    PK_AnexoIntervencoes serial PRIMARY KEY,
    FK_PlanoManutIntervencoes int,
    NomeFicheiro varchar(255),
    Anexo bytea
);

-- Rows the code relies on, with fixed keys.

-- The label settings' fixed record (EtiquetasController reads and writes the logo of row 1).
INSERT INTO I_ConfigEtiquetas (PK_ConfigEtiquetas) VALUES (1) ON CONFLICT DO NOTHING;

-- Incident states: OcorrenciasService and NotificacoesService look up the siglas RE (forwarded)
-- and R (resolved); A is the state a new incident starts in.
INSERT INTO I_Estado (PK_Estado, Sigla, Descricao) VALUES
    (1, 'A', 'Aberta'),
    (2, 'RE', 'Reencaminhada'),
    (3, 'R', 'Resolvida')
ON CONFLICT DO NOTHING;

-- Value-change codes: AV, GR and VE are increases and DE the decrease (CInventario,
-- AtivosFixosService); key 3 is the decrease (InventarioAlteracaoController, CInventario) and
-- key 2 the repair shown on the asset sheet (FIDMoveis).
INSERT INTO I_CodAlteracao (Pk_CodAlteracao, Codigo, Designacao) VALUES
    (1, 'AV', 'Acréscimo (AV)'),
    (2, 'GR', 'Grande reparação ou beneficiação'),
    (3, 'DE', 'Diminuição'),
    (4, 'VE', 'Acréscimo (VE)')
ON CONFLICT DO NOTHING;

-- Acquisition codes '01'…'09' (AtivosFixosService, ContabilidadeService.Comparacoes).
INSERT INTO I_CodAquisicao (Pk_CodAquisicao, Codigo, Designacao) VALUES
    (1, '01', 'Tipo de aquisição 01'),
    (2, '02', 'Tipo de aquisição 02'),
    (3, '03', 'Tipo de aquisição 03'),
    (4, '04', 'Tipo de aquisição 04'),
    (5, '05', 'Tipo de aquisição 05'),
    (6, '06', 'Tipo de aquisição 06'),
    (7, '07', 'Tipo de aquisição 07'),
    (8, '08', 'Tipo de aquisição 08'),
    (9, '09', 'Tipo de aquisição 09')
ON CONFLICT DO NOTHING;

-- Write-off codes '01'…'08' (CadastroController's import, AtivosFixosService, ContabilidadeService.AbatesBensPorRegistar).
INSERT INTO I_CodAbate (Pk_CodAbate, Codigo, Designacao) VALUES
    (1, '01', 'Tipo de abate 01'),
    (2, '02', 'Tipo de abate 02'),
    (3, '03', 'Tipo de abate 03'),
    (4, '04', 'Tipo de abate 04'),
    (5, '05', 'Tipo de abate 05'),
    (6, '06', 'Tipo de abate 06'),
    (7, '07', 'Tipo de abate 07'),
    (8, '08', 'Tipo de abate 08')
ON CONFLICT DO NOTHING;

-- Expense types 1…4 of an acquisition, as the asset sheet reads them (FIDMoveis).
INSERT INTO I_TipoDespesaAquisicao (Pk_TipoDespesaAquisicao, Descricao) VALUES
    (1, 'Aquisição'),
    (2, 'Produção'),
    (3, 'Justo valor'),
    (4, 'Despesas de compra incluídas')
ON CONFLICT DO NOTHING;

-- A starting classification catalogue, only on a database that has none: class headers (Tipo 00),
-- type headers (Bem 00) and items with their useful life and rate (ClassificacaoController lists
-- "Classe.Tipo.Bem - ..."; ExportacaoDados routes 2… to vehicles). The school extends or replaces it.
INSERT INTO I_ClassificacaoInventario (Classe, Tipo, Bem, Designacao, Classificacao, VidaUtil, TaxaAmortizacao)
SELECT * FROM (VALUES
    ('106', '00', '00', 'Equipamento básico', '106.00.00', 0::float8, 0::float8),
    ('106', '01', '00', 'Mobiliário', '106.01.00', 0, 0),
    ('106', '01', '01', 'Mesas e secretárias', '106.01.01', 8, 12.5),
    ('106', '01', '02', 'Cadeiras', '106.01.02', 8, 12.5),
    ('106', '02', '00', 'Equipamento informático', '106.02.00', 0, 0),
    ('106', '02', '01', 'Computadores', '106.02.01', 3, 33.33),
    ('106', '02', '02', 'Impressoras', '106.02.02', 4, 25),
    ('2', '00', '00', 'Equipamento de transporte', '2.00.00', 0, 0),
    ('2', '01', '00', 'Viaturas', '2.01.00', 0, 0),
    ('2', '01', '01', 'Viaturas ligeiras', '2.01.01', 4, 25)
) AS c (Classe, Tipo, Bem, Designacao, Classificacao, VidaUtil, TaxaAmortizacao)
WHERE NOT EXISTS (SELECT 1 FROM I_ClassificacaoInventario);

-- New rows of the seeded tables take keys after the fixed ones.
SELECT setval(pg_get_serial_sequence('i_configetiquetas', 'pk_configetiquetas'), (SELECT COALESCE(MAX(PK_ConfigEtiquetas), 1) FROM I_ConfigEtiquetas));
SELECT setval(pg_get_serial_sequence('i_estado', 'pk_estado'), (SELECT COALESCE(MAX(PK_Estado), 1) FROM I_Estado));
SELECT setval(pg_get_serial_sequence('i_codalteracao', 'pk_codalteracao'), (SELECT COALESCE(MAX(Pk_CodAlteracao), 1) FROM I_CodAlteracao));
SELECT setval(pg_get_serial_sequence('i_codaquisicao', 'pk_codaquisicao'), (SELECT COALESCE(MAX(Pk_CodAquisicao), 1) FROM I_CodAquisicao));
SELECT setval(pg_get_serial_sequence('i_codabate', 'pk_codabate'), (SELECT COALESCE(MAX(Pk_CodAbate), 1) FROM I_CodAbate));
SELECT setval(pg_get_serial_sequence('i_tipodespesaaquisicao', 'pk_tipodespesaaquisicao'), (SELECT COALESCE(MAX(Pk_TipoDespesaAquisicao), 1) FROM I_TipoDespesaAquisicao));
