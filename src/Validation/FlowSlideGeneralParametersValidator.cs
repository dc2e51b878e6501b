/*
 * Checks the general flow-slide parameters against the surface line: the influence-zone distance
 * may not exceed the horizontal span between the river-side dike toe and dike top. Validate
 * returns an empty list when nothing is wrong or when the check cannot run.
 */
using System;
using System.Collections.Generic;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.Language;
using Quarovan.Standard.Validation;

namespace Quarovan.FlowSlide.Data.Validation
{
    public class FlowSlideGeneralParametersValidator
    {
        private readonly CalculationParametersGeneral generalParameters;
        private readonly SurfaceLine2 surfaceLine;

        public FlowSlideGeneralParametersValidator(CalculationParametersGeneral generalParameters, SurfaceLine2 surfaceLine)
        {
            this.generalParameters = generalParameters;
            this.surfaceLine = surfaceLine;
        }

        public IEnumerable<ValidationResult> Validate()
        {
            var validationResults = new List<ValidationResult>();
            var characteristicPointToe = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtRiver);
            var characteristicPointShoulder = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeTopAtRiver);

            // The check is skipped, with no result, when the parameters are null or either
            // characteristic point is missing from the line.
            if (generalParameters != null && characteristicPointToe != null && characteristicPointShoulder != null)
            {
                // Abs keeps the span positive whichever point lies further left; with toe X=10 and
                // top X=25 the span is 15, so a zone of 20 fails while exactly 15 passes.
                if (generalParameters.DistanceInfluenceZone >
                    Math.Abs(characteristicPointToe.X - characteristicPointShoulder.X))
                {
                    validationResults.Add(new ValidationResult(ValidationResultType.Error, 
                        TranslateHelper.Translate(this, "DistanceInfluenceZoneMoreThanForelandLength"), generalParameters));
                }
            }

            return validationResults;
        }
    }
}
