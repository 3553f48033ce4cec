-- The maps and reports (MapasService, ImprimirService). Applied by BDsUpdater on every start,
-- after 002; applying it twice changes nothing.

-- When a room's check was last saved: the asset sheets print it as the date of an asset's last
-- check (InvService.GetDcNumInvDatasControlo).
ALTER TABLE I_ConferenciasLog ADD COLUMN IF NOT EXISTS ModifiedOn timestamp;

-- An acquisition without lease dates: the asset sheets read 1 January 1900 as "no date" (FIDMoveis).
ALTER TABLE I_InventarioAquisicao ALTER COLUMN DataInicio SET DEFAULT '1900-01-01';
ALTER TABLE I_InventarioAquisicao ALTER COLUMN DataTermo SET DEFAULT '1900-01-01';
