// Stand-in for Nancy 1.x (and CsQuery) written for this project (Dradetix).
// These namespaces are imported by the project's files but nothing in them is used; each holds
// one internal placeholder so that the `using` compiles. Add no public types here (CS0104 risk).
namespace Nancy.Extensions { internal static class NamespacePlaceholder { } }
namespace Nancy.Json { internal static class NamespacePlaceholder { } }
namespace Nancy.Responses.Negotiation { internal static class NamespacePlaceholder { } }
namespace CsQuery.ExtensionMethods { internal static class NamespacePlaceholder { } }
