/*
 * Runs the Sliq2D stage end to end, both through FlowSlideCalculations on a project and directly
 * through CalculationSliq2D on a Sliq2DModel. Project builds the fixture foreshore with a chosen
 * crest X and a 10 by 8 grid, so every full run yields 80 result points. MakeLoose softens soils
 * so that some grid cells turn unstable. The tests check where the grid lies, the fitted slope and
 * schematization line, the kinked model's geometry, the difference between Successful and
 * Succeeded, and the chart series built from a finished model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quarovan.FlowSlide.Data.Results;
using Quarovan.Geotechnics.Soils;
using Xunit;

namespace Quarovan.FlowSlide.Data.Tests
{
    public class Sliq2DTests
    {
        private static FlowSlideProject Project(double crestX = 70)
        {
            FlowSlideProject project = TestProjects.Foreshore();
            // Replacing the line only moves the crest: crestX 30 puts it at (30, -1), which gives
            // a 1:2 slope from the toe at (10, -11).
            project.SurfaceLine2 = TestProjects.Line(crestX: crestX);
            project.Sliq2DEnabled = true;
            project.FlowSlideCalculationParameters.CalculationParametersSliq2D.GridXCount = 10;
            project.FlowSlideCalculationParameters.CalculationParametersSliq2D.GridYCount = 8;
            return project;
        }

        /// <summary>Loose soil parameters under which part of a 1:2 slope turns unstable.</summary>
        private static void MakeLoose(Soil soil)
        {
            soil.ParS2 = 1.1;
            soil.Gee = 100;
            soil.Ks0 = 100000;
            soil.ParM = 0.3;
            soil.ParR = 0.5;
            soil.Evoldm = 1;
        }

        [Fact]
        public void Sliq2DGivesTheGridInGlobalCoordinatesWithTheSlopeItWasFittedTo()
        {
            FlowSlideProject project = Project();

            new FlowSlideCalculations().RunCalculation(project);

            ResultsSliq2D results = project.ResultsSliq2D;
            Assert.True(results.Successful);
            Assert.Equal(10 * 8, results.ResultPoints.Count);
            // The grid lies under the slope from its toe (10, -11) to its crest (70, -1).
            Assert.All(results.ResultPoints, p => Assert.InRange(p.X, 10, 70));
            Assert.All(results.ResultPoints, p => Assert.True(p.Z < -1));
            Assert.True(results.Succeeded);
            Assert.DoesNotContain(results.ResultPoints, p => p.Instable);
            // A height of -1 - (-11) = 10 over a bottom length of 70 - 10 = 60 gives a tangent of
            // 10 / 60 = 1/6.
            Assert.Equal(1 / 6.0, results.CorrectedTangentAngle, 9);
            Assert.Equal(10, results.CorrectedHeight, 9);
            Assert.Equal(60, results.CorrectedBottomLength, 9);
            // The channel point (0, -12) is dropped. The toe level -11 is extended to X 0 and the
            // crest level -1 to the line end at X 180.
            Assert.Equal(new[] { 0.0, 10, 70, 180 }, results.SchematizationLine.Points.Select(p => p.X));
            Assert.Equal(new[] { -11.0, -11, -1, -1 }, results.SchematizationLine.Points.Select(p => p.Z));
            Assert.Equal(0, results.NewSurfaceLine.Points.First().X);
            Assert.Equal(180, results.NewSurfaceLine.Points.Last().X);
        }

        [Fact]
        public void SchematizationLineOfARiverAtLargeXExtendsEachLevelOnItsOwnSide()
        {
            FlowSlideProject project = Project();
            project.SurfaceLine2 = TestProjects.Mirrored(TestProjects.Line());

            new FlowSlideCalculations().RunCalculation(project);

            // Mirroring maps the crest to (110, -1) and the toe to (170, -11), so the crest level
            // now runs from X 0 and the toe level runs to X 180.
            Assert.Equal(new[] { 0.0, 110, 170, 180 }, project.ResultsSliq2D.SchematizationLine.Points.Select(p => p.X));
            Assert.Equal(new[] { -1.0, -1, -11, -11 }, project.ResultsSliq2D.SchematizationLine.Points.Select(p => p.Z));
        }

        [Fact]
        public void VariableSlopeRunsUpToTheSteepestTabulatedSlopeAndReportsItsEnd()
        {
            var model = new Sliq2DModel { Hoogte1 = 10, Beta = 0.8, VariableBeta = true, XMax = 4, YMax = 4, WaterLevel = 13 };
            model.SoilProfile.Layers[0].Soil = TestProjects.Sand("Sand", 0.0003, 0.00015);
            var progress = new List<double>();

            // Progress receives values as the run goes on. Only the last value is checked, and it
            // must be 1 when the run finishes.
            new CalculationSliq2D { Progress = progress.Add }.Sliq_Calc(model);

            Assert.Equal(1, progress.Last());
        }

        [Fact]
        public void KinkedSlopePairsEachHeightWithItsOwnSegment()
        {
            // Upper segment 5 m high at 1:2 from (0, 15) to the knik (10, 10), lower segment 10 m
            // high at 1:4 down to the toe (50, 0).
            var model = new Sliq2DModel { Hoogte1 = 10, Beta = 0.25, Hoogte2 = 5, Alfa = 0.5 };

            // Width adds the two slope lengths. The 5 m high 1:2 segment spans 10 m horizontally
            // and the 10 m high 1:4 segment spans 40 m, about 11.18 + 41.23 in total.
            Assert.Equal(Math.Sqrt(10 * 10 + 5 * 5) + Math.Sqrt(40 * 40 + 10 * 10), model.Width, 9);
            // At X 5 the upper segment gives 15 - 5 × 0.5 = 12.5, and at X 30 the lower one gives
            // 10 - 20 × 0.25 = 5. Results are rounded to 9 decimals to drop floating-point error,
            // and GetXAtY must invert GetYAtX.
            Assert.Equal(new[] { 15.0, 12.5, 10, 5, 0 }, new[] { 0.0, 5, 10, 30, 50 }.Select(x => Math.Round(model.GetYAtX(x), 9)));
            Assert.Equal(new[] { 0.0, 5, 10, 30, 50 }, new[] { 15.0, 12.5, 10, 5, 0 }.Select(y => Math.Round(model.GetXAtY(y), 9)));
        }

        [Fact]
        public void AnUnstableCellFailsTheSliq2DAssessment()
        {
            FlowSlideProject project = Project(30);
            project.Soils.Soils.ForEach(MakeLoose);

            new FlowSlideCalculations().RunCalculation(project);

            // Successful only means the calculation ran. Succeeded is false as soon as one grid
            // point is unstable.
            Assert.True(project.ResultsSliq2D.Successful);
            Assert.Contains(project.ResultsSliq2D.ResultPoints, p => p.Instable);
            Assert.False(project.ResultsSliq2D.Succeeded);
        }

        [Fact]
        public void ChartSeriesSplitTheGridIntoStableAndUnstablePoints()
        {
            Soil soil = TestProjects.Sand("Sand", 0.0003, 0.00015);
            MakeLoose(soil);
            var profile = new SoilProfile1D { BottomLevel = -20 };
            profile.Layers.Add(new SoilLayer1D { TopLevel = 20, Soil = soil });
            var model = new Sliq2DModel
            {
                SoilProfile = profile, Hoogte1 = 10, Beta = 0.5, XMax = 10, YMax = 8, GammaWater = 9.81, WaterLevel = 13,
                ShowImaginaryPoints = true
            };

            new CalculationSliq2D().Sliq_Calc(model);

            int unstable = model.GetInstabilitySeries().XValues.Length;
            Assert.True(unstable > 0);
            // The stable and unstable series together cover all 80 grid points. The water level
            // series is a flat two-point line at the model's water level.
            Assert.Equal(10 * 8 - unstable, model.GetStabilitySeries().YValues.Length);
            Assert.Equal(new[] { 13.0, 13 }, model.GetWaterLevelSeries().YValues);
            Assert.Equal(4, model.GetImaginaryBottomSeries().XValues.Length);
        }
    }
}
