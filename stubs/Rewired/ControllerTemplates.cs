// Stand-in for Rewired (input plugin): the controller template interfaces that the game's copy of IFlightPedalsTemplate builds on.
namespace Rewired
{
    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }
}
