// Stand-in for the maker's Quarovan.Geotechnics library (soils, 1D soil profiles, surface lines with
// characteristic points, water basin, mechanism filter, old-line converter): only the members that
// the FlowSlide data library calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Quarovan.Geometry;
using Quarovan.Geotechnics.GeotechnicalGeometry;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.Units;

namespace Quarovan.Geotechnics
{
    public class WaterBasin
    {
        public double WaterLevel { get; set; }
        public SurfaceLine2 SurfaceLine2 { get; set; }
        public SurfaceLine SurfaceLine { get; set; }
    }
}

namespace Quarovan.Geotechnics.GeotechnicalGeometry
{
    /// <summary>The geometry of a surface line.</summary>
    public class LocalizedGeometryPointString : GeometryPointString
    {
    }

    public class SoilSurfaceProfile
    {
        public SoilProfile1D SoilProfile { get; set; }
        public SurfaceLine2 SurfaceLine2 { get; set; }
        public SurfaceLine SurfaceLine { get; set; }
    }
}

namespace Quarovan.Geotechnics.Soils
{
    public enum SoilType
    {
        Sand,
        Gravel,
        Clay,
        Peat,
        Loam
    }

    /// <summary>
    /// A soil. Diameters in m, friction angle in degrees, relative density in %, unit weights in
    /// kN/m3, porosity as a fraction.
    /// </summary>
    public class Soil
    {
        public string Name { get; set; }
        public SoilType SoilType { get; set; }
        [Unit(UnitType.Angle)]
        public double FrictionAngle { get; set; }

        [Unit(UnitType.m)]
        public double DiameterD15 { get; set; }

        [Unit(UnitType.m)]
        public double DiameterD50 { get; set; }

        public double RelativeDensity { get; set; }
        public double StateParameter { get; set; }
        public double GammaKorrel { get; set; }
        public double Porosity { get; set; }
        public double AbovePhreaticLevel { get; set; }
        public double BelowPhreaticLevel { get; set; }
        public double FlowWidth { get; set; }
        public double ParM { get; set; }
        public double ParR { get; set; }
        public double ParS2 { get; set; }
        public double ParU { get; set; }
        public double ParV { get; set; }
        public double Ks0 { get; set; }
        public double Gee { get; set; }
        public double Evoldm { get; set; }

        /// <summary>The submerged unit weight: (1 - porosity) (grain unit weight - gammaWater).</summary>
        public double GetGamma(double gammaWater)
        {
            return (1 - Porosity) * (GammaKorrel - gammaWater);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SoilList
    {
        private readonly List<Soil> soils = new List<Soil>();

        public List<Soil> Soils
        {
            get { return soils; }
        }
    }

    public class SoilLayer
    {
        public Soil Soil { get; set; }
    }

    /// <summary>
    /// A layer of a 1D profile; its bottom is the top of the next layer down, or the profile bottom.
    /// </summary>
    public class SoilLayer1D : SoilLayer
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double TopLevel { get; set; }
        internal SoilProfile1D Profile { get; set; }

        public double BottomLevel
        {
            get { return Profile.GetBottomLevel(this); }
        }

        public double Height
        {
            get { return TopLevel - BottomLevel; }
        }

        /// <summary>A new list of the layers below this one.</summary>
        public List<SoilLayer1D> AllLayersBelow()
        {
            return Profile.Layers.Skip(Profile.Layers.IndexOf(this) + 1).ToList();
        }
    }

    /// <summary>
    /// A 1D soil profile: layers from top (index 0) to bottom, above BottomLevel.
    /// </summary>
    public class SoilProfile1D : ICloneable
    {
        private readonly LayerCollection layers;

        public SoilProfile1D()
        {
            layers = new LayerCollection(this);
        }

        public string Name { get; set; }
        public double BottomLevel { get; set; }

        public Collection<SoilLayer1D> Layers
        {
            get { return layers; }
        }

        public int LayerCount
        {
            get { return layers.Count; }
        }

        public double GetBottomLevel(SoilLayer1D layer)
        {
            int index = layers.IndexOf(layer);
            return index + 1 < layers.Count ? layers[index + 1].TopLevel : BottomLevel;
        }

        /// <summary>
        /// The index of the layer holding level z, the upper layer on a boundary; 0 above the
        /// profile and the last index below it.
        /// </summary>
        public int GetLayerIndexAtCoordinate(double z)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                if (z >= layers[i].BottomLevel)
                {
                    return i;
                }
            }
            return layers.Count - 1;
        }

