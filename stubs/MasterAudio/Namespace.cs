// Stand-in for the DarkTonic.MasterAudio asset: the scripts only import its namespace, so it holds one internal marker type.
namespace DarkTonic.MasterAudio
{
    internal static class NamespaceMarker { }
}
