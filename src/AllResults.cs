/*
 * Combines a project's global and detailed flow slide check results into one overall verdict, with
 * warning and information texts, and decides which of its own members a view should show. Every
 * result getter reads through the FlowSlideProject property, so that property must be set before
 * those getters or UpdateOverallCalculationResults are used. The constructor subscribes to the
 * static DataEventPublisher.OnAfterChange event, and the handler reruns
 * UpdateOverallCalculationResults when the CalculationResult of the project's global or detailed
 * results changes. Dispose removes that subscription; otherwise the static event keeps this
 * instance reachable and keeps calling it back.
 */
using System;
using Quarovan.FlowSlide.Data.Results;
using Quarovan.Standard;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using Quarovan.Standard.Reflection;
using Quarovan.Standard.Units;
using Quarovan.Standard.Attributes;

namespace Quarovan.FlowSlide.Data
{
    [XmlOldName("Results")]
    public class AllResults: IDisposable, IVisibleEnabled
    {
        /// <summary>
        /// Owner of all result objects exposed here; each result getter dereferences it, so those
        /// getters throw while it is null.
        /// </summary>
        private FlowSlideProject flowSlideProject;
        private CalculationResultType detailedResultNotAvailble;
        private double probabilityOfFailurePzv;
        private string informationMessage;
        private CalculationResultType overallCalculationResults;
        private string warningMessage;

        /// <summary>
        /// Starts with no overall result and an empty warning; InformationMessage stays null until
        /// the first update, and IsVisible treats null the same as empty.
        /// </summary>
        public AllResults()
        {
            OverallCalculationResults = CalculationResultType.ResultNotAvailable;
            WarningMessage = "";
            DataEventPublisher.OnAfterChange += DataEventPublisherOnOnAfterChange;
        }

        public FlowSlideProject FlowSlideProject
        {
            get { return flowSlideProject; }
            set { flowSlideProject = value; }
        }

        public ResultsGlobal ResultsGlobal
        {
            get { return flowSlideProject.ResultsGlobal; }
        }

        public ResultsProbabilistic ResultsProbabilistic
        {
            get { return flowSlideProject.ResultsProbabilistic; }
        }

        public ResultsDetailed ResultsDetailed
        {
            get { return flowSlideProject.ResultsDetailed; }
        }

        /// <summary>
        /// Snapshot of ResultsDetailed.ProbabilityOfFailure taken on each update; a later change to
        /// that probability alone does not refresh it, only a CalculationResult change on the
        /// global or detailed results does.
        /// </summary>
        [Unit(UnitType.ProbabilityPerYear)]
        [Format("E2")]
        public double ProbabilityOfFailurePzv
        {
            get
            {
                return probabilityOfFailurePzv;
            }
            set
            {
                this.SetAndNotify2(out probabilityOfFailurePzv, value, p => p.ProbabilityOfFailurePzv, true, true);
            }
        }

        /// <summary>
        /// The getter returns ResultNotAvailable whatever was set, and the stored field is never
        /// read back, so IsVisible alone decides when this member matters.
        /// </summary>
        public CalculationResultType DetailedResultNotAvailble
        {
            get
            {
                return CalculationResultType.ResultNotAvailable;
            }
            set
            {
                this.SetAndNotify2(out detailedResultNotAvailble, value, r=> r.DetailedResultNotAvailble, true, true);
            }
        }

        public ResultsCur ResultsCur { get { return flowSlideProject.ResultsCur; } }

        public ResultsSliq2D ResultsSliq2D { get { return flowSlideProject.ResultsSliq2D; } }

        public ResultsHMBreach ResultsHMBreach { get { return flowSlideProject.ResultsHMBreach; } }

        public CalculationResultType OverallCalculationResults
        {
            get { return overallCalculationResults; }
            set
            {
                this.SetAndNotify2(out overallCalculationResults, value, r => r.OverallCalculationResults, true, true);
            }
        }

        public string WarningMessage
        {
            get { return warningMessage; }
            set
            {
                this.SetAndNotify2(out warningMessage, value, r => r.WarningMessage, true, true);
            }
        }

