// Stand-in for the CAS (ads) plug-in: the game imports these namespaces but uses nothing from them.
namespace CAS { internal static class NamespacePlaceholder { } }
namespace CAS.GoldenScissors { internal static class NamespacePlaceholder { } }
