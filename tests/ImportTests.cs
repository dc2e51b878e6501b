/*
 * Tests the DAM csv import against a small folder written fresh for every test. It covers the
 * conversion of surface lines to local coordinates, the linking of characteristic points and
 * soils, and how bad rows, unknown soils and missing files are handled. xUnit creates a new
 * instance per test, so the constructor writes the three files into a unique temporary folder and
 * Dispose deletes that folder with all its contents. A test can therefore change the files without
 * affecting the others.
 */
using System;
using System.IO;
using System.Linq;
using Quarovan.FlowSlide.Data.IO;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Xunit;

namespace Quarovan.FlowSlide.Data.Tests
{
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps instances, including ones running in parallel, from
        /// sharing a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "flowslide-import-" + Guid.NewGuid().ToString("N"));

        public ImportTests()
        {
            // L1 runs from (1000, 2000) along (0.6, 0.8): local X 0, 10, 70 and 110. The third
            // surface line row cannot be read.
            Directory.CreateDirectory(folder);
            // L2 lies on the X axis, so its local X values are 0, 30 and 60. The L3 row is the
            // fourth line of the file, counting the header as the first, and the log message must
            // give that number.
            File.WriteAllLines(Path.Combine(folder, "surfacelines.csv"), new[]
            {
                "LOCATIONID;X1;Y1;Z1;X2;Y2;Z2;X3;Y3;Z3;X4;Y4;Z4",
                "L1;1000;2000;-12;1006;2008;-11;1042;2056;-1;1066;2088;2",
                "L2;0;0;-10;30;0;0;60;0;1",
                "L3;5;abc;1;6;0;2"
            });
            // For L1, the three points coincide with the second, third and fourth geometry points.
            File.WriteAllLines(Path.Combine(folder, "characteristicpoints.csv"), new[]
            {
                "LOCATIONID;X_DikeToeAtPolder;Y_DikeToeAtPolder;Z_DikeToeAtPolder;X_DitchDikeSide;Y_DitchDikeSide;Z_DitchDikeSide;X_UserDefined;Y_UserDefined;Z_UserDefined",
                "L1;1006;2008;-11;1042;2056;-1;1066;2088;2",
                "L2;0;0;-10;30;0;0;-1;-1;-1"
            });
            // P1 has two layers, with tops at 5 and −15; P2 has one layer, with its top at 3.
            File.WriteAllLines(Path.Combine(folder, "soilprofiles.csv"), new[]
            {
                "soilprofile_id;top_level;soil_name", "P1;5;Sand", "P1;-15;Clay", "P2;3;Sand"
            });
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static ImportProjectDataFromDAMCsvFiles Importer(string folder)
        {
            // Only Sand and Clay are known, so any other soil name in a profile is unknown to the
            // import.
            var soils = new SoilList();
            soils.Soils.Add(new Soil { Name = "Sand", SoilType = SoilType.Sand });
            soils.Soils.Add(new Soil { Name = "Clay", SoilType = SoilType.Clay });
            return new ImportProjectDataFromDAMCsvFiles { ImportFolder = folder, Soils = soils };
        }

        [Fact]
        public void ImportGivesSelectableLinesInLocalCoordinatesAndProfilesWithTheirSoils()
        {
            ImportProjectDataFromDAMCsvFiles importer = Importer(folder);

            importer.UpdateSelectorLists();
            importer.SurfaceLineSelectorList.Single(s => s.Id == "L1").Selected = true;
            importer.SoilProfileSelectorList.Single(s => s.Id == "P1").Selected = true;

            Assert.Equal(new[] { "L1", "L2" }, importer.SurfaceLineSelectorList.Select(s => s.Id));
            Assert.Equal(new[] { "P1", "P2" }, importer.SoilProfileSelectorList.Select(s => s.Id));

            SurfaceLine2 line = importer.SelectedSurfaceLine;
            // Rounding to 9 decimals absorbs floating-point error from projecting the world
            // coordinates onto the line.
            Assert.Equal(new[] { 0.0, 10, 70, 110 }, line.Geometry.Points.Select(p => Math.Round(p.X, 9)));
            Assert.Equal(new[] { -12.0, -11, -1, 2 }, line.Geometry.Points.Select(p => p.Z));
            Assert.All(line.Geometry.Points, p => Assert.Equal(0, p.Y));
            GeometryPoint toe = line.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);
            // The test uses Same, not Equal, because the characteristic points are the geometry's
            // own point objects.
            Assert.Same(line.Geometry.Points[1], toe);
            Assert.Same(line.Geometry.Points[2], line.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchDikeSide));
            // The user-defined point is not a flow-slide point: the import drops its type.
            Assert.Null(line.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.UserDefined));
            // Every geometry point keeps an entry among the characteristic points, so dropping the
            // user-defined type does not drop the point.
            Assert.Equal(line.Geometry.Points.Count, line.CharacteristicPoints.Count);

            SoilProfile1D profile = importer.SelectedSoilProfile;
            Assert.Equal(new[] { "Sand", "Clay" }, profile.Layers.Select(l => l.Soil.Name));
            Assert.Same(importer.Soils.Soils[0], profile.Layers[0].Soil);
            // A layer's bottom is the top of the layer below it, so Sand runs from 5 down to −15.
            Assert.Equal(-15, profile.Layers[0].BottomLevel);

            // There is exactly one message, for the unreadable L3 row, numbered by its line in the
            // file.
            string message = Assert.Single(importer.ImportCsvLogMessages).Message;
            Assert.Contains("surfacelines.csv, line 4", message);
        }

        [Fact]
        public void ASoilMissingFromTheListIsReportedAndItsLayerLeftOut()
        {
            // The appended row becomes the fifth line, after the header and three rows.
            File.AppendAllText(Path.Combine(folder, "soilprofiles.csv"), "P2;-5;Peat" + Environment.NewLine);
            ImportProjectDataFromDAMCsvFiles importer = Importer(folder);

            importer.UpdateSelectorLists();
            importer.SoilProfileSelectorList.Single(s => s.Id == "P2").Selected = true;

            // P2 keeps only its Sand layer; the Peat layer is dropped, and the log names both the
            // line and the soil.
            Assert.Single(importer.SelectedSoilProfile.Layers);
            Assert.Contains(importer.ImportCsvLogMessages, m => m.Message.Contains("soilprofiles.csv, line 5") && m.Message.Contains("Peat"));
        }

        [Fact]
        public void AMissingFileStopsTheImportNamingTheFile()
        {
            File.Delete(Path.Combine(folder, "characteristicpoints.csv"));
            ImportProjectDataFromDAMCsvFiles importer = Importer(folder);

            // The exception is thrown by UpdateSelectorLists, not when the importer is created.
            var exception = Assert.Throws<ImportProjectDataFromDAMCsvFilesException>(() => importer.UpdateSelectorLists());

            Assert.Contains("characteristicpoints.csv", exception.Message);
        }
    }
}
