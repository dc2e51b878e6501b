using System;

namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// The global calculation preference
    /// </summary>
    [Flags]
    public enum UseFlowSlideCalculation
    {
        /// <summary>
        /// None calculation
        /// </summary>
        None = 0,

        /// <summary>
        /// Global calculation
        /// </summary>
        Global = 1,

        /// <summary>
        /// CUR calculation
        /// </summary>
        Cur = 2,

        /// <summary>
        /// Detailed calculation
        /// </summary>
        Detailed = 4,

        /// <summary>
        /// SLIQ2D calculation
        /// </summary>
        Sliq2D = 8,

        /// <summary>
        /// HM Breach calculation
        /// </summary>
        HMBreach = 16,

        /// <summary>
        /// All calculations
        /// </summary>
        All = Global | Cur | Detailed | Sliq2D | HMBreach
    }
}
