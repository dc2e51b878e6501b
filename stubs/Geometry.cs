// Stand-in for the maker's Quarovan.Geometry library: points, polylines in the XZ plane and line
// segments, with the members that the FlowSlide data library calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quarovan.Geometry
{
    /// <summary>
    /// A point; compared by reference, so a list finds the very instance.
    /// </summary>
    public class GeometryPoint
    {
        public GeometryPoint()
        {
        }

        public GeometryPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public GeometryPoint(GeometryPoint source) : this(source.X, source.Y, source.Z)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public virtual bool IsEnabled(string property)
        {
            return true;
        }
    }

    public enum IndexSearchType
    {
        /// <summary>The first point with X at or after the given X.</summary>
        Before,

        /// <summary>The last point with X at or before the given X.</summary>
        After
    }

    /// <summary>
    /// A polyline of points in the XZ plane.
    /// </summary>
    public class GeometryPointString
    {
        private readonly List<GeometryPoint> points = new List<GeometryPoint>();

        public List<GeometryPoint> Points
        {
            get { return points; }
        }

        public int Count
        {
            get { return points.Count; }
        }

        public GeometryPoint this[int index]
        {
            get { return points[index]; }
        }

        public void SortPointsByXAscending()
        {
            // OrderBy is stable: points with equal X keep their order.
            var sorted = points.OrderBy(p => p.X).ToList();
            points.Clear();
            points.AddRange(sorted);
        }

        /// <summary>NaN for an empty line.</summary>
        public double GetMinX()
        {
            return points.Count == 0 ? double.NaN : points.Min(p => p.X);
        }

        /// <summary>NaN for an empty line.</summary>
        public double GetMaxX()
        {
            return points.Count == 0 ? double.NaN : points.Max(p => p.X);
        }

        /// <summary>
        /// Z interpolated linearly along the line, which is taken in X order; beyond the ends the
        /// end level holds. NaN for an empty line.
        /// </summary>
        public double GetZAtX(double x)
        {
            if (points.Count == 0)
            {
                return double.NaN;
            }
            var sorted = points.OrderBy(p => p.X).ToList();
            if (x <= sorted[0].X)
            {
                return sorted[0].Z;
            }
            for (int i = 1; i < sorted.Count; i++)
            {
                if (x <= sorted[i].X)
                {
                    return Interpolate(sorted[i - 1].X, sorted[i - 1].Z, sorted[i].X, sorted[i].Z, x);
                }
            }
            return sorted[sorted.Count - 1].Z;
        }

        /// <summary>
        /// The X where the line first reaches level z, walking its segments from the first point;
        /// notFound when it never does.
        /// </summary>
        public double GetXAtZ(double z, double notFound)
        {
            return GetXatZStartingAt(0, z, notFound);
        }

        /// <summary>
        /// The X where the line first reaches level z, walking its segments forward from the
        /// point at startIndex; notFound when it never does.
        /// </summary>
        public double GetXatZStartingAt(int startIndex, double z, double notFound)
        {
            for (int i = Math.Max(startIndex, 0) + 1; i < points.Count; i++)
            {
                GeometryPoint a = points[i - 1];
                GeometryPoint b = points[i];
                if ((z - a.Z) * (z - b.Z) <= 0)
                {
                    return a.Z == b.Z ? a.X : Interpolate(a.Z, a.X, b.Z, b.X, z);
                }
            }
            return notFound;
        }

        /// <summary>
        /// Before: the index of the first point with X at or after x; After: the index of the last
        /// point with X at or before x; -1 when there is no such point.
        /// </summary>
        public int GetIndex(double x, IndexSearchType searchType)
        {
            if (searchType == IndexSearchType.Before)
            {
                return points.FindIndex(p => p.X >= x);
            }
            return points.FindLastIndex(p => p.X <= x);
        }

        private static double Interpolate(double x1, double y1, double x2, double y2, double x)
        {
            return x2 == x1 ? y1 : y1 + (y2 - y1) * (x - x1) / (x2 - x1);
        }
    }

    /// <summary>
    /// A line segment in the XZ plane.
    /// </summary>
    public class Line
    {
        public GeometryPoint BeginPoint { get; set; }
        public GeometryPoint EndPoint { get; set; }

        public void SetBeginAndEndPoints(GeometryPoint begin, GeometryPoint end)
        {
            BeginPoint = begin;
            EndPoint = end;
        }

        /// <summary>
        /// The point where this segment and the other cross in the XZ plane (ends included), or
        /// null when they do not cross or are parallel.
        /// </summary>
        public GeometryPoint GetIntersectPointXZ(Line other)
        {
            double dx1 = EndPoint.X - BeginPoint.X, dz1 = EndPoint.Z - BeginPoint.Z;
            double dx2 = other.EndPoint.X - other.BeginPoint.X, dz2 = other.EndPoint.Z - other.BeginPoint.Z;
            double denominator = dx1 * dz2 - dz1 * dx2;
            if (Math.Abs(denominator) < 1e-12)
            {
                return null;
            }
            double ox = other.BeginPoint.X - BeginPoint.X, oz = other.BeginPoint.Z - BeginPoint.Z;
            double t = (ox * dz2 - oz * dx2) / denominator;
            double u = (ox * dz1 - oz * dx1) / denominator;
            const double tolerance = 1e-9;
            if (t < -tolerance || t > 1 + tolerance || u < -tolerance || u > 1 + tolerance)
            {
                return null;
            }
            return new GeometryPoint(BeginPoint.X + t * dx1, 0, BeginPoint.Z + t * dz1);
        }
    }
}
