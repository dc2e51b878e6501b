/*
 * Stores the outputs of the CUR check: a fictive depth and slope, two minimum relative densities,
 * five pass/fail flags and the surface line used. Each setter writes its field between
 * DataEventPublisher.BeforeChange and AfterChange calls that carry the property name. The
 * constructor and ClearOutput both run InitializeOutputs, which resets every field through those
 * setters, so a cleared object holds the same values as a new one. The class only stores values:
 * it computes none of them and does not tie the flags to the numbers.
 */
using System;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using System.ComponentModel;
using Quarovan.Standard.Attributes;
using Quarovan.Geotechnics;
using Quarovan.Geometry;

namespace Quarovan.FlowSlide.Data.Results
{
    /// <summary>
    /// Marked serializable, so every field, the GeometryPointString included, takes part when the
    /// runtime serializers write the object, and a new field of a non-serializable type would make
    /// that fail.
    /// </summary>
    [Serializable()]
    public class ResultsCur : ResultsBase
    {
        #region Fields

        private double fictiveDepth; //hr	
        private double fictiveSlope; //cotan αr
        private GeometryPointString newSurfaceLine; // Bressing Profile
        private double relDensity1m;
        private double relDensity3m;
        private bool satisfyBaldi;
        private bool satisfyContan4;
        private bool satisfyContan7;
        private bool satisfyDensity3m;
        private bool satisfyTwoRules;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs the same reset as ClearOutput, so a new instance starts with zeroes, false flags
        /// and an empty surface line, and the setters already raise notifications during
        /// construction.
        /// </summary>
        public ResultsCur()
        {
            InitializeOutputs();
        }

        #endregion

        #region Properties

        [LabelAttribute("Surface line used by CUR")]
        public GeometryPointString NewSurfaceLine
        {
            get { return newSurfaceLine; }
            // The field is written between the two notifications. The property name is a string
            // literal the compiler does not check, so renaming the property leaves the
            // notification carrying the old name.
            set
            {
                DataEventPublisher.BeforeChange(this, "NewSurfaceLine");
                newSurfaceLine = value;
                DataEventPublisher.AfterChange(this, "NewSurfaceLine");
            }
        }

        /// <summary>
        /// The attributes only describe presentation. F3 is the .NET fixed-point pattern with three
        /// decimals, so 12.3456 shows as 12.346.
        /// </summary>
        [LabelAttribute("Fictive channel depth (Hr)")]
        [Description("Fictitious depth calculated")]
        [Quarovan.Standard.Units.Unit(Quarovan.Standard.Units.UnitType.Distance)]
        [FormatAttribute("F3")]
        public double FictiveDepth
        {
            get { return fictiveDepth; }
            set
            {
                DataEventPublisher.BeforeChange(this, "FictiveDepth");
                fictiveDepth = value;
                DataEventPublisher.AfterChange(this, "FictiveDepth");
            }
        }

        [FormatAttribute("F3")]
        [Quarovan.Standard.Units.UnitAttribute(Quarovan.Standard.Units.UnitType.Dimensionless)]
        [Description("Fictitious slope calculated (cotan αr)")]
        [LabelAttribute("Fictitious slope (cotan αr)")]
        public double FictiveSlope
        {
            get { return fictiveSlope; }
            set
            {
                DataEventPublisher.BeforeChange(this, "FictiveSlope");
                fictiveSlope = value;
                DataEventPublisher.AfterChange(this, "FictiveSlope");
            }
        }

        /// <summary>
        /// Holds the number only: the class never compares it with 0.5, and SatisfyDensity3m is set
        /// separately.
        /// </summary>
        [Description("Minimum relative density over 3 m")]
        [FormatAttribute("F3")]
        [LabelAttribute("Relative density over 3 m")]
        [Quarovan.Standard.Units.UnitAttribute(Quarovan.Standard.Units.UnitType.Dimensionless)]
        public double RelDensity3m
        {
            get { return relDensity3m; }
            set
            {
                DataEventPublisher.BeforeChange(this, "RelDensity3m");
                relDensity3m = value;
                DataEventPublisher.AfterChange(this, "RelDensity3m");
            }
        }

