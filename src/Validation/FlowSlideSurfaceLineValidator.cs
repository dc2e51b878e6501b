/*
 * Checks a surface line for flow-slide use: the required characteristic points must all be present
 * and must not share an X, and all typed points, ordered by X, must follow the order of their enum
 * values. Validate runs the presence check before the order check and appends every error to one
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.FlowSlide.Data;
using Quarovan.Geotechnics.Mechanisms;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.Language;
using Quarovan.Standard.Validation;

namespace Quarovan.FlowSlide.Data.Validation
{
    public class FlowSlideSurfaceLineValidator
    {
        private readonly SurfaceLine2 line;

        public FlowSlideSurfaceLineValidator(SurfaceLine2 surfaceLine)
        {
            line = surfaceLine;
        }

        public IEnumerable<ValidationResult> Validate()
        {
            var validationResults = new List<ValidationResult>();
            CheckForMissingCharacteristicPoints(validationResults);
            CheckForInvalidCharacteristicPointsOrder(validationResults);
            return validationResults;
        }

        private void CheckForMissingCharacteristicPoints(List<ValidationResult> validationResults)
        {
            // The global mechanism selection is briefly replaced by UpliftFailure alone, so the
            // required point types are those visible for that mechanism; ToList forces the query
            // to run while the swap is in place, before the original selection is restored.
            var originalMechanisms = MechanismSupport.Mechanisms;
            MechanismSupport.Mechanisms = new[] { Mechanism.UpliftFailure };

            var type = typeof(CharacteristicPointType);
            var requiredCharacteristicPoints =
                ((CharacteristicPointType[])Enum.GetValues(type)).Where(
                    cp => !cp.Equals(CharacteristicPointType.None)
                          && MechanismSupport.IsMechanismVisible(cp)).Distinct().ToList();

            MechanismSupport.Mechanisms = originalMechanisms;

            var missingPoints = new List<string>();
            foreach (var cp in requiredCharacteristicPoints)
            {
                if (line.CharacteristicPoints.GetGeometryPoint(cp) == null)
                {
                    missingPoints.Add(LocalizationManager.GetTranslatedText(type, cp.ToString()));
                }
            }
            // All missing points are reported together in one message, joined by commas after the
            // translated heading.
            if (missingPoints.Any())
            {
                string missingMessage = string.Format("{0}: {1}.", TranslateHelper.Translate(this, "SurfaceLineMissingFollowingCharacteristicPoints"), string.Join(", ", missingPoints));
                validationResults.Add(new ValidationResult(ValidationResultType.Error, missingMessage, line));
            }

            // Neighbours are compared in the line's own point order, not sorted by X; each pair
            // closer than 0.001 adds its own error, so several such pairs give repeated messages.
            var characteristicPoints = line.CharacteristicPoints.Where(cp => requiredCharacteristicPoints.Contains(cp.CharacteristicPointType)).ToArray();
            for (int i = 1; i < characteristicPoints.Length; i++)
            {
                if (Math.Abs(characteristicPoints[i - 1].X - characteristicPoints[i].X) < 0.001)
                {
                    string message = TranslateHelper.Translate(this, "CharacteristicPointsCannotHaveSameX");
                    validationResults.Add(new ValidationResult(ValidationResultType.Error, message, line));
                }
            }
        }

        private void CheckForInvalidCharacteristicPointsOrder(List<ValidationResult> validationResults)
        {
            // Every typed point is included here, not only the required ones; sorted by X, the
            // sequence must equal the same points sorted by enum value. OrderBy is stable, so two
            // points of the same type keep their X order and don't count as a mismatch.
            CharacteristicPoint[] actual =
                line.CharacteristicPoints.Where(cp => cp.CharacteristicPointType != CharacteristicPointType.None).OrderBy(cp => cp.X).ToArray();

            IOrderedEnumerable<CharacteristicPoint> sorted = actual.OrderBy(cp => cp.CharacteristicPointType);

            if (!actual.SequenceEqual(sorted))
            {
                validationResults.Add(new ValidationResult(ValidationResultType.Error, 
                                                           TranslateHelper.Translate(this, "CharacteristicPointsInvalidOrder"), line));
            }
        }
    }
}
