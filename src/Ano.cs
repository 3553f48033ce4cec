/*
 * Exposes HTTP endpoints under api/ano to list years, read the active one, add a year, and close
 * or activate a year. Each route binds or builds CAno objects and hands the work to
 * InventarioService, whose DTOAno rows CAno copies field by field. The three writing routes share
 * one pattern: a null check, caller validation through CLogin, a case-insensitive Supervisor
 * profile check, and then the service calls. All of it runs inside one static lock, so no two of
 * those writes run at once in the process.
 */
using Dradetix.Models;
using Dradetix.Services;
using InovarMais.Core;
using InvDAL;
using InvDAL.DAL;
using InvDAL.Dto;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;
public class Ano : SecureNancyModule
{
    /// <summary>
    /// Static, so it is shared by every instance of this module; the lock serializes closing,
    /// activating and adding years across concurrent requests.
    /// </summary>
    private static object sem = new object();
    public Ano()
    {
        Get["api/ano"] = x =>
        {
            return Response.AsJson<List<CAno>>(GetAnos());
        };

        // The {id} segment is not read; the year to act on comes from Pk_Ano and Ano in the bound
        // request body.
        Put["api/ano/encerrar/{id}"] = x =>
        {
            CAno comando = this.Bind();
            return EncerrarAno(comando);
        };


        Put["api/ano/ativar/{id}"] = x =>
        {
            CAno comando = this.Bind();
            return AtivarAno(comando);
        };


        Post["api/ano"] = x =>
        {
            CAno comando = this.Bind();
            return NovoAno(comando);
        };

        Get["api/ano/ativo"] = x =>
        {
            return Response.AsJson<CAno>(GetAnoAtivo());
        };
    }

    /// <summary>
    /// Returns every year the service loads, newest first: rows for 2022, 2024 and 2023 come back
    /// as 2024, 2023, 2022.
    /// </summary>
    public List<CAno> GetAnos()
    {
        InventarioService invBD = new InventarioService();
        List<DTOAno> dtoAnos = invBD.CarregaVerificaAnos();

        List<CAno> lstAnos = new List<CAno>();
        foreach (var item in dtoAnos)
            lstAnos.Add(new CAno(item));

        lstAnos = lstAnos.OrderByDescending(x => x.Ano).ToList();

        return lstAnos;
    }

