/*
 * Stores the outcome of a probabilistic calculation of a critical length: the probability of
 * exceeding it, its reliability index, and for four parameters a name, a design-point value and an
 * influence factor. Each setter writes its field between DataEventPublisher.BeforeChange and
 * AfterChange calls that carry the property name as a string. The constructor and ClearOutput
 * share InitializeOutputs, which zeroes the probability, the index and the eight numeric parameter
 * values through the setters. The four name strings are not touched by that reset. The class
 * stores values and computes none of them.
 */
using System;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using System.ComponentModel;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.Units;
using Quarovan.Standard;

namespace Quarovan.FlowSlide.Data.Results
{
    /// <summary>
    /// Marked serializable, so the parameter names, numbers and probability are all written when
    /// the runtime serializers process the object.
    /// </summary>
    [Serializable()]
    public class ResultsProbabilistic : ResultsBase
    {
        #region Fields

        /// <summary>
        /// The parameters follow a fixed pattern: index n pairs parNname with parNDesignvalue and
        /// parNInfluenceFactor. A further parameter needs all three fields, three properties and
        /// two reset lines.
        /// </summary>
        private double betaCriticalLength;
        private double par1Designvalue;
        private double par1InfluenceFactor;
        private double par2Designvalue;
        private double par2InfluenceFactor;
        private double par3Designvalue;
        private double par3InfluenceFactor;
        private double par4Designvalue;
        private double par4InfluenceFactor;
        /// <summary>
        /// Strings default to null, and no initializer or reset assigns these, so each name reads
        /// null until a caller sets it.
        /// </summary>
        private string par1name; 
        private string par2name;
        private string par3name;
        private string par4name;
        private double probabilityOfExceedingCriticalLength;

        #endregion

        #region Constructor

        public ResultsProbabilistic()
        {
            InitializeOutputs();
        }

        #endregion

        #region Properties

        /// <summary>
        /// E2 is the .NET exponential pattern with two decimals, so 0.000123 shows as 1.23E-004.
        /// This suits small probabilities that F3 would round to 0.000.
        /// </summary>
        [Unit(UnitType.Dimensionless)]
        [Format("E2")]
        [Description("Probability of exceeding critical length")]
        [LabelAttribute("Prob exceeding crit.length")]
        public double ProbabilityOfExceedingCriticalLength
        {
            get { return probabilityOfExceedingCriticalLength; }
            set
            {
                // The field is written between the two notifications. The literal must name the
                // property being changed, and the compiler does not check it.
                DataEventPublisher.BeforeChange(this, "ProbabilityOfExceedingCriticalLength");
                probabilityOfExceedingCriticalLength = value;
                DataEventPublisher.AfterChange(this, "ProbabilityOfExceedingCriticalLength");
            }
        }

        /// <summary>
        /// Stored independently of ProbabilityOfExceedingCriticalLength: nothing here derives one
        /// from the other or checks that they agree.
        /// </summary>
        [FormatAttribute("F3")]
        [Description("Reliability index critical length")]
        [UnitAttribute(Quarovan.Standard.Units.UnitType.Dimensionless)]
        [LabelAttribute("Beta critical length")]
        public double BetaCriticalLength
        {
            get { return betaCriticalLength; }
            set
            {
                DataEventPublisher.BeforeChange(this, "BetaCriticalLength");
                betaCriticalLength = value;
                DataEventPublisher.AfterChange(this, "BetaCriticalLength");
            }
        }

        /// <summary>
        /// Label and description are fixed in the attributes, while the stored text is whatever the
        /// caller sets.
        /// </summary>
        [Description("Relative height upper part (D/H)")]
        [LabelAttribute("Rel.height (D/H)")]
        [UnitAttribute(UnitType.Dimensionless)]
        public string Par1Name
        {
            get { return par1name; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par1Name");
                par1name = value;
                DataEventPublisher.AfterChange(this, "Par1Name");
            }
        }

        /// <summary>
        /// Like the other design values, reset to 0.0 and shown with three decimals, so 1.23456
        /// appears as 1.235.
        /// </summary>
        [LabelAttribute("Designvalue D/H")]
        [FormatAttribute("F3")]
        [Description("Value in design point")]
        [UnitAttribute(Quarovan.Standard.Units.UnitType.Dimensionless)]
        public double Par1DesignValue
        {
            get { return par1Designvalue; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par1DesignValue");
                par1Designvalue = value;
                DataEventPublisher.AfterChange(this, "Par1DesignValue");
            }
        }

        /// <summary>
        /// Stored as given: the class neither normalises the four influence factors against each
        /// other nor checks their range.
        /// </summary>
        [UnitAttribute(UnitType.Dimensionless)]
        [Description("Relative influence of this parameter")]
        [LabelAttribute("Influence factor D/H")]
        [FormatAttribute("F3")]
        public double Par1InfluenceFactor
        {
            get { return par1InfluenceFactor; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par1InfluenceFactor");
                par1InfluenceFactor = value;
                DataEventPublisher.AfterChange(this, "Par1InfluenceFactor");
            }
        }