        public string InformationMessage
        {
            get { return informationMessage; }
            set
            {
                this.SetAndNotify2(out informationMessage, value, r => r.InformationMessage, true, true); 
            }
        }

        /// <summary>
        /// Recomputes the verdict from scratch with a fixed priority. A passing
        /// ArtificialAndNonDensifiedSandyForeland check fails the result first, then a passing
        /// FlowSlidePossibleBasedOnSteepestSlopeOver5M check; each returns early with only an
        /// information text. Otherwise any warning flag gives ResultWarning, and with none the
        /// detailed or global result decides.
        /// </summary>
        public void UpdateOverallCalculationResults()
        {
            OverallCalculationResults = CalculationResultType.ResultNotAvailable;
            DetailedResultNotAvailble = CalculationResultType.ResultNotAvailable;
            
            ProbabilityOfFailurePzv = ResultsDetailed.ProbabilityOfFailure;

            // Messages are rebuilt with += below, so clearing them here keeps repeated updates
            // from piling up text.
            WarningMessage = "";
            InformationMessage = "";

            // Global:
            var isTooFineSandWarning = ResultsGlobal.ResultOfBreachingCheckNeededToGetGlobalResult == AssessmentResultType.Pass &&
                                   flowSlideProject.FlowSlideCalculationParameters.CalculationParametersGeneral
                                       .SandParticleSizeType == Data.CalculationParameters.SandParticleSizeType.TooFineSand;

            // True when the detailed check is enabled and failed while the global check passed; it
            // forces ResultWarning but appends no warning text of its own.
            var hmBreachBoundsWarning = flowSlideProject.DetailedCheckEnabled && 
                                 ResultsDetailed.CalculationResult == CalculationResultType.ResultFailed &&
                                 ResultsGlobal.CalculationResult == CalculationResultType.ResultPassed;
            // Counts only once a detailed result exists; e.g. AverageD50 = 0.00015 with a detailed
            // ResultFailed triggers it, while the same value with ResultNotAvailable does not.
            var veryFineSand = ResultsDetailed.CalculationResult != CalculationResultType.ResultNotAvailable &&
                               ResultsDetailed.AverageD50 < 0.0002;

            // Each sand type coherence flag counts only when its own calculation is enabled on the
            // project.
            var hmBreach = flowSlideProject.HMBreachEnabled &&
                       ResultsGlobal.UserDefinedSandTypeIsCoherentCompareToInputtedD15AndD50 ==
                       AssessmentResultType.Fail;
            var hmBreachDetailedCheck = flowSlideProject.DetailedCheckEnabled &&
                                      ResultsGlobal.UserDefinedSandTypeIsCoherentCompareToInputtedD50Only ==
                                      AssessmentResultType.Fail;

            // First check cases that lead to a failed check
            if (ResultsGlobal.ArtificialAndNonDensifiedSandyForeland == AssessmentResultType.Pass)
            {
                OverallCalculationResults = CalculationResultType.ResultFailed;
                InformationMessage += TranslateHelper.Translate(this, "OverallCheckFails");
                // This sentence goes between the fail statement and the reason, and only when the
                // detailed check passed.
                if(ResultsDetailed.CalculationResult == CalculationResultType.ResultPassed)
                    InformationMessage += TranslateHelper.Translate(this, "HoweverDetailedCheckPasses");
                InformationMessage += TranslateHelper.Translate(this, "DueToArtificialAndNonDensifiedSandyForeland");
                return;
            }

            // Evaluated only after the foreland case, so a project meeting both conditions reports
            // only the foreland reason.
            if (ResultsGlobal.FlowSlidePossibleBasedOnSteepestSlopeOver5M == AssessmentResultType.Pass)
            {
                OverallCalculationResults = CalculationResultType.ResultFailed;
                InformationMessage += TranslateHelper.Translate(this, "OverallCheckFails");
                InformationMessage += TranslateHelper.Translate(this, "DueToSteepSlopeOver5M");
                return;
            }

            // all other failed checks are warnings
            if (isTooFineSandWarning || hmBreach || hmBreachDetailedCheck || hmBreachBoundsWarning || veryFineSand)
            {
                // Each applicable text ends with a blank line, so several warnings stack as
                // paragraphs; when only hmBreachBoundsWarning holds, the result is ResultWarning
                // with an empty WarningMessage.
                OverallCalculationResults = CalculationResultType.ResultWarning;
                if (isTooFineSandWarning)
                    WarningMessage += TranslateHelper.Translate(this, "WarningTooFineSandInGlobalCheck") +
                                      Environment.NewLine + Environment.NewLine;
                if (hmBreach)
                    WarningMessage += TranslateHelper.Translate(this, "WarningUserDefinedSantTypeIsIncoherentCompareToHMBreachInput") +
                                      Environment.NewLine + Environment.NewLine;

                if (hmBreachDetailedCheck)
                    WarningMessage += TranslateHelper.Translate(this, "WarningUserDefinedSantTypeIsIncoherentCompareToDetailedInput") +
                                      Environment.NewLine + Environment.NewLine;

                if(veryFineSand)
                    WarningMessage += TranslateHelper.Translate(this, "WarningD50LessThan200MicroMInDetailedCheck") +
                                      Environment.NewLine + Environment.NewLine;
            }
            else
            {
                // An enabled detailed check is taken as is; otherwise a global pass gives
                // ResultPassed and any other global result, ResultFailed included, becomes
                // ResultNotAvailable.
                if (flowSlideProject.DetailedCheckEnabled)
                    OverallCalculationResults = ResultsDetailed.CalculationResult;
                else
                    OverallCalculationResults = ResultsGlobal.CalculationResult == CalculationResultType.ResultPassed
                                                    ? CalculationResultType.ResultPassed
                                                    : CalculationResultType.ResultNotAvailable;
            }
        }
        public void Dispose()
        {
            DataEventPublisher.OnAfterChange -= DataEventPublisherOnOnAfterChange;
        }

