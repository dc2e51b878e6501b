/*
 * Describes a slope: the lower and optional upper part (a knik exists when Hoogte2 is above 0),
 * the water level and a soil profile, and derives an imaginary, fully submerged slope whose crest
 * is raised by the soil above water. ComputeImaginarySlope grid-searches the crest and toe offsets
 * of that imaginary slope and stores them in x1min and x2min. CorrectedBottomLength,
 * CorrectedBeta, CorrectedWidth and UpdateXY read those offsets, so they depend on a prior search;
 * until one runs, both offsets are 0. UpdateXY turns each SliqInfo grid cell's slope-aligned
 * coordinates into X and Z, writing them into the cell. The chart series builders and the soil
 * lookup then read those X and Z values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Quarovan.Geotechnics.Soils;
using Quarovan.Mathematics;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.Logging;
using Quarovan.Standard.Series;
using Quarovan.Standard.Validation;
using Quarovan.Standard.IO.Xml;

namespace Quarovan.FlowSlide.Data {
	public class Sliq2DModel {
		/// <summary>
		/// Horizontal distance that the water-level lines extend left of the crest (x = 0) and
		/// right of the toe in the chart series.
		/// </summary>
		private const int diagramOffset = 30;

		private double alfa;

		private double beta = 0.2;

		private bool fillHoles = true;

		private double gammaWater = 9.81236;

		private double hoogte1 = 20;

		private double hoogte2;

		private bool knik;

		/// <summary>
		/// Best-candidate points from ComputeImaginarySlope, kept only so GetHelpSeries can draw
		/// them.
		/// </summary>
		private Point2D minIntersectBottomPoint = new Point2D();

		private Point2D minIntersectTopPoint = new Point2D();

		private Point2D minWLPoint = new Point2D();

		private Point2D minX1Point = new Point2D();

		private Point2D minX2Point = new Point2D();

		private int pointSize = 8;

		private Quarovan.Geotechnics.Soils.SoilProfile1D soilProfile = new Quarovan.Geotechnics.Soils.SoilProfile1D();

		private bool showImaginaryEmbankment;

		private bool showImaginaryPoints;

		private bool showStablePoints;

		/// <summary>
		/// Grid of calculation cells, assigned from outside and excluded from XML; the series
		/// builders and UpdateXY read and modify its cells.
		/// </summary>
		private Quarovan.FlowSlide.Data.SliqInfo[,] sliqInfo;

		private double sr;

		private bool variableBeta;

		private double waterLevel = 20;

		/// <summary>
		/// Horizontal offsets of the imaginary crest and toe found by ComputeImaginarySlope; they
		/// stay 0 until it runs or when no candidate is found.
		/// </summary>
		private double x1min;

		private double x2min;

		private int xmax = 25;

		private int ymax = 20;

		public Sliq2DModel() {
			// Adds one layer so that TopSoil, which reads Layers[0], resolves on a new model.
			this.SoilProfile.Layers.Add(new Quarovan.Geotechnics.Soils.SoilLayer1D { Soil = new Soil()});
		}

		#region Properties

		[Category("Calculation")]
		[Description("Number of grid points in x-direction")]
		[Label("Grid points in X-direction")]
		[XmlCategory("Input")]
		public int XMax {
			get { return this.xmax; }
			set { this.xmax = value; }
		}

		[Category("Calculation")]
		[Description("Number of grid points in y-direction")]
		[Label("Grid points in Y-direction")]
		[XmlCategory("Input")]
		public int YMax {
			get { return this.ymax; }
			set { this.ymax = value; }
		}

		[Category("Calculation")]
		[Description("Geeft aan of de beta waarde automatisch gevarieerd wordt")]
		[Label("Variable Beta")]
		[XmlCategory("Input")]
		public bool VariableBeta {
			get { return this.variableBeta; }
			set { this.variableBeta = value; }
		}

		[Category("Calculation")]
		[Description("Indicates whether holes are regarded as instable points")]
		[Label("Fill Holes")]
		[XmlCategory("Input")]
		public bool FillHoles {
			get { return this.fillHoles; }
			set { this.fillHoles = value; }
		}

		[Category("Geometry")]
		[Description("Geeft aan of er met knik gerekend moet worden")]
		[XmlCategory("Input")]
		[Browsable(false)]
		public bool Knik => this.Hoogte2 > 0;

		[Category("Geometry")]
		[Description("Hoogte onderste deel talud")]
		[Label("Height [m]")]
		[Format("F3")]
		[Minimum(1.0, true, 1e-6)]
		[XmlCategory("Input")]
		public double Hoogte1 {
			get { return this.hoogte1; }
			set { this.hoogte1 = value; }
		}

		[Category("Geometry")]
		[Description("Hoogte bovenste deel talud")]
		[Label("Hoogte boven knik [m]")]
		[Minimum(0.0, true, 1e-6)]
		[XmlCategory("Input")]
		[Browsable(false)]
		public double Hoogte2 {
			get { return this.hoogte2; }
			set { this.hoogte2 = value; }
		}

		[Category("Water")]
		[Description("Waterstand")]
		[Label("Water Level [m]")]
		[Minimum(0.0, true, 1e-6)]
		[XmlCategory("Input")]
		public double WaterLevel {
			get { return this.waterLevel; }
			set { this.waterLevel = value; }
		}

		[Category("Geometry")]
		[Description("Tangens hoek van de bovenste taludhelling bij knik")]
		[Label("Tangens hoek boven knik")]
		[XmlCategory("Input")]
		[Browsable(false)]
		public double Alfa {
			get { return this.alfa; }
			set { this.alfa = value; }
		}

		[Category("Geometry")]
		[Description("Tangens hoek van de onderste taludhelling bij knik of anders van de gehele helling")]
		[Label("Tangient Angle []")]
		[Minimum(0.025, true, 1e-6)]
		[Maximum(0.8, true, 1e-6)]
		[XmlCategory("Input")]
		public double Beta {
			get { return this.beta; }
			set { this.beta = value; }
		}

		[Category("Water")]
		[Description("Volumegewicht water")]
		[Label("Unit Weight Water [kN/m3]")]
		[Minimum(1.0, true, 1e-6)]
		[Format("F3")]
		[XmlCategory("Input")]
		public double GammaWater {
			get { return this.gammaWater; }
			set { this.gammaWater = value; }
		}

		[Category("Water")]
		[Description("Applies to soil above phreatic level")]
		[Label("sr [-]")]
		[Minimum(0.0, true, 1e-6)]
		[Maximum(1.0, true, 1e-6)]
		[Format("F3")]
		[XmlCategory("Input")]
		public double Sr {
			get { return this.sr; }
			set { this.sr = value; }
		}

		[Browsable(false)]
		public double HeightAboveWaterLevel {
			get {
				// Dry height of the slope above the water line, which is negative when the water
				// stands above the crest.
				var waardeBovenWaterspiegel = Hoogte1 + Hoogte2 - WaterLevel;
				if (waardeBovenWaterspiegel > 0) {
					// Converts that dry height into an equivalent submerged height: (1 - Porosity)
					// cancels, leaving h*(1+w)*GammaKorrel/(GammaKorrel - GammaWater); with h = 5,
					// w = 0, GammaKorrel = 26.5 and GammaWater = 9.81236 this gives about 7.94.
					return (waardeBovenWaterspiegel *
					        (1.0 + WaterGehalte) *
					        (1.0 - TopSoil.Porosity) *
					        TopSoil.GammaKorrel/
					        ((1.0 - TopSoil.Porosity) *
					         (TopSoil.GammaKorrel - GammaWater)));
				}
				// Returned unchanged when not positive, so CorrectedHeight = WaterLevel + this
				// value then equals Hoogte1 + Hoogte2.
				return waardeBovenWaterspiegel;
			}
		}

		[Category("Water")]
		[Description("Verhoging van het talud om een volledig onder water staand talud te simuleren")]
		[Label("Imaginary elevation [m]")]
		[Format("F3")]
		public double ImaginaryElevation => WaterLevel + HeightAboveWaterLevel - Hoogte1 - Hoogte2;

		[Category("Water")]
		[Description("Watergehalte in de grond")]
		[Label("Watergehalte []")]
		[Format("F3")]
		public double WaterGehalte =>
			(Sr *
			 (GammaWater/((1.0 - TopSoil.Porosity)*TopSoil.GammaKorrel) -
			  GammaWater/TopSoil.GammaKorrel));

		[Category("Geometry")]
		[Description("Totale hoogte van het talud")]
		[Label("Height [m]")]
		[Format("F3")]
		[Browsable(false)]
		public double Height => Knik ? Hoogte1 + Hoogte2 : Hoogte1;

		[Category("Imaginary Geometry")]
		[Description("Gecorrigeerde totale hoogte van het talud")]
		[Label("Corrected height [m]")]
		[Format("F3")]
		public double CorrectedHeight => WaterLevel + HeightAboveWaterLevel;

		[Category("Geometry")]
		[Description("Totale breedte langs het talud")]
		[Label("Embankment length [m]")]
		[Format("F3")]
		public double Width {
			get {
				// 1/sin(atan(t)) is the slope length per metre of height for tangent t; with
				// Height = 20 and Beta = 0.2 the length is 20/0.19612, about 101.98 m.
				return Knik
					       ? Hoogte2/Math.Sin(Math.Atan(Alfa)) + Hoogte1/Math.Sin(Math.Atan(Beta))
					       : Height/Math.Sin(Math.Atan(Beta));
			}
		}

		[Category("Imaginary Geometry")]
		[Description("Gecorrigeerde totale breedte langs het talud")]
		[Label("Corrected embankment length [m]")]
		[Format("F3")]
		public double CorrectedWidth => CorrectedHeight/Math.Sin(Math.Atan(CorrectedBeta));

		[Category("Imaginary Geometry")]
		[Description("Gecorrigeerde tangens van de hoek van het talud")]
		[Label("Corrected Tangient Angle []")]
		[Format("F3")]
		public double CorrectedBeta => CorrectedHeight/CorrectedBottomLength;

		[Category("Imaginary Geometry")]
		[Label("Offset top [m]")]
		[Format("F3")]
		public double X1min => x1min;

		[Category("Imaginary Geometry")]
		[Label("Offset bottom [m]")]
		[Format("F3")]
		public double X2min => x2min;

		[Category("Geometry")]
		[Label("Bottom Length [m]")]
		[Format("F3")]
		public double BottomLength => GetXToe();

		[Category("Imaginary Geometry")]
		[Label("Corrected Bottom Length [m]")]
		[Format("F3")]
		public double CorrectedBottomLength => GetXToe() + x1min - x2min;

		[System.Xml.Serialization.XmlIgnore]
		[Browsable(false)]
		public SliqInfo[,] SliqInfo
		{
			get { return this.sliqInfo; }
			set { this.sliqInfo = value; }
		}

		[Category("View")]
		[Label("Show Stable Points")]
		public bool ShowStablePoints
		{
			get { return this.showStablePoints; }
			set { this.showStablePoints = value; }
		}

		[Category("View")]
		[Label("Show Imaginary Points")]
		public bool ShowImaginaryPoints
		{
			get { return this.showImaginaryPoints; }
			set { this.showImaginaryPoints = value; }
		}

		[Category("View")]
		[Label("Show Imaginary Embankment")]
		public bool ShowImaginaryEmbankment
		{
			get { return this.showImaginaryEmbankment; }
			set { this.showImaginaryEmbankment = value; }
		}

		[Category("View")]
		[Label("Point Size")]
		public int PointSize
		{
			get { return this.pointSize; }
			// Clamped so a point is always at least one pixel.
			set { this.pointSize = Math.Max(1, value); }
		}

		[System.Xml.Serialization.XmlIgnore]
		[Browsable(false)]
		public Soil TopSoil => SoilProfile.Layers[0].Soil;

		public Quarovan.Geotechnics.Soils.SoilProfile1D SoilProfile
		{
			get { return this.soilProfile; }
			set { this.soilProfile = value; }
		}

		#endregion

		#region Exported logic

		[Validate]
		public ValidationResult[] CheckHoogteAlfa()
		{
			// Knik is derived from Hoogte2, so these checks run only for a slope with a knik.
			if (this.Knik) {
				// Because Knik already requires hoogte2 > 0, the first clause can only fire when
				// hoogte2 is between 0 and 0.001 with a non-zero alfa.
				if ((this.hoogte2 < 0.001 && Math.Abs(this.alfa) >= 0.0001) || (this.hoogte2 >= 0.001 && Math.Abs(this.alfa) < 0.0001)) {
					return new[] { new ValidationResult(ValidationResultType.Error, "The values for Height-2 and Angle should either be both equal to zero or both greater than zero") };
				}
			}

			// Null means no validation message.
			return null;
		}

		[Validate]
		public ValidationResult[] CheckHoogteVerhouding()
		{
			if (this.Knik) {
				// Divides by hoogte2, which is above 0 for a slope with a knik.
				if ((0.1 > (this.hoogte1 / this.hoogte2)) || (10.0 < (this.hoogte1 / this.hoogte2))) {
					// Fires when Height1 is more than ten times or less than a tenth of Height2.
					return new[] { new ValidationResult(ValidationResultType.Warning, "The calculation was made with an abnormal ratio for Height1/Height2. Therefor the results are very doubtfull.\nTo ensure an accurate calculation the folowing condition must met :0.1 <  ( Height1 / Height2 ) < 10.0") };
				}
			}

			return null;
		}

		/// <summary>
		/// Tries every whole-metre crest offset i and toe offset j from 0 to 99, 10,000 pairs in
		/// all, for a straight imaginary slope from (-i, correctedHeight) to (xToe - j, 0). It
		/// keeps the pair whose three triangles between that line and the profile have the smallest
		/// total area. Because the comparison is strict, ties keep the earliest pair in loop order
		/// (lowest i, then lowest j). If no pair qualifies, x1min and x2min stay 0 and the stored
		/// help points keep their earlier values.
		/// </summary>
		public void ComputeImaginarySlope() {
			this.x1min = 0.0;
			this.x2min = 0.0;
			var smallestArea = double.MaxValue;
			var x1Offset = 0.0;
			var x2Offset = 0.0;
			var correctedHeight = this.WaterLevel + this.HeightAboveWaterLevel;
			var xToe = GetXToe();
			// Where the real straight slope from height Hoogte1 + Hoogte2 at x = 0 to 0 at xToe
			// meets the water line; with xToe = 100, height 20 and WaterLevel 10 this is 50.
			var xAtWaterLevel = xToe*(1.0 - this.WaterLevel/(this.Hoogte1 + this.Hoogte2));
			for (var i = 0; i < 100; i++) {
				for (var j = 0; j < 100; j++) {
					x1Offset = i;
					x2Offset = j;
					var x1Point = new Point2D(-x1Offset, correctedHeight);
					var x2Point = new Point2D(xToe - x2Offset, 0.0);
					var topPoint = new Point2D(0.0, correctedHeight);
					var toePoint = new Point2D(xToe,0.0);
					var waterLevelPoint = new Point2D(xAtWaterLevel, this.WaterLevel );
					var intersectTopPoint = new Point2D();
					var intersectBottomPoint = new Point2D();
					Routines2D.DetermineIf2DLinesIntersectStrickly(x1Point, x2Point, topPoint, waterLevelPoint, ref intersectTopPoint);
					// The ref point may come back null; a new default point then takes its place
					// so the Y checks below do not dereference null.
					if (intersectTopPoint == null) {
						intersectTopPoint = new Point2D();
					}
					Routines2D.DetermineIf2DLinesIntersectStrickly(x1Point, x2Point, waterLevelPoint, toePoint, ref intersectBottomPoint);
					if (intersectBottomPoint == null) {
						intersectBottomPoint = new Point2D();
					}
					// A pair counts only if it crosses the upper profile segment between the water
					// line and the corrected crest height, and the lower segment between 0 and the
					// water line.
					var isCandidate = intersectTopPoint.Y <= correctedHeight && intersectTopPoint.Y >= this.WaterLevel && intersectBottomPoint.Y >= 0.0 && intersectBottomPoint.Y <= this.WaterLevel ;
					if (isCandidate) {
						// Sum of the triangle left of the upper crossing, the one around the
						// water-level point and the one at the toe.
						var area = Sliq2DModel.ComputeTriangleArea(x1Point, topPoint, intersectTopPoint) + Sliq2DModel.ComputeTriangleArea(intersectTopPoint, waterLevelPoint, intersectBottomPoint) + Sliq2DModel.ComputeTriangleArea(intersectBottomPoint, x2Point, toePoint);
						if (area < smallestArea) {
							this.x1min = x1Offset;
							this.x2min = x2Offset;
							smallestArea = area;
							this.minIntersectTopPoint = new Point2D(intersectTopPoint);
							this.minIntersectBottomPoint = new Point2D(intersectBottomPoint);
							this.minX1Point = new Point2D(x1Point);
							this.minX2Point = new Point2D(x2Point);
							this.minWLPoint = new Point2D(waterLevelPoint);
						}
					}
				}
			}
		}

		public static double ComputeTriangleArea(Point2D p1, Point2D p2, Point2D p3)
		{
			// Side lengths for Heron's formula below.
			var sideA = Routines2D.Compute2DDistance(p1.X, p1.Y, p2.X, p2.Y);
			var sideB = Routines2D.Compute2DDistance(p2.X, p2.Y, p3.X, p3.Y);
			var sideC = Routines2D.Compute2DDistance(p3.X, p3.Y, p1.X, p1.Y);
			// Heron's formula with the semi-perimeter. Rounding on a degenerate triangle can make
			// the product slightly negative, and Sqrt then returns NaN; NaN fails the "area <
			// smallestArea" test, so that candidate is skipped.
			var halfPerimeter = (sideA + sideB + sideC)/2.0;
			return Math.Sqrt(halfPerimeter*(halfPerimeter - sideA)*(halfPerimeter - sideB)*(halfPerimeter - sideC));
		}

		public double GetTaludLength()
		{
			// With no knik or a zero Alfa the upper part is left out, since sin(atan(0)) = 0 would
			// make its length infinite.
			if (!this.Knik || this.Alfa == 0.0) {
				return this.GetTaludLength(KnikPositie.OnderKnik);
			}
			return this.GetTaludLength(KnikPositie.OnderKnik) + this.GetTaludLength(KnikPositie.BovenKnik);
		}

		public double GetTaludLength(KnikPositie knikPositie)
		{
			switch (knikPositie) {
				case KnikPositie.BovenKnik:
					return this.Hoogte2/Math.Sin(Math.Atan(this.Alfa));
				case KnikPositie.OnderKnik:
					return this.Hoogte1/Math.Sin(Math.Atan(this.Beta));
				default:
					// Returned for any value other than the two defined positions.
					return -1.0;
			}
		}

		public double GetXLength(KnikPositie knikPositie)
		{
			switch (knikPositie) {
				case KnikPositie.BovenKnik:
					// Alfa and Beta are tangents, so the horizontal run is height divided by
					// tangent; with Hoogte1 = 20 and Beta = 0.2 the lower run is 100 m.
					return (this.Knik && this.Alfa != 0.0) ? (this.Hoogte2/this.Alfa) : 0.0;
				case KnikPositie.OnderKnik:
					return (this.Hoogte1/this.Beta);
				default:
					return -1.0;
			}
		}

		/// <summary>
		/// Horizontal distance from the crest at x = 0 to the toe.
		/// </summary>
		public double GetXToe() => this.GetXLength(KnikPositie.OnderKnik) + this.GetXLength(KnikPositie.BovenKnik);

		public double GetXKnik() => this.GetXLength(KnikPositie.BovenKnik);

		/// <summary>
		/// Rotates a cell's slope-aligned coordinates onto the imaginary slope. XRas runs down
		/// along it from the crest at (-x1min, CorrectedHeight), and YRas runs perpendicular into
		/// the soil. With CorrectedBeta = 0.2, XRas = 10 and YRas = 0, the cell lands at X = -x1min
		/// + 9.806 and Z = CorrectedHeight - 1.961. It writes X and Z into the cell.
		/// </summary>
		public void UpdateXY(SliqInfo sliqInfo) {
			var sinBeta = Math.Sin(Math.Atan(CorrectedBeta));
			var cosBeta = Math.Cos(Math.Atan(CorrectedBeta));
			sliqInfo.X = -this.x1min + sliqInfo.XRas*cosBeta - sliqInfo.YRas*sinBeta;
			sliqInfo.Z = this.CorrectedHeight - sliqInfo.XRas*sinBeta -sliqInfo.YRas*cosBeta;
		}

		/// <summary>
		/// Converts a distance measured along the real slope from its crest into a horizontal x,
		/// scaling the upper and lower parts separately when a knik exists.
		/// </summary>
		public double GetXAtXRas(double xTalud)
		{
			if (this.Knik && this.Alfa != 0.0) {
				var upperLength = GetTaludLength(KnikPositie.BovenKnik);
				if (xTalud < upperLength) {
					return xTalud*(this.GetXKnik()/upperLength);
				}
				var lowerLength = this.GetTaludLength(KnikPositie.OnderKnik);
				var lowerXLength = this.Hoogte1/this.Beta;
				return this.GetXKnik() + (xTalud - upperLength)*(lowerXLength/lowerLength);
			} else {
				// Uniform scaling by horizontal run over slope length; with xToe = 100 and a
				// length of 101.98, a distance of 50 maps to about 49.03.
				return xTalud*(this.GetXToe()/this.GetTaludLength());
			}
		}

		/// <summary>
		/// Surface elevation of the real slope at horizontal x, linear from Hoogte1 + Hoogte2 at x
		/// = 0 to Hoogte1 at the knik and then to 0 at the toe; with no knik, xToe = 100, Hoogte1 =
		/// 20 and x = 25 it returns 15.
		/// </summary>
		public double GetYAtX(double x)
		{
			if (this.Knik && this.Alfa != 0.0) {
				if (x < this.GetXKnik()) {
					return this.Hoogte1 + (this.GetXKnik() - x)*this.Hoogte2/this.GetXKnik();
				}
				x -= this.GetXKnik();
				return (this.GetXToe() - this.GetXKnik() - x)*this.Hoogte1/(this.GetXToe() - this.GetXKnik());
			} else {
				return (this.GetXToe() - x)*this.Hoogte1/this.GetXToe();
			}
		}

		/// <summary>
		/// Inverse of GetYAtX: the horizontal position where the real slope surface reaches height
		/// y.
		/// </summary>
		public double GetXAtY(double y)
		{
			if (this.Knik && this.Alfa != 0.0) {
				if (y > this.Hoogte1) {
					return (1.0 - (y - this.Hoogte1)/this.Hoogte2)*this.GetXKnik();
				}
				// After this shift y is 0 or negative, so the next line moves x right of the knik,
				// reaching the toe when y was 0.
				y -= this.Hoogte1;
				return this.GetXKnik() - y/this.Hoogte1*(this.GetXToe() - this.GetXKnik());
			} else {
				return (1.0 - y/this.Hoogte1)*this.GetXToe();
			}
		}

		/// <summary>
		/// Height of the surface above the given slope distance, lowered by yTalud.
		/// </summary>
		public double GetYAtTalud(double xTalud, double yTalud)
		{
			var x = this.GetXAtXRas(xTalud);
			return this.GetYAtX(x) - yTalud;
		}

		public double GetYBottom(int index)
		{
			// Returns the total slope height for every index; the index is not read.
			return this.Height;
		}

		#endregion

		public Series GetWaterLevelSeries() {
			// Filled area at WaterLevel spanning from diagramOffset left of the crest to
			// diagramOffset past the toe.
			return new Series("Water",SeriesType.Area) {
				XValues = new object[] { -1 * Sliq2DModel.diagramOffset, (GetXToe() + Sliq2DModel.diagramOffset) }, YValues = new double[] { this.WaterLevel, this.WaterLevel}
			};
		}

		public Series GetInstabilitySeries()
		{
			// Collects cells drawn as instable, with X and Z rounded to two decimals and a hover
			// description for each.
			var series = new Series("Instable Points");
			var xValues = new List<object>();
			var yValues = new List<double>();
			var descriptions = new List<string>();
			if (this.SliqInfo != null) {
				for (var i = SliqInfo.GetLowerBound(0); i <= SliqInfo.GetUpperBound(0); i++) {
					for (var j = SliqInfo.GetLowerBound(1); j <= SliqInfo.GetUpperBound(1); j++) {
						SliqInfo sliqInfo = SliqInfo[i, j];
						// Cells with index 0 in either direction are skipped.
						if (sliqInfo.XIndex > 0 && sliqInfo.YIndex > 0) {
							// Recomputes the cell's X and Z from the current x1min and
							// CorrectedBeta before plotting.
							this.UpdateXY(sliqInfo);
							// A cell counts as instable when flagged, or, with FillHoles on, when
							// it is surrounded by instable points; imaginary cells are hidden
							// unless ShowImaginaryPoints is set.
							var showAsInstable = (sliqInfo.Instable || ( this.FillHoles && sliqInfo.IsSurroundedByInstablePoints)) && (this.ShowImaginaryPoints || !sliqInfo.Imaginary);
							if (showAsInstable) {
								xValues.Add(Math.Round(sliqInfo.X, 2));
								yValues.Add(Math.Round(sliqInfo.Z, 2));
								descriptions.Add(GetDescription(sliqInfo));
							}
						}
					}
				}
			}
			series.XValues = xValues.ToArray();
			series.YValues = yValues.ToArray();
			series.Descriptions = descriptions.ToArray();
			return series;
		}

		public Series GetStabilitySeries()
		{
			var series = new Series("Stable Points");
			var xValues = new List<object>();
			var yValues = new List<double>();
			var descriptions = new List<string>();
			if (this.SliqInfo != null) {
				for (var i = SliqInfo.GetLowerBound(0); i <= SliqInfo.GetUpperBound(0); i++) {
					for (var j = SliqInfo.GetLowerBound(1); j <= SliqInfo.GetUpperBound(1); j++) {
						SliqInfo sliqInfo = SliqInfo[i, j];
						if (sliqInfo.XIndex > 0 && sliqInfo.YIndex > 0) {
							this.UpdateXY(sliqInfo);
							// Exact negation of the instable test, so with the same imaginary
							// filter each indexed cell lands in exactly one of the two series.
							var showAsStable = !sliqInfo.Instable && (!this.FillHoles || !sliqInfo.IsSurroundedByInstablePoints) && ( this.ShowImaginaryPoints || !sliqInfo.Imaginary);
							if (showAsStable) {
								xValues.Add(Math.Round(sliqInfo.X, 2));
								yValues.Add(Math.Round(sliqInfo.Z, 2));
								descriptions.Add(GetDescription(sliqInfo));
							}
						}
					}
				}
			}
			series.XValues = xValues.ToArray();
			series.YValues = yValues.ToArray();
			series.Descriptions = descriptions.ToArray();
			return series;
		}

		public Series GetImaginaryWaterLevelSeries()
		{
			var series = new Series("Imaginary Water", SeriesType.Line);
			// Horizontal line at the corrected height over the same span as the real water series.
			series.XValues = new object[] { -1 * Sliq2DModel.diagramOffset, GetXToe() + Sliq2DModel.diagramOffset };
			var correctedHeight = this.WaterLevel + this.HeightAboveWaterLevel;
			series.YValues = new[] { correctedHeight, correctedHeight };
			return series;
		}

		public Series GetImaginaryBottomSeries()
		{
			// Reruns the search, so x1min, x2min and every value derived from them change as a
			// side effect of building this series.
			ComputeImaginarySlope();
			var correctedHeight = this.WaterLevel + this.HeightAboveWaterLevel;
			// Polyline: corrected crest level out to the imaginary crest, the imaginary slope down
			// to its toe, then ground level at 0.
			var series = new Series("Imaginary Bottom", SeriesType.Line)
				             {
					             XValues =
						             new object[] {
							             -1 * Sliq2DModel.diagramOffset, -x1min, (GetXToe() - x2min),
							             GetXToe() + Sliq2DModel.diagramOffset
						             }, YValues = new[] { correctedHeight, correctedHeight, 0, 0 }
				             };
			return series;
		}

		public Series GetHelpSeries()
		{
			// Shows the five stored best-candidate points; before any search they are new default
			// points.
			return new Series("Help") {
				XValues = new object[] { this.minIntersectBottomPoint.X, this.minIntersectTopPoint.X, this.minX1Point.X, this.minX2Point.X, this.minWLPoint.X }, YValues = new[] { this.minIntersectBottomPoint.Y, this.minIntersectTopPoint.Y, this.minX1Point.Y, this.minX2Point.Y, this.minWLPoint.Y}
			};
		}

		public Soil GetSoil(SliqInfo sliqInfo)
		{
			// Updates the cell's X and Z first, because the soil is chosen by Z.
			this.UpdateXY(sliqInfo);
			return GetSoil(sliqInfo.Z);
		}

		private string GetDescription(SliqInfo sliqInfo)
		{
			// Flagged cells show their instability value; otherwise the text marks a filled hole
			// or carries no instability entry.
			if (sliqInfo.Instable) {
				return "X=" + sliqInfo.X.ToString("F2") + "; Y=" + sliqInfo.Z.ToString("F2") + "; Instable=" + sliqInfo.Tgalfinsta.ToString("F3") + "; Soil=" + GetSoil(sliqInfo.Z).Name + "\n" + "lambda=" + sliqInfo.Labinsta.ToString("F2") + "; alfafit=" + sliqInfo.Alfafit.ToString("F2") + "; Ko=" + sliqInfo.Koinsta.ToString("F2") + "; P=" + sliqInfo.Pinsta.ToString("F2") + "; Q=" + sliqInfo.Qinsta.ToString("F2");
			}
			return sliqInfo.IsSurroundedByInstablePoints ? ("X=" + sliqInfo.X.ToString("F2") + "; Y=" + sliqInfo.Z.ToString("F2") + "; Instable=Filled hole; Soil=" + GetSoil(sliqInfo.Z).Name + "\n" + "lambda=" + sliqInfo.Labinsta.ToString("F2") + "; alfafit=" + sliqInfo.Alfafit.ToString("F2") + "; Ko=" + sliqInfo.Koinsta.ToString("F2") + "; P=" + sliqInfo.Pinsta.ToString("F2") + "; Q=" + sliqInfo.Qinsta.ToString("F2")) : ("X=" + sliqInfo.X.ToString("F2") + "; Y=" + sliqInfo.Z.ToString("F2") + "; Soil=" + GetSoil(sliqInfo.Z).Name + "\n" + "lambda=" + sliqInfo.Labinsta.ToString("F2") + "; alfafit=" + sliqInfo.Alfafit.ToString("F2") + "; Ko=" + sliqInfo.Koinsta.ToString("F2") + "; P=" + sliqInfo.Pinsta.ToString("F2") + "; Q=" + sliqInfo.Qinsta.ToString("F2"));
		}

		private Soil GetSoil(double y)
		{
			// Points above the real crest height take the top layer.
			if (y > this.Height) {
				return this.TopSoil;
			}
			// Returns the first layer in list order whose bottom level is at or below y; if none
			// qualifies, the last layer is used.
			for (var i = 0; i < SoilProfile.Layers.Count; i++) {
				var bottomLevel = this.SoilProfile.GetBottomLevel(SoilProfile.Layers[i]);
				if (bottomLevel <= y) {
					return SoilProfile.Layers[i].Soil;
				}
			}
			return SoilProfile.Layers[SoilProfile.Layers.Count - 1].Soil;
		}
	}
}
