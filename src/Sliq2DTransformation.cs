/*
 * Maps points between global coordinates and a local frame whose X origin is the insert point and
 * whose Z origin is the channel bottom, with X mirrored when the bottom lies at a lower global X.
 * DetermineTransformationParametersFromPoints must run first; before that all parameters are zero,
 * so XGlobalToLocal returns 0 for any input.
 */
using System;
using Quarovan.Geometry;
using Quarovan.Mathematics;

namespace Quarovan.FlowSlide.Data
{
    public class Sliq2DTransformation
    {
        private double xFactor;
        private double xTranslation;
        private double zTranslation;

        public double XTranslation {get {return xTranslation;}}
        public double ZTranslation {get {return zTranslation;}}
        public double XFactor {get {return xFactor;}}
 
        public void ThrowIfTrue(bool condition, string message)
        {
            if (condition)
            {
                throw new Sliq2DTransformationException(message);
            }
        }

        public void DetermineTransformationParametersFromPoints(
            GeometryPoint insertRiverChannel, GeometryPoint bottomRiverChannel)
        {
            var xDifference = bottomRiverChannel.X - insertRiverChannel.X;
            // A zero horizontal gap leaves no sign for XFactor, so it is refused with a
            // Sliq2DTransformationException.
            ThrowIfTrue(ComputeDoubles.IsZero(xDifference),
                        "insert and bottom riverchannel are exactly above each other");
            zTranslation = -bottomRiverChannel.Z;
            // XFactor is +1 or -1, so local X grows from the insert point toward the bottom point.
            // Example: insert X=50, bottom X=20, bottom Z=-6 gives XFactor -1, XTranslation 50 and
            // ZTranslation 6, so global (30, -6) maps to local (20, 0).
            xFactor = Math.Sign(xDifference);
            xTranslation = -xFactor * insertRiverChannel.X;
        }

        /// <summary>
        /// Only X and Z are set on the result; Y is not copied.
        /// </summary>
        public GeometryPoint PointGlobalToLocal(GeometryPoint geometryPoint)
        {
            return new GeometryPoint
            {
                X = XGlobalToLocal(geometryPoint.X),
                Z = ZGlobalToLocal(geometryPoint.Z)
            };
        }

        public GeometryPoint PointLocalToGlobal(GeometryPoint geometryPoint)
        {
            return new GeometryPoint
            {
                X = XLocalToGlobal(geometryPoint.X),
                Z = ZLocalToGlobal(geometryPoint.Z)
            };
        }

        public double XGlobalToLocal(double xValue)
        {
            return XFactor*xValue + XTranslation;
        }
        /// <summary>
        /// Inverse of XGlobalToLocal: XFactor is ±1 and so its own reciprocal, which lets
        /// multiplication stand in for division.
        /// </summary>
        public double XLocalToGlobal(double xValue)
        {
          return XFactor*(xValue-XTranslation);
        }

        public double ZGlobalToLocal(double zValue)
        {
            return zValue + ZTranslation;
        }
        public double ZLocalToGlobal(double zValue)
        {
            return zValue - ZTranslation;
        }
    }
}
