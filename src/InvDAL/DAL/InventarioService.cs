/*
 * Reads and writes the school's single configuration record. The loader always reads key 1, while
 * the writer saves under whatever pk it is given, so only a save with pk 1 is seen again by
 * CarregaConfiguracoes.
 */
namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>
        /// The school's configuration (row 1), or null when there is none.
        /// </summary>
        public I_Configuracao CarregaConfiguracoes()
        {
            var conf = new I_Configuracao(1);
            // Callers must handle null, which is returned when row 1 is still IsNew.
            return conf.IsNew ? null : conf;
        }

        public void GravaConfiguracoes(int pk, string nomeEscola, string codEscola, string director, string coordenadorTecnico,
            double indice100, int fkAno, string morada, string telefone, string fax, string email, string utilizador,
            string[] co, string endPointContab, int anoLetivo, string nif)
        {
            var conf = new I_Configuracao(pk);
            // For a key with no row, the key is set on the new record so it is saved under pk.
            if (conf.IsNew)
                conf.Pk_Configuracao = pk;
            conf.NomeEscola = nomeEscola;
            conf.CodEscola = codEscola;
            conf.Director = director;
            conf.CoordenadorTecnico = coordenadorTecnico;
            conf.Indice100 = indice100;
            conf.Fk_Ano = fkAno;
            conf.Morada = morada;
            conf.Telefone = telefone;
            conf.Fax = fax;
            conf.EMail = email;
            // co must have at least five elements: fewer throw IndexOutOfRangeException, a null
            // array throws NullReferenceException, and any beyond the fifth are ignored.
            conf.CO1 = co[0];
            conf.CO2 = co[1];
            conf.CO3 = co[2];
            conf.CO4 = co[3];
            conf.CO5 = co[4];
            conf.EndPointContab = endPointContab;
            conf.AnoLetivo = anoLetivo;
            conf.NIF = nif;
            conf.Save(utilizador);
        }
    }
}
