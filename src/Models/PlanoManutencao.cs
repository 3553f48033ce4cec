/*
 * Holds a plan record with a start date, a period in days, an optional execution date and the
 * inventory ids it covers, plus nested shapes for search filters, asset lists, alerts and
 * associated assets. The full constructor copies its arguments, keeps yyyy-MM-dd strings beside
 * the DateTime values, and calls CalculaDataAviso last, because that method reads DataInicio,
 * Periodicidade, DataExecutada and Finalizado. If any of those four change on an existing object,
 * CalculaDataAviso must be called again to keep DataAviso and DataAvisoStr in step.
 */
using System;
using System.Collections.Generic;

namespace Dradetix.Models
{



    public class PlanoManutencao
    {


        /// <summary>
        /// Every criterion is nullable or a string, so an empty filter carries only nulls.
        /// </summary>
        public class FiltroPesquisa
        {
            public int? FkResponsavel { get; set; }
            public int? RegistosPorPagina { get; set; }
            public DateTime? DataInferiorDesde { get; set; }
            public string TextoProcura { get; set; }
            public int? NinvInicial { get; set; }
            public int? NinvFinal { get; set; }
            public string DataInicialStr { get; set; }
            public string DataFinalStr { get; set; }
            public string Gestor { get; set; }



        }

        public class ListaBens
        {
            public DateTime DataInicio { get; set; }
            public double Periodicidade { get; set; }

            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public List<int> LstIdInventario { get; set; }
            public string DataInicioStr { get; set; }
            public int PkPlano { get; set; }
            public bool Finalizado { get; set; }



            /// <summary>
            /// Unlike the outer class, this constructor leaves LstIdInventario null.
            /// </summary>
            public ListaBens()
            {

            }

            /// <summary>
            /// DataInicioStr is derived only here; assigning DataInicio later through its property
            /// leaves the string unchanged.
            /// </summary>
            public ListaBens(DateTime DataInicio, double Periodicidade, string Titulo, string Descricao, List<int> LstIdInventario, int PkPlano, bool Finalizado)
            {
                this.DataInicio = DataInicio;
                this.DataInicioStr = DataInicio.ToString("yyyy-MM-dd");
                this.Periodicidade = Periodicidade;
                this.Titulo = Titulo;
                this.Descricao = Descricao;
                this.LstIdInventario = LstIdInventario;
                this.PkPlano = PkPlano;
                this.Finalizado = Finalizado;
            }
        }


        public class Alertas
        {
            public int PkPlano { get; set; }
            public int Numdias { get; set; }
            public string DescricaoAlerta { get; set; }

            public Alertas()
            {

            }

            public Alertas(int PkPlano, int Numdias, string DescricaoAlerta)
            {
                this.PkPlano = PkPlano;
                this.Numdias = Numdias;
                this.DescricaoAlerta = DescricaoAlerta;
            }
        }


        public class BensAssociados
        {
            public int NumInventario { get; set; }
            public string Nome { get; set; }
            public string Gestor { get; set; }
            public int Pk_Inventario { get; set; }
            public bool TemAbate { get; set; }

            public BensAssociados()
            {

            }

            /// <summary>
            /// Takes Pk_Inventario before NumInventario, which is the reverse of the property
            /// order, so positional calls must follow this order.
            /// </summary>
            public BensAssociados(int Pk_Inventario, int NumInventario, string Nome, string Gestor, bool TemAbate)
            {
                this.Pk_Inventario = Pk_Inventario;
                this.NumInventario = NumInventario;
                this.Nome = Nome;
                this.Gestor = Gestor;
                this.TemAbate = TemAbate;
            }

        }


        public int PkPlano { get; set; }
        public DateTime DataInicio { get; set; }
        public double Periodicidade { get; set; }
        public DateTime DataAviso { get; set; }
        public string Responsavel { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public int FkInventario { get; set; }
        public int FkResponsavel { get; set; }
        public DateTime? DataExecutada { get; set; }
        public string DataInicioStr { get; set; }
        public string DataAvisoStr { get; set; }
        public string DataExecutadaStr { get; set; }
        public string NumInventario { get; set; }
        public bool Finalizado { get; set; }

        public List<int> LstIdInventario { get; set; }


        /// <summary>
        /// Starts with an empty id list but leaves DataAviso at its default, so CalculaDataAviso
        /// should run once the fields are filled.
        /// </summary>
        public PlanoManutencao()
        {

            this.LstIdInventario = new List<int>();
        }

        public PlanoManutencao(int PkPlano, DateTime DataInicio, double Periodicidade, string Responsavel, string Titulo, string Descricao, int FkInventario, int FkResponsavel, DateTime? DataExecutada, string NumInventario, List<int> LstIdInventario, bool Finalizado)
        {
            this.PkPlano = PkPlano;
            this.DataInicio = DataInicio;
            this.DataInicioStr = DataInicio.ToString("yyyy-MM-dd");
            this.Periodicidade = Periodicidade;
            this.Responsavel = Responsavel;
            this.Titulo = Titulo;
            this.Descricao = Descricao;
            this.FkInventario = FkInventario;
            this.FkResponsavel = FkResponsavel;
            this.DataExecutada = DataExecutada;
            // An absent execution date gives an empty string rather than null.
            this.DataExecutadaStr = "";
            if (DataExecutada.HasValue)
            {

                this.DataExecutadaStr = Convert.ToDateTime(DataExecutada).ToString("yyyy-MM-dd");
            }
            this.NumInventario = NumInventario;
            // Stores the caller's list reference as given, so later changes to that list show up
            // here, and a null argument leaves the property null.
            this.LstIdInventario = LstIdInventario;
            this.Finalizado = Finalizado;
            // Must stay after the assignments above, since it reads the fields they set.
            CalculaDataAviso();
        }

        /// <summary>
        /// Picks the warning date from three cases. With a period of 30: a finalized plan with an
        /// execution date warns on that date, an unfinished executed plan warns 30 days after
        /// execution, and a plan never executed warns 30 days after the start. AddDays accepts
        /// fractions, so a period of 1.5 adds 36 hours, but DataAvisoStr keeps only the date.
        /// </summary>
        public void CalculaDataAviso()
        {
            if (this.DataExecutada.HasValue)
            {
                // A finalized plan does not repeat, so no period is added.
                if (this.Finalizado == true)
                {
                    this.DataAviso = Convert.ToDateTime(this.DataExecutada);
                }
                else
                {
                    this.DataAviso = Convert.ToDateTime(this.DataExecutada).AddDays(this.Periodicidade);
                }
                this.DataAvisoStr = this.DataAviso.ToString("yyyy-MM-dd");
            }
            else
            {
                // Finalizado is not checked here: a finalized plan with no execution date still
                // gets start plus period.
                this.DataAviso = this.DataInicio.AddDays(this.Periodicidade);
                this.DataAvisoStr = this.DataAviso.ToString("yyyy-MM-dd");
            }

        }
    }
}
