namespace Quarovan.FlowSlide.Data.CalculationParameters
{
    /// <summary>
    /// (Optional) Upper revetment that should be used in the calculation.
    /// </summary>
    public interface ITopRevetmentProperties
    {
        /// <summary>
        /// Gets the upper revetment length.
        /// </summary>
        /// <value>
        /// The upper revetment length.
        /// </value>        
        double TopRevetmentLength { get; set; }
    }
}
