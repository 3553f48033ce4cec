-- Depreciation as the accounting link reads it (InvService): the saved schedule lines of each
-- asset and the useful life set for an asset. Applying it twice changes nothing.

-- One line of an asset's saved depreciation schedule (Tipo: '' for a charge, 'Abate' for the
-- disposal line, 'Aquisição'/'Alteração' for the opening and value-change lines).
CREATE TABLE IF NOT EXISTS I_AmortizacaoInventario (
    Pk_AmortizacaoInventario serial PRIMARY KEY,
    FkInventario int NOT NULL,
    Data timestamp NOT NULL,
    ValorAmortizacao float8 DEFAULT 0,
    ValorLiquido float8 DEFAULT 0,
    ValorBruto float8 DEFAULT 0,
    ValorVariacao float8 DEFAULT 0,
    Taxa float8 DEFAULT 0,
    VidaUtil int DEFAULT 0,
    Tipo varchar(50),
    TipoInfo varchar(50),
    CodigoAlteracao varchar(10),
    CreatedBy varchar(100),
    CreatedOn timestamp
);
CREATE INDEX IF NOT EXISTS IX_AmortizacaoInventario_FkInventario ON I_AmortizacaoInventario (FkInventario, Data);

-- The useful life (years) set for an asset, instead of its classification's.
CREATE TABLE IF NOT EXISTS I_Amortizacao (
    Pk_Amortizacao serial PRIMARY KEY,
    Fk_Inventario int NOT NULL UNIQUE,
    VidaUtil int,
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);

-- The accounting program's web API: its stand-in serves on this machine (stubs/ContabilidadeEndpoint).
UPDATE I_Configuracao SET EndPointContab = 'http://localhost:8090/' WHERE Pk_Configuracao = 1 AND EndPointContab IS NULL;
