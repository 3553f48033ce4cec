/*
 * Looks up managers and stores, lists, loads and deletes the files attached to an asset. A
 * document belongs to an asset and a part string, and DaDocumentos filters on both. It selects
 * only the keys, then builds each I_Documento from its key, so a list of n documents costs n
 * further loads. GravaDocumento always builds a fresh record rather than looking for one with the
 * same name or part.
 */
using InovarMais.Core.Extensions.Data;
using System.Collections.Generic;
using System.Data;

namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>Every manager: Pk_Responsavel → Nome.</summary>
        public Dictionary<int, string> DevDcIdResponsavelNome()
        {
            // Reuses the catalogue reader, so the I_Responsavel columns are aliased to Pk and
            // Nome.
            return DevDcNomes("SELECT Pk_Responsavel AS Pk, Nome FROM I_Responsavel");
        }

        /// <summary>The manager's name, "" when there is none with that key.</summary>
        public string DevolveNomeResponsavel(int pkResponsavel)
        {
            // The ?? turns a null Nome into "", so callers never get null.
            return new I_Responsavel(pkResponsavel).Nome ?? "";
        }

        /// <summary>The documents of one part of an asset's record.</summary>
        public I_DocumentoCollection DaDocumentos(int idInventario, string parte)
        {
            var lista = new I_DocumentoCollection();
            // Only the key column is fetched here; the full rows come from the per-key constructor
            // in the loop below.
            DataTable dt = DB.Select(I_Documento.Columns.Pk_Documento).From(I_Documento.Schema)
                .Where(I_Documento.Columns.Fk_Inventario).IsEqualTo(idInventario)
                .And(I_Documento.Columns.SubParteInventario).IsEqualTo(parte)
                .ExecuteDataSet().Tables[0];
            foreach (DataRow r in dt.Rows)
                lista.Add(new I_Documento(r.Try(I_Documento.Columns.Pk_Documento, 0)));
            return lista;
        }

        /// <summary>The document with that key; throws when there is none.</summary>
        public I_Documento CarregaDocumentoPk(int pkDocumento)
        {
            var doc = new I_Documento(pkDocumento);
            // A record built from a key that is still IsNew is taken as no row found, and the key
            // goes into the message.
            if (doc.IsNew)
                throw new KeyNotFoundException("O documento " + pkDocumento + " não existe");
            return doc;
        }

        public void ApagaDocumento(int pkDocumento)
        {
            I_Documento.Delete(pkDocumento);
        }

        /// <summary>
        /// No existing document is checked: calling this twice with the same asset, part and name
        /// stores two rows.
        /// </summary>
        public void GravaDocumento(int idInventario, byte[] documento, string nome, string parte, string utilizador)
        {
            var doc = new I_Documento();
            doc.Fk_Inventario = idInventario;
            doc.SubParteInventario = parte;
            doc.NomeDocumento = nome;
            doc.Documento = documento;
            doc.Save(utilizador);
        }

    }
}
