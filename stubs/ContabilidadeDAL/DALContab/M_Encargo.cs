// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using System;
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// Budget commitments (charges); an ASE charge is found by FK_EncargoSASE.
    /// </summary>
    public partial class M_Encargo : ActiveRecord<M_Encargo>
    {
        public M_Encargo() { }
        public M_Encargo(object keyID) { LoadByKey(keyID); }
        public M_Encargo(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The schema declares only these nine columns, with PK_Encargo as its sole key. A charge's
        /// other fields, if the real M_Encargo table has more, are not available through this stub.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("M_Encargo", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_Encargo, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_EncargoSASE, typeof(int)),
            new TableSchema.TableColumn(Columns.AnoEconomico, typeof(int)),
            new TableSchema.TableColumn(Columns.NumeroRDF, typeof(int)),
            new TableSchema.TableColumn(Columns.DataRDF, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.NumeroRequisicao, typeof(int)),
            new TableSchema.TableColumn(Columns.NumeroFatura, typeof(string)),
            new TableSchema.TableColumn(Columns.ObservacoesEncargo, typeof(string)),
            new TableSchema.TableColumn(Columns.ValorTotalComIva, typeof(double)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_EncargoColumn { get { return Schema.GetColumn(Columns.PK_Encargo); } }
        public static TableSchema.TableColumn FK_EncargoSASEColumn { get { return Schema.GetColumn(Columns.FK_EncargoSASE); } }
        public static TableSchema.TableColumn AnoEconomicoColumn { get { return Schema.GetColumn(Columns.AnoEconomico); } }
        public static TableSchema.TableColumn NumeroRDFColumn { get { return Schema.GetColumn(Columns.NumeroRDF); } }
        public static TableSchema.TableColumn DataRDFColumn { get { return Schema.GetColumn(Columns.DataRDF); } }
        public static TableSchema.TableColumn NumeroRequisicaoColumn { get { return Schema.GetColumn(Columns.NumeroRequisicao); } }
        public static TableSchema.TableColumn NumeroFaturaColumn { get { return Schema.GetColumn(Columns.NumeroFatura); } }
        public static TableSchema.TableColumn ObservacoesEncargoColumn { get { return Schema.GetColumn(Columns.ObservacoesEncargo); } }
        public static TableSchema.TableColumn ValorTotalComIvaColumn { get { return Schema.GetColumn(Columns.ValorTotalComIva); } }

        public struct Columns
        {
            public static string PK_Encargo = "PK_Encargo";
            public static string FK_EncargoSASE = "FK_EncargoSASE";
            public static string AnoEconomico = "AnoEconomico";
            public static string NumeroRDF = "NumeroRDF";
            public static string DataRDF = "DataRDF";
            public static string NumeroRequisicao = "NumeroRequisicao";
            public static string NumeroFatura = "NumeroFatura";
            public static string ObservacoesEncargo = "ObservacoesEncargo";
            public static string ValorTotalComIva = "ValorTotalComIva";
        }

        public int PK_Encargo { get { return GetColumnValue<int>(Columns.PK_Encargo); } set { SetColumnValue(Columns.PK_Encargo, value); } }
        public int FK_EncargoSASE { get { return GetColumnValue<int>(Columns.FK_EncargoSASE); } set { SetColumnValue(Columns.FK_EncargoSASE, value); } }
        public int AnoEconomico { get { return GetColumnValue<int>(Columns.AnoEconomico); } set { SetColumnValue(Columns.AnoEconomico, value); } }
        public int NumeroRDF { get { return GetColumnValue<int>(Columns.NumeroRDF); } set { SetColumnValue(Columns.NumeroRDF, value); } }
        public DateTime DataRDF { get { return GetColumnValue<DateTime>(Columns.DataRDF); } set { SetColumnValue(Columns.DataRDF, value); } }
        public int NumeroRequisicao { get { return GetColumnValue<int>(Columns.NumeroRequisicao); } set { SetColumnValue(Columns.NumeroRequisicao, value); } }
        public string NumeroFatura { get { return GetColumnValue<string>(Columns.NumeroFatura); } set { SetColumnValue(Columns.NumeroFatura, value); } }
        public string ObservacoesEncargo { get { return GetColumnValue<string>(Columns.ObservacoesEncargo); } set { SetColumnValue(Columns.ObservacoesEncargo, value); } }
        public double ValorTotalComIva { get { return GetColumnValue<double>(Columns.ValorTotalComIva); } set { SetColumnValue(Columns.ValorTotalComIva, value); } }
    }

    public class M_EncargoCollection : BindingListEx<M_Encargo> { }
}
