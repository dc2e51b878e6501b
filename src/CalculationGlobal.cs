using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.ConePenetrationTest;
using Quarovan.Geotechnics.Soils;

namespace Quarovan.FlowSlide.Data
{
    using CalculationParameters;
    using Geotechnics.SurfaceLines;

    public class CalculationGlobal
    {
        /// <summary>
        /// Contains a flag per depth where StateLine (and derived properties) are determined
        /// </summary>
        public List<StateData> Statedata = new List<StateData>();

        private const double SlopeCriterium5M = 4.0;

        private double H;

        /// <summary>
        /// LengteVoorland
        /// </summary>
        public double LengteVoorland { get; set; }

        /// <summary>
        /// CotanSlopeTalud
        /// </summary>
        public double CotanSlopeTalud { get; set; }

        /// <summary>
        /// CotanSlopeTaludMin5m
        /// </summary>
        public double CotanSlopeTaludMin5m { get; set; }

        /// <summary>
        /// GeulTop
        /// </summary>
        public double GeulTop { get; set; }
        
        /// <summary>
        /// GeulBottom
        /// </summary>
        public double GeulBottom { get; set; }

        /// <summary>
        /// FictiveChannelDepth
        /// </summary>
        public double FictiveChannelDepth { get; set; }

        /// <summary>
        /// AConePenetrationTestData
        /// </summary>
        public ConePenetrationTestData AConePenetrationTestData { get; set; }
 
        /// <summary>
        /// ConeAreaRatio
        /// </summary>
        public double ConeAreaRatio { get; set; }

        /// <summary>
        /// Surface line al soil layers are heigher or equal use DetermineSoilAtDepth to adjust layers below surfaceline
        /// </summary>
        public SurfaceLine2 SurfaceLine { get; set; }

        /// <summary>
        /// SoilProfile
        /// </summary>
        public SoilProfile1D SoilProfile { get; set; }
        
        /// <summary>
        /// AveragedD50Over5M
        /// </summary>
        public double AveragedD50Over5M { get; set; }

        /// <summary>
        /// AveragedD15Over5M
        /// </summary>
        public double AveragedD15Over5M { get; set; }

        /// <summary>
        /// UserDefinedSandType
        /// </summary>
        public SandParticleSizeType UserDefinedSandType { get; set; }

        /// <summary>
        /// Determines if a top revetment is present or not
        /// </summary>
        public bool IsTopRevetmentPresent { get; set; }

        /// <summary>
        /// Determines if a bottom revetment is present or not
        /// </summary>
        public bool IsBottomRevetmentPresent { get; set; }

        /// <summary>
        /// TopRevetmentLevel
        /// </summary>
        public double TopRevetmentLevel { get; set; }

        /// <summary>
        /// BottomRevetmentLevel
        /// </summary>
        public double BottomRevetmentLevel { get; set; }

        /// <summary>
        /// TopRevetmentLength
        /// </summary>
        public double TopRevetmentLength { get; set; }

        /// <summary>
        /// WaterLevel
        /// </summary>
        public double WaterLevel { get; set; }

        /// <summary>
        /// UnitWeightOfWater
        /// </summary>
        public double UnitWeightOfWater { get; set; }

        /// <summary>
        /// Set to true if the Foreland is artificial made
        /// </summary>
        public bool IsArtificialForeland { get; set; }

        /// <summary>
        /// DistanceInfluenceZone
        /// </summary>
        public double DistanceInfluenceZone { get; set; }

        /// <summary>
        /// Marge
        /// </summary>
        public double Marge { get; set; }

        /// <summary>
        /// Beoordelingsniveau
        /// </summary>
        public double BeoordelingsNiveau { get; set; }

        /// <summary>
        /// SlopeBeoordelingniveau
        /// </summary>
        public double SlopeBeoordelingsNiveau { get; set; }

        /// <summary>
        /// VerwekingVloeipunt
        /// </summary>
        public double VerwekingsVloeipunt { get; set; }

        /// <summary>
        /// Signaleringspunt
        /// </summary>
        public double SignaleringsPunt { get; set; }
        

