/*
 * Checks the probabilistic step and the detailed assessment on the foreshore test project. It
 * covers the reliability index and the probability derived from it, the influence factors and
 * design values, the closed-form occurrence rate and the resulting failure probability, and the
 * schematization line. Project() sets the four detailed parameters that every run needs, so each
 * test changes only what it names. The last three tests remove the spread in different ways and
 * show that the detailed step still runs while the probabilistic step reports no success.
 */
using System;
using System.Linq;
using MathNet.Numerics.Distributions;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.FlowSlide.Data.Results;
using Quarovan.Probabilistic;
using Xunit;

namespace Quarovan.FlowSlide.Data.Tests
{
    public class DetailedAssessmentTests
    {
        private static FlowSlideProject Project()
        {
            FlowSlideProject project = TestProjects.Foreshore();
            CalculationParametersDetailed detailed = project.FlowSlideCalculationParameters.CalculationParametersDetailed;
            detailed.RequiredProbabilityOfFailure = 1000;
            detailed.ConsideredDikeLength = 1000;
            detailed.MigrationVelocity = 1;
            detailed.CohesiveLayersFactor = 1;
            return project;
        }

        [Fact]
        public void DefaultRunGivesTheProbabilisticAndDetailedResults()
        {
            FlowSlideProject project = Project();

            new FlowSlideCalculations().RunCalculation(project);

            ResultsProbabilistic probabilistic = project.ResultsProbabilistic;
            Assert.True(probabilistic.Successful);
            double beta = probabilistic.BetaCriticalLength;
            // The mean retreat stays well within the critical length of 170 - 70 = 100 m.
            Assert.True(beta > 0);
            // The probability is the standard normal tail beyond beta, checked to 12 decimals; a
            // beta of 2, for example, gives about 0.0228.
            Assert.Equal(1 - Normal.CDF(0, 1, beta), probabilistic.ProbabilityOfExceedingCriticalLength, 12);
            double[] factors = { probabilistic.Par1InfluenceFactor, probabilistic.Par2InfluenceFactor, probabilistic.Par3InfluenceFactor, probabilistic.Par4InfluenceFactor };
            // The factors must add up to 1 within 9 decimals and each be positive, so all four
            // parameters take part.
            Assert.Equal(1, factors.Sum(), 9);
            Assert.All(factors, f => Assert.True(f > 0));
            // A milder deposit slope (larger cotangent) needs a longer retreat to balance: its design
            // value lies above its mean of 16.8, on the side of failure.
            Assert.True(probabilistic.Par2DesignValue > 16.8);
            Assert.NotEmpty(probabilistic.SchematizationLine.Points);

            ResultsDetailed detailed = project.ResultsDetailed;
            Assert.True(detailed.Successful);
            // The detailed step takes over the same beta, so its profile damage probability
            // Φ(-beta) equals the exceedance probability checked above.
            Assert.Equal(beta, detailed.Beta);
            Assert.Equal(Normal.CDF(0, 1, -beta), detailed.ProfileDamageProbability, 12);
            // Average slope 6, fictive depth 7 + 24 * 6 / (250 / 24) with equal slopes, state
            // parameter 0, depth min(13, 10), D50 0.3 mm, 1 km, 1 m/yr, cohesive factor 1.
            double depth = 7 + 24 * 6 / (250 / 24.0);
            double rate = Math.Pow(5 / 6.0, 5) * (0.5 * Math.Pow(depth / 24, 2.5) * Math.Pow(0.1, -0.5) +
                                                  0.5 * Math.Pow(10 / 24.0, 5) * Math.Pow(2 / 3.0, 5)) * 0.025;
            // With these numbers the depth is 7 + 144 / 10.417 ≈ 20.82, the rate is about 0.01115,
            // and 1 − e^(−rate) gives an occurrence probability of about 0.01109.
            Assert.Equal(1 - Math.Exp(-rate), detailed.OccuranceProbability, 12);
            // Failure needs both occurrence and damage, so the two probabilities multiply.
            Assert.Equal(detailed.OccuranceProbability * detailed.ProfileDamageProbability, detailed.ProbabilityOfFailure, 15);
            // The flow slide's share of the required probability is left at its default, all of it.
            Assert.Equal(1.0 / 1000, detailed.AllowableProbabilityOfFailure, 15);
            // Succeeded needs a probability strictly below the allowable one; an equal value
            // fails.
            Assert.Equal(detailed.ProbabilityOfFailure < detailed.AllowableProbabilityOfFailure, detailed.Succeeded);
            Assert.NotEmpty(detailed.SchematizationLine.Points);
        }

