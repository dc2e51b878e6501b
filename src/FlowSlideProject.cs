/*
 * Holds one flow-slide project's input model (soils, surface line, 1D soil profile and calculation
 * parameters), together with the results of each calculation kind and their rendered images, and
 * keeps the objects that depend on each other wired together. The surface line is shared by
 * reference with the combined soil/surface profile, the water basin and both revetments, so
 * replacing it through SurfaceLine2 re-points all of them and rebuilds the revetments. The four
 * enabled flags are views on one flags value in the calculation parameters, which
 * UpdateUseFlowSlideCalculation rewrites as a whole. Most setters wrap their change in
 * DataEventPublisher BeforeChange/AfterChange calls so that listeners, including the revetments,
 * can react.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.FlowSlide.Data.Results;
using Quarovan.FlowSlide.Data.Validation;
using Quarovan.Geotechnics;
using Quarovan.Geotechnics.Converter;
using Quarovan.Geotechnics.GeotechnicalGeometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Logging;
using Quarovan.Standard.Project;
using Quarovan.Standard.Reflection;
using Quarovan.Standard.Validation;
using System.Drawing;
using System.Xml.Serialization;
using Quarovan.Standard;

namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// Answers domain, visibility and enabled queries per property name through IDomain and
    /// IVisibleEnabled.
    /// </summary>
    public class FlowSlideProject : IDomain, IVisibleEnabled, IDisposable
    {
        /// <summary>
        /// Created once and never replaced; the constructor gives it a back-reference to this
        /// project.
        /// </summary>
        private readonly AllResults results = new AllResults();

        /// <summary>
        /// Combines soilProfile and surfaceLine; the SoilProfile and SurfaceLine2 setters keep its
        /// references in step with those fields.
        /// </summary>
        private readonly SoilSurfaceProfile soilSurfaceProfile = new SoilSurfaceProfile();

        /// <summary>
        /// Shares the project's surface line and is handed to the general calculation parameters
        /// each time FlowSlideCalculationParameters is set.
        /// </summary>
        private readonly WaterBasin waterBasin = new WaterBasin();

        /// <summary>
        /// Each image field is owned by this project: its property setter disposes the previous
        /// image before storing the new one.
        /// </summary>
        private Image bressingImage;

        private Image detailImage;
        /// <summary>
        /// Null until the constructor assigns it through its property; InitializeRevetments and the
        /// four enabled flags dereference it, so it must be set before they run.
        /// </summary>
        private FlowSlideCalculationParameters flowSlideCalculationParameters;

        private Image geometryImage;

        private Image globalImage;

        private Image hmBreachImage;

        /// <summary>
        /// Stored as given; the setter raises change events but does not derive the value from any
        /// result object.
        /// </summary>
        private double resultOverallFactor;

        /// <summary>
        /// Gets its IsVisibleInjection from the calculation parameters whenever either this object
        /// or the parameters are replaced.
        /// </summary>
        private ResultsHMBreach resultsHMBreach;

        private ResultsHMBreach resultsHMBreachFinal;

        private ResultsSliq2D resultsSliq2D;

        private Image sliq2DImage;

        private List<LogMessage> logMessages = new List<LogMessage>();

        private ResultsCur resultsCur = new ResultsCur();

        private ResultsDetailed resultsDetailed = new ResultsDetailed();

        private ResultsGlobal resultsGlobal = new ResultsGlobal();

        private ResultsProbabilistic resultsProbabilistic = new ResultsProbabilistic();

        private SoilProfile1D soilProfile = new SoilProfile1D();

        private SoilList soils = new SoilList();

        private SurfaceLine2 surfaceLine = new SurfaceLine2();

        public FlowSlideProject()
        {
            results.FlowSlideProject = this;
            // The default surface line starts with an empty localized point string as its
            // geometry.
            surfaceLine.Geometry = new LocalizedGeometryPointString();

            soilSurfaceProfile.SoilProfile = soilProfile;
            soilSurfaceProfile.SurfaceLine2 = surfaceLine;

            waterBasin.SurfaceLine2 = surfaceLine;

            // The parameters must be set before the Sliq2D and HMBreach results, because those
            // setters copy visibility only when parameters exist, and before the enabled flags,
            // which read and write the parameters' flags value.
            Project = new Project();
            FlowSlideCalculationParameters = new FlowSlideCalculationParameters();
            ResultsSliq2D = new ResultsSliq2D();
            ResultsHMBreach = new ResultsHMBreach();

            // Each flag setter rebuilds the whole flags value from the current getters, so these
            // two lines clear the Sliq2D and HMBreach bits and keep whatever Global and Detailed
            // state the new parameters start with.
            Sliq2DEnabled = false;
            HMBreachEnabled = false;
            // The parameters setter above has already built a pair of revetments; this call
            // disposes that pair and builds a fresh one.
            InitializeRevetments();
        }

        /// <summary>
        /// Excluded from XML serialization; setting a new image disposes the previous one, so
        /// callers must not keep using an image after replacing it.
        /// </summary>
        [XmlIgnore]
        public Image GeometryImage
        {
            get { return geometryImage; }
            set
            {
                if (geometryImage != null)
                {
                    geometryImage.Dispose();
                }

                geometryImage = value;
            }
        }

        [XmlIgnore]
        public Image Sliq2DImage
        {
            get { return sliq2DImage; }
            set
            {
                if (sliq2DImage != null)
                {
                    sliq2DImage.Dispose();
                }

                sliq2DImage = value;
            }
        }

        [XmlIgnore]
        public Image GlobalImage
        {
            get { return globalImage; }
            set
            {
                if (globalImage != null)
                {
                    globalImage.Dispose();
                }

                globalImage = value;
            }
        }

        [XmlIgnore]
        public Image DetailImage
        {
            get { return detailImage; }
            set
            {
                if (detailImage != null)
                {
                    detailImage.Dispose();
                }

                detailImage = value;
            }
        }

        [XmlIgnore]
        public Image BressingImage
        {
            get { return bressingImage; }
            set {
                if (bressingImage != null)
                {
                    bressingImage.Dispose();
                }

                bressingImage = value;
            }
        }

        [XmlIgnore]
        public Image HMBreachImage
        {
            get { return hmBreachImage; }
            set
            {
                if (hmBreachImage != null)
                {
                    hmBreachImage.Dispose();
                }

                hmBreachImage = value;
            }
        }

        /// <summary>
        /// Set once in the constructor; the private setter keeps it from being swapped from
        /// outside.
        /// </summary>
        public Project Project { get; private set; }

        /// <summary>
        /// Replacing the list raises change events only; CheckSoilParameters reads whatever list is
        /// current each time it runs.
        /// </summary>
        [Validate]
        public SoilList Soils
        {
            get { return soils; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.Soils);
                soils = value;
                DataEventPublisher.AfterChange(this, e => e.Soils);
            }
        }

        [Validate]
        public SurfaceLine2 SurfaceLine2
        {
            get { return surfaceLine; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.SurfaceLine2);

                // The old line is disposed only when a different instance comes in, so reassigning
                // the current line keeps it usable.
                if(surfaceLine != null && 
                    ! ReferenceEquals(surfaceLine, value))
                {
                    surfaceLine.Dispose();
                }

                surfaceLine = value;

                // On both the combined profile and the water basin, the old-style SurfaceLine
                // reference is cleared before the new SurfaceLine2 is attached.
                soilSurfaceProfile.SurfaceLine = null;
                soilSurfaceProfile.SurfaceLine2 = value;

                waterBasin.SurfaceLine = null;
                waterBasin.SurfaceLine2 = value;

                // The revetments keep the surface line they were built with, so they are rebuilt
                // to follow the new one.
                InitializeRevetments();

                DataEventPublisher.AfterChange(this, e => e.SurfaceLine2);
            }
        }

        public SoilProfile1D SoilProfile
        {
            get { return soilProfile; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.SoilProfile);
                soilProfile = value;
                soilSurfaceProfile.SoilProfile = value;
                // Re-attaches the project's surface line if the combined profile points at a
                // different one, so both of its halves come from this project.
                if (!ReferenceEquals(soilSurfaceProfile.SurfaceLine2, surfaceLine))
                {
                    soilSurfaceProfile.SurfaceLine2 = surfaceLine;
                }
                DataEventPublisher.AfterChange(this, e => e.SoilProfile);
            }
        }

        /// <summary>
        /// True when the Global bit is set in the parameters' flags value; other bits may be set as
        /// well.
        /// </summary>
        [XmlIgnore]
        public bool GlobalCheckEnabled
        {
            get
            {
                return FlowSlideCalculationParameters.UseFlowSlideCalculation.
                           HasFlag(Quarovan.FlowSlide.Data.
                                       UseFlowSlideCalculation.Global);
            }
            set
            {
                DataEventPublisher.BeforeChange(
                    this, p => p.GlobalCheckEnabled);

                // Passes the current state of the other three flags, so only the Global bit
                // changes; the other three setters follow the same pattern for their own bit.
                UpdateUseFlowSlideCalculation(
                    value, DetailedCheckEnabled,
                    Sliq2DEnabled, HMBreachEnabled);

                DataEventPublisher.AfterChange(this, p => p.GlobalCheckEnabled);
            }
        }

        [XmlIgnore]
        public bool DetailedCheckEnabled
        {
            get
            {
                return FlowSlideCalculationParameters.UseFlowSlideCalculation.
                           HasFlag(Quarovan.FlowSlide.Data.
                                       UseFlowSlideCalculation.Detailed);
            }
            set
            {
                DataEventPublisher.BeforeChange(
                    this, p => p.DetailedCheckEnabled);

                UpdateUseFlowSlideCalculation(
                        GlobalCheckEnabled, value,
                        Sliq2DEnabled, HMBreachEnabled);

                DataEventPublisher.AfterChange(this, p => p.DetailedCheckEnabled);
            }
        }

        /// <summary>
        /// The constructor sets this and HMBreachEnabled to false.
        /// </summary>
        [XmlIgnore]
        public bool Sliq2DEnabled
        {
            get
            {
                return FlowSlideCalculationParameters.UseFlowSlideCalculation.
                           HasFlag(Quarovan.FlowSlide.Data.
                                       UseFlowSlideCalculation.Sliq2D);
            }
            set
            {
                DataEventPublisher.BeforeChange(this, p => p.Sliq2DEnabled);

                UpdateUseFlowSlideCalculation(
                        GlobalCheckEnabled, DetailedCheckEnabled,
                        value, HMBreachEnabled);

                DataEventPublisher.AfterChange(this, p => p.Sliq2DEnabled);
            }
        }

        [XmlIgnore]
        public bool HMBreachEnabled
        {
            get
            {
                return FlowSlideCalculationParameters.UseFlowSlideCalculation.
                           HasFlag(Quarovan.FlowSlide.Data.
                                       UseFlowSlideCalculation.HMBreach);
            }
            set
            {
                DataEventPublisher.BeforeChange(this, p => p.HMBreachEnabled);

                UpdateUseFlowSlideCalculation(
                        GlobalCheckEnabled, DetailedCheckEnabled,
                        Sliq2DEnabled, value);

                DataEventPublisher.AfterChange(this, p => p.HMBreachEnabled);
            }
        }

        public AllResults Results
        {
            get { return results; }
        }

        public ResultsGlobal ResultsGlobal
        {
            get { return resultsGlobal; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.ResultsGlobal);
                resultsGlobal = value;
                DataEventPublisher.AfterChange(this, e => e.ResultsGlobal);
            }
        }

        public ResultsCur ResultsCur
        {
            get { return resultsCur; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.ResultsCur);
                resultsCur = value;
                DataEventPublisher.AfterChange(this, e => e.ResultsCur);
            }
        }

        public ResultsDetailed ResultsDetailed
        {
            get { return resultsDetailed; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.ResultsDetailed);
                resultsDetailed = value;
                DataEventPublisher.AfterChange(this, e => e.ResultsDetailed);
            }
        }

        public ResultsSliq2D ResultsSliq2D
        {
            get { return resultsSliq2D; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.ResultsSliq2D);

                // The outgoing result object has its visibility injection cleared before it is
                // dropped.
                if (resultsSliq2D != null)
                {
                    resultsSliq2D.IsVisibleInjection = null;
                }

                resultsSliq2D = value;

                // If no parameters are set yet, the injection stays unset until the
                // FlowSlideCalculationParameters setter assigns it.
                if (resultsSliq2D != null &&
                    FlowSlideCalculationParameters != null)
                {
                    resultsSliq2D.IsVisibleInjection =
                        FlowSlideCalculationParameters.IsSliq2DVisible;
                }
                DataEventPublisher.AfterChange(this, e => e.ResultsSliq2D);
            }
        }

        public ResultsProbabilistic ResultsProbabilistic
        {
            get { return resultsProbabilistic; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.ResultsProbabilistic);
                resultsProbabilistic = value;
                DataEventPublisher.AfterChange(this, e => e.ResultsProbabilistic);
            }
        }

        /// <summary>
        /// Same hand-over as ResultsSliq2D, using the parameters' HMBreach visibility instead.
        /// </summary>
        public ResultsHMBreach ResultsHMBreach
        {
            get { return resultsHMBreach; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.ResultsHMBreach);

                if (resultsHMBreach != null)
                {
                    resultsHMBreach.IsVisibleInjection = null;
                }

                resultsHMBreach = value;

                if (resultsHMBreach != null &&
                    FlowSlideCalculationParameters != null)
                {
                    resultsHMBreach.IsVisibleInjection =
                        FlowSlideCalculationParameters.IsHMBreachVisible;
                }

                DataEventPublisher.AfterChange(this, e => e.ResultsHMBreach);
            }
        }

        [Validate]
        public SoilSurfaceProfile SoilSurfaceProfile
        {
            get
            {
                return soilSurfaceProfile;
            }
        }

        /// <summary>
        /// Only replacing the list raises change events; adding to the existing list does not.
        /// </summary>
        public List<LogMessage> LogMessages
        {
            get { return logMessages; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.LogMessages);
                logMessages = value;
                DataEventPublisher.AfterChange(this, e => e.LogMessages);
            }
        }

        /// <summary>
        /// Read-only: the same basin object lives for the whole project, and the SurfaceLine2
        /// setter re-points it rather than replacing it.
        /// </summary>
        public WaterBasin WaterBasin { get { return waterBasin; } }

        public double ResultOverallFactor
        {
            get { return resultOverallFactor; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.ResultOverallFactor);
                resultOverallFactor = value;
                DataEventPublisher.AfterChange(this, e => e.ResultOverallFactor);
            }
        }

        [Validate]
        public FlowSlideCalculationParameters FlowSlideCalculationParameters
        {
            get { return flowSlideCalculationParameters; }
            set
            {
                DataEventPublisher.BeforeChange(this, e => e.FlowSlideCalculationParameters);
                // The value must not be null, since its general parameters are dereferenced on the
                // next line.
                flowSlideCalculationParameters = value;

                // Hands the project's water basin to the new general parameters so both refer to
                // the same object.
                flowSlideCalculationParameters.CalculationParametersGeneral.WaterBasin = WaterBasin;

                // Pushes the new parameters' visibility values into each existing HMBreach and
                // Sliq2D result object.
                if (resultsHMBreachFinal != null)
                {
                    resultsHMBreachFinal.IsVisibleInjection =
                        flowSlideCalculationParameters.IsHMBreachVisible;
                }
                if (resultsHMBreach != null)
                {
                    resultsHMBreach.IsVisibleInjection =
                        flowSlideCalculationParameters.IsHMBreachVisible;
                }
                if (resultsSliq2D != null)
                {
                    resultsSliq2D.IsVisibleInjection =
                        flowSlideCalculationParameters.IsSliq2DVisible;
                }
                // The revetments are built from the general parameters, so they are rebuilt for
                // the new set.
                InitializeRevetments();

                DataEventPublisher.AfterChange(this, e => e.FlowSlideCalculationParameters);
            }
        }

        /// <summary>
        /// Not serialized; InitializeRevetments replaces both revetments, disposing the old pair,
        /// whenever the surface line or the parameters are replaced.
        /// </summary>
        [XmlIgnore]
        public FlowSlideUpperRevetment UpperRevetment { get; set; }

        [XmlIgnore]
        public FlowSlideLowerRevetment LowerRevetment { get; set; }

        /// <summary>
        /// Clears the six result objects held in separate properties; the AllResults object and the
        /// images are left as they are.
        /// </summary>
        public void ClearOutput()
        {
            ResultsGlobal.ClearOutput();
            ResultsCur.ClearOutput();
            ResultsDetailed.ClearOutput();
            ResultsSliq2D.ClearOutput();
            ResultsProbabilistic.ClearOutput();
            ResultsHMBreach.ClearOutput();
        }

        [Validate]
        public ValidationResult[] CheckSoilParameters()
        {
            // The validator receives the Detailed, HMBreach and Sliq2D flags along with the soil
            // list; the Global flag is not passed.
            var validator = new FlowSlideSoilParameterValidator(
                    soils, DetailedCheckEnabled, HMBreachEnabled, Sliq2DEnabled);
            return validator.Validate();
        }
        [Validate]
        public ValidationResult[] CheckCharacteristicPoints()
        {
            // Checks the surface line currently assigned through SurfaceLine2.
            var validator = new FlowSlideSurfaceLineValidator(SurfaceLine2);
            return validator.Validate().ToArray();
        }

        [Validate]
        public ValidationResult[] CheckRevetments()
        {
            // Validates the revetment pair built by the last InitializeRevetments call.
            var validator = new FlowSlideRevetmentValidator(UpperRevetment, LowerRevetment);
            return validator.Validate().ToArray();
        }

        [Validate]
        public ValidationResult[] CheckGeneralParameters()
        {
            // Checks the general parameters against the current surface line.
            var validator = new FlowSlideGeneralParametersValidator(
                    FlowSlideCalculationParameters.CalculationParametersGeneral,surfaceLine);
            return validator.Validate().ToArray();
        }

        /// <summary>
        /// Disposes the surface line, the results and both revetments; the revetments' Dispose
        /// unsubscribes them from the static DataEventPublisher.
        /// </summary>
        public void Dispose()
        {
            SurfaceLine2.Dispose();

            results.Dispose();

            UpperRevetment.Dispose();
            LowerRevetment.Dispose();
        }

        /// <summary>
        /// Supplies choice lists by property name: the soils for "Soil", a one-element array
        /// holding the current profile for "SoilProfile", and null for any other name.
        /// </summary>
        public ICollection GetDomain(string property)
        {
            switch (property)
            {
                case "Soil":
                    return Soils.Soils;

                case "SoilProfile":
                    return new[] {SoilProfile};
            }
            return null;
        }

        /// <summary>
        /// Every property is reported visible.
        /// </summary>
        public bool IsVisible(string property)
        {
            return true;
        }

        /// <summary>
        /// A calculation flag is disabled only when its kind is the sole bit set. For example, with
        /// the flags value equal to Global alone, GlobalCheckEnabled reports false; with
        /// Global|Detailed, or with None, all four report enabled.
        /// </summary>
        public bool IsEnabled(string property)
        {
            if(property == StaticReflection.GetMemberName<FlowSlideProject>(this, x => x.GlobalCheckEnabled))
            {
                return ! (FlowSlideCalculationParameters.UseFlowSlideCalculation ==
                        UseFlowSlideCalculation.Global);
            }
            if(property == StaticReflection.GetMemberName<FlowSlideProject>(this, x => x.DetailedCheckEnabled))
            {
                return ! (FlowSlideCalculationParameters.UseFlowSlideCalculation ==
                       UseFlowSlideCalculation.Detailed);
            }
            if(property == StaticReflection.GetMemberName<FlowSlideProject>(this, x => x.Sliq2DEnabled))
            {
                return ! (FlowSlideCalculationParameters.UseFlowSlideCalculation ==
                      UseFlowSlideCalculation.Sliq2D);
            }
            // Covers both the HMBreach case and the default: any other property name returns true.
            return property != StaticReflection.GetMemberName<FlowSlideProject>(this, x => x.HMBreachEnabled) ||
                    ! (FlowSlideCalculationParameters.UseFlowSlideCalculation ==
                         UseFlowSlideCalculation.HMBreach);
        }

        /// <summary>
        /// Reading always gives null; writing converts an old-format surface line and routes it
        /// through the SurfaceLine2 setter, so the profile, the water basin and the revetments are
        /// re-pointed as well.
        /// </summary>
        [XmlIgnore]
        [Obsolete("Do not use this attribute; It only exists for backwards compatibility.")]
        public Geotechnics.SurfaceLines.SurfaceLine SurfaceLine
        {
            get { return null; }
            set
            {
                SurfaceLine2 = new OldSurfaceLineToNewConverter().Convert(value);
            }
        }

        /// <summary>
        /// Rebuilds the flags value from None and ORs in one bit per true argument; for example,
        /// (true, false, true, false) leaves Global|Sliq2D. No change events are raised here,
        /// because the calling property setters raise them.
        /// </summary>
        private void UpdateUseFlowSlideCalculation(bool globalEnabled, bool detailedEnabled, bool sliq2DEnabled, bool hmBreachEnabled)
        {
            FlowSlideCalculationParameters.UseFlowSlideCalculation = UseFlowSlideCalculation.None;
        
            if (globalEnabled)
            {
                FlowSlideCalculationParameters.UseFlowSlideCalculation |= UseFlowSlideCalculation.Global;
            }
            if (detailedEnabled)
            {
                FlowSlideCalculationParameters.UseFlowSlideCalculation |= UseFlowSlideCalculation.Detailed;
            }
            if (sliq2DEnabled)
            {
                FlowSlideCalculationParameters.UseFlowSlideCalculation |= UseFlowSlideCalculation.Sliq2D;
            }
            if (hmBreachEnabled)
            {
                FlowSlideCalculationParameters.UseFlowSlideCalculation |= UseFlowSlideCalculation.HMBreach;
            }
        }

        /// <summary>
        /// Disposes the current pair, which unsubscribes it from DataEventPublisher, then builds
        /// both revetments from the current general parameters and surface line;
        /// flowSlideCalculationParameters must already be set.
        /// </summary>
        private void InitializeRevetments()
        {
            if (UpperRevetment != null)
            {
                UpperRevetment.Dispose();
            }
            if (LowerRevetment != null)
            {
                LowerRevetment.Dispose();
            }

            UpperRevetment = new FlowSlideUpperRevetment(
                        flowSlideCalculationParameters.CalculationParametersGeneral, surfaceLine);
            LowerRevetment = new FlowSlideLowerRevetment(
                        flowSlideCalculationParameters.CalculationParametersGeneral, surfaceLine);
        }
    }
}
