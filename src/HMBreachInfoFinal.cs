/*
 * Holds the final breach results for one sand cluster as a display object, with each stored value
 * shown read-only with a unit, order and number format. Every setter raises a before-change and an
 * after-change event around its assignment, so listeners can see both states. RatioSzToeSz0 has no
 * backing field and is computed on each read.
 */
using System.ComponentModel;
using Quarovan.Standard.Units;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;

namespace Quarovan.FlowSlide.Data
{
    public class HMBreachInfoFinal
    {
        /// <summary>
        /// Backing fields for the evented properties; writing them directly skips the change
        /// events.
        /// </summary>
        private double h0;
        private double sZBegin;
        private double sZToe;
        private int sandClusterId;
        private double computedPermeability;

        /// <summary>
        /// F0 formats the integer id without decimals.
        /// </summary>
        [FormatAttribute("F0")]
        [UnitAttribute(Quarovan.Standard.Units.UnitType.None), 
            ReadOnly(true), 
            PropertyOrder(0, 0),]        
        public int SandClusterId
        {
            get
            {
                return sandClusterId;
            }
            set
            {
                // The lambda names the property for listeners of both events.
                DataEventPublisher.BeforeChange<HMBreachInfoFinal>(this, x => x.SandClusterId);
                sandClusterId = value;
                DataEventPublisher.AfterChange<HMBreachInfoFinal>(this, x => x.SandClusterId);
            }
        }

        [ReadOnly(true), 
            UnitAttribute(Quarovan.Standard.Units.UnitType.Meter),
            PropertyOrder(1),
            FormatAttribute("F3")]
        public double H0
        {
            get
            {
                return h0;
            }
            set
            {
                DataEventPublisher.BeforeChange<HMBreachInfoFinal>(this, x => x.H0);
                h0 = value;
                DataEventPublisher.AfterChange<HMBreachInfoFinal>(this, x => x.H0);
            }
        }

        [LabelAttribute("sZToe"),
        Description("sZToe"),
        ReadOnly(true), 
        UnitAttribute(Quarovan.Standard.Units.UnitType.Stress), 
        PropertyOrder(2, 0),
        FormatAttribute("F3")]
        public double SZToe
        {
            get
            {
                return sZToe;
            }
            set
            {
                DataEventPublisher.BeforeChange<HMBreachInfoFinal>(this, x => x.SZToe);

                sZToe = value;

                DataEventPublisher.AfterChange<HMBreachInfoFinal>(this, x => x.SZToe);
            }
        }

        [ReadOnly(true), 
            UnitAttribute(Quarovan.Standard.Units.UnitType.Stress),
            PropertyOrder(2, 1),
            FormatAttribute("F3")]
        public double SZBegin
        {
            get
            {
                return sZBegin;
            }
            set
            {
                DataEventPublisher.BeforeChange<HMBreachInfoFinal>(this, x => x.SZBegin);

                sZBegin = value;

                DataEventPublisher.AfterChange<HMBreachInfoFinal>(this, x => x.SZBegin);
            }
        }

        [UnitAttribute(Quarovan.Standard.Units.UnitType.None), 
            PropertyOrder(2, 2),
            FormatAttribute("F3")]
        public double RatioSzToeSz0
        {
            get
            {
                // Plain double division, so SZToe 30 over SZBegin 60 gives 0.5, and an SZBegin of
                // 0 gives infinity or NaN rather than an exception. Although it is not marked
                // ReadOnly, it has no setter.
                return SZToe / SZBegin;
            }
        }

        [ReadOnly(true), 
            UnitAttribute(Quarovan.Standard.Units.UnitType.Permeability),
            FormatAttribute("F8")]
        public double ComputedPermeability
        {
            get { return computedPermeability; }
            set
            {
                DataEventPublisher.BeforeChange<HMBreachInfoFinal>(this, x => x.ComputedPermeability);
                computedPermeability = value;
                DataEventPublisher.AfterChange<HMBreachInfoFinal>(this, x => x.ComputedPermeability);
            }
        }
    }    
}
