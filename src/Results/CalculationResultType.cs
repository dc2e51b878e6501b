namespace Quarovan.FlowSlide.Data.Results
{
    /// <summary>
    /// The results of a calculation
    /// </summary>
    public enum CalculationResultType
    {
        /// <summary>
        /// The result is not available
        /// </summary>
        ResultNotAvailable,

        /// <summary>
        /// The calculation passed
        /// </summary>
        ResultPassed,

        /// <summary>
        /// The calculation failed
        /// </summary>
        ResultFailed,

        /// <summary>
        /// The calculation generated a warning
        /// </summary>
        ResultWarning
    }
}
