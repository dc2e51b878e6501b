/*
 * Checks how a FlowSlideProject ties its stage switches, the visibility of parameters and results,
 * its revetments and its surface line together. The switches live in the project's calculation
 * parameters, so replacing that object changes which stages run and which properties show.
 * Revetments are rebuilt from the current surface line and the general revetment lengths, and they
 * announce new points through the shared DataEventPublisher. The event test subscribes, acts, and
 * then unsubscribes in a finally block. AssertPoints compares a point list against flat X, Z
 * pairs.
 */
using System.Collections.Generic;
using System.Linq;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.EventPublisher;
using Xunit;

namespace Quarovan.FlowSlide.Data.Tests
{
    public class ProjectOptionsTests
    {
        [Fact]
        public void NewProjectRunsGlobalAndDetailedAndSwitchingSliq2DOnKeepsThem()
        {
            var project = new FlowSlideProject();
            Assert.True(project.GlobalCheckEnabled);
            Assert.True(project.DetailedCheckEnabled);

            project.Sliq2DEnabled = true;

            Assert.True(project.GlobalCheckEnabled && project.DetailedCheckEnabled && project.Sliq2DEnabled);
            Assert.False(project.HMBreachEnabled);
            // GetDomain("Soil") must return the project's own soil list instance rather than a
            // copy, while the profile domain is a one-element sequence that holds the current
            // profile.
            Assert.Same(project.Soils.Soils, project.GetDomain("Soil"));
            Assert.Equal(new[] { project.SoilProfile }, project.GetDomain("SoilProfile").Cast<object>());
        }

        [Fact]
        public void ParameterAndResultVisibilityFollowsTheOptions()
        {
            var project = new FlowSlideProject();
            FlowSlideCalculationParameters parameters = project.FlowSlideCalculationParameters;
            Assert.True(parameters.CalculationParametersDetailed.IsVisible("AreaRatio"));
            Assert.False(parameters.CalculationParametersSliq2D.IsVisible("GridXCount"));

            project.DetailedCheckEnabled = false;
            project.HMBreachEnabled = true;

            Assert.False(parameters.CalculationParametersDetailed.IsVisible("AreaRatio"));
            Assert.True(parameters.CalculationParametersHMBreach.IsVisible("InitialFlowWidth"));
            Assert.True(project.ResultsHMBreach.IsVisible("HMBreachInfos"));
            Assert.False(project.ResultsSliq2D.IsVisible("ResultPoints"));

            // The replacement parameters object carries its own flags, so only Global and Sliq2D
            // run afterwards. Sliq2D results therefore show, HMBreach results hide, and the
            // detailed parameters of the new object hide too.
            project.FlowSlideCalculationParameters = new FlowSlideCalculationParameters
            {
                UseFlowSlideCalculation = UseFlowSlideCalculation.Global | UseFlowSlideCalculation.Sliq2D
            };

            Assert.True(project.ResultsSliq2D.IsVisible("ResultPoints"));
            Assert.False(project.ResultsHMBreach.IsVisible("HMBreachInfos"));
            Assert.False(project.FlowSlideCalculationParameters.CalculationParametersDetailed.IsVisible("AreaRatio"));
        }

        [Fact]
        public void TheLastEnabledOptionCannotBeSwitchedOff()
        {
            var project = new FlowSlideProject();
            // Global can be switched off at first because Detailed is also on. Once Detailed is
            // off, Global is the only stage left, so its switch is locked, while Detailed stays
            // switchable so it can be turned back on.
            Assert.True(project.IsEnabled("GlobalCheckEnabled"));

            project.DetailedCheckEnabled = false;

            Assert.False(project.IsEnabled("GlobalCheckEnabled"));
            Assert.True(project.IsEnabled("DetailedCheckEnabled"));
        }

