/*
 * Holds the detailed inputs of a flow-slide calculation as bindable properties, with backing
 * fields that start from fixed defaults. Every setter goes through
 * DataEventPublisherHelper.SetAndNotify2, which gets the backing field by out reference and a
 * lambda naming the property, so storing the value and notifying happen in one call. Four
 * quantities are described stochastically by a mean, a distribution type and a standard deviation.
 * Eleven of these members are marked ReadOnly, and IsEnabled reports the same eleven as disabled.
 * IsVisible always hides one property and otherwise defers to an optional injected predicate.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Quarovan.Probabilistic;
using Quarovan.Standard;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using Quarovan.Standard.Reflection;
using Quarovan.Standard.Validation;
using Quarovan.Standard.Units;

namespace Quarovan.FlowSlide.Data.CalculationParameters
{
    /// <summary>
    /// Implements IVisibleEnabled so callers can ask, by property name, whether a property is shown
    /// and whether it may be edited. The answers come from the hand-written checks in IsVisible and
    /// IsEnabled, not from the attributes on the properties.
    /// </summary>
    public class CalculationParametersDetailed : IVisibleEnabled
    {
        /// <summary>
        /// These five fields have no initializer, so they start at the language default of zero
        /// until a setter assigns them.
        /// </summary>
        double cohesiveLayersFactor;
        double consideredDikeLength;
        double criticalRetrogressionLength;
        double migrationVelocity;
        int requiredProbabilityOfFailure;
        /// <summary>
        /// The four stochastic quantities are kept as mean, standard deviation and distribution
        /// triples. For example, the lower-part slope starts at mean 16.8 with standard deviation
        /// 7.1 and a LogNormal distribution, while the area ratio starts at 1.4 with 0.1 and
        /// Normal.
        /// </summary>
        double areaRatio = 1.4;
        DistributionType distAreaRatio = DistributionType.Normal;
        DistributionType distRelativeHeightUpperPart = DistributionType.Normal;
        DistributionType distSlopeLowerPart = DistributionType.LogNormal;
        DistributionType distSlopeUpperSteepPart = DistributionType.LogNormal;
        double probabilityOfFailureFlowSlide = 1.0;
        double relativeHeightUpperPart = 0.43;
        double slopeLowerPart = 16.8;
        double slopeUpperSteepPart = 2.9;
        double stdAreaRatio = 0.1;
        double stdRelativeHeightUpperPart = 0.06;
        double stdSlopeLowerPart = 7.1;
        double stdSlopeUpperSteepPart = 1.7;


        /// <summary>
        /// The Minimum and Maximum attributes declare the range 1 to 1000000 as metadata only. The
        /// setter below passes the value to the helper without comparing it to these bounds itself.
        /// </summary>
        [UnitAttribute(UnitType.Integer)]
        [MinimumAttribute(1, true)]
        [MaximumAttribute(1000000, true)]
        public int RequiredProbabilityOfFailure
        {
            get { return requiredProbabilityOfFailure; }
            set
            {
                // Because the field is passed as out, the language requires the helper to assign
                // it before returning normally. The lambda tells the helper which property
                // changed, so a copied setter must point the lambda at its own property or
                // notifications will name the wrong one.
                DataEventPublisherHelper.SetAndNotify2(this, out requiredProbabilityOfFailure, value,
                    cpd => cpd.RequiredProbabilityOfFailure, true, true);
            }
        }

        /// <summary>
        /// A fraction from 0 to 1, shown as a percentage. The field default is 1, that is 100 %.
        /// </summary>
        [MinimumAttribute(0.0)]
        [MaximumAttribute(1.0)]
        [FormatAttribute("F2")]
        [Description("Percentage probability of failure flow slide")]
        [UnitAttribute(UnitType.Percentage)]
        public double ProbabilityOfFailureFlowSlide
        {
            get { return probabilityOfFailureFlowSlide; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out probabilityOfFailureFlowSlide, value, cpd => cpd.ProbabilityOfFailureFlowSlide,
                        true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [FormatAttribute("F2")]
        [MinimumAttribute(1.0)]
        [MaximumAttribute(5.0)]
        public double AreaRatio
        {
            get { return areaRatio; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out areaRatio, value, cpd => cpd.AreaRatio, 
                    true, true);
            }
        }

        [UnitAttribute(UnitType.Length)]
        [MinimumAttribute(1.0)]
        [MaximumAttribute(10000.0)]
        [FormatAttribute("F2")]
        public double ConsideredDikeLength
        {
            get { return consideredDikeLength; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out consideredDikeLength, value, cpd => cpd.ConsideredDikeLength, 
                    true, true);
            }
        }

        [UnitAttribute(UnitType.Length)]
        [FormatAttribute("F3")]
        [MinimumAttribute(0.001)]
        [MaximumAttribute(1000.0)]
        public double CriticalRetrogressionLength
        {
            get { return criticalRetrogressionLength; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out criticalRetrogressionLength, value, cpd => cpd.CriticalRetrogressionLength,
                    true, true);
            }
        }

        /// <summary>
        /// ReadOnly(true) from System.ComponentModel tells property editors such as a PropertyGrid
        /// not to allow editing. The public setter still works from code. The eleven members with
        /// this attribute are exactly the ones IsDisabledStochasticProperty lists.
        /// </summary>
        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        [MinimumAttribute(0.01)]
        [MaximumAttribute(1000000)]
        [FormatAttribute("F2")]
        public double SlopeUpperSteepPart
        {
            get { return slopeUpperSteepPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out slopeUpperSteepPart, value, cpd => cpd.SlopeUpperSteepPart,
                    true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)] 
        [MinimumAttribute(0.01)]
        [MaximumAttribute(1000000)]
        [FormatAttribute("F2")]
        public double SlopeLowerPart
        {
            get { return slopeLowerPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out slopeLowerPart, value, cpd => cpd.SlopeLowerPart,
                    true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        [MinimumAttribute(0.001)]
        [MaximumAttribute(1000000)]
        [FormatAttribute("F2")]
        public double RelativeHeightUpperPart
        {
            get { return relativeHeightUpperPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out relativeHeightUpperPart, value, cpd => cpd.RelativeHeightUpperPart,
                    true, true);
            }
        }

        /// <summary>
        /// Distribution types carry no range or format attributes because they are enum values; the
        /// default here is Normal.
        /// </summary>
        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        public DistributionType DistAreaRatio
        {
            get { return distAreaRatio; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out distAreaRatio, value, cpd => cpd.DistAreaRatio,
                    true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        public DistributionType DistSlopeUpperSteepPart
        {
            get { return distSlopeUpperSteepPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out distSlopeUpperSteepPart, value, cpd => cpd.DistSlopeUpperSteepPart,
                    true, true);
            }
        }


        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        public DistributionType DistSlopeLowerPart
        {
            get { return distSlopeLowerPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out distSlopeLowerPart, value, cpd => cpd.DistSlopeLowerPart,
                    true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        public DistributionType DistRelativeHeightUpperPart
        {
            get { return distRelativeHeightUpperPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out distRelativeHeightUpperPart, value, cpd => cpd.DistRelativeHeightUpperPart,
                    true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        [MinimumAttribute(0.0)]
        [MaximumAttribute(10)]
        [FormatAttribute("F2")]
        public double StdAreaRatio
        {
            get { return stdAreaRatio; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out stdAreaRatio, value, cpd => cpd.StdAreaRatio,
                    true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        [MinimumAttribute(0.0)]
        [MaximumAttribute(10)]
        [FormatAttribute("F2")]
        public double StdSlopeUpperSteepPart
        {
            get { return stdSlopeUpperSteepPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out stdSlopeUpperSteepPart, value, cpd => cpd.StdSlopeUpperSteepPart,
                    true, true);
            }
        }

        /// <summary>
        /// Uses three decimals where the upper-steep-part deviation uses two, so the default 7.1
        /// displays as 7.100.
        /// </summary>
        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        [MinimumAttribute(0.0)]
        [MaximumAttribute(10)]
        [FormatAttribute("F3")]
        public double StdSlopeLowerPart
        {
            get { return stdSlopeLowerPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out stdSlopeLowerPart, value, cpd => cpd.StdSlopeLowerPart,
                    true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [ReadOnly(true)]
        [MinimumAttribute(0.0)]
        [MaximumAttribute(10)]
        [FormatAttribute("F3")]
        public double StdRelativeHeightUpperPart
        {
            get { return stdRelativeHeightUpperPart; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out stdRelativeHeightUpperPart, value, cpd => cpd.StdRelativeHeightUpperPart,
                    true, true);
            }
        }

        /// <summary>
        /// With F5, the lower bound 0.0001 stays readable; under F2 it would print as 0.00.
        /// </summary>
        [UnitAttribute(UnitType.Velocity)]
        [MinimumAttribute(0.0001)]
        [MaximumAttribute(100.0)]
        [FormatAttribute("F5")]
        public double MigrationVelocity
        {
            get { return migrationVelocity; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out migrationVelocity, value, cpd => cpd.MigrationVelocity,
                    true, true);
            }
        }

        [UnitAttribute(UnitType.None)]
        [MinimumAttribute(0.0)]
        [MaximumAttribute(100.0)]
        [FormatAttribute("F2")]
        public double CohesiveLayersFactor
        {
            get { return cohesiveLayersFactor; }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out cohesiveLayersFactor, value, cpd => cpd.CohesiveLayersFactor,
                    true, true);
            }
        }

        /// <summary>
        /// String representation of this object.
        /// </summary>
        public override string ToString()
        {
            // The translation key is a fixed literal, so the text depends only on the helper's
            // lookup for this class and not on any property value.
            return TranslateHelper.Translate(this, "CalculationParametersDetailed");
        }

        #region IVisibleEnabled Members

        /// <summary>
        /// Optional predicate consulted by IsVisible. When it is null, every property except the
        /// hard-coded one counts as visible.
        /// </summary>
        public Func<string, bool> IsVisibleInjection { get; set; }

        public bool IsVisible(string property)
        {
            // This compares against a string literal rather than going through StaticReflection,
            // so renaming the property means changing this text too. The check runs before the
            // injected predicate, so no predicate can make this property visible.
            if (property == "RequiredProbabilityOfFailure")
            {
                return false;
            }
            // The short-circuit keeps a null delegate from being invoked: null gives true,
            // otherwise the predicate's answer decides.
            return IsVisibleInjection == null || IsVisibleInjection(property);
        }

        /// <summary>
        /// Returns false only for the names in IsDisabledStochasticProperty and true for every
        /// other name, including names that match no property. AreaRatio itself stays enabled,
        /// while its distribution and deviation members are disabled.
        /// </summary>
        public bool IsEnabled(string property)
        {
            if (IsDisabledStochasticProperty(property))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each name is taken from a lambda through StaticReflection.GetMemberName, so a
        /// refactoring rename keeps the list in step with the properties. The names are rebuilt on
        /// every call.
        /// </summary>
        private bool IsDisabledStochasticProperty(string property)

        {
            // The static object.Equals compares the strings by value and is case-sensitive. A name
            // in different casing therefore falls through to false, and IsEnabled reports it as
            // enabled.
            if (
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.SlopeUpperSteepPart)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.SlopeLowerPart)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.RelativeHeightUpperPart)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.DistAreaRatio)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.DistSlopeUpperSteepPart)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.DistSlopeLowerPart)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.DistRelativeHeightUpperPart)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.StdAreaRatio)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.StdSlopeUpperSteepPart)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.StdSlopeLowerPart)) ||
                Equals(property, StaticReflection.GetMemberName<CalculationParametersDetailed>(this, cpd => cpd.StdRelativeHeightUpperPart))
                )
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
