/*
 * Reads a DAM csv folder into a new FlowSlideProject, picks its first surface line and first soil
 * profile, fills in fixed calculation parameters, prints the validation messages, runs the
 * calculations and prints every stage's results. The project's SoilList is built first and handed
 * to the importer as the same object, so that profile layers can be linked to soils by name during
 * the import. Selection goes through the importer's selector lists: an entry is marked Selected,
 * and the matching object is then read back from SelectedSurfaceLine or SelectedSoilProfile. Main
 * returns 1 when the folder is missing, the import throws or nothing can be selected, and 0 after
 * printing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Quarovan.FlowSlide.Data;
using Quarovan.FlowSlide.Data.IO;
using Quarovan.FlowSlide.Data.Results;
using Quarovan.Geotechnics.Soils;
using Quarovan.Standard.Logging;
using Quarovan.Standard.Validation;

namespace Quarovan.FlowSlide.Example
{
    /// <summary>
    /// Imports a folder of DAM csv files (default: the data folder beside the program), checks the
    /// first line and profile, runs every stage and prints the results.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Invariant culture makes the formatted numbers below use a point as decimal separator
            // on any machine; the default covers threads started later, and the second line covers
            // the thread already running.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The first argument, if given, is the folder; any further arguments are ignored.
            string folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            if (!Directory.Exists(folder))
            {
                Console.WriteLine("No such folder: " + folder);
                return 1;
            }

            var project = new FlowSlideProject();
            // The soils must be in the list before the import: a profile layer whose soil name the
            // list lacks is logged and left out, as the import tests show.
            AddSoils(project.Soils);
            var importer = new ImportProjectDataFromDAMCsvFiles { ImportFolder = folder, Soils = project.Soils };
            try
            {
                // A missing csv file ends the import with this exception, which names the file;
                // other exceptions are not caught here and end the program.
                importer.UpdateSelectorLists();
            }
            catch (ImportProjectDataFromDAMCsvFilesException exception)
            {
                Console.WriteLine("Import failed: " + exception.Message);
                return 1;
            }
            // Rows the importer could not read are reported here, while the rows it did read still
            // count.
            foreach (LogMessage message in importer.ImportCsvLogMessages)
            {
                Console.WriteLine("Import: " + message.Message);
            }
            // Guards the [0] indexing below, which would throw on an empty list.
            if (!importer.SurfaceLineSelectorList.Any() || !importer.SoilProfileSelectorList.Any())
            {
                Console.WriteLine("The folder holds no surface line or no soil profile.");
                return 1;
            }
            // The first entries follow the order of the csv rows, so L1 comes before L2.
            importer.SurfaceLineSelectorList[0].Selected = true;
            importer.SoilProfileSelectorList[0].Selected = true;
            project.SurfaceLine2 = importer.SelectedSurfaceLine;
            project.SoilProfile = importer.SelectedSoilProfile;
            Console.WriteLine("Surface line {0}, soil profile {1}", project.SurfaceLine2.Name, project.SoilProfile.Name);

            var parameters = project.FlowSlideCalculationParameters;
            parameters.UseFlowSlideCalculation = UseFlowSlideCalculation.All;
            parameters.CalculationParametersGeneral.Waterlevel = 2;
            parameters.CalculationParametersDetailed.RequiredProbabilityOfFailure = 1000;
            parameters.CalculationParametersDetailed.ProbabilityOfFailureFlowSlide = 0.1;
            parameters.CalculationParametersDetailed.ConsideredDikeLength = 1000;
            parameters.CalculationParametersDetailed.MigrationVelocity = 1;
            parameters.CalculationParametersDetailed.CohesiveLayersFactor = 1;

            // The checks only print; the calculation below runs even when some of them report an
            // Error.
            ValidationResult[] checks = project.CheckSoilParameters().Concat(project.CheckCharacteristicPoints())
                                               .Concat(project.CheckRevetments()).Concat(project.CheckGeneralParameters()).ToArray();
            // When there are messages, the header is left empty and each message follows on its
            // own line.
            Console.WriteLine("Checks: {0}", checks.Length == 0 ? "no messages" : "");
            foreach (ValidationResult check in checks)
            {
                Console.WriteLine("  {0}: {1}", check.MessageType, check.Text);
            }

            new FlowSlideCalculations
            {
                // Fractions print as whole percentages on one line, so 0.25 shows as [25 %] with
                // the P0 format in invariant culture.
                Progress = fraction => Console.Write("[{0:P0}] ", fraction),
                TextualProgress = Console.WriteLine
            }.RunCalculation(project);
            // LogManager.Messages is one static list for the whole process and is not cleared
            // here, so it holds everything logged since the program started.
            foreach (LogMessage message in LogManager.Messages)
            {
                Console.WriteLine("Calculation: " + message.Message);
            }

            PrintResults(project);
            return 0;
        }

        private static void AddSoils(SoilList soils)
        {
            // A layer in soilprofiles.csv is kept only when its soil name matches one of these
            // names.
            soils.Soils.Add(Soil("Sand", SoilType.Sand, 0.0003, 0.00015, 40));
            soils.Soils.Add(Soil("Dense sand", SoilType.Sand, 0.0004, 0.0002, 70));
            soils.Soils.Add(Soil("Clay", SoilType.Clay, 0.00008, 0.00004, 100));
        }

        private static Soil Soil(string name, SoilType type, double d50, double d15, double relativeDensity)
        {
            // Only the name, type, the two diameters and the relative density vary; every other
            // parameter is the same for all three soils.
            return new Soil
            {
                Name = name, SoilType = type, DiameterD50 = d50, DiameterD15 = d15, RelativeDensity = relativeDensity, FrictionAngle = 30,
                StateParameter = -0.02, GammaKorrel = 26.5, Porosity = 0.4, AbovePhreaticLevel = 18, BelowPhreaticLevel = 20, FlowWidth = 1,
                ParM = 0.5, ParR = 2, ParS2 = 0.5, ParU = 0.5, ParV = 0.5, Ks0 = 10000, Gee = 2000, Evoldm = 50
            };
        }

        private static void PrintResults(FlowSlideProject project)
        {
            // Each stage keeps its own results object on the project; a stage's values are printed
            // as they stand, next to its Successful flag.
            ResultsCur cur = project.ResultsCur;
            Console.WriteLine("CUR check: successful {0}; relative density 1 m {1:F2}, 3 m {2:F2}; fictive depth {3:F2} m, slope 1:{4:F2}; two rules {5}",
                              cur.Successful, cur.RelDensity1m, cur.RelDensity3m, cur.FictiveDepth, cur.FictiveSlope, cur.SatisfyTwoRules);
            Console.WriteLine("Breaching check: complies {0}", cur.Succeeded);
            ResultsGlobal global = project.ResultsGlobal;
            Console.WriteLine("Global screening: successful {0}; slope 1:{1:F2}, steepest 5 m 1:{2:F2}; signalling point {3:F1} m, liquefaction flow point {4:F1} m; no detailed check needed {5}",
                              global.Successful, global.CotanSlopeTalud, global.CotanSlopeTaludMin5M, global.SSignaleringPunt,
                              global.SVerwekingVloeiingsPunt, global.Succeeded);
            ResultsProbabilistic probabilistic = project.ResultsProbabilistic;
            Console.WriteLine("Probabilistic step: successful {0}; beta {1:F3}, probability of exceeding the critical length {2:E2}",
                              probabilistic.Successful, probabilistic.BetaCriticalLength, probabilistic.ProbabilityOfExceedingCriticalLength);
            ResultsDetailed detailed = project.ResultsDetailed;
            Console.WriteLine("Detailed assessment: successful {0}; probability of failure {1:E2}, allowable {2:E2}; passes {3}",
                              detailed.Successful, detailed.ProbabilityOfFailure, detailed.AllowableProbabilityOfFailure, detailed.Succeeded);
            ResultsSliq2D sliq2D = project.ResultsSliq2D;
            Console.WriteLine("Sliq2D: successful {0}; {1} grid points, {2} unstable; stable {3}",
                              sliq2D.Successful, sliq2D.ResultPoints.Count, sliq2D.ResultPoints.Count(p => p.Instable), sliq2D.Succeeded);
            ResultsHMBreach hmBreach = project.ResultsHMBreach;
            Console.WriteLine("HMBreach: successful {0}; {1} initialisation heights, largest sediment flux at the toe {2:F3}",
                              hmBreach.Successful, hmBreach.HMBreachInfosMax.Count,
                              hmBreach.HMBreachInfosMax.Select(i => i.SZToe).DefaultIfEmpty().Max());
            Console.WriteLine("Overall factor {0}; verdict {1}", project.ResultOverallFactor, project.Results.OverallCalculationResults);
            // Both messages are optional; a null or empty message prints nothing.
            if (!string.IsNullOrEmpty(project.Results.WarningMessage))
            {
                Console.WriteLine("Warning: " + project.Results.WarningMessage.Trim());
            }
            if (!string.IsNullOrEmpty(project.Results.InformationMessage))
            {
                Console.WriteLine("Information: " + project.Results.InformationMessage);
            }
        }
    }
}
