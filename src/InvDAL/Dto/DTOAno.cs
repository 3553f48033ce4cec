namespace InvDAL.Dto
{
    /// <summary>
    /// A civil/economic year as the data layer hands it out.
    /// </summary>
    public class DTOAno
    {
        public int Pk_Ano { get; set; }
        public int Ano { get; set; }
        public string Fk_AnoLog { get; set; }
        public bool Bloqueado { get; set; }

        public DTOAno(InvDAL.DAL.I_Ano a)
        {
            Pk_Ano = a.Pk_Ano;
            Ano = a.Ano;
            Fk_AnoLog = a.Fk_AnoLog;
            Bloqueado = a.Bloqueado;
        }
    }
}
