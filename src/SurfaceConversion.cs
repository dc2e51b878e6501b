/*
 * Builds schematization lines for the global and detailed flow-slide results, and derives soil and
 * slope quantities from a one-dimensional soil profile and a surface line with characteristic
 * points. The schematization methods append points to project.ResultsGlobal or
 * project.ResultsDetailed in left-to-right order. The averaging methods weight each layer by its
 * thickness between two levels, and the OverDistance methods slide a fixed-height window down the
 * profile and keep the smallest window value. DetermineFictiveChannelDepth combines
 * DetermineFictiveChannelSlope with DetermineAverageSlope. Several slope and area methods call
 * SortPoints, which reorders the caller's surface line in place. DetermineAdaptedSurfaceLine
 * builds a new line using DetermineSubmergedHeight and relabels it through
 * AddCharacteristicPoints.
 */
using System;
using System.Linq;
using Quarovan.FlowSlide.Data.Calculation;
using Quarovan.Geometry;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Geotechnics.Soils;

namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// The class has no fields. Most methods are static, but DetermineCriticalLayer,
    /// DetermineAverageStateParameterForSandAndGravelOnly and DetailedCalculatedSurfaceRight are
    /// instance methods, so calling them needs an instance even though they read no instance state.
    /// </summary>
    public class SurfaceConversion
    {
        /// <summary>
        /// Appends to the global schematization line. It adds the surface points from index 0 up to
        /// and including ToeIndex, then a point level with the toe and shifted right by Marge plus
        /// the influence zone, then the end of a descending slope. ToeIndex must be a valid index
        /// into the surface line's points.
        /// </summary>
        public static void GlobalCalculatedSurfaceRight(FlowSlideProject project,  SurfaceLine2 surfaceLine, GeometryPoint DikeToe, CalculationGlobal calculationGlobal, int ToeIndex)
        {
            double newX;
            // The last point is used as the right boundary. That only works when the points are
            // ordered by increasing X, and the slope end below is clipped to this value.
            double MaxX = surfaceLine.Geometry.Points[surfaceLine.Geometry.Points.Count - 1].X;
            double influenceZone = project.FlowSlideCalculationParameters.CalculationParametersGeneral.DistanceInfluenceZone;

            // The bound is inclusive, so the toe point itself is the last surface point copied.
            for (int i = 0; i <= ToeIndex; i++)
            {
                project.ResultsGlobal.SchematizationLine.Points.Add(surfaceLine.Geometry.Points[i]);
            }

            // This new point keeps DikeToe's Y, whereas the slope end appended below uses Y 0.0.
            newX = DikeToe.X + calculationGlobal.Marge + influenceZone;
            project.ResultsGlobal.SchematizationLine.Points.Add(new GeometryPoint(newX, DikeToe.Y, DikeToe.Z));
            double heightOfGeul = calculationGlobal.GeulTop - calculationGlobal.GeulBottom;
            // The horizontal run is the channel height times SlopeBeoordelingsNiveau, so that
            // factor acts as horizontal distance per unit of height. For example, GeulTop 2 and
            // GeulBottom -8 give a height of 10. With a factor of 4 the run is 40, so newX 100
            // gives slopeEndX 140.
            double slopeEndX = newX + heightOfGeul * calculationGlobal.SlopeBeoordelingsNiveau;
            double slopeEndZ;
            // If the full slope would pass MaxX, it is cut off at MaxX and the drop shrinks in
            // proportion. Continuing the example, MaxX 120 allows only (120-100)/4 = 5 of drop, so
            // the end lies at DikeToe.Z - 5 instead of DikeToe.Z - 10.
            if (slopeEndX > MaxX)
            {
                slopeEndZ = DikeToe.Z - (MaxX - newX) / calculationGlobal.SlopeBeoordelingsNiveau;
                newX = MaxX;
            }
            else
            {
                // When the slope fits, its end lies the full channel height below the toe.
                slopeEndZ = DikeToe.Z - heightOfGeul;
                newX = slopeEndX;
            }
            project.ResultsGlobal.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, slopeEndZ));
        }

        /// <summary>
        /// Mirrors GlobalCalculatedSurfaceRight on the left side. It appends the slope bottom
        /// first, then the end of the horizontal strip at toe height, then the surface points from
        /// ToeIndex to the last point. This keeps the appended sequence ordered from left to right.
        /// </summary>
        public static void GlobalCalculatedSurfaceLeft(FlowSlideProject project, SurfaceLine2 surfaceLine, GeometryPoint DikeToe, CalculationGlobal calculationGlobal, int ToeIndex)
        {
            double newX;
            double newZ;

            double MinX = surfaceLine.Geometry.Points[0].X;
            double heightOfGeul = calculationGlobal.GeulTop - calculationGlobal.GeulBottom;
            var influenceZone = project.FlowSlideCalculationParameters.CalculationParametersGeneral.DistanceInfluenceZone;
            // The slope bottom lies left of the toe by Marge, the influence zone and the full
            // slope run. For example, toe X 50, Marge 2, zone 10, height 10 and factor 4 give
            // 50-2-10-40 = -2.
            newX = DikeToe.X - calculationGlobal.Marge - influenceZone - heightOfGeul * calculationGlobal.SlopeBeoordelingsNiveau;
            // Clipping against the first point's X. With MinX 0 in the example, the slope is
            // shortened by 2 horizontally. Its bottom is raised by 2/4 = 0.5, giving newZ =
            // DikeToe.Z - 9.5 at X 0.
            if (newX < MinX)
            {
                newZ = DikeToe.Z - heightOfGeul + (MinX - newX) / (calculationGlobal.SlopeBeoordelingsNiveau);
                newX = MinX;
            }
            else
            {
                newZ = DikeToe.Z - heightOfGeul;
            }
            project.ResultsGlobal.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, newZ));

            // This point marks where the horizontal strip at toe height meets the top of the
            // slope.
            newX = DikeToe.X - calculationGlobal.Marge - influenceZone;
            newZ = DikeToe.Z;
            project.ResultsGlobal.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, newZ));

            // The loop starts at ToeIndex, so the toe point itself is included after the strip.
            for (int i = ToeIndex; i < surfaceLine.Geometry.Points.Count; i++)
            {
                project.ResultsGlobal.SchematizationLine.Points.Add(surfaceLine.Geometry.Points[i]);
            }
        }

        /// <summary>
        /// Finds the thickest unbroken run of consecutive sand or gravel layers whose
        /// StateParameter is above StateMax, and returns its top and bottom through the ref
        /// arguments. Layers are walked from index 0 down, with each run's top taken from its first
        /// layer. If no layer qualifies, both outputs stay 0.0.
        /// </summary>
        public void DetermineCriticalLayer(SoilProfile1D soilProfile, ref double TopCrit, ref double BotCrit)
        {
            // Only layers with StateParameter strictly greater than -0.05 count as part of a run.
            double StateMax = -0.05;

            TopCrit = 0.0;
            BotCrit = 0.0;

            int i;
            // StartGrind is true while the loop is inside a qualifying run.
            bool StartGrind = false;

            double TopLayerSearch = 0.0;
            double BotLayerSearch = 0.0;

            for (i = 0; i <= soilProfile.Layers.Count - 1; i++)
            {
                if (soilProfile.Layers[i].Soil.StateParameter > StateMax &&
                    (soilProfile.Layers[i].Soil.SoilType == SoilType.Sand || soilProfile.Layers[i].Soil.SoilType == SoilType.Gravel))
                {
                    if (StartGrind)
                    {
                        // When the run reaches the last layer, nothing follows to close it. So its
                        // bottom is taken from the profile's BottomLevel and the comparison is
                        // made here.
                        if (i == soilProfile.Layers.Count - 1)
                        {
                            BotLayerSearch = soilProfile.BottomLevel;
                            if (TopLayerSearch - BotLayerSearch > TopCrit - BotCrit)
                            {
                                TopCrit = TopLayerSearch;
                                BotCrit = BotLayerSearch;
                            }
                        }
                        else
                        {
                            // Extends the current run down to this layer's bottom. The run is
                            // compared with the best only when it ends.
                            BotLayerSearch = soilProfile.Layers[i].BottomLevel;
                        }
                    }
                    else
                    {
                        // The first layer of a run becomes the critical run only if it is thicker
                        // than the best so far; the whole run is compared again when it ends.
                        StartGrind = true;
                        TopLayerSearch = soilProfile.Layers[i].TopLevel;
                        BotLayerSearch = soilProfile.Layers[i].BottomLevel;
                        if (TopLayerSearch - BotLayerSearch > TopCrit - BotCrit)
                        {
                            TopCrit = TopLayerSearch;
                            BotCrit = BotLayerSearch;
                        }
                    }
                }
                else
                {
                    // A non-qualifying layer ends the run and the finished run is compared. For
                    // example, qualifying sand from 0 to -2 and from -2 to -5, then clay from -5
                    // to -6, then qualifying sand from -6 to -7 yields TopCrit 0 and BotCrit -5,
                    // because 5 m beats 1 m.
                    StartGrind = false;
                    if (TopLayerSearch - BotLayerSearch > TopCrit - BotCrit)
                    {
                        TopCrit = TopLayerSearch;
                        BotCrit = BotLayerSearch;
                    }
                }
            }
        }

        /// <summary>
        /// Slides a window of height distance down from surfacelevel in steps of interval, while
        /// the window bottom stays at or above bottomlevel. It returns the smallest
        /// DetermineRelativeDensity value over all windows. For example, surface 0, bottom -3,
        /// distance 2 and interval 0.5 give windows 0..-2, -0.5..-2.5 and -1..-3. If no window
        /// fits, the result is the starting value 100. interval must be positive for the loop to
        /// finish.
        /// </summary>
        public static double DetermineAverageRelativeDensityOverDistance(SoilProfile1D soilProfile, double surfacelevel, double bottomlevel, double distance, double interval)
        {
            double MinDensity = 100.0;
            double currentTop = surfacelevel;
            double currentBottom = surfacelevel - distance;
            while (currentBottom >= bottomlevel)
            {
                double currentDensity = DetermineRelativeDensity(soilProfile, currentTop, currentBottom);
                if (currentDensity < MinDensity)
                {
                    MinDensity = currentDensity;
                }
                currentTop -= interval;
                currentBottom = currentTop - distance;
            }
            return MinDensity;
        }

        /// <summary>
        /// Same sliding-window minimum as the relative-density search, but over
        /// DetermineAverageD50ForSandAndGravel. It returns 9999.0 when no window fits. A window
        /// whose average is NaN fails the &lt; comparison, so it never replaces the minimum.
        /// </summary>
        public static double DetermineAverageD50OverDistance(SoilProfile1D soilProfile, double topLevel, double bottomLevel, double distance, double interval)
        {
            double minD50 = 9999.0;
            double currentTop = topLevel;
            double currentBottom = topLevel - distance;
            while (currentBottom >= bottomLevel)
            {
                double addD50 = DetermineAverageD50ForSandAndGravel(soilProfile, currentTop, currentBottom);
                if (addD50 < minD50)
                {
                    minD50 = addD50;
                }
                currentTop -= interval;
                currentBottom = currentTop - distance;
            }
            return minD50;
        }

        /// <summary>
        /// Same sliding-window minimum, over DetermineAverageD15ForSandAndGravel. It returns 9999.0
        /// when no window fits, and NaN window averages are passed over by the &lt; test.
        /// </summary>
        public static double DetermineAverageD15OverDistance(SoilProfile1D soilProfile, double topLevel, double bottomLevel, double distance, double interval)
        {
            double minD15 = 9999.0;
            double currentTop = topLevel;
            double currentBottom = topLevel - distance;
            while (currentBottom >= bottomLevel)
            {
                double addD15 = DetermineAverageD15ForSandAndGravel(soilProfile, currentTop, currentBottom);
                if (addD15 < minD15)
                {
                    minD15 = addD15;
                }
                currentTop -= interval;
                currentBottom = currentTop - distance;
            }
            return minD15;
        }

        /// <summary>
        /// Searches the layers between the two levels for the deepest one whose RelativeDensity is
        /// at or below relDensity. It returns that layer's bottom, raised to bottom if the layer
        /// extends below it. If no layer matches, it returns top.
        /// </summary>
        public static double DetermineBottomRelativeDensity(SoilProfile1D soilProfile, double bottom, double top, double relDensity)
        {
            double returnBottom = top;
            int lowestLayerIndex = soilProfile.GetLayerIndexAtCoordinate(bottom);
            int highestLayerIndex = soilProfile.GetLayerIndexAtCoordinate(top);
            
            // The loop counts down from the index at bottom to the index at top, so it expects
            // deeper layers to have larger indices. The first match is therefore the deepest
            // matching layer.
            for (int i = lowestLayerIndex; i >= highestLayerIndex; --i)
            {
                if (soilProfile.Layers[i].Soil.RelativeDensity <= relDensity)
                {
                    returnBottom = Math.Max(soilProfile.Layers[i].BottomLevel, bottom);
                    break;
                }
            }
            return returnBottom;
        }

        // Determines the average relative density in section between two z-cooordinates. Intermediate layers with other soil type(s) than sand 
        // will be substituted with a layer with a relative density of 100 %.
        public static double DetermineRelativeDensity(SoilProfile1D soilProfile, double Top, double Bottom)
        {
            // Thickness-weighted average over three parts: the partial top layer from Top down to
            // that layer's bottom, the whole intermediate layers, and the partial bottom layer
            // from its top down to Bottom. For example, Top 0 and Bottom -3 with a layer of Dr 40
            // from 1 to -1, clay from -1 to -2 and a layer of Dr 60 from -2 to -5 give (1*40 +
            // 1*100 + 1*60)/3 = 66.7. The top and bottom parts use their own RelativeDensity
            // whatever their soil type.
            double Dr = 100;
            double DrLayer;
            double LayerHeight = 0.0;
            double WidthSlicesAboveBottomLayer = 0.0;
            double LayerHeightSum = 0.0;
            double WidthSlicesSum = 0.0;

            int layerIndexTop = soilProfile.GetLayerIndexAtCoordinate(Top);
            int layerIndexBottom = soilProfile.GetLayerIndexAtCoordinate(Bottom);

            // When both levels fall in one layer, that layer's value is returned directly with no
            // weighting.
            if (layerIndexTop == layerIndexBottom)
            {
                Dr = soilProfile.Layers[layerIndexTop].Soil.RelativeDensity;
                return Dr;
            }

            LayerHeight = Top - soilProfile.Layers[layerIndexTop].BottomLevel;
            WidthSlicesSum += LayerHeight * soilProfile.Layers[layerIndexTop].Soil.RelativeDensity;
            LayerHeightSum += LayerHeight;
            for (int i = layerIndexTop + 1; i <= layerIndexBottom - 1; i++)
            {
                if (soilProfile.Layers[i].Soil.SoilType == SoilType.Sand)
                {
                    DrLayer = soilProfile.Layers[i].Soil.RelativeDensity;
                }
                else
                {
                    DrLayer = 100;
                } //default
                WidthSlicesSum += soilProfile.Layers[i].Height * DrLayer;
                LayerHeightSum += soilProfile.Layers[i].Height;
            }
            WidthSlicesAboveBottomLayer = soilProfile.Layers[layerIndexBottom].TopLevel - Bottom;
            LayerHeightSum += WidthSlicesAboveBottomLayer;
            WidthSlicesSum += WidthSlicesAboveBottomLayer * soilProfile.Layers[layerIndexBottom].Soil.RelativeDensity;

            Dr = WidthSlicesSum / LayerHeightSum;
            return Dr;
        }

        /// <summary>
        /// Thickness-weighted average of StateParameter between two levels. Intermediate layers
        /// count only if they are sand or gravel, and the others are left out of both sums, so they
        /// do not pull the average. The partial top and bottom layers are weighted in whatever
        /// their soil type.
        /// </summary>
        public double DetermineAverageStateParameterForSandAndGravelOnly(SoilProfile1D soilProfile, double topLevel, double bottomLevel)
        {
            double StateParameter = 0.0;
            double WidthSlicesAboveBottomLayer = 0.0;
            double LayerHeightSum = 0.0;
            double WidthSlicesSum = 0.0;

            int layerIndexTop = soilProfile.GetLayerIndexAtCoordinate(topLevel);
            int layerIndexBottom = soilProfile.GetLayerIndexAtCoordinate(bottomLevel);

            // A single non-sand layer falls through to the weighted formula. Both partial parts
            // then carry the same StateParameter, so the result is still that layer's value.
            if (layerIndexTop == layerIndexBottom)
            {
                if (soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Sand || soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Gravel)
                {
                    StateParameter = soilProfile.Layers[layerIndexTop].Soil.StateParameter;
                    return StateParameter;
                }
            }
            WidthSlicesAboveBottomLayer = topLevel - soilProfile.Layers[layerIndexTop].BottomLevel;
            WidthSlicesSum += WidthSlicesAboveBottomLayer * soilProfile.Layers[layerIndexTop].Soil.StateParameter;
            LayerHeightSum += WidthSlicesAboveBottomLayer;

            for (int i = layerIndexTop + 1; i <= layerIndexBottom - 1; i++)
            {
                if (soilProfile.Layers[i].Soil.SoilType == SoilType.Sand || soilProfile.Layers[i].Soil.SoilType == SoilType.Gravel)
                {
                    WidthSlicesSum += soilProfile.Layers[i].Height * soilProfile.Layers[i].Soil.StateParameter;
                    LayerHeightSum += soilProfile.Layers[i].Height;
                }
            }
            WidthSlicesAboveBottomLayer = soilProfile.Layers[layerIndexBottom].TopLevel - bottomLevel;
            LayerHeightSum += WidthSlicesAboveBottomLayer;
            WidthSlicesSum += WidthSlicesAboveBottomLayer * soilProfile.Layers[layerIndexBottom].Soil.StateParameter;

            StateParameter = WidthSlicesSum / LayerHeightSum;
            return StateParameter;
        }

        /// <summary>
        /// Thickness-weighted average D50 between two levels that counts only sand and gravel, in
        /// the partial top layer, the intermediate layers and the partial bottom layer alike. Other
        /// soils add zero to both the weighted sum and the height sum. When no sand or gravel lies
        /// in the range, both sums are zero and the result is 0/0, which is NaN in double
        /// arithmetic.
        /// </summary>
        public static double DetermineAverageD50ForSandAndGravel(SoilProfile1D soilProfile, double topLevel, double bottomLevel)
        {
            double averageD50 = 0.0;
            double d50Layer, LayerHeight;
            double WidthSlicesAboveBottomLayer = 0.0;
            double LayerHeightSum = 0.0;
            double WidthSlicesSum = 0.0;

            int layerIndexTop = soilProfile.GetLayerIndexAtCoordinate(topLevel);
            int layerIndexBottom = soilProfile.GetLayerIndexAtCoordinate(bottomLevel);

            if (layerIndexTop == layerIndexBottom)
            {
                if (soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Sand || soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Gravel)
                {
                    averageD50 = soilProfile.Layers[layerIndexTop].Soil.DiameterD50;
                    return averageD50;
                }
            }
            // For a single non-sand layer, this branch and the bottom-layer branch both add
            // nothing, which gives the NaN case described above.
            if (soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Sand || soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Gravel)
            {
                WidthSlicesAboveBottomLayer = topLevel - soilProfile.Layers[layerIndexTop].BottomLevel;
                WidthSlicesSum += WidthSlicesAboveBottomLayer * soilProfile.Layers[layerIndexTop].Soil.DiameterD50;
                LayerHeightSum += WidthSlicesAboveBottomLayer;
            }
            else
            {
                LayerHeightSum += 0.0;
            }
            for (int i = layerIndexTop + 1; i <= layerIndexBottom - 1; i++)
            {
                if (soilProfile.Layers[i].Soil.SoilType == SoilType.Sand || soilProfile.Layers[i].Soil.SoilType == SoilType.Gravel)
                {
                    d50Layer = soilProfile.Layers[i].Soil.DiameterD50;
                    LayerHeight = soilProfile.Layers[i].Height;
                }
                else
                {
                    d50Layer = 0.0;
                    LayerHeight = 0.0;
                }
                // For non-sand layers d50Layer is 0, so this product adds nothing even though the
                // full Height is used.
                WidthSlicesSum += soilProfile.Layers[i].Height * d50Layer;
                LayerHeightSum += LayerHeight;
            }

            if (soilProfile.Layers[layerIndexBottom].Soil.SoilType == SoilType.Sand || soilProfile.Layers[layerIndexBottom].Soil.SoilType == SoilType.Gravel)
            {
                WidthSlicesAboveBottomLayer = soilProfile.Layers[layerIndexBottom].TopLevel - bottomLevel;
                LayerHeightSum += WidthSlicesAboveBottomLayer;
                WidthSlicesSum += WidthSlicesAboveBottomLayer * soilProfile.Layers[layerIndexBottom].Soil.DiameterD50;
            }
            else
            {
                LayerHeightSum += 0.0;
            }
            averageD50 = WidthSlicesSum / LayerHeightSum;
            return averageD50;
        }

        /// <summary>
        /// Same scheme as DetermineAverageD50ForSandAndGravel, applied to DiameterD15. Only sand
        /// and gravel contribute, and a range with none of them yields 0/0, which is NaN.
        /// </summary>
        public static double DetermineAverageD15ForSandAndGravel(SoilProfile1D soilProfile, double topLevel, double bottomLevel)
        {
            double averageD15 = 0.0;
            double d15Layer, LayerHeight;
            double WidthSlicesAboveBottomLayer = 0.0;
            double LayerHeightSum = 0.0;
            double WidthSlicesSum = 0.0;

            int layerIndexTop = soilProfile.GetLayerIndexAtCoordinate(topLevel);
            int layerIndexBottom = soilProfile.GetLayerIndexAtCoordinate(bottomLevel);

            if (layerIndexTop == layerIndexBottom)
            {
                if (soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Sand || soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Gravel)
                {
                    averageD15 = soilProfile.Layers[layerIndexTop].Soil.DiameterD15;
                    return averageD15;
                }
            }
            if (soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Sand || soilProfile.Layers[layerIndexTop].Soil.SoilType == SoilType.Gravel)
            {
                WidthSlicesAboveBottomLayer = topLevel - soilProfile.Layers[layerIndexTop].BottomLevel;
                WidthSlicesSum += WidthSlicesAboveBottomLayer * soilProfile.Layers[layerIndexTop].Soil.DiameterD15;
                LayerHeightSum += WidthSlicesAboveBottomLayer;
            }
            else
            {
                LayerHeightSum += 0.0;
            }
            for (int i = layerIndexTop + 1; i <= layerIndexBottom - 1; i++)
            {
                if (soilProfile.Layers[i].Soil.SoilType == SoilType.Sand || soilProfile.Layers[i].Soil.SoilType == SoilType.Gravel)
                {
                    d15Layer = soilProfile.Layers[i].Soil.DiameterD15;
                    LayerHeight = soilProfile.Layers[i].Height;
                }
                else
                {
                    d15Layer = 0.0;
                    LayerHeight = 0.0;
                }
                // For non-sand layers d15Layer is 0, so this term adds nothing, and the
                // LayerHeight added next is also 0.
                WidthSlicesSum += soilProfile.Layers[i].Height * d15Layer;
                {
                    LayerHeightSum += LayerHeight;
                }
            }

            if (soilProfile.Layers[layerIndexBottom].Soil.SoilType == SoilType.Sand || soilProfile.Layers[layerIndexBottom].Soil.SoilType == SoilType.Gravel)
            {
                WidthSlicesAboveBottomLayer = soilProfile.Layers[layerIndexBottom].TopLevel - bottomLevel;
                LayerHeightSum += WidthSlicesAboveBottomLayer;
                WidthSlicesSum += WidthSlicesAboveBottomLayer * soilProfile.Layers[layerIndexBottom].Soil.DiameterD15;
            }
            else
            {
                LayerHeightSum += 0.0;
            }
            averageD15 = WidthSlicesSum / LayerHeightSum;
            return averageD15;
        }

        /// <summary>
        /// Appends four points to the detailed schematization line: a 5 m flat at a raised level, a
        /// slope down at SlopeAverage over FictiveChannelDepth, and a 5 m flat at DikeToeAtPolder's
        /// level. For example, DtPoint at X 20 and Z 3, PLLinePoint at Z -2, FictiveChannelDepth 8
        /// and SlopeAverage 2 give depthOldChannel 5 and AlluviumRightUp 3. That yields the points
        /// (9, 6), (14, 6), (30, -2) and (35, -2).
        /// </summary>
        public void DetailedCalculatedSurfaceRight(FlowSlideProject project, CalculationDetailed calculation)
        {
            SurfaceLine2 surfaceLine = project.SurfaceLine2;
            GeometryPoint DtPoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchDikeSide);
            GeometryPoint PLLinePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);

            double depthOldChannel = DtPoint.Z - PLLinePoint.Z;
            double AlluviumRightUp = calculation.FictiveChannelDepth - depthOldChannel;
            // The slope top is moved left from DtPoint by the extra height AlluviumRightUp times
            // SlopeAverage, so the slope still meets DtPoint's original line.
            double newX = DtPoint.X - AlluviumRightUp * calculation.SlopeAverage;
            double newZ = PLLinePoint.Z + calculation.FictiveChannelDepth;
            project.ResultsDetailed.SchematizationLine.Points.Add(new GeometryPoint(newX - 5, 0.0, newZ));
            project.ResultsDetailed.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, newZ));
            // The slope spans the whole fictive depth horizontally, FictiveChannelDepth *
            // SlopeAverage, going down to PLLinePoint's level.
            newX = newX + calculation.FictiveChannelDepth * calculation.SlopeAverage;
            newZ = PLLinePoint.Z;
            project.ResultsDetailed.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, newZ));
            newX = newX + 5.0;
            project.ResultsDetailed.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, newZ));
        }

        /// <summary>
        /// Builds the mirrored four-point shape: a 5 m flat at DikeToeAtPolder's level, a slope up
        /// over FictiveChannelDepth, then a 5 m flat on top. For example, DtPoint at X 20 and Z 3,
        /// PLLinePoint at Z -2, SlopeAverage 2 and depth 8 give (5, -2), (10, -2), (26, 6) and (31,
        /// 6).
        /// </summary>
        public static void DetailedCalculatedSurfaceLeft(FlowSlideProject project, CalculationDetailed calculation)
        {
            SurfaceLine2 surfaceLine = project.SurfaceLine2;

            GeometryPoint DtPoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchDikeSide);
            GeometryPoint PLLinePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);

            double dtPoints = DtPoint.Z - PLLinePoint.Z;
            // The slope foot lies left of DtPoint by SlopeAverage times the height between the two
            // characteristic points, and the flat starts a further 5 m left.
            double newX = DtPoint.X - calculation.SlopeAverage * dtPoints - 5.0;
            double newZ = PLLinePoint.Z;

            project.ResultsDetailed.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, newZ));
            newX += 5;
            project.ResultsDetailed.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, newZ));
            newX += calculation.FictiveChannelDepth * calculation.SlopeAverage;
            newZ = PLLinePoint.Z + calculation.FictiveChannelDepth;

            project.ResultsDetailed.SchematizationLine.Points.Add(new GeometryPoint(newX, 0.0, newZ));
            project.ResultsDetailed.SchematizationLine.Points.Add(new GeometryPoint(newX + 5.0, 0.0, newZ));
        }

        /// <summary>
        /// Returns the area above a straight-sided reference, surfaceArea minus
        /// horizontalDistSlope*averageH, divided by averageH - h. Callers pass the bottom level as
        /// h, so the divisor is half the height.
        /// </summary>
        public static double LowerSlope(double surfaceArea, double averageH, double horizontalDistSlope, double h)
        {
            return (surfaceArea - horizontalDistSlope * averageH) / (averageH - h);
        }

        /// <summary>
        /// Uses the same numerator as LowerSlope but with the divisor's sign reversed. Callers take
        /// Math.Abs of the result either way.
        /// </summary>
        public static double SteeperSlope(double surfaceArea, double averageH, double horizontalDistSlope, double h)
        {
            return (surfaceArea - horizontalDistSlope * averageH) / (h - averageH);
        }

        /// <summary>
        /// Trapezoid rule over the points from indexMin to indexMax, with every Z shifted up by
        /// conversion. For example, points (0, 1) and (2, 3) with conversion 0 give 2*0.5*4 = 4.
        /// The absolute value makes the result independent of whether X rises or falls along the
        /// indices.
        /// </summary>
        public static double DetermineSurfaceArea(int indexMin, int indexMax, SurfaceLine2 surfaceLine, double conversion)
        {
            double surfaceArea = 0.0;
            for (int i = indexMin + 1; i <= indexMax; i++)
            {
                surfaceArea += (surfaceLine.Geometry.Points[i].X - surfaceLine.Geometry.Points[i - 1].X) * 0.5 * (surfaceLine.Geometry.Points[i].Z + conversion + surfaceLine.Geometry.Points[i - 1].Z + conversion);
            }
            return Math.Abs(surfaceArea);
        }

        /// <summary>
        /// Area under the surface line between the points where it reaches zBottom and zTop. Both
        /// levels arrive already shifted by conversion, and the sum is made of whole segments plus
        /// partial trapezoids at each end. SortPoints reorders the caller's surface line in place.
        /// </summary>
        public static double DetermineSurfaceAreaBetweenTwoPoints(double zBottom, double zTop, SurfaceLine2 surfaceLine, double conversion)
        {
            GeometryPoint pPLLinePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);

            // conversion is subtracted because the levels are in shifted coordinates, while the
            // surface line holds unshifted Z. Both searches start from DikeToeAtPolder's X.
            double x_Top = FindXAtSurface(surfaceLine, pPLLinePoint.X, zTop - conversion);
            double x_Bottom = FindXAtSurface(surfaceLine, pPLLinePoint.X, zBottom - conversion);

            //sorted on X
            surfaceLine.SortPoints();

            //get index in line
            int indexMax = surfaceLine.Geometry.GetIndex(x_Top, IndexSearchType.After);
            int indexMin = surfaceLine.Geometry.GetIndex(x_Bottom, IndexSearchType.Before);

            double surfaceArea = 0.0;
            // When the two index lookups are equal or adjacent, there is no whole segment between
            // the crossings, so a single trapezoid between the two crossing points is used.
            if (indexMin == indexMax || indexMin == indexMax + 1)
            {
                surfaceArea += (x_Top - x_Bottom) * 0.5 * (zTop + zBottom);
            }
            else
            {
                for (int i = indexMin + 1; i <= indexMax; i++)
                {
                    surfaceArea += ((surfaceLine.Geometry.Points[i].X - surfaceLine.Geometry.Points[i - 1].X) * 0.5 * (surfaceLine.Geometry.Points[i].Z + conversion + surfaceLine.Geometry.Points[i - 1].Z + conversion));
                }
                // These two lines add the partial trapezoid between x_Bottom and the point at
                // indexMin, and the one between the point at indexMax and x_Top.
                surfaceArea += ((surfaceLine.Geometry.Points[indexMin].X - x_Bottom) * 0.5 * (surfaceLine.Geometry.Points[indexMin].Z + conversion + zBottom));
                surfaceArea += ((x_Top - surfaceLine.Geometry.Points[indexMax].X) * 0.5 * (zTop + surfaceLine.Geometry.Points[indexMax].Z + conversion));
            }
            return Math.Abs(surfaceArea);
        }

        /// <summary>
        /// Returns the smallest slope value found over any 5 m high window between DitchDikeSide
        /// and DikeToeAtPolder. A smaller value is steeper, because slopes here are horizontal
        /// distance over height. Starting from averageSlope means the result never exceeds it.
        /// </summary>
        public static double DetermineSteepestSlopeOver5m(SurfaceLine2 surfaceLine, double averageSlope)
        {
            GeometryPoint pDtPLLineSide = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchDikeSide);
            GeometryPoint pPLLinePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);

            double slope;

            // With 5 m or less of height there is no full window, so the average slope is returned
            // unchanged.
            if (Math.Abs(pDtPLLineSide.Z - pPLLinePoint.Z ) <= 5)
            {
                slope = averageSlope;
            }
            else
            {
                slope = averageSlope;
                double zTop = pDtPLLineSide.Z;
                double zBottom = zTop - 5;

                // The window moves down in 0.1 steps until its bottom would pass below the toe.
                // For example, top 3 and toe -4 give windows with tops from 3 down to about 1.
                // Each call re-sorts the surface line.
                while (zBottom >= pPLLinePoint.Z)
                {
                    double localSlope = DetermineAverageSlopeBetweenTwoPointsOfTheSurfaceLine(surfaceLine, zTop, zBottom);
                    if (localSlope < slope)
                    {
                        slope = localSlope;
                    }
                    zTop = zTop - 0.1;
                    zBottom = zTop - 5;
                }
            }
            return slope;
        }

        /// <summary>
        /// Derives an average slope, as horizontal per vertical, between DitchDikeSide and
        /// DikeToeAtPolder. It compares the true area under the surface line with the trapezoid
        /// under a straight line between them. For example, top (0, 4) and toe (8, 0) give a
        /// reference area of 16. A straight surface gives 8/4 = 2. A bulging surface with area 20
        /// gives LowerSlope (20-16)/2 = 2 and a slope of (8+2)/4 = 2.5.
        /// </summary>
        public static double DetermineAverageSlope(SurfaceLine2 surfaceLine)
        {
            GeometryPoint pDtPLLineSide = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchDikeSide);
            GeometryPoint pPLLinePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);

            double averageSlope = 0.0;
            double surfaceArea;
            double SideArea;
            double zTop_Pos = pDtPLLineSide.Z;
            double zBottom_Pos = pPLLinePoint.Z;
            // IndexOf finds the characteristic point objects within the geometry points. Math.Min
            // and Math.Max below make the area independent of which comes first.
            int indexBottom = surfaceLine.Geometry.Points.IndexOf(pPLLinePoint);
            int indexTop = surfaceLine.Geometry.Points.IndexOf(pDtPLLineSide);

            if (zTop_Pos - zBottom_Pos <= 0)
            {
                throw new SurfaceConversionException("Bottom channel(River)  higher or equal top");     
            }
            double conversion;
            // Shifts levels so none are negative. When the bottom is at or below 0, conversion is
            // its absolute value and the shifted bottom becomes 0. When both are positive, nothing
            // changes.
            if (zTop_Pos > 0 && zBottom_Pos > 0)
            {
                conversion = 0.0;
            }
            else
            {
                conversion = Math.Abs(zBottom_Pos);
            }
            zTop_Pos = zTop_Pos + conversion;
            zBottom_Pos = zBottom_Pos + conversion;
            double averageH = 0.5 * (zTop_Pos + zBottom_Pos);
            double widthVertical = Math.Abs(pDtPLLineSide.X - pPLLinePoint.X);
            // Area of the trapezoid under a straight line between the two points, used as the
            // reference for the shape test.
            double horizontalAnalytic = widthVertical * 0.5 * (zTop_Pos + zBottom_Pos);
            surfaceArea = DetermineSurfaceArea(Math.Min(indexBottom, indexTop), Math.Max(indexBottom, indexTop), surfaceLine, conversion);

            // Areas within 0.000001 are treated as equal, and the plain width-over-height ratio is
            // used.
            if (Math.Abs(horizontalAnalytic - surfaceArea) <= 0.000001)
            {
                //rectangular cross section
                averageSlope = widthVertical / (zTop_Pos - zBottom_Pos);
            }
            else
            {
                if (horizontalAnalytic < surfaceArea)
                {
                    //Cross section shape with lower slope
                    SideArea = LowerSlope(surfaceArea, averageH, widthVertical, zBottom_Pos);
                    averageSlope = (widthVertical + Math.Abs(SideArea)) / (zTop_Pos - zBottom_Pos);
                }
                else
                {
                    //Cross section shape with steeper slope
                    SideArea = SteeperSlope(surfaceArea, averageH, widthVertical, zBottom_Pos);
                    averageSlope = (widthVertical - Math.Abs(SideArea)) / (zTop_Pos - zBottom_Pos);
                }
            }
            return averageSlope;
        }

        /// <summary>
        /// Same area comparison as DetermineAverageSlope, but between two arbitrary levels. The X
        /// positions come from FindXAtSurface, searched from DikeToeAtPolder's X before the points
        /// are sorted, and the area comes from DetermineSurfaceAreaBetweenTwoPoints with the
        /// shifted levels.
        /// </summary>
        public static double DetermineAverageSlopeBetweenTwoPointsOfTheSurfaceLine(SurfaceLine2 surfaceLine, double zTop, double zBottom)
        {
            GeometryPoint pPLLinePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);

            double x_Top = FindXAtSurface(surfaceLine, pPLLinePoint.X, zTop);
            double x_Bottom = FindXAtSurface(surfaceLine, pPLLinePoint.X, zBottom);
            surfaceLine.SortPoints();

            double averageSlope = 0.0;
            double SideArea;
            double surfaceArea = 0.0;


            // This check runs after the X lookups and sorting, so the surface line is already
            // reordered when the exception is thrown.
            if (zTop - zBottom <= 0)
            {
                throw new SurfaceConversionException("Bottom channel(River) higher or equal top");

            }
            double conversion;
            if (zTop > 0 && zBottom > 0)
            {
                conversion = 0.0;
            }
            else
            {
                conversion = Math.Abs(zBottom);
            }

            // The shifted levels are passed on, and DetermineSurfaceAreaBetweenTwoPoints subtracts
            // conversion again to locate the X positions.
            zTop = zTop + conversion;
            zBottom = zBottom + conversion;
            double averageH = 0.5 * (zTop + zBottom);
            double widthVertical = Math.Abs(x_Top - x_Bottom);
            double horizontalAnalytic = widthVertical * averageH;
            surfaceArea = DetermineSurfaceAreaBetweenTwoPoints(zBottom, zTop, surfaceLine, conversion);
            if (Math.Abs(horizontalAnalytic - surfaceArea) <= 0.000001)
            {
                //rectangular cross section
                averageSlope = widthVertical / (zTop - zBottom);
            }
            else
            {
                if (horizontalAnalytic < surfaceArea)
                {
                    //Cross section shape with lower slope
                    SideArea = LowerSlope(surfaceArea, averageH, widthVertical, zBottom);
                    averageSlope = (widthVertical + Math.Abs(SideArea)) / (zTop - zBottom);
                }
                else
                {
                    //Cross section shape with steeper slope
                    SideArea = SteeperSlope(surfaceArea, averageH, widthVertical, zBottom);
                    averageSlope = (widthVertical - Math.Abs(SideArea)) / (zTop - zBottom);
                }
            }
            return averageSlope;
        }

        ///
        /// Fictive channel depth
        ///
        public static double DetermineFictiveChannelDepth(SurfaceLine2 surfaceLine, double waterLevel)
        {
            GeometryPoint pBedChannelSafetyLine = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchCenterSafetyLine);
            GeometryPoint pDtPolderSide = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchPolderSide);
            GeometryPoint pDtPLLineSide = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchDikeSide);
            GeometryPoint pPLLinePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);

            double depthSpill = waterLevel - pPLLinePoint.Z;
            double depthChannel = pDtPolderSide.Z - pBedChannelSafetyLine.Z;
            double depthFalseBed = pDtPLLineSide.Z - waterLevel;
            double numeratorFunction = depthSpill + 2 * depthFalseBed;
            double denominatorFunction = 2 * depthChannel;
            double ditchSlope = DetermineFictiveChannelSlope(surfaceLine, waterLevel);
            double averageDikeSlope = DetermineAverageSlope(surfaceLine);
            return numeratorFunction + denominatorFunction * (averageDikeSlope / ditchSlope);
        }

        ///
        /// Determine fictive channel slope
        ///
        public static double DetermineFictiveChannelSlope(SurfaceLine2 surfaceLine, double waterLevel)
        {
            GeometryPoint pBedChannelSafetyLine = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchCenterSafetyLine);
            GeometryPoint pDtPolderSide = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchPolderSide);
            GeometryPoint pDtPLLineSide = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchDikeSide);

            double deltaZ = pDtPolderSide.Z - pBedChannelSafetyLine.Z;
            double distP0P1 = 0.0;
            // If pDtPLLineSide is null, distP0P1 stays 0 and the result reduces to cotanDitchSide.
            if ((pDtPLLineSide != null) && (pBedChannelSafetyLine != null))
            {
                distP0P1 = Math.Abs(pDtPLLineSide.X - pBedChannelSafetyLine.X);
            }
            double twiceDepth = 2 * deltaZ;
            double distH1H0 = pDtPolderSide.X - pBedChannelSafetyLine.X;
            double cotanDitchSide = distH1H0 / (pDtPolderSide.Z - pBedChannelSafetyLine.Z);
            // The Atan followed by 1/Tan returns (twiceDepth*cotanDitchSide +
            // distP0P1)/twiceDepth, because tan(atan(x)) is x.
            double hoek = Math.Atan(twiceDepth / (twiceDepth * cotanDitchSide + distP0P1));

            return 1.0 / Math.Tan(hoek);
        }

        /// Determine the x-coordinate of the surface line at water level
        public static double DetemineXCoorWaterInChannel(GeometryPointString BresSurfaceLine, double topx, double botttomx, double level)
        {
            const double ESTIMATED_MIN_VALUE = -999.99;
            double Xi;
            for (int i = 0; i < BresSurfaceLine.Count - 1; i++)
            {
                double Xlinks = BresSurfaceLine[i].X;
                double Zlinks = BresSurfaceLine[i].Z;
                double Xrechts = BresSurfaceLine[i + 1].X;
                double Zrechts = BresSurfaceLine[i + 1].Z;
                if (level >= Math.Min(Zlinks, Zrechts) && level <= Math.Max(Zlinks, Zrechts))
                {
                    // Interpolates X from Z along the segment.
                    Xi = Interpolation.InterpolateLinear(Zlinks, Zrechts, Xlinks, Xrechts, level);
                    if (Xi >= Math.Min(topx, botttomx) && Xi <= Math.Max(topx, botttomx))
                    {
                        return Xi;
                    }
                }
            }
            return ESTIMATED_MIN_VALUE;

        }

        /// <summary>
        /// Returns phreaticlevel plus a height for the soil between phreaticlevel and topLevel.
        /// Each part's thickness is scaled by GammaSat/(GammaWet - GammaWater). For example, one
        /// layer with AbovePhreaticLevel 16 and BelowPhreaticLevel 20, phreatic 0 and topLevel 2
        /// gives 2*16/10 = 3.2.
        /// </summary>
        public static double DetermineSubmergedHeight(SoilProfile1D soilProfile, double topLevel, double phreaticlevel)
        {
            const double DEFAULT_SATURATED_WEIGHT = 15.0;
            const double DEFAULT_WET_WEIGHT = 15;
            const double ZERO_WEIGHT = 10;
            const double DEFAULT_SATURATED_WEIGHT_SAND = 16.0;
            const double DEFAULT_WET_WEIGHT_SAND = 18.0;

            double Height = 0.0;
            double GammaWater = ZERO_WEIGHT;
            double GammaSat = DEFAULT_SATURATED_WEIGHT;
            double GammaWet = DEFAULT_WET_WEIGHT;

            int layerPLStart = soilProfile.GetLayerIndexAtCoordinate(phreaticlevel);
            var currentLayer = soilProfile.Layers[layerPLStart];
            GammaSat = currentLayer.Soil.AbovePhreaticLevel;
            // Weights at or below ZERO_WEIGHT are replaced by the sand defaults, which also keeps
            // the divisor GammaWet - GammaWater positive.
            if (GammaSat <= ZERO_WEIGHT)
            {
                GammaSat = DEFAULT_SATURATED_WEIGHT_SAND;
            }

            GammaWet = currentLayer.Soil.BelowPhreaticLevel;
            if (GammaWet <= ZERO_WEIGHT)
            {
                GammaWet = DEFAULT_WET_WEIGHT_SAND;
            }

            // Covers the layer holding the phreatic level, from the lower of its top and topLevel
            // down to the phreatic level. If topLevel is below phreaticlevel, this term is
            // negative.
            Height = Height + (Math.Min(currentLayer.TopLevel, topLevel) - phreaticlevel) * GammaSat / ((GammaWet) - GammaWater);

            // Walks to lower indices, meaning higher layers. Only layers whose bottom lies
            // strictly between phreaticlevel and topLevel are added, each clipped at topLevel.
            for (int i = layerPLStart - 1; i >= 0; i--)
            {
                currentLayer = soilProfile.Layers[i];
                if (currentLayer.BottomLevel > phreaticlevel && currentLayer.BottomLevel < topLevel)
                {
                    GammaSat = currentLayer.Soil.AbovePhreaticLevel;
                    if (GammaSat <= ZERO_WEIGHT)
                    {
                        GammaSat = DEFAULT_SATURATED_WEIGHT_SAND;
                    }

                    GammaWet = currentLayer.Soil.BelowPhreaticLevel;
                    if (GammaWet <= ZERO_WEIGHT)
                    {
                        GammaWet = DEFAULT_WET_WEIGHT_SAND;
                    }
                    Height = Height + (Math.Min(currentLayer.TopLevel, topLevel) - currentLayer.BottomLevel) * GammaSat / ((GammaWet) - GammaWater);
                }

            }
            return phreaticlevel + Height;
        }

        ///
        /// Link the characteristic points of the calculated surfaceline, by the types found at the same x in the original surfaceline, to the geometry points of the calculated surfaceline
        ///
        public static void AddCharacteristicPoints(ref SurfaceLine2 calculatedSurfaceLine, SurfaceLine2 surfaceLine)
        {
            for (int i = 0; i < calculatedSurfaceLine.CharacteristicPoints.Count; i++)
            {
                double currentXCoor = calculatedSurfaceLine.CharacteristicPoints[i].X;
                for (int j = 0; j < surfaceLine.CharacteristicPoints.Count; j++)
                {
                    if (Math.Abs(surfaceLine.CharacteristicPoints[j].GeometryPoint.X - currentXCoor) < 0.001)
                    {
                        calculatedSurfaceLine.CharacteristicPoints[i].CharacteristicPointType = surfaceLine.CharacteristicPoints[j].CharacteristicPointType;
                        break;
                    }
                }
            }
        }
        
        ///
        /// this method is used to adapt the profile for the river bed under the water level
        ///
        public static SurfaceLine2 DetermineAdaptedSurfaceLine(GeometryPointString LocSurfacePoints, SurfaceLine2 surfaceLine, SoilProfile1D soilprofile, double freaticlevel)
        {
            SurfaceLine2 calculatedSurfaceLine = new SurfaceLine2();

            GeometryPoint pDtPLLineSide = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchDikeSide);
            GeometryPoint pPLLinePoint = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder);
            // CrossingDirection is -1 when DikeToeAtPolder lies at smaller X than DitchDikeSide,
            // which selects the leftward walk below.
            int CrossingDirection = Math.Sign(pPLLinePoint.X - pDtPLLineSide.X);

            GeometryPoint pLocWaterLevelInside = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DitchPolderSide);
            int indexWaterLevelInside = surfaceLine.Geometry.Points.IndexOf(pLocWaterLevelInside);
            int indexPLLineSide = surfaceLine.Geometry.Points.IndexOf(pPLLinePoint);
            int j;

            if (pLocWaterLevelInside.Z > freaticlevel)
            {
                // The crossing is searched on LocSurfacePoints between DitchPolderSide's X and
                // DikeToeAtPolder's X.
                double x_coorWLInside = DetemineXCoorWaterInChannel(LocSurfacePoints, pLocWaterLevelInside.X, pPLLinePoint.X, freaticlevel);
                if (CrossingDirection < 0)
                {
                    for (j = indexWaterLevelInside; surfaceLine.Geometry.Points[j].X > x_coorWLInside; j--)
                    {
                        double addHeight = DetermineSubmergedHeight(soilprofile, surfaceLine.Geometry.Points[j].Z, freaticlevel);

                        if (j == indexWaterLevelInside)
                        {
                            // For the first point only, an extra point at the same raised height
                            // is placed 5 m to the right, so the raised level extends beyond
                            // DitchPolderSide.
                            calculatedSurfaceLine.AddCharacteristicPoint(new GeometryPoint(surfaceLine.Geometry.Points[j].X + 5, 0.0, addHeight));
                        }
                        calculatedSurfaceLine.AddCharacteristicPoint(new GeometryPoint(surfaceLine.Geometry.Points[j].X, 0.0, addHeight));
                    }

                    calculatedSurfaceLine.AddCharacteristicPoint(new GeometryPoint(x_coorWLInside, 0.0, freaticlevel));

                    // After the walk, j is the first index at or left of the crossing. Starting at
                    // j+1 re-examines the last raised point, but the X test below drops it, so
                    // copying starts at j.
                    for (j = j + 1; j >= indexPLLineSide; j--)
                    {
                        if (surfaceLine.Geometry.Points[j].X < x_coorWLInside)
                        {
                            calculatedSurfaceLine.AddCharacteristicPoint(surfaceLine.Geometry.Points[j]);
                        }
                    }
                }
                else
                {
                    for (j = indexWaterLevelInside; surfaceLine.Geometry.Points[j].X < x_coorWLInside; j++)
                    {
                        double addHeight = DetermineSubmergedHeight(soilprofile, surfaceLine.Geometry.Points[j].Z, freaticlevel);
                        if (j == indexWaterLevelInside)
                        {
                            // Mirror of the leftward case: the extra point is placed 5 m to the
                            // left of the first raised point.
                            calculatedSurfaceLine.AddCharacteristicPoint(new GeometryPoint(surfaceLine.Geometry.Points[j].X - 5, 0.0, addHeight));
                        }
                        calculatedSurfaceLine.AddCharacteristicPoint(new GeometryPoint(surfaceLine.Geometry.Points[j].X, 0.0, addHeight));
                    }

                    calculatedSurfaceLine.AddCharacteristicPoint(new GeometryPoint(x_coorWLInside, 0.0, freaticlevel));

                    // j-1 steps back to the last raised point, and the X test keeps only points
                    // beyond the crossing.
                    for (j = j - 1; j <= indexPLLineSide; j++)
                    {
                        if (surfaceLine.Geometry.Points[j].X > x_coorWLInside)
                        {
                            calculatedSurfaceLine.AddCharacteristicPoint(surfaceLine.Geometry.Points[j]);
                        }
                    }
                }
                // Raised and copied points are added without types, so types are restored by
                // matching X against the original line.
                AddCharacteristicPoints(ref calculatedSurfaceLine, surfaceLine);
                return calculatedSurfaceLine;
            }
            else
            {
                // The range uses positions found in Geometry.Points to index CharacteristicPoints,
                // so it relies on both lists sharing positions. UserDefined points are added
                // without passing a type.
                for (int indexY = Math.Min(indexWaterLevelInside, indexPLLineSide); indexY <= Math.Max(indexWaterLevelInside, indexPLLineSide); indexY++)
                {
                    var cpt = surfaceLine.CharacteristicPoints[indexY];
                    GeometryPoint pt = new GeometryPoint(cpt);
                    if(cpt.CharacteristicPointType == CharacteristicPointType.UserDefined)
                    {
                        calculatedSurfaceLine.AddCharacteristicPoint(pt);
                    }
                    else
                    {
                        calculatedSurfaceLine.AddCharacteristicPoint(pt, new CharacteristicPointType[] { cpt.CharacteristicPointType });
                    }
                }
                return calculatedSurfaceLine;
            }
        }

        /// <summary>
        /// Walks the surface points from xStart toward DikeToeAtPolder and appends one
        /// TaludSurfacePoint per point, with Level relative to zStart. A rising or falling segment
        /// gets Slope |dx/dz| and FlatBankWidth 0. A flat segment gets Slope 1e10 and its width.
        /// For example, start (0, 0) with points (2, -1) and (5, -1) gives Level -1 and Slope 2,
        /// then Level -1, Slope 1e10 and width 3. When xStart equals the toe's X, nothing is added.
        /// </summary>
        public static void FillCurSlopes(SurfaceLine2 surfaceLine, double xStart, double zStart, CalculationCur calculation)
        {
            double DikeToeAtPolderX;

            //start from the foot of the toe
            DikeToeAtPolderX = surfaceLine.CharacteristicPoints.GetGeometryPoint(CharacteristicPointType.DikeToeAtPolder).X;

            double flatWidth = 0.0;
            double slope;
            double level;

            int direction = Math.Sign(DikeToeAtPolderX - xStart);

            if (direction > 0)
            {
                double currentX = xStart;
                double currentZ = zStart;
                // find the first point to the right of the start point
                for (int i = 0; i < surfaceLine.Geometry.Points.Count; i++)
                {
                    // Scans in index order and takes points right of xStart up to the toe, so it
                    // expects points ordered by increasing X.
                    if (surfaceLine.Geometry.Points[i].X > xStart && surfaceLine.Geometry.Points[i].X <= DikeToeAtPolderX)
                    {
                        // Z differences below 1e-10 count as flat, which avoids dividing by a
                        // near-zero height.
                        if (Math.Abs(surfaceLine.Geometry.Points[i].Z - currentZ) < 1e-10)
                        {
                            flatWidth = Math.Abs(surfaceLine.Geometry.Points[i].X - currentX);
                            slope = 1e10;
                        }
                        else
                        {
                            flatWidth = 0.0;
                            slope = (surfaceLine.Geometry.Points[i].X - currentX) / (surfaceLine.Geometry.Points[i].Z - currentZ);
                            slope = Math.Abs(slope);
                        }
                        level = surfaceLine.Geometry.Points[i].Z;
                        CalculationCur.TaludSurfacePoint pt = new CalculationCur.TaludSurfacePoint {Level = level - zStart, Slope = slope, FlatBankWidth = flatWidth};
                        calculation.TaludSurfacePointList.Add(pt);
                        currentX = surfaceLine.Geometry.Points[i].X;
                        currentZ = surfaceLine.Geometry.Points[i].Z;
                    }

                }
            }
            if (direction < 0)
            {

                double currentX = xStart;
                double currentZ = zStart;
                // find the first point to the left of the start point
                for (int i = surfaceLine.Geometry.Points.Count - 1; i >= 0; i--)
                {
                    // Scans from the last index down and takes points left of xStart down to the
                    // toe, the mirror of the rightward case.
                    if (surfaceLine.Geometry.Points[i].X < xStart && surfaceLine.Geometry.Points[i].X >= DikeToeAtPolderX)
                    {
                        if (Math.Abs(surfaceLine.Geometry.Points[i].Z - currentZ) < 1e-10)
                        {
                            flatWidth = Math.Abs(surfaceLine.Geometry.Points[i].X - currentX);
                            slope = 1e10;
                        }
                        else
                        {
                            flatWidth = 0.0;
                            slope = (surfaceLine.Geometry.Points[i].X - currentX) / (surfaceLine.Geometry.Points[i].Z - currentZ);
                            slope = Math.Abs(slope);
                        }
                        level = surfaceLine.Geometry.Points[i].Z;
                        CalculationCur.TaludSurfacePoint pt = new CalculationCur.TaludSurfacePoint {Level = level - zStart, Slope = slope, FlatBankWidth = flatWidth};
                        calculation.TaludSurfacePointList.Add(pt);
                        currentX = surfaceLine.Geometry.Points[i].X;
                        currentZ = surfaceLine.Geometry.Points[i].Z;
                    }

                }
            }
        }

        ///
        ///  Find the x coordinate at a given level, searching from the given start point
        ///
        private static double FindXAtSurface(SurfaceLine2 surfaceLine, double startX, double level)
        {
            int indexInSurfaceLine = 0;

            for (int i = 1; i < surfaceLine.Geometry.Count; i++)
            {
                if (surfaceLine.Geometry.Points[i].X > startX)
                {
                    indexInSurfaceLine = i - 1;
                    break;
                }
            }
            return surfaceLine.Geometry.GetXatZStartingAt(indexInSurfaceLine, level , double.MinValue);
        }
    }
}
