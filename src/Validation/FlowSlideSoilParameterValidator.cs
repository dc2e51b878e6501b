/*
 * Checks soil parameters for the flow-slide calculation, soil by soil, with the set of checks
 * chosen by the three flags given at construction. Each range check yields the messages of a
 * minimum and a maximum attribute validator, and a grain-size order check can add one more.
 * Validate returns all messages flattened into an array, empty when every soil passes or when no
 * flag is set.
 */
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geotechnics.Soils;
using Quarovan.Standard.Language;
using Quarovan.Standard.Reflection;
using Quarovan.Standard.Units;
using Quarovan.Standard.Validation;

namespace Quarovan.FlowSlide.Data.Validation
{
    public class FlowSlideSoilParameterValidator
    {
        private readonly SoilList soils;
        private readonly bool validateDetailed;
        private readonly bool validateHmBreachParameters;
        private readonly bool validateSliq2DParameters;

        public FlowSlideSoilParameterValidator(SoilList soils, bool validateDetailed, bool validateHmBreachParameters, bool validateSliq2DParameters)
        {
            this.soils = soils;
            this.validateDetailed = validateDetailed;
            this.validateHmBreachParameters = validateHmBreachParameters;
            this.validateSliq2DParameters = validateSliq2DParameters;
        }

        public ValidationResult[] Validate()
        {
            var validationResults = new List<ValidationResult>();
            foreach (var soil in soils.Soils)
            {
                // HM Breach and SLIQ2D each range-check the friction angle with their own limits,
                // 0 to 80 versus 0.001 to 89; with both flags on, a soil is checked against both
                // ranges and can get two sets of messages for one value.
                if (validateHmBreachParameters)
                {
                    validationResults.AddRange(
                        DoMinMaxValidation(soil, soil.FrictionAngle, StaticReflection.GetMemberName<Soil>(soil, s => s.FrictionAngle), 0,
                                         80));
                }
                if (validateSliq2DParameters)
                {
                    validationResults.AddRange(
                        DoMinMaxValidation(soil, soil.FrictionAngle, StaticReflection.GetMemberName<Soil>(soil, s => s.FrictionAngle), 0.001,
                                         89));
                }
                // Both grain diameters share one range, 30e-6 to 2e-3, for any of the three
                // calculations, and D15 must also be below D50.
                if (validateDetailed || validateHmBreachParameters || validateSliq2DParameters)
                {
                    const double minSoilDiameter = 30e-6;
                    const double maxSoilDiameter = 2e-3;
                    validationResults.AddRange(
                        DoMinMaxValidation(soil, soil.DiameterD15, StaticReflection.GetMemberName<Soil>(soil, s => s.DiameterD15), minSoilDiameter,
                                         maxSoilDiameter));
                    validationResults.AddRange(
                        DoMinMaxValidation(soil, soil.DiameterD50, StaticReflection.GetMemberName<Soil>(soil, s => s.DiameterD50), minSoilDiameter,
                                         maxSoilDiameter));
                    validationResults.AddRange(
                        DoPropertyAMustBeLessThenPropertyB(soil, soil.DiameterD15, StaticReflection.GetMemberName<Soil>(soil, s => s.DiameterD15),
                                                          soil.DiameterD50, StaticReflection.GetMemberName<Soil>(soil, s => s.DiameterD50)));
                }
            }
            return validationResults.ToArray();
        }

        /// <summary>
        /// Returns at most one error, with both property names translated for the soil's type and
        /// inserted into the format text.
        /// </summary>
        private IEnumerable<ValidationResult> DoPropertyAMustBeLessThenPropertyB(Soil soil, double propertyValueA, string propertyNameA,
                                                                                 double propertyValueB, string propertyNameB)
        {
            // Written as a negated less-than so that equal values and NaN both fail: D15 = D50 =
            // 0.0001 gives an error.
            if (!(propertyValueA < propertyValueB))
            {
                return new[]
                       {
                           new ValidationResult(ValidationResultType.Error,
                                                string.Format(TranslateHelper.Translate(this, "ID_0_MustdBeLessThenID_1_"),
                                                              LocalizationManager.GetTranslatedText(soil.GetType(), propertyNameA),
                                                              LocalizationManager.GetTranslatedText(soil.GetType(), propertyNameB)), soil)
                       };
            }
            return Enumerable.Empty<ValidationResult>();
        }

        /// <summary>
        /// Both validators receive the property's unit type, looked up by name through reflection
        /// on the soil's runtime type, so the name passed in must be a real property of that type.
        /// </summary>
        private static IEnumerable<ValidationResult> DoMinMaxValidation(Soil soil, double paramValue, string paramName, double min, double max)
        {
            return new MinimumAttribute(min, true, 1e-06).Validate(soil, paramValue, paramName, GetUnitType(soil, paramName))
                                            .Concat(
                                                new MaximumAttribute(max, true, 1e-06).Validate(soil, paramValue, paramName,
                                                                                   GetUnitType(soil, paramName)));
        }

        private static UnitType GetUnitType(Soil instance, string propertyName)
        {
            return PropertyInfoSupport.GetPropertyInfo(instance.GetType(), propertyName).GetUnit(instance);
        }
    }
}
