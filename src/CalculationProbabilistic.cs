/*
 * Computes a flow-slide erosion length from a dike surface line and evaluates it as a
 * probabilistic model driven by a Controller using the FOSM method. Execute first builds a
 * mirrored, X-sorted working copy of the surface line and derives the critical length and height.
 * It then turns up to four inputs into stochasts, keeping fixed values for deterministic ones, and
 * registers itself as the controller's model. For each sample, ComputeSolicitation writes the
 * sampled values into instance fields, converts slope cotangents to angles and searches for the
 * length at which eroded and deposited areas balance. All intermediate state is held in shared
 * fields, so PrepareSurface must run before PrepareProject and evaluations run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.Probabilistic.Calculation;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Mathematics;
using Quarovan.FlowSlide.Data.Calculation;
using Quarovan.Standard.EventPublisher;
using Quarovan.Probabilistic;
using Quarovan.Standard;

namespace Quarovan.FlowSlide.Data
{
    public class CalculationProbabilistic: IProbabilisticModel
    {
        /// <summary>
        /// Orientation of the original surface line, taken from the sign of topInner.X minus
        /// bottomInnerToe.X; positive means the working copy was mirrored, and multiplying working
        /// X by -FSign maps it back to original coordinates.
        /// </summary>
        private int FSign = 1;
        public FlowSlideProject project { get; set; }
        public double Beta;
        public Controller Flowcontroller;
        public string Test;
        public double ZValue;
        private double BetaValue;
        private double GammaValue;
        /// <summary>
        /// Working copy of the surface line, deep-cloned so that mirroring, sorting and the
        /// appended extension point leave the project's own surface line untouched.
        /// </summary>
        private SurfaceLine2 LocSurfaceLine;
        private double areaRatioValue;
        private double cotanBetaValue;
        private double cotanGammaValue;
        private double dOverHValue;
        /// <summary>
        /// Outermost X values of the working copy, used as the far ends of the slope lines when
        /// intersecting them with the surface.
        /// </summary>
        private double maxX;
        private double minX;
        /// <summary>
        /// Set by PrepareSurface and used both as the start length of the area-balance search and
        /// as the maximum value of the limit state function, so it must be computed before
        /// PrepareProject.
        /// </summary>
        public double LCritical { get; set; }
        public double Height { get; set; }
        public ProbabilisticProject ProbProject { get; set; }
        private List<GeometryPoint> schematizationLine = new List<GeometryPoint>();
        public SurfaceLine2 surfaceLine { get; set; }
        /// <summary>
        /// Setting the whole list raises change events, but DetermineErosionLength clears and
        /// refills the backing list in place, so those updates raise no events.
        /// </summary>
        public List<GeometryPoint> SchematizationLine
        {
            get { return this.schematizationLine; }
            set
            {
                DataEventPublisher.BeforeChange(this, new object[] {"SchematizationLine"});
                schematizationLine = value;
                DataEventPublisher.AfterChange(this, new object[] {"SchematizationLine"});
            }
        }



        public string Name
        {
            get { return "FlowSlide"; }
        }


    public void PrepareSurface()
    {

        // Reads the surface line from project, so project must be assigned before Execute or
        // PrepareSurface is called.
        surfaceLine = project.SurfaceLine2;

        GeometryPoint topOuter = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.TopOuter);
        GeometryPoint topInner = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.TopInner);
        GeometryPoint bottomInnerToe = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.BottomInnerToe);


        // Crest width minus the influence zone; for example, a crest from X 0 to X 12 with an
        // influence zone of 2 gives LCritical 10.
        LCritical = Math.Abs(topOuter.X - topInner.X) - project.FlowSlideCalculationParameters.CalculationParametersGeneral.DistanceInfluenceZone;
        
        this.Height = topInner.Z - bottomInnerToe.Z;
        FSign = Math.Sign(topInner.X - bottomInnerToe.X);
        // The clone is mirrored when FSign is positive so that later steps can treat the inner toe
        // as lying to the right of the crest (larger X) whatever the original orientation.
        LocSurfaceLine = surfaceLine.FullDeepClone();
        if (FSign > 0)
        {
            for (int i = 0; i <= LocSurfaceLine.Geometry.Points.Count - 1; i++)
            {
                LocSurfaceLine.Geometry.Points[i].X = -(LocSurfaceLine.Geometry.Points[i].X);
            }
        }
        // Sorting is needed after mirroring because negating X reverses the point order, and the
        // intersection and polygon loops assume ascending X.
        LocSurfaceLine.Geometry.SortPointsByXAscending();
        //now make sure there's a sufficient long horizontal surfaceline 
        GeometryPoint point = new GeometryPoint(LocSurfaceLine.Geometry.Points[LocSurfaceLine.Geometry.Points.Count - 1].X+1000, 0, LocSurfaceLine.Geometry.Points[LocSurfaceLine.Geometry.Points.Count-1].Z);
        // The extra point lies 1000 further along at the same height as the last point, so a
        // falling slope line from the knee still finds a second intersection beyond the end of the
        // measured profile.
        LocSurfaceLine.Geometry.Points.Add(point);
        minX = LocSurfaceLine.Geometry.Points[0].X;
        maxX = LocSurfaceLine.Geometry.Points[LocSurfaceLine.Geometry.Points.Count - 1].X;
    }
        /// <summary>
        /// Each of the four inputs becomes a stochast only when its distribution is not
        /// deterministic and its deviation is non-zero; otherwise its mean is stored in a field and
        /// stays fixed in every evaluation. The order of Parameters follows the order of these
        /// blocks and defines how sample vectors are read.
        /// </summary>
        public ProbabilisticProject PrepareProject(FlowSlideProject flowproject)
        {
            
            ProbabilisticProject probabilisticProject = new ProbabilisticProject();
            CalculationParameters.CalculationParametersDetailed details = flowproject.FlowSlideCalculationParameters.CalculationParametersDetailed;

            Stochast DoverH;
            if ((details.DistRelativeHeightUpperPart != DistributionType.Deterministic) && (details.StdRelativeHeightUpperPart != 0))
            {
                DoverH = new Stochast("DoverH");
                DoverH.DistributionType = details.DistRelativeHeightUpperPart;
                DoverH.Mean = details.RelativeHeightUpperPart;
                DoverH.Deviation = details.StdRelativeHeightUpperPart;
                probabilisticProject.Parameters.Add(DoverH);
            }
            else
            {
                dOverHValue = details.RelativeHeightUpperPart;
            }

            Stochast CotanGamma;
            if ((details.DistSlopeLowerPart != DistributionType.Deterministic) && (details.StdSlopeLowerPart != 0))
            {
                CotanGamma = new Stochast("CotanGamma");
                CotanGamma.DistributionType = details.DistSlopeLowerPart;
                CotanGamma.Mean = details.SlopeLowerPart;
                CotanGamma.Deviation = details.StdSlopeLowerPart;
                probabilisticProject.Parameters.Add(CotanGamma);
            }
            else
            {
                cotanGammaValue = details.SlopeLowerPart;
            }

            Stochast CotanBeta;
            if ((details.DistSlopeUpperSteepPart != DistributionType.Deterministic) && (details.StdSlopeUpperSteepPart != 0))
            {
                CotanBeta = new Stochast("CotanBeta");
                CotanBeta.DistributionType = details.DistSlopeUpperSteepPart;
                CotanBeta.Mean = details.SlopeUpperSteepPart;
                CotanBeta.Deviation = details.StdSlopeUpperSteepPart;
                probabilisticProject.Parameters.Add(CotanBeta);
            }
            else
            {
                cotanBetaValue = details.SlopeUpperSteepPart;
            }
            Stochast AreaRatio;
            if ((details.DistAreaRatio != DistributionType.Deterministic) && (details.StdAreaRatio != 0))
            {
                AreaRatio = new Stochast("AreaRatio");
                AreaRatio.DistributionType = details.DistAreaRatio;
                AreaRatio.Mean = details.AreaRatio;
                AreaRatio.Deviation = details.StdAreaRatio;
                probabilisticProject.Parameters.Add(AreaRatio);
            }
            else
            {
                areaRatioValue = details.AreaRatio;
            }

            // LCritical is read here, so PrepareSurface must already have run; Execute keeps that
            // order.
            LimitStateFunction LSF = new LimitStateFunction() { MaxValue = LCritical, ResponseParameter = "Erosion" };
            probabilisticProject.LimitStateFunction = LSF;
            return probabilisticProject;
        }


        /// <summary>
        /// Runs the whole calculation: prepares the geometry and project, connects this model to a
        /// new controller, selects FOSM and starts the run, which calls back into
        /// ComputeSolicitation.
        /// </summary>
        public void Execute()
        {
            //determine Leroz, Height
            PrepareSurface();
            Flowcontroller = new Controller();
            ProbProject = PrepareProject(project);
            Flowcontroller.ProbabilisticProject = ProbProject;
            Flowcontroller.Model = this;



            Flowcontroller.ProbabilisticProject.ProbabilisticInfo.Method = ProbabilisticMethod.Fosm;
            Flowcontroller.Run();


        }


        public double ErosionLength(double[] x)
        {
            PutValuesInParameters(x);
            // The lower slope angle is made negative so that DetermineIntersectionPoints extends
            // that line to the right and downwards; a cotangent of 2 gives Atan(0.5) of about
            // 0.464 rad, so Gamma is about -0.464.
            GammaValue =  - Math.Atan(1/cotanGammaValue);
            BetaValue = Math.Atan(1/cotanBetaValue);
           return  DetermineErosionLength(dOverHValue, this.Height, GammaValue, BetaValue,areaRatioValue);
        }

        public double DetermineErosionZValue(double erosion)
        {

            return LCritical-erosion;
        }

        /// <summary>
        /// Searches for the erosion length at which the area eroded above the knee equals AreaRatio
        /// times the area deposited below it, within 0.01. The search starts at LCritical, grows by
        /// half while no upper bound is known, then bisects between bounds; an upperBound of 0.01
        /// or less counts as unset. At most 99 iterations run, and the last length is returned even
        /// if not converged. The schematization line is refreshed in each iteration that finds
        /// valid intersections.
        /// </summary>
        public double DetermineErosionLength(double DRatio, double Height, double Gamma, double Beta, double AreaRatio)
        {
            bool converged = false;
            double length = LCritical;
            double lowerBound = 0;
            double upperBound = 0;
            double tolerance = 0.01;
            double upperArea, lowerArea, areaDifference;
            GeometryPoint topInner = LocSurfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.TopInner);
            Point2D kneePoint = new Point2D();
            List<Point2D> upperPolygon = new List<Point2D>();
            List<Point2D> lowerPolygon = new List<Point2D>();
            int iteration = 1;
            while (!converged && iteration < 100)
            {
                iteration++;
                kneePoint.Y = topInner.Z - Height * DRatio;
                // The knee lies Height*DRatio below the crest on an upper line that meets crest
                // level exactly length to the left of topInner; for topInner (0, 10), Height 5,
                // DRatio 0.4, cot Beta 2 and length 20, the knee is (-16, 8).
                kneePoint.X = topInner.X - length + Height * DRatio / Math.Tan(Beta);
                List<Point2D> upperIntersections = DetermineIntersectionPoints(kneePoint, Beta);
                List<Point2D> lowerIntersections = DetermineIntersectionPoints(kneePoint, Gamma);
                // The upper line must hit the surface at least once and the lower line at least
                // twice to enclose both areas; otherwise the length is halved and the iteration
                // retried.
                if (upperIntersections.Count > 0 && lowerIntersections.Count > 1)
                {
                    schematizationLine.Clear();
                    schematizationLine.Add(new GeometryPoint(upperIntersections[upperIntersections.Count - 1].X * -FSign, 0, upperIntersections[upperIntersections.Count - 1].Y));
                    schematizationLine.Add(new GeometryPoint(kneePoint.X * -FSign, 0, kneePoint.Y));
                    schematizationLine.Add(new GeometryPoint(lowerIntersections[0].X * -FSign, 0, lowerIntersections[0].Y));
                    // Count - 2 skips the appended extension point, so a deposit reaching past the
                    // measured profile is cut off at its last real point with interpolated height.
                    double lastSurfaceX = LocSurfaceLine.Geometry.Points[LocSurfaceLine.Geometry.Points.Count - 2].X;
                    if (lowerIntersections[1].X > lastSurfaceX)
                    {
                        double interpolatedZ = Interpolation.InterpolateLinear(lowerIntersections[0].X, lowerIntersections[1].X, lowerIntersections[0].Y, lowerIntersections[1].Y, lastSurfaceX);
                        schematizationLine.Add(new GeometryPoint(lastSurfaceX * -FSign, 0, interpolatedZ));
                    }
                    else
                    {
                        schematizationLine.Add(new GeometryPoint(lowerIntersections[1].X * -FSign, 0, lowerIntersections[1].Y));
                    }

                    // area eroded from the upper part
                    upperPolygon.Clear();
                    upperPolygon.Add(new Point2D(kneePoint));
                    upperPolygon.Add(new Point2D(upperIntersections[upperIntersections.Count - 1]));
                    // The loop stops before the last point, so the appended extension point never
                    // enters either polygon.
                    for (int i = 0; i < LocSurfaceLine.Geometry.Points.Count - 1; i++)
                    {
                        if (LocSurfaceLine.Geometry.Points[i].X >= upperIntersections[upperIntersections.Count - 1].X && LocSurfaceLine.Geometry.Points[i].X <= lowerIntersections[0].X)
                        {
                            upperPolygon.Add(new Point2D(LocSurfaceLine.Geometry.Points[i].X, LocSurfaceLine.Geometry.Points[i].Z));
                        }
                    }
                    upperPolygon.Add(new Point2D(lowerIntersections[0]));
                    upperPolygon.Add(new Point2D(kneePoint));
                    upperArea = Routines2D.Determine2DPolygonArea(upperPolygon);

                    // area deposited on the lower part
                    lowerPolygon.Clear();
                    lowerPolygon.Add(new Point2D(lowerIntersections[0].X, lowerIntersections[0].Y));
                    for (int i = 0; i < LocSurfaceLine.Geometry.Points.Count - 1; i++)
                    {
                        if (LocSurfaceLine.Geometry.Points[i].X >= lowerIntersections[0].X && LocSurfaceLine.Geometry.Points[i].X <= lowerIntersections[1].X)
                        {
                            lowerPolygon.Add(new Point2D(LocSurfaceLine.Geometry.Points[i].X, LocSurfaceLine.Geometry.Points[i].Z));
                        }
                    }
                    lowerPolygon.Add(new Point2D(lowerIntersections[1]));
                    lowerPolygon.Add(new Point2D(lowerIntersections[0]));
                    lowerArea = Routines2D.Determine2DPolygonArea(lowerPolygon);

                    // Absolute areas are used because polygon orientation can make the computed
                    // area negative; a negative difference means too little is eroded, so the
                    // length must grow.
                    areaDifference = Math.Abs(upperArea) - Math.Abs(lowerArea) * AreaRatio;
                    converged = Math.Abs(areaDifference) <= tolerance;
                    if (!converged)
                    {
                        if (areaDifference < 0)
                        {
                            lowerBound = Math.Max(lowerBound, length);
                            if (upperBound > 0.01)
                            {
                                length = (lowerBound + upperBound) / 2;
                            }
                            else
                            {
                                // Without an upper bound the length grows by 50 percent, for
                                // example 20 to 30; if the next difference is positive, upperBound
                                // becomes 30 and the length becomes 25.
                                length += 0.5 * length;
                            }
                        }
                        else
                        {
                            if (upperBound < 0.01)
                            {
                                upperBound = length;
                            }
                            else
                            {
                                upperBound = Math.Min(upperBound, length);
                            }
                            length = (lowerBound + upperBound) / 2;
                        }
                    }
                }
                else
                {
                    length = 0.5 * length;
                }
            }
            return length;
        }

        /// <summary>
        /// Element i of x belongs to Parameters[i]; names that do not match leave their field
        /// unchanged, so deterministic inputs keep the values set in PrepareProject.
        /// </summary>
        private void PutValuesInParameters(double[] x)
        {
            for (int i = 0; i < x.Length; i++)
            {
                if (Flowcontroller.ProbabilisticProject.Parameters[i].Name == "DoverH")
                {
                    dOverHValue = x[i];
                }
                if (Flowcontroller.ProbabilisticProject.Parameters[i].Name == "CotanGamma")
                {
                    cotanGammaValue = x[i];
                }
                if (Flowcontroller.ProbabilisticProject.Parameters[i].Name == "CotanBeta")
                {
                    cotanBetaValue = x[i];
                }
                if (Flowcontroller.ProbabilisticProject.Parameters[i].Name == "AreaRatio")
                {
                    areaRatioValue = x[i];
                }
            }
        }


        /// <summary>
        /// Builds a straight line from APoint at angle AAngle to maxX for a negative angle or to
        /// minX otherwise, and collects strict crossings with every surface segment. Because
        /// segments are scanned in ascending X, the results come out in ascending X, so the last
        /// upper and first lower crossings are those nearest the knee.
        /// </summary>
        private List<Point2D> DetermineIntersectionPoints(Point2D APoint, double AAngle)
        {
            Point2D P1Surface = new Point2D();//local first point of surface line under consideration
            Point2D P2Surface = new Point2D();
            Point2D intersection;
            Point2D P2Line = new Point2D();
            LineIntersection intersect;
            List<Point2D> APoints = new List<Point2D>();

            if (AAngle < 0)
            {
                P2Line.X = maxX;
                P2Line.Y = APoint.Y + Math.Abs(maxX - APoint.X) * Math.Tan(AAngle);
            }
            else
            {
                P2Line.X = minX;
                P2Line.Y = APoint.Y + Math.Abs(minX - APoint.X) * Math.Tan(AAngle);
            }
            // Determination of all intersection points of APoint and AAngle and the surface line
            for (int i = 0; i <= LocSurfaceLine.Geometry.Points.Count - 2; i++)
            {
                P1Surface.X = LocSurfaceLine.Geometry.Points[i].X;
                P1Surface.Y = LocSurfaceLine.Geometry.Points[i].Z;
                P2Surface.X = LocSurfaceLine.Geometry.Points[i + 1].X;
                P2Surface.Y = LocSurfaceLine.Geometry.Points[i + 1].Z;
                intersect = Routines2D.DetermineIf2DLinesIntersectStrickly(P1Surface, P2Surface, APoint, P2Line, out intersection, 1e-05);
                if (intersect == LineIntersection.StrictlySecant)
                {
                    APoints.Add(new Point2D(intersection.X, intersection.Y));
                }
            }

            return APoints;
        }



        public double ComputeLSF(LimitStateFunction limitStateFunction, Solicitation solicitation, double[] x)
        {
            // The sample vector is not used here; the result depends only on the solicitation
            // computed for that sample.
            return limitStateFunction.GetZValue(solicitation);
        }

        public Solicitation ComputeSolicitation(double[] x)
        {
            return new Solicitation("Erosion", this.ErosionLength(x));
        }

        public int GetMaxParallelThreads()
        {
            // One thread, because each evaluation overwrites shared fields such as the input
            // values and the schematization line.
            return 1;
        }

        public void Finish()
        {
        }

        public void Initialize(Argument[] arguments, ProbabilisticProject probabilisticProject)
        {
            
        }

        public string[] GetInputParameters()
        {
            // Lists only the stochastic inputs in their project order, and needs Flowcontroller,
            // which Execute creates.
            return Flowcontroller.ProbabilisticProject.Parameters.Select(p => p.Name).ToArray();
        }

        public string[] GetResponseParameters()
        {
            return new[] { "Erosion" };
        }


        public void RegisterProgress(ProgressDelegate progressDelegate)
        {
        }
    }
}