        /// <summary>
        /// Boolean to check if original flowslice could lead to damaga
        /// function of VerwekingsVloeipunt, SignaleringsPunt
        /// </summary>
        public bool WouldFlowSlideLeadToDamage { get; set; }

        /// <summary>
        /// Criterium On SlopeProtection 
        /// voldoet criterium
        /// function of ConstructionLengthFlowSlice, ConstructionheightFlowSlice, Ghellingsbewapening
        /// </summary>
        public bool IsCriteriumOnSlopeProtectionMet { get; set; }
        
        /// <summary>
        /// Waarschuwing tekst betreffende aangelegd voorland met onverdicht korrelmateriaal 
        /// Function of aangelegd voorland
       /// </summary>
        public bool IsArtificialAndNonDensifiedSandyForeland { get; set; }
        
        /// <summary>
        /// DoorbraakIsMogelijkBasedOnSteepestSlope
        /// Function of steepest slope over 5 meter
        /// </summary>
        public bool FlowSlidePossibleBasedOnSteepestSlopeOver5M { get; set; }

        /// <summary>
        /// Function of Average slope and CUR-breaching result
        /// </summary>
        public bool FlowSlidePossibleBasedOnAverageGeometryOnly { get; set; }

        /// <summary>
        /// Function of the CUR-breaching result
        /// </summary>
        public bool IsUnstableBreachingPossible { get; set; }

        /// <summary>
        /// Determines if a detailed assessment is needed
        /// </summary>
        public bool GedetaillleerdeToetsingNodig { get; set; }

        /// <summary>
        /// Determines if the result of the breaching check is needed to get the global result
        /// </summary>
        public bool ResultOfBreachingCheckNeededToGetGlobalResult { get; set; }

        /// <summary>
        /// Determines if the user defined sand type is based on average diameters d15 and d50
        /// </summary>
        public bool UserDefinedSandTypeIsCoherentCompareToInputtedDiametersD15AndD50 { get; set; }

        /// <summary>
        /// Determines if the user defined sand type is based on average diameters d50 only
        /// </summary>
        public bool UserDefinedSandTypeIsCoherentCompareToInputtedDiameterD50Only { get; set; }
        
        /// <summary>
        /// Result of CUR-breaching instability test
        /// </summary>
        public bool ResultCurBreaching { get; set; }

        /// <summary>
        /// Voert het rekenproces uit
        /// </summary>
        public void Execute()
        {
            // bepaal onderliggende waarden:

            // Deltahoogte
            CalcIntermediate();

            // Marge
            Marge = CalcMarge();

            // Beoordelingsniveau
            BeoordelingsNiveau = CalcBeoordelingsNiveau();
            
            // The result is negated, so damage is flagged when the Signaleringspunt lies beyond
            // the Verwekingsvloeipunt. CalcIntermediate, Marge and BeoordelingsNiveau must be set
            // before this call, because CalcVoldoetCriterium reads all three.
            WouldFlowSlideLeadToDamage = !CalcVoldoetCriterium();

            // criteria
            var ghellingPToet = SurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.Ghellingsbewapening);

            // The revetment is taken to extend TopRevetmentLength toward decreasing X from the
            // Ghellingsbewapening point.
            var beginBewapening = ghellingPToet.X - TopRevetmentLength;

            var hToeOntgrondingsbelasting = SurfaceLine.Geometry.GetZAtX(beginBewapening);
            var teenKanaal = SurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.TeenKanaalBeschoeiing).X;
            // Only surface line points between the channel toe (inclusive) and the start of the
            // revetment (exclusive) are tested. With fewer than two points, no segment exists and
            // the criterion counts as met.
            var punten = SurfaceLine.Geometry.Points.Where(point => point.X < beginBewapening && point.X >= teenKanaal).ToList();

            var lijn = new Line();
            var startPunt = new GeometryPoint(beginBewapening, 0, hToeOntgrondingsbelasting);
            // The comparison line runs from the start of the revetment down toward the channel toe
            // at a gradient of 1 vertical to 2.5 horizontal. For a 10 m horizontal gap it ends 4 m
            // lower than it starts.
            var eindPunt = new GeometryPoint(teenKanaal, 0, hToeOntgrondingsbelasting - Math.Abs(beginBewapening - teenKanaal) / 2.5);
            lijn.BeginPoint = startPunt;
            lijn.EndPoint = eindPunt;