        [Fact]
        public void RightHandSchematizationRisesFromTheToeAwayFromTheRiver()
        {
            // River at large X: crest (110, -1), toe (170, -11). A fictive depth of 12 at slope 6 puts
            // the crest 2 m higher and 12 m further from the river; the line runs on in X.
            FlowSlideProject project = TestProjects.Foreshore();
            project.SurfaceLine2 = TestProjects.Mirrored(TestProjects.Line());

            // Only the schematization routine runs, fed a hand-made result, so the expected points
            // follow from the two numbers given. The crest moves to X 110 − 12 = 98 and Z −1 + 2 =
            // 1, and from 98 to 170 the line falls 12 over 72, a cotangent of 6.
            new SurfaceConversion().DetailedCalculatedSurfaceRight(project, new CalculationDetailed { FictiveChannelDepth = 12, SlopeAverage = 6 });

            // The points 93 and 175 extend the line by 5 beyond the crest and beyond the toe.
            Assert.Equal(new[] { 93.0, 98, 170, 175 }, project.ResultsDetailed.SchematizationLine.Points.Select(p => p.X));
            Assert.Equal(new[] { 1.0, 1, -11, -11 }, project.ResultsDetailed.SchematizationLine.Points.Select(p => p.Z));
        }

        [Fact]
        public void WithoutDeviationsTheDetailedStepRunsWithoutAProbabilisticResult()
        {
            FlowSlideProject project = Project();
            CalculationParametersDetailed parameters = project.FlowSlideCalculationParameters.CalculationParametersDetailed;
            // With every standard deviation at zero nothing is stochastic, so there is no
            // probabilistic result. The detailed step still runs, and its damage probability of
            // 0.5 is Φ(-beta) at beta 0.
            parameters.StdAreaRatio = 0;
            parameters.StdRelativeHeightUpperPart = 0;
            parameters.StdSlopeLowerPart = 0;
            parameters.StdSlopeUpperSteepPart = 0;

            new FlowSlideCalculations().RunCalculation(project);

            Assert.False(project.ResultsProbabilistic.Successful);
            Assert.True(project.ResultsDetailed.Successful);
            Assert.Equal(0.5, project.ResultsDetailed.ProfileDamageProbability, 9);
        }

        [Fact]
        public void DeterministicParametersLeaveTheControllerNothingStochastic()
        {
            FlowSlideProject project = Project();
            CalculationParametersDetailed parameters = project.FlowSlideCalculationParameters.CalculationParametersDetailed;
            // Making all four distributions deterministic, with their deviations left unchanged,
            // gives the same pair of outcomes as zero deviations.
            parameters.DistAreaRatio = DistributionType.Deterministic;
            parameters.DistRelativeHeightUpperPart = DistributionType.Deterministic;
            parameters.DistSlopeLowerPart = DistributionType.Deterministic;
            parameters.DistSlopeUpperSteepPart = DistributionType.Deterministic;

            new FlowSlideCalculations().RunCalculation(project);

            Assert.False(project.ResultsProbabilistic.Successful);
            Assert.True(project.ResultsDetailed.Successful);
        }

        [Fact]
        public void OneNormalParameterTakesTheWholeInfluence()
        {
            FlowSlideProject project = Project();
            CalculationParametersDetailed parameters = project.FlowSlideCalculationParameters.CalculationParametersDetailed;
            // Only the lower slope keeps a spread, Normal with deviation 2, so Par2 takes all the
            // influence and Par1 gets exactly 0, compared without tolerance.
            parameters.StdAreaRatio = 0;
            parameters.StdRelativeHeightUpperPart = 0;
            parameters.StdSlopeUpperSteepPart = 0;
            parameters.DistSlopeLowerPart = DistributionType.Normal;
            parameters.StdSlopeLowerPart = 2;

            new FlowSlideCalculations().RunCalculation(project);

            ResultsProbabilistic probabilistic = project.ResultsProbabilistic;
            Assert.Equal(1, probabilistic.Par2InfluenceFactor, 12);
            Assert.Equal(0, probabilistic.Par1InfluenceFactor);
            // Normal: the design value lies beta deviations from the mean.
            Assert.Equal(16.8 + 2 * probabilistic.BetaCriticalLength, probabilistic.Par2DesignValue, 9);
        }
    }
}
