// Stand-in for the Unity engine: the namespaces that the scripts' using lines name and that hold nothing they call.
namespace UnityEngineInternal
{
    internal static class NamespaceMarker { }
}
