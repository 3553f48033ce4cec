-- Stands in for the maker's users database (MembershipRolesProfiles): accounts, the profiles of
-- each application, who is in which profile, and the GDPR viewing log. Idempotent: applying it
-- again changes nothing. The administrator is not inserted here.

CREATE TABLE IF NOT EXISTS Utilizadores (
    PK_Utilizador serial PRIMARY KEY,
    Login varchar(100) NOT NULL UNIQUE,
    PasswordHash varchar(255),
    Email varchar(255),
    Nome varchar(255),
    CriadoEm timestamp DEFAULT LOCALTIMESTAMP,
    Ativo smallint NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS AplicacoesPerfis (
    PK_PerfilDaAplicacao serial PRIMARY KEY,
    Aplicacao varchar(100) NOT NULL,
    NomePerfil varchar(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS UtilizadoresNoPerfil (
    PK_UtilizadorNoPerfil serial PRIMARY KEY,
    FK_Utilizador int NOT NULL,
    FK_PerfilDaAplicacao int NOT NULL
);

CREATE TABLE IF NOT EXISTS RGPD_Log (
    PK_RGPD_Log serial PRIMARY KEY,
    DataHora timestamp NOT NULL DEFAULT LOCALTIMESTAMP,
    IP varchar(64),
    Aplicacao varchar(100),
    Vista varchar(255),
    FK_Utilizador int,
    LoginUtilizador varchar(100),
    NomeUtilizador varchar(255),
    TipoUtilizador int,
    IdTitular int,
    NomeTitular varchar(255),
    NIFTitular varchar(20),
    LoginTitular varchar(100),
    TipoTitular int
);