            GeometryPoint intersectpunt = null;

            for (int i = 1; i < punten.Count; i++)
            {
                var lijn2 = new Line();
                lijn2.SetBeginAndEndPoints(new GeometryPoint(punten[i - 1].X, 0, punten[i - 1].Z),
                    new GeometryPoint(punten[i].X, 0, punten[i].Z));
                intersectpunt = lijn2.GetIntersectPointXZ(lijn);
                if (intersectpunt != null)
                {
                    break;
                }
            }
            
            // The criterion is met only if no surface segment in that range crosses the 1:2.5
            // line.
            IsCriteriumOnSlopeProtectionMet = (intersectpunt == null);

            IsArtificialAndNonDensifiedSandyForeland = IsArtificialForeland;

            // neem doorsnede vergelijking met helling 1:4
            FlowSlidePossibleBasedOnSteepestSlopeOver5M = CotanSlopeTaludMin5m <= SlopeCriterium5M;

            // neem doorsnede criterium
            double ActualSlopechoice = (7*Math.Pow(FictiveChannelDepth/24,(1.0/3.0)));
            // The allowed cotangent grows with the cube root of the fictive depth. Depth 24 gives
            // 7, and depth 192 gives 14. A failed CUR breaching test also makes a flow slide
            // possible.
            FlowSlidePossibleBasedOnAverageGeometryOnly = ( CotanSlopeTalud <= ActualSlopechoice || ! ResultCurBreaching);

            // Doorbraak is instabiel indien de CUR-doorbraaktoets niet voldoet
            IsUnstableBreachingPossible = ! ResultCurBreaching;

            // This must run after the slope, foreland and breaching flags are set above, because
            // it only reads them.
            GedetaillleerdeToetsingNodig = IsDetailedCheckNeeded();

