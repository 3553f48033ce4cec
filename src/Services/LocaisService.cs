/*
 * Builds one flat list of locations from a single query that joins each building to its entity,
 * floors and rooms, then moves assets between locations. GetListagemLocais walks the sorted rows
 * and adds a building entry when the building changes, a floor entry when the floor changes, and
 * an entry for each room. Local fills every entry from the building's fields and builds its
 * description. MoverBensDeLocal loads each asset by id, passes over ids with no asset, and saves
 * the new building, floor and room for the user.
 */
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using InvDAL.Dto;
using System.Collections.Generic;
using System.Data;

namespace Dradetix.Services
{
    /// <summary>
    /// The locations as one list, and moving assets between them.
    /// </summary>
    public class LocaisService
    {
        /// <summary>
        /// Every building, every floor and every room, each with the names of the places above it;
        /// a building without entity takes the school's name.
        /// </summary>
        public List<CLocais> GetListagemLocais()
        {
            // When the school name is null, "" is used instead, so a building with no entity gets
            // an empty entity name.
            string nomeEscola = new InventarioService().DaConfiguracao().NomeEscola ?? "";
            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "SELECT e.Fk_Entidade, e.PK_Edificio, p.PK_Piso, s.PK_Sala, en.NomeEntidade, e.Descricao AS NomeEdificio, p.Descricao AS NomePiso, s.Descricao AS NomeSala " +
                "FROM I_Edificio e " +
                "LEFT JOIN I_Entidade en ON en.PK_Entidade = e.Fk_Entidade " +
                "LEFT JOIN I_Piso p ON p.FK_Edificio = e.PK_Edificio " +
                "LEFT JOIN I_Sala s ON s.FK_Piso = p.PK_Piso " +
                "ORDER BY en.NomeEntidade, e.Descricao, e.PK_Edificio, p.Descricao, p.PK_Piso, s.Descricao, s.PK_Sala");

            var lista = new List<CLocais>();
            // These hold the last building and floor added. The ORDER BY keeps the rows of one
            // building, and of one floor, next to each other, so a single comparison is enough to
            // spot a change.
            int edificio = 0, piso = 0;
            foreach (DataRow r in dt.Rows)
            {
                var l = new CLocais
                {
                    FkEntidade = r.Try(I_Edificio.Columns.Fk_Entidade, 0),
                    FkEdificio = r.Try(I_Edificio.Columns.PK_Edificio, 0),
                    NomeEnt = r.Try(I_Entidade.Columns.NomeEntidade, ""),
                    NomeEdificio = r.Try("NomeEdificio", "")
                };
                if (l.NomeEnt == "")
                    l.NomeEnt = nomeEscola;
                // A building with no floors still comes back as one row through the LEFT JOIN, so
                // it still gets its building entry.
                if (l.FkEdificio != edificio)
                {
                    lista.Add(Local(l, 0, "", 0, ""));
                    edificio = l.FkEdificio;
                }
                int pkPiso = r.Try(I_Piso.Columns.PK_Piso, 0), pkSala = r.Try(I_Sala.Columns.PK_Sala, 0);
                // A floor key of 0 comes from a building with no floors, so no floor entry is
                // added. For example, rows (building 3, floor 7, room 10) and (3, 7, 11) give
                // building 3, floor 7, room 10, room 11.
                if (pkPiso != 0 && pkPiso != piso)
                {
                    lista.Add(Local(l, pkPiso, r.Try("NomePiso", ""), 0, ""));
                    piso = pkPiso;
                }
                if (pkSala != 0)
                    lista.Add(Local(l, pkPiso, r.Try("NomePiso", ""), pkSala, r.Try("NomeSala", "")));
            }
            return lista;
        }

        /// <summary>
        /// Zero keys and empty names mark levels that are absent, so a building entry has FkPiso
        /// and FkSala set to 0.
        /// </summary>
        private static CLocais Local(CLocais edificio, int fkPiso, string nomePiso, int fkSala, string nomeSala)
        {
            return new CLocais
            {
                FkEntidade = edificio.FkEntidade, FkEdificio = edificio.FkEdificio, FkPiso = fkPiso, FkSala = fkSala,
                NomeEnt = edificio.NomeEnt, NomeEdificio = edificio.NomeEdificio, NomePiso = nomePiso, NomeSala = nomeSala,
                Descricao = DTOInventario.ControiNomeLocalizacao(edificio.NomeEnt, edificio.NomeEdificio, nomePiso, nomeSala)
            };
        }

        /// <summary>
        /// Puts every asset of the list in the building, floor and room given; ids of no asset are
        /// passed over.
        /// </summary>
        public void MoverBensDeLocal(AlteracaoBensLocal dados, string user)
        {
            foreach (int id in dados.LstIdsInv)
            {
                var inv = new I_Inventario(id);
                // An id with no stored asset is skipped rather than saved as a new row.
                if (inv.IsNew)
                    continue;
                inv.FK_Edificio = dados.IdEdificio;
                inv.FK_Piso = dados.IdPiso;
                inv.FK_Sala = dados.IdSala;
                inv.Save(user);
            }
        }
    }
}
