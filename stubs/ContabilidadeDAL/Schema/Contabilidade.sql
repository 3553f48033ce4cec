-- Stands in for the accounting program's database (ContabilidadeDAL): the D_* and M_* tables
-- Dradetix reads and writes, with only the columns it uses. Here they sit in the same PostgreSQL
-- database as the inventory's tables; BDsUpdater applies this script with the inventory's. Each
-- statement leaves what is already there as it is, so applying it twice changes nothing.
-- Flags (SQL Server bit) are smallint 0/1; amounts are numeric(18,2).

-- Economic (fiscal) years of the accounting program; Ativo marks the one in use.
CREATE TABLE IF NOT EXISTS D_AnoEconomico (
    PK_AnoEconomico serial PRIMARY KEY,
    Ano int,
    Ativo smallint DEFAULT 0
);

-- The chart of accounts per civil year (from 2017).
CREATE TABLE IF NOT EXISTS D_ContasPOC (
    PK_ContaPOC serial PRIMARY KEY,
    FK_Escola int,
    AnoCivil int,
    CodigoConta varchar(50),
    Descricao varchar(255),
    Ativa smallint DEFAULT 0,
    Deleted smallint DEFAULT 0,
    Classificacao varchar(50),
    ClassificacaoAA varchar(50),
    VidaUtilInventario float8,
    TipoContaReceitaDespesa varchar(50),
    BLC_DR1 varchar(50),
    BLC_DR2 varchar(50),
    SinalNegativo smallint DEFAULT 0
);

-- The chart of accounts up to 2016 (no year column).
CREATE TABLE IF NOT EXISTS D_ContasPOC_Antiga_V4 (
    PK_ContaPOC serial PRIMARY KEY,
    FK_Escola int,
    CodigoConta varchar(50),
    Descricao varchar(255),
    Ativa smallint DEFAULT 0,
    Deleted smallint DEFAULT 0,
    Classificacao varchar(50),
    ClassificacaoAA varchar(50)
);

-- A depreciation run posted to the accounts (one per year and month).
CREATE TABLE IF NOT EXISTS D_POCEAmortizacoes (
    PK_POCEAmortizacoes serial PRIMARY KEY,
    Ano int,
    Mes int
);

-- The per-asset values of a depreciation run.
CREATE TABLE IF NOT EXISTS D_POCEAmortizacoesValores (
    PK_POCEAmortizacoesValores serial PRIMARY KEY,
    FK_POCEAmortizacoes int,
    FkInventario int,
    NumInventario int,
    ClPatrimonial varchar(50),
    ContaAmort varchar(50),
    ContaSNC varchar(50),
    CodNivel5 varchar(50),
    Valor numeric(18,2),
    AmortAnoAnterior numeric(18,2),
    AmortMesAnterior numeric(18,2),
    AmortMesCorrente numeric(18,2)
);

-- A write-off run posted to the accounts (one per year and month).
CREATE TABLE IF NOT EXISTS D_POCEAbateBens (
    PK_POCEAbateBens serial PRIMARY KEY,
    Ano int,
    Mes int
);

-- Budget commitments (charges); an ASE charge is found by FK_EncargoSASE.
CREATE TABLE IF NOT EXISTS M_Encargo (
    PK_Encargo serial PRIMARY KEY,
    FK_EncargoSASE int,
    AnoEconomico int,
    NumeroRDF int,
    DataRDF timestamp,
    NumeroRequisicao int,
    NumeroFatura varchar(100),
    ObservacoesEncargo text,
    ValorTotalComIva numeric(18,2)
);

-- A commitment that buys assets (header; FK_Encargo names the charge).
CREATE TABLE IF NOT EXISTS M_CompromissosInventario (
    PK_CompromissosInventario serial PRIMARY KEY,
    FK_Encargo int,
    EncargoDoSASE smallint DEFAULT 0,
    AnoEconomico int
);

-- The asset lines of a commitment. PK_EncargoProduto is not the key: the program marks lines with -1 and deletes by it.
CREATE TABLE IF NOT EXISTS M_CompromissosInventarioValores (
    PK_CompromissosInventarioValores serial PRIMARY KEY,
    FK_CompromissosInventario int,
    PK_EncargoProduto int,
    NumInv int,
    FkInv int,
    ClPatrimonial varchar(50),
    NomeProduto varchar(255),
    PrecoSIva numeric(18,2),
    QT int,
    ValorIva numeric(18,2)
);

-- A trial balance of a month of an economic year.
CREATE TABLE IF NOT EXISTS M_BalancetePOC (
    PK_BalancetePOC serial PRIMARY KEY,
    FK_AnoEconomico int,
    Mes int
);

