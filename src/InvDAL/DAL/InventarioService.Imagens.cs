using InovarMais.Core.Extensions.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>Every asset: NumInventario → (Pk_Inventario, its current FK_Imagem).</summary>
        public Dictionary<int, Tuple<int, int>> DevDicPkNumeroInventario()
        {
            var dc = new Dictionary<int, Tuple<int, int>>();
            foreach (DataRow r in DB.Select(I_Inventario.Columns.Pk_Inventario, I_Inventario.Columns.NumInventario, I_Inventario.Columns.FK_Imagem)
                .From(I_Inventario.Schema).ExecuteDataSet().Tables[0].Rows)
                dc[r.Try(I_Inventario.Columns.NumInventario, 0)] = Tuple.Create(r.Try(I_Inventario.Columns.Pk_Inventario, 0), r.Try(I_Inventario.Columns.FK_Imagem, 0));
            return dc;
        }

        /// <summary>
        /// Stores the photo as the asset's own: it overwrites the photo pkImagem when that is the
        /// asset's current one, else it is a new photo the asset then points at. Throws when there
        /// is no such asset.
        /// </summary>
        public void GuardaImagemInventario(int pkImagem, int pkInventario, byte[] imagem, string utilizador)
        {
            var inv = new I_Inventario(pkInventario);
            if (inv.IsNew)
                throw new KeyNotFoundException("O bem " + pkInventario + " não existe");
            var img = pkImagem > 0 && pkImagem == inv.FK_Imagem ? new I_Imagem(pkImagem) : new I_Imagem();
            img.Imagem = imagem;
            img.Save(utilizador);
            if (inv.FK_Imagem != img.Pk_Imagem)
            {
                inv.FK_Imagem = img.Pk_Imagem;
                inv.Save(utilizador);
            }
        }
    }
}
