using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.Dto;

namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>The check log of the room in that civil year, or null when there is none.</summary>
        public I_ConferenciasLog CarregaConferenciaLog(int ano, int entidade, int edificio, int piso, int sala)
        {
            var dt = SQL.Q(BdItem.InventarioBd,
                "SELECT * FROM I_ConferenciasLog WHERE AnoCivil = @Ano AND FK_Entidade = @Ent AND FK_Edificio = @Ed AND FK_Piso = @Piso AND FK_Sala = @Sala ORDER BY PK_ConferenciasLog",
                SQL.Parameter("Ano", ano), SQL.Parameter("Ent", entidade), SQL.Parameter("Ed", edificio), SQL.Parameter("Piso", piso), SQL.Parameter("Sala", sala));
            if (dt.Rows.Count == 0)
                return null;
            var log = new I_ConferenciasLog();
            log.Load(dt.Rows[0]);
            return log;
        }

        /// <summary>Saves the room's check log (pk 0 adds one) with its verified assets (JSON); returns it as saved.</summary>
        public I_ConferenciasLog SaveConferenciaLog(int pk, int ano, int entidade, int edificio, int piso, int sala, string local, string verificacoes, string user)
        {
            var log = pk > 0 ? new I_ConferenciasLog(pk) : new I_ConferenciasLog();
            log.AnoCivil = ano;
            log.FK_Entidade = entidade;
            log.FK_Edificio = edificio;
            log.FK_Piso = piso;
            log.FK_Sala = sala;
            log.Local = local;
            log.Verificacoes = verificacoes;
            if (log.IsNew)
                log.Trancado = false;
            log.Save(user);
            return log;
        }

        /// <summary>Locks (true) or unlocks (false) the check log.</summary>
        public void TrancarConferenciaLog(int pk, bool trancado, string user)
        {
            var log = new I_ConferenciasLog(pk);
            if (log.IsNew)
                throw new Exception("O registo de conferência " + pk + " não existe");
            log.Trancado = trancado;
            log.Save(user);
        }

        /// <summary>The asset with that inventory number (an empty one, NumInventario 0, when there is none).</summary>
        public I_Inventario CarregaInventarioPorNumInv(int numInv)
        {
            return new I_Inventario(I_Inventario.Columns.NumInventario, numInv);
        }

        /// <summary>
        /// The assets that are exactly in that building, floor and room (a 0 is "none"), in number
        /// order; posicao below 0 gives them all, otherwise pos of them from row posicao.
        /// </summary>
        public List<DTOInventario> ListarInventarioLocalizacaoFixa(int edificio, int piso, int sala, int posicao, int pos)
        {
            var lista = ListarInventarioLocalizacao(edificio, piso, sala, false, -1, 0);
            return posicao < 0 ? lista : lista.Skip(posicao).Take(pos).ToList();
        }

        /// <summary>Logs an error of a check (pk 0 adds one): the room scanned, the asset and the message.</summary>
        public void SaveErrosConferenciaLog(int pk, int ano, int entidade, int edificio, int piso, int sala, string nomeBem, int fkLog, string erro,
            int numInv, int pkInv, string user)
        {
            var e = pk > 0 ? new I_ErrosConferenciaLog(pk) : new I_ErrosConferenciaLog();
            e.AnoCivil = ano;
            e.FK_Entidade = entidade;
            e.FK_Edificio = edificio;
            e.FK_Piso = piso;
            e.FK_Sala = sala;
            e.NomeBem = nomeBem;
            e.FK_ConferenciasLog = fkLog;
            e.Erro = erro;
            e.NumInventario = numInv;
            e.FK_Inventario = pkInv;
            e.Save(user);
        }

        /// <summary>The errors of the checks of that civil year, newest first, with the name of the room scanned.</summary>
        public List<DTOErrosConferencia> CarregaErrosConferenciaLog(int ano)
        {
            var dt = SQL.Q(BdItem.InventarioBd,
                "SELECT er.*, en.NomeEntidade, e.Descricao AS NomeEdificio, p.Descricao AS NomePiso, s.Descricao AS NomeSala FROM I_ErrosConferenciaLog er " +
                "LEFT JOIN I_Entidade en ON en.PK_Entidade = er.FK_Entidade LEFT JOIN I_Edificio e ON e.PK_Edificio = er.FK_Edificio " +
                "LEFT JOIN I_Piso p ON p.PK_Piso = er.FK_Piso LEFT JOIN I_Sala s ON s.PK_Sala = er.FK_Sala " +
                "WHERE er.AnoCivil = @Ano ORDER BY er.CreatedOn DESC, er.PK_ErrosConferenciaLog DESC", SQL.Parameter("Ano", ano));
            return dt.Rows.Cast<DataRow>().Select(r => new DTOErrosConferencia
            {
                PK_ErrosConferenciaLog = r.Try(I_ErrosConferenciaLog.Columns.PK_ErrosConferenciaLog, 0),
                AnoCivil = r.Try(I_ErrosConferenciaLog.Columns.AnoCivil, 0),
                FK_Entidade = r.Try(I_ErrosConferenciaLog.Columns.FK_Entidade, 0),
                FK_Edificio = r.Try(I_ErrosConferenciaLog.Columns.FK_Edificio, 0),
                FK_Piso = r.Try(I_ErrosConferenciaLog.Columns.FK_Piso, 0),
                FK_Sala = r.Try(I_ErrosConferenciaLog.Columns.FK_Sala, 0),
                Local = DTOInventario.ControiNomeLocalizacao(r.Try("NomeEntidade", ""), r.Try("NomeEdificio", ""), r.Try("NomePiso", ""), r.Try("NomeSala", "")),
                NomeBem = r.Try(I_ErrosConferenciaLog.Columns.NomeBem, ""),
                FkLog = r.Try(I_ErrosConferenciaLog.Columns.FK_ConferenciasLog, 0),
                Erro = r.Try(I_ErrosConferenciaLog.Columns.Erro, ""),
                NumInventario = r.Try(I_ErrosConferenciaLog.Columns.NumInventario, 0),
                FK_Inventario = r.Try(I_ErrosConferenciaLog.Columns.FK_Inventario, 0),
                Utilizador = r.Try(I_ErrosConferenciaLog.Columns.CreatedBy, ""),
                Data = r.Try(I_ErrosConferenciaLog.Columns.CreatedOn, DateTime.MinValue)
            }).ToList();
        }

        /// <summary>Deletes the check error; false when there is none with that key.</summary>
        public bool ApagarErrosConferencia(int pk)
        {
            if (new I_ErrosConferenciaLog(pk).IsNew)
                return false;
            I_ErrosConferenciaLog.Delete(pk);
            return true;
        }
    }
}
