// Stand-in for DOTween (tweening plugin): the DG.Tweening namespace, which the game only names in using lines.
// A namespace is only seen by another assembly when it holds a type, hence the empty internal class.
namespace DG.Tweening
{
    internal static class NamespaceAnchor
    {
    }
}
