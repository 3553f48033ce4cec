-- Asset files: the photo store (the images database's table) and the label layout.

-- Asset photos, one row per photo; I_Inventario.FK_Imagem points at the asset's own.
CREATE TABLE IF NOT EXISTS I_Imagem (
    Pk_Imagem serial PRIMARY KEY,
    Imagem bytea,
    CreatedOn timestamp,
    ModifiedOn timestamp
);

-- The layout of the labels printed last, kept on the fixed row 1 beside the logo.
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS Altura float8;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS NColunas int;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS MargemEsquerda float8;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS MargemDireita float8;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS MargemSuperior float8;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS MargemInferior float8;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS LegendaNoCodigo smallint;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS LarguraPagina_mm float8;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS EspacamentoVertical float8;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS Todos smallint;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS MostrarLocal smallint;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS TamanhoTexto_pt float8;
ALTER TABLE I_ConfigEtiquetas ADD COLUMN IF NOT EXISTS EspacamentoHorizontal float8;
