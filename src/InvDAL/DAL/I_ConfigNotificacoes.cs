/*
 * Maps rows of the I_ConfigNotificacoes table onto an ActiveRecord class. Each row has a string
 * identifier, a type, a description, an active flag and audit fields. Schema declares the columns,
 * Columns holds the names, and each property reads or writes its value by that name.
 * I_ConfigNotificacoesCollection holds lists of rows.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Notifications a user dismissed (Ativo 0) or restored, by identifier.
    /// </summary>
    public partial class I_ConfigNotificacoes : ActiveRecord<I_ConfigNotificacoes>
    {
        public I_ConfigNotificacoes() { }
        /// <summary>
        /// Loads by the int key PK_ConfigNotificacoes, not by the string Identificador.
        /// </summary>
        public I_ConfigNotificacoes(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Pass Columns.Identificador and the identifier string to load a row by identifier; which
        /// row comes back when several match is left to LoadByParam.
        /// </summary>
        public I_ConfigNotificacoes(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Every column here has a static accessor, and each property reads with the declared type
        /// except ModifiedOn, which is read as DateTime?.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_ConfigNotificacoes", "Inventario",
            new TableSchema.TableColumn(Columns.PK_ConfigNotificacoes, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Identificador, typeof(string)),
            new TableSchema.TableColumn(Columns.TipoNotificacao, typeof(string)),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.Ativo, typeof(bool)),
            new TableSchema.TableColumn(Columns.ModifiedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(DateTime)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_ConfigNotificacoesColumn { get { return Schema.GetColumn(Columns.PK_ConfigNotificacoes); } }
        public static TableSchema.TableColumn IdentificadorColumn { get { return Schema.GetColumn(Columns.Identificador); } }
        public static TableSchema.TableColumn TipoNotificacaoColumn { get { return Schema.GetColumn(Columns.TipoNotificacao); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn AtivoColumn { get { return Schema.GetColumn(Columns.Ativo); } }
        public static TableSchema.TableColumn ModifiedByColumn { get { return Schema.GetColumn(Columns.ModifiedBy); } }
        public static TableSchema.TableColumn ModifiedOnColumn { get { return Schema.GetColumn(Columns.ModifiedOn); } }

        public struct Columns
        {
            public static string PK_ConfigNotificacoes = "PK_ConfigNotificacoes";
            public static string Identificador = "Identificador";
            public static string TipoNotificacao = "TipoNotificacao";
            public static string Descricao = "Descricao";
            public static string Ativo = "Ativo";
            public static string ModifiedBy = "ModifiedBy";
            public static string ModifiedOn = "ModifiedOn";
        }

        public int PK_ConfigNotificacoes { get { return GetColumnValue<int>(Columns.PK_ConfigNotificacoes); } set { SetColumnValue(Columns.PK_ConfigNotificacoes, value); } }
        /// <summary>
        /// A string separate from the int key; this class does not enforce that it is unique.
        /// </summary>
        public string Identificador { get { return GetColumnValue<string>(Columns.Identificador); } set { SetColumnValue(Columns.Identificador, value); } }
        public string TipoNotificacao { get { return GetColumnValue<string>(Columns.TipoNotificacao); } set { SetColumnValue(Columns.TipoNotificacao, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        /// <summary>
        /// A plain bool. Switching a notification off or back on only changes this value, and
        /// nothing else in the class reacts to it.
        /// </summary>
        public bool Ativo { get { return GetColumnValue<bool>(Columns.Ativo); } set { SetColumnValue(Columns.Ativo, value); } }
        public string ModifiedBy { get { return GetColumnValue<string>(Columns.ModifiedBy); } set { SetColumnValue(Columns.ModifiedBy, value); } }
        /// <summary>
        /// Read as nullable DateTime?, as in I_CentroCustos; nothing in this class sets it or
        /// ModifiedBy.
        /// </summary>
        public DateTime? ModifiedOn { get { return GetColumnValue<DateTime?>(Columns.ModifiedOn); } set { SetColumnValue(Columns.ModifiedOn, value); } }
    }

    public class I_ConfigNotificacoesCollection : BindingListEx<I_ConfigNotificacoes> { }
}
