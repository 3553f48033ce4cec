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
