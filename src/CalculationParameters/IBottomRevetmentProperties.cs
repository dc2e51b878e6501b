namespace Quarovan.FlowSlide.Data.CalculationParameters
{
    /// <summary>
    /// (Optional) Bottom revetment that should be used in the calculation.
    /// </summary>
    public interface IBottomRevetmentProperties
    {
        /// <summary>
        /// Gets or sets the bottom revetment length.
        /// </summary>
        /// <value>
        /// The bottom revetment length.
        /// </value>
        double BottomRevetmentLength { get; set; }

        /// <summary>
        /// Gets or sets the location x start bottom revetment.
        /// </summary>
        /// <value>
        /// The location x start bottom revetment.
        /// </value>
        double XStartBottomRevetment { get; set; }
    }
}
