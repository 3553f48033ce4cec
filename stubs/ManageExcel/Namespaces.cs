// Stands in for the maker's Excel library ManageExcel: a namespace that the program imports but
// from which it uses nothing. It holds one internal placeholder so that it exists.
namespace ManageExcel.BLL.Erros { internal static class Placeholder { } }
