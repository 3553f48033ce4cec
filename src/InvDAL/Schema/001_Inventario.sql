-- Tables of the inventory database (BdItem.InventarioBd) used at start-up and sign-in.
-- Applied by BDsUpdater on every start; each statement leaves an existing table as it is.

CREATE TABLE IF NOT EXISTS I_Configuracao (
    Pk_Configuracao int PRIMARY KEY,
    NomeEscola varchar(255),
    CodEscola varchar(50),
    Director varchar(255),
    CoordenadorTecnico varchar(255),
    Indice100 float8 DEFAULT 0,
    Fk_Ano int,
    Morada varchar(255),
    Telefone varchar(50),
    Fax varchar(50),
    EMail varchar(255),
    EndPointContab varchar(255),
    AnoLetivo int,
    NIF varchar(20),
    CO1 varchar(255),
    CO2 varchar(255),
    CO3 varchar(255),
    CO4 varchar(255),
    CO5 varchar(255),
    ModifiedBy varchar(100),
    ModifiedOn timestamp
);
INSERT INTO I_Configuracao (Pk_Configuracao, NomeEscola) VALUES (1, '') ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS I_TarefasCorrArranque (
    Pk_TarefasCorrArranque serial PRIMARY KEY,
    Tarefa varchar(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS I_Log (
    Pk_Log serial PRIMARY KEY,
    Accao varchar(255),
    Id int,
    Descricao text,
    Detalhe text,
    Utilizador varchar(100),
    Origem varchar(100),
    Data timestamp DEFAULT now()
);

CREATE TABLE IF NOT EXISTS I_ModelosPersistidos (
    Chave varchar(100) PRIMARY KEY,
    Conteudo text
);

CREATE TABLE IF NOT EXISTS I_RegistoEntradas (
    Pk_Sessao serial PRIMARY KEY,
    Fk_Utilizador int NOT NULL,
    LoginInovar varchar(100),
    IP varchar(64),
    DataEntrada timestamp NOT NULL
);

CREATE TABLE IF NOT EXISTS I_TokensAutenticacao (
    Token varchar(64) PRIMARY KEY,
    Utilizador varchar(100) NOT NULL,
    TipoUt varchar(20),
    Pk_Utilizador int,
    UtilizadorInovar smallint,
    LoginInovar varchar(100),
    Pk_Sessao int,
    UltimoUso timestamp NOT NULL
);

CREATE TABLE IF NOT EXISTS I_EquivalenciaContasSNC (
    Classe42 varchar(20) PRIMARY KEY,
    Descricao varchar(255),
    Classe6 varchar(20),
    Classe48 varchar(20),
    ContaSNC varchar(20)
);
