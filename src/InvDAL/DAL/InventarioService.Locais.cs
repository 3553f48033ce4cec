using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.Dto;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Locations (buildings, floors, rooms, named places), where the assets are, and the managers.
    /// </summary>
    public partial class InventarioService
    {
        // ---- Buildings ----

        public List<I_Edificio> CarregaEdificios()
        {
            return DB.Select().From(I_Edificio.Schema).OrderAsc(I_Edificio.Columns.Descricao).ExecuteAsCollection<I_EdificioCollection>().GetList();
        }

        public I_Edificio DevolveEdificio(int id)
        {
            return new I_Edificio(id);
        }

        /// <summary>
        /// Inserts (pk 0) or updates the building; returns it as saved.
        /// </summary>
        public I_Edificio SaveEdificio(int pk, string descricao, int fkEntidade, string user)
        {
            var e = Registo<I_Edificio>(pk);
            e.Descricao = descricao;
            e.Fk_Entidade = fkEntidade;
            e.Save(user);
            return e;
        }

        /// <summary>
        /// False, with the reason in erro, while an asset is in the building, on one of its floors or
        /// in one of their rooms.
        /// </summary>
        public bool PodeApagarEdificio(int id, ref string erro)
        {
            if (TemBens("FK_Edificio = @Id OR FK_Piso IN (SELECT PK_Piso FROM I_Piso WHERE FK_Edificio = @Id) " +
                        "OR FK_Sala IN (SELECT s.PK_Sala FROM I_Sala s INNER JOIN I_Piso p ON p.PK_Piso = s.FK_Piso WHERE p.FK_Edificio = @Id)", id))
            {
                erro = "Não pode apagar este registo. O edifício tem bens associados";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the building with its floors and their rooms.
        /// </summary>
        public void DeleteEdificioTotal(int id)
        {
            SQL.X(BdItem.InventarioBd,
                "DELETE FROM I_Sala WHERE FK_Piso IN (SELECT PK_Piso FROM I_Piso WHERE FK_Edificio = @Id); " +
                "DELETE FROM I_Piso WHERE FK_Edificio = @Id; " +
                "DELETE FROM I_Edificio WHERE PK_Edificio = @Id",
                SQL.Parameter("Id", id));
        }

        // ---- Floors ----

        public List<I_Piso> CarregaPiso()
        {
            return DB.Select().From(I_Piso.Schema).OrderAsc(I_Piso.Columns.Descricao).ExecuteAsCollection<I_PisoCollection>().GetList();
        }

        public I_PisoCollection CarregaPisoEdificio(int pkEdificio)
        {
            return DB.Select().From(I_Piso.Schema).Where(I_Piso.Columns.FK_Edificio).IsEqualTo(pkEdificio)
                .OrderAsc(I_Piso.Columns.Descricao).ExecuteAsCollection<I_PisoCollection>();
        }

        public I_Piso SavePiso(int pk, string descricao, int fkEdificio, string user)
        {
            var p = Registo<I_Piso>(pk);
            p.Descricao = descricao;
            p.FK_Edificio = fkEdificio;
            p.Save(user);
            return p;
        }

        /// <summary>
        /// False, with the reason in erro, while an asset is on the floor or in one of its rooms.
        /// </summary>
        public bool PodeApagarPiso(int id, ref string erro)
        {
            if (TemBens("FK_Piso = @Id OR FK_Sala IN (SELECT PK_Sala FROM I_Sala WHERE FK_Piso = @Id)", id))
            {
                erro = "Não pode apagar este registo. O piso tem bens associados";
                return false;
            }
            return true;
        }

        public string DevolveNomePiso(int id)
        {
            return new I_Piso(id).Descricao ?? "";
        }

        /// <summary>
        /// Deletes the floor with its rooms.
        /// </summary>
        public void DeletePisoSalas(int id)
        {
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Sala WHERE FK_Piso = @Id; DELETE FROM I_Piso WHERE PK_Piso = @Id", SQL.Parameter("Id", id));
        }

        // ---- Rooms ----

        public List<I_Sala> CarregaSala()
        {
            return DB.Select().From(I_Sala.Schema).OrderAsc(I_Sala.Columns.Descricao).ExecuteAsCollection<I_SalaCollection>().GetList();
        }

        public I_SalaCollection CarregaSalaPiso(int pkPiso)
        {
            return DB.Select().From(I_Sala.Schema).Where(I_Sala.Columns.FK_Piso).IsEqualTo(pkPiso)
                .OrderAsc(I_Sala.Columns.Descricao).ExecuteAsCollection<I_SalaCollection>();
        }

        public I_Sala SaveSala(int pk, string descricao, int fkPiso, string user)
        {
            var s = Registo<I_Sala>(pk);
            s.Descricao = descricao;
            s.FK_Piso = fkPiso;
            s.Save(user);
            return s;
        }

        /// <summary>
        /// False, with the reason in erro, while an asset is in the room.
        /// </summary>
        public bool PodeApagarSala(int id, ref string erro)
        {
            if (TemBens("FK_Sala = @Id", id))
            {
                erro = "Não pode apagar este registo. A sala tem bens associados";
                return false;
            }
            return true;
        }

        public string DevolveNomeSala(int id)
        {
            return new I_Sala(id).Descricao ?? "";
        }

        public void DeleteSala(int id)
        {
            I_Sala.Delete(id);
        }

        // ---- Where the assets are ----

        /// <summary>
        /// The assets of a location (query ed, pi, sa, lcomp, n, pos of api/cadastroloc). With
        /// localCompleto a part given as 0 does not filter (a building lists everything in it);
        /// without it, building, floor and room must be exactly those (0 = none). aquisicao -1 takes
        /// every acquisition code, else only that one; abate 0 takes all, 1 those not written off,
        /// 2 those written off.
        /// </summary>
        public List<DTOInventario> ListarInventarioLocalizacao(int idEdificio, int idPiso, int idSala, bool localCompleto, int aquisicao, int abate)
        {
            var filtros = new List<string>();
            foreach (var parte in new[] { Tuple.Create("i.FK_Edificio", "@Edificio", idEdificio), Tuple.Create("i.FK_Piso", "@Piso", idPiso), Tuple.Create("i.FK_Sala", "@Sala", idSala) })
            {
                if (parte.Item3 != 0)
                    filtros.Add(parte.Item1 + " = " + parte.Item2);
                else if (!localCompleto)
                    filtros.Add("ISNULL(" + parte.Item1 + ", 0) = 0");
            }
            if (aquisicao != -1)
                filtros.Add("EXISTS (SELECT 1 FROM I_InventarioAquisicao aq WHERE aq.Fk_Inventario = i.Pk_Inventario AND aq.Fk_CodAquisicao = @Aquisicao)");
            if (abate == 1 || abate == 2)
                filtros.Add((abate == 2 ? "" : "NOT ") + "EXISTS (SELECT 1 FROM I_InventarioAbate ab WHERE ab.Fk_Inventario = i.Pk_Inventario AND ab.Fk_CodAbate > 0)");

            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "SELECT i.Pk_Inventario, i.NumInventario, i.Nome, i.Designacao, i.Data, i.FK_Edificio, i.FK_Piso, i.FK_Sala, i.Fk_Responsavel, " +
                "en.NomeEntidade, e.Descricao AS NomeEdificio, p.Descricao AS NomePiso, s.Descricao AS NomeSala, " +
                "(SELECT COUNT(*) FROM I_InventarioAbate ab WHERE ab.Fk_Inventario = i.Pk_Inventario AND ab.Fk_CodAbate > 0) AS Abates " +
                "FROM I_Inventario i " +
                "LEFT JOIN I_Edificio e ON e.PK_Edificio = i.FK_Edificio " +
                "LEFT JOIN I_Entidade en ON en.PK_Entidade = e.Fk_Entidade " +
                "LEFT JOIN I_Piso p ON p.PK_Piso = i.FK_Piso " +
                "LEFT JOIN I_Sala s ON s.PK_Sala = i.FK_Sala " +
                (filtros.Count > 0 ? "WHERE " + string.Join(" AND ", filtros) + " " : "") +
                "ORDER BY i.NumInventario",
                SQL.Parameter("Edificio", idEdificio), SQL.Parameter("Piso", idPiso), SQL.Parameter("Sala", idSala), SQL.Parameter("Aquisicao", aquisicao));

            return dt.Rows.Cast<DataRow>().Select(r => new DTOInventario
            {
                Pk_Inventario = r.Try(I_Inventario.Columns.Pk_Inventario, 0),
                NumInventario = r.Try(I_Inventario.Columns.NumInventario, 0),
                Nome = r.Try(I_Inventario.Columns.Nome, ""),
                Designacao = r.Try(I_Inventario.Columns.Designacao, ""),
                Data = r.Try(I_Inventario.Columns.Data, DateTime.MinValue),
                FK_Edificio = r.Try(I_Inventario.Columns.FK_Edificio, 0),
                FK_Piso = r.Try(I_Inventario.Columns.FK_Piso, 0),
                FK_Sala = r.Try(I_Inventario.Columns.FK_Sala, 0),
                Fk_Responsavel = r.Try(I_Inventario.Columns.Fk_Responsavel, 0),
                Localizacao = DTOInventario.ControiNomeLocalizacao(r.Try("NomeEntidade", ""), r.Try("NomeEdificio", ""), r.Try("NomePiso", ""), r.Try("NomeSala", "")),
                TemAbate = r.Try("Abates", 0) > 0
            }).ToList();
        }

        /// <summary>
        /// Puts the asset in that building, floor and room. idErro names the stock-check error the
        /// correction comes from; that error is the stock checks' to clear.
        /// </summary>
        public void CorrigirLocalInventario(int idErro, int pkInventario, int fkEdificio, int fkPiso, int fkSala)
        {
            var inv = new I_Inventario(pkInventario);
            if (inv.IsNew)
                throw new Exception("O bem indicado não existe");
            inv.FK_Edificio = fkEdificio;
            inv.FK_Piso = fkPiso;
            inv.FK_Sala = fkSala;
            inv.Save();
        }

        // ---- Named places and their responsible ----

        public I_LocalCollection CarregaLocal()
        {
            return DB.Select().From(I_Local.Schema).OrderAsc(I_Local.Columns.NomeLocal).ExecuteAsCollection<I_LocalCollection>();
        }

        public void GravaLocal(int pk, string nomeLocal, int fkResponsavel)
        {
            var l = Registo<I_Local>(pk);
            l.NomeLocal = nomeLocal;
            l.Fk_Responsavel = fkResponsavel;
            l.Save();
        }

        public void ApagarLocal(int id)
        {
            I_Local.Delete(id);
        }

        // ---- Managers ----

        public I_ResponsavelCollection CarregaResponsavel()
        {
            return DB.Select().From(I_Responsavel.Schema).OrderAsc(I_Responsavel.Columns.Nome).ExecuteAsCollection<I_ResponsavelCollection>();
        }

        public I_Responsavel CarregaResponsavelPorPk(int id)
        {
            return new I_Responsavel(id);
        }

        public void GravaResponsavel(int pk, string nome, string nif, int idUtilizador, string user)
        {
            var r = Registo<I_Responsavel>(pk);
            r.Nome = nome;
            r.NIF = nif;
            r.Fk_Utilizador = idUtilizador;
            r.Save(user);
        }

        public void ApagarResponsavel(int id)
        {
            I_Responsavel.Delete(id);
        }

        // ----

        /// <summary>
        /// A new record for pk 0, else the stored one (an error when there is none).
        /// </summary>
        private static T Registo<T>(int pk) where T : ActiveRecord<T>, new()
        {
            var r = new T();
            if (pk == 0)
                return r;
            r.LoadByKey(pk);
            if (r.IsNew)
                throw new Exception("O registo " + pk + " não existe");
            return r;
        }

        /// <summary>
        /// True when an asset matches the condition on I_Inventario (with @Id).
        /// </summary>
        private static bool TemBens(string condicao, int id)
        {
            return SQL.Q(BdItem.InventarioBd, "SELECT TOP 1 Pk_Inventario FROM I_Inventario WHERE " + condicao, SQL.Parameter("Id", id)).Rows.Count > 0;
        }
    }
}
