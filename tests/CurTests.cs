using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.FlowSlide.Data.Results;
using Xunit;

namespace Quarovan.FlowSlide.Data.Tests
{
    /// <summary>
    /// The CUR check on the test foreshore with the sand split at -2: Dr 40 above, Dr 70 below. From
    /// the crest (-1) the weakest 1 m window is all Dr 40 and the weakest 3 m window is
    /// (1 * 40 + 2 * 70) / 3 = 60, in %; the rules take them as 0.4 and 0.6.
    /// </summary>
    public class CurTests
    {
        private static FlowSlideProject Project(double waterLevel, SurfaceLine2 line = null)
        {
            FlowSlideProject project = TestProjects.Foreshore(waterLevel: waterLevel);
            if (line != null)
            {
                project.SurfaceLine2 = line;
            }
            Soil dense = TestProjects.Sand("Dense sand", 0.0003, 0.00015);
            dense.RelativeDensity = 70;
            project.Soils.Soils.Add(dense);
            project.SoilProfile.Layers.Insert(1, new SoilLayer1D { TopLevel = -2, Soil = dense });
            project.FlowSlideCalculationParameters.UseFlowSlideCalculation = UseFlowSlideCalculation.Cur;
            return project;
        }

        private static void AssertPoints(GeometryPointString line, params double[] xz)
        {
            Assert.Equal(xz.Where((v, i) => i % 2 == 0), line.Points.Select(p => p.X).Select(x => System.Math.Round(x, 9)));
            Assert.Equal(xz.Where((v, i) => i % 2 == 1), line.Points.Select(p => p.Z).Select(z => System.Math.Round(z, 9)));
        }

        [Fact]
        public void CurCheckOnALineWhoseForelandLiesUnderWater()
        {
            FlowSlideProject project = Project(2);

            new FlowSlideCalculations().RunCalculation(project);

            ResultsCur cur = project.ResultsCur;
            Assert.True(cur.Successful);
            Assert.Equal(0.4, cur.RelDensity1m, 9);
            Assert.Equal(0.6, cur.RelDensity3m, 9);
            // The points from the foreland point down to the toe are kept as they are.
            AssertPoints(cur.NewSurfaceLine, 10, -11, 70, -1, 90, 0);
            Assert.Equal(10, cur.FictiveDepth, 9);
            Assert.Equal(6, cur.FictiveSlope, 9);
            // 6 > 7 * (10 / 30)^(1/3) = 4.85; Baldi needs more than 0.5 over 1 m.
            Assert.False(cur.SatisfyBaldi);
            Assert.True(cur.SatisfyContan7 && cur.SatisfyContan4 && cur.SatisfyDensity3m && cur.SatisfyTwoRules);
            AssertPoints(cur.SchematizationLine, 70, -1, 10, -11);
        }

        /// <summary>
        /// Water level -2: the part above it is converted to the level with the same vertical stress
        /// under water, -2 + (z + 2) * 18 / (20 - 10): the foreland point (90, 0) goes to 1.6, with a
        /// 5 m extension away from the toe, the crest (70, -1) to -0.2; the water line meets the slope
        /// at X 64. The equal-area slope of crest, (64, -2) and toe is (60 - 4) / 10.8.
        /// </summary>
        [Fact]
        public void CurCheckAdaptsTheLineAboveTheWaterLevel()
        {
            FlowSlideProject project = Project(-2);

            new FlowSlideCalculations().RunCalculation(project);

            ResultsCur cur = project.ResultsCur;
            Assert.True(cur.Successful);
            AssertPoints(cur.NewSurfaceLine, 95, 1.6, 90, 1.6, 70, -0.2, 64, -2, 10, -11);
            Assert.Equal(10.8, cur.FictiveDepth, 9);
            Assert.Equal(56 / 10.8, cur.FictiveSlope, 9);
            Assert.True(cur.SatisfyTwoRules);
            AssertPoints(cur.SchematizationLine, 70, -0.2, 14, -11);
        }

        [Fact]
        public void AdaptedLineOfARiverAtLargeXExtendsAwayFromTheToe()
        {
            FlowSlideProject project = Project(-2, TestProjects.Mirrored(TestProjects.Line()));

            new FlowSlideCalculations().RunCalculation(project);

            ResultsCur cur = project.ResultsCur;
            Assert.True(cur.Successful);
            AssertPoints(cur.NewSurfaceLine, 85, 1.6, 90, 1.6, 110, -0.2, 116, -2, 170, -11);
            Assert.Equal(56 / 10.8, cur.FictiveSlope, 9);
            AssertPoints(cur.SchematizationLine, 110, -0.2, 166, -11);
        }

        [Theory]
        [InlineData(0.6, 0.4, 3.0, false, false, true)]
        [InlineData(0.4, 0.6, 5.0, false, true, true)]
        [InlineData(0.4, 0.4, 5.0, false, false, false)]
        [InlineData(0.4, 0.4, 8.0, true, false, true)]
        public void CurRulesNeedOneOfBaldiSlope7OrSlope4WithDensity(double density1m, double density3m, double slope,
                                                                   bool contan7, bool twoRules, bool complies)
        {
            // A depth of 30 m makes the slope criteria exactly 7 and 4.
            var calculation = new CalculationCur
            {
                IsVerwekingCalculation = true, RelatieveDichtheid1m = density1m, RelatieveDichtheid3m = density3m, Taludhelling = slope,
                Taluddiepte = 30
            };

            calculation.Execute();

            Assert.Equal(density1m > 0.5, calculation.SatisfyBaldi);
            Assert.Equal(contan7, calculation.SatisfyContan7);
            Assert.Equal(twoRules, calculation.SatisfyTwoRules);
            Assert.Equal(complies, calculation.CompliesWithCUR113_1C1);
        }
    }
}