        /// <summary>
        /// Warnings are shown only in the warning state, information only when non-empty, and the
        /// overall result never. Pzv is shown only when the detailed check is enabled, and
        /// DetailedResultNotAvailble only when it is disabled. Everything else is shown. Only those
        /// last two rules touch flowSlideProject; for other names the || short-circuits first.
        /// </summary>
        public bool IsVisible(string memberName)
        {
            if (Equals(memberName, this.GetMemberName(r => r.WarningMessage)))
                return OverallCalculationResults == CalculationResultType.ResultWarning;
            if (Equals(memberName, this.GetMemberName(r => r.InformationMessage)))
                return !string.IsNullOrEmpty(informationMessage);
            if (Equals(memberName, this.GetMemberName(r => r.OverallCalculationResults)))
                return false;
            
            if (Equals(memberName, this.GetMemberName(r => r.ProbabilityOfFailurePzv)))
                return flowSlideProject.DetailedCheckEnabled ;

            return !Equals(memberName, this.GetMemberName(r => r.DetailedResultNotAvailble)) || ! flowSlideProject.DetailedCheckEnabled;
        }

        /// <summary>
        /// Every member stays editable; only visibility varies.
        /// </summary>
        public bool IsEnabled(string memberName)
        {
            return true;
        }

        /// <summary>
        /// Drops events that arrive before a project is attached. It also drops events whose sender
        /// is not the project's current ResultsGlobal or ResultsDetailed, which includes those
        /// caused by this object's own setters during a recompute. Of the rest, only a
        /// CalculationResult change triggers an update.
        /// </summary>
        void DataEventPublisherOnOnAfterChange(object sender, PublishEventArgs e)
        {
            if (flowSlideProject == null) return;

            if (!ReferenceEquals(sender,ResultsGlobal) && !ReferenceEquals(sender, ResultsDetailed))
                return;

            if (e.Property == StaticReflection.GetMemberName<ResultsBase>(rb => rb.CalculationResult))
            {
                UpdateOverallCalculationResults();
            }
        }
    }
}
