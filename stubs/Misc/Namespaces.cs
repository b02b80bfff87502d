// Stand-in for two outside namespaces that src names only in `using` lines (no member of them is used).
namespace SolneNixRedBlueTools { static class NamespaceMarker { } }
namespace Utilities { static class NamespaceMarker { } }
