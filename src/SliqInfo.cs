/*
 * Holds one grid point as a GeometryPoint, carrying integer grid indices, raster coordinates and
 * stability values and flags. The class only stores these values and computes none of them.
 */
using System;
using System.ComponentModel;
using Quarovan.Geometry;
using Quarovan.Standard.Attributes;

namespace Quarovan.FlowSlide.Data
{
    [XmlNoKeyAttribute]
    public class SliqInfo : GeometryPoint
    {
        private string debugInfo = "";

        public SliqInfo()
        {
            // Every new point starts at 0.8, so a point marked Instable shows 0.800 until another
            // value is set.
            Tgalfinsta = 0.8;
        }

        #region Properties

        [Format("F3")]
        public Int32 XIndex { get; set; }
        [Format("F3")]
        public Int32 YIndex { get; set; }
        [Format("F3")]
        public double XRas { get; set; }
        [Format("F3")]
        public double YRas { get; set; }
        [Browsable(false)]
        public bool Imaginary { get; set; }
        public bool Instable { get; set; }
        public bool CalcStabilitySum { get; set; }
        [Format("F3")]
        [Browsable(false)]
        public double Tgalfinsta { get; set; }
        [Format("F3")]
        public double Tgalpinsta { get; set; }
        [Format("F3")]
        public double Koinsta { get; set; }
        [Format("F3")]
        public double Pinsta { get; set; }
        [Format("F3")]
        public double Qinsta { get; set; }
        [Format("F3")]
        public double Alfafit { get; set; }
        [Format("F3")]
        public double Labinsta { get; set; }
        [Browsable(false)]
        public bool IsSurroundedByInstablePoints { get; set; }

        [Browsable(false)]
        public string DebugInfo
        {
            get { return debugInfo; }
            set { debugInfo = value; }
        }

        #endregion

        public override bool IsEnabled(string property)
        {
            // Reports every property name as not enabled, whatever is passed in.
            return false;
        }

        public override string ToString()
        {
            // Stable points render as an empty string, while an unstable point with Tgalfinsta
            // 1.25 renders as 1.250.
            if (!Instable)
                return "";
            return Tgalfinsta.ToString("F3");
        }
    }
}
