// Stands in for the maker's InovarMais.Core library (namespace InovarMais.Core.Shared): the names of
// the databases (BdItem) and of the maker's applications (AppItem).
namespace InovarMais.Core.Shared
{
    /// <summary>
    /// The databases. Several names stand for one database: the aliases carry the same value, so
    /// SQL.SetConnectionString on one of them serves them all.
    /// </summary>
    public enum BdItem
    {
        InventarioBd = 1,
        AccessControl = 2,
        ContabilidadeBd = 3,
        IdentificacaoBd = 4,
        Imagens = 5,
        MisiBd = 6,
        RmDados = 7,

        // The inventory database.
        Base = InventarioBd,
        Inventario = InventarioBd,
        I_Inventario = InventarioBd,
        SobIm = InventarioBd,

        // The accounting database.
        Contabilidade = ContabilidadeBd,
        Contab = ContabilidadeBd,
        Ledger = ContabilidadeBd,
        InovarGold = ContabilidadeBd,
    }

    /// <summary>The maker's applications (menu of companion applications, sign-in).</summary>
    public enum AppItem
    {
        DRADETIX,
        BPM,
        FrotasPublico,
        Airc,
        Gecso,
        Icon,
        ICMDesd,
    }
}
