/*
 * Links Responsavel records to user accounts. It creates a user for a Responsavel, links an
 * existing one, checks that a user id is not held by another Responsavel, lists the linked
 * records, and decides whether a Responsavel may be deleted. User and profile work is handed to
 * Utils and AcessoMenus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InvDAL.DAL;
using Dradetix.Models;
using SubSonic;
using InvDAL.AcessoMenusAlunos;
// Para compatibilidade com o resto do codigo de DRADETIX manter a nomenclatura InventarioService
using InventarioService = InvDAL.DAL.InventarioService;
using MembershipRolesProfiles;
using InovarMais.Core.Shared;

namespace Dradetix.Services
{
    public class ResponsaveisService
    {
        public CResponsavel CriarResponsavelComoUtilizador(CResponsavel Resp, string Login, string Email, string Passw, string UtilizadorLOG)
        {
            // Verifica perfil da anapplicação
            int FK_PerfilApp = new AcessoMenus().GetFK_PerfilDaAplicacao("DRADETIX", "Responsável");
            // Without the "Responsável" profile of the "DRADETIX" application nothing is created and
            // Resp comes back unchanged, with no user and no error.
            if (FK_PerfilApp == 0)
            {
                return Resp;
            }            

            // Cria utilizador
            List<CPerfisUtilizador> Perfis = new List<CPerfisUtilizador>();
            // Perfis starts empty; the Responsável profile is added to it only after both the user
            // and the Responsavel record exist, and then ActualizaPerfis is called.
            CUtilizador Utilizador = Resp.ToUtilizador(Login, Email, Passw, Perfis);
            // Passed by ref, so the key read next comes from whatever object the call leaves in
            // Utilizador.
            Utils.CriaNovoUtilizador(ref Utilizador);

            // Set before saving so the stored Responsavel row points at the new user.
            Resp.IdUtilizador = Utilizador.PK_Utilizador;
            // Grava responsavel
            new InventarioService().GravaResponsavel(Resp.Pk_Responsavel, Resp.Nome, Resp.NIF, Resp.IdUtilizador, UtilizadorLOG);
            // Cria o perfil "Responsável" ao utilizador            
            CPerfisUtilizador PerfilUt = new CPerfisUtilizador(0, Utilizador.PK_Utilizador, FK_PerfilApp, true, true);
            // The profile row has key 0 and the new user's key, and it goes into the list that was
            // handed to ToUtilizador.
            Perfis.Add(PerfilUt);
            Utilizador.ActualizaPerfis();
            return Resp;
        }

        public CResponsavel AssociaResponsavelComoUtilizador(CResponsavel Resp, string UtilizadorLOG)
        {
            var Responsavel = new I_Responsavel(Resp.Pk_Responsavel);
            
            // IsNew after loading by key means no row has this Pk_Responsavel, so the link is
            // refused.
            if (Responsavel.IsNew)
                throw new Exception("O responsável que pretende associar ao utilizador, não é válido");

            // Throws only when both the stored and the requested user ids are positive, so
            // relinking even the same id fails; stored 0 with requested 7 saves 7, and requested 0
            // overwrites a stored link with 0.
            if (Responsavel.Fk_Utilizador > 0 && Resp.IdUtilizador > 0)
                throw new Exception("Este responsável já tem um utilizador associado");
            
            Responsavel.Fk_Utilizador = Resp.IdUtilizador;
            Responsavel.Save(UtilizadorLOG);

            // Grants the Gestor profile to the user id just saved.
            Utils.AssociaPerfilAoUtilizador(Responsavel.Fk_Utilizador, "Gestor");

            return Resp;
        }

        public bool ExisteResponsavelComIdUtilizador(int IdUtilizador)
        {
            var Resp = new I_Responsavel(I_Responsavel.Columns.Fk_Utilizador, IdUtilizador);
            // 0 is no user account: managers without one do not clash.
            return IdUtilizador > 0 && !Resp.IsNew;
        }

        public bool ExisteResponsavelComIdUtilizador(int IdResponsavel, int IdUtilizador)
        {
            // The Responsavel itself is excluded: if record 3 holds user 9, the call (3, 9)
            // returns false and (4, 9) returns true.
            DataSet Ds = DB.Select("TOP 1 " + I_Responsavel.Columns.Pk_Responsavel).From(I_Responsavel.Schema).Where(I_Responsavel.Columns.Fk_Utilizador).IsEqualTo(IdUtilizador).And(I_Responsavel.Columns.Pk_Responsavel).IsNotEqualTo(IdResponsavel).ExecuteDataSet();
            return IdUtilizador > 0 && Ds.Tables[0].Rows.Count > 0;
        }

        public List<CResponsavel> GetResponsaveisComoUtilizador()
        {
            // Only rows linked to a user; null or missing columns fall back to 0 or an empty
            // string through Try.
            DataSet Ds = DB.Select().From(I_Responsavel.Schema).Where(I_Responsavel.Columns.Fk_Utilizador).IsGreaterThan(0).ExecuteDataSet();
            var resp = new List<CResponsavel>();           

            foreach(DataRow r in Ds.Tables[0].Rows)
            {
                var item = new CResponsavel();
                item.IdUtilizador = r.Try(I_Responsavel.Columns.Fk_Utilizador, 0);
                item.NIF = r.Try(I_Responsavel.Columns.NIF, "");
                item.Nome = r.Try(I_Responsavel.Columns.Nome, "");
                item.Pk_Responsavel = r.Try(I_Responsavel.Columns.Pk_Responsavel, 0);
                resp.Add(item);
            }
            return resp;
        }

        public bool PodeApagarResponsavel(int IdResponsavel)
        {
            // Verifica se tem inventários associados
            string Sql = DB.Select("TOP 1 " + I_Ocorrencia.Columns.PK_Ocorrencia).From(I_Ocorrencia.Schema)
                                          .InnerJoin(I_Inventario.Pk_InventarioColumn, I_Ocorrencia.FK_InventarioColumn).BuildSqlStatement();
            // The filter is appended as text with a named parameter that is bound in the query
            // below, so the id value never enters the SQL string.
            Sql += "WHERE " + I_Inventario.Fk_ResponsavelColumn.QualifiedName + "= @IdResponsavel ";

            // Any occurrence in an inventory of this Responsavel blocks deletion.
            if (SQL.Q(BdItem.I_Inventario, Sql, SQL.Parameter("IdResponsavel", IdResponsavel)).Rows.Count > 0)
                return false;


            // Verifica as ocorrências de encaminhamento
            I_OcorrEncaminhamento OE = new I_OcorrEncaminhamento(I_OcorrEncaminhamento.Columns.FK_Responsavel, IdResponsavel);
            // Otherwise deletion is allowed only when no forwarding occurrence references it.
            return OE.IsNew;          
        }

    }
}
