/*
 * Holds the settings for a breach or flow-slide calculation as one object that can be edited,
 * serialized to XML and observed. Most values are forwarded to and from a private
 * HMBreachConstants instance, while friction angle, water temperature, the waterline search range
 * and velocity live in local fields. Setters that change a value wrap the assignment in
 * DataEventPublisher.BeforeChange and AfterChange, so listeners see both the old and new state. Na
 * depends on Model: its getter and setter act on the stored value only while Model is
 * Computation.Breach, so Model has to be set before Na.
 */
namespace Quarovan.FlowSlide.Data.CalculationParameters
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Quarovan.Geotechnics;
    using Quarovan.Mathematics;
    using Quarovan.Standard;
    using Quarovan.Standard.Attributes;
    using Quarovan.Standard.EventPublisher;
    using Quarovan.Standard.Units;
    using Quarovan.Standard.Validation;

    public partial class CalculationParametersHMBreach : IVisibleEnabled
    {
        /// <summary>
        /// Kept in this class rather than in the constants object, unlike the densities, so
        /// changing it leaves hmBreachConstants untouched.
        /// </summary>
        private double frictionAngle;
        private double waterTemp;
        /// <summary>
        /// Readonly, so the reference is never swapped and every forwarding property reads and
        /// writes the same instance; values not set through this class keep whatever
        /// HMBreachConstants starts with.
        /// </summary>
        private readonly HMBreachConstants hmBreachConstants = new HMBreachConstants();
        /// <summary>
        /// The waterline initialization search range (minimum, maximum and step) and the expected
        /// level, all set by the constructor and changed only through their properties.
        /// </summary>
        private double minInitializationHeight;
        private double maxInitializationHeight;
        private double interval;
        private double hExpected;
        /// <summary>
        /// Written only through Velocity, whose setter raises events on every assignment.
        /// </summary>
        private double velocity;

        /// <summary>
        /// Create new instance of HMBreachcalculationParameters
        /// </summary>
        public CalculationParametersHMBreach()
        {
            // Defaults go through the property setters, so each one that differs from the field's
            // zero raises change events during construction; a span of 2.5 - 0.1 = 2.4 with a step
            // of 0.1 gives 24 intervals.
            MinInitializationHeight = 0.1;
            MaxInitializationHeight = 2.5;
            Interval = 0.1;
            // HExpected already starts at 0, so this assignment matches the field and raises no
            // events.
            HExpected = 0;
            // An empty array rather than null, so code reading FitParams on a new instance can
            // take its Length without a null check.
            FitParams = new double[0];
            // 15 lies inside the declared Minimum(0.0) and Maximum(30) of WaterTemp.
            WaterTemp = 15;
        }

        /// <summary>
        /// Friction angle of dyke
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("Friction angle"), Description("Slope angle of repose"),Browsable(false), Format("F1"), ReadOnly(true)]
        [Unit(UnitType.Angle)]
        public double FrictionAngle
        {
            get
            {
                return frictionAngle;
            }
            set
            {
                // Skips both events when the value is unchanged; the comparison is exact, so 30.0
                // against 30.0000001 still counts as a change, and assigning NaN always raises
                // events because NaN never equals itself.
                if (value != frictionAngle)
                {
                    // Raised before the field is written so listeners can still read the old
                    // value; the lambda names the property that is changing.
                    DataEventPublisher.BeforeChange(this, c => c.FrictionAngle);
                    frictionAngle = value;
                    DataEventPublisher.AfterChange(this, c => c.FrictionAngle);
                }
            }
        }


        /// <summary>
        /// Density of water in g/cm^3, equal to Gamma_water * 1000 / g
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("rhoWater"), Description("Density of water in kg/m3, equal to Gamma_water * 1000 / g"), Browsable(false), Format("F1")]
        [Unit(UnitType.DensityGPerCC)]
        public double RhoWater
        {
            get
            {
                // Reads straight from the shared constants object, so a value set there elsewhere
                // shows up here with no event.
                return hmBreachConstants.rhoWater;
            }
            set
            {
                // Same guard as the other setters: only a real change to the constants object
                // reaches the events.
                if (value != hmBreachConstants.rhoWater)
                {
                    DataEventPublisher.BeforeChange(this, c => c.RhoWater);
                    // Writes into the shared constants object, so the new density is what any code
                    // holding hmBreachConstants sees next.
                    hmBreachConstants.rhoWater = value;
                    DataEventPublisher.AfterChange(this, c => c.RhoWater);
                }
            }
        }

        /// <summary>
        /// Density of the sand grains in g/cm^3, equal to Gamma_korrel * 1000 / g
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("Density of the sand grains in kg/m3, equal to Gamma_korrel * 1000 / g"), Browsable(false), Format("F2"), ReadOnly(true)]
        [Unit(UnitType.DensityGPerCC)]
        public double RhoSandGrains
        {
            get
            {
                return hmBreachConstants.rhoSandGrains;
            }
            set
            {
                if (value != hmBreachConstants.rhoSandGrains)
                {
                    DataEventPublisher.BeforeChange(this, c => c.RhoSandGrains);
                    // ReadOnly(true) marks it read-only for display, yet this setter still writes
                    // and raises events when called in code.
                    hmBreachConstants.rhoSandGrains = value;
                    DataEventPublisher.AfterChange(this, c => c.RhoSandGrains);
                }
            }
        }

        /// <summary>
        /// Water temperature 
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("temp"), Description("Water temperature"), Browsable(false), Format("F1")]
        [Unit(UnitType.TemperatureC), Minimum(0.0),Maximum(30)]
        public double WaterTemp
        {
            get
            {
                return waterTemp;
            }
            set
            {
                if (value != waterTemp)
                {
                    // The Minimum and Maximum attributes are not checked here; any double,
                    // including a value outside 0 to 30, is stored.
                    DataEventPublisher.BeforeChange(this, c => c.WaterTemp);
                    waterTemp = value;
                    DataEventPublisher.AfterChange(this, c => c.WaterTemp);
                }
            }
        }

        /// <summary>
        /// Darcy-Weisbach bed friction coefficient 
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("f0"), Description("Darcy-Weisbach bed friction coefficient"), Browsable(false), Format("F3")]
        [Unit(UnitType.Dimensionless)]
        public double f0
        {
            // Getter-only, so code cannot change f0 through this class; XmlSerializer writes only
            // read/write properties, so this and the other getter-only constants are not stored.
            get
            {
                return hmBreachConstants.f0;
            }
        }

        /// <summary>
        /// Ratio of bed to internal friction 
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("fki"), Description("Ratio of bed to internal friction"), Browsable(false), Format("F3")]
        [Unit(UnitType.Dimensionless)]
        public double fki
        {
            get
            {
                // Forwards the constants object's fki unchanged.
                return hmBreachConstants.fki;
            }
        }

        /// <summary>
        /// Constant in entrainment model
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("rk3"), Description("Constant in entrainment model"), Browsable(false), Format("F4")]
        [Unit(UnitType.Dimensionless)]
        public double rk3
        {
            get
            {
                return hmBreachConstants.rk3;
            }
        }

        /// <summary>
        /// Gravity acceleration
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("g"), Description("Gravity acceleration"), Browsable(false), Format("F5")]
        [Unit(UnitType.Acceleration)]
        public double g
        {
            get
            {
                // Forwards the constants object's g unchanged.
                return hmBreachConstants.g;
            }
        }

        /// <summary>
        /// Aeros
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("Aeros"), Description("Aeros"), Browsable(false), Format("F3")]
        [Unit(UnitType.Dimensionless)]
        public double Aeros
        {
            get
            {
                return hmBreachConstants.Aeros;
            }
        }

        /// <summary>
        /// Beros
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("Beros"), Description("Beros"), Browsable(false), Format("F3")]
        [Unit(UnitType.Dimensionless)]
        public double Beros
        {
            get
            {
                return hmBreachConstants.Beros;
            }
        }

        /// <summary>
        /// NumberOfIntervals 
        /// </summary>
        [XmlAttribute]
        [Category("Numerical constants")]
        public int Na
        {
            get
            {
                // Outside the Breach model the count reads as 1 no matter what is stored; the
                // stored na is kept and appears again once Model is switched back to Breach.
                if (Model != Computation.Breach)
                {
                    // Example: with na stored as 50 and Model set to anything but Breach, Na
                    // returns 1.
                    return 1;
                }
                else
                {
                    return hmBreachConstants.na;
                }
            }
            set
            {
                // Outside Breach the assignment is dropped with no events, so restoring Na before
                // Model loses the value.
                if (Model == Computation.Breach)
                {
                    // Unlike the other setters there is no equality check, so assigning the
                    // current value under Breach still raises both events.
                    DataEventPublisher.BeforeChange(this, c => c.Na);
                    hmBreachConstants.na = value;
                    DataEventPublisher.AfterChange(this, c => c.Na);
                }
            }
        }

        /// <summary>
        /// If true, the value of alfa0 is ignored and is instead set to 1.5 * Math.Atan(RhoSedim*(n_p) * Concentration / (RhoWater * (1.0 - n_p)). 
        /// If false, alfa0 keeps its value 
        /// </summary>
        [XmlAttribute]
        [Category("Numerical constants")]
        public bool AlfaReset
        {
            get
            {
                // Forwards alfa_reset; what it triggers in the calculation is up to the code
                // reading hmBreachConstants.
                return hmBreachConstants.alfa_reset;
            }
            set
            {
                if (value != hmBreachConstants.alfa_reset)
                {
                    // Only a changed flag raises events, since the bool comparison above filters
                    // out repeats.
                    DataEventPublisher.BeforeChange(this, c => c.AlfaReset);
                    hmBreachConstants.alfa_reset = value;
                    DataEventPublisher.AfterChange(this, c => c.AlfaReset);
                }
            }
        }

        /// <summary>
        /// Initial value of turbulence correction coefficient, when alfa0 handled as a constant. Expectation = 1
        /// </summary>
        [XmlAttribute]
        [Category("Numerical constants")]
        public double Alfa0Deg
        {
            get
            {
                // Forwards alfa0 as stored, with no conversion applied here.
                return hmBreachConstants.alfa0;
            }
            set
            {
                if (value != hmBreachConstants.alfa0)
                {
                    DataEventPublisher.BeforeChange(this, c => c.Alfa0Deg);
                    hmBreachConstants.alfa0 = value;
                    DataEventPublisher.AfterChange(this, c => c.Alfa0Deg);
                }
            }
        }

        /// <summary>
        /// Porosity increase during dilatancy
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("dn"), Description("Porosity increase during dilatancy"), Browsable(false)]
        [Unit(UnitType.Dimensionless), Format("F3")]
        public double dn
        {
            get
            {
                // Getter-only, so it reads the constants object each time and cannot be set here.
                return hmBreachConstants.dn;
            }
        }

        /// <summary>
        /// Hydraulic gradient 
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("i"), Description("Hydraulic gradient"), Browsable(false)]
        [Unit(UnitType.Dimensionless), Format("F2")]
        public double HydroGradient {
            get
            {
                // Exposes the constants field i under a longer name.
                return hmBreachConstants.i;
            }
        }

        /// <summary>
        /// Not used in calculation, set to dummy
        /// </summary>
        [XmlAttribute]
        [Category("Computational constants"), Label("a_1_n_0")]
        [Unit(UnitType.Dimensionless), Format("F1")]
        [Browsable(false)]
        public double A1N0
        {
            get
            {
                // Getter-only and forwarded from the constants object like the other fixed values.
                return hmBreachConstants.a_1_n0;
            }
        }

        /// <summary>
        /// Sand Transport Model
        /// </summary>
        [XmlAttribute]
        [Category("Model"), Label("Erosion formula"), Browsable(false)]
        public Formulation ErosionFormula
        {
            get
            {
                // Forwards the erosion formula held in the constants object.
                return hmBreachConstants.ErosionFormula;
            }
            set
            {
                if (value != hmBreachConstants.ErosionFormula)
                {
                    DataEventPublisher.BeforeChange(this, c => c.ErosionFormula);
                    hmBreachConstants.ErosionFormula = value;
                    DataEventPublisher.AfterChange(this, c => c.ErosionFormula);
                }
            }
        }

        /// <summary>
        /// Model
        /// </summary>
        [XmlAttribute]
        [Category("Model"), Label("Model"), Browsable(false)]
        public Computation Model
        {
            get
            {
                // Changing Model also changes what Na returns, but only Model's events are raised,
                // not Na's.
                return hmBreachConstants.Model;
            }
            set
            {
                if (value != hmBreachConstants.Model)
                {
                    // Listeners told about Model should read Na again, since its value can switch
                    // between 1 and the stored count.
                    DataEventPublisher.BeforeChange(this, c => c.Model);
                    hmBreachConstants.Model = value;
                    DataEventPublisher.AfterChange(this, c => c.Model);
                }
            }
        }

        /// <summary>
        /// Flow width model
        /// </summary>
        [XmlAttribute]
        [Category("FlowWidth"), Label("Flowwidth type"), Browsable(false)]
        public BModel FlowWidthType
        {
            get
            {
                // Forwards the flow width model held in the constants object.
                return hmBreachConstants.FlowWidthType;
            }
            set
            {
                if (value != hmBreachConstants.FlowWidthType)
                {
                    DataEventPublisher.BeforeChange(this, c => c.FlowWidthType);
                    hmBreachConstants.FlowWidthType = value;
                    DataEventPublisher.AfterChange(this, c => c.FlowWidthType);
                }
            }
        }

        /// <summary>
        /// Initial flow width
        /// </summary>
        [XmlAttribute]
        [Category("FlowWidth"), Browsable(false)]
        public double InitialFlowWidth
        {

            get
            {
                // Forwards the initial flow width with no range check.
                return hmBreachConstants.InitialFlowWidth;
            }
            set
            {
                if (value != hmBreachConstants.InitialFlowWidth)
                {
                    DataEventPublisher.BeforeChange(this, c => c.InitialFlowWidth);
                    hmBreachConstants.InitialFlowWidth = value;
                    DataEventPublisher.AfterChange(this, c => c.InitialFlowWidth);
                }
            }
        }

        /// <summary>
        /// FitType
        /// </summary>
        [XmlAttribute]
        [Category("FlowWidth"), Label("Flowwidth fit type"), Browsable(false)]
        public FitType FlowWidthFitType
        {
            get
            {
                // Forwards the fit type chosen for the flow width.
                return hmBreachConstants.FlowWidthFitType;
            }
            set
            {
                if (value != hmBreachConstants.FlowWidthFitType)
                {
                    DataEventPublisher.BeforeChange(this, c => c.FlowWidthFitType);
                    hmBreachConstants.FlowWidthFitType = value;
                    DataEventPublisher.AfterChange(this, c => c.FlowWidthFitType);
                }
            }
        }

        /// <summary>
        /// Number of iterations for the flow width fit
        /// </summary>
        [XmlAttribute]
        [Category("FlowWidth")]
        public int FlowWidthFitIterations
        {
            get
            {
                // Forwards the iteration count; no lower bound is checked, so zero or a negative
                // number is stored as given.
                return hmBreachConstants.FlowWidthFitIterations;
            }
            set
            {
                if (value != hmBreachConstants.FlowWidthFitIterations)
                {
                    DataEventPublisher.BeforeChange(this, c => c.FlowWidthFitIterations);
                    hmBreachConstants.FlowWidthFitIterations = value;
                    DataEventPublisher.AfterChange(this, c => c.FlowWidthFitIterations);
                }
            }
        }

        /// <summary>
        /// Velocity 
        /// </summary>
        [XmlAttribute]
        [Label("Velocity"), Browsable(false)]
        [Unit(UnitType.Velocity), Format("F7"), ReadOnly(true)]
        public double Velocity
        {
            // Reads the local field, not the constants object.
            get { return velocity; }
            set
            {
                // No equality check, so every assignment, even one that repeats the current value,
                // raises both events.
                DataEventPublisher.BeforeChange(this, c => c.Velocity);
                velocity = value;
                DataEventPublisher.AfterChange(this, c => c.Velocity);

            }
        }

        /// <summary>
        /// Froude (not yet used) 
        /// </summary>
        [XmlAttribute]
        [Label("Froude"), Browsable(false)]
        [Unit(UnitType.Dimensionless), Format("F1")]
        public double Froude
        {
            get
            {
                // Fixed at 2.0 with no setter and no backing field.
                return 2.0;
            }
        }

        /// <summary>
        /// Concentration (not yet used)
        /// </summary>
        [XmlAttribute]
        [Browsable(false)]
        [Minimum(0),Maximum(1)]
        [Unit(UnitType.Fraction), Format("F2")]
        public double Concentration
        {
            // Fixed at 0.12, inside its declared Minimum(0) and Maximum(1); there is no setter.
            get { return 0.12; }
        }

        /// <summary>
        /// Fit parameters
        /// </summary>
        [XmlAttribute, Browsable(false)]
        public double[] FitParams { get; set; }

        /// <summary>
        /// Minimum initialization level of the waterline
        /// </summary>
        [XmlAttribute, Unit(UnitType.Length), Browsable(false)]
        [Format("F2")]
        [Minimum(0.1), Maximum(5)]
        public double MinInitializationHeight
        {
            get
            {
                return minInitializationHeight;
            }
            set
            {
                // Neither the Minimum and Maximum attributes nor MaxInitializationHeight are
                // checked here, so a minimum above the maximum is stored as given.
                if (value != minInitializationHeight)
                {
                    // The lambda parameter is named dlg here, but it names the property for the
                    // publisher just as c does in the other setters.
                    DataEventPublisher.BeforeChange(this, dlg => dlg.MinInitializationHeight);
                    minInitializationHeight = value;
                    DataEventPublisher.AfterChange(this, dlg => dlg.MinInitializationHeight);
                }
            }
        }

        /// <summary>
        /// Maximum initialization level of the waterline
        /// </summary>
        [XmlAttribute, Unit(UnitType.Length), Browsable(false)]
        [Format("F2")]
        [Minimum(0.1),Maximum(5)]
        public double MaxInitializationHeight
        {
            get
            {
                return maxInitializationHeight;
            }
            set
            {
                // Not compared with the minimum, so the order of the pair is not enforced in this
                // class.
                if (value != maxInitializationHeight)
                {
                    DataEventPublisher.BeforeChange(this, dlg => dlg.MaxInitializationHeight);
                    maxInitializationHeight = value;
                    DataEventPublisher.AfterChange(this, dlg => dlg.MaxInitializationHeight);
                }
            }
        }

        /// <summary>
        /// Interval for finding initialization level of the waterline in case there are multiple levels within range [minInitializationLevel | maxInitializationLevel]
        /// </summary>
        [XmlAttribute, Unit(UnitType.Length), Browsable(false)]
        [Format("F2")]
        [Minimum(0.01), Maximum(1)]
        public double Interval
        {
            get
            {
                return interval;
            }
            set
            {
                // Stored as given; a zero or negative step is not rejected here even though
                // Minimum(0.01) is declared.
                if (value != interval)
                {
                    DataEventPublisher.BeforeChange(this, dlg => dlg.Interval);
                    interval = value;
                    DataEventPublisher.AfterChange(this, dlg => dlg.Interval);
                }
            }
        }

        /// <summary>
        /// Expected value of the final waterline initial level, used to find the most recent waterline initial level in case there are multiple levels within the range
        /// [minInitializationLevel | maxInitializationLevel]
        /// </summary>
        [XmlAttribute, Unit(UnitType.Length), Browsable(false)]
        [Format("F2")]
        public double HExpected
        {
            get
            {
                return hExpected;
            }
            set
            {
                // Only the value is stored; no check ties it to the minimum and maximum search
                // levels.
                if (value != hExpected)
                {
                    DataEventPublisher.BeforeChange(this, dlg => dlg.HExpected);
                    hExpected = value;
                    DataEventPublisher.AfterChange(this, dlg => dlg.HExpected);
                }
            }
        }

        /// <summary>
        /// Ratio for sand transport (fixed value)
        /// </summary>
        [XmlAttribute, Unit(UnitType.Dimensionless)]
        [Format("F0"), Browsable(false)]
        public double RatioSandTransport
        {
            get
            {
                // A fresh local set to 10 on each call; there is no setter, so the ratio cannot be
                // changed through this class.
                double ratioSandTransport = 10;
                return ratioSandTransport;
            }
        }
            
    }
}
