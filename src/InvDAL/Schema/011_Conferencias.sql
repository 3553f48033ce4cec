-- Errors found in the stock checks of the rooms (InventarioService.SaveErrosConferenciaLog): the
-- asset scanned, the room it was scanned in, and what was wrong. Applying it twice changes nothing.
CREATE TABLE IF NOT EXISTS I_ErrosConferenciaLog (
    PK_ErrosConferenciaLog serial PRIMARY KEY,
    AnoCivil int,
    FK_Entidade int,
    FK_Edificio int,
    FK_Piso int,
    FK_Sala int,
    NomeBem varchar(255),
    FK_ConferenciasLog int,
    Erro varchar(500),
    NumInventario int,
    FK_Inventario int,
    CreatedBy varchar(100),
    CreatedOn timestamp
);