-- The per-account lines of a trial balance.
CREATE TABLE IF NOT EXISTS M_BalancetePOCValores (
    PK_BalancetePOCValor serial PRIMARY KEY,
    FK_BalancetePOC int,
    ContaPOC varchar(50),
    Descricao varchar(255),
    AnoAnteriorDebito numeric(18,2),
    AnoAnteriorCredito numeric(18,2),
    AcumuladoDebito numeric(18,2),
    AcumuladoCredito numeric(18,2),
    SaldoAnteriorDebito numeric(18,2),
    SaldoAnteriorCredito numeric(18,2),
    AtualDebito numeric(18,2),
    AtualCredito numeric(18,2),
    SaldoDebito numeric(18,2),
    SaldoCredito numeric(18,2)
);

-- Ledger entries of every economic year, in one table: UtilsSNCService.GetTableNameLancamentosPOC names it with no column prefix.
CREATE TABLE IF NOT EXISTS M_LancamentosPOC (
    PK_LancamentoPOC serial PRIMARY KEY,
    AnoEconomico int,
    FK_Escola int,
    DataLancamento timestamp,
    ContaPOC varchar(50),
    ValorDebito numeric(18,2),
    ValorCredito numeric(18,2),
    CodigoTipoLancamento varchar(50),
    AnulacaoDePK_LancamentoPOC int,
    FK_POCEAmortizacoes int,
    Fk_AbateBens int,
    FK_Encargo int,
    FK_EncargoSASE int
);

-- Economic classifications (code Val1.Val2.Val3, kept whole in Valor).
CREATE TABLE IF NOT EXISTS D_ClassificacaoEconomica (
    PK_ClassificacaoEconomica serial PRIMARY KEY,
    Val1 varchar(10),
    Val2 varchar(10),
    Val3 varchar(10),
    Val4 varchar(10),
    Val5 varchar(10),
    Valor varchar(60),
    Descricao varchar(255),
    Deleted smallint DEFAULT 0,
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);

-- The economic classifications a school uses in an economic year.
CREATE TABLE IF NOT EXISTS D_ClassificacaoEconomicaAno (
    PK_ClassificacaoEconomicaAno serial PRIMARY KEY,
    FK_ClassificacaoEconomica int,
    FK_Escola int,
    AnoEconomico int,
    Valor varchar(60),
    Descricao varchar(255),
    Ativa smallint DEFAULT 1,
    Deleted smallint DEFAULT 0,
    CreatedBy varchar(100),
    ModifiedBy varchar(100),
    ModifiedOn timestamp,
    UNIQUE (FK_ClassificacaoEconomica, FK_Escola, AnoEconomico)
);

-- Rows the code relies on, with fixed keys.

-- The economic classifications the asset screens keep when an accounting program is used: 07.*
-- and 02.01.* (ClEconomica).
INSERT INTO D_ClassificacaoEconomica (PK_ClassificacaoEconomica, Val1, Val2, Val3, Valor, Descricao) VALUES
    (1, '02', '01', '00', '02.01.00', 'Aquisição de bens'),
    (2, '07', '01', '00', '07.01.00', 'Investimentos')
ON CONFLICT DO NOTHING;

-- The patrimonial accounts the asset screens offer (ClPatrimonial: 42*, 431, 4321, 4322, 433 and
-- 435), with the class 42 names of ContabilidadeSNC's equivalence table.
INSERT INTO D_ContasPOC_Antiga_V4 (PK_ContaPOC, FK_Escola, CodigoConta, Descricao, Ativa) VALUES
    (1, 1, '421', 'Terrenos e recursos naturais', 1),
    (2, 1, '422', 'Edifícios e outras construções', 1),
    (3, 1, '423', 'Equipamento básico', 1),
    (4, 1, '424', 'Equipamento de transporte', 1),
    (5, 1, '425', 'Ferramentas e utensílios', 1),
    (6, 1, '426', 'Equipamento administrativo', 1),
    (7, 1, '427', 'Taras e vasilhame', 1),
    (8, 1, '429', 'Outras imobilizações corpóreas', 1),
    (9, 1, '431', 'Conta 431', 1),
    (10, 1, '4321', 'Conta 4321', 1),
    (11, 1, '4322', 'Conta 4322', 1),
    (12, 1, '433', 'Conta 433', 1),
    (13, 1, '435', 'Conta 435', 1)
ON CONFLICT DO NOTHING;

-- New rows of the seeded tables take keys after the fixed ones.
SELECT setval(pg_get_serial_sequence('d_classificacaoeconomica', 'pk_classificacaoeconomica'), (SELECT COALESCE(MAX(PK_ClassificacaoEconomica), 1) FROM D_ClassificacaoEconomica));
SELECT setval(pg_get_serial_sequence('d_contaspoc_antiga_v4', 'pk_contapoc'), (SELECT COALESCE(MAX(PK_ContaPOC), 1) FROM D_ContasPOC_Antiga_V4));
