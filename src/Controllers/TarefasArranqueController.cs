/*
 * Runs the start-up tasks for the logged-in user on POST api/tarefas/arranque and answers with an
 * empty success message and status 200.
 */
using Dradetix.Services;
using Nancy;


namespace Dradetix.Controllers
{
    public class TarefasArranqueController : SecureNancyModule
    {
        public TarefasArranqueController()
        {
            Post["api/tarefas/arranque"] = x =>
            {
                UserIdentity userIdentity = (UserIdentity)this.Context.CurrentUser;
                return ExecutaTarefasArranque();
            };
        }

        public Response ExecutaTarefasArranque()
        {
            // The current user's login name is the only input
            // TarefasArranqueService.ProcessaTarefas receives.
            string Login = Context.CurrentUser.UserName;
            TarefasArranqueService servTarefas = new TarefasArranqueService();
            servTarefas.ProcessaTarefas(Login);
            return Utils.EnviarMensagemSucesso("", HttpStatusCode.OK);
        }
    }
}