        [Fact]
        public void RevetmentsFollowTheirLengthsAndAnnounceNewPoints()
        {
            FlowSlideProject project = TestProjects.Foreshore();
            CalculationParametersGeneral general = project.FlowSlideCalculationParameters.CalculationParametersGeneral;
            var notices = new List<PublishEventArgs>();
            // The handler compares the sender with the revetments the project holds when each
            // event arrives, so notices from a revetment that has been replaced are ignored.
            System.EventHandler<PublishEventArgs> handler = (sender, e) =>
            {
                if (ReferenceEquals(sender, project.UpperRevetment) || ReferenceEquals(sender, project.LowerRevetment))
                {
                    notices.Add(e);
                }
            };
            // OnAfterChange is static and shared by every test, so the handler must be removed in
            // the finally block below even when an assertion fails.
            DataEventPublisher.OnAfterChange += handler;
            try
            {
                // 30 m riverward from the dike toe (170, 1) along the foreland to (90, 0).
                general.TopRevetmentLength = 30;
                Assert.Equal("GetUpperRevetmentPoints", Assert.Single(notices).Property);
                // The foreland rises 1 m over 80 m, from (90, 0) to (170, 1), so at X 140 Z is
                // (140 - 90) / 80 = 0.625.
                AssertPoints(project.UpperRevetment.GetUpperRevetmentPoints(), 170, 1, 140, 0.625);

                // 20 m riverward from X 100: past the foreland point (90, 0) to halfway to the crest.
                general.BottomRevetmentLength = 20;
                general.XStartBottomRevetment = 100;
                // Setting two parameters may announce twice, so only the last notice is checked.
                // At X 100 Z is 10 / 80 = 0.125, and at X 80 the crest segment from (70, -1) to
                // (90, 0) gives -0.5.
                Assert.Equal("GetLowerRevetmentPoints", notices.Last().Property);
                AssertPoints(project.LowerRevetment.GetLowerRevetmentPoints(), 100, 0.125, 90, 0, 80, -0.5);

                FlowSlideUpperRevetment oldUpper = project.UpperRevetment;
                // A new surface line replaces the upper revetment object. The notices are cleared
                // afterwards so that only the length change is counted.
                project.SurfaceLine2 = TestProjects.Line(forelandPointZ: 1);
                notices.Clear();
                general.TopRevetmentLength = 40;

                Assert.Equal("GetUpperRevetmentPoints", Assert.Single(notices).Property);
                Assert.NotSame(oldUpper, project.UpperRevetment);
                // With the foreland point at Z 1 the foreland is flat, so 40 m from X 170 ends at
                // (130, 1).
                AssertPoints(project.UpperRevetment.GetUpperRevetmentPoints(), 170, 1, 130, 1);

                // After Dispose, a length change brings no notice from either revetment.
                project.Dispose();
                notices.Clear();
                general.TopRevetmentLength = 50;
                Assert.Empty(notices);
            }
            finally
            {
                DataEventPublisher.OnAfterChange -= handler;
            }
        }

        [Fact]
        public void AnOldSurfaceLineIsConvertedWithItsNameAndPoints()
        {
            var project = new FlowSlideProject();
            var old = new SurfaceLine { Name = "Old" };
            old.Points.Add(new GeometryPoint(0, 0, -5));
            old.Points.Add(new GeometryPoint(20, 0, 1));

#pragma warning disable 618
            // The obsolete SurfaceLine setter (warning 618) converts the old line into
            // SurfaceLine2, keeping its name and point X values, and the upper revetment is
            // pointed at the new line.
            project.SurfaceLine = old;
#pragma warning restore 618

            Assert.Equal("Old", project.SurfaceLine2.Name);
            Assert.Equal(new[] { 0.0, 20 }, project.SurfaceLine2.Geometry.Points.Select(p => p.X));
            Assert.Same(project.SurfaceLine2, project.UpperRevetment.SurfaceLine);
        }

        /// <summary>
        /// xz holds interleaved X, Z pairs. The counts are compared first so the loop never reads
        /// past xz, and each coordinate must match to 9 decimal places.
        /// </summary>
        private static void AssertPoints(IEnumerable<GeometryPoint> points, params double[] xz)
        {
            GeometryPoint[] list = points.ToArray();
            Assert.Equal(xz.Length / 2, list.Length);
            for (int i = 0; i < list.Length; i++)
            {
                Assert.Equal(xz[2 * i], list[i].X, 9);
                Assert.Equal(xz[2 * i + 1], list[i].Z, 9);
            }
        }
    }
}
