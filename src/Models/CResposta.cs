namespace Dradetix.Models
{
    /// <summary>
    /// The reply of a create route: whether it was done, the message, and the record created.
    /// </summary>
    public class CResposta
    {
        public bool Status { get; set; }
        public string Msg { get; set; }
        public object Conteudo { get; set; }

        public CResposta(bool status, string msg, object conteudo = null)
        {
            Status = status;
            Msg = msg;
            Conteudo = conteudo;
        }
    }
}
