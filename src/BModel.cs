namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// The b model at geometric completion.
    /// </summary>
    public enum BModel
    {
        /// <summary>
        /// Fit.
        /// </summary>
        Fit = 0,

        /// <summary>
        /// User defined.
        /// </summary>
        Calc = 1,

        /// <summary>
        /// Constant.
        /// </summary>
        Constant = 2,
    }
}
