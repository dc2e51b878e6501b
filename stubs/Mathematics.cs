// Stand-in for the maker's Quarovan.Mathematics library: 2D points and routines, small numeric
// helpers and the curve fit, with the members that the FlowSlide data library calls. The fit hands
// its minimisation on to MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace Quarovan.Mathematics
{
    public class Point2D
    {
        public Point2D()
        {
        }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point2D(Point2D source) : this(source.X, source.Y)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public enum LineIntersection
    {
        NoIntersection,
        Parallel,
        StrictlySecant
    }

    public static class Routines2D
    {
        private const double DefaultTolerance = 1e-05;

        /// <summary>The signed (shoelace) area of the polygon through the points.</summary>
        public static double Determine2DPolygonArea(List<Point2D> polygon)
        {
            double area = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                Point2D a = polygon[i];
                Point2D b = polygon[(i + 1) % polygon.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area / 2;
        }

        /// <summary>
        /// Whether segment p1-p2 crosses segment p3-p4 (ends included within the tolerance); the
        /// crossing is given when they do, else null.
        /// </summary>
        public static LineIntersection DetermineIf2DLinesIntersectStrickly(Point2D p1, Point2D p2, Point2D p3, Point2D p4,
                                                                           out Point2D intersection, double tolerance)
        {
            intersection = null;
            double dx1 = p2.X - p1.X, dy1 = p2.Y - p1.Y;
            double dx2 = p4.X - p3.X, dy2 = p4.Y - p3.Y;
            double denominator = dx1 * dy2 - dy1 * dx2;
            if (Math.Abs(denominator) < tolerance * tolerance)
            {
                return LineIntersection.Parallel;
            }
            double t = ((p3.X - p1.X) * dy2 - (p3.Y - p1.Y) * dx2) / denominator;
            double u = ((p3.X - p1.X) * dy1 - (p3.Y - p1.Y) * dx1) / denominator;
            if (!IsOnSegment(t, dx1, dy1, tolerance) || !IsOnSegment(u, dx2, dy2, tolerance))
            {
                return LineIntersection.NoIntersection;
            }
            intersection = new Point2D(p1.X + t * dx1, p1.Y + t * dy1);
            return LineIntersection.StrictlySecant;
        }

        public static LineIntersection DetermineIf2DLinesIntersectStrickly(Point2D p1, Point2D p2, Point2D p3, Point2D p4,
                                                                           ref Point2D intersection)
        {
            return DetermineIf2DLinesIntersectStrickly(p1, p2, p3, p4, out intersection, DefaultTolerance);
        }

        public static double Compute2DDistance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }

        /// <summary>Whether the parameter lies in [0, 1], widened by the tolerance as a length.</summary>
        private static bool IsOnSegment(double parameter, double dx, double dy, double tolerance)
        {
            double margin = tolerance / Math.Max(Math.Sqrt(dx * dx + dy * dy), tolerance);
            return parameter >= -margin && parameter <= 1 + margin;
        }
    }

    public static class ComputeDoubles
    {
        public static bool IsZero(double value)
        {
            return Math.Abs(value) < 1e-10;
        }
    }

    public static class GeneralMathRoutines
    {
        public static double DegreeToRadian(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }

    public enum FitType
    {
        Nelder_Mead
    }

    /// <summary>
    /// Least-squares fit of a straight line y = p[0] + p[1] x to the data, minimised with a
    /// Nelder-Mead simplex that is restarted from its best point. The goodness is R squared, 1 for
    /// data that the line fits exactly (two points, or equal values).
    /// </summary>
    public class CurveFitter
    {
        private readonly double[] xData;
        private readonly double[] yData;
        private double[] parameters;

        public CurveFitter(double[] xData, double[] yData)
        {
            this.xData = xData;
            this.yData = yData;
            MaxIterations = 1000;
        }

        /// <summary>The most simplex iterations of one minimisation.</summary>
        public int MaxIterations { get; set; }

        /// <summary>The most times the simplex starts again from the best point found.</summary>
        public int Restarts { get; set; }

        public void doFit(FitType fitType)
        {
            var objective = ObjectiveFunction.Value(p => SumOfSquares(fitType, p.ToArray()));
            var simplex = new NelderMeadSimplex(1e-12, MaxIterations);
            Vector<double> best = Vector<double>.Build.DenseOfArray(new[] { yData[0], 0.0 });
            double bestValue = SumOfSquares(fitType, best.ToArray());
            for (int run = 0; run <= Restarts; run++)
            {
                MinimizationResult result;
                try
                {
                    result = simplex.FindMinimum(objective, best);
                }
                catch (MaximumIterationsException)
                {
                    break;
                }
                if (!(result.FunctionInfoAtMinimum.Value < bestValue))
                {
                    break;
                }
                best = result.MinimizingPoint;
                bestValue = result.FunctionInfoAtMinimum.Value;
            }
            parameters = best.ToArray();
        }

        public double getFitGoodness()
        {
            double mean = yData.Average();
            double total = yData.Sum(y => (y - mean) * (y - mean));
            double residual = SumOfSquares(FitType.Nelder_Mead, parameters);
            const double exact = 1e-9;
            if (total <= exact)
            {
                return residual <= exact ? 1 : 0;
            }
            return 1 - residual / total;
        }

        public double[] getParams()
        {
            return parameters;
        }

        public static double EvaluateFit(FitType fitType, double[] p, double x)
        {
            return p[0] + p[1] * x;
        }

        private double SumOfSquares(FitType fitType, double[] p)
        {
            double sum = 0;
            for (int i = 0; i < xData.Length; i++)
            {
                double difference = yData[i] - EvaluateFit(fitType, p, xData[i]);
                sum += difference * difference;
            }
            return sum;
        }
    }
}