        /// <summary>
        /// Same shape as Par1Name: a caller-set string that starts as null and keeps its value
        /// through ClearOutput.
        /// </summary>
        [UnitAttribute(UnitType.Dimensionless)]
        [LabelAttribute("Cotan gamma")]
        [Description("Cotan Gamma (Slope lower part)")]
        public string Par2Name
        {
            get { return par2name; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par2Name");
                par2name = value;
                DataEventPublisher.AfterChange(this, "Par2Name");
            }
        }

        [Description("Value in design point")]
        [LabelAttribute("Design value cotan gamma")]
        [UnitAttribute(UnitType.Dimensionless)]
        [FormatAttribute("F3")]
        public double Par2DesignValue
        {
            get { return par2Designvalue; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par2DesignValue");
                par2Designvalue = value;
                DataEventPublisher.AfterChange(this, "Par2DesignValue");
            }
        }

        [LabelAttribute("Influence factor cotan gamma")]
        [UnitAttribute(UnitType.Dimensionless)]
        [Description("Relative influence of this parameter")]
        [FormatAttribute("F3")]
        public double Par2InfluenceFactor
        {
            get { return par2InfluenceFactor; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par2InfluenceFactor");
                par2InfluenceFactor = value;
                DataEventPublisher.AfterChange(this, "Par2InfluenceFactor");
            }
        }

        /// <summary>
        /// Same shape as the other name properties; its design value and influence factor follow
        /// below.
        /// </summary>
        [UnitAttribute(UnitType.Dimensionless)]
        [LabelAttribute("Cotan beta")]
        [Description("Cotan Beta (angle steeper upper part)")]
        public string Par3Name
        {
            get { return par3name; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par3Name");
                par3name = value;
                DataEventPublisher.AfterChange(this, "Par3Name");
            }
        }

        [LabelAttribute("Design value cotan beta")]
        [FormatAttribute("F3")]
        [Description("Value in design point")]
        [UnitAttribute(UnitType.Dimensionless)]
        public double Par3DesignValue
        {
            get { return par3Designvalue; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par3DesignValue");
                par3Designvalue = value;
                DataEventPublisher.AfterChange(this, "Par3DesignValue");
            }
        }

        [FormatAttribute("F3")]
        [LabelAttribute("Influence factor cotan beta")]
        [Description("Relative influence of this parameter")]
        [UnitAttribute(UnitType.Dimensionless)]
        public double Par3InfluenceFactor
        {
            get { return par3InfluenceFactor; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par3InfluenceFactor");
                par3InfluenceFactor = value;
                DataEventPublisher.AfterChange(this, "Par3InfluenceFactor");
            }
        }

        /// <summary>
        /// The fourth and last name property; its numeric pair below completes the four-parameter
        /// set.
        /// </summary>
        [Description("The ratio between the area slided down and the area settled at the bottom")]
        [LabelAttribute("Area ratio")]
        [UnitAttribute(UnitType.Dimensionless)]
        public string Par4Name
        {
            get { return par4name; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par4Name");
                par4name = value;
                DataEventPublisher.AfterChange(this, "Par4Name");
            }
        }

        [UnitAttribute(UnitType.Dimensionless)]
        [LabelAttribute("Designvalue area ratio")]
        [Description("Value in design point")]
        [FormatAttribute("F3")]
        public double Par4DesignValue
        {
            get { return par4Designvalue; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par4DesignValue");
                par4Designvalue = value;
                DataEventPublisher.AfterChange(this, "Par4DesignValue");
            }
        }

        [LabelAttribute("Influence factor area ratio")]
        [UnitAttribute(UnitType.Dimensionless)]
        [Description("Relative influence of this parameter")]
        [FormatAttribute("F3")]
        public double Par4InfluenceFactor
        {
            // Reset to 0.0 together with the other influence factors.
            get { return par4InfluenceFactor; }
            set
            {
                DataEventPublisher.BeforeChange(this, "Par4InfluenceFactor");
                par4InfluenceFactor = value;
                DataEventPublisher.AfterChange(this, "Par4InfluenceFactor");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Passes the runtime type with the key Probabilistic to LocalizationManager, so a subclass
        /// passes its own type with the same key. The result does not depend on any stored value.
        /// </summary>
        public override string ToString()
        {
            return LocalizationManager.GetTranslatedText(GetType(), "Probabilistic");
        }

        /// <summary>
        /// Clears the base outputs first, then zeroes this class's numeric outputs.
        /// </summary>
        public override void ClearOutput()
        {
            base.ClearOutput();
            InitializeOutputs();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Each assignment goes through its setter, so a reset raises a before/after notification
        /// pair for each of the ten values.
        /// </summary>
        private void InitializeOutputs()
        {
            ProbabilityOfExceedingCriticalLength = 0.0;
            BetaCriticalLength = 0.0;
            Par1DesignValue = 0.0;
            Par1InfluenceFactor = 0.0;
            Par2DesignValue = 0.0;
            Par2InfluenceFactor = 0.0;
            Par3DesignValue = 0.0;
            Par3InfluenceFactor = 0.0;
            Par4DesignValue = 0.0;
            Par4InfluenceFactor = 0.0;
        }
        #endregion
    }
}
