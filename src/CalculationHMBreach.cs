/*
 * Models how a sand-laden flow erodes the sand layers of a soil profile below water and reports
 * how much sand reaches the toe. SetParameters must run first and return true. It groups sand and
 * gravel layers between the water level and the ditch bottom into numbered clusters. It stores
 * averaged friction angle and grain density in the shared parameter object, finds where each part
 * meets the surface line, and computes the top-layer wall velocity. Execute then marches the flow
 * down each cluster for every initialization height, bisecting the slope angle until erosion
 * matches the wall retreat, and keeps each step of the final pass in Results. DetermineMaxList and
 * DetermineFinal read those records back per height.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Standard.Calculate;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Mathematics;

using Quarovan.FlowSlide.Data.CalculationParameters;
using System.Windows.Forms;

namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// Calculation calls H-M procedure for breach formation modelling. 
    /// </summary>
    public class CalculationHMBreach : Standard.Calculate.Calculation
    {
        #region Constants

        /// <summary>
        /// Used twice: as the floor for the flow concentration in Execute, and as the tolerance
        /// when matching stored records to an initialization height. Heights are built by adding
        /// Interval in floating point, so an exact comparison could miss them.
        /// </summary>
        private const double EPSILON = 0.001;
        /// <summary>
        /// A vertical wall in radians. It is the wall angle in the wall velocity formula and the
        /// upper cap on the slope angle during bisection; with it, sin(phi - ALFA_WALL) / sin(phi)
        /// equals -cot(phi).
        /// </summary>
        private const double ALFA_WALL = Math.PI / 2;

        #endregion

        /// <summary>
        /// Wall velocity of the first part of cluster 0. CalculateVWalTopLayer sets it at the end
        /// of SetParameters, and Execute uses it as the wall retreat speed u for every cluster and
        /// height.
        /// </summary>
        private double vwal0;
        /// <summary>
        /// Set by SetParameters, which also writes the derived densities and averages into it;
        /// Execute throws while it is still null.
        /// </summary>
        private CalculationParametersHMBreach calculationParameters;
        private FlowSlideProject flowSlideProject;
        /// <summary>
        /// Key is the cluster index counted from 0 without gaps; value is the breach parts of its
        /// layers from the top down. Execute stores key + 1 as the record Id, and DetermineMaxList
        /// counts Ids up from 1 on that basis.
        /// </summary>
        private Dictionary<int, List<BreachSoilLayer>> sandClusters;

        /// <summary>
        /// _hmBreachInfos is a list with HMBreachInfo objects, which are the complete calculation results.
        /// </summary>
        private readonly List<HMBreachInfo> hmBreachInfos = new List<HMBreachInfo>();

        /// <summary>
        /// HM modelling results
        /// </summary>
        [Browsable(false)]
        public List<HMBreachInfo> Results
        {
            // Hands out the live list, not a copy; Execute clears and refills it, so a caller
            // holding it sees the next run's records.
            get { return hmBreachInfos; }
        }

        /// <summary>
        /// Last Run is a read/write property to get or to set the history of the calculation
        /// </summary>
        [Browsable(false)]
        public Computation LastRun { get; set; } = Computation.Breach;

        /// <summary>
        /// Method to set the calculation parameters and to split up the soil layers.
        /// </summary>
        [Browsable(false)]
        public bool SetParameters(FlowSlideProject proj)
        {
            flowSlideProject = proj;
            calculationParameters = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersHMBreach;
            // Converts unit weight to mass density: kN/m3 divided by g and multiplied by 1000
            // gives kg/m3, e.g. 9.81 / 9.81 * 1000 = 1000.
            calculationParameters.RhoWater = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.WaterUnitWeight / calculationParameters.g * 1000;

            // The ditch bottom bounds the calculation zone: parts are cut off at its level, and a
            // layer whose top lies below it ends the scan.
            GeometryPoint ditchBottomCharPoint = flowSlideProject.SurfaceLine2.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchBottom);
            if (ditchBottomCharPoint == null)
            {
                // Returns before any cluster is built, so sandClusters keeps whatever an earlier
                // call left in it.
                return false;
            }

            bool predikkerSandSoilLayerFound = false; // indicates if top level of predikker is found
            bool isSandSoilLayerWithinReach = false; // indicates that a non-sand layer was passed, so the next sand layer starts a new cluster
            // Stays 0 for the first cluster and is raised once per run of non-sand layers, so the
            // next sand layer opens a cluster under a fresh, consecutive key.
            int sandClusterCount = 0; // indicates the sand layers cluster

            // A new dictionary on each successful call, so clusters of an earlier project do not
            // carry over.
            sandClusters = new Dictionary<int, List<BreachSoilLayer>>();
            int nLayers = 1;
            double splitLayerHeight;
            // Thickness-weighted sums over the sand and gravel layers taken into clusters, divided
            // by totalThickness after the scan.
            double totalFrictionAngle = 0.0;
            double totalDryDensity = 0.0;
            double totalThickness = 0.0;
            double thickness = 0;

            // Starts at the general water level. It is capped at the top of the first accepted
            // sand layer, which is where the first cluster begins.
            double waterLevel = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel;
            // Layers are taken in the order the profile lists them; the cluster logic treats each
            // layer as lying below the previous one.
            foreach(SoilLayer1D soilLayer in flowSlideProject.SoilProfile.Layers)
            {
                
                // level of 1st found Sand or Gravel layer 
                if (!predikkerSandSoilLayerFound)
                {                 
                    if (soilLayer.Soil.SoilType == SoilType.Gravel || soilLayer.Soil.SoilType == SoilType.Sand)
                    {                       
                        // Caps the start of the first cluster at the layer top. For example, water
                        // at +1 over a layer from -2 to -8 starts the cluster at -2. A layer lying
                        // wholly above the water fails the next test, and the scan goes on.
                        waterLevel = Math.Min(soilLayer.TopLevel, waterLevel);

                        if (waterLevel >= soilLayer.BottomLevel)
                        {
                            DetermineNumberOfLayersInSandCluster(soilLayer, ditchBottomCharPoint.Z);
                            nLayers = 1;
                            splitLayerHeight = 100; //arbitrary high value to ensure only one layer is created
                            // With a split height of 100 a layer normally gives one part. It runs
                            // from the water level down to the layer bottom, or to the ditch
                            // bottom if that is higher.
                            List<BreachSoilLayer> sandCluster = SplitLayer(soilLayer, waterLevel, ditchBottomCharPoint.Z, splitLayerHeight);
                            sandClusters.Add(sandClusterCount, sandCluster);
                            predikkerSandSoilLayerFound = true;
                            // Thickness is the whole layer, not only the part below water, so the
                            // averages weight this layer by its full height.
                            thickness = soilLayer.TopLevel - soilLayer.BottomLevel;
                            totalFrictionAngle = soilLayer.Soil.FrictionAngle * thickness;
                            totalDryDensity = soilLayer.Soil.GammaKorrel * 1000 / calculationParameters.g * thickness; // from kN/m3 to kg/m3 
                            totalThickness = thickness;
                        }
                    }
                }
                else
                {
                    // if bottom of calculation zone is above next sand layer, then stop HM calculation
                    if (ditchBottomCharPoint.Z > soilLayer.TopLevel)
                    {
                        // Because layers are taken as continuing downward, once one lies wholly
                        // below the ditch bottom no later layer can join a cluster.
                        break;
                    }

                    if (soilLayer.Soil.SoilType == SoilType.Sand ||
                        soilLayer.Soil.SoilType == SoilType.Gravel)
                    {
                        // start of a new sand cluster
                        if (isSandSoilLayerWithinReach)
                        {
                            // A non-sand layer lies between this layer and the previous cluster.
                            // So this layer opens a new list under the key raised when that
                            // separating layer was met.
                            isSandSoilLayerWithinReach = false;
                            nLayers = 1;
                            splitLayerHeight = 100; //arbitrary high value to ensure only one layer is created
                            List<BreachSoilLayer> sandCluster =
                                SplitLayer(soilLayer, soilLayer.TopLevel, ditchBottomCharPoint.Z, splitLayerHeight);
                            // Starts at the layer's own top, unlike the first cluster, which
                            // starts at the water level.
                            sandClusters.Add(sandClusterCount, sandCluster);
                        }
                        else
                        {
                            nLayers++;
                            splitLayerHeight = 100; //arbitrary high value to ensure only one layer is created               
                            // No separating layer, so the part joins the current cluster. The key
                            // exists: cluster 0 was added when the first layer was found, and each
                            // raised key is filled by the next sand layer before the flag is
                            // cleared.
                            List<BreachSoilLayer> sandCluster = sandClusters[sandClusterCount];
                            List<BreachSoilLayer> sandClusterPart = SplitLayer(soilLayer, soilLayer.TopLevel, ditchBottomCharPoint.Z, splitLayerHeight);
                            sandCluster.AddRange(sandClusterPart);
                        }                        

                        thickness = soilLayer.TopLevel - soilLayer.BottomLevel;
                        totalFrictionAngle += soilLayer.Soil.FrictionAngle * thickness;
                        totalDryDensity += soilLayer.Soil.GammaKorrel * 1000 / calculationParameters.g * thickness;
                        totalThickness += thickness;
                    }
                    else
                    {
                        if (!isSandSoilLayerWithinReach)
                        {
                            // Raised only on the first non-sand layer of a run, so several clay
                            // layers in a row still separate just two clusters and the keys stay
                            // consecutive.
                            sandClusterCount++; // next sand layer
                            isSandSoilLayerWithinReach = true;
                        }
                    }
                }
            }

            // set calculation parameters
            calculationParameters.FrictionAngle = totalFrictionAngle / totalThickness;
            // Like the friction angle, the grain density is a thickness-weighted mean. For
            // example, 4 m at 30 and 2 m at 36 degrees give (120 + 72) / 6 = 32 degrees. With no
            // cluster both sums are zero and the means are NaN, but Execute returns before using
            // them.
            calculationParameters.RhoSandGrains = totalDryDensity / totalThickness;

            // set the intersection points with the surfaceline in the Sandcluster
            foreach (var keyValuePair in sandClusters)
            {
                foreach (BreachSoilLayer breachLayer in keyValuePair.Value)
                {
                    // Each part gets the points where its top and bottom levels cross the surface
                    // line; either can be null when the level meets no segment between
                    // characteristic points.
                    breachLayer.SurfaceLineTopPoint =
                        FindSurfaceLineIntersectionPoint(breachLayer.TopLevel, flowSlideProject.SurfaceLine2);
                    breachLayer.SurfaceLineBottomPoint =
                        FindSurfaceLineIntersectionPoint(breachLayer.BottomLevel, flowSlideProject.SurfaceLine2);
                }
            }


            // Runs last because it reads the averaged friction angle and grain density set above
            // and the first part of cluster 0.
            CalculateVWalTopLayer();

            return true;
        }

        /// <summary>
        /// Determines the number of sand or gravel layers below the given layer that lie above the given bottom level.
        /// </summary>
        /// <param name="soilLayer">The layer below which is counted</param>
        /// <param name="bottomLevel">The bottom level of the calculation zone</param>
        /// <returns>Number of sand layers</returns>
        public int DetermineNumberOfLayersInSandCluster(SoilLayer1D soilLayer, double bottomLevel)
        {            
            // AllLayersBelow is filtered in place, walking backwards so RemoveAt does not shift
            // the indexes still to be visited.
            List<SoilLayer1D> layers = soilLayer.AllLayersBelow();
            for (int i = layers.Count-1; i >= 0; i--)
            {
                SoilLayer1D layer = layers[i];
                if (layer.Soil.SoilType != SoilType.Sand && layer.Soil.SoilType != SoilType.Gravel)                                   
                {
                    layers.RemoveAt(i);                    
                }
                else if (bottomLevel > layer.TopLevel)
                {
                    // A sand or gravel layer whose top lies below the bottom level is outside the
                    // zone and is dropped as well.
                    layers.RemoveAt(i);
                }
            }

            return layers.Count;
        }
        
        /// <summary>
        /// Execute the calculation
        /// </summary>
        public void Execute()
        {           
            // SetParameters must have run; it fills both the parameters and sandClusters that the
            // loops below read.
            if (calculationParameters == null)
            {
                throw new Exception(@"Calculation parameters are not filled.");
            }

            // Records of an earlier run are dropped even when this run stores nothing.
            hmBreachInfos.Clear();

            // store results
            LastRun = calculationParameters.Model;

            // LastRun has already taken the model by the time this returns with no clusters.
            if (sandClusters.Count == 0)
            {
                return;
            }

            // The cursor is saved so it can be restored both on the early return after a failed
            // fit and at the end.
            var mouse = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            Quarovan.Mathematics.CurveFitter optFit = null;
            foreach (var sandCluster in sandClusters)
            {
                List<BreachSoilLayer> breachSoilLayers = sandCluster.Value;

                // Absolute level of the cluster top. The march works with levels relative to it
                // (zStart = -currentHeight), and the records add it back.
                double start_crHeight = breachSoilLayers[0].TopLevel;

                // Initialization heights from Min to Max in steps of Interval; the 1e-5 slack
                // keeps Max despite rounding, e.g. 1 to 3 by 0.5 gives 1, 1.5, 2, 2.5 and 3.
                for (double currentHeight = calculationParameters.MinInitializationHeight;
                     currentHeight < calculationParameters.MaxInitializationHeight + 1e-5;
                     currentHeight += calculationParameters.Interval)
                {
                    if (calculationParameters.FlowWidthType == BModel.Fit)
                    {
                        // fitting of the flow width over the levels of the layers
                        double[] xVal, yVal;
                        xVal = new double[breachSoilLayers.Count + 1];
                        yVal = new double[breachSoilLayers.Count + 1];
                        // Sample points for the width function: InitialFlowWidth at relative level
                        // 0, then each part's FlowWidth at its bottom, counted down from
                        // -currentHeight. With height 2 and parts of 3 and 4 the levels are 0, -5
                        // and -9.
                        double z = -currentHeight; /* Level */
                        xVal[0] = 0;
                        yVal[0] = calculationParameters.InitialFlowWidth;
                        for (int i = 0; i < breachSoilLayers.Count; ++i)
                        {
                            BreachSoilLayer soilLayer = breachSoilLayers[i];
                            z -= soilLayer.Height;
                            xVal[i + 1] = z;
                            yVal[i + 1] = soilLayer.Soil.FlowWidth;
                        }

                        // Curve fitting 
                        optFit = new CurveFitter(xVal, yVal)
                        {
                            MaxIterations = calculationParameters.FlowWidthFitIterations,
                            Restarts = 100
                        };
                        optFit.doFit(calculationParameters.FlowWidthFitType);

                        // A goodness below 0.6 ends the whole run, leaving in Results the records
                        // of clusters and heights already finished.
                        if (optFit.getFitGoodness() < 0.6)
                        {
                            // not enough accuracy
                            System.Windows.Forms.Cursor.Current = mouse;
                            System.Windows.Forms.MessageBox.Show(
                                @"Could not fit function b(z). Change the flowWidth parameter per layer.");
                            return;
                        }

                        // Kept in the parameters; the march itself evaluates the fit through
                        // optFit.getParams().
                        calculationParameters.FitParams = optFit.getParams();
                    }
                    BreachSoilLayer soilLayer1 = breachSoilLayers[0];

                    double d50    = soilLayer1.Soil.DiameterD50;
                    double p      = soilLayer1.Soil.Porosity;
                    double c      = calculationParameters.Concentration;
                    double froude = calculationParameters.Froude;
                    // Wall retreat speed taken from the top layer of cluster 0 for every cluster;
                    // it drives the starting flux and the equilibrium test.
                    double u      = vwal0;
                    calculationParameters.Velocity = vwal0;
                    double alpha  = Math.PI / 180 * calculationParameters.Alfa0Deg;
                    // For the Breach model this is replaced by alpha before the first trial; the
                    // other models start from the part's own angle.
                    double alphaC = soilLayer1.Alpha;
                    double phi    = Math.PI / 180 * calculationParameters.FrictionAngle;
                    // Floor for the flow depth during the march: 20 grain diameters.
                    double minHeight        = 20.0 * d50;
                    double minConcentration = EPSILON;
                    double dhdx    = calculationParameters.HydroGradient;
                    double l       = soilLayer1.Height;
                    // Relative submerged density of the grains, e.g. 2650 and 1000 kg/m3 give
                    // 1.65.
                    double deltaRo = (calculationParameters.RhoSandGrains - calculationParameters.RhoWater) /
                                     calculationParameters.RhoWater;
                    // Kinematic viscosity in m2/s from the water temperature; 20 degrees gives 40
                    // / 40 * 1e-6 = 1e-6.
                    double kv = 40.0 / (20.0 + calculationParameters.WaterTemp) * 1e-6;
                    // The exponent 0.333 stands for a cube root.
                    double dimensionlessGrainSize = d50 * Math.Pow(deltaRo * calculationParameters.g / (kv * kv), 0.333);
                    // Velocity scale sqrt(delta g d50) that makes the erosion coefficients below
                    // dimensionless.
                    double vstar  = Math.Sqrt(deltaRo * calculationParameters.g * d50);

                    double vcr1    = calculationParameters.A1N0 / (1.0 - p);
                    double cerVar1 = 0.01 * deltaRo * calculationParameters.g * Math.Pow(d50, 3) / (kv * kv);
                    // Settling velocity of a single grain; below 0.1 mm the Stokes law replaces
                    // it.
                    double vcr2    = 10.0 * kv / d50 * (Math.Sqrt(1 + cerVar1) - 1.0);

                    // fine sand: Stokes
                    if (d50 < 0.0001)
                        vcr2 = deltaRo * calculationParameters.g * d50 * d50 / (18 * kv);

                    double d15 = soilLayer1.Soil.DiameterD15;
                    // Permeability from porosity and d15 in the Kozeny-Carman form p^3 / (1 - p)^2
                    // * d15^2; it is also written to the part for reporting.
                    double kwat                    = calculationParameters.g / (160 * kv) *
                                                     (Math.Pow(p, 3) / Math.Pow(1 - p, 2) * Math.Pow(d15, 2));
                    double delt                    = calculationParameters.dn / kwat;
                    soilLayer1.ComputedPermeability = kwat;

                    // Sand mass flux per unit width freed by the wall retreating at u over the
                    // initialization height. qs1 divides it by concentration and grain density to
                    // give the mixture discharge, e.g. u = 0.01, height 2, p = 0.4 and c = 0.1
                    // give 0.01 * 2 * 0.6 / 0.1 = 0.12.
                    double ms1 = u * currentHeight * (1 - p) * calculationParameters.RhoSandGrains;
                    double qs1 = ms1 / (c * calculationParameters.RhoSandGrains);
                    // Relative density of the mixture, delta*c / (1 + delta*c).
                    double q         = deltaRo * c / (1 + deltaRo * c);
                    // Depth at which discharge qs1 flows at the set Froude number: with U = qs1 /
                    // h and Fr = U / sqrt(q g h), h cubed equals qs1^2 / (q g Fr^2).
                    double hStart = Math.Pow(qs1 * qs1 / (q * calculationParameters.g * froude * froude), 0.333);
                    double widthStart  = calculationParameters.InitialFlowWidth;

                    double vel        = qs1 / hStart;

                    // Critical depth, the same formula with Fr = 1; half of it becomes the step
                    // length along the slope.
                    double hCritical = Math.Pow(qs1 * qs1 / (q * calculationParameters.g), 0.333);
                    double deltaT     = 0.5 * hCritical;
                    double cr0        = 0.0;
                    // The jet starts the initialization height below the cluster top. zCurBegin,
                    // the level of the flow surface, lies hStart times sin(alpha) above it.
                    double zStart     = -currentHeight;
                    double zCurBegin  = zStart + hStart * Math.Sin(alpha);
                    int    nSteps     = 1;

                    // state of the flow along the breach wall
                    double hCur = 0.0, vc = 0.0, cCur = 0.0, widthCur = 0.0, relDensity = 0.0, froudeCur = 0.0;
                    double xCur = 0.0, zCur = 0.0, qCur = 0.0, msCur = 0.0, zwCur = 0.0;
                    // Steps counted over earlier parts of the same soil, added to this part's step
                    // count when it is reported.
                    int countPoints = 0;

                    for (int j = 0; j < breachSoilLayers.Count; j++)
                    {
                        // The first part uses the values set above; every later part recomputes
                        // its grain, porosity and permeability values here.
                        if (j > 0)
                        {
                            BreachSoilLayer soilLayer2 = breachSoilLayers[j];
                            // When the soil object differs from the part above, the running count
                            // restarts, so CalculationPoints covers only the steps since the last
                            // change of soil.
                            if (soilLayer2.Soil != breachSoilLayers[j - 1].Soil)
                            {
                                countPoints = 0;
                            }
                            l                           = soilLayer2.Height;
                            d50                         = breachSoilLayers[j].Soil.DiameterD50;
                            p                           = breachSoilLayers[j].Soil.Porosity;
                            dhdx                        = calculationParameters.HydroGradient;
                            // Only the Turb model restarts at each part's own angle; otherwise the
                            // angle left by the part above stays, unless the Breach reset below
                            // applies.
                            if (calculationParameters.Model == Computation.Turb)
                                alphaC = breachSoilLayers[j].Alpha;
                            dimensionlessGrainSize = d50 * Math.Pow(deltaRo * calculationParameters.g / (kv * kv), 0.333);
                            vstar  = Math.Sqrt(deltaRo * calculationParameters.g * d50);

                            cerVar1 = 0.01 * deltaRo * calculationParameters.g * Math.Pow(d50, 3) / (kv * kv);
                            vcr2    = 10.0 * kv / d50 * (Math.Sqrt(1 + cerVar1) - 1.0);

                            // fine sand: Stokes
                            if (d50 < 0.0001)
                                vcr2 = deltaRo * calculationParameters.g * d50 * d50 / (18 * kv);

                            d15 = soilLayer2.Soil.DiameterD15;

                            kwat                               = calculationParameters.g / (160 * kv) *
                                                                      (Math.Pow(p, 3) / Math.Pow(1 - p, 2) * Math.Pow(d15, 2));
                            soilLayer2.ComputedPermeability = kwat;
                            delt                               = calculationParameters.dn / kwat;

                            // Porosity dilated by dn, e.g. p = 0.4 and dn = 0.1 give 0.5 / 1.1 =
                            // 0.455. Its permeability feeds this part's wall velocity.
                            double pedash = (p + calculationParameters.dn) / (1 + calculationParameters.dn);
                            double pmflik = calculationParameters.g / (160 * kv) *
                                (Math.Pow(pedash, 3) / Math.Pow(1 - pedash, 2) * Math.Pow(d15, 2));
                            double dmflik = calculationParameters.dn / pmflik;
                            // Same wall-velocity formula as CalculateVWalTopLayer, but using the
                            // permeability of the dilated porosity.
                            double vwal   = -((dhdx + (1 - p) * (deltaRo
                                                                      * (Math.Sin(phi - ALFA_WALL) / Math.Sin(phi)))) / dmflik);
                            soilLayer2.Vwal = vwal;
                        }

                        bool done         = false;
                        // The Breach model starts each part at alpha, which is Alfa0Deg or the
                        // previous part's final angle when AlfaReset is off.
                        if (calculationParameters.Model == Computation.Breach)
                            alphaC = alpha;
                        // First bisection step: half the starting angle.
                        double deltaAlpha = 0.5 * alpha;

                        // Runs Na angle trials. Once done is set the loop goes past Na for one
                        // more pass, which records its steps and then leaves through a break.
                        for (int iteration = 1; iteration <= calculationParameters.Na || done; iteration++)
                        {
                            double veros   = 0;
                            double vwalCur = 0;
                            bool   isFailed = false; // indicates if this jet calculation is not possible

                            try
                            {
                                // deltaT is NaN when the critical depth cannot be computed, for
                                // instance when a negative base is raised to the fractional power.
                                bool isJetTooShort = double.IsNaN(deltaT);

                                // determine number of steps
                                if (!isJetTooShort)
                                {
                                    // Steps needed to descend the part height l at step length
                                    // deltaT along slope alphaC. For example, l = 4, 30 degrees
                                    // and deltaT = 0.2 give floor(4 / 0.1) = 40. The count is
                                    // capped at 10000.
                                    double nstapmax = Math.Floor(l / (Math.Sin(alphaC) * deltaT));
                                    if (nstapmax > Int32.MaxValue)
                                        isJetTooShort = true;
                                    else
                                    {
                                        nSteps = Convert.ToInt32(nstapmax);
                                        if (nSteps > 10000) nSteps = 10000;
                                    }
                                }

                                if (!isJetTooShort)
                                {
                                    // start values of the jet in this layer
                                    hCur       = hStart;
                                    vc         = vel;
                                    cCur       = c;
                                    relDensity = deltaRo * cCur / (1 + deltaRo * cCur);
                                    froudeCur  = froude;
                                    xCur       = cr0;
                                    zCur       = zStart;
                                    qCur       = qs1;
                                    msCur      = ms1;
                                    zwCur      = zCurBegin;

                                    if (calculationParameters.FlowWidthType == BModel.Constant)
                                    {
                                        // Constant-width runs start at 1 and set the width to 0 in
                                        // the first step, which drops the width terms of the
                                        // equations.
                                        widthCur = 1;
                                    }
                                    else
                                    {
                                        widthCur = widthStart;
                                    }

                                    double zPrev = zStart;

                                    for (int step = 1; step <= nSteps; step++)
                                    {
                                        // settling velocity of the sediment
                                        double vSed = vcr2 * cCur * Math.Pow(1.0 - cCur, 4.0) / (1.0 - p);
                                        // Shields parameter: friction factor f0(1 + fki) over 8
                                        // times U^2, divided by delta g d50.
                                        double shields = (calculationParameters.f0 + calculationParameters.fki * calculationParameters.f0)
                                                         / 8.0 * vc * vc / (deltaRo * calculationParameters.g * d50);
                                        // Coefficients of the quadratic A v^2 + B v + C = 0 in the
                                        // wall-normal erosion velocity, combining pore-water
                                        // inflow, slope stability and settling.
                                        double coefA = vcr1 / deltaRo * delt * (1.0 - p) / vstar;
                                        double coefB = (1.0 - p) / vstar *
                                                       (Math.Sin(phi - alphaC) / Math.Sin(phi) + vcr1 * dhdx / deltaRo +
                                                        vSed * Math.Cos(alphaC) * delt * vcr1 / deltaRo);

                                        double erosionSediment;
                                        // Variant1 erodes only above the threshold Beros, with
                                        // power 1.5. The other formula uses sqrt(Shields) minus
                                        // Beros and is cut off at zero by Math.Max.
                                        if (calculationParameters.ErosionFormula == Formulation.Variant1)
                                            erosionSediment = (shields > calculationParameters.Beros)
                                                                  ? Math.Max(0.0, calculationParameters.Aeros *
                                                                                  Math.Pow(shields - calculationParameters.Beros, 1.5) *
                                                                                  Math.Pow(dimensionlessGrainSize, 0.3))
                                                                  : 0.0;
                                        else
                                            erosionSediment = Math.Max(0.0, calculationParameters.Aeros *
                                                                            (Math.Sqrt(shields) - calculationParameters.Beros) * Math.Pow(dimensionlessGrainSize, 0.3));

                                        // Erosion cap from the remaining pore space. Above 1
                                        // percent concentration it shrinks as c grows, e.g. p =
                                        // 0.4 and c = 0.1 give 0.033 * 0.5 / 0.1 = 0.165; below
                                        // that it is a fixed 2.0.
                                        double allowableErosionRate = cCur > 0.01 ? 0.033 * (1.0 - p - cCur) / cCur : 2.0;
                                        double coefC = -erosionSediment + vSed * Math.Cos(alphaC) * (1.0 - p) / vstar *
                                                       (Math.Sin(phi - alphaC) / Math.Sin(phi) + vcr1 * dhdx / deltaRo);

                                        // velocity of erosion of the wall: largest root of the quadratic equation
                                        double discriminant = Math.Max(coefB * coefB - 4.0 * coefA * coefC, 0.0);
                                        // The discriminant was clamped at zero, so without real
                                        // roots both roots equal -B / 2A.
                                        double root1 = (-coefB + Math.Sqrt(discriminant)) / (2.0 * coefA);
                                        double root2 = (-coefB - Math.Sqrt(discriminant)) / (2.0 * coefA);
                                        veros = Math.Max(root1, root2);
                                        // Bounds the erosion velocity: no lower than deposition at
                                        // the settling rate normal to the slope, and no higher
                                        // than the cap turned into a velocity plus that settling
                                        // rate.
                                        veros = Math.Max(veros, -vSed * Math.Cos(alphaC));
                                        veros = Math.Min(veros, allowableErosionRate / (1 - p) * vstar + vSed * Math.Cos(alphaC));

                                        // Wall velocity for a vertical wall with this part's
                                        // permeability; it is stored on the part when the trials
                                        // end.
                                        vwalCur = -((dhdx + (1 - p) * (deltaRo * (Math.Sin(phi - ALFA_WALL) / Math.Sin(phi)))) / delt);

                                        // entrainment of water
                                        double vEntr = calculationParameters.rk3 * vc * froudeCur * froudeCur - kwat * dhdx;
                                        if (froudeCur <= 1.01)
                                        {
                                            vEntr = 0.0;
                                        }

                                        if (step == nSteps)
                                        {
                                            // Console trace of the trial number, the step count
                                            // and the slope angle in degrees.
                                            System.Console.WriteLine(@"j, n, alfa = " + iteration + @" " + step + @" " +
                                                                     alphaC * 180 / Math.PI);
                                        }

                                        // Only the final pass is recorded: the pass after done was
                                        // set, or the pass at Na + 1. Each step adds one record
                                        // holding the state before that step's update.
                                        if (done || iteration == calculationParameters.Na + 1)
                                        {
                                            HMBreachInfo info = new HMBreachInfo();
                                            info.Id = sandCluster.Key + 1;
                                            info.BreachSoilLayer = breachSoilLayers[j];
                                            info.Layer           = j;
                                            // Record levels are absolute, so the relative zCur is
                                            // added to the cluster top before looking up X on the
                                            // surface line.
                                            info.X = flowSlideProject.SurfaceLine2.Geometry.GetXAtZ(start_crHeight + zCur, double.MinValue);
                                            info.Z = start_crHeight + zCur;
                                            info.ZW = zwCur;
                                            info.H  = hCur;
                                            info.U  = vc;
                                            info.C  = cCur;
                                            if (calculationParameters.FlowWidthType == BModel.Constant)
                                            {
                                                // Constant width reports 1 because widthCur is set
                                                // to 0 during the steps.
                                                info.B = 1.0;
                                            }
                                            else
                                            {
                                                info.B = widthCur;
                                            }
                                            info.Fr      = froudeCur;
                                            info.Veros   = veros;
                                            // Discharge and sand flux per unit width times the
                                            // reported width give totals over the flow.
                                            info.Q       = qCur * info.B;
                                            info.SZ      = msCur * info.B;
                                            info.VSed    = vSed;
                                            info.VEntr   = vEntr;
                                            // Tags the record with its initialization height,
                                            // which DetermineMaxList and DetermineFinal match on.
                                            info.CritHeight = currentHeight;
                                            hmBreachInfos.Add(info);
                                        }

                                        // change of the flow width
                                        double delvoc = 0.0;
                                        // Width change per unit length from the fit between the
                                        // previous and the current level; negative fitted widths
                                        // count as 1.
                                        if (calculationParameters.FlowWidthType == BModel.Fit)
                                        {
                                            // fitted model
                                            widthCur = CurveFitter.EvaluateFit(calculationParameters.FlowWidthFitType, optFit.getParams(), zCur);
                                            if (widthCur < 0.0)
                                            {
                                                widthCur = 1.0;
                                            }

                                            double w2 = CurveFitter.EvaluateFit(calculationParameters.FlowWidthFitType, optFit.getParams(), zPrev);
                                            if (w2 < 0.0)
                                            {
                                                w2 = 1.0;
                                            }

                                            delvoc = (widthCur - w2) / deltaT;
                                            // Spreading rate cap 2 sqrt(2 q g h) / U, the same
                                            // rate the Calc model uses directly.
                                            double delvocMax = 2.0 * Math.Sqrt(2.0 * relDensity * calculationParameters.g * hCur) / vc;

                                            if (delvoc > delvocMax)
                                            {
                                                delvoc = delvocMax;
                                            }
                                            zPrev = zCur;
                                        }
                                        else if (calculationParameters.FlowWidthType == BModel.Calc)
                                        {
                                            // calculated width
                                            delvoc = 2.0 * Math.Sqrt(2.0 * relDensity * calculationParameters.g * hCur) / vc;
                                            // The width grows by that rate times the step length.
                                            widthCur += delvoc * deltaT;
                                        }
                                        else if (calculationParameters.FlowWidthType == BModel.Constant)
                                        {
                                            /* constant width */
                                            widthCur = 0.0;
                                            // A zero width disables the width terms through their
                                            // widthCur > 0 checks.
                                            delvoc    = 0.0;
                                        }

                                        bool isFirst = true;
                                        while (vc < 0.0 || isFirst)
                                        {
                                            isFirst = false;

                                            // The depth, velocity and concentration gradients come
                                            // from the flow equations at the current state, then
                                            // advance by one explicit step.
                                            double termA = 2.0 * froudeCur * froudeCur + (0.5 + froudeCur * froudeCur * relDensity) *
                                                           (1.0 - p - cCur) / cCur;
                                            double termB = widthCur > 0.0
                                                               ? (-0.5 + froudeCur * froudeCur) * (hCur / widthCur)
                                                               : 0.0;
                                            double termC = 0.5 + froudeCur * froudeCur * (relDensity - 2.0);
                                            double termD = (veros * termA - vEntr * termC) / vc + termB * delvoc;
                                            double termE = Math.Tan(alphaC) - (calculationParameters.f0 + calculationParameters.fki *
                                                                               calculationParameters.f0) / 8.0 * froudeCur * froudeCur;
                                            // Depth gradient along the slope; the denominator
                                            // becomes zero at Froude 1.
                                            double dhds = (termE - termD) / (1 - froudeCur * froudeCur);
                                            double duds =
                                                widthCur > 0.0
                                                    ? (veros + vEntr - vc * dhds) / hCur - delvoc * (vc / widthCur)
                                                    : (veros + vEntr - vc * dhds) / hCur;
                                            double dcds = ((1.0 - p - cCur) * veros - cCur * vEntr) / qCur;
                                            // If the depth falls below a tenth of the part's start
                                            // depth, the step length is cut tenfold. deltaT is
                                            // reset only after the part ends, so later steps and
                                            // later trials of this part keep the shorter step.
                                            if (hCur < 0.1 * hStart)
                                            {
                                                deltaT = 0.1 * deltaT;
                                            }

                                            hCur += dhds * deltaT;
                                            vc   += duds * deltaT;

                                            if (vc < 0.0)
                                            {
                                                // A negative velocity is replaced by 0.1.
                                                vc = 0.1;
                                            }

                                            cCur += dcds * deltaT;
                                        }

                                        // Depth floor of 20 d50. The velocity is reset from the
                                        // part's start discharge qs1, so the discharge returns to
                                        // qs1 rather than the current value.
                                        if (hCur < minHeight)
                                        {
                                            hCur = minHeight;
                                            vc   = qs1 / minHeight;
                                        }

                                        if (cCur < minConcentration)
                                        {
                                            cCur = minConcentration;
                                        }

                                        // Advances the position along the slope and updates the
                                        // surface level, discharge, sand flux, relative density
                                        // and Froude number for the next step.
                                        xCur  += deltaT * Math.Cos(alphaC);
                                        zCur  -= deltaT * Math.Sin(alphaC);
                                        zwCur  = zCur + hCur * Math.Sin(alphaC);
                                        qCur   = vc * hCur;
                                        msCur  = calculationParameters.RhoSandGrains * qCur * cCur;
                                        relDensity = deltaRo * cCur / (1 + deltaRo * cCur);
                                        froudeCur  = Math.Sqrt(vc * vc / (relDensity * calculationParameters.g * hCur));
                                    }
                                }

                                if (isJetTooShort)
                                {
                                    isFailed = true;
                                }
                            }
                            catch
                            {
                                // Any exception during the march marks the trial failed rather
                                // than ending the run.
                                isFailed = true;
                            }

                            BreachSoilLayer soilLayer = breachSoilLayers[j];
                            // Slope of wall test
                            if (!isFailed && Math.Abs(veros - u * Math.Sin(alphaC)) < 0.01 * u)
                            {
                                if (done)
                                {
                                    // A match on the recording pass marks the part in equilibrium;
                                    // the angle is capped at vertical before the part ends.
                                    soilLayer.Equilibrium   = true;
                                    soilLayer.Iterations    = iteration;
                                    soilLayer.CalculationPoints = nSteps + countPoints;
                                    soilLayer.Vwal          = vwalCur;
                                    alphaC = alphaC > ALFA_WALL ? ALFA_WALL : alphaC;
                                    break;
                                }
                                done = true;
                            }
                            else if (done || iteration >= calculationParameters.Na || isFailed)
                            {
                                // On the recording pass without a match the part is marked out of
                                // equilibrium and the trials end.
                                if (done)
                                {
                                    soilLayer.Equilibrium   = false;
                                    soilLayer.Iterations    = iteration;
                                    soilLayer.CalculationPoints = nSteps + countPoints;
                                    soilLayer.Vwal          = vwalCur;

                                    alphaC = alphaC > ALFA_WALL ? ALFA_WALL : alphaC;
                                    break;
                                }

                                // Last trial or failure without a match: done makes the next pass
                                // record at the current angle.
                                if (iteration == calculationParameters.Na || isFailed)
                                {
                                    done = true;
                                }
                            }
                            else
                            {
                                // Too little erosion for the slope means the slope is too shallow,
                                // so it steepens; too much flattens it. The next step is half the
                                // change actually made. For example, from 30 degrees with step 15
                                // it goes to 45, then step 7.5. From 80, a step of 15 is clamped
                                // at 90 and the next step is 5.
                                alphaC = alphaC >= ALFA_WALL ? ALFA_WALL : alphaC;
                                double alphaprev = alphaC;

                                if (veros < u * Math.Sin(alphaC))
                                {
                                    alphaC += deltaAlpha;
                                }
                                else
                                {
                                    alphaC -= deltaAlpha;
                                }

                                // Keeps the angle between 0.01 radians and vertical.
                                alphaC = alphaC >= ALFA_WALL ? ALFA_WALL : alphaC;
                                if (alphaC < 0.01) alphaC = 0.01;
                                deltaAlpha = 0.5 * Math.Abs(alphaC - alphaprev);
                            }
                        }

                        // With AlfaReset off, the next part starts from this angle, and its first
                        // bisection step is half of it.
                        if (!calculationParameters.AlfaReset)
                        {
                            alpha = alphaC;
                        }

                        // the end of this layer is the start of the next layer
                        hStart = hCur;
                        vel        = vc;
                        c          = cCur;
                        widthStart = widthCur;
                        froude     = froudeCur;
                        cr0        = xCur;
                        zStart     = zCur;
                        qs1        = qCur;
                        ms1        = msCur;
                        zCurBegin  = zwCur;
                        // The new start state gives a new critical depth and step length for the
                        // next part.
                        q = deltaRo * c / (1 + deltaRo * c);
                        hCritical = Math.Pow(qs1 * qs1 / (q * calculationParameters.g), 0.333);
                        deltaT = 0.5 * hCritical;
                        // Adds this part's steps to the running count for the next part of the
                        // same soil.
                        countPoints += nSteps;
                    }
                }
            }

            // Restores the cursor saved before the clusters were processed.
            System.Windows.Forms.Cursor.Current = mouse;
        }

        /// <summary>
        /// One summary per cluster and initialization height. Clusters are taken by Id from 1 until
        /// an Id has no records. Within a cluster, heights are taken in order until one has no
        /// records, as happens after a failed fit.
        /// </summary>
        public List<HMBreachInfoFinal> DetermineMaxList()
        {

            List<HMBreachInfoFinal> finalList = new List<HMBreachInfoFinal>();

            var counter = 1;
            List<HMBreachInfo> clusterInfos = hmBreachInfos.Where(hm => hm.Id == counter).ToList();
            while (clusterInfos.Count > 0)
            {
                for (double currentHeight = calculationParameters.MinInitializationHeight;
                    currentHeight < calculationParameters.MaxInitializationHeight + 1e-5;
                    currentHeight += calculationParameters.Interval)
                {
                    // Heights are matched within EPSILON because both loops build them by adding
                    // Interval in floating point.
                    List<HMBreachInfo> breachList = clusterInfos.Where(hm => Math.Abs(hm.CritHeight - currentHeight) < EPSILON).ToList();
                    if (breachList.Count == 0)
                    {
                        break;
                    }

                    HMBreachInfoFinal breachInfoFinal = new HMBreachInfoFinal();
                    breachInfoFinal.SandClusterId = breachList[0].Id;
                    breachInfoFinal.H0 = currentHeight;
                    // Records were added in step order, so the last is the final step of the
                    // lowest part and the first is the first step of the top part.
                    breachInfoFinal.SZToe = breachList.Last().SZ;
                    breachInfoFinal.SZBegin = breachList.First().SZ;
                    breachInfoFinal.ComputedPermeability = breachList.First().BreachSoilLayer.ComputedPermeability;

                    finalList.Add(breachInfoFinal);
                }
                // ToList evaluates the filter at once, so the captured counter is read at its new
                // value.
                counter++;
                clusterInfos = hmBreachInfos.Where(hm => hm.Id == counter).ToList();
            }
            return finalList;
        }


        /// <summary>
        /// Gives back the heigh which is the Final result, doing this based on the ratio between
        /// SZBegin and SZToe
        /// </summary>
        /// <returns></returns>
        internal List<HMBreachInfo> DetermineFinal()
        {
            // Stays empty when there are no records; Succeeded and Criterium are then left as they
            // were.
            List<HMBreachInfo> critHMInfos = new List<HMBreachInfo>();

            if (hmBreachInfos.Count == 0)
            {
                return critHMInfos;
            }

            double ratio;
            double current_crit = calculationParameters.MinInitializationHeight;

            // calculate ratio
            double ratioTresholdValue = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersHMBreach.RatioSandTransport;

            // Starts true and stays so when no height reaches the threshold.
            flowSlideProject.ResultsHMBreach.Succeeded = true;

            while (current_crit < calculationParameters.MaxInitializationHeight + 1e-5)
            {
                // Takes the records of every cluster at this height together, so with several
                // clusters First comes from the first cluster and Last from the last.
                var heightInfos = hmBreachInfos.Where(p => Math.Abs(p.CritHeight - current_crit) < EPSILON).ToList();
                // A height with no records ends the search, as in DetermineMaxList, for instance
                // when the run stopped at a failed fit. A zero starting flux gives an infinite or
                // NaN ratio.
                if (heightInfos.Count == 0)
                {
                    break;
                }
                critHMInfos = heightInfos;

                // Sand flux at the toe relative to the flux at the start of the jet.
                ratio = critHMInfos.Last().SZ / critHMInfos.First().SZ;
                // Written as not-less so that a NaN ratio also passes. An equal ratio records the
                // criterion but goes on; a larger one returns. For example, a start of 10, a toe
                // of 25 and a threshold of 2 give 2.5, which returns this height.
                if (!(ratio < ratioTresholdValue))
                {
                    // Succeeded only when this height exceeds the expected height.
                    flowSlideProject.ResultsHMBreach.Succeeded = current_crit > calculationParameters.HExpected;
                    flowSlideProject.ResultsHMBreach.Criterium = current_crit;
                    if (ratio > ratioTresholdValue)
                    {
                        // first HM description value is found, beak the while
                        return critHMInfos;
                    }
                }

                current_crit += calculationParameters.Interval;
            }

            // When no height goes past the threshold, the records of the last height with records
            // are returned.
            return critHMInfos;
        }

        /// <summary>
        /// Finds the points of the given <see cref="level"/> on the given <see cref="surfaceLine"/>.
        /// </summary>
        private GeometryPoint FindSurfaceLineIntersectionPoint(double level, SurfaceLine2 surfaceLine) 
        {
            // A horizontal line at the given level from x = -1000 to 1000 is crossed with each
            // segment between consecutive characteristic points. The first intersection in list
            // order is returned; the result is null when GetIntersectPointXZ finds none.
            Line referenceLine = new Line();
            referenceLine.BeginPoint = new GeometryPoint(-1000, 0, level);
            referenceLine.EndPoint = new GeometryPoint(1000, 0, level);
            for (int i = 0; i < surfaceLine.CharacteristicPoints.Count - 1; i++)
            {
                Line line = new Line();
                line.BeginPoint = new GeometryPoint(surfaceLine.CharacteristicPoints[i].X, 0, surfaceLine.CharacteristicPoints[i].Z);
                line.EndPoint = new GeometryPoint(surfaceLine.CharacteristicPoints[i + 1].X, 0, surfaceLine.CharacteristicPoints[i + 1].Z);
                GeometryPoint intersectPoint = referenceLine.GetIntersectPointXZ(line);
                if (intersectPoint != null)
                {
                    return intersectPoint;
                }
            }

            // not found
            return null;
        }

        /// <summary>
        /// Splits the part of the <see cref="soilLayer"/> below the top level into parts of at most
        /// the split layer height, ending at the bottom level.
        /// </summary>
        /// <param name="soilLayer">The layer to split</param>
        /// <param name="topLevel">The level where the first part starts</param>
        /// <param name="bottomLevel">The level below which no part extends</param>
        /// <param name="splitLayerHeight" type="double">The height of each part</param>
        /// <returns>The parts of the layer</returns>
        private List<BreachSoilLayer> SplitLayer(SoilLayer1D soilLayer, double topLevel, double bottomLevel, double splitLayerHeight)
        {

            List<BreachSoilLayer> breachSoilLayers = new List<BreachSoilLayer>();

            int index = 0;
            // Height of the layer below topLevel, e.g. a layer of height 8 whose top is 2 above
            // topLevel leaves 6.
            double splitLayerHeightLeft = soilLayer.Height - Math.Abs(topLevel - soilLayer.TopLevel);

            // Cuts full parts of the split height downward from topLevel; a part reaching
            // bottomLevel is shortened to it and ends the split.
            while (splitLayerHeightLeft > splitLayerHeight)
            {
                BreachSoilLayer breachSoilLayer = new BreachSoilLayer(soilLayer);
                breachSoilLayer.TopLevel = topLevel - index * splitLayerHeight;
                breachSoilLayer.BottomLevel = breachSoilLayer.TopLevel - splitLayerHeight;
                breachSoilLayers.Add(breachSoilLayer);
                if (breachSoilLayer.BottomLevel <= bottomLevel)
                {
                    breachSoilLayer.BottomLevel = bottomLevel;
                    splitLayerHeightLeft = 0;
                    break;
                }
                splitLayerHeightLeft -= splitLayerHeight;
                index++;
            }

            // The remainder becomes the last part, also shortened to bottomLevel. With split
            // height 100 and 6 left, this is the only part: topLevel down by 6.
            if (splitLayerHeightLeft > 0)
            {
                BreachSoilLayer breachSoilLayer = new BreachSoilLayer(soilLayer);
                breachSoilLayer.TopLevel = topLevel - index * splitLayerHeight;
                breachSoilLayer.BottomLevel = breachSoilLayer.TopLevel - splitLayerHeightLeft;
                breachSoilLayers.Add(breachSoilLayer);
                if (breachSoilLayer.BottomLevel <= bottomLevel)
                {
                    breachSoilLayer.BottomLevel = bottomLevel;
                }
            }

            return breachSoilLayers;
        }

        /// <summary>
        /// calculates vWalTopLayer based on the first sand layer in the first sandcluster
        /// </summary>
        private void CalculateVWalTopLayer()
        {
            // check if a sand layer was found
            if (sandClusters.Count == 0 || sandClusters[0].Count == 0)
            {
                // geen zand
                return;
            }

            // Uses the first part of cluster 0 with the averaged friction angle and grain density
            // set by SetParameters.
            BreachSoilLayer breachSoilLayer = sandClusters[0][0];
            double p       = breachSoilLayer.Soil.Porosity;
            double phi     = Math.PI / 180 * calculationParameters.FrictionAngle;
            double dhdx    = calculationParameters.HydroGradient;
            double deltaRo = (calculationParameters.RhoSandGrains - calculationParameters.RhoWater) / calculationParameters.RhoWater;
            double kv      = 40.0 / (20.0 + calculationParameters.WaterTemp) * 1e-6;
            double d15     = breachSoilLayer.Soil.DiameterD15;
            // Same permeability and viscosity formulas that Execute uses for its parts.
            double kwat    = calculationParameters.g / (160 * kv) * (Math.Pow(p, 3) / Math.Pow(1 - p, 2) * Math.Pow(d15, 2));
            double delt    = calculationParameters.dn / kwat;

            // Because sin(phi - pi/2) / sin(phi) = -cot(phi), this equals ((1 - p) delta cot(phi)
            // - dhdx) * kwat / dn. For example, p = 0.4, delta = 1.65 and phi = 30 degrees give
            // 0.6 * 1.65 * 1.732, about 1.715, before dhdx is subtracted.
            vwal0 = -((dhdx + (1 - p) * (deltaRo * (Math.Sin(phi - ALFA_WALL) / Math.Sin(phi)))) / delt);
        }
    }
}
