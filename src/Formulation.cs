namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// uzfk (rughes) formulations
    /// </summary>
    public enum Formulation
    {
        /// <summary>
        /// Vanichmanon (1.0/cos(arctan(slope)))
        /// </summary>
        Variant1 = 1,

        /// <summary>
        /// Verruijt
        /// </summary>
        Variant2 = 2
    }
}
