/*
 * Runs a chain of flow-slide assessments on one project and writes each outcome into the project's
 * result objects. RunCalculation clears the output, stores the project and calls
 * preprocesCalculations. Preprocessing clones the surface line and soil profile into the Loc*
 * fields, copies the surface points and derives two slope cotangents, which most later steps read.
 * Cur, Bres with Global, Detailed (which starts with the probabilistic step), Sliq2D and HMBreach
 * then run in that order, each gated by a flag or switch, with progress reported through two
 * optional delegates. Most steps catch their own exceptions, log them and mark their result
 * unsuccessful; an exception that reaches RunCalculation shows an error dialog and ends the run.
 * Finally an overall factor is set from the global result and the project's overall results are
 * updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Probabilistic;
using Quarovan.Standard;
using Quarovan.Standard.Language;
using Quarovan.Standard.Logging;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.FlowSlide.Data.Results;
using Quarovan.Geometry;

namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// this is class has all the FlowSlide calculations
    /// </summary>
    public class FlowSlideCalculations
    {
        /// <summary>
        /// Average slope of the cloned surface line, set once in preprocesCalculations and passed
        /// unchanged to both the global and the detailed calculation. The CUR step multiplies depth
        /// by a value from the same routine to get horizontal run, so it acts as horizontal run per
        /// unit of height.
        /// </summary>
        private double CotanSlopeTalud;
        /// <summary>
        /// Steepest slope over 5 m, computed with CotanSlopeTalud as an input, so it is only
        /// meaningful after that field has been set.
        /// </summary>
        private double CotanSlopeTaludMin5m;
        /// <summary>
        /// Separate X/Y/Z copies of the cloned surface line's points, filled in
        /// preprocesCalculations; the CUR adapted-line routine and the Bres water-crossing routine
        /// both take this object.
        /// </summary>
        private readonly GeometryPointString LocBresSurfacePoints = new GeometryPointString();
        /// <summary>
        /// Project of the current run; RunCalculation sets it before preprocessing reads the
        /// surface line and soil profile through it.
        /// </summary>
        private FlowSlideProject LocflowSlideProject;
        /// <summary>
        /// Cloned soil profile; RunCalculationSliq2D rewrites its layer tops and bottom level in
        /// place into local coordinates, so any reader after that step sees transformed levels.
        /// </summary>
        private SoilProfile1D LocsoilProfile;
        /// <summary>
        /// Deep clone of the project's surface line; characteristic-point lookups in the Bres,
        /// Global, Detailed and Sliq2D steps go through this copy.
        /// </summary>
        private SurfaceLine2 LocsurfaceLine;

        /// <summary>
        /// Conversion factors between metres and micrometres; each is the reciprocal of the other,
        /// so 0.0002 m times m2microm gives 200 µm.
        /// </summary>
        public static double m2microm = 1000000;
        public static double microm2m = 0.000001;

        /// <summary>
        /// standard progress delegate
        /// </summary>
        public ProgressDelegate Progress { private get; set; }

        /// <summary>
        /// standard progress delegate for textual information
        /// </summary>
        public TextualProgressDelegate TextualProgress { private get; set; }

        /// <summary>
        /// Progress moves through fixed fractions 0, 0.05, 0.2, 0.4, 0.6, 0.8, 0.95 and 1, but a
        /// fraction is only reported when its block actually runs, so a project with just the
        /// Detailed flag reports 0, 0.4, 0.95 and 1.
        /// </summary>
        public void RunCalculation(FlowSlideProject flowSlideProject)
        {
            var progressFraction = 0.0;
            NotifyProgress(progressFraction, TranslateHelper.Translate(this, "ProgressStartCalculation"));
            // Output is cleared before the project is stored and preprocessed, so every block
            // below writes its results after this reset.
            flowSlideProject.ClearOutput();

            // Must be set before preprocesCalculations, which reads the project's surface line and
            // soil profile through this field.
            LocflowSlideProject = flowSlideProject;

            // Sits outside every try block, so an exception during cloning or slope determination
            // leaves RunCalculation without a dialog or progress completion.
            preprocesCalculations();

            progressFraction = 0.05;

            try
            {
                // UseFlowSlideCalculation is tested with HasFlag, so any combination of Cur,
                // Global and Detailed can be selected for one run.
                if ((flowSlideProject.FlowSlideCalculationParameters.UseFlowSlideCalculation).HasFlag(UseFlowSlideCalculation.Cur))
                {
                    NotifyProgress(progressFraction, TranslateHelper.Translate(this, "ProgressStartCUR"));
                    RunCalculationCur(flowSlideProject);
                }
            }
            catch
            {
                // On failure the progress is pushed to 1 so a progress display finishes; the
                // return then skips every later block, the overall factor and the results update.
                NotifyProgress(1, TranslateHelper.Translate(this, "ProgressCalculationErrorOccurred"));
                MessageBox.Show(null, string.Format("Problem in FlowSlide calculation: [{0}]", "RunCalculationCur"), About.Product,
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            progressFraction = 0.2;

            try
            {
                // Bres runs before Global because RunCalculationGlobal passes
                // ResultsCur.Succeeded, which RunCalculationBres sets, into the global calculation
                // as ResultCurBreaching.
                if ((flowSlideProject.FlowSlideCalculationParameters.UseFlowSlideCalculation).HasFlag(UseFlowSlideCalculation.Global))
                {
                    NotifyProgress(progressFraction, TranslateHelper.Translate(this, "ProgressStartGlobal"));
                    // RunCalculationBres has no handler of its own, so its exceptions land in the
                    // catch below and stop the whole run.
                    RunCalculationBres(flowSlideProject);
                    RunCalculationGlobal(flowSlideProject);
                }
            }
            catch
            {
                NotifyProgress(1, TranslateHelper.Translate(this, "ProgressCalculationErrorOccurred"));
                MessageBox.Show(string.Format("Problem in FlowSlide calculation: [{0}]", "RunCalculationGlobal"), About.Product,
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            progressFraction = 0.4;
            try
            {
                if ((flowSlideProject.FlowSlideCalculationParameters.UseFlowSlideCalculation).HasFlag(UseFlowSlideCalculation.Detailed))
                {
                    NotifyProgress(progressFraction, TranslateHelper.Translate(this, "ProgressStartDetailed"));
                    RunCalculationDetailed(flowSlideProject);
                }
            }
            catch
            {
                NotifyProgress(1, TranslateHelper.Translate(this, "ProgressCalculationErrorOccurred"));
                MessageBox.Show(string.Format("Problem in FlowSlide calculation: [{0}]", "RunCalculationDetailed"), About.Product,
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            progressFraction = 0.6;
            try
            {
                // Sliq2D and HMBreach are switched by project properties rather than by the
                // UseFlowSlideCalculation flags.
                if (flowSlideProject.Sliq2DEnabled)
                {
                    NotifyProgress(progressFraction, TranslateHelper.Translate(this, "ProgressStartSliq2D"));
                    // Sliq2D rewrites LocsoilProfile levels into local coordinates; in this
                    // sequence it runs after Cur, Global and Detailed, the other steps that read
                    // soil data.
                    RunCalculationSliq2D(flowSlideProject);
                }
            }
            catch
            {
                NotifyProgress(1, TranslateHelper.Translate(this, "ProgressCalculationErrorOccurred"));
                MessageBox.Show(
                    string.Format("Problem in FlowSlide calculation: [{0}]", "RunCalculationSliq2D"), About.Product,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            progressFraction = 0.8;
            try
            {
                if (flowSlideProject.HMBreachEnabled)
                {
                    NotifyProgress(progressFraction, TranslateHelper.Translate(this, "ProgressStartHMBreach"));
                    RunCalculationHMBreach(flowSlideProject);
                }
            }
            catch
            {
                NotifyProgress(1, TranslateHelper.Translate(this, "ProgressCalculationErrorOccurred"));
                MessageBox.Show(
                    string.Format("Problem in FlowSlide calculation: [{0}]", "RunCalculationHMBreach"), About.Product,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            progressFraction = 0.95;
            NotifyProgress(progressFraction, TranslateHelper.Translate(this, "ProgressStartPostProcess"));

            // Reached only if no block threw out to RunCalculation; a block that fails inside its
            // own handler still lets this step and the results update run.
            DetermineOverallFactor(flowSlideProject);

            // Called last, after every enabled block and the overall factor have been written.
            flowSlideProject.Results.UpdateOverallCalculationResults();

            NotifyProgress(1, TranslateHelper.Translate(this, "ProgressDone"));
        }

        /// <summary>
        /// Maps the global assessment alone to a factor: 1.5 when ResultsGlobal.Succeeded is true,
        /// otherwise 0.5; the Cur, Detailed, Sliq2D and HMBreach results play no part.
        /// </summary>
        public void DetermineOverallFactor(FlowSlideProject flowSlideProject)
        {
            flowSlideProject.ResultOverallFactor = flowSlideProject.ResultsGlobal.Succeeded ? 1.5 : .5;
        }

        /// <summary>
        /// Builds a local frame from the crest point and a constructed slope foot, runs the Sliq2D
        /// grid model in that frame, then maps grid cells and the imaginary bottom back to global
        /// coordinates. Any exception is logged and marks ResultsSliq2D unsuccessful.
        /// </summary>
        public void RunCalculationSliq2D(FlowSlideProject flowSlideProject)
        {
            try
            {
                // DetermineAverageSlope gives horizontal run per unit of height, so its reciprocal
                // is the rise per unit run; a 1:4 slope gives 4, and betaHorizontal becomes 0.25.
                var betaHorizontal = 1 / SurfaceConversion.DetermineAverageSlope(LocsurfaceLine);
                GeometryPoint embankmentRiverSidePoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.KruinBinnenwaarts);
                GeometryPoint embankmentLandSidePoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.VoetBuitenwaarts);

                //upper point of the 'built in slope' after the lE (g=gemaakt)
                var embankmentGemaaktLandSidePoint = new GeometryPoint();
                embankmentGemaaktLandSidePoint.Z = embankmentLandSidePoint.Z;
                // The foot keeps the land-side Z and lies towards the land-side point at the run
                // the average slope needs for the height drop. Example: crest X 10, Z 5; land-side
                // X 30, Z -3; betaHorizontal 0.25; sign +1, so X = 10 + 8 / 0.25 = 42.
                embankmentGemaaktLandSidePoint.X = embankmentRiverSidePoint.X + Math.Sign(embankmentLandSidePoint.X - embankmentRiverSidePoint.X) * ((embankmentRiverSidePoint.Z - embankmentLandSidePoint.Z) / betaHorizontal);

                var sliq2DTransformation = new Sliq2DTransformation();
                // Both points lie on the idealised straight slope, and together they alone define
                // the local frame used for every conversion below.
                sliq2DTransformation.DetermineTransformationParametersFromPoints(embankmentRiverSidePoint, embankmentGemaaktLandSidePoint);

                // ToArray iterates a snapshot of the layers while each layer's TopLevel is
                // overwritten in place on the cloned profile.
                foreach (var soilLayer1D in LocsoilProfile.Layers.ToArray())
                {
                    soilLayer1D.TopLevel = sliq2DTransformation.ZGlobalToLocal(soilLayer1D.TopLevel);
                }
                LocsoilProfile.BottomLevel = sliq2DTransformation.ZGlobalToLocal(LocsoilProfile.BottomLevel);

                var sliq2DModel = new Sliq2DModel();
                sliq2DModel.SoilProfile = LocsoilProfile;
                // Hoogte1 is the crest-to-foot drop in global Z; with the example above it is 5 -
                // (-3) = 8.
                sliq2DModel.Hoogte1 = embankmentRiverSidePoint.Z - embankmentGemaaktLandSidePoint.Z;
                sliq2DModel.Beta = betaHorizontal;

                var parametersSliq2D = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersSliq2D;
                var parametersGeneral = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral;

                sliq2DModel.FillHoles = parametersSliq2D.IsFillHoles;
                sliq2DModel.VariableBeta = parametersSliq2D.IsVariableBeta;
                // Grid dimensions; the result loop below reads SliqInfo with 1-based indices up to
                // these counts.
                sliq2DModel.XMax = parametersSliq2D.GridXCount;
                sliq2DModel.YMax = parametersSliq2D.GridYCount;
                sliq2DModel.GammaWater = parametersGeneral.WaterUnitWeight;
                // Water level is converted with the same transformation as the soil levels so that
                // the model compares levels in one frame.
                sliq2DModel.WaterLevel = sliq2DTransformation.ZGlobalToLocal(flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel);
                sliq2DModel.Sr = parametersSliq2D.Sr;

                var calculationSliq2D = new CalculationSliq2D();

                calculationSliq2D.Sliq_Calc(sliq2DModel);

                var SliqListWaarden = new List<SliqInfo>();
                // Collects all XMax × YMax cells, i outer and j inner, overwriting each fetched
                // cell's X and Z with global values before adding it; for a 3 × 2 grid that is 6
                // points.
                for (var i = 1; i <= sliq2DModel.XMax; i++)
                {
                    for (var j = 1; j <= sliq2DModel.YMax; j++)
                    {
                        var sliq2DModelSliqInfo = sliq2DModel.SliqInfo[i, j];
                        var sliq2DModelSliqInfoGlobal = sliq2DTransformation.PointLocalToGlobal(sliq2DModelSliqInfo);

                        sliq2DModelSliqInfo.X = sliq2DModelSliqInfoGlobal.X;
                        sliq2DModelSliqInfo.Z = sliq2DModelSliqInfoGlobal.Z;
                        SliqListWaarden.Add(sliq2DModelSliqInfo);
                    }
                }

                flowSlideProject.ResultsSliq2D.ResultPoints = SliqListWaarden;

                //now the case for the schematization line
                flowSlideProject.ResultsSliq2D.SchematizationLine.Points.Clear();
                // The schematization line is extended horizontally at crest level to the surface
                // end on the crest's side, and at foot level to the end on the foot's side. It is
                // then sorted by X.
                bool crestAtLargerX = embankmentRiverSidePoint.X > embankmentGemaaktLandSidePoint.X;
                flowSlideProject.ResultsSliq2D.SchematizationLine.Points.Add(new GeometryPoint(crestAtLargerX ? flowSlideProject.SurfaceLine2.Geometry.GetMaxX() : flowSlideProject.SurfaceLine2.Geometry.GetMinX(), 0, embankmentRiverSidePoint.Z));
                flowSlideProject.ResultsSliq2D.SchematizationLine.Points.Add(embankmentRiverSidePoint);
                flowSlideProject.ResultsSliq2D.SchematizationLine.Points.Add(embankmentGemaaktLandSidePoint);
                flowSlideProject.ResultsSliq2D.SchematizationLine.Points.Add(new GeometryPoint(crestAtLargerX ? flowSlideProject.SurfaceLine2.Geometry.GetMinX() : flowSlideProject.SurfaceLine2.Geometry.GetMaxX(), 0, embankmentGemaaktLandSidePoint.Z));
                flowSlideProject.ResultsSliq2D.SchematizationLine.SortPointsByXAscending();

                //now the case for the new surface line

                flowSlideProject.ResultsSliq2D.NewSurfaceLine.Points.Clear();

                //inner slope(of the embankment) is removed
                var imaginaryGeometry = sliq2DModel.GetImaginaryBottomSeries();
                // Each point of the imaginary bottom series is read as local X/Y, with X converted
                // through ToType<double>, and mapped to global X/Z.
                for (var i = 0; i < imaginaryGeometry.XValues.Length; i++)
                {
                    var outPoint = new GeometryPoint();
                    outPoint.X = Quarovan.Standard.Extensions.ObjectExtensions.ToType<double>(imaginaryGeometry.XValues[i]);
                    outPoint.Z = imaginaryGeometry.YValues[i];
                    GeometryPoint preparedOutputPoint = sliq2DTransformation.PointLocalToGlobal(outPoint);
                    flowSlideProject.ResultsSliq2D.NewSurfaceLine.Points.Add(preparedOutputPoint);
                }

                // Sorting first makes index 0 the smallest X and the last index the largest, which
                // the two edits below rely on.
                flowSlideProject.ResultsSliq2D.NewSurfaceLine.SortPointsByXAscending();

                //small pieces in left and in right(these pieces are not to be defended for slope failure).
                flowSlideProject.ResultsSliq2D.NewSurfaceLine.Points[0].X = flowSlideProject.SurfaceLine2.Geometry.GetMinX();
                // The last point is stretched to the surface line's maximum X, as the first is to
                // its minimum, so the new line spans the full original width; an empty series
                // makes this indexing throw, and the catch marks the step unsuccessful.
                flowSlideProject.ResultsSliq2D.NewSurfaceLine.Points[flowSlideProject.ResultsSliq2D.NewSurfaceLine.Points.Count - 1].X = flowSlideProject.SurfaceLine2.Geometry.GetMaxX();

                // Succeeded means no grid cell is unstable: it starts true, and the first Instable
                // cell sets it false and stops the scan. Successful separately records that the
                // whole step ran through.
                flowSlideProject.ResultsSliq2D.Succeeded = true;
                foreach (var sliqInfo in flowSlideProject.ResultsSliq2D.ResultPoints)
                {
                    if (sliqInfo.Instable)
                    {
                        flowSlideProject.ResultsSliq2D.Succeeded = false;
                        break;
                    }
                }

                // The corrected and offset values are copied as the model reports them, without
                // converting back through the transformation.
                flowSlideProject.ResultsSliq2D.CorrectedTangentAngle = sliq2DModel.CorrectedBeta;
                flowSlideProject.ResultsSliq2D.CorrectedBottomLength = sliq2DModel.CorrectedBottomLength;
                flowSlideProject.ResultsSliq2D.CorrectedHeight = sliq2DModel.CorrectedHeight;
                flowSlideProject.ResultsSliq2D.CorrectedEmbankmentLength = sliq2DModel.CorrectedWidth;
                flowSlideProject.ResultsSliq2D.OffsetTop = sliq2DModel.X1min;
                flowSlideProject.ResultsSliq2D.OffsetBottom = sliq2DModel.X2min;
                flowSlideProject.ResultsSliq2D.ImaginaryElevation = sliq2DModel.ImaginaryElevation;
                flowSlideProject.ResultsSliq2D.Successful = true;
            }
            catch (Exception exception)
            {
                LogManager.Messages.Add(new LogMessage(LogMessageType.Error, this, exception.Message));
                flowSlideProject.ResultsSliq2D.Successful = false;
            }
        }

        /// <summary>
        /// Returns true as soon as any of the four detailed parameters has a distribution other
        /// than None together with a positive standard deviation. Example: DistAreaRatio set but
        /// StdAreaRatio 0.0 does not count, so checking moves on to the next parameter. With none
        /// qualifying, the probabilistic step is skipped.
        /// </summary>
        public bool AreProbabilisticParametersPresent(FlowSlideProject flowSlideProject)
        {
            var parametersDetailed = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersDetailed;
            if (parametersDetailed.DistAreaRatio != DistributionType.None &&
                (parametersDetailed.StdAreaRatio > 0.0))
            {
                return true;
            }

            if (parametersDetailed.DistRelativeHeightUpperPart != DistributionType.None &&
                (parametersDetailed.StdRelativeHeightUpperPart > 0.0))
            {
                return true;
            }

            if (parametersDetailed.DistSlopeLowerPart != DistributionType.None &&
                (parametersDetailed.StdSlopeLowerPart > 0.0))
            {
                return true;
            }

            return parametersDetailed.DistSlopeUpperSteepPart != DistributionType.None &&
                   (parametersDetailed.StdSlopeUpperSteepPart > 0.0);
        }

        /// <summary>
        /// Starts every slot from the deterministic detailed input with zero influence, then walks
        /// the design-point alphas and overwrites a slot when the parameter at the same index is
        /// named DoverH (Par1), CotanGamma (Par2), CotanBeta (Par3) or AreaRatio (Par4). Alphas and
        /// Parameters are read with one index, so position i must mean the same variable in both
        /// lists.
        /// </summary>
        public void putParametersInResult(FlowSlideProject flowSlideProject, CalculationProbabilistic calculation)
        {
            // Inputs come from the calculation's own project, which RunCalculationProbabilistic
            // sets to the same project it passes in here.
            var parametersDetailed = calculation.project.FlowSlideCalculationParameters.CalculationParametersDetailed;
            //standaard
            flowSlideProject.ResultsProbabilistic.Par1DesignValue = parametersDetailed.RelativeHeightUpperPart;
            flowSlideProject.ResultsProbabilistic.Par2DesignValue = parametersDetailed.SlopeLowerPart;
            flowSlideProject.ResultsProbabilistic.Par3DesignValue = parametersDetailed.SlopeUpperSteepPart;
            flowSlideProject.ResultsProbabilistic.Par4DesignValue = parametersDetailed.AreaRatio;

            flowSlideProject.ResultsProbabilistic.Par1InfluenceFactor = 0.0;
            flowSlideProject.ResultsProbabilistic.Par2InfluenceFactor = 0.0;
            flowSlideProject.ResultsProbabilistic.Par3InfluenceFactor = 0.0;
            flowSlideProject.ResultsProbabilistic.Par4InfluenceFactor = 0.0;

            for (var i = 0; i < calculation.ProbProject.DesignPoint.Alphas.Count; i++)
            {
                if (calculation.ProbProject.Parameters[i].Name == "DoverH")
                {
                    flowSlideProject.ResultsProbabilistic.Par1DesignValue = calculation.ProbProject.DesignPoint.Alphas[i].X;
                    flowSlideProject.ResultsProbabilistic.Par1InfluenceFactor = calculation.ProbProject.DesignPoint.Alphas[i].InfluenceFactor;
                }
                if (calculation.ProbProject.Parameters[i].Name == "CotanGamma")
                {
                    flowSlideProject.ResultsProbabilistic.Par2DesignValue = calculation.ProbProject.DesignPoint.Alphas[i].X;
                    flowSlideProject.ResultsProbabilistic.Par2InfluenceFactor = calculation.ProbProject.DesignPoint.Alphas[i].InfluenceFactor;
                }
                if (calculation.ProbProject.Parameters[i].Name == "CotanBeta")
                {
                    flowSlideProject.ResultsProbabilistic.Par3DesignValue = calculation.ProbProject.DesignPoint.Alphas[i].X;
                    flowSlideProject.ResultsProbabilistic.Par3InfluenceFactor = calculation.ProbProject.DesignPoint.Alphas[i].InfluenceFactor;
                }
                if (calculation.ProbProject.Parameters[i].Name == "AreaRatio")
                {
                    flowSlideProject.ResultsProbabilistic.Par4DesignValue = calculation.ProbProject.DesignPoint.Alphas[i].X;
                    flowSlideProject.ResultsProbabilistic.Par4InfluenceFactor = calculation.ProbProject.DesignPoint.Alphas[i].InfluenceFactor;
                }
            }
        }

        /// <summary>
        /// Only a design value that is exactly 0.0 is replaced; any nonzero value, however small,
        /// is kept. Example: Par2DesignValue 0.0 with SlopeLowerPart 3.5 becomes 3.5.
        /// </summary>
        public void putNonprobabilisticDataInResults(FlowSlideProject flowSlideProject)
        {
            var parametersDetailed = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersDetailed;

            //enkel als de multiplier te klein is, vosen we de gegevens van mean
            if (flowSlideProject.ResultsProbabilistic.Par1DesignValue == 0.0)
            {
                flowSlideProject.ResultsProbabilistic.Par1DesignValue = parametersDetailed.RelativeHeightUpperPart;
            }
            if (flowSlideProject.ResultsProbabilistic.Par2DesignValue == 0.0)
            {
                flowSlideProject.ResultsProbabilistic.Par2DesignValue = parametersDetailed.SlopeLowerPart;
            }
            if (flowSlideProject.ResultsProbabilistic.Par3DesignValue == 0.0)
            {
                flowSlideProject.ResultsProbabilistic.Par3DesignValue = parametersDetailed.SlopeUpperSteepPart;
            }
            if (flowSlideProject.ResultsProbabilistic.Par4DesignValue == 0.0)
            {
                flowSlideProject.ResultsProbabilistic.Par4DesignValue = parametersDetailed.AreaRatio;
            }
        }

        /// <summary>
        /// Runs only when at least one detailed parameter is uncertain. When it does not run, or
        /// the probabilistic project fails, both Succeeded and Successful are set false; on success
        /// only Successful is written, true, and Succeeded keeps its previous value.
        /// </summary>
        public void RunCalculationProbabilistic(FlowSlideProject flowSlideProject)
        {
            try
            {
                if (AreProbabilisticParametersPresent(flowSlideProject))
                {

                    var calculation = new CalculationProbabilistic { project = flowSlideProject };
                    calculation.Execute();
                    if (calculation.ProbProject.Succeeded)
                    {
                        flowSlideProject.ResultsProbabilistic.BetaCriticalLength = calculation.ProbProject.DesignPoint.Beta;
                        // Exceedance probability is the complement of the design point's
                        // non-failure probability; 0.9987 non-failure gives 0.0013.
                        flowSlideProject.ResultsProbabilistic.ProbabilityOfExceedingCriticalLength = 1 - calculation.ProbProject.DesignPoint.ProbabilityNonFailure;
                        putParametersInResult(flowSlideProject, calculation);
                        // Must follow putParametersInResult, because it only fills the slots that
                        // the design point left at 0.0.
                        putNonprobabilisticDataInResults(flowSlideProject);
                        // The schematization line is rebuilt point by point from the calculation's
                        // own list, in its order.
                        flowSlideProject.ResultsProbabilistic.SchematizationLine.Points.Clear();
                        for (var i = 0; i < calculation.SchematizationLine.Count; i++)
                        {
                            flowSlideProject.ResultsProbabilistic.SchematizationLine.Points.Add(calculation.SchematizationLine[i]);
                        }
                        flowSlideProject.ResultsProbabilistic.Successful = true;
                    }
                    else
                    {
                        flowSlideProject.ResultsProbabilistic.Succeeded = false;
                        flowSlideProject.ResultsProbabilistic.Successful = false;
                    }
                }
                else
                {
                    flowSlideProject.ResultsProbabilistic.Succeeded = false;
                    flowSlideProject.ResultsProbabilistic.Successful = false;
                }
            }
            catch (Exception e)
            {
                LogManager.Messages.Add(new LogMessage(LogMessageType.Error, this, e.Message));
                flowSlideProject.ResultsProbabilistic.Successful = false;
            }
        }

        /// <summary>
        /// Checks the CUR liquefaction rules: it averages relative density below the crest,
        /// schematises the slope on an adapted surface line, runs CalculationCur and stores the
        /// rule outcomes with a two-point schematization line. The project's own surface line and
        /// profile are read here, with LocBresSurfacePoints handed to the adapted-line routine.
        /// </summary>
        public void RunCalculationCur(FlowSlideProject flowSlideProject)
        {
            try
            {
                var surfaceLine = flowSlideProject.SurfaceLine2;
                var soilProfile = flowSlideProject.SoilProfile;
                var edgePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.KruinBinnenwaarts);
                var bedOfRiverPoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.VoetBuitenwaarts);
                GeometryPoint lineExtensionPoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.EindeVoorland);

                // Both KruinBinnenwaarts and VoetBuitenwaarts are required; a missing one throws,
                // and the catch logs the message and marks ResultsCur unsuccessful.
                if ((edgePoint == null) || (bedOfRiverPoint == null))
                {
                    throw new SurfaceConversionException("Edge or Bottom channel(River) are not present No Flow slide calculation possible");
                }

                double edge = edgePoint.Z;
                double bedOfRiverLevel = bedOfRiverPoint.Z;
                double waterlevel = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel;
                var calculationParameters = new CalculationCur
                {
                    IsVerwekingCalculation = true,
                    IsBresCalculation = false
                };

                const double distance1 = 1.00;
                const double distance2 = 0.10;
                // Relative density is averaged over the top 1 m and the top 3 m below the crest,
                // sampled every 0.1 m, and bounded by the channel bed level; the averages are in %,
                // the CUR rules take fractions.
                calculationParameters.RelatieveDichtheid1m = SurfaceConversion.DetermineAverageRelativeDensityOverDistance(soilProfile, edge, bedOfRiverLevel, distance1, distance2) / 100.0;

                const double distance3 = 3.00;
                calculationParameters.RelatieveDichtheid3m = SurfaceConversion.DetermineAverageRelativeDensityOverDistance(soilProfile, edge, bedOfRiverLevel, distance3, distance2) / 100.0;

                // Slope and depth come from the adapted line, not the original, so FictiveDepth
                // and FictiveSlope describe that adapted geometry.
                SurfaceLine2 adaptedSurfaceLine = SurfaceConversion.DetermineAdaptedSurfaceLine(LocBresSurfacePoints, surfaceLine, soilProfile, waterlevel);
                calculationParameters.Taludhelling = SurfaceConversion.DetermineAverageSlope(adaptedSurfaceLine);
                // Taluddiepte is the Z drop from KruinBinnenwaarts to VoetBuitenwaarts on the
                // adapted line, e.g. 2.0 - (-8.0) = 10.0.
                calculationParameters.Taluddiepte = adaptedSurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.KruinBinnenwaarts).Z - adaptedSurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.VoetBuitenwaarts).Z;
                // The Satisfy* flags are read only after Execute has evaluated the rules from the
                // four inputs set above.
                calculationParameters.Execute();

                flowSlideProject.ResultsCur.FictiveDepth = calculationParameters.Taluddiepte;
                flowSlideProject.ResultsCur.FictiveSlope = calculationParameters.Taludhelling;
                flowSlideProject.ResultsCur.RelDensity1m = calculationParameters.RelatieveDichtheid1m;
                flowSlideProject.ResultsCur.RelDensity3m = calculationParameters.RelatieveDichtheid3m;
                flowSlideProject.ResultsCur.SatisfyBaldi = calculationParameters.SatisfyBaldi;
                flowSlideProject.ResultsCur.SatisfyContan7 = calculationParameters.SatisfyContan7;
                flowSlideProject.ResultsCur.SatisfyContan4 = calculationParameters.SatisfyContan4;
                flowSlideProject.ResultsCur.SatisfyDensity3m = calculationParameters.SatisfyDensity3m;
                flowSlideProject.ResultsCur.SatisfyTwoRules = calculationParameters.SatisfyTwoRules;

                flowSlideProject.ResultsCur.SchematizationLine.Points.Clear();

                flowSlideProject.ResultsCur.NewSurfaceLine.Points.Clear();
                // NewSurfaceLine takes every point of the adapted geometry in its existing order.
                for (int i = 0; i < adaptedSurfaceLine.Geometry.Points.Count; i++)
                {
                    flowSlideProject.ResultsCur.NewSurfaceLine.Points.Add(adaptedSurfaceLine.Geometry.Points[i]);
                }

                // Points are looked up again on the adapted line, so the schematization starts at
                // that line's crest rather than the original one.
                edgePoint = adaptedSurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.KruinBinnenwaarts);
                bedOfRiverPoint = adaptedSurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.VoetBuitenwaarts);
                // The line drops Taluddiepte from the crest over Taluddiepte × Taludhelling
                // horizontally, towards VoetBuitenwaarts. Example: crest (0, 2), depth 10, slope 4
                // gives (40, -8) when the foot has larger X, otherwise (-40, -8).
                if (edgePoint.X < bedOfRiverPoint.X)
                {
                    double xPoint = edgePoint.X;
                    double zPoint = edgePoint.Z;

                    flowSlideProject.ResultsCur.SchematizationLine.Points.Add(new GeometryPoint(xPoint, 0.0, zPoint));

                    xPoint = xPoint + calculationParameters.Taluddiepte * calculationParameters.Taludhelling;
                    zPoint = zPoint - calculationParameters.Taluddiepte;

                    flowSlideProject.ResultsCur.SchematizationLine.Points.Add(new GeometryPoint(xPoint, 0.0, zPoint));
                }
                else
                {
                    double xPoint = edgePoint.X;
                    double zPoint = edgePoint.Z;

                    flowSlideProject.ResultsCur.SchematizationLine.Points.Add(new GeometryPoint(xPoint, 0.0, zPoint));

                    xPoint = xPoint - calculationParameters.Taluddiepte * calculationParameters.Taludhelling;
                    zPoint = zPoint - calculationParameters.Taluddiepte;

                    flowSlideProject.ResultsCur.SchematizationLine.Points.Add(new GeometryPoint(xPoint, 0.0, zPoint));
                }

                flowSlideProject.ResultsCur.Successful = true;
            }
            catch (Exception exception)
            {
                LogManager.Messages.Add(new LogMessage(LogMessageType.Error, this, exception.Message));
                flowSlideProject.ResultsCur.Successful = false;
            }
        }

        /// <summary>
        /// Chooses a start point on the slope at crest or water level, fills CalculationCur slopes
        /// from the cloned line, runs it and stores whether the slope complies, with the required
        /// minimal slope as a schematization line. Without crest or foot it returns, leaving
        /// results untouched; exceptions propagate to the caller.
        /// </summary>
        public void RunCalculationBres(FlowSlideProject flowSlideProject)
        {
            GeometryPoint edgePoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.KruinBinnenwaarts);
            GeometryPoint bedOfRiverPoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.VoetBuitenwaarts);
            if ((edgePoint == null) || (bedOfRiverPoint == null)) return;
            // +1 when the foot lies at larger X than the crest, -1 when smaller, 0 when equal; it
            // mirrors the required profile's horizontal offsets.
            var position = Math.Sign(bedOfRiverPoint.X - edgePoint.X);

            var waterlevel = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel;
            // X where the water level crosses the slope between crest X and foot X, found on the
            // point copy of the surface line.
            var xInWater = SurfaceConversion.DetemineXCoorWaterInChannel(LocBresSurfacePoints, edgePoint.X, bedOfRiverPoint.X, waterlevel);

            double bedOfRiverLevel;
            double x;
            // A crest below water is used as the start itself; otherwise the start is the
            // water-level crossing. Example: water 1.5 with crest Z 3 starts at level 1.5 at
            // xInWater; crest Z 1 starts at level 1 at the crest X.
            if (edgePoint.Z < waterlevel)
            {
                bedOfRiverLevel = edgePoint.Z;
                x = edgePoint.X;
            }
            else
            {
                bedOfRiverLevel = waterlevel;
                x = xInWater;
            }

            var calculationParameters = new CalculationCur();
            calculationParameters.TaludSurfacePointList.Clear();
            calculationParameters.IsVerwekingCalculation = false;
            calculationParameters.IsBresCalculation = true;

            calculationParameters.SandTypeUserDefined = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.SandParticleSizeType;

            SurfaceConversion.FillCurSlopes(LocsurfaceLine, x, bedOfRiverLevel, calculationParameters);
            calculationParameters.Execute();
            // This flag carries the outcome that RunCalculationGlobal reads next as
            // ResultCurBreaching.
            flowSlideProject.ResultsCur.Succeeded = calculationParameters.CompliesWithBressing;

            // Replaces any schematization line RunCalculationCur wrote earlier in the same run.
            flowSlideProject.ResultsCur.SchematizationLine.Points.Clear();

            for (int i = 0; i < calculationParameters.RequiredMinimalTaludList.Count; i++)
            {
                // Required profile points are relative to the start: X is mirrored by position and
                // added to x, Z is added to the start level. Example: x 20, level 1.5, position -1
                // and relative point (6, -2) give (14, -0.5).
                flowSlideProject.ResultsCur.SchematizationLine.Points.Add(new GeometryPoint(x + position * calculationParameters.RequiredMinimalTaludList[i].X, 0.0, calculationParameters.RequiredMinimalTaludList[i].Z + bedOfRiverLevel));
            }
        }

        public void RunCalculationHMBreach(FlowSlideProject flowSlideProject)
        {
            try
            {
                CalculationHMBreach calculationHMBreach = new CalculationHMBreach();
                // SetParameters decides whether the calculation can run; false marks the results
                // unsuccessful without executing.
                if (calculationHMBreach.SetParameters(flowSlideProject))
                {
                    calculationHMBreach.Execute();
                    // The maximum list and the final list are both taken after one Execute and
                    // stored side by side.
                    flowSlideProject.ResultsHMBreach.HMBreachInfosMax = calculationHMBreach.DetermineMaxList();
                    flowSlideProject.ResultsHMBreach.HMBreachInfos = calculationHMBreach.DetermineFinal();
                    flowSlideProject.ResultsHMBreach.Successful = true;
                }
                else
                {
                    flowSlideProject.ResultsHMBreach.Successful = false;
                }
            }
            catch (Exception exception)
            {
                LogManager.Messages.Add(new LogMessage(LogMessageType.Error, this, exception.Message));
                flowSlideProject.ResultsHMBreach.Successful = false;
            }
        }

        /// <summary>
        /// Averages D15 and D50 over 5 m, sampled every 0.1 m, from the lower of water level and
        /// crest Z down to the foot Z, using the cloned profile. Incoming ref values are ignored
        /// and overwritten. Both crest and foot must exist; RunCalculationGlobal throws before
        /// calling when either is missing.
        /// </summary>
        public void DetermineD15AndD50ForSandAvgOver5M(FlowSlideProject flowSlideProject, ref double d15, ref double d50)
        {
            double waterlevel = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel;
            GeometryPoint edgePoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.KruinBinnenwaarts);
            GeometryPoint bedOfRiverPoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.VoetBuitenwaarts);

            d15 = SurfaceConversion.DetermineAverageD15OverDistance(LocsoilProfile, Math.Min(waterlevel, edgePoint.Z), bedOfRiverPoint.Z, 5, 0.1);
            d50 = SurfaceConversion.DetermineAverageD50OverDistance(LocsoilProfile, Math.Min(waterlevel, edgePoint.Z), bedOfRiverPoint.Z, 5, 0.1);
        }

        /// <summary>
        /// Either delegate may be unassigned; each is invoked only when set, the numeric one first.
        /// </summary>
        private void NotifyProgress(double progressFraction, string progressText)
        {
            if (Progress != null)
            {
                Progress(progressFraction);
            }
            if (TextualProgress != null)
            {
                TextualProgress(progressText);
            }
        }

        /// <summary>
        /// Stores a FullDeepClone of the surface line and a Clone of the soil profile as working
        /// copies, then derives both slope values. CotanSlopeTaludMin5m takes CotanSlopeTalud as
        /// input, so the two slope calls must stay in this order.
        /// </summary>
        private void preprocesCalculations()
        {
            LocsurfaceLine = LocflowSlideProject.SurfaceLine2.FullDeepClone();

            for (int i = 0; i < LocsurfaceLine.Geometry.Points.Count; i++)
            {
                // Each point becomes a new GeometryPoint, so LocBresSurfacePoints holds its own
                // point objects, separate from those of the cloned line.
                LocBresSurfacePoints.Points.Add(new GeometryPoint(LocsurfaceLine.Geometry.Points[i].X, LocsurfaceLine.Geometry.Points[i].Y, LocsurfaceLine.Geometry.Points[i].Z));
            }

            LocsoilProfile = (SoilProfile1D)LocflowSlideProject.SoilProfile.Clone();

            CotanSlopeTalud = SurfaceConversion.DetermineAverageSlope(LocsurfaceLine);

            CotanSlopeTaludMin5m = SurfaceConversion.DetermineSteepestSlopeOver5m(LocsurfaceLine, CotanSlopeTalud);
        }

        /// <summary>
        /// Assembles CalculationGlobal from the cloned line and profile, revetment settings,
        /// preprocessed slopes, averaged grain sizes and the Bres outcome, runs it and maps each
        /// boolean criterion to Pass or Fail. It then builds a schematization line on the foot's
        /// side and an evaluation line at BeoordelingsNiveau spanning it. Exceptions are logged and
        /// mark ResultsGlobal unsuccessful.
        /// </summary>
        private void RunCalculationGlobal(FlowSlideProject flowSlideProject)
        {
            try
            {
                var waterlevel = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel;
                GeometryPoint lineExtensionPoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.EindeVoorland);
                GeometryPoint edgePoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.KruinBinnenwaarts);
                GeometryPoint bedOfRiverPoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.VoetBuitenwaarts);

                var calculationParameters = new CalculationGlobal { SurfaceLine = LocsurfaceLine, SoilProfile = LocsoilProfile };
                // LengteVoorland stays 0.0 when EindeVoorland or KruinBinnenwaarts is missing;
                // otherwise it is their horizontal distance, e.g. |12 - 47| = 35.
                calculationParameters.LengteVoorland = 0.0;
                if ((edgePoint != null) && (lineExtensionPoint != null))
                {
                    calculationParameters.LengteVoorland = Math.Abs(edgePoint.X - lineExtensionPoint.X);
                }

                if ((edgePoint == null) || (bedOfRiverPoint == null))
                {
                    throw new SurfaceConversionException("Edge or Bottom channel(River) is not present. No calculation possible");
                }

                // position is +1 when the foot lies at larger X than the crest and -1 when
                // smaller; equal X counts as +1.
                double position = 1.0;
                if (edgePoint.X > bedOfRiverPoint.X)
                {
                    position = -1.0;
                }

                calculationParameters.GeulBottom = bedOfRiverPoint.Z;
                calculationParameters.GeulTop = edgePoint.Z;
                // Revetment levels default to the channel top and bottom and are replaced only
                // when the matching revetment length exceeds 0.01.
                calculationParameters.TopRevetmentLevel = calculationParameters.GeulTop;
                calculationParameters.BottomRevetmentLevel = calculationParameters.GeulBottom;

                var parametersGeneral = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral;
                calculationParameters.TopRevetmentLength = parametersGeneral.TopRevetmentLength;
                calculationParameters.IsTopRevetmentPresent = calculationParameters.TopRevetmentLength > 0.01;
                calculationParameters.IsBottomRevetmentPresent = parametersGeneral.BottomRevetmentLength > 0.01;

                if (calculationParameters.IsTopRevetmentPresent)
                {
                    // Level is the surface Z at EindeVoorland X shifted by the revetment length
                    // towards the foot; X 50, length 10 and position -1 read Z at X 40.
                    // EindeVoorland must exist here, as only crest and foot were checked above.
                    calculationParameters.TopRevetmentLevel = LocsurfaceLine.Geometry.GetZAtX(lineExtensionPoint.X + position * parametersGeneral.TopRevetmentLength);
                }

                if (calculationParameters.IsBottomRevetmentPresent)
                {
                    // The bottom revetment level is read at the configured start X, whatever the
                    // slope direction.
                    calculationParameters.BottomRevetmentLevel = LocsurfaceLine.Geometry.GetZAtX(parametersGeneral.XStartBottomRevetment);
                }

                calculationParameters.UnitWeightOfWater = parametersGeneral.WaterUnitWeight;
                calculationParameters.WaterLevel = waterlevel;
                calculationParameters.DistanceInfluenceZone = parametersGeneral.DistanceInfluenceZone;
                calculationParameters.FictiveChannelDepth = SurfaceConversion.DetermineFictiveChannelDepth(calculationParameters.SurfaceLine, waterlevel);
                calculationParameters.CotanSlopeTalud = CotanSlopeTalud;
                calculationParameters.CotanSlopeTaludMin5m = CotanSlopeTaludMin5m;
                double averagedD15Over5M = 0.0;
                double averagedD50Over5M = 0.0;
                DetermineD15AndD50ForSandAvgOver5M(flowSlideProject, ref averagedD15Over5M, ref averagedD50Over5M);
                calculationParameters.AveragedD50Over5M = averagedD50Over5M;
                calculationParameters.AveragedD15Over5M = averagedD15Over5M;
                calculationParameters.UserDefinedSandType = parametersGeneral.SandParticleSizeType;
                calculationParameters.IsArtificialForeland = parametersGeneral.IsArtificialForeland;
                // Relies on RunCalculationBres having just run in RunCalculation; called alone, it
                // uses whatever ResultsCur.Succeeded already holds.
                calculationParameters.ResultCurBreaching = flowSlideProject.ResultsCur.Succeeded;

                calculationParameters.Execute();

                flowSlideProject.ResultsGlobal.Marge = calculationParameters.Marge;
                flowSlideProject.ResultsGlobal.Helling = calculationParameters.SlopeBeoordelingsNiveau;
                flowSlideProject.ResultsGlobal.BeoordelingsNiveau = calculationParameters.BeoordelingsNiveau;
                flowSlideProject.ResultsGlobal.SSignaleringPunt = calculationParameters.SignaleringsPunt;
                flowSlideProject.ResultsGlobal.SVerwekingVloeiingsPunt = calculationParameters.VerwekingsVloeipunt;
                // Each boolean criterion maps true to Pass and false to Fail.
                flowSlideProject.ResultsGlobal.FlowSlideLeadsToDamage = calculationParameters.WouldFlowSlideLeadToDamage ? AssessmentResultType.Pass : AssessmentResultType.Fail;
                // This criterion is set to NotAvailable on every run, independent of the
                // calculation.
                flowSlideProject.ResultsGlobal.CriterionOnSlopeProtectionNotChecked = AssessmentResultType.NotAvailable;

                flowSlideProject.ResultsGlobal.ArtificialAndNonDensifiedSandyForeland = calculationParameters.IsArtificialAndNonDensifiedSandyForeland ? AssessmentResultType.Pass : AssessmentResultType.Fail;
                flowSlideProject.ResultsGlobal.CotanSlopeTaludMin5M = calculationParameters.CotanSlopeTaludMin5m;

                flowSlideProject.ResultsGlobal.FlowSlidePossibleBasedOnSteepestSlopeOver5M = calculationParameters.FlowSlidePossibleBasedOnSteepestSlopeOver5M ? AssessmentResultType.Pass : AssessmentResultType.Fail;
                flowSlideProject.ResultsGlobal.CotanSlopeTalud = calculationParameters.CotanSlopeTalud;
                flowSlideProject.ResultsGlobal.UnstableBreachingIsPossible = calculationParameters.IsUnstableBreachingPossible ? AssessmentResultType.Pass : AssessmentResultType.Fail;
                flowSlideProject.ResultsGlobal.FlowSlidePossibleBasedOnAverageGeometryOnly = calculationParameters.FlowSlidePossibleBasedOnAverageGeometryOnly ? AssessmentResultType.Pass : AssessmentResultType.Fail;
                flowSlideProject.ResultsGlobal.UserDefinedSandTypeIsCoherentCompareToInputtedD15AndD50 = calculationParameters.UserDefinedSandTypeIsCoherentCompareToInputtedDiametersD15AndD50 ? AssessmentResultType.Pass : AssessmentResultType.Fail;
                flowSlideProject.ResultsGlobal.UserDefinedSandTypeIsCoherentCompareToInputtedD50Only = calculationParameters.UserDefinedSandTypeIsCoherentCompareToInputtedDiameterD50Only ? AssessmentResultType.Pass : AssessmentResultType.Fail;
                flowSlideProject.ResultsGlobal.ResultOfBreachingCheckNeededToGetGlobalResult = calculationParameters.ResultOfBreachingCheckNeededToGetGlobalResult ? AssessmentResultType.Pass : AssessmentResultType.Fail; 
                // Global succeeds exactly when the calculation reports that no detailed assessment
                // is needed.
                flowSlideProject.ResultsGlobal.Succeeded = !calculationParameters.GedetaillleerdeToetsingNodig;

                flowSlideProject.ResultsGlobal.SchematizationLine.Points.Clear();
                // IndexOf gives -1 when EindeVoorland is not found among the cloned line's
                // geometry points; then no schematization line is built.
                int indexOfLineExtensionPoint = LocsurfaceLine.Geometry.Points.IndexOf(lineExtensionPoint);
                if (indexOfLineExtensionPoint >= 0)
                {
                    if (position > 0)
                    {
                        SurfaceConversion.GlobalCalculatedSurfaceRight(flowSlideProject, LocsurfaceLine, lineExtensionPoint, calculationParameters, indexOfLineExtensionPoint);
                    }
                    else
                    {
                        SurfaceConversion.GlobalCalculatedSurfaceLeft(flowSlideProject, LocsurfaceLine, lineExtensionPoint, calculationParameters, indexOfLineExtensionPoint);
                    }
                }

                flowSlideProject.ResultsGlobal.EvaluationLine.Points.Clear();

                // The evaluation line runs horizontally from the schematization line's first to
                // last X, so it needs at least one schematization point.
                double x1 = flowSlideProject.ResultsGlobal.SchematizationLine.Points[0].X;
                double x2 = flowSlideProject.ResultsGlobal.SchematizationLine.Points[flowSlideProject.ResultsGlobal.SchematizationLine.Points.Count - 1].X;
                flowSlideProject.ResultsGlobal.EvaluationLine.Points.Add(new GeometryPoint(x1, 0.0, flowSlideProject.ResultsGlobal.BeoordelingsNiveau));
                flowSlideProject.ResultsGlobal.EvaluationLine.Points.Add(new GeometryPoint(x2, 0.0, flowSlideProject.ResultsGlobal.BeoordelingsNiveau));

                flowSlideProject.ResultsGlobal.Successful = true;
            }
            catch (Exception e)
            {
                LogManager.Messages.Add(new LogMessage(LogMessageType.Error, this, e.Message));
                flowSlideProject.ResultsGlobal.Successful = false;
            }
        }

        /// <summary>
        /// Runs the probabilistic step first so its BetaCriticalLength becomes BetaSchadeprofiel,
        /// then feeds CalculationDetailed with detailed inputs, preprocessed slopes, average D50
        /// and channel geometry. The result passes when the computed failure probability is below
        /// the allowable one; exceptions are logged and mark ResultsDetailed unsuccessful.
        /// </summary>
        private void RunCalculationDetailed(FlowSlideProject flowSlideProject)
        {
            try
            {
                // When this step is skipped or fails, BetaCriticalLength is not written and keeps
                // its previous value.
                RunCalculationProbabilistic(flowSlideProject);

                double waterlevel = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel;
                GeometryPoint lineExtensionPoint;
                GeometryPoint edgePoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.KruinBinnenwaarts);
                GeometryPoint bedOfRiverPoint = LocsurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.VoetBuitenwaarts);
                // Average slope, fictive depth and fictive slope below use the project's own line,
                // whereas crest and foot come from the clone.
                SurfaceLine2 surfaceLine = flowSlideProject.SurfaceLine2;
                SoilProfile1D soilprofile = flowSlideProject.SoilProfile;

                // Average D50 of sand and gravel between the lower of water level and crest Z and
                // the foot Z, from the cloned profile.
                double averageD50 = SurfaceConversion.DetermineAverageD50ForSandAndGravel(LocsoilProfile, Math.Min(waterlevel, edgePoint.Z), bedOfRiverPoint.Z);

                // EindeVoorland comes from the project's line and must exist, because
                // LengteVoorland uses its X.
                lineExtensionPoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.EindeVoorland);

                var calculationParameters = new CalculationDetailed { Project = flowSlideProject };
                calculationParameters.BetaSchadeprofiel = flowSlideProject.ResultsProbabilistic.BetaCriticalLength;
                var parametersDetailed = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersDetailed;
                calculationParameters.FaalKansDijk = parametersDetailed.RequiredProbabilityOfFailure;
                calculationParameters.FaalkansZV = parametersDetailed.ProbabilityOfFailureFlowSlide;
                calculationParameters.LengteDijkvak = parametersDetailed.ConsideredDikeLength;
                calculationParameters.MigrationVelocity = parametersDetailed.MigrationVelocity; //v=ingevuld
                calculationParameters.FCohesiveLayers = parametersDetailed.CohesiveLayersFactor;
                calculationParameters.AreaRatio = parametersDetailed.AreaRatio;
                calculationParameters.CotanSlopeTalud = CotanSlopeTalud;
                calculationParameters.CotanSlopeTaludMin5m = CotanSlopeTaludMin5m;
                calculationParameters.ZandD50 = averageD50;
                calculationParameters.StateParameter = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.StateParameterPsi5m;

                // Example: EindeVoorland X 10, crest X 40 and Z 2, foot Z -12, water 1 give
                // LengteVoorland 30, GeulDiepte 14 and WaterDiepte 13.
                calculationParameters.LengteVoorland = Math.Abs(lineExtensionPoint.X - edgePoint.X);
                calculationParameters.GeulDiepte = edgePoint.Z - bedOfRiverPoint.Z;
                calculationParameters.WaterDiepte = waterlevel - bedOfRiverPoint.Z;
                calculationParameters.SlopeAverage = SurfaceConversion.DetermineAverageSlope(surfaceLine);
                calculationParameters.FictiveChannelDepth = SurfaceConversion.DetermineFictiveChannelDepth(surfaceLine, waterlevel);
                calculationParameters.FictieveGeulHelling = SurfaceConversion.DetermineFictiveChannelSlope(surfaceLine, waterlevel);

                var distanceInfluenceZone = flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral.DistanceInfluenceZone;
                // Written back into the project's detailed parameters, not only the result:
                // foreland length minus the influence zone, e.g. 30 - 20 = 10; a longer zone gives
                // a negative length.
                parametersDetailed.CriticalRetrogressionLength = calculationParameters.LengteVoorland - distanceInfluenceZone;

                calculationParameters.SlopeUpperSteepPart = parametersDetailed.SlopeUpperSteepPart;
                calculationParameters.SlopeLowerPart = parametersDetailed.SlopeLowerPart;
                calculationParameters.RelativeHeightUpperPart = parametersDetailed.RelativeHeightUpperPart;

                calculationParameters.Execute();

                flowSlideProject.ResultsDetailed.FictiveDepth = calculationParameters.FictiveChannelDepth;
                flowSlideProject.ResultsDetailed.FictiveSlope = calculationParameters.FictieveGeulHelling;
                flowSlideProject.ResultsDetailed.CriticalRetrogressionLength = parametersDetailed.CriticalRetrogressionLength;
                flowSlideProject.ResultsDetailed.OccuranceProbability = calculationParameters.PZV;
                flowSlideProject.ResultsDetailed.Beta = calculationParameters.BetaSchadeprofiel;
                flowSlideProject.ResultsDetailed.ProfileDamageProbability = calculationParameters.SchadeProfiel;

                flowSlideProject.ResultsDetailed.ProbabilityOfFailure = calculationParameters.ZVSchadeWaterkeringen;
                flowSlideProject.ResultsDetailed.AllowableProbabilityOfFailure = calculationParameters.ToelaatbareFaalkans;
                flowSlideProject.ResultsDetailed.AverageD50 = calculationParameters.ZandD50;
                // Passing needs a failure probability strictly below the allowable one; equal
                // values fail.
                flowSlideProject.ResultsDetailed.Succeeded = calculationParameters.ZVSchadeWaterkeringen < calculationParameters.ToelaatbareFaalkans;

                flowSlideProject.ResultsDetailed.SchematizationLine.Points.Clear();
                // Unlike RunCalculationGlobal, no direction test chooses the routine that builds
                // this schematization line.
                SurfaceConversion.DetailedCalculatedSurfaceLeft(flowSlideProject, calculationParameters);
                flowSlideProject.ResultsDetailed.Successful = true;
            }
            catch (Exception e)
            {
                LogManager.Messages.Add(new LogMessage(LogMessageType.Error, this, e.Message));
                flowSlideProject.ResultsDetailed.Successful = false;
            }
        }
    }
}
