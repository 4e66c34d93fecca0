// Stand-in for Rewired (input plugin): the Control Mapper UI namespace, which the game only names in a using line.
// A namespace is only seen by another assembly when it holds a type, hence the empty internal class.
namespace Rewired.UI.ControlMapper
{
    internal static class NamespaceAnchor
    {
    }
}
