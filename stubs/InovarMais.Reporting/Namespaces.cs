// Stands in for the maker's report renderer (InovarMais.Reporting): a namespace that the program
// imports but from which it uses nothing. It holds one internal placeholder so that it exists.
namespace InovarMais.Reporting.Common { internal static class Placeholder { } }
