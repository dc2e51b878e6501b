/*
 * Builds the shared fixtures for the tests. Foreshore combines a Line with a sand layer over a
 * clay layer and sets the general water level. Line places the characteristic points of the
 * surface line, with an optional crest X, foreland height and ditch bottom. Mirrored flips such a
 * line, and Sand gives a sand soil used both by Foreshore and by tests that build their own
 * models.
 */
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;

namespace Quarovan.FlowSlide.Data.Tests
{
    /// <summary>
    /// Projects for the tests: a foreshore with the river at small X. The channel's deepest point is
    /// (0, -12); the underwater slope runs from its toe (10, -11) up to its crest (70, -1),
    /// cotangent 6; the foreland runs from the crest through (90, forelandPointZ) to the dike toe
    /// (170, 1). Sand from 5 down to -15 over clay down to -25; water level 2 by default.
    /// </summary>
    public static class TestProjects
    {
        public static FlowSlideProject Foreshore(double forelandPointZ = 0, double waterLevel = 2)
        {
            var project = new FlowSlideProject();
            project.SurfaceLine2 = Line(forelandPointZ);

            Soil sand = Sand("Sand", 0.0003, 0.00015);
            var clay = new Soil
            {
                Name = "Clay", SoilType = SoilType.Clay, FrictionAngle = 20, DiameterD15 = 0.00004, DiameterD50 = 0.00008,
                GammaKorrel = 26.5, Porosity = 0.5, AbovePhreaticLevel = 16, BelowPhreaticLevel = 17,
                ParM = 0.5, ParR = 2, ParS2 = 0.4, ParU = 0.5, ParV = 0.5, Ks0 = 5000, Gee = 1000, Evoldm = 50
            };
            // Sand is added first, so tests that edit Soils[0] change the soil of the sand layer.
            project.Soils.Soils.Add(sand);
            project.Soils.Soils.Add(clay);

            var profile = new SoilProfile1D { Name = "Profile", BottomLevel = -25 };
            profile.Layers.Add(new SoilLayer1D { Name = "Sand", TopLevel = 5, Soil = sand });
            profile.Layers.Add(new SoilLayer1D { Name = "Clay", TopLevel = -15, Soil = clay });
            project.SoilProfile = profile;

            project.FlowSlideCalculationParameters.CalculationParametersGeneral.Waterlevel = waterLevel;
            return project;
        }

        public static SurfaceLine2 Line(double forelandPointZ = 0, double crestX = 70, bool withDitchBottom = false)
        {
            var line = new SurfaceLine2 { Name = "Line" };
            // Point types are reused for the foreshore roles. DitchCenterSafetyLine marks the
            // deepest channel point, DikeToeAtPolder the toe of the underwater slope,
            // DitchDikeSide the crest, DitchPolderSide the foreland point and DikeToeAtRiver the
            // dike toe. The last point, at X 180, has no type.
            line.AddCharacteristicPoint(new GeometryPoint(0, 0, -12), CharacteristicPointType.DitchCenterSafetyLine);
            if (withDitchBottom)
            {
                // The optional ditch bottom lies between the deepest point and the toe, which
                // keeps the points in ascending X.
                line.AddCharacteristicPoint(new GeometryPoint(5, 0, -11.5), CharacteristicPointType.DitchBottom);
            }
            line.AddCharacteristicPoint(new GeometryPoint(10, 0, -11), CharacteristicPointType.DikeToeAtPolder);
            line.AddCharacteristicPoint(new GeometryPoint(crestX, 0, -1), CharacteristicPointType.DitchDikeSide);
            line.AddCharacteristicPoint(new GeometryPoint(90, 0, forelandPointZ), CharacteristicPointType.DitchPolderSide);
            line.AddCharacteristicPoint(new GeometryPoint(170, 0, 1), CharacteristicPointType.DikeToeAtRiver);
            line.AddCharacteristicPoint(new GeometryPoint(180, 0, 5));
            return line;
        }

        /// <summary>The line mirrored about X 90, so the river lies at large X.</summary>
        public static SurfaceLine2 Mirrored(SurfaceLine2 line)
        {
            // X becomes 180 - X, which maps 0 to 180 and 90 to itself, so this fits lines that
            // span X 0 to 180. Walking the points in reverse keeps the new X values ascending, and
            // each point keeps its type.
            var mirrored = new SurfaceLine2 { Name = line.Name };
            foreach (CharacteristicPoint point in line.CharacteristicPoints.Reverse())
            {
                mirrored.AddCharacteristicPoint(new GeometryPoint(180 - point.X, 0, point.Z), point.CharacteristicPointType);
            }
            return mirrored;
        }

        public static Soil Sand(string name, double d50, double d15)
        {
            // The parameters come as d50 then d15. Callers pass D50 0.0003 above D15 0.00015,
            // which the soil check that requires D15 below D50 accepts.
            return new Soil
            {
                Name = name, SoilType = SoilType.Sand, FrictionAngle = 30, DiameterD15 = d15, DiameterD50 = d50, RelativeDensity = 40,
                StateParameter = -0.02, GammaKorrel = 26.5, Porosity = 0.4, AbovePhreaticLevel = 18, BelowPhreaticLevel = 20,
                FlowWidth = 1, ParM = 0.5, ParR = 2, ParS2 = 0.5, ParU = 0.5, ParV = 0.5, Ks0 = 10000, Gee = 2000, Evoldm = 50
            };
        }
    }
}