        [LabelAttribute("Relative density over 1 m")]
        [Description("Minimum relative density over 1 m")]
        [FormatAttribute("F3")]
        [Quarovan.Standard.Units.UnitAttribute(Quarovan.Standard.Units.UnitType.Dimensionless)]
        public double RelDensity1m
        {
            get { return relDensity1m; }
            set
            {
                DataEventPublisher.BeforeChange(this, "RelDensity1m");
                relDensity1m = value;
                DataEventPublisher.AfterChange(this, "RelDensity1m");
            }
        }

        [Description("Satisfies correlation of Baldi (Re > 0.5)")]
        [LabelAttribute("Satisfies correlation of Baldi")]
        public bool SatisfyBaldi
        {
            get { return satisfyBaldi; }
            set
            {
                DataEventPublisher.BeforeChange(this, "SatisfyBaldi");
                satisfyBaldi = value;
                DataEventPublisher.AfterChange(this, "SatisfyBaldi");
            }
        }

        [LabelAttribute("Satisfies angle 7")]
        [Description("Satisfies cotan angle > 7 * (Hr / 30)1/3")]
        public bool SatisfyContan7
        {
            get { return satisfyContan7; }
            set
            {
                DataEventPublisher.BeforeChange(this, "SatisfyContan7");
                satisfyContan7 = value;
                DataEventPublisher.AfterChange(this, "SatisfyContan7");
            }
        }

        [LabelAttribute("Satisfies angle 4")]
        [Description("Satisfies cotan angle > 4 * (Hr / 30)1/3")]
        public bool SatisfyContan4
        {
            get { return satisfyContan4; }
            set
            {
                DataEventPublisher.BeforeChange(this, "SatisfyContan4");
                satisfyContan4 = value;
                DataEventPublisher.AfterChange(this, "SatisfyContan4");
            }
        }

        [LabelAttribute("Minimum relative density over 3m > 0.5")]
        [Description("Minimum relative density over 3m > 0.5")]
        public bool SatisfyDensity3m
        {
            get { return satisfyDensity3m; }
            set
            {
                DataEventPublisher.BeforeChange(this, "SatisfyDensity3m");
                satisfyDensity3m = value;
                DataEventPublisher.AfterChange(this, "SatisfyDensity3m");
            }
        }

        /// <summary>
        /// The setter stores the flag as given. Nothing here derives it from SatisfyContan4 and
        /// SatisfyDensity3m, so code filling the results must keep the three flags consistent.
        /// </summary>
        [LabelAttribute("Satisfies the two rules above")]
        [Description("cotan angle > 4 * (Hr / 30)1/3 and Minimum relative density over 3m > 0.5 ")]
        public bool SatisfyTwoRules
        {
            get { return satisfyTwoRules; }
            set
            {
                DataEventPublisher.BeforeChange(this, "SatisfyTwoRules");
                satisfyTwoRules = value;
                DataEventPublisher.AfterChange(this, "SatisfyTwoRules");
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns translated text for the key Bressing rather than any property value, so the same
        /// label appears whatever the results hold.
        /// </summary>
        public override string ToString()
        {
            return Quarovan.Standard.Language.TranslateHelper.Translate(this, "Bressing");
        }
        /// <summary>
        /// Clears the base outputs first, then restores this class's fields to the constructor
        /// defaults.
        /// </summary>
        public override void ClearOutput()
        {
            base.ClearOutput();
            InitializeOutputs();
        }

        #endregion

        /// <summary>
        /// Resets through the properties rather than the fields, so each reset raises change
        /// notifications. The surface line gets a new empty GeometryPointString rather than null,
        /// so NewSurfaceLine is non-null after construction or clearing unless a caller later
        /// assigns null.
        /// </summary>
        private void InitializeOutputs()
        {
            FictiveDepth = 0.0;
            FictiveSlope = 0.0;
            RelDensity1m = 0.0;
            RelDensity3m = 0.0;
            SatisfyBaldi = false;
            SatisfyContan7 = false;
            SatisfyContan4 = false;
            SatisfyDensity3m = false;
            SatisfyTwoRules = false;
            NewSurfaceLine = new GeometryPointString();
        }
    }
}
