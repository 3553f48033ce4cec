-- Stands in for the accounting program's database (ContabilidadeDAL): the tables and columns the
-- link to the inventory reads besides Contabilidade.sql. Applying it twice changes nothing.

-- The analytic (cost) plan of a school year: accounts of layers 1 to 5. A layer-5 account is a
-- cost centre; its parents are the accounts of the lower layers whose code begins its own.
CREATE TABLE IF NOT EXISTS D_PlanoAnalitico (
    PK_PlanoAnalitico serial PRIMARY KEY,
    FK_Escola int DEFAULT 1,
    AnoLetivo int,
    Conta varchar(50),
    Camada int,
    Descricao varchar(255),
    Ativa smallint DEFAULT 1,
    ContaRefletida varchar(50),
    TipoEnsino varchar(50),
    IdNivel int DEFAULT 0,
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);

-- What a commitment buys from whom (EncargosService.GetCompromissoInventario).
ALTER TABLE M_CompromissosInventario ADD COLUMN IF NOT EXISTS NifFornecedor varchar(20);
ALTER TABLE M_CompromissosInventario ADD COLUMN IF NOT EXISTS NomeFornecedor varchar(255);
ALTER TABLE M_CompromissosInventario ADD COLUMN IF NOT EXISTS ClEconomica varchar(50);
ALTER TABLE M_CompromissosInventario ADD COLUMN IF NOT EXISTS Atividade varchar(255);
