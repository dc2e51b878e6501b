/*
 * Base for revetment objects: it keeps the revetment properties and the surface line given at
 * construction and subscribes the derived class's handler to the static DataEventPublisher
 * after-change event. Dispose removes that subscription; until then the static event keeps the
 * instance reachable and its handler keeps running. Derived classes can walk the surface line
 * riverward from a point to collect the points that span a given horizontal distance.
 */
using System;
using System.Collections.Generic;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.EventPublisher;

namespace Quarovan.FlowSlide.Data
{
    public abstract class FlowSlideRevetmentBase<TRevetmentProperties> : IDisposable
    {
        protected readonly TRevetmentProperties properties;
        protected readonly SurfaceLine2 surfaceLine;

        /// <summary>
        /// Called for every AfterChange raised through the static publisher, not only for changes
        /// to this revetment's data.
        /// </summary>
        protected abstract void DataEventPublisherOnOnAfterChange(object sender, PublishEventArgs e);

        protected FlowSlideRevetmentBase(TRevetmentProperties revetmentProperties, SurfaceLine2 surfaceLine)
        {
            properties = revetmentProperties;
            this.surfaceLine = surfaceLine;
            DataEventPublisher.OnAfterChange += DataEventPublisherOnOnAfterChange;
        }

        public TRevetmentProperties Properties
        {
            get { return properties; }
        }

        public SurfaceLine2 SurfaceLine
        {
            get { return surfaceLine; }
        }

        public virtual void Dispose()
        {
            DataEventPublisher.OnAfterChange -= DataEventPublisherOnOnAfterChange;
        }


        /// <summary>
        /// Yields referencePoint first, then walks the geometry points from startIndex down to 0,
        /// subtracting each step's X distance from distanceToTravel; once the remainder fits inside
        /// a step, it yields an interpolated point and stops. Example: reference X=10, points at
        /// X=8 and X=5, distance 4: X=8 uses 2, leaving 2, and the step to X=5 is 3 long, so the
        /// last point lies 2/3 along it, at X=6. If index 0 is reached first, the sequence ends
        /// short of the full distance.
        /// </summary>
        protected IEnumerable<GeometryPoint> GetRiverwardGeometryPointsOnSurfaceLineFromStart
            (int startIndex, GeometryPoint referencePoint, double distanceToTravel)
        {
            yield return referencePoint;
            for(int i = startIndex; i >= 0; i--)
            {
                var point = surfaceLine.Geometry.Points[i];
                double distanceFromReference = referencePoint.X - point.X;

                if(distanceToTravel > distanceFromReference)
                {
                    distanceToTravel -= distanceFromReference;
                    yield return point;
                    referencePoint = point;
                }
                else
                {
                    yield return GetInterpolatedPoint(referencePoint, point, distanceToTravel/distanceFromReference);
                    break;
                }
            }
        }

        /// <summary>
        /// Moves from start toward end by the fraction normalizedDelta in X, Y and Z; 0 gives a
        /// copy of start and 1 gives end's coordinates.
        /// </summary>
        private GeometryPoint GetInterpolatedPoint(GeometryPoint start, GeometryPoint end, double normalizedDelta)
        {
            var interpolatedPoint = new GeometryPoint(start);
            interpolatedPoint.X += (end.X - start.X)*normalizedDelta;
            interpolatedPoint.Y += (end.Y - start.Y)*normalizedDelta;
            interpolatedPoint.Z += (end.Z - start.Z)*normalizedDelta;
            return interpolatedPoint;
        }
    }
}
