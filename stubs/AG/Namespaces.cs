// Stand-in for the AG library (the porting framework): its namespaces that the game only names in using lines.
// A namespace is only seen by another assembly when it holds a type, hence the empty internal classes.
namespace AG.Logging
{
    internal static class NamespaceAnchor
    {
    }
}

namespace AG.AudioSystem
{
    internal static class NamespaceAnchor
    {
    }
}

namespace AG.CardGame.Runtime
{
    internal static class NamespaceAnchor
    {
    }
}

namespace AG.GameAssets.Runtime
{
    internal static class NamespaceAnchor
    {
    }
}

namespace AG.Lib.Runtime.NGG
{
    internal static class NamespaceAnchor
    {
    }
}

namespace AG.Lib.Runtime.SDK
{
    internal static class NamespaceAnchor
    {
    }
}
