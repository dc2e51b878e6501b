/*
 * Stores the global outcome of an assessment: several AssessmentResultType verdicts, a success
 * flag for the geometric check, some distances, slope cotangents and Helling, and an evaluation
 * line. Every setter passes its field by out to DataEventPublisherHelper.SetAndNotify, together
 * with a lambda that selects the property, so field writes and change notifications share one
 * helper. The constructor and ClearOutput both call InitializeOutputParameters, which resets
 * values through those setters. CalculationResult is overridden only to attach a different
 * translation key.
 */
using System;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.Units;
using Quarovan.Geotechnics;
using Quarovan.Geometry;

namespace Quarovan.FlowSlide.Data.Results
{
    /// <summary>
    /// Marked serializable, so all fields, the evaluation line included, must stay of serializable
    /// types for the runtime serializers to write the object.
    /// </summary>
    [Serializable()]
    public class ResultsGlobal : ResultsBase
    {
        #region Fields

        private double beoordelingsNiveau;
        private double cotanSlopeTalud;
        private double cotanSlopeTaludMin5M;
        /// <summary>
        /// The reset sets six of these verdict fields to Fail.
        /// </summary>
        private AssessmentResultType flowSlideLeadsToDamage;
        private AssessmentResultType criterionOnSlopeProtectionNotChecked;
        private AssessmentResultType artificialAndNonDensifiedSandyForeland;
        private AssessmentResultType flowSlidePossibleBasedOnSteepestSlopeOver5M;
        private AssessmentResultType flowSlidePossibleBasedOnAverageGeometryOnly;
        private AssessmentResultType unstableBreachingIsPossible;
        private AssessmentResultType userDefinedSandTypeIsCoherentCompareToInputtedD15AndD50;
        private AssessmentResultType userDefinedSandTypeIsCoherentCompareToInputtedD50Only;
        private AssessmentResultType resultOfBreachingCheckNeededToGetGlobalResult;
        private bool geometrischeToetsingsucceeded;
        private GeometryPointString evaluationLine;
        private double helling;
        private double marge;
        private double sSignaleringPunt;
        private double sVerwekingVloeiingsPunt;

        #endregion

        #region Constructor

        public ResultsGlobal()
        {
            InitializeOutputParameters();
        }

        #endregion

        #region Properties

        public GeometryPointString EvaluationLine
        {
            get { return evaluationLine; }
            set
            {
                // Passing the field by out means the helper itself must assign it, as the language
                // requires. The lambda names the property in compiled code, so a rename is caught
                // by the compiler instead of leaving a stale string.
                DataEventPublisherHelper.SetAndNotify(this, out evaluationLine, value, gr => gr.EvaluationLine);
            }
        }

        public bool GeometrischeToetsingSucceeded
        {
            get { return geometrischeToetsingsucceeded; }
            set
            {
                // The reset sets this to false, and nothing in this class sets it to true.
                DataEventPublisherHelper.SetAndNotify(this, out geometrischeToetsingsucceeded, value, gr => gr.GeometrischeToetsingSucceeded);
            }
        }

        /// <summary>
        /// Distance unit with the F3 pattern, so 0.1 shows as 0.100.
        /// </summary>
        [UnitAttribute(Quarovan.Standard.Units.UnitType.Distance)]
        [FormatAttribute("F3")]
        public double Marge
        {
            get { return marge; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out marge, value, gr => gr.Marge);
            }
        }

