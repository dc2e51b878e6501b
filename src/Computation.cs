namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// Computation
    /// </summary>
    public enum Computation
    {
        /// <summary>
        /// Dike breach
        /// </summary>
        Breach = 66,

        /// <summary>
        /// No documentation is shown for this value.
        /// </summary>
        Turb = 84
    }
}
