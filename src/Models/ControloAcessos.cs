/*
 * Plain record of one access-log sign-in: session and user keys, login, name, IP and entry time.
 */
using System;

namespace Dradetix.Models
{
    /// <summary>
    /// One sign-in of the access log.
    /// </summary>
    public class ControloAcessos
    {
        public int PK_Sessao { get; set; }
        public int PK_Utilizador { get; set; }
        public string Login { get; set; }
        public string Nome { get; set; }
        public bool UtilizadorInovar { get; set; }
        public string IP { get; set; }
        public DateTime DataEntrada { get; set; }
        /// <summary>
        /// Entry time as text; nothing here derives it from DataEntrada.
        /// </summary>
        public string DataEntradaStr { get; set; }
    }
}
