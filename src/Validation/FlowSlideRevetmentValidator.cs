/*
 * Validates the lower and upper revetment settings against the surface line and against each
 * other, collecting every error in one list; each result points at the lower revetment's
 * properties. The first check runs whether or not a lower revetment is present, the later two only
 * when the revetments they concern exist.
 */
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.Language;
using Quarovan.Standard.Validation;

namespace Quarovan.FlowSlide.Data.Validation
{
    public class FlowSlideRevetmentValidator
    {
        private readonly FlowSlideLowerRevetment lower;
        private readonly FlowSlideUpperRevetment upper;

        public FlowSlideRevetmentValidator(FlowSlideUpperRevetment upperRevetment, 
                                           FlowSlideLowerRevetment lowerRevetment)
        {
            upper = upperRevetment;
            lower = lowerRevetment;
        }

        public IEnumerable<ValidationResult> Validate()
        {
            var results = new List<ValidationResult>();

            // Start X must lie within the surface line's X range, with both ends allowed.
            if ((lower.Properties.XStartBottomRevetment < lower.SurfaceLine.Geometry.GetMinX()) 
                || (lower.Properties.XStartBottomRevetment > lower.SurfaceLine.Geometry.GetMaxX()))
            {
                results.Add(new ValidationResult( ValidationResultType.Error, 
                                                TranslateHelper.Translate(this, "XStartBottomRevetmentBeyondSurfaceLine"), 
                                                lower.Properties));
            }

            // A lower revetment may not start at a larger X than the river-side dike toe; if the
            // line lacks that point this check is skipped with no message.
            if (lower.HasLowerRevetment)
            {
                GeometryPoint characteristicPointToe = lower.SurfaceLine.CharacteristicPoints
                    .GetGeometryPoint(CharacteristicPointType.DikeToeAtRiver);

                if (characteristicPointToe != null)
                {
                    if (lower.Properties.XStartBottomRevetment > characteristicPointToe.X)
                    {
                        results.Add(new ValidationResult(ValidationResultType.Error, 
                                                        TranslateHelper.Translate(this, "XStartBottomRevetmentBeyondDikeToeAtRiver"), 
                                                        lower.Properties));
                    }
                }
            }

            if (lower.HasLowerRevetment && upper.HasUpperRevetment)
            {   
                if (RevetmentsOverLap())
                {
                    results.Add(new ValidationResult(ValidationResultType.Error, 
                                                    TranslateHelper.Translate(this, "RevetmentsOverlap"), 
                                                    lower.Properties));
                }
            }

            return results;
        }

        /// <summary>
        /// Overlap means the lower revetment starts to the right of the smallest X among the upper
        /// revetment's points; an equal X does not count as overlap.
        /// </summary>
        private bool RevetmentsOverLap()
        {
            return lower.Properties.XStartBottomRevetment > upper.GetUpperRevetmentPoints().Min(p => p.X);
        }
    }
}
