/*
 * Holds the general flow-slide inputs as one editable object that reports its changes: water
 * level, water unit weight, the foreland flag, the state parameter, sand particle size,
 * influence-zone distance and the top and bottom revetment geometry. Most setters store through
 * DataEventPublisherHelper.SetAndNotify2, and some of them are also wrapped in
 * BeforeChange/AfterChange calls. The water level sits in a local field until a WaterBasin is
 * attached. From then on it is read from and written to that basin. IsVisible and IsEnabled report
 * true for every property.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Quarovan.Geotechnics;
using Quarovan.Standard;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using Quarovan.Standard.Units;
using Quarovan.Standard.Validation;

namespace Quarovan.FlowSlide.Data.CalculationParameters
{
    [XmlOldName("CalculationParametersRevetment")]
    public class CalculationParametersGeneral : IVisibleEnabled, IBottomRevetmentProperties, ITopRevetmentProperties
    {
        private double bottomRevetmentLength;
        private double distanceInfluenceZone;
        private bool isArtificialForeland;
        private double stateParameterPsi5m;
        /// <summary>
        /// Holds the water level only while no WaterBasin is attached, and is set to NaN once its
        /// value has been handed to a basin. It starts at 0, not NaN, so attaching the first basin
        /// copies 0 into it unless Waterlevel was set before.
        /// </summary>
        private double temporaryWaterLevelBackingField;
        private double topRevetmentLength;
        private double xStartBottomRevetment;
        private SandParticleSizeType sandParticleSizeType = SandParticleSizeType.MediumFineSand;
        private double waterUnitWeight = 9.81236;

        /// <summary>
        /// Sets the revetment geometry, psi and influence distance to zero and the foreland flag to
        /// false, and leaves the water level field at its default of 0.
        /// </summary>
        public CalculationParametersGeneral()
        {
            topRevetmentLength = 0;
            xStartBottomRevetment = 0;
            bottomRevetmentLength = 0;
            isArtificialForeland = false;

            waterUnitWeight = 9.81236;
            stateParameterPsi5m = 0.0000;
            distanceInfluenceZone = 0.0000;
        }

        /// <summary>
        /// Property for set/get of water level
        /// when a WaterBasin is used, set the WaterBasin
        /// </summary>
        [Unit(UnitType.Length)]
        [Format("F2")]
        public double Waterlevel
        {
            // Example: with no basin, setting 2.5 stores 2.5 in the field. Once a basin is
            // attached the getter returns the basin's level. If the basin is later set back to
            // null, the getter returns NaN, because the field was cleared on attach.
            get
            {
                if (WaterBasin == null)
                {
                    return temporaryWaterLevelBackingField;
                }
                return WaterBasin.WaterLevel;
            }
            set
            {
                // The notifications wrap both branches, so listeners see one change whether the
                // value went to the field or to the basin.
                this.BeforeChange(x => x.Waterlevel);
                if (WaterBasin == null)
                {
                    temporaryWaterLevelBackingField = value;
                }
                else
                {
                    WaterBasin.WaterLevel = value;
                }
                this.AfterChange(x => x.Waterlevel);
            }
        }

        /// <summary>
        /// The bounds here and on the other properties are attributes only; none of the setters in
        /// this class check or clamp the value they receive.
        /// </summary>
        [Unit(UnitType.SpecificWeight)]
        [Format("F2")]
        [Minimum(5)]
        [Maximum(15)]
        public double WaterUnitWeight
        {
            get
            {
                return waterUnitWeight;
            }
            set
            {
                this.BeforeChange(x => x.WaterUnitWeight);
                DataEventPublisherHelper.SetAndNotify2(this, out waterUnitWeight, value,
                                                       cpg => cpg.WaterUnitWeight);
                this.AfterChange(x => x.WaterUnitWeight);
            }
        }

        [Label("Is artificial foreland")]
        [Description("Is artificial and non-densifed sandy or silty foreland")]
        public bool IsArtificialForeland
        {
            get
            {
                return isArtificialForeland;
            }
            set
            {
                this.BeforeChange(x => x.IsArtificialForeland);
                isArtificialForeland = value;
                this.AfterChange(x => x.IsArtificialForeland);
            }
        }

        [Minimum(-10.0)]
        [Maximum(10.0)]
        [Format("F4")]
        [Unit(UnitType.Number)]
        public double StateParameterPsi5m
        {
            get
            {
                return stateParameterPsi5m;
            }
            set
            {
                // Stores and notifies in one call, without the separate BeforeChange/AfterChange
                // pair used by Waterlevel.
                DataEventPublisherHelper.SetAndNotify2(this, out stateParameterPsi5m, value,
                                                       cpg => cpg.StateParameterPsi5m);
            }
        }

        [Unit(UnitType.Number)]
        public SandParticleSizeType SandParticleSizeType
        {
            get
            {
                return sandParticleSizeType;
            }
            set
            {
                this.BeforeChange(x => x.SandParticleSizeType);
                DataEventPublisherHelper.SetAndNotify2(this, out sandParticleSizeType, value,
                                                       cpg => cpg.SandParticleSizeType);
                this.AfterChange(x => x.SandParticleSizeType);
            }
        }

        [Minimum(0)]
        [Maximum(10000)]
        [Format("F2")]
        [Unit(UnitType.Length)]
        public double DistanceInfluenceZone
        {
            get
            {
                return distanceInfluenceZone;
            }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out distanceInfluenceZone, value,
                                                       cpg => cpg.DistanceInfluenceZone);
            }
        }

        /// <summary>
        /// XmlIgnore keeps the basin out of XML serialization, while Waterlevel, which is not
        /// ignored, carries the water level.
        /// </summary>
        [XmlIgnore]
        public WaterBasin WaterBasin
        {
            get => waterBasin;
            set
            {
                this.BeforeChange(x => x.WaterBasin);
                waterBasin = value;
                // Only a non-NaN pending level is pushed into the new basin. Assigning a second
                // basin therefore keeps its own level, because the field is NaN by then. Assigning
                // null copies nothing back, so Waterlevel afterwards returns whatever the field
                // holds.
                if (waterBasin != null && !double.IsNaN(temporaryWaterLevelBackingField))
                {
                    waterBasin.WaterLevel = temporaryWaterLevelBackingField;
                    temporaryWaterLevelBackingField = double.NaN;
                }
                this.AfterChange(x => x.WaterBasin);
            }
        }

        private WaterBasin waterBasin;

        /// <summary>
        /// Unlike the two lengths below, which are limited to 0..10000, this start position may be
        /// negative.
        /// </summary>
        [Format("F2")]
        [Unit(UnitType.Length)]
        [Minimum(-10000)]
        [Maximum(10000)]
        public double XStartBottomRevetment
        {
            get
            {
                return xStartBottomRevetment;
            }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out xStartBottomRevetment, value,
                                                       cpg => cpg.XStartBottomRevetment);
            }
        }

        [Unit(UnitType.Length)]
        [Maximum(10000)]
        [Minimum(0)]
        [Format("F2")]
        public double BottomRevetmentLength
        {
            get
            {
                return bottomRevetmentLength;
            }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out bottomRevetmentLength, value,
                                                       cpg => cpg.BottomRevetmentLength);
            }
        }

        [Maximum(10000)]
        [Minimum(0)]
        [Format("F2")]
        [Unit(UnitType.Length)]
        public double TopRevetmentLength
        {
            get
            {
                return topRevetmentLength;
            }
            set
            {
                DataEventPublisherHelper.SetAndNotify2(this, out topRevetmentLength, value,
                                                       cpg => cpg.TopRevetmentLength);
            }
        }

        /// <summary>
        /// Uses the same string as the XmlOldName attribute as the translation key, not the current
        /// class name.
        /// </summary>
        public override string ToString()
        {
            return TranslateHelper.Translate(this, "CalculationParametersRevetment");
        }

        /// <summary>
        /// Indicates whether the specified property is visible.
        /// </summary>
        /// <param name="property">The property name to be checked.</param>
        /// <returns>
        /// Is the property visible? True, or false if not.
        /// </returns>
        public bool IsVisible(string property)
        {
            // The property name is ignored, and no visibility callback is injected into this
            // class.
            return true;
        }

        /// <summary>
        /// Indicates whether the specified property is enabled.
        /// </summary>
        /// <param name="property">The property name to be checked.</param>
        /// <returns>
        /// Is the property enabled? True, or false if not.
        /// </returns>
        public bool IsEnabled(string property)
        {
            return true;
        }
    }
}
