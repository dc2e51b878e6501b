/*
 * Exercises the project's four validation checks, each of which returns a list of validation
 * results. The fixture foreshore passes all of them. Every other test breaks one thing at a time
 * and asserts a single result with its exact text, so an extra message from any check would also
 * fail. Where a limit matters, the test first shows the passing value at the edge and then a
 * failing one.
 */
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.Standard.Validation;
using Xunit;

namespace Quarovan.FlowSlide.Data.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void ACompleteProjectPassesTheFourChecks()
        {
            FlowSlideProject project = TestProjects.Foreshore();

            Assert.Empty(project.CheckSoilParameters());
            Assert.Empty(project.CheckCharacteristicPoints());
            Assert.Empty(project.CheckRevetments());
            Assert.Empty(project.CheckGeneralParameters());
        }

        [Fact]
        public void AMissingRequiredPointIsNamedOnce()
        {
            FlowSlideProject project = TestProjects.Foreshore();
            var line = new SurfaceLine2();
            foreach (CharacteristicPoint point in TestProjects.Line().CharacteristicPoints)
            {
                bool isToe = point.CharacteristicPointType == CharacteristicPointType.DikeToeAtPolder;
                // The toe keeps its place but loses its type, so the missing type must be
                // reported, and only once.
                line.AddCharacteristicPoint(new GeometryPoint(point), isToe ? CharacteristicPointType.None : point.CharacteristicPointType);
            }
            project.SurfaceLine2 = line;

            ValidationResult error = Assert.Single(project.CheckCharacteristicPoints());

            Assert.Equal(ValidationResultType.Error, error.MessageType);
            Assert.Equal("The surface line misses the following characteristic points: toe of the underwater slope.", error.Text);
        }

        [Fact]
        public void PointsOutOfOrderAlongTheLineAreAnError()
        {
            // The foreland point placed between the toe and the crest.
            FlowSlideProject project = TestProjects.Foreshore();
            var line = new SurfaceLine2();
            foreach (CharacteristicPoint point in TestProjects.Line().CharacteristicPoints)
            {
                // Moving the foreland point to X 50 and then sorting by X puts it between the toe
                // at 10 and the crest at 70.
                double x = point.CharacteristicPointType == CharacteristicPointType.DitchPolderSide ? 50 : point.X;
                line.AddCharacteristicPoint(new GeometryPoint(x, 0, point.Z), point.CharacteristicPointType);
            }
            line.SortPoints();
            project.SurfaceLine2 = line;

            ValidationResult error = Assert.Single(project.CheckCharacteristicPoints());

            Assert.Equal("The characteristic points are not in the right order along the surface line", error.Text);
        }

        [Fact]
        public void AnInfluenceZoneLongerThanTheForelandIsAnError()
        {
            // The foreland runs from the crest at X 70 to the dike toe at X 170.
            FlowSlideProject project = TestProjects.Foreshore();
            project.FlowSlideCalculationParameters.CalculationParametersGeneral.DistanceInfluenceZone = 100;
            // The foreland runs 170 - 70 = 100 m, so a zone of exactly 100 passes and only a
            // longer one fails.
            Assert.Empty(project.CheckGeneralParameters());

            project.FlowSlideCalculationParameters.CalculationParametersGeneral.DistanceInfluenceZone = 100.5;

            Assert.Equal("The influence zone is longer than the foreland", Assert.Single(project.CheckGeneralParameters()).Text);
        }

        [Fact]
        public void ALowerRevetmentBeyondTheLineOrOverlappingTheUpperOneIsAnError()
        {
            FlowSlideProject project = TestProjects.Foreshore();
            CalculationParametersGeneral general = project.FlowSlideCalculationParameters.CalculationParametersGeneral;
            general.BottomRevetmentLength = 10;
            // The surface line ends at X 180, so a start at X 200 lies beyond it.
            general.XStartBottomRevetment = 200;

            Assert.Equal("The lower revetment starts beyond the surface line", Assert.Single(project.CheckRevetments()).Text);

            // The upper revetment runs 30 m riverward from the dike toe at X 170, to X 140.
            general.TopRevetmentLength = 30;
            general.XStartBottomRevetment = 140;
            // Revetments run riverward toward smaller X. The lower one runs from 140 to 130 and
            // only touches the upper one at 140, which is accepted, while a start at 150 lies
            // inside the upper one's 140 to 170.
            Assert.Empty(project.CheckRevetments());
            general.XStartBottomRevetment = 150;

            Assert.Equal("The lower and upper revetments overlap", Assert.Single(project.CheckRevetments()).Text);
        }

        [Fact]
        public void SoilDiametersAndFrictionAngleAreCheckedForTheStagesThatNeedThem()
        {
            FlowSlideProject project = TestProjects.Foreshore();
            // Equal diameters fail, so D15 must be strictly below D50.
            project.Soils.Soils[0].DiameterD15 = project.Soils.Soils[0].DiameterD50;

            Assert.Equal("D15 must be less than D50", Assert.Single(project.CheckSoilParameters()).Text);

            project.Soils.Soils[0].DiameterD15 = 0.0001;
            project.Soils.Soils[0].FrictionAngle = 85;
            // A friction angle of 85 is accepted while only Global and Detailed run. Enabling
            // HMBreach brings in the limit of 80.
            Assert.Empty(project.CheckSoilParameters());
            project.HMBreachEnabled = true;

            Assert.Equal("FrictionAngle must be at most 80 (Angle)", Assert.Single(project.CheckSoilParameters()).Text);
        }
    }
}