            // gebruiker heeft opgesomde zandkorrel, het D15 en D50 systeem en D50 systeem vergelijken met ingesteld zandkorrel systeem
            UserDefinedSandTypeIsCoherentCompareToInputtedDiametersD15AndD50 = IsSandTypeUserDefinedCoherentCompareToD15AndD50();
            UserDefinedSandTypeIsCoherentCompareToInputtedDiameterD50Only = IsSandTypeUserDefinedCoherentCompareToD50Only();
        }

        /// <summary>
        /// Functie om spanning op te tellen
        /// </summary>
        /// <param name="Layer">soillayer</param>
        /// <param name="Waterlevel">Waterniveau</param>
        /// <param name="UnitWeightOfWater">Soortelijk gewicht van water</param>
        /// <param name="BottomLevel">Onderkant van de horizon</param>
        /// <returns>De spanning horizon</returns>
        public static double AddTotalStress(SoilLayer1D Layer, double Waterlevel, double UnitWeightOfWater, double BottomLevel)
        {
            // Dry weight is grain weight times the solid fraction. Saturated weight adds the pores
            // filled with water.
            double UnitWeightAbovePhreaticLevel = Layer.Soil.GammaKorrel * (1.0 - Layer.Soil.Porosity);
            double UnitWeightOfSatSoil = UnitWeightAbovePhreaticLevel + Layer.Soil.Porosity * UnitWeightOfWater;

            // If the layer is entirely below the water level it is fully saturated, and if it is
            // entirely above it is dry. Otherwise it is split at the water level. For example, top
            // 0, water -2 and bottom -5 give 2 m dry plus 3 m saturated.
            if (Waterlevel >= Layer.TopLevel)
            {
                return (Layer.TopLevel - BottomLevel) * UnitWeightOfSatSoil;
            }
            if (Waterlevel <= BottomLevel)
            {
                return (Layer.TopLevel - BottomLevel) * UnitWeightAbovePhreaticLevel;
            }
            return (Layer.TopLevel - Waterlevel) * UnitWeightAbovePhreaticLevel + (Waterlevel - BottomLevel) * UnitWeightOfSatSoil;
        }

        /// <summary>
        /// Bepaalt de spanning en poriedruk op een bepaalde depth op positie x-coordinaat
        /// </summary>
        /// <param name="xCoor"></param>
        /// <param name="depth">Diepte waarop bepaald moet worden</param>
        /// <param name="UnitWeightOfWater">volumeiniek gewicht</param>
        /// <param name="TotalStress">bepaalde spanning</param>
        /// <param name="calculatedPorePressure">bepaalde poriedruk</param>
        public void CalculateStressesAtDepth(double xCoor, double depth, double UnitWeightOfWater, ref double TotalStress, ref double calculatedPorePressure)
        {
            TotalStress = 0;
            calculatedPorePressure = 0;

            double LayerTotalStress = 0.0;
            double surfaceLevelAtX = SurfaceLine.Geometry.GetZAtX(xCoor);

            // Above the surface line only water is present, and nothing at all above the water
            // level.
            if (depth > surfaceLevelAtX)
            {
                //boven de surfaceline bestaat geen grond, enkel waterdruk wordt gevonden op positie x
                if (depth < WaterLevel)
                {
                    TotalStress = (WaterLevel - depth) * UnitWeightOfWater;
                    calculatedPorePressure = TotalStress;
                }
            }
            else
            {
                //set TotalStress op hoge waterspanning indien nodig
                if (surfaceLevelAtX < WaterLevel)
                {
                    // Free water standing above the ground surface is added as a load on top of
                    // the soil column.
                    TotalStress = (WaterLevel - surfaceLevelAtX) * UnitWeightOfWater;
                }

                // AddTotalStress telt het spanningsprofiel op voor horizon "Layer" en optioneel een aggregatie voor de gelegen-tussen punten
                for (int i = 0; i < SoilProfile.LayerCount; i++)
                {
                    // Layers are assumed ordered from top to bottom. Whole layers above the depth
                    // are added, the layer that contains the depth is cut at it, and the loop
                    // stops at the first layer below. Soil above the ground surface at this x is
                    // taken off again, since the free water above the ground already stands there.
                    if (SoilProfile.Layers[i].TopLevel > surfaceLevelAtX)
                        TotalStress -= AddTotalStress(SoilProfile.Layers[i], WaterLevel, UnitWeightOfWater, Math.Max(surfaceLevelAtX, SoilProfile.Layers[i].BottomLevel));
                    if (SoilProfile.Layers[i].BottomLevel >= depth)
                    {
                        LayerTotalStress = AddTotalStress(SoilProfile.Layers[i], WaterLevel, UnitWeightOfWater, SoilProfile.Layers[i].BottomLevel);
                        TotalStress += LayerTotalStress;
                    }
                    else if (SoilProfile.Layers[i].TopLevel >= depth)
                    {
                        LayerTotalStress = AddTotalStress(SoilProfile.Layers[i], WaterLevel, UnitWeightOfWater, depth);
                        TotalStress += LayerTotalStress;
                        break; // end
                    }
                    else
                    {
                        break; // end
                    }
                }

                calculatedPorePressure = (WaterLevel - depth) * UnitWeightOfWater;
                // Pore pressure is never negative above the water level.
                calculatedPorePressure = Math.Max(calculatedPorePressure, 0);
            }
        }

        /// <summary>
        /// Berekent resultaat op flowslice niveau
        /// </summary>
        #region CalcIntermediate

        private void CalcIntermediate()
        {
            var bottomLevel = GeulBottom;
            var topLevel = GeulTop;

            //Zie ook Marge (punt 1.d.e)
            //HIGHRevetmentLevel en LOWRevetmentLevel zijn ingeduwd naar userinput (afhankelijk van bekledingselementen)
            if (IsBottomRevetmentPresent)
            {
                bottomLevel = Math.Max(BottomRevetmentLevel, GeulBottom);
            }

            if (IsTopRevetmentPresent)
            {
                topLevel = Math.Min(TopRevetmentLevel, GeulTop);
            }
            // H is the height between the effective top and bottom levels. A revetment can only
            // narrow the range, never widen it beyond the channel.
            H = topLevel - bottomLevel;

            // A height of exactly 40 already uses the slope level 20.
            if (H < 40)
            {
                SlopeBeoordelingsNiveau = 15;
            }
            else
            {
                SlopeBeoordelingsNiveau = 20;
            }
        }
        #endregion
        #region CalcMarge

        private double CalcMarge()
        {
            // The margin is at least twice the height. For example, H 15 and a revetment length of
            // 20 give 30.
            return Math.Max(TopRevetmentLength, 2*H);
        }