        /// <summary>
        /// The reset sets this to 1.0, not 0.0 like the distances, so a new or cleared result holds
        /// 1.0 here.
        /// </summary>
        [FormatAttribute("F3")]
        [UnitAttribute(Quarovan.Standard.Units.UnitType.Dimensionless)]
        public double Helling
        {
            get { return helling; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out helling, value, gr => gr.Helling);
            }
        }

        [FormatAttribute("F3")]
        [UnitAttribute(Quarovan.Standard.Units.UnitType.Distance)]
        public double BeoordelingsNiveau
        {
            get { return beoordelingsNiveau; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out beoordelingsNiveau, value, gr => gr.BeoordelingsNiveau);
            }
        }

        /// <summary>
        /// Distance with three decimals, reset to 0.0, the same as SVerwekingVloeiingsPunt below.
        /// </summary>
        [FormatAttribute("F3")]
        [UnitAttribute(Quarovan.Standard.Units.UnitType.Distance)]
        public double SSignaleringPunt
        {
            get { return sSignaleringPunt; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out sSignaleringPunt, value, gr => gr.SSignaleringPunt);
            }
        }

        [UnitAttribute(Quarovan.Standard.Units.UnitType.Distance)]
        [FormatAttribute("F3")]
        public double SVerwekingVloeiingsPunt
        {
            get { return sVerwekingVloeiingsPunt; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out sVerwekingVloeiingsPunt, value, gr => gr.SVerwekingVloeiingsPunt);
            }
        }

        /// <summary>
        /// Starts as Fail after construction or clearing, as set by InitializeOutputParameters.
        /// </summary>
        public AssessmentResultType FlowSlideLeadsToDamage
        {
            get { return flowSlideLeadsToDamage; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out flowSlideLeadsToDamage, value, gr => gr.FlowSlideLeadsToDamage);
            }
        }

        public AssessmentResultType CriterionOnSlopeProtectionNotChecked
        {
            get { return criterionOnSlopeProtectionNotChecked; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out criterionOnSlopeProtectionNotChecked, value, gr => gr.CriterionOnSlopeProtectionNotChecked);
            }
        }
        
        public AssessmentResultType ArtificialAndNonDensifiedSandyForeland
        {
            get { return artificialAndNonDensifiedSandyForeland; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out artificialAndNonDensifiedSandyForeland, value, gr => gr.ArtificialAndNonDensifiedSandyForeland);
            }
        }
        
        public AssessmentResultType FlowSlidePossibleBasedOnSteepestSlopeOver5M
        {
            get { return flowSlidePossibleBasedOnSteepestSlopeOver5M; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out flowSlidePossibleBasedOnSteepestSlopeOver5M, value, gr => gr.FlowSlidePossibleBasedOnSteepestSlopeOver5M);
            }
        }

        public AssessmentResultType FlowSlidePossibleBasedOnAverageGeometryOnly
        {
            get { return flowSlidePossibleBasedOnAverageGeometryOnly; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out flowSlidePossibleBasedOnAverageGeometryOnly, value, gr => gr.FlowSlidePossibleBasedOnAverageGeometryOnly);
            }
        }

        /// <summary>
        /// The attribute is written as Format with its full namespace. C# resolves that to the same
        /// FormatAttribute used with the shorter spelling elsewhere, because the Attribute suffix
        /// may be dropped.
        /// </summary>
        [UnitAttribute(Quarovan.Standard.Units.UnitType.Dimensionless)]
        [Quarovan.Standard.Attributes.Format("F3")]
        public double CotanSlopeTalud
        {
            get { return cotanSlopeTalud; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out cotanSlopeTalud, value, gr => gr.CotanSlopeTalud);
            }
        }

        [UnitAttribute(Quarovan.Standard.Units.UnitType.Dimensionless)]
        [Quarovan.Standard.Attributes.Format("F3")]
        public double CotanSlopeTaludMin5M
        {
            get { return cotanSlopeTaludMin5M; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out cotanSlopeTaludMin5M, value, gr => gr.CotanSlopeTaludMin5M);
            }
        }

        public AssessmentResultType UnstableBreachingIsPossible
        {
            get { return unstableBreachingIsPossible; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out unstableBreachingIsPossible, value, gr => gr.UnstableBreachingIsPossible);
            }
        }

        public AssessmentResultType UserDefinedSandTypeIsCoherentCompareToInputtedD15AndD50
        {
            get { return userDefinedSandTypeIsCoherentCompareToInputtedD15AndD50; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out userDefinedSandTypeIsCoherentCompareToInputtedD15AndD50, value, gr => gr.UserDefinedSandTypeIsCoherentCompareToInputtedD15AndD50);
            }
        }

        public AssessmentResultType UserDefinedSandTypeIsCoherentCompareToInputtedD50Only
        {
            get { return userDefinedSandTypeIsCoherentCompareToInputtedD50Only; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out userDefinedSandTypeIsCoherentCompareToInputtedD50Only, value, gr => gr.UserDefinedSandTypeIsCoherentCompareToInputtedD50Only);
            }
        }

        /// <summary>
        /// Written only through its setter here; the reset does not assign it.
        /// </summary>
        public AssessmentResultType ResultOfBreachingCheckNeededToGetGlobalResult
        {
            get { return resultOfBreachingCheckNeededToGetGlobalResult; }
            set
            {
                DataEventPublisherHelper.SetAndNotify(this, out resultOfBreachingCheckNeededToGetGlobalResult, value, gr => gr.ResultOfBreachingCheckNeededToGetGlobalResult);
            }
        }

        /// <summary>
        /// The getter and setter pass straight through to the base, so the override only adds the
        /// GlobalSucceeded translation key, and storage and behaviour stay the base class's.
        /// </summary>
        [Translation("GlobalSucceeded")]
        public override CalculationResultType CalculationResult
        {
            get
            {
                return base.CalculationResult;
            }
            set
            {
                base.CalculationResult = value;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns translated text for the key Global, independent of the stored results.
        /// </summary>
        public override string ToString()
        {
            return Quarovan.Standard.Language.TranslateHelper.Translate(this, "Global");
        }

        #endregion
        /// <summary>
        /// Clears the base outputs first, then re-applies this class's defaults through
        /// InitializeOutputParameters.
        /// </summary>
        public override void ClearOutput()
        {
            base.ClearOutput();
            InitializeOutputParameters();
        }

        #region Helper methods

        /// <summary>
        /// Each assignment goes through its setter, so a reset raises one notification per property
        /// it touches. Properties not listed here keep their current values across a clear.
        /// </summary>
        private void InitializeOutputParameters()
        {
            GeometrischeToetsingSucceeded = false;
            FlowSlideLeadsToDamage = AssessmentResultType.Fail;
            ArtificialAndNonDensifiedSandyForeland = AssessmentResultType.Fail;
            FlowSlidePossibleBasedOnSteepestSlopeOver5M = AssessmentResultType.Fail;
            FlowSlidePossibleBasedOnAverageGeometryOnly = AssessmentResultType.Fail;
            UnstableBreachingIsPossible = AssessmentResultType.Fail;
            UserDefinedSandTypeIsCoherentCompareToInputtedD15AndD50 = AssessmentResultType.Fail;
            Marge = 0.0;
            Helling = 1.0;
            BeoordelingsNiveau = 0.0;
            SSignaleringPunt = 0.0;
            SVerwekingVloeiingsPunt = 0.0;
            // The line is replaced with an empty point string rather than set to null, so readers
            // always get an object.
            EvaluationLine = new GeometryPointString();
        }

        #endregion
    }
}
