/*
 * Holds one breach record as plain get/set properties over private fields, with no computation or
 * validation: each setter stores the value as given and each getter returns it. The attributes set
 * how each property is shown. Only Id and CritHeight stay browsable, in order 0 and 1, while the
 * rest carry units and an F3 format but are hidden. Name is the one derived value, and it is read
 * through the attached BreachSoilLayer.
 */
using Quarovan.Standard.Attributes;
using Quarovan.Standard.Units;
using System.ComponentModel;
using Quarovan.Geotechnics;


namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// No constructor is declared, so every numeric field starts at zero until a caller sets it.
    /// </summary>
    public class HMBreachInfo
    {

        private double b;
        private BreachSoilLayer breachSoillayer;
        private double c;
        private double critHeight;
        private double fr;
        private double h;
        private int id;
        private int layer;
        private double q;
        private double sz;
        private double u;
        private double ventr;
        private double veros;
        private double vsed;
        private double x;
        private double z;
        private double zw;


        /// <summary>
        /// Listed first by PropertyOrder 0; the setter takes any int, and nothing here checks for
        /// duplicates.
        /// </summary>
        [Description("Id")]
        [PropertyOrder(0)]
        [Label("Id")]
        [Unit(UnitType.Unitless)]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }


        /// <summary>
        /// Hidden from display; this reference is the only source for Name.
        /// </summary>
        [Browsable(false)]
        public BreachSoilLayer BreachSoilLayer
        {
            get { return this.breachSoillayer; }
            set { this.breachSoillayer = value; }
        }



        /// <summary>
        /// Read-only and computed on every read, so it follows whatever soil the current layer
        /// holds. It has no backing field, and reading it needs BreachSoilLayer and its Soil to be
        /// assigned first.
        /// </summary>
        [Description("Name")]
        [Browsable(false)]
        [Label("Name")]
        public string Name
        {
            get { return breachSoillayer.Soil.Name; }
        }

        /// <summary>
        /// Stored apart from BreachSoilLayer; nothing here keeps this number in step with the layer
        /// object.
        /// </summary>
        [Description("LayerId")]
        [Unit(UnitType.Unitless)]
        [Label("LayerId")]
        [Browsable(false)]
        public int Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        /// <summary>
        /// X, Z, ZW, H and B are shown in metres to three decimals, so 1.23456 displays as 1.235
        /// under F3, while the stored double keeps full precision.
        /// </summary>
        [Description("X")]
        [Format("F3")]
        [Unit(UnitType.m)]
        [Label("X")]
        [Browsable(false)]
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        [Description("Z")]
        [Format("F3")]
        [Unit(UnitType.m)]
        [Label("Z")]
        [Browsable(false)]
        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        [Description("ZW")]
        [Format("F3")]
        [Unit(UnitType.m)]
        [Label("ZW")]
        [Browsable(false)]
        public double ZW
        {
            get { return zw; }
            set { zw = value; }
        }

        [Description("H")]
        [Format("F3")]
        [Unit(UnitType.m)]
        [Label("H")]
        [Browsable(false)]
        public double H
        {
            get { return h; }
            set { h = value; }
        }

        /// <summary>
        /// U, Veros, VSed and VEntr are tagged kPa; the tag only labels the value, and nothing here
        /// converts it.
        /// </summary>
        [Description("U")]
        [Format("F3")]
        [Unit(UnitType.kPa)]
        [Label("U")]
        [Browsable(false)]
        public double U
        {
            get { return u; }
            set { u = value; }
        }

        [Description("C")]
        [Format("F3")]
        [Unit(UnitType.Unitless)]
        [Label("C")]
        [Browsable(false)]
        public double C
        {
            get { return c; }
            set { c = value; }
        }

        [Description("Fr")]
        [Format("F3")]
        [Unit(UnitType.Unitless)]
        [Label("Fr")]
        [Browsable(false)]
        public double Fr
        {
            get { return fr; }
            set { fr = value; }
        }

        [Description("Veros")]
        [Format("F3")]
        [Unit(UnitType.kPa)]
        [Label("Veros")]
        [Browsable(false)]
        public double Veros
        {
            get { return veros; }
            set { veros = value; }
        }

        /// <summary>
        /// Q and SZ carry per-hour rate units, and their setters take negative or NaN values
        /// unchanged.
        /// </summary>
        [Description("Q")]
        [Format("F3")]
        [Unit(UnitType.m3PerhPerm)]
        [Label("Q")]
        [Browsable(false)]
        public double Q
        {
            get { return q; }
            set { q = value; }
        }

        [Description("sZToe")]
        [Format("F3")]
        [Unit(UnitType.mPerh)]
        [Label("sZToe")]
        [Browsable(false)]
        public double SZ
        {
            get { return sz; }
            set { sz = value; }
        }

        [Description("VSed")]
        [Format("F3")]
        [Unit(UnitType.kPa)]
        [Label("VSed")]
        [Browsable(false)]
        public double VSed
        {
            get { return vsed; }
            set { vsed = value; }
        }

        [Description("VEntr")]
        [Format("F3")]
        [Unit(UnitType.kPa)]
        [Label("VEntr")]
        [Browsable(false)]
        public double VEntr
        {
            get { return ventr; }
            set { ventr = value; }
        }

         [Description("B")]
        [Format("F3")]
        [Unit(UnitType.m)]
        [Label("B")]
        [Browsable(false)]
        public double B
        {
            get { return b; }
            set { b = value; }
        }

         /// <summary>
         /// The only browsable property besides Id, shown second by PropertyOrder 1, tagged
         /// unitless and shown to three decimals.
         /// </summary>
         [Description("CritHeight")]
         [Format("F3")]
         [Unit(UnitType.Unitless)]
         [Label("CritHeight")]
         [PropertyOrder(1)]
         public double CritHeight
         {
             get { return critHeight; }
             set { critHeight = value; }
         }

    }
}
