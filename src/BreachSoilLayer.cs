/*
 * Holds one soil layer for a breach calculation: its level bounds, its two surface-line end points
 * and its per-layer results. Height and Alpha are recomputed on each read from the stored levels
 * and points. Setting ComputedPermeability raises a before-change and an after-change event around
 * the assignment.
 */
using System;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geometry;
using System.ComponentModel;

namespace Quarovan.FlowSlide.Data
{
    public class BreachSoilLayer
    {
        private double computedPermeability;

        public BreachSoilLayer()
        {
            Id = string.Empty;
            Name = string.Empty;
        }

        /// <summary>
        /// Copies Id, Name and the Soil reference from the 1D layer; levels, points and results
        /// keep their defaults until set.
        /// </summary>
        public BreachSoilLayer(SoilLayer1D soilLayer)
        {
            Id = soilLayer.Id;
            Name = soilLayer.Name;
            Soil = soilLayer.Soil;
        }

        [Browsable(false)]
        public string Id { get; set; }

        [Browsable(false)]
        public string Name { get; set; }

        [Browsable(false)]
        public Quarovan.Geotechnics.Soils.Soil Soil { get; set; }

        [Browsable(false)]
        public double TopLevel { get; set; }

        [Browsable(false)]
        public double BottomLevel { get; set; }

        /// <summary>
        /// Positive when TopLevel lies above BottomLevel, e.g. 3 - (-2) = 5.
        /// </summary>
        [Browsable(false)]
        public double Height { get { return TopLevel - BottomLevel; } }

        [Browsable(false)]
        public GeometryPoint SurfaceLineTopPoint { get; set; }

        [Browsable(false)]
        public GeometryPoint SurfaceLineBottomPoint { get; set; }

        public double Alpha
        {
            get
            {
                // Angle in radians from the absolute vertical drop over the signed horizontal run:
                // top (10, 5) and bottom (0, 0) give atan(5/10) ≈ 0.464. Both points must be set
                // before reading.
                return Math.Atan(Math.Abs(this.SurfaceLineTopPoint.Z - this.SurfaceLineBottomPoint.Z) /
                    (this.SurfaceLineTopPoint.X - this.SurfaceLineBottomPoint.X));
            }
        }

        public double ComputedPermeability
        {
            get
            {
                return computedPermeability;
            }
            set
            {
                Standard.EventPublisher.DataEventPublisher.BeforeChange<BreachSoilLayer>(this, x => x.ComputedPermeability);
                computedPermeability = value;
                Standard.EventPublisher.DataEventPublisher.AfterChange<BreachSoilLayer>(this, x => x.ComputedPermeability);
            }
        }

        public bool Equilibrium { get; set; }

        public int Iterations { get; set; }

        public int CalculationPoints { get; set; }

        public double Vwal { get; set; }
    }
}
