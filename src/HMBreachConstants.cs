/*
 * Holds the physical and numerical settings of the numerical model together with their defaults,
 * one property per value. The Category and Description attributes group and explain each value in
 * a property grid. XmlAttribute makes every property serialize as an attribute named after the
 * property. Values are read and written without range checks and without change notification, so
 * an edit reaches the model unchanged and is seen only by code that reads the property afterwards.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Quarovan.Mathematics;
using Quarovan.Standard;

namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// Various constants to be used in the numerical ht-model while no established theory or formula is available.
    /// </summary>
    public class HMBreachConstants
    {
        /// <summary>
        /// These initialisers are the values a new instance starts with. XmlSerializer creates the
        /// object first and then overwrites only the attributes found in the XML, so a missing
        /// attribute keeps its value from here.
        /// </summary>
        private double _a_1_n0 = 1d;
        private double _aeros = 0.012;
        private double _HydroGradient = 0; //hydr gradient
        /// <summary>
        /// Start value in degrees for the slope angle iteration, well above the 32-degree stable
        /// angle held in _phi.
        /// </summary>
        private double _alfa0 = 75; //sand slope initial value
        /// <summary>
        /// Has no initialiser, so a new instance starts with false.
        /// </summary>
        private bool _alfa_reset;
        private double _beros = 1.3;
        private Computation _computation = Computation.Turb;
        private double _d50d15 = 1.75;
        private double _dn = 0.04;
        private Formulation _erosieFormulering = Formulation.Variant2;
        private double _f0 = 0.1;
        private double _fki = 0.333;
        private int _flowFitIt = 1000;
        private FitType _flowWidthFitType = FitType.Nelder_Mead;
        private BModel _flowWidthType = BModel.Constant;
        private double _g = 9.81236; //gravity
        private int _na = 15;
        private double _phi = 32d; //structure (stable) angle of sand
        private double _rhoSandGrains = 2650d; //sand grain
        private double _rhoWater = 1000d;
        private double _rk3 = 0.0015;
        private double _temp = 15d; //temperature of water;
        /// <summary>
        /// Start value of the flow width; unlike the other settings, its property carries no
        /// Description.
        /// </summary>
        private double initFlowWidth = 1d;

        /// <summary>
        /// The public parameterless constructor lets XmlSerializer create instances; it sets
        /// nothing beyond the field initialisers.
        /// </summary>
        public HMBreachConstants()
        {
        }

        /// <summary>
        /// Property names, including single letters such as g and i, become the XML attribute
        /// names, so renaming a property changes the file format.
        /// </summary>
        [Category("Physical constants")]
        [Description("Gravity acceleration (m/s2) default 9.81 m/s2")]
        [XmlAttribute]
        public double g
        {
            get { return _g; }
            set { _g = value; }
        }

        /// <summary>
        /// The value is in degrees, and alfa0 uses the same unit.
        /// </summary>
        [Category("Physical constants")]
        [Description("Sand slope angle of repose (o) default 32o")]
        [XmlAttribute]
        public double phi
        {
            get { return _phi; }
            set { _phi = value; }
        }

        [Category("Physical constants")]
        [Description("Density of water (kg/m3) default 1000 kg/m3")]
        [XmlAttribute]
        public double rhoWater
        {
            get { return _rhoWater; }
            set { _rhoWater = value; }
        }

        [Category("Physical constants")]
        [Description("Density of sand grains (kg/m3) default 2650 kg/m3")]
        [XmlAttribute]
        public double rhoSandGrains
        {
            get { return _rhoSandGrains; }
            set { _rhoSandGrains = value; }
        }

        [Description("Water temperature  (oC) default 15 oC")]
        [Category("Physical constants")]
        [XmlAttribute]
        public double temp
        {
            get { return _temp; }
            set { _temp = value; }
        }

        [Category("Physical constants")]
        [Description("Darcy-Weisbach bed friction coefficient (-) default 0.05 ")]
        [XmlAttribute]
        public double f0
        {
            get { return _f0; }
            set { _f0 = value; }
        }

        [Category("Physical constants")]
        [Description("Ratio of bed to internal friction (-) default 0.333")]
        [XmlAttribute]
        public double fki
        {
            get { return _fki; }
            set { _fki = value; }
        }

        [Category("Physical constants")]
        [Description("Constant in entrainment model (-) default 0.0015")]
        [XmlAttribute]
        public double rk3
        {
            get { return _rk3; }
            set { _rk3 = value; }
        }

        [Category("Physical constants")]
        [Description("Constant in erosion model (-) default 0.018")]
        [XmlAttribute]
        public double Aeros
        {
            get { return _aeros; }
            set { _aeros = value; }
        }

        [Category("Physical constants")]
        [Description("Constant in erosion model (-) default 1.3")]
        [XmlAttribute]
        public double Beros
        {
            get { return _beros; }
            set { _beros = value; }
        }

        [Category("Numerical constants")]
        [Description("Number of slope angle iterations per layer (-) default 15")]
        [XmlAttribute]
        public int na
        {
            get { return _na; }
            set { _na = value; }
        }

        [Category("Numerical constants")]
        [Description("Whether or net reset of slope angle alfa during iteration (-) default yes")]
        [XmlAttribute]
        public bool alfa_reset
        {
            get { return _alfa_reset; }
            set { _alfa_reset = value; }
        }

        [Category("Numerical constants")]
        [Description("Start value of slope angle iteration (o) default 75 o")]
        [XmlAttribute]
        public double alfa0
        {
            get { return _alfa0; }
            set { _alfa0 = value; }
        }

        [Category("Physical constants")]
        [Description("Ratio of mean to fine sand grain size (-) default 1.75")]
        [XmlAttribute]
        public double d50d15
        {
            get { return _d50d15; }
            set { _d50d15 = value; }
        }

        [Category("Physical constants")]
        [Description("Porosity increase during dilatancy (-) default 4% (0.04)")]
        [XmlAttribute]
        public double dn
        {
            get { return _dn; }
            set { _dn = value; }
        }

        [Category("Physical constants")]
        [Description("Constant in erosion model (-) default 1")]
        [XmlAttribute]
        public double a_1_n0
        {
            get { return _a_1_n0; }
            set { _a_1_n0 = value; }
        }

        /// <summary>
        /// Exposed under the name i, so it is written to XML as attribute i even though the backing
        /// field is _HydroGradient.
        /// </summary>
        [Category("Physical constants")]
        [Description("Hydraulic gradient (-) default 0")]
        [XmlAttribute]
        public double i
        {
            get { return _HydroGradient; }
            set { _HydroGradient = value; }
        }

        /// <summary>
        /// XmlSerializer writes enum properties by member name, so renaming a member of BModel,
        /// FitType, Formulation or Computation stops files written before the rename from loading.
        /// </summary>
        [Category("FlowWidth")]
        [Description("Choose type of flowwidth calculation")]
        [XmlAttribute]
        public BModel FlowWidthType
        {
            get { return _flowWidthType; }
            set { _flowWidthType = value; }
        }

        [Category("FlowWidth")]
        [Description("In case of b-fit as FlowWidth type, select the fit algorithm")]
        [XmlAttribute]
        public FitType FlowWidthFitType
        {
            get { return _flowWidthFitType; }
            set { _flowWidthFitType = value; }
        }

        /// <summary>
        /// This is an integer, so the XML must hold a whole number for this attribute to
        /// deserialize.
        /// </summary>
        [Category("FlowWidth")]
        [Description("Maximum number of iterations to converge to given flowWidth")]
        [XmlAttribute]
        public int FlowWidthFitIterations
        {
            get { return _flowFitIt; }
            set { _flowFitIt = value; }
        }

        /// <summary>
        /// Has no Description, so a property grid shows it without help text.
        /// </summary>
        [Category("FlowWidth")]
        [XmlAttribute]
        public double InitialFlowWidth
        {
            get { return initFlowWidth; }
            set { initFlowWidth = value; }
        }

        [Category("Model")]
        [Description("Erosion formula variant 1/2 default 1")]
        [XmlAttribute]
        public Formulation ErosionFormula
        {
            get { return _erosieFormulering; }
            set { _erosieFormulering = value; }
        }

        [Category("Model")]
        [Description("Breach/Turb default Turb")]
        [XmlAttribute]
        public Computation Model
        {
            get { return _computation; }
            set { _computation = value; }
        }
    }
}