        /// <summary>A copy with copies of the layers; the soils are shared.</summary>
        public object Clone()
        {
            var clone = new SoilProfile1D { Name = Name, BottomLevel = BottomLevel };
            foreach (SoilLayer1D layer in layers)
            {
                clone.Layers.Add(new SoilLayer1D { Id = layer.Id, Name = layer.Name, TopLevel = layer.TopLevel, Soil = layer.Soil });
            }
            return clone;
        }

        public override string ToString()
        {
            return Name;
        }

        private class LayerCollection : Collection<SoilLayer1D>
        {
            private readonly SoilProfile1D owner;

            public LayerCollection(SoilProfile1D owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, SoilLayer1D item)
            {
                item.Profile = owner;
                base.InsertItem(index, item);
            }

            protected override void SetItem(int index, SoilLayer1D item)
            {
                item.Profile = owner;
                base.SetItem(index, item);
            }
        }
    }
}

namespace Quarovan.Geotechnics.SurfaceLines
{
    /// <summary>
    /// Characteristic point types. Names of one physical point share one value; the values rise
    /// along X from the channel (small X) to the dike.
    /// </summary>
    public enum CharacteristicPointType
    {
        None = 0,

        /// <summary>Deepest point of the channel.</summary>
        DitchCenterSafetyLine = 10,

        /// <summary>Lower bound of the breach-growth zone.</summary>
        DitchBottom = 15,

        /// <summary>Toe of the underwater slope.</summary>
        DikeToeAtPolder = 20,
        VoetBuitenwaarts = DikeToeAtPolder,
        BottomInnerToe = DikeToeAtPolder,
        TeenKanaalBeschoeiing = DikeToeAtPolder,

        /// <summary>Crest of the underwater slope.</summary>
        DitchDikeSide = 30,
        KruinBinnenwaarts = DitchDikeSide,
        TopInner = DitchDikeSide,
        DikeTopAtRiver = DitchDikeSide,

        /// <summary>A point on the foreland, landward of the crest.</summary>
        DitchPolderSide = 40,
        VoorlandPunt = 45,

        /// <summary>End of the foreland at the dike toe.</summary>
        DikeToeAtRiver = 50,
        EindeVoorland = DikeToeAtRiver,
        TopOuter = DikeToeAtRiver,
        Ghellingsbewapening = DikeToeAtRiver,

        NeededCharacteristicPoint = 60,
        UserDefined = 100
    }

    /// <summary>A type given to a geometry point of a surface line.</summary>
    public class CharacteristicPoint
    {
        public CharacteristicPoint(GeometryPoint geometryPoint, CharacteristicPointType characteristicPointType)
        {
            GeometryPoint = geometryPoint;
            CharacteristicPointType = characteristicPointType;
        }

        public GeometryPoint GeometryPoint { get; set; }
        public CharacteristicPointType CharacteristicPointType { get; set; }

        public double X
        {
            get { return GeometryPoint.X; }
        }

        public double Z
        {
            get { return GeometryPoint.Z; }
        }

        public static implicit operator GeometryPoint(CharacteristicPoint point)
        {
            return point.GeometryPoint;
        }
    }

    /// <summary>
    /// The characteristic points of a surface line: one entry per geometry point, in geometry order,
    /// None for a plain point.
    /// </summary>
    public class CharacteristicPointSet : IEnumerable<CharacteristicPoint>
    {
        private readonly List<CharacteristicPoint> points = new List<CharacteristicPoint>();

        public int Count
        {
            get { return points.Count; }
        }

        public CharacteristicPoint this[int index]
        {
            get { return points[index]; }
        }

        /// <summary>The geometry point of the first entry of the type, or null.</summary>
        public GeometryPoint GetGeometryPoint(CharacteristicPointType type)
        {
            return points.FirstOrDefault(p => p.CharacteristicPointType == type)?.GeometryPoint;
        }

        /// <summary>
        /// Removes the type from its point: the entry goes when its point has another entry, else it
        /// becomes a plain (None) entry, so the geometry point keeps its entry.
        /// </summary>
        public void Remove(CharacteristicPoint point)
        {
            if (points.Count(p => p.GeometryPoint == point.GeometryPoint) > 1)
            {
                points.Remove(point);
            }
            else
            {
                point.CharacteristicPointType = CharacteristicPointType.None;
            }
        }

        internal List<CharacteristicPoint> Entries
        {
            get { return points; }
        }