    public Nancy.Response EncerrarAno(CAno InfoAno)
    {
        lock (sem)
        {
            if (InfoAno == null)
                return Dradetix.Services.Utils.EnviarMensagemErro("Valor Nulo",null, Nancy.HttpStatusCode.BadRequest);
            var login = new CLogin();
            CLogin utilizadorAtual = login.Valido(this.Context);

            // A caller that CLogin rejects gets this text as the response body, not the error
            // message object the other checks send.
            if (utilizadorAtual == null)
                return "Utilizador inválido";

            login.PK_Utilizador = utilizadorAtual.PK_Utilizador;
            var lstGruposPerfisAcessos = login.GetPerfisAcessos(utilizadorAtual);
            // The profile name is compared upper-cased, so "Supervisor" or "supervisor" pass as
            // well.
            var temPerfilSupervisor = lstGruposPerfisAcessos.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!temPerfilSupervisor)
                return Dradetix.Services.Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem encerrar o ano", null, Nancy.HttpStatusCode.BadRequest);

            try
            {
                InventarioService invBD = new InventarioService();
                // Passes true as the third argument, where AtivarAno passes false to the same
                // call; the user name comes from the authenticated identity.
                invBD.GravaAno(InfoAno.Pk_Ano, InfoAno.Ano, true, Context.CurrentUser.UserName);
                invBD.TrancarConferenciaLogAnoCivil(InfoAno.Ano);
                return Dradetix.Services.Utils.EnviarMensagemSucesso("Processado com Sucesso");

            }
            catch (Exception ex)
            {
                // A service failure becomes a DradetixAppException with BadRequest and an empty
                // message, keeping the original exception as inner, and the pipeline's OnError
                // handler then reports it.
                throw new DradetixAppException(Nancy.HttpStatusCode.BadRequest, "", ex);
            }
        }
    }

    public Nancy.Response AtivarAno(CAno InfoAno)
    {
        lock (sem)
        {
            if (InfoAno == null)
                return Dradetix.Services.Utils.EnviarMensagemErro("Valor Nulo",null, Nancy.HttpStatusCode.BadRequest);
            var login = new CLogin();
            CLogin utilizadorAtual = login.Valido(this.Context);

            if (utilizadorAtual == null)
                return "Utilizador inválido";

            login.PK_Utilizador = utilizadorAtual.PK_Utilizador;
            var lstGruposPerfisAcessos = login.GetPerfisAcessos(utilizadorAtual);
            var temPerfilSupervisor = lstGruposPerfisAcessos.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!temPerfilSupervisor)
                return Dradetix.Services.Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem Ativar o ano", null, Nancy.HttpStatusCode.BadRequest);

            InventarioService invBD = new InventarioService();
            try
            {
                // Order matters: all years are locked first, then the chosen year is saved with
                // false, made the entity's active year, and every conference log except its year's
                // is locked.
                invBD.BloqueiaAnos();
                invBD.GravaAno(InfoAno.Pk_Ano, InfoAno.Ano, false, Context.CurrentUser.UserName);
                invBD.AtivaAnoEntidade(InfoAno.Pk_Ano);
                invBD.TrancarTodasConferenciaLogExcepto(InfoAno.Ano);


                return Dradetix.Services.Utils.EnviarMensagemSucesso("Processado com Sucesso");

            }
            catch (Exception ex)
            {
                throw new DradetixAppException(Nancy.HttpStatusCode.BadRequest, "", ex);
            }
        }
    }

    public Nancy.Response NovoAno(CAno InfoAno)
    {
        lock (sem)
        {
            if (InfoAno == null)
                return Dradetix.Services.Utils.EnviarMensagemErro("Valor Nulo", null, Nancy.HttpStatusCode.BadRequest);
            var login = new CLogin();
            CLogin utilizadorAtual = login.Valido(this.Context);

            if (utilizadorAtual == null)
                return "Utilizador inválido";

            login.PK_Utilizador = utilizadorAtual.PK_Utilizador;
            var lstGruposPerfisAcessos = login.GetPerfisAcessos(utilizadorAtual);
            var temPerfilSupervisor = lstGruposPerfisAcessos.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!temPerfilSupervisor)
                return Dradetix.Services.Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem adicionar novo ano", null, Nancy.HttpStatusCode.BadRequest);

            try
            {
                InventarioService invBD = new InventarioService();
                // InsereAno takes no arguments, so the bound body only has to be non-null; the
                // service decides which year is added.
                invBD.InsereAno();
                return Dradetix.Services.Utils.EnviarMensagemSucesso("Processado com Sucesso");

            }
            catch (Exception ex)
            {
                throw new DradetixAppException(Nancy.HttpStatusCode.BadRequest, "", ex);
            }
        }
    }

    public CAno GetAnoAtivo()
    {
        InventarioService invBD = new InventarioService();
        return new CAno(invBD.CarregaAnoSelecionado());
    }

}


/// <summary>
/// Shape of a year as bound from request bodies and returned as JSON; model binding uses the
/// parameterless constructor.
/// </summary>
public class CAno
{
    public int Pk_Ano { get; set; }
    public int Ano { get; set; }
    public string Fk_AnoLog { get; set; }
    public bool Bloqueado { get; set; }

    public CAno() { }

    public CAno(DTOAno o)
    {
        this.Pk_Ano = o.Pk_Ano;
        this.Ano = o.Ano;
        this.Fk_AnoLog = o.Fk_AnoLog;
        this.Bloqueado = o.Bloqueado;
    }
}
