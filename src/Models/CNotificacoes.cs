/*
 * Describes one notification shown to a user: its kind, a message, the action name, the related
 * table row and optional data. GetIdentificador joins kind, row id, the EncargoASE flag and the
 * user id into one key.
 */
using System.Collections.Generic;

namespace Dradetix.Models
{
    public class CNotificacoes
    {
        public const string TIPO_ACAO_CRIAR = "Criar";
        public const string TIPO_ACAO_CORRIGIR = "Corrigir";
        public const string TIPO_ACAO_VERIFICAR = "Verificar";
        /// <summary>
        /// The action name constants are plain strings.
        /// </summary>
        public const string TIPO_ACCAO_EXCEL = "Excel";
        public TiposNotificacao TipoNotificacao { get; set; }
        public string Descricao { get; set; }
        public string NomeAccao { get; set; }
        public int IdTabela { get; set; }
        public CInventario Dto { get; set; }
        public bool EncargoASE { get; set; }
        /// <summary>
        /// Neither constructor creates this list, so it stays null until a caller assigns it.
        /// </summary>
        public List<CInfo> Dados { get; set; }
        public bool OpcaoIgnorar { get; set; }
        public string IdUtilizador { get; set; }

        public enum TiposNotificacao
        {
            NENHUM = 0,
            CL_FUNCIONAL_INVALIDA = 1,
            COMPROMISSO_REGISTAR = 2,
            CL_PATRIMONIAL_INVALIDA = 3,
            SEM_CL_PATRIMONIAL = 4,
            BEM_SEM_TAXA_AMORT = 5,
            CL_DRADETIX_INVALIDA = 6,
            SEM_CONTA_SNC = 7,
            ALERTA_MANUTENCAO = 8,
            ALERTA_NOVA_OCORRENCIA = 9,
            ALERTA_OCORRENCIA_RESOLVIDA = 10,
        }

        public CNotificacoes()
        {
            TipoNotificacao = TiposNotificacao.NENHUM;
            Descricao = "";
            NomeAccao = "";
            Dto = new CInventario();
        }

        /// <summary>
        /// EncSASE is stored in EncargoASE. Leaving IdUtilizador null makes GetIdentificador omit
        /// the user part.
        /// </summary>
        public CNotificacoes(TiposNotificacao TipoNotificacao, string Descricao, string NomeAccao, int IdTabela, bool EncSASE, bool OpcaoIgnorar, string IdUtilizador = null)
        {
            this.TipoNotificacao = TipoNotificacao;
            this.Descricao = Descricao;
            this.NomeAccao = NomeAccao;
            this.IdTabela = IdTabela;
            EncargoASE = EncSASE;
            Dto = new CInventario();
            this.OpcaoIgnorar = OpcaoIgnorar;
            this.IdUtilizador = IdUtilizador;
        }


        public string GetIdentificador()
        {
            // The flag is written as 1 or 0 so the key holds a digit.
            int enc = 0;
            if (EncargoASE == true)
            {
                enc = 1;
            }

            // The enum prints by name, so kind BEM_SEM_TAXA_AMORT, IdTabela 42 and EncargoASE true
            // give "BEM_SEM_TAXA_AMORT#42#1".
            string id = TipoNotificacao + "#" + IdTabela + "#" + enc;
            // With a user id "u1" the key from the example above becomes
            // "BEM_SEM_TAXA_AMORT#42#1#u1". Without one, the same notification gives one key for
            // every user.
            if (!string.IsNullOrEmpty(IdUtilizador))
            {
                id += "#" + IdUtilizador;
            }
            return id;
        }
    }
}
