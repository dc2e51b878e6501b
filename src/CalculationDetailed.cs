/*
 * Estimates the flow-slide failure probability of a dike section and the resulting probability of
 * damage to the water defence. Execute runs the steps in a fixed order: allowable probability,
 * equivalent channel depth, then PZV from an empirical exponential formula that uses that depth.
 * Next comes the damage-profile probability as the standard normal probability of minus
 * BetaSchadeprofiel, and finally the product of the last two. Every input is a property set
 * beforehand; only DetermineCohesiveLayerFactor reads the soil profile, water level and surface
 * line of Project.
 */
using System;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;

namespace Quarovan.FlowSlide.Data
{
    public class CalculationDetailed
    {
        public FlowSlideProject Project { get; set; }

        /// <summary>
        /// Parameter from the form, sometimes derived from dijkvakken
        /// </summary>
        public double LengteDijkvak {get;set;}
        public double LengteVoorland {get;set; }
        public double FaalKansDijk { get; set; }
        public double FaalkansZV { get; set; }
        public double MigrationVelocity { get; set; }
        public double StateParameter { get; set; }
        public double FCohesiveLayers { get; set; }
        public double ToelaatbareFaalkans { get; set; }
        /// <summary>
        /// Morphological depth of the layer in which sand or clay can be transported
        /// </summary>
        public double GeulDiepte { get; set; }
        public double WaterDiepte { get; set; }
        /// <summary>
        /// Virtual channel depth 
        /// </summary>
        public double FictiveChannelDepth { get; set; }
        public double EquivalentGeuldiepte { get; set; }

        public double FictieveGeulHelling { get; set; }
        /// <summary>
        /// Probability of failure due to the mechanism (erosion) of example a sand core.
        /// </summary>
        public double PZV { get; set; }
        /// <summary>
        /// Beta value or Reliability index used to calculate probability of failure.
        /// </summary>
        public double Beta { get; set; }
        public double SlopeUpperSteepPart { get; set; }
        public double SlopeLowerPart { get; set; }
        public double SlopeAverage { get; set; }
        public double AreaRatio { get; set; }
        public double RelativeHeightUpperPart { get; set; }
        public double CotanSlopeTalud { get; set; }
        public double CotanSlopeTaludMin5m { get; set; }
        /// <summary>
        /// Representative particle diameter of the bottom layer (nasieve fractie). 
        /// </summary>
        public double ZandD50 { get; set; }           
        public double SchadeProfiel { get; set; }
        public double BetaSchadeprofiel { get; set; }
        /// <summary>
        /// Faalkans waterkering
        /// </summary>
        public double ZVSchadeWaterkeringen { get; set; }

