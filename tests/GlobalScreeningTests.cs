using System.Collections.Generic;
using System.Linq;
using Quarovan.FlowSlide.Data.Results;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Xunit;

namespace Quarovan.FlowSlide.Data.Tests
{
    /// <summary>
    /// The default run (Global and Detailed). Values by hand for the test foreshore: channel top -1,
    /// bottom -11, so H = 10, Marge = 2H = 20, slope level 15, assessment level -11 + 10/3;
    /// hulpterm = -1 - level = 20/3; Signaleringspunt = 0 + 20 + 15 * 20/3 = 120; the foreland is 100
    /// long, so Verwekingsvloeipunt = 100 + 6 * 20/3 = 140 and a flow slide leads to no damage.
    /// </summary>
    public class GlobalScreeningTests
    {
        [Fact]
        public void DefaultRunGivesTheGlobalResultsAndOverallVerdict()
        {
            FlowSlideProject project = TestProjects.Foreshore();
            var progress = new List<double>();
            var texts = new List<string>();

            new FlowSlideCalculations { Progress = progress.Add, TextualProgress = texts.Add }.RunCalculation(project);

            Assert.Equal(0, progress.First());
            Assert.Equal(1, progress.Last());
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Contains("Global screening", texts);
            Assert.Equal("Done", texts.Last());

            // Breaching: from the crest (under water) one segment of cotangent 6 down 10 m meets the
            // fine-sand table (local 3, average 2.5 from -5 to -10); the required slope is 5 m at 1:2
            // and 5 m at 1:3, placed riverward from the crest.
            Assert.True(project.ResultsCur.Succeeded);
            Assert.Equal(new[] { 70.0, 60, 45 }, project.ResultsCur.SchematizationLine.Points.Select(p => p.X));
            Assert.Equal(new[] { -1.0, -6, -11 }, project.ResultsCur.SchematizationLine.Points.Select(p => p.Z));

            ResultsGlobal global = project.ResultsGlobal;
            Assert.True(global.Successful);
            Assert.Equal(6, global.CotanSlopeTalud, 6);
            Assert.Equal(6, global.CotanSlopeTaludMin5M, 6);
            Assert.Equal(20, global.Marge, 6);
            Assert.Equal(15, global.Helling, 6);
            Assert.Equal(-11 + 10 / 3.0, global.BeoordelingsNiveau, 6);
            Assert.Equal(120, global.SSignaleringPunt, 6);
            Assert.Equal(140, global.SVerwekingVloeiingsPunt, 6);
            Assert.Equal(AssessmentResultType.Fail, global.FlowSlideLeadsToDamage);
            Assert.Equal(AssessmentResultType.Fail, global.FlowSlidePossibleBasedOnSteepestSlopeOver5M);
            Assert.Equal(AssessmentResultType.Fail, global.ArtificialAndNonDensifiedSandyForeland);
            Assert.Equal(AssessmentResultType.Fail, global.UnstableBreachingIsPossible);
            Assert.Equal(AssessmentResultType.Pass, global.UserDefinedSandTypeIsCoherentCompareToInputtedD15AndD50);
            Assert.True(global.Succeeded);
            Assert.NotEmpty(global.SchematizationLine.Points);
            Assert.All(global.EvaluationLine.Points, p => Assert.Equal(global.BeoordelingsNiveau, p.Z, 6));

            Assert.Equal(1.5, project.ResultOverallFactor);
            Assert.Equal(CalculationResultType.ResultPassed, project.Results.OverallCalculationResults);
            Assert.Equal("", project.Results.InformationMessage);
        }

        [Fact]
        public void BreachingCheckTakesAFlatBankAtTheCrestLevelAsItsOwnAverage()
        {
            // A bank from the crest (70, -1) to (62, -1), then 1:5.2 down 10 m to the toe: the bank
            // lies at the start level, and the slope below meets the fine-sand table.
            FlowSlideProject project = TestProjects.Foreshore();
            project.SurfaceLine2.AddCharacteristicPoint(new GeometryPoint(62, 0, -1));
            project.SurfaceLine2.SortPoints();

            new FlowSlideCalculations().RunCalculation(project);

            Assert.True(project.ResultsCur.Succeeded);
        }

        [Fact]
        public void StressUnderTheChannelCountsTheFreeWaterAndOnlyTheSoilBelowTheBed()
        {
            // At the channel's deepest point (0, -12), 2 m into the sand: 14 m of water at 10 and
            // 2 m of saturated sand at 26.5 * 0.6 + 0.4 * 10 = 19.9.
            FlowSlideProject project = TestProjects.Foreshore();
            var calculation = new CalculationGlobal { SurfaceLine = project.SurfaceLine2, SoilProfile = project.SoilProfile, WaterLevel = 2 };
            double totalStress = 0, porePressure = 0;

            calculation.CalculateStressesAtDepth(0, -14, 10, ref totalStress, ref porePressure);

            Assert.Equal(14 * 10 + 2 * 19.9, totalStress, 9);
            Assert.Equal(16 * 10, porePressure, 9);
        }

