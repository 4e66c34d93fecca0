// Stand-in for NaughtyAttributes (inspector attributes plugin): its namespace, which the game only names in a using line.
// A namespace is only seen by another assembly when it holds a type, hence the empty internal class.
namespace NaughtyAttributes
{
    internal static class NamespaceAnchor
    {
    }
}
