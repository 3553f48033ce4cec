namespace InvDAL.AcessoMenusAlunos
{
    /// <summary>
    /// One profile's rights on one menu, as kept in the stored menu configuration.
    /// </summary>
    public class configuracaodeAcesso
    {
        public string NomePerfil { get; set; }
        public int IdMenu { get; set; }
        public string NomeMenu { get; set; }
        public bool PCriar { get; set; }
        public bool PEditar { get; set; }
        public bool PApagar { get; set; }
        /// <summary>The menu is hidden from the profile.</summary>
        public bool SemAcesso { get; set; }
    }
}
