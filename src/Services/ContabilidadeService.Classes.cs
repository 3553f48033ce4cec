/*
 * Defines three plain data holders nested in ContabilidadeService. Each has a parameterless
 * constructor that sets its string members to empty strings instead of null. Two of them also have
 * a constructor that fills every property from arguments. They carry no logic and share no state.
 */
#define CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Dradetix.Models;
using ContabilidadeDAL;
using ContabilidadeDAL.DALDTOs;
using i9.Telemetry2;
using InovarMais.Core.Extensions.Data;
using InvDAL;
using InvDAL.Dto;
using SubSonic;
using InvDAL.DAL;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        // ReSharper disable once InconsistentNaming
        public class ContasSubstituir
        {
            public string ContaSubstituir { get; set; }
            public CDadosAnalitica Dados { get; set; }
            public int AnoLetivo { get; set; }

            /// <summary>
            /// Dados is never null on a freshly built instance, so callers can set its members
            /// directly; AnoLetivo stays 0 until assigned.
            /// </summary>
            public ContasSubstituir()
            {
                ContaSubstituir = "";
                Dados = new CDadosAnalitica();
            }
        }

        // ReSharper disable once InconsistentNaming
        public class ClasseAmortizacoes
        {
            public string Classe6 { get; set; }
            public string Classe42 { get; set; }
            public string Classe48 { get; set; }
            public string Descricao { get; set; }
            public string ContaSNC { get; set; }

            public ClasseAmortizacoes()
            {
                Classe6 = "";
                Classe42 = "";
                Classe48 = "";
                Descricao = "";
                ContaSNC = "";
            }

            /// <summary>
            /// The parameter order (Descricao, Classe42, Classe6, Classe48, ContaSNC) differs from
            /// the property order, so positional calls must follow this signature or values land in
            /// the wrong properties.
            /// </summary>
            public ClasseAmortizacoes(string Descricao, string Classe42, string Classe6, string Classe48, string ContaSNC)
            {
                this.Classe6 = Classe6;
                this.Classe42 = Classe42;
                this.Classe48 = Classe48;
                this.Descricao = Descricao;
                this.ContaSNC = ContaSNC;
            }
        }

        // ReSharper disable once InconsistentNaming
        public class AmortizacaoCorrente
        {
            // ReSharper disable once InconsistentNaming
            public int IdInv { get; set; }
            public int NumInv { get; set; }
            public double AmortCor { get; set; }
            public bool TemAmort { get; set; }
            public int Ano { get; set; }
            public int Mes { get; set; }
            public string Clpat { get; set; }
            public string ContaSNC { get; set; }

            /// <summary>
            /// Only the two strings are initialised; IdInv, NumInv, Ano, Mes and AmortCor stay 0
            /// and TemAmort false until set.
            /// </summary>
            public AmortizacaoCorrente()
            {
                this.Clpat = "";
                this.ContaSNC = "";
            }

            /// <summary>
            /// ValorAmort is stored in AmortCor and ClPatrimonial in Clpat; values are copied as
            /// given, with no range check on Ano or Mes.
            /// </summary>
            public AmortizacaoCorrente(int IdInv, int NumInv, double ValorAmort, bool TemAmort, int Ano, int Mes, string ClPatrimonial, string ContaSNC)
            {
                this.IdInv = IdInv;
                this.NumInv = NumInv;
                this.AmortCor = ValorAmort;
                this.TemAmort = TemAmort;
                this.Ano = Ano;
                this.Mes = Mes;
                this.Clpat = ClPatrimonial;
                this.ContaSNC = ContaSNC;
            }
        }
    }
}
