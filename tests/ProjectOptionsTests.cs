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
        }
    }
}