        public IEnumerator<CharacteristicPoint> GetEnumerator()
        {
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A surface line: its geometry and the characteristic points bound to the geometry's points.
    /// </summary>
    public class SurfaceLine2 : IDisposable
    {
        private readonly CharacteristicPointSet characteristicPoints = new CharacteristicPointSet();

        public SurfaceLine2()
        {
            Geometry = new LocalizedGeometryPointString();
        }

        public string Name { get; set; }
        public LocalizedGeometryPointString Geometry { get; set; }

        public CharacteristicPointSet CharacteristicPoints
        {
            get { return characteristicPoints; }
        }

        /// <summary>
        /// Adds the point itself to the geometry, with one entry per type (one None entry without).
        /// </summary>
        public void AddCharacteristicPoint(GeometryPoint point, params CharacteristicPointType[] types)
        {
            Geometry.Points.Add(point);
            foreach (CharacteristicPointType type in types.DefaultIfEmpty(CharacteristicPointType.None))
            {
                characteristicPoints.Entries.Add(new CharacteristicPoint(point, type));
            }
        }

        /// <summary>Sorts the geometry by X; the entries follow their points.</summary>
        public void SortPoints()
        {
            Geometry.SortPointsByXAscending();
            List<CharacteristicPoint> entries = characteristicPoints.Entries;
            var sorted = entries.OrderBy(p => Geometry.Points.IndexOf(p.GeometryPoint)).ToList();
            entries.Clear();
            entries.AddRange(sorted);
        }

        /// <summary>A copy with new points; the copied entries are bound to the copy's points.</summary>
        public SurfaceLine2 FullDeepClone()
        {
            var clone = new SurfaceLine2 { Name = Name };
            var copies = new Dictionary<GeometryPoint, GeometryPoint>();
            foreach (GeometryPoint point in Geometry.Points)
            {
                copies[point] = new GeometryPoint(point);
                clone.Geometry.Points.Add(copies[point]);
            }
            foreach (CharacteristicPoint entry in characteristicPoints)
            {
                GeometryPoint copy;
                if (!copies.TryGetValue(entry.GeometryPoint, out copy))
                {
                    copy = new GeometryPoint(entry.GeometryPoint);
                }
                clone.characteristicPoints.Entries.Add(new CharacteristicPoint(copy, entry.CharacteristicPointType));
            }
            return clone;
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The obsolete surface line: a name and points.</summary>
    public class SurfaceLine
    {
        private readonly List<GeometryPoint> points = new List<GeometryPoint>();

        public string Name { get; set; }

        public List<GeometryPoint> Points
        {
            get { return points; }
        }
    }
}

namespace Quarovan.Geotechnics.Converter
{
    public class OldSurfaceLineToNewConverter
    {
        /// <summary>A new surface line with the old line's name and copies of its points.</summary>
        public SurfaceLine2 Convert(SurfaceLine surfaceLine)
        {
            var converted = new SurfaceLine2 { Name = surfaceLine.Name };
            foreach (GeometryPoint point in surfaceLine.Points)
            {
                converted.AddCharacteristicPoint(new GeometryPoint(point));
            }
            return converted;
        }
    }
}

namespace Quarovan.Geotechnics.Mechanisms
{
    public enum Mechanism
    {
        FlowSlide,
        UpliftFailure
    }

    public static class MechanismSupport
    {
        private static readonly CharacteristicPointType[] upliftFailurePoints =
        {
            CharacteristicPointType.DitchCenterSafetyLine, CharacteristicPointType.DikeToeAtPolder, CharacteristicPointType.DitchDikeSide,
            CharacteristicPointType.DitchPolderSide, CharacteristicPointType.DikeToeAtRiver
        };

        static MechanismSupport()
        {
            Mechanisms = new[] { Mechanism.FlowSlide };
        }

        public static Mechanism[] Mechanisms { get; set; }

        /// <summary>
        /// Whether a point of the type matters to one of the Mechanisms: under UpliftFailure the
        /// points the flow-slide stages require, under FlowSlide every type but UserDefined (plain
        /// points included).
        /// </summary>
        public static bool IsMechanismVisible(CharacteristicPointType type)
        {
            return Mechanisms.Any(m => m == Mechanism.UpliftFailure
                                           ? upliftFailurePoints.Contains(type)
                                           : type != CharacteristicPointType.UserDefined);
        }
    }
}

namespace Quarovan.Geotechnics.ConePenetrationTest
{
    public class ConePenetrationTestData
    {
        private readonly List<ConePenetrationTestDataRow> rows = new List<ConePenetrationTestDataRow>();

        public double X { get; set; }

        public List<ConePenetrationTestDataRow> CPTDatarows
        {
            get { return rows; }
        }
    }

    public class ConePenetrationTestDataRow
    {
        public double Level { get; set; }
        public double qc { get; set; }
        public double friction { get; set; }
        public double WaterPressure { get; set; }
    }
}