        [Fact]
        public void CriticalLayerIsTheThickestRunOfLooseSand()
        {
            // Loose sand 0 to -6, clay, loose sand -8 to -10, clay: the later, thinner run loses.
            Soil sand = TestProjects.Sand("Sand", 0.0003, 0.00015);
            var clay = new Soil { SoilType = SoilType.Clay };
            var profile = new SoilProfile1D { BottomLevel = -20 };
            profile.Layers.Add(new SoilLayer1D { TopLevel = 0, Soil = sand });
            profile.Layers.Add(new SoilLayer1D { TopLevel = -6, Soil = clay });
            profile.Layers.Add(new SoilLayer1D { TopLevel = -8, Soil = sand });
            profile.Layers.Add(new SoilLayer1D { TopLevel = -10, Soil = clay });
            double top = 0, bottom = 0;

            new SurfaceConversion().DetermineCriticalLayer(profile, ref top, ref bottom);

            Assert.Equal(0, top);
            Assert.Equal(-6, bottom);
        }

        [Fact]
        public void ArtificialForelandFailsTheOverallCheckWithItsInformationMessage()
        {
            FlowSlideProject project = TestProjects.Foreshore();
            project.FlowSlideCalculationParameters.CalculationParametersGeneral.IsArtificialForeland = true;

            new FlowSlideCalculations().RunCalculation(project);

            Assert.Equal(AssessmentResultType.Pass, project.ResultsGlobal.ArtificialAndNonDensifiedSandyForeland);
            Assert.Equal(CalculationResultType.ResultFailed, project.Results.OverallCalculationResults);
            Assert.Equal("The overall check fails, although the detailed check passes, because the foreland is artificial, sandy and not densified.",
                         project.Results.InformationMessage);
        }

        [Fact]
        public void SteepSlopeNeedsADetailedCheckAndFailsTheOverallCheck()
        {
            // Crest at X 40: cotangent 3, below the 1:4 criterion over 5 m; the foreland is 130 long.
            FlowSlideProject project = TestProjects.Foreshore();
            project.SurfaceLine2 = TestProjects.Line(crestX: 40);

            new FlowSlideCalculations().RunCalculation(project);

            Assert.Equal(AssessmentResultType.Pass, project.ResultsGlobal.FlowSlidePossibleBasedOnSteepestSlopeOver5M);
            Assert.Equal(130 + 3 * 20 / 3.0, project.ResultsGlobal.SVerwekingVloeiingsPunt, 6);
            Assert.Equal(AssessmentResultType.Fail, project.ResultsGlobal.FlowSlideLeadsToDamage);
            Assert.Equal(CalculationResultType.ResultFailed, project.Results.OverallCalculationResults);
            Assert.EndsWith("because a flow slide is possible over the steepest 5 m of the slope.", project.Results.InformationMessage);
        }

        [Fact]
        public void OverallVerdictFollowsAChangedGlobalResult()
        {
            FlowSlideProject project = TestProjects.Foreshore();
            project.DetailedCheckEnabled = false;
            new FlowSlideCalculations().RunCalculation(project);
            Assert.Equal(CalculationResultType.ResultPassed, project.Results.OverallCalculationResults);

            project.ResultsGlobal.Succeeded = false;

            Assert.Equal(CalculationResultType.ResultNotAvailable, project.Results.OverallCalculationResults);
        }

        [Fact]
        public void AverageSlopeReplacesTheSurfaceByAStraightSlopeOfEqualArea()
        {
            // Toe (0, -10), kink (10, -5), crest (40, 0): 250 m2 above level -10 against 200 for the
            // straight line, so the equal-area slope is (40 + 50 / 5) / 10 = 5.
            var line = new SurfaceLine2();
            line.AddCharacteristicPoint(new GeometryPoint(0, 0, -10), CharacteristicPointType.DikeToeAtPolder);
            line.AddCharacteristicPoint(new GeometryPoint(10, 0, -5));
            line.AddCharacteristicPoint(new GeometryPoint(40, 0, 0), CharacteristicPointType.DitchDikeSide);

            Assert.Equal(5, SurfaceConversion.DetermineAverageSlope(line), 9);
            Assert.InRange(SurfaceConversion.DetermineSteepestSlopeOver5m(line, 5), 2, 2.2);
        }

        [Fact]
        public void FictiveChannelDepthCombinesSpillFalseBedAndChannel()
        {
            // Spill 2 + 11 = 13, false bed -1 - 2 = -3, channel 0 + 12 = 12; channel slope
            // (2 * 12 * 90 / 12 + 70) / (2 * 12) = 250 / 24; depth 13 - 6 + 24 * 6 / (250 / 24).
            SurfaceLine2 line = TestProjects.Line();

            Assert.Equal(250 / 24.0, SurfaceConversion.DetermineFictiveChannelSlope(line, 2), 9);
            Assert.Equal(7 + 24 * 6 / (250 / 24.0), SurfaceConversion.DetermineFictiveChannelDepth(line, 2), 9);
        }

        [Fact]
        public void RelativeDensityIsAveragedOverTheLayersWithClayCountingAsDense()
        {
            // 1 m of Dr 40, 2 m of clay (100), 1 m of Dr 60 between -1 and -5.
            var profile = new SoilProfile1D { BottomLevel = -8 };
            profile.Layers.Add(new SoilLayer1D { TopLevel = 0, Soil = new Soil { SoilType = SoilType.Sand, RelativeDensity = 40 } });
            profile.Layers.Add(new SoilLayer1D { TopLevel = -2, Soil = new Soil { SoilType = SoilType.Clay, RelativeDensity = 10 } });
            profile.Layers.Add(new SoilLayer1D { TopLevel = -4, Soil = new Soil { SoilType = SoilType.Sand, RelativeDensity = 60 } });

            Assert.Equal(75, SurfaceConversion.DetermineRelativeDensity(profile, -1, -5), 9);
            Assert.Equal(60, SurfaceConversion.DetermineRelativeDensity(profile, -5, -7), 9);
        }
    }
}
