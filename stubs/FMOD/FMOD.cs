// Stand-in for the FMOD plug-in: the game imports this namespace but uses nothing from it.
// (No type named Debug here: it would clash with UnityEngine.Debug in files importing both.)
namespace FMOD { internal static class NamespacePlaceholder { } }
