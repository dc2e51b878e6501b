/*
 * Works out the points of the bottom revetment on a surface line. It starts at a configured X and
 * takes the surface height there. It then hands that start point, the index of the preceding
 * geometry point and the configured length to the base class's
 * GetRiverwardGeometryPointsOnSurfaceLineFromStart. HasLowerRevetment guards those lookups. The
 * change handler re-announces the point list when the start X or the length changes, so listeners
 * can refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Extensions;
using Quarovan.Standard.Reflection;

namespace Quarovan.FlowSlide.Data
{
    public class FlowSlideLowerRevetment : FlowSlideRevetmentBase<IBottomRevetmentProperties>
    {
        public FlowSlideLowerRevetment(CalculationParametersGeneral revetmentProperties, SurfaceLine2 surfaceLine) : base(revetmentProperties, surfaceLine) {}

        public bool HasLowerRevetment
        {
            get
            {
                // There is no revetment when the length is zero or negative or the line has no
                // points. The next two checks keep the start X inside the line's X range, with
                // both bounds included.
                if (properties.BottomRevetmentLength <= 0 || !surfaceLine.Geometry.Points.Any())
                {
                   return false;
                }
                if (properties.XStartBottomRevetment < surfaceLine.Geometry.GetMinX())
                {
                    return false;
                }
                if (properties.XStartBottomRevetment > surfaceLine.Geometry.GetMaxX())
                {
                    return false;
                }
                return true;
            }
        }

        public IEnumerable<GeometryPoint> GetLowerRevetmentPoints()
        {
            var revetmentPoints = new List<GeometryPoint>();
            if (HasLowerRevetment)
            {
                var maxZValueInLine = surfaceLine.Geometry.GetZAtX(properties.XStartBottomRevetment);
                var maxPoint = new GeometryPoint(properties.XStartBottomRevetment, surfaceLine.Geometry.Points[0].Y, maxZValueInLine);
                // FindIndex gives the first point lying past the start X, and one less is the
                // point just before it. For example, points at X 0, 5 and 10 with a start of 7
                // give index 1.
                var indexInLine = surfaceLine.Geometry.Points.FindIndex(p => p.X > properties.XStartBottomRevetment) - 1;
                var lengthAlongSurface = properties.BottomRevetmentLength;
                revetmentPoints.AddRange(GetRiverwardGeometryPointsOnSurfaceLineFromStart(indexInLine, maxPoint, lengthAlongSurface));
            }
            
            return revetmentPoints;
        }

        protected override void DataEventPublisherOnOnAfterChange(object sender, PublishEventArgs e)
        {
            // ReferenceEquals limits this to this object's own properties instance, not another
            // instance that merely compares equal.
            if (ReferenceEquals(sender, properties))
            {
                if (Equals(e.Property, StaticReflection.GetMemberName(properties, p => p.XStartBottomRevetment)) ||
                    Equals(e.Property, StaticReflection.GetMemberName(properties, p => p.BottomRevetmentLength)))
                {
                    NotifyChangeToLowerRevetmentPoints();
                }
            }
        }

        private void NotifyChangeToLowerRevetmentPoints()
        {
            DataEventPublisher.AfterChange(this, x => x.GetLowerRevetmentPoints());
        }
    }
}
