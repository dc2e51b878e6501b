/*
 * Holds the Sliq2D settings: two editable grid counts, plus saturation rate, fill-holes and
 * variable-beta values that are fixed in code. Visibility is delegated to an optional injected
 * callback.
 */
using System;
using Quarovan.Standard;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Units;
using System.ComponentModel;
using Quarovan.Standard.Validation;


namespace Quarovan.FlowSlide.Data.CalculationParameters
{
    public class CalculationParametersSliq2D : IVisibleEnabled
    {
        private int gridXCount = 20;
        private int gridYCount = 20;


        public CalculationParametersSliq2D()
        {
        }

        /// <summary>
        /// Always 1 and read-only; the 0 to 1 bounds only describe how the value is shown.
        /// </summary>
        [Format("F2")]
        [Unit(UnitType.Number)]
        [Minimum(0)]
        [Maximum(1)]
        [Label("Saturation rate")]
        [Description("Saturation rate above phreatic level")]
        public double Sr => 1;

        [Minimum(2)]
        [Maximum(100)]
        [Label("Grid points X")]
        [Description("Number of grid points in X-direction")]
        [Unit(UnitType.Number)]
        public int GridXCount
        {
            get => gridXCount;
            set
            {
                // Sends before and after notifications with the property name as a string, and
                // stores the value without checking the 2 to 100 range; GridYCount works the same
                // way.
                DataEventPublisher.BeforeChange(this, "GridXCount");
                gridXCount = value;
                DataEventPublisher.AfterChange(this, "GridXCount");
            }
        }

        [Maximum(100)]
        [Minimum(2)]
        [Label("Grid points Y")]
        [Description("Number of grid points in Y-direction")]
        [Unit(UnitType.Number)]
        public int GridYCount
        {
            get => gridYCount;
            set
            {
                DataEventPublisher.BeforeChange(this, "GridYCount");
                gridYCount = value;
                DataEventPublisher.AfterChange(this, "GridYCount");
            }
        }

        /// <summary>
        /// Fixed values: fill holes is always true and variable beta always false, and neither can
        /// be set.
        /// </summary>
        [Label("Fill holes")]
        [Description("Fill holes")]
        public bool IsFillHoles => true;

        [Label("Variable beta")]
        [Description("Variable beta")]
        public bool IsVariableBeta => false;

        #region Enabled/Visibility

        public Func<string, bool> IsVisibleInjection { get; set; }

        public bool IsVisible(string property)
        {
            // With no callback every property is visible; otherwise the callback decides. When the
            // owner is FlowSlideCalculationParameters, this is IsSliq2DVisible, which hides all
            // properties unless the Sliq2D flag is set.
            return IsVisibleInjection == null || IsVisibleInjection(property);
        }

        public bool IsEnabled(string property)
        {
            return true;
        }

        #endregion
    }
}
