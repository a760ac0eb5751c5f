// Stand-ins for the FMOD and CAS plug-ins: the game imports these namespaces but uses nothing from them.
// (No type named Debug here: it would clash with UnityEngine.Debug in files importing both.)
namespace FMOD { internal static class NamespacePlaceholder { } }
namespace CAS { internal static class NamespacePlaceholder { } }
namespace CAS.GoldenScissors { internal static class NamespacePlaceholder { } }