#endregion
        #region CalcBeoordelingsNiveau

        private double CalcBeoordelingsNiveau()
        {
            var teller = GeulBottom;
            if (IsBottomRevetmentPresent)
            {
                teller = Math.Max(GeulBottom, BottomRevetmentLevel);
            }
            // For example, a bottom at -20 and H 15 give an assessment level of -15.
            return teller + H / 3;
        }
#endregion
        #region CalcVoldoetCriterium

        private bool CalcVoldoetCriterium()
        {
            double hulpterm;
            //bovenkant geul
            double teller = GeulTop;

            //Zie ook Marge (punt 1.d.e)
            if (IsTopRevetmentPresent)
            {
                teller = Math.Min(GeulTop, TopRevetmentLevel);
            }

            hulpterm = teller - BeoordelingsNiveau;

            // SignaleringsPunt in figuur 1
            SignaleringsPunt = DistanceInfluenceZone + Marge + hulpterm * SlopeBeoordelingsNiveau;
            // VerwekingsPunt in figuur 1
            VerwekingsVloeipunt = LengteVoorland + hulpterm * CotanSlopeTalud;

            // An example: influence zone 10, Marge 20, hulpterm 10 and slope level 15 give a
            // Signaleringspunt of 180. With a foreland of 50 and cotan 10, the Verwekingsvloeipunt
            // is 150, so the criterion fails.
            return (SignaleringsPunt <= VerwekingsVloeipunt);
        }
#endregion
        #region IsDetailedCheckNeeded
        
        private bool IsDetailedCheckNeeded()
        {
            // The initial value only matters in the branches below, and every branch overwrites
            // it.
            bool isDetailedCheckNeeded = WouldFlowSlideLeadToDamage; 

            // This is set true only in case 2, where the average-geometry check decides the
            // outcome.
            ResultOfBreachingCheckNeededToGetGlobalResult = false;

            if (WouldFlowSlideLeadToDamage)
            {
                if (!IsArtificialAndNonDensifiedSandyForeland)
                {
                    //geval 1
                    if (FlowSlidePossibleBasedOnSteepestSlopeOver5M)
                    {
                        isDetailedCheckNeeded = true;
                    }
                    else
                    {
                        //geval 2
                        ResultOfBreachingCheckNeededToGetGlobalResult = true;
                        if (FlowSlidePossibleBasedOnAverageGeometryOnly)
                        {
                            isDetailedCheckNeeded = true;
                        }
                        else
                        {
                            isDetailedCheckNeeded = false;
                        }
                    }
                }
                else
                {
                    //geval 3
                    isDetailedCheckNeeded = true;
                }
            }
            else
            {
                isDetailedCheckNeeded = false;
            }

            return isDetailedCheckNeeded;
        }
        #endregion
        #region IsSandTypeUserDefinedCoherentCompareToD50

        public bool IsSandTypeUserDefinedCoherentCompareToD15AndD50()
        {
            bool solution = false;

            // The checks are mutually exclusive per sand type. A boundary value belongs to the
            // finer class, so D50 of 0.0005 counts as medium fine. Mixed D15 and D50 classes never
            // match.
            if (AveragedD50Over5M > 0.0002 && AveragedD50Over5M <= 0.0005 && AveragedD15Over5M > 0.0001 && AveragedD15Over5M <= 0.00025 && UserDefinedSandType == SandParticleSizeType.MediumFineSand)
            {
                solution = true;
            }
            if (AveragedD50Over5M > 0.0005 && AveragedD15Over5M > 0.00025 && UserDefinedSandType == SandParticleSizeType.CoarseSandAndGravel)
            {
                solution = true;
            }
            if (AveragedD50Over5M <= 0.0002 && AveragedD15Over5M <= 0.0001 && UserDefinedSandType == SandParticleSizeType.TooFineSand)
            {
                solution = true;
            }
            return solution;
        }

        public bool IsSandTypeUserDefinedCoherentCompareToD50Only()
        {
            bool solution = false;
            
            if (AveragedD50Over5M > 0.0002 && AveragedD50Over5M <= 0.0005 && UserDefinedSandType == SandParticleSizeType.MediumFineSand)
            {
                solution = true;
            }
            if (AveragedD50Over5M > 0.0005 && UserDefinedSandType == SandParticleSizeType.CoarseSandAndGravel)
            {
                solution = true;
            }
            if (AveragedD50Over5M <= 0.0002 && UserDefinedSandType == SandParticleSizeType.TooFineSand)
            {
                solution = true;
            }
            return solution;
        }
