-- Tables of the catalogues that 002 does not hold: the civil/economic years and the reasons of a
-- write-off. Applied by BDsUpdater on every start, after 002; applying it twice changes nothing.

-- Civil/economic years. The selected one is I_Configuracao.Fk_Ano; a locked year (Bloqueado 1)
-- is closed.
CREATE TABLE IF NOT EXISTS I_Ano (
    Pk_Ano serial PRIMARY KEY,
    Ano int NOT NULL UNIQUE,
    Bloqueado smallint DEFAULT 0,
    Fk_AnoLog varchar(50),
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);

-- Reasons of a write-off (I_InventarioAbate.Fk_MotivoAbate).
CREATE TABLE IF NOT EXISTS I_MotivoAbate (
    Pk_MotivoAbate serial PRIMARY KEY,
    Descricao varchar(255)
);
