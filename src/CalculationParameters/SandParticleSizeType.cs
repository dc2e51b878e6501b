using Quarovan.Standard.Attributes;

namespace Quarovan.FlowSlide.Data.CalculationParameters
{
    /// <summary>
    /// In situ assumption of sand grain sizes.
    /// </summary>
    public enum SandParticleSizeType
    {
        /// <summary>
        /// Too fine sand.
        /// </summary>
        [LabelAttribute("TooFineSand")]
        TooFineSand = 0,

        /// <summary>
        /// Medium fine sand.
        /// </summary>
        [LabelAttribute("MediumFineSand")]
        MediumFineSand = 1,

        /// <summary>
        /// Coarse and gravel sand
        /// </summary>
        [LabelAttribute("CoarseSandAndGravel")]
        CoarseSandAndGravel = 2,
    }
}
