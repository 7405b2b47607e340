// Stand-in for Xam.Plugins.Settings: the app imports these namespaces and calls nothing of them.
namespace Plugin.Settings
{
    internal static class NamespaceMarker { }
}

namespace Plugin.Settings.Abstractions
{
    internal static class NamespaceMarker { }
}