        public void Execute()
        {
            ToelaatbareFaalkans = CalcToelaatbareFaalkans();
            // A cotangent near zero would divide by zero, so the fictive depth is used unchanged.
            // Otherwise the part below 5 m is scaled by the ratio of cotangents: depth 15 with
            // cotangents 4 (below 5 m) and 2 gives 5 + 10·4/2 = 25.
            if (Math.Abs(CotanSlopeTalud) < 1e-10)
                EquivalentGeuldiepte = FictiveChannelDepth;
            else
                EquivalentGeuldiepte = 5 + ((FictiveChannelDepth - 5) * CotanSlopeTaludMin5m) / CotanSlopeTalud;
            CalculatePzv();
            SchadeProfiel = NormalDistribution(-BetaSchadeprofiel);
            ZVSchadeWaterkeringen = CalcZVSchadeWaterkeringen();
        }
        /// <summary>
        /// Ratio FaalkansZV / FaalKansDijk. As with any double division, a zero FaalKansDijk yields
        /// infinity (or NaN when both are zero) rather than an exception.
        /// </summary>
        private double CalcToelaatbareFaalkans()
        {
            return FaalkansZV * (1 / FaalKansDijk);
        }
        /// <summary>
        /// Returns 1 when there is no project. Otherwise the first sand layer found below the
        /// phreatic level fixes a lower bound: from that layer's top, capped at the water level, it
        /// reaches down 1.5 times the height above the needed characteristic point. Example: a top
        /// of -2 and a point at -6 give 1.5·4 = 6, so the bound is -8.
        /// </summary>
        private double DetermineCohesiveLayerFactor()
        {
            double factor = 1.0;
            if (Project != null)
            {
                SoilProfile1D prof = Project.SoilProfile;
                double phreaticLevel = Project.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel;
                double noodlevel = Project.SurfaceLine2.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.NeededCharacteristicPoint).Z;
                double hcum = 0.0;
                double hcumbest = 0.0;
                double hRest = 0.0;
                double h = 0.0;
                double hMax;
                foreach(SoilLayer1D layer in prof.Layers)
                {
                    if (layer.BottomLevel < phreaticLevel)
                    {
                        if (layer.Soil.SoilType == SoilType.Sand)
                        {
                            hMax = Math.Min(phreaticLevel, layer.TopLevel);                            
                            noodlevel = 1.5 * (Math.Min(phreaticLevel, layer.TopLevel) - Project.SurfaceLine2.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.NeededCharacteristicPoint).Z);
                            noodlevel = hMax - noodlevel;
                            break;
                        }
                    }
                }
                // Within the window from the bound up to the water level, sand thickness adds to
                // hcum. Non-sand thickness collects in hRest and moves into hcumbest only when a
                // later sand layer follows, so non-sand after the last sand layer is not counted.
                foreach (SoilLayer1D layer in prof.Layers)
                {
                    if ((layer.BottomLevel < phreaticLevel) && (layer.TopLevel > noodlevel))
                    {
                        if (layer.Soil.SoilType == SoilType.Sand)
                        {
                            h = Math.Min(layer.TopLevel, phreaticLevel) - Math.Max(layer.BottomLevel, noodlevel);
                            hcum += h;                            
                            hcumbest += hRest;
                            hRest = 0;
                        }
                        else
                        {
                            h = Math.Min(layer.TopLevel, phreaticLevel) - Math.Max(layer.BottomLevel, noodlevel);
                            hRest += h;                            
                        }
                    }
                }
                // With 0.5 m of sand or less the factor is 3. Otherwise the ratio of counted
                // non-sand to sand picks 1/3 below 0.1, 1 below 1.4 and 3 above. Example: 1 m over
                // 4 m gives 0.25 and a factor of 1.
                factor = 3.0;
                if (hcum > 0.5)
                {
                    double ratio = hcumbest / hcum;
                    if (ratio < 0.1)
                        factor = 1.0 / 3.0;
                    else if (ratio < 1.4)
                        factor = 1.0;
                    else
                        factor = 3.0;
                }
            }
            return factor;
        }
        private void CalculatePzv()
        {
            double a = 5.0;
            double b = 5.0;
            double cA = 1;
            double r = EquivalentGeuldiepte;
            // Uses the shallower of water depth and channel depth.
            double so = Math.Min(WaterDiepte, GeulDiepte);
            // The first term grows with the equivalent channel depth and the state parameter: 0.1
            // raised to −10(ψ+0.05) is 10 to the power 10(ψ+0.05), which equals 1 at ψ = −0.05.
            // The second term grows with the shallower depth, shrinks as ZandD50 grows, and scales
            // with FCohesiveLayers. Their sum is multiplied by the slope term, the section length
            // in km and the migration velocity. A zero SlopeAverage or ZandD50 makes the value
            // infinite.
            double val = (Math.Pow(5.0 / SlopeAverage, 5.0) *
				(0.5 * Math.Pow(r / 24.0, 2.5) * Math.Pow(0.1,  ((StateParameter + 0.05) * -10 / 1))+ //Fi2
				 0.5 * (Math.Pow(so / 24.0, a)) * Math.Pow(0.0002 / ZandD50, b) * FCohesiveLayers) * //Fi4
				0.025 * (LengteDijkvak / 1000.0) * MigrationVelocity) / cA;
			// For a non-negative value the result lies between 0 and 1, and a value of 0 gives PZV
			// 0.
			PZV = 1.0 - Math.Exp(-val);
        }
        private double CalcZVSchadeWaterkeringen()
        {
            return PZV * SchadeProfiel;
        }

		/// <summary>
		/// Standard normal cumulative probability from continued fractions of 15 terms. Beyond
		/// |argm| 2.6, the tail fraction gives the upper tail of |argm|, taken as is for negative
		/// arguments and subtracted from 1 for positive ones. Closer to 0, a series form is added
		/// to 0.5. Example: argm 0 makes every term 0, so the result is 0.5.
		/// </summary>
		private static double NormalDistribution(double argm)
		{
			double argmsq;
			double absArgm;
			int toggle;
			int k;
			double result = 0.0;
			k = 15;
			argmsq = argm * argm;
			absArgm = Math.Abs(argm);
            // Starts at +1 because k is odd, and flips sign at each step of the inner fraction.
            toggle = 2 * (k % 2) - 1;
			if (absArgm > 2.6)
			{
				do
				{
					result = k / (absArgm + result);
					k--;
				} while (k != 0);
				result = Math.Exp(-argmsq / 2.0) / 2.506628274631 / (absArgm + result);
				if (argm > 0.0)
				{
					result = 1.0 - result;
				}
			}
			else
			{
				do
				{
					result = argmsq / (2.0 + (1.0 + toggle * result) / k);
					k--;
					toggle = -toggle;
				} while (k != 0);
				result = 0.5 + Math.Exp(-argmsq / 2.0) / 2.506628274631 * argm / (1.0 - result);
			}
			return result;
		}
    }
}