#endregion

        /// <summary>
        /// Bepaalt de grondsoort op niveau "Depth"
        /// </summary>
        /// <param name="depth"> niveau t.o.v. referentievlak</param>
        /// <returns>Een grondsoort</returns>
        private Soil DetermineSoilAtDepth(double depth)
        {
            for (int i = 0; i < SoilProfile.LayerCount; i++)
            {
                // A depth exactly on a layer boundary returns the upper layer.
                if (SoilProfile.Layers[i].TopLevel >= depth && SoilProfile.Layers[i].BottomLevel <= depth)
                {
                    return SoilProfile.Layers[i].Soil;
                }
            }
            // Depths outside the profile take the top or bottom layer. An empty profile throws
            // here.
            if (depth > SoilProfile.Layers[0].TopLevel)
            {
                return SoilProfile.Layers[0].Soil;
            }
            return SoilProfile.Layers[SoilProfile.LayerCount - 1].Soil;
        }

        private double DetermineK(double G0Overp, double M, double N, double H, double Lambda)
        {
            double T0 = 3.79 + 1.12 * Math.Log(G0Overp);
            double T1 = 1.0 + 1.06 * (M - 1.25);
            double T2 = 1.0 - 0.3 * (N - 0.2);
            double T3a = 0.01 * H;
            double T3 = Math.Pow(T3a, 0.326);
            double T4 = 1.0 - 1.55 * (Lambda - 0.01);
            return Math.Pow(T0 * T1 * T2 * T3 * T4, 1.45);
        }

        private double DetermineM(double G0Overp, double M, double N, double H, double Lambda)
        {
            double T0 = 1.05 + 0.46 * Math.Log(G0Overp);
            double T1 = 1.0 - 0.4 * (M - 1.25);
            double T2 = 1.0 - 0.3 * (N - 0.2);
            double T3a = 0.01 * H;
            double T3 = Math.Pow(T3a, 0.15);
            double T4 = 1.0 - 2.21 * (Lambda - 0.01);
            return 1.45 * T0 * T1 * T2 * T3 * T4;
        }


        /// <summary>
        /// Bepaalt KW, kf en peiler
        /// </summary>
        private void DetermineStateParametersPerDepthBasedOnCpt()
        {
            const double cDegreesToRadiansFactor = Math.PI / 180.0;
            double cM = 1.26;
            const double cN = 0.2;
            const double G0OverP = 1500.0;

            double state;
            Soil Grond;
            double X = AConePenetrationTestData.X;

            var qc = 0.0;
            var totalstress = 0.0;
            var calculatedPorePressure = 0.0;
            var waterstress = 0.0;
            var effectivestress = 0.0;
            var l = 0.0;
            var m = 0.0;
            var n15p = 0.0;

            double D;
            double qc_cur;
            double friction_cur;
            double u2_cur;

            // CPT rows are walked from the last to the first, so Statedata is filled in reverse
            // row order.
            for (int i = AConePenetrationTestData.CPTDatarows.Count - 1; i >= 0; i--)
            {
                var newstatedata = new StateData();

                // Haal gegeven op en translateer
                D = AConePenetrationTestData.CPTDatarows[i].Level;
                newstatedata.Depth = D;
                
                Grond = DetermineSoilAtDepth(D); //Nu alleen .Soil

                qc_cur = AConePenetrationTestData.CPTDatarows[i].qc;
                friction_cur = AConePenetrationTestData.CPTDatarows[i].friction;
                u2_cur = AConePenetrationTestData.CPTDatarows[i].WaterPressure;
                

                CalculateStressesAtDepth(X, D, UnitWeightOfWater, ref totalstress, ref calculatedPorePressure);

                // Was default option 'Translated to net values'
                effectivestress = totalstress - calculatedPorePressure;
                waterstress = calculatedPorePressure;
                // The measured cone resistance is corrected with u2 for the unequal area of the
                // cone. For example, with qc 5.0, u2 0.2 and ratio 0.8, qc becomes 5.0 + 0.2 * 0.2
                // = 5.04.
                qc = qc_cur + u2_cur * (1 - ConeAreaRatio);
                // If qc equals the effective stress, the division is by zero. If effective stress
                // is zero, l is infinite. The Log10 calls below then give NaN or infinity, and the
                // comparison with 2.4 is false.
                n15p = (u2_cur - waterstress) / (qc - effectivestress);
                l = (qc - totalstress) / (effectivestress);
                m = friction_cur / (qc - totalstress); // sleeve friction

                // This is a combined classification index built from the normalised cone
                // resistance l, the pore pressure ratio n15p and the friction ratio m. Only points
                // with an index below 2.4 get a state. All others are stored with IsCalculated
                // false.
                var Rf_fs = 3 - Math.Log10(l) * (1 - n15p);
                Rf_fs *= Rf_fs;

                var Rf_WL = 1.5 + 1.3 * Math.Log10(m);
                Rf_WL *= Rf_WL;

                var EstimateRf = Math.Sqrt(Rf_fs + Rf_WL);

                newstatedata.IsCalculated = false;

                if (EstimateRf < 2.4)
                {
                    newstatedata.IsCalculated = true;

                    double BetaRad;
                    var SinPhiInt = Math.Sin((Grond.FrictionAngle) * cDegreesToRadiansFactor);

                    BetaRad = 1 - SinPhiInt;
                    var meanEffectiveStress = (effectivestress + 2 * BetaRad * effectivestress) / 3;
                    var stressCorrection = (totalstress + 2 * (BetaRad * effectivestress + waterstress)) / 3;
                    // From here on, m holds a normalised resistance based on the mean effective
                    // stress. It no longer holds the friction ratio used for EstimateRf above.
                    m = (qc - stressCorrection) / meanEffectiveStress;

                    // cM is derived from the friction angle of the soil at this depth, which
                    // replaces the 1.26 start value. For a 30 degree angle, sin is 0.5 and cM = 3
                    // / 2.5 = 1.2.
                    cM = 6 * SinPhiInt / (3 - SinPhiInt);

                    // T4 is used as Lambda in DetermineK and DetermineM. For EstimateRf 2.0 it is
                    // 1 / (2.303 * 14), about 0.031.
                    var T4 = 1.0 / (2.303 * (34 - 10 * EstimateRf));
                    H = 1500;
                    var HovG0 = DetermineK(G0OverP, cM, cN, H, T4);
                    var HovG1 = DetermineM(G0OverP, cM, cN, H, T4);
                    // The state is solved twice. The first pass uses H = 1500. The second pass
                    // puts that first state back in as H = 150 - 400 * state and solves again with
                    // the same m and T4. For example, a first state of 0.1 gives H = 110 for the
                    // second pass.
                    state = -Math.Log(m / HovG0) / HovG1;

                    // This assigns the field H, the same field that CalcIntermediate sets from the
                    // channel geometry. After this method runs, CalcMarge and
                    // CalcBeoordelingsNiveau would read this value if they were called again.
                    H = 150 - 400 * state;
                    HovG0 = DetermineK(G0OverP, cM, cN, H, T4);
                    HovG1 = DetermineM(G0OverP, cM, cN, H, T4);
                    state = -Math.Log(m / HovG0) / HovG1;

                    newstatedata.State = state;
                }
                Statedata.Add(newstatedata);
            }
        }
    }
}
