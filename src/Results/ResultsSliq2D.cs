using System;
using System.Collections.Generic;
using System.ComponentModel;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.Geometry;
using Quarovan.Standard;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using Quarovan.Standard.Units;

namespace Quarovan.FlowSlide.Data.Results
{
    /// <summary>
    /// SLIQ2D specific results.
    /// </summary>
    public class ResultsSliq2D : ResultsBase, IVisibleEnabled
    {
        /// <summary>
        /// Replaced by a fresh empty point string whenever the outputs are cleared, so it holds an
        /// object until a caller assigns null.
        /// </summary>
        private GeometryPointString newSurfaceLine;
        /// <summary>
        /// The same list instance is emptied in place by InitializeOutputs; callers holding a
        /// reference see it cleared rather than replaced.
        /// </summary>
        private List<SliqInfo> resultPoints = new List<SliqInfo>();
        private double correctedTangentAngle;
        private double correctedBottomLength;
        private double correctedHeight;
        private double correctedEmbankmentLength;
        private double offsetTop;
        private double offsetBottom;
        private double imaginaryElevation;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultsSliq2D"/> class.
        /// </summary>
        public ResultsSliq2D()
        {
            // Runs the setters, so change events are published while the object is still being
            // constructed.
            InitializeOutputs();
        }

        /// <summary>
        /// Gets or sets the new surface line (after correction for defect).
        /// </summary>
        public GeometryPointString NewSurfaceLine
        {
            get
            {
                return newSurfaceLine;
            }
            set
            {
                // Every setter publishes BeforeChange and AfterChange around the assignment;
                // assigning through the backing field instead would skip change notification.
                DataEventPublisher.BeforeChange(this, x => x.NewSurfaceLine);
                newSurfaceLine = value;
                DataEventPublisher.AfterChange(this, x => x.NewSurfaceLine);
            }
        }

        /// <summary>
        /// Gets or sets the result points.
        /// </summary>
        /// <value>
        /// The result points.
        /// </value>
        [TranslationAttribute("ResultPointsHidden")]
        public List<SliqInfo> ResultPoints
        {
            get
            {
                return resultPoints;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.ResultPoints);
                resultPoints = value;
                DataEventPublisher.AfterChange(this, x => x.ResultPoints);
            }
        }

        /// <summary>
        /// When unset, every property counts as visible.
        /// </summary>
        public Func<string,bool> IsVisibleInjection { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return TranslateHelper.Translate(this, "Sliq2D");
        }

        /// <summary>
        /// Clears the output.
        /// </summary>
        public override void ClearOutput()
        {
            // The base outputs are cleared first, then the SLIQ2D outputs are reset to their
            // defaults.
            base.ClearOutput();
            InitializeOutputs();
        }

