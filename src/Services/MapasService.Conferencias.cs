using System.Collections.Generic;
using System.Linq;
using Dradetix.Models;
using InvDAL.DAL;
using InvDAL.Dto;
using Newtonsoft.Json;

namespace Dradetix.Services
{
    public partial class MapasService
    {
        /// <summary>
        /// The check sheet of a room's check log: an open log lists the assets now in the room (not
        /// written off) with the results saved, a locked one the list saved. An unknown log gives an
        /// empty sheet (IdConf 0).
        /// </summary>
        public CInfoConferencia ImprimeMapaConferencias(int IdConf)
        {
            var log = new I_ConferenciasLog(IdConf);
            if (log.IsNew)
                return new CInfoConferencia();
            var ins = new InventarioService();
            string local = DTOInventario.ControiNomeLocalizacao(ins.CarregaEntidadePorPk(log.FK_Entidade).NomeEntidade, ins.DevolveEdificio(log.FK_Edificio).Descricao,
                ins.DevolveNomePiso(log.FK_Piso), ins.DevolveNomeSala(log.FK_Sala));
            var verificados = JsonConvert.DeserializeObject<List<CVerificadosConf>>(log.Verificacoes ?? "") ?? new List<CVerificadosConf>();
            if (!log.Trancado)
                verificados = ins.ListarInventarioLocalizacaoFixa(log.FK_Edificio, log.FK_Piso, log.FK_Sala, -1, 0).FindAll(x => !x.TemAbate)
                    .Select(b => new CVerificadosConf { NumInv = b.NumInventario, Desc = b.Nome, Conf = verificados.Exists(v => v.NumInv == b.NumInventario && v.Conf) }).ToList();
            return new CInfoConferencia
            {
                EstaTrancado = log.Trancado,
                IdConf = log.PK_ConferenciasLog,
                AnoCivil = log.AnoCivil,
                LinhasConf = verificados.Select(v => new CLinhaConferencia
                {
                    AnoCivil = log.AnoCivil, FK_Entidade = log.FK_Entidade, FK_Edificio = log.FK_Edificio, FK_Piso = log.FK_Piso, FK_Sala = log.FK_Sala,
                    NumInventario = v.NumInv, NomeBem = v.Desc, Conferido = v.Conf, FkLog = log.PK_ConferenciasLog, CaminhoLocalCompleto = local
                }).ToList()
            };
        }

        /// <summary>The errors of the stock checks of the civil year.</summary>
        public CInfoErrosConferencia ImprimeMapaErrosConferencias(int AnoCivil)
        {
            return new CInfoErrosConferencia { AnoCivil = AnoCivil, Erros = new InventarioService().CarregaErrosConferenciaLog(AnoCivil) };
        }
    }
}
