/*
 * Holds the numeric outputs of the detailed check on top of the pass/fail state from ResultsBase,
 * each stored through SetAndNotify2. Construction and ClearOutput first run the base reset and
 * then zero every number here, so a cleared object reads ResultNotAvailable with all values 0.0.
 * AllResults copies ProbabilityOfFailure into its Pzv value and tests AverageD50 when it
 * recomputes the overall verdict. Visibility always hides AllowableProbabilityOfFailure and
 * otherwise defers to an optional injected predicate.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Quarovan.Standard;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using Quarovan.Standard.Reflection;
using Quarovan.Standard.Units;

namespace Quarovan.FlowSlide.Data.Results
{
    public class ResultsDetailed : ResultsBase, IVisibleEnabled
    {
        /// <summary>
        /// Written only through the properties below, so each change takes the same SetAndNotify2
        /// path.
        /// </summary>
        private double allowableProbabilityOfFailure;
        private double averageD50;
        private double beta;
        private double criticalRetrogressionLength;
        private double fictiveDepth;
        private double fictiveSlope;
        private double occuranceProbability;
        private double probabilityOfFailure;
        private double profileDamageProbability;
        private double repProbabilityOfFailure;

        public ResultsDetailed()
        {
            InitializeOutputs();
        }
        
        /// <summary>
        /// Copied by AllResults.UpdateOverallCalculationResults into ProbabilityOfFailurePzv; a
        /// later change here alone does not refresh that copy.
        /// </summary>
        [Description("Probability of failure")]
        [Unit(UnitType.ProbabilityPerYear)]
        [Format("E2")]
        public double ProbabilityOfFailure
        {
            get { return probabilityOfFailure; }
            set
            {
                this.SetAndNotify2(out probabilityOfFailure, value, rd => rd.ProbabilityOfFailure, true, true);
            }
        }
        
        [Description("Fictitiouse depth calculated")]
        [Format("F3")]
        [Unit(UnitType.Meter)]
        public double FictiveDepth
        {
            get { return fictiveDepth; }
            set
            {
                this.SetAndNotify2(out fictiveDepth, value, rd => rd.FictiveDepth, true, true);
            }
        }
        
        [Unit(UnitType.NoUnit)]
        [Description("Fictitious slope calculated (cotan αr)")]
        [Format("F3")]
        public double FictiveSlope
        {
            get { return fictiveSlope; }
            set
            {
                this.SetAndNotify2(out fictiveSlope, value, rd => rd.FictiveSlope, true, true);
            }
        }

        [Format("F3")]
        [Unit(UnitType.Meter)]
        [Description("Critical retrogression length (Lallowable)")]
        public double CriticalRetrogressionLength
        {
            get { return criticalRetrogressionLength; }
            set
            {
                this.SetAndNotify2(out criticalRetrogressionLength, value, rd => rd.CriticalRetrogressionLength, true, true);
            }
        }

        [Description("Representative probability of failure")]
        [Format("E2")]
        [Unit(UnitType.ProbabilityPerYear)]
        public double RepProbabilityOfFailure
        {
            get { return repProbabilityOfFailure; }
            set
            {
                this.SetAndNotify2(out repProbabilityOfFailure, value, rd => rd.RepProbabilityOfFailure, true, true);
            }
        }
        
        /// <summary>
        /// Still reset and settable, but IsVisible always hides it, even when the injected
        /// predicate would show it.
        /// </summary>
        [Format("E2")]        
        [Unit(UnitType.ProbabilityPerYear)]
        [Description("Allowable probability of failure")]
        public double AllowableProbabilityOfFailure
        {
            get { return allowableProbabilityOfFailure; }
            set
            {
                this.SetAndNotify2(out allowableProbabilityOfFailure, value, rd => rd.AllowableProbabilityOfFailure, true, true);
            }
        }
        
        [Unit(UnitType.ProbabilityPerYear)]
        [Description("Probability of liquefaction")]
        [Format("E2")]
        public double OccuranceProbability
        {
            get { return occuranceProbability; }
            set
            {
                this.SetAndNotify2(out occuranceProbability, value, rd => rd.OccuranceProbability, true, true);
            }
        }
        
        [Description("Reliability index")]
        [Unit(UnitType.NoUnit)]
        [Format("F3")]
        public double Beta
        {
            get { return beta; }
            set
            {
                this.SetAndNotify2(out beta, value, rd => rd.Beta, true, true);
            }
        }
        
        [Description("Probability L > L allowablen")]
        [Format("E2")]
        [Unit(UnitType.ProbabilityPerYear)]
        public double ProfileDamageProbability
        {
            get { return profileDamageProbability; }
            set
            {
                this.SetAndNotify2(out profileDamageProbability, value, rd => rd.ProfileDamageProbability, true, true);
            }
        }

        /// <summary>
        /// AllResults warns when this is below 0.0002 and a detailed result exists, so the reset
        /// value 0.0 only warns once the result is no longer ResultNotAvailable.
        /// </summary>
        [Unit(UnitType.MicroM)]
        [Description("Average D50")]
        [Format("F3")]
        public double AverageD50
        {
            get { return averageD50; }
            set
            {
                this.SetAndNotify2(out averageD50, value, rd => rd.AverageD50, true, true);
            }
        }

        /// <summary>
        /// The display name comes from localized text keyed by this type and "Detailed", not from
        /// any result value.
        /// </summary>
        public override String ToString()
        {
            return LocalizationManager.GetTranslatedText(GetType(), "Detailed");
        }

        /// <summary>
        /// The base reset runs first, so CalculationResult drops to ResultNotAvailable before the
        /// numbers are zeroed.
        /// </summary>
        public override void ClearOutput()
        {
            base.ClearOutput();
            InitializeOutputs();
        }

        /// <summary>
        /// Optional predicate that decides visibility for every property except
        /// AllowableProbabilityOfFailure; when it is null, all of those are visible.
        /// </summary>
        public Func<string, bool> IsVisibleInjection { get; set; }

        public bool IsVisible(string property)
        {
            if (property == "AllowableProbabilityOfFailure")
                return false;
            if (IsVisibleInjection != null)
                return IsVisibleInjection.Invoke(property);
            return true;
        }

        public bool IsEnabled(string property)
        {
            return true;
        }

        /// <summary>
        /// Runs after the base constructor has already reset the flags and schematization line;
        /// each assignment goes through its property, so zeroing also stores through SetAndNotify2.
        /// </summary>
        private void InitializeOutputs()
        {
            ProbabilityOfFailure = 0.0;
            AverageD50 = 0.0;
            CriticalRetrogressionLength = 0.0;
            FictiveDepth = 0.0;
            FictiveSlope = 0.0;
            RepProbabilityOfFailure = 0.0;
            AllowableProbabilityOfFailure = 0.0;
            OccuranceProbability = 0.0;
            Beta = 0.0;
            ProfileDamageProbability = 0.0;
        }
    }
}
