/*
 * Works out the points of the top revetment, which begins at the river-side dike toe
 * characteristic point and runs riverward for the configured top length. It only produces points
 * when that characteristic point is present on the surface line. The toe point, the index before
 * it and the length go to the base class's GetRiverwardGeometryPointsOnSurfaceLineFromStart.
 * Changing TopRevetmentLength re-announces the point list to listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Reflection;

namespace Quarovan.FlowSlide.Data
{
    public class FlowSlideUpperRevetment : FlowSlideRevetmentBase<ITopRevetmentProperties>
    {
        public FlowSlideUpperRevetment(CalculationParametersGeneral revetmentProperties, SurfaceLine2 surfaceLine)
            : base(revetmentProperties, surfaceLine) {}

        public bool HasUpperRevetment
        {
            get
            {
                if (!HasCharacteristicPoint(CharacteristicPointType.DikeToeAtRiver) || !surfaceLine.Geometry.Points.Any())
                {
                    return false;
                }
                
                // A zero or negative length means there is no revetment, even when the toe point
                // exists.
                return properties.TopRevetmentLength > 0;
            }
        }

        public IEnumerable<GeometryPoint> GetUpperRevetmentPoints()
        {
            var revetmentPoints = new List<GeometryPoint>();
            if (HasUpperRevetment)
            {
                var topPoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtRiver);
                // The toe is looked up among the geometry points using the point object returned
                // by the characteristic points, and the index then steps back by one.
                var indexInLine = surfaceLine.Geometry.Points.IndexOf(topPoint) - 1;
                var lengthAlongSurface = properties.TopRevetmentLength;
                revetmentPoints.AddRange(GetRiverwardGeometryPointsOnSurfaceLineFromStart(indexInLine, topPoint, lengthAlongSurface));
            }
            return revetmentPoints;
        }

        protected override void DataEventPublisherOnOnAfterChange(object sender, PublishEventArgs e)
        {
            if (ReferenceEquals(sender, properties))
            {
                // Only the length is watched here; a moved toe point does not go through this
                // handler.
                if (Equals(e.Property, StaticReflection.GetMemberName(properties, p => p.TopRevetmentLength)))
                {
                    NotifyChangeToUpperRevetmentPoints();
                }
            }
        }

        private bool HasCharacteristicPoint(CharacteristicPointType type)
        {
            return surfaceLine.CharacteristicPoints.GetGeometryPoint(type) != null;
        }

        private void NotifyChangeToUpperRevetmentPoints()
        {
            DataEventPublisher.AfterChange(this, x => x.GetUpperRevetmentPoints());
        }
    }
}
