using System.Net;

namespace Dradetix.Models
{
    /// <summary>
    /// Reply of the API: the data, whether it succeeded, a message and the status.
    /// </summary>
    public class APIResponse<T>
    {
        public T Dados { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Detalhe { get; set; }
        public HttpStatusCode Status { get; set; }

        public APIResponse()
        {
        }

        public APIResponse(T dados, bool success, string message, string detalhe, HttpStatusCode status)
        {
            Atualiza(dados, success, message, detalhe, status);
        }

        public void Atualiza(T dados, bool success, string message, string detalhe, HttpStatusCode status)
        {
            Dados = dados;
            Success = success;
            Message = message;
            Detalhe = detalhe;
            Status = status;
        }
    }
}
