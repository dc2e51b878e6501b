/*
 * Groups the parameter sets of a flow-slide calculation with a flag value that says which
 * calculations are used. The Detailed, Sliq2D and HMBreach setters give each new set a visibility
 * callback and take it back from the set being replaced. Each callback reads the current flags
 * when it is called, so changing UseFlowSlideCalculation changes visibility without any rewiring.
 * The General set gets no callback.
 */
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Validation;

namespace Quarovan.FlowSlide.Data.CalculationParameters
{
    public class FlowSlideCalculationParameters
    {
        private CalculationParametersHMBreach calculationParametersHMBreach;
        private CalculationParametersSliq2D calculationParametersSliq2D;
        private CalculationParametersDetailed calculationParametersDetailed;
        /// <summary>
        /// Created by the initializer rather than through the setter, because the general set has
        /// no visibility callback to wire.
        /// </summary>
        private CalculationParametersGeneral calculationParametersGeneral = new CalculationParametersGeneral();
        /// <summary>
        /// The default is Global and Detailed, so the Detailed set is visible while Sliq2D and
        /// HMBreach stay hidden until their flags are added.
        /// </summary>
        private UseFlowSlideCalculation useFlowSlideCalculation = UseFlowSlideCalculation.Global | UseFlowSlideCalculation.Detailed;
        /// <summary>
        /// Detailed, Sliq2D and HMBreach are assigned through their properties so the visibility
        /// callbacks are wired.
        /// </summary>
        public FlowSlideCalculationParameters()
        {
            CalculationParametersDetailed = new CalculationParametersDetailed();
            CalculationParametersSliq2D = new CalculationParametersSliq2D();
            CalculationParametersHMBreach = new CalculationParametersHMBreach();
        }

        public UseFlowSlideCalculation UseFlowSlideCalculation
        {
            get
            {
                return useFlowSlideCalculation;
            }
            set
            {
                // Only the flags change here; the wired callbacks read this field on every call,
                // so the parameter sets need no update.
                this.BeforeChange(x => x.UseFlowSlideCalculation);
                useFlowSlideCalculation = value;
                this.AfterChange(x => x.UseFlowSlideCalculation);
            }
        }

        [Validate]
        public CalculationParametersDetailed CalculationParametersDetailed
        {
            get
            {
                return calculationParametersDetailed;
            }
            set
            {
                this.BeforeChange(x => x.CalculationParametersDetailed);

                // Clearing the callback on the old set stops it from following this object's flags
                // once it is detached. On the first assignment from the constructor the field is
                // still null, so this step is skipped.
                if (calculationParametersDetailed != null)
                {
                    calculationParametersDetailed.IsVisibleInjection = null;
                }

                calculationParametersDetailed = value;

                if (calculationParametersDetailed != null)
                {
                    calculationParametersDetailed.IsVisibleInjection = IsDetailedCheckVisible;
                }

                this.AfterChange(x => x.CalculationParametersDetailed);

            }
        }

        [Validate]
        [XmlOldName("CalculationParametersRevetment")]
        public CalculationParametersGeneral CalculationParametersGeneral
        {
            get
            {
                return calculationParametersGeneral;
            }
            set
            {
                this.BeforeChange(x => x.CalculationParametersGeneral);

                // Replaced without any callback wiring, and a null value is stored as is.
                calculationParametersGeneral = value;

                this.AfterChange(x => x.CalculationParametersGeneral);
            }
        }

        [Validate]
        public CalculationParametersSliq2D CalculationParametersSliq2D
        {
            get
            {
                return calculationParametersSliq2D;
            }
            set
            {
                this.BeforeChange(x => x.CalculationParametersSliq2D);

                if (calculationParametersSliq2D != null)
                {
                    calculationParametersSliq2D.IsVisibleInjection = null;
                }

                calculationParametersSliq2D = value;

                if (calculationParametersSliq2D != null)
                {
                    // Same detach-then-attach order as for the Detailed set, here using
                    // IsSliq2DVisible.
                    calculationParametersSliq2D.IsVisibleInjection = IsSliq2DVisible;
                }

                this.AfterChange(x => x.CalculationParametersSliq2D);
            }
        }

        [Validate]
        public CalculationParametersHMBreach CalculationParametersHMBreach
        {
            get
            {
                return calculationParametersHMBreach;
            }
            set
            {
                this.BeforeChange(x => x.CalculationParametersHMBreach);

                if (calculationParametersHMBreach != null)
                {
                    calculationParametersHMBreach.IsVisibleInjection = null;
                }

                calculationParametersHMBreach = value;

                if (calculationParametersHMBreach != null)
                {
                    calculationParametersHMBreach.IsVisibleInjection = IsHMBreachVisible;
                }

                this.AfterChange(x => x.CalculationParametersHMBreach);
            }
        }



        /// <summary>
        /// The property name is ignored, so each set is shown or hidden as a whole. HasFlag is true
        /// only when every bit of its argument is set in the current flags. With the default Global
        /// | Detailed this check returns true, while the Sliq2D and HMBreach checks return false.
        /// </summary>
        public bool IsDetailedCheckVisible(string propertyName)
        {
            return useFlowSlideCalculation.HasFlag(UseFlowSlideCalculation.Detailed);
        }

        public bool IsSliq2DVisible(string propertyName)
        {
            return useFlowSlideCalculation.HasFlag(UseFlowSlideCalculation.Sliq2D);
        }

        public bool IsHMBreachVisible(string propertyName)
        {
            return useFlowSlideCalculation.HasFlag(UseFlowSlideCalculation.HMBreach);
        }
    }
}
