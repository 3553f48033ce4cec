-- Tables of the asset register's depreciation (InvService, InventarioService.Cadastro). Applied by
-- BDsUpdater on every start, after 002; applying it twice changes nothing.

-- An asset's depreciation settings: its useful life in years and its yearly rate (percent of the
-- gross value). One row per asset; an asset without one takes the life of its SNC account or of
-- its classification.
CREATE TABLE IF NOT EXISTS I_AmortizacaoInventario (
    Pk_AmortizacaoInventario serial PRIMARY KEY,
    Fk_Inventario int,
    VidaUtil int,
    Taxa float8,
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);

-- The saved depreciation lines: each asset's schedule as last saved, in date order.
CREATE TABLE IF NOT EXISTS I_Amortizacao (
    Pk_Amortizacao bigserial PRIMARY KEY,
    FkInventario int,
    Fk_AmortizacaoInventario int,
    Data timestamp,
    ValorAmortizacao float8,
    ValorLiquido float8,
    ValorBruto float8,
    ValorVariacao float8,
    Taxa float8,
    VidaUtil int,
    Tipo varchar(50),
    TipoInfo varchar(50),
    CodigoAlteracao varchar(10),
    CodigoAquisicao varchar(10),
    DescricaoCodigo varchar(255),
    AlteracaoManual smallint DEFAULT 0,
    GravarAmortizacaoAutomatica smallint DEFAULT 0,
    CreatedBy varchar(100),
    CreatedOn timestamp,
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);
CREATE INDEX IF NOT EXISTS IX_I_Amortizacao_FkInventario ON I_Amortizacao (FkInventario, Data);