        /// <summary>
        /// Gets or sets the corrected tangent angle.
        /// </summary>
        /// <value>
        /// The corrected tangent angle.
        /// </value>
        [UnitAttribute(UnitType.Angle)]
        [ReadOnly(true)]
        [LabelAttribute("Corrected tangent angle")]
        [FormatAttribute("F3")]
        public double CorrectedTangentAngle
        {
            get
            {
                return correctedTangentAngle;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.CorrectedTangentAngle);
                correctedTangentAngle = value;
                DataEventPublisher.AfterChange(this, x => x.CorrectedTangentAngle);
            }
        }

        /// <summary>
        /// Gets or sets the corrected bottom length.
        /// </summary>
        /// <value>
        /// The corrected bottom length.
        /// </value>
        [UnitAttribute(UnitType.Length)]
        [ReadOnly(true)]        
        [LabelAttribute("Corrected bottom length")]
        [FormatAttribute("F3")]
        public double CorrectedBottomLength
        {
            get
            {
                return correctedBottomLength;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.CorrectedBottomLength);
                correctedBottomLength = value;
                DataEventPublisher.AfterChange(this, x => x.CorrectedBottomLength);
            }
        }

        /// <summary>
        /// Gets or sets the corrected height.
        /// </summary>
        /// <value>
        /// The corrected height.
        /// </value>
        [LabelAttribute("Corrected height")]
        [ReadOnly(true)]
        [UnitAttribute(UnitType.Length)]
        [FormatAttribute("F3")]
        public double CorrectedHeight
        {
            get
            {
                return correctedHeight;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.CorrectedHeight);
                correctedHeight = value;
                DataEventPublisher.AfterChange(this, x => x.CorrectedHeight);
            }
        }

        /// <summary>
        /// Gets or sets the corrected embankment length.
        /// </summary>
        /// <value>
        /// The corrected embankment length.
        /// </value>
        [ReadOnly(true)]
        [UnitAttribute(UnitType.Length)]
        [LabelAttribute("Corrected embankment length")]
        [FormatAttribute("F3")]
        public double CorrectedEmbankmentLength
        {
            get
            {
                return correctedEmbankmentLength;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.CorrectedEmbankmentLength);
                correctedEmbankmentLength = value;
                DataEventPublisher.AfterChange(this, x => x.CorrectedEmbankmentLength);
            }
        }

        /// <summary>
        /// Gets or sets the offset top.
        /// </summary>
        /// <value>
        /// The offset top.
        /// </value>
        [UnitAttribute(UnitType.Length)]
        [LabelAttribute("Offset top")]
        [FormatAttribute("F3")]
        [ReadOnly(true)]
        public double OffsetTop
        {
            get
            {
                return offsetTop;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.OffsetTop);
                offsetTop = value;
                DataEventPublisher.AfterChange(this, x => x.OffsetTop);
            }
        }

        /// <summary>
        /// Gets or sets the offset bottom.
        /// </summary>
        /// <value>
        /// The offset bottom.
        /// </value>
        [UnitAttribute(UnitType.Length)]
        [FormatAttribute("F3")]
        [ReadOnly(true)]
        [LabelAttribute("Offset bottom")]
        public double OffsetBottom
        {
            get
            {
                return offsetBottom;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.OffsetBottom);
                offsetBottom = value;
                DataEventPublisher.AfterChange(this, x => x.OffsetBottom);
            }
        }

        /// <summary>
        /// Gets or sets the imaginary elevation.
        /// </summary>
        /// <value>
        /// The imaginary elevation.
        /// </value>
        [ReadOnly(true)]
        [UnitAttribute(UnitType.Length)]
        [LabelAttribute("Imaginary elevation")]
        [FormatAttribute("F3")]
        public double ImaginaryElevation
        {
            get
            {
                return imaginaryElevation;
            }
            set
            {
                DataEventPublisher.BeforeChange(this, x => x.ImaginaryElevation);
                imaginaryElevation = value;
                DataEventPublisher.AfterChange(this, x => x.ImaginaryElevation);
            }
        }

        /// <summary>
        /// Determines if a property is visible.
        /// </summary>
        /// <param name="property">The property</param>
        /// <returns>
        /// True if the property is visible; otherwise, false.
        /// </returns>
        public virtual bool IsVisible(string property)
        {
            // Default is visible; only an assigned IsVisibleInjection can hide a property.
            bool isVisible = true;
            if (IsVisibleInjection != null)
            {
                isVisible = IsVisibleInjection(property);
            }
            return isVisible;
        }

        /// <summary>
        /// Determines if a property is enabled.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>
        /// True if the property is enabled; otherwise, false.
        /// </returns>
        public virtual bool IsEnabled(string property)
        {
            // No property is ever disabled here.
            return true;
        }

        /// <summary>
        /// Resets all SLIQ2D outputs to zero and an empty surface line, going through the setters
        /// so each reset raises change events.
        /// </summary>
        private void InitializeOutputs()
        {
            NewSurfaceLine = new GeometryPointString();
            CorrectedTangentAngle = 0;
            CorrectedBottomLength = 0;
            CorrectedHeight = 0;
            CorrectedEmbankmentLength = 0;
            OffsetTop = 0;
            OffsetBottom = 0;
            ImaginaryElevation = 0;
            // Cleared in place rather than through the ResultPoints setter, so the list
            // notification is raised explicitly on the next line.
            resultPoints.Clear();
            DataEventPublisher.DataListModified(ResultPoints);
        }
    }
}
