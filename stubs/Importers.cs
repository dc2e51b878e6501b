// Stand-in for the maker's Quarovan.Geotechnics.IO.Importers (DAM csv importers) and the
// coordinate converter of Quarovan.Geometry, with the members that the FlowSlide data library
// calls. Files are ';'-separated with a header line; numbers use a '.' decimal point.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.Logging;

namespace Quarovan.Geometry
{
    /// <summary>
    /// Converts a line of global X, Y, Z points in place into local coordinates: X the distance
    /// along the line's direction from its first point to its last, Y 0, Z kept.
    /// </summary>
    public class CoordinateSystemConverter
    {
        private double originX, originY, directionX = 1, directionY;

        public void DefineGlobalXYZBasedOnLine(GeometryPointString line)
        {
            GeometryPoint first = line.Points[0];
            GeometryPoint last = line.Points[line.Points.Count - 1];
            originX = first.X;
            originY = first.Y;
            double length = Math.Sqrt((last.X - first.X) * (last.X - first.X) + (last.Y - first.Y) * (last.Y - first.Y));
            if (length > 0)
            {
                directionX = (last.X - first.X) / length;
                directionY = (last.Y - first.Y) / length;
            }
        }

        public void ConvertGlobalXYZToLocalXZ(GeometryPointString line)
        {
            foreach (GeometryPoint point in line.Points)
            {
                point.X = (point.X - originX) * directionX + (point.Y - originY) * directionY;
                point.Y = 0;
            }
        }
    }
}

namespace Quarovan.Geotechnics.IO.Importers
{
    /// <summary>Reads the rows of a ';'-separated file with a header; unreadable rows are reported.</summary>
    public abstract class CsvImporter
    {
        private readonly List<LogMessage> errorMessages = new List<LogMessage>();

        public List<LogMessage> ErrorMessages
        {
            get { return errorMessages; }
        }

        protected void ReadRows(string path, Action<string[], string[]> readRow)
        {
            string[] lines = File.ReadAllLines(path);
            string[] header = lines.Length > 0 ? Split(lines[0]) : new string[0];
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    readRow(header, Split(lines[i]));
                }
                catch (FormatException e)
                {
                    string message = string.Format("{0}, line {1}: {2}", Path.GetFileName(path), i + 1, e.Message);
                    errorMessages.Add(new LogMessage(LogMessageType.Error, this, message));
                }
            }
        }

        protected static double Parse(string text)
        {
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException(string.Format("'{0}' is not a number", text));
            }
            return value;
        }

        private static string[] Split(string line)
        {
            return line.Split(';').Select(s => s.Trim()).ToArray();
        }
    }

    /// <summary>surfacelines.csv: LOCATIONID;X1;Y1;Z1;...;Xn;Yn;Zn, one line a location.</summary>
    public class SurfaceLinesImporter : CsvImporter
    {
        public List<SurfaceLine2> ReadSurfacesLines(string path)
        {
            var surfaceLines = new List<SurfaceLine2>();
            ReadRows(path, (header, row) =>
            {
                double[] values = row.Skip(1).Where(s => s.Length > 0).Select(Parse).ToArray();
                if (values.Length < 6 || values.Length % 3 != 0)
                {
                    throw new FormatException("the coordinates are not X;Y;Z triples of at least two points");
                }
                var surfaceLine = new SurfaceLine2 { Name = row[0] };
                for (int i = 0; i < values.Length; i += 3)
                {
                    surfaceLine.AddCharacteristicPoint(new GeometryPoint(values[i], values[i + 1], values[i + 2]));
                }
                surfaceLines.Add(surfaceLine);
            });
            return surfaceLines;
        }
    }

    /// <summary>
    /// characteristicpoints.csv: LOCATIONID, then X_type;Y_type;Z_type per characteristic point type
    /// name (-1;-1;-1 for an absent point). A point binds to the line's geometry point at its
    /// coordinates; columns of unknown types are skipped.
    /// </summary>
    public class CharacteristicPointsImporter : CsvImporter
    {
        private const double Tolerance = 1e-3;

        public void Read(string path, List<SurfaceLine2> surfaceLines)
        {
            ReadRows(path, (header, row) =>
            {
                SurfaceLine2 surfaceLine = surfaceLines.FirstOrDefault(l => l.Name == row[0]);
                if (surfaceLine == null)
                {
                    throw new FormatException(string.Format("no surface line has the location id '{0}'", row[0]));
                }
                for (int column = 1; column + 2 < header.Length && column + 2 < row.Length; column += 3)
                {
                    CharacteristicPointType type;
                    if (!header[column].StartsWith("X_") ||
                        !Enum.TryParse(header[column].Substring(2), out type))
                    {
                        continue;
                    }
                    double x = Parse(row[column]), y = Parse(row[column + 1]), z = Parse(row[column + 2]);
                    if (x == -1 && y == -1 && z == -1)
                    {
                        continue;
                    }
                    Bind(surfaceLine, type, x, y, z);
                }
            });
        }

        private void Bind(SurfaceLine2 surfaceLine, CharacteristicPointType type, double x, double y, double z)
        {
            List<CharacteristicPoint> entries = surfaceLine.CharacteristicPoints.Entries;
            int index = entries.FindIndex(e => Math.Abs(e.X - x) < Tolerance && Math.Abs(e.GeometryPoint.Y - y) < Tolerance &&
                                               Math.Abs(e.Z - z) < Tolerance);
            if (index < 0)
            {
                throw new FormatException(string.Format("{0} of '{1}' does not lie on its surface line", type, surfaceLine.Name));
            }
            if (entries[index].CharacteristicPointType == CharacteristicPointType.None)
            {
                entries[index].CharacteristicPointType = type;
            }
            else
            {
                entries.Insert(index + 1, new CharacteristicPoint(entries[index].GeometryPoint, type));
            }
        }
    }

    /// <summary>
    /// soilprofiles.csv: soilprofile_id;top_level;soil_name, one row a layer. Layers come top to
    /// bottom with their soils taken by name from the given list; a soil the list lacks is reported
    /// and its row skipped. A profile's bottom lies LowestLayerThickness below its lowest top.
    /// </summary>
    public class SoilProfilesImporter : CsvImporter
    {
        public const double LowestLayerThickness = 20;

        public List<SoilProfile1D> ReadSoilProfiles(string path, SoilList soils)
        {
            var profiles = new List<SoilProfile1D>();
            ReadRows(path, (header, row) =>
            {
                if (row.Length < 3)
                {
                    throw new FormatException("a row needs soilprofile_id;top_level;soil_name");
                }
                double top = Parse(row[1]);
                Soil soil = soils == null ? null : soils.Soils.FirstOrDefault(s => s.Name == row[2]);
                if (soil == null)
                {
                    throw new FormatException(string.Format("the soil '{0}' is not in the soil list", row[2]));
                }
                SoilProfile1D profile = profiles.FirstOrDefault(p => p.Name == row[0]);
                if (profile == null)
                {
                    profile = new SoilProfile1D { Name = row[0] };
                    profiles.Add(profile);
                }
                int index = profile.Layers.Count(l => l.TopLevel > top);
                profile.Layers.Insert(index, new SoilLayer1D { Id = row[0] + "_" + top.ToString(CultureInfo.InvariantCulture), Name = soil.Name, TopLevel = top, Soil = soil });
                profile.BottomLevel = profile.Layers.Last().TopLevel - LowestLayerThickness;
            });
            return profiles;
        }
    }
}
