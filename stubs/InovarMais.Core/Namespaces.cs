// Stands in for the maker's InovarMais.Core library: namespaces that the program imports but from
// which it uses nothing. Each holds one internal placeholder so that the namespace exists.
namespace InovarMais.Core.Classes { internal static class Placeholder { } }
namespace InovarMais.Core.Common { internal static class Placeholder { } }
namespace InovarMais.Core.Data { internal static class Placeholder { } }
namespace InovarMais.Core.DB { internal static class Placeholder { } }
namespace InovarMais.Core.Misc { internal static class Placeholder { } }
namespace InovarMais.Core.Security { internal static class Placeholder { } }
namespace InovarMais.Core.Support.SubSonic { internal static class Placeholder { } }
namespace InovarMais.Core.Extensions.DateTime { internal static class Placeholder { } }
namespace InovarMais.Core.Extensions.IO { internal static class Placeholder { } }
namespace InovarMais.Core.Extensions.Numeric { internal static class Placeholder { } }
namespace InovarMais.Core.Extensions.Reflection { internal static class Placeholder { } }
namespace InovarMais.Core.Extensions.Text { internal static class Placeholder { } }
