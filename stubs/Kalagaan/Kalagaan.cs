// Stand-in for the Kalagaan assets (animation plugins): their namespace, which the game only names in a using line.
// A namespace is only seen by another assembly when it holds a type, hence the empty internal class.
namespace Kalagaan
{
    internal static class NamespaceAnchor
    {
    }
}
