namespace Rewired {
    /// <summary>
    /// Flight Pedals Template interface.
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {

        /// <summary>
        /// Gets the Left Pedal.
        /// </summary>
        IControllerTemplateAxis leftPedal { get; }

        /// <summary>
        /// Gets the Right Pedal.
        /// </summary>
        IControllerTemplateAxis rightPedal { get; }

        /// <summary>
        /// Gets the Slide.
        /// </summary>
        IControllerTemplateAxis slide { get; }
    }
}
