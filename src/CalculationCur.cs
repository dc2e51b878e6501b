/*
 * Decides whether an underwater slope satisfies two separate checks, chosen by the two flags that
 * Execute reads. The density check compares relative densities at 1 m and 3 m, and compares the
 * slope against a steepness limit that grows with the cube root of the slope depth. The profile
 * check loads two fixed depth tables and turns the surface points into depth-weighted running
 * average slopes in place. It then rebuilds RequiredMinimalTaludList from the table and tests
 * every point against the table row for its level. The tables live in instance fields and must be
 * filled before any lookup, which CalcCompliesWithBressing does first.
 */
using System.Collections.Generic;
using Quarovan.FlowSlide.Data.CalculationParameters;
using Quarovan.Geometry;

namespace Quarovan.FlowSlide.Data
{
    public class CalculationCur
    {
        /// <summary>
        /// Multipliers on the depth-scaled slope. The stricter one is enough on its own; the milder
        /// one counts only together with a dense layer at 3 m.
        /// </summary>
        private const double slopeCriterium1 = 7.0;
        private const double slopeCriterium2 = 4.0;

        /// <summary>
        /// Its point list is cleared and refilled on every profile check, so points read before a
        /// later Execute are replaced.
        /// </summary>
        private GeometryPointString requiredMinimalTaludList = new GeometryPointString();
        /// <summary>
        /// Fixed tables of 5 m depth bands from level 0 down to -40, one for fine and one for
        /// coarse sand. Both are empty until FillTaludTables runs.
        /// </summary>
        private List<TaludFase> taludRecFijnList = new List<TaludFase>();
        private List<TaludFase> taludRecGrofList = new List<TaludFase>();
        /// <summary>
        /// Surface points ordered from the top down. CalcSlopeAverages overwrites their
        /// AverageSlope, and FillMinimalTaludNoBanks reads the last one as the deepest level.
        /// </summary>
        private List<TaludSurfacePoint> taludSurfacePointList = new List<TaludSurfacePoint>();

        public bool IsVerwekingCalculation { get; set; }
        public double RelatieveDichtheid1m { get; set; }
        public double RelatieveDichtheid3m { get; set; }
        public double Taludhelling { get; set; }
        public double Taluddiepte { get; set; }
        public bool SatisfyBaldi { get; set; }
        public bool SatisfyContan7 { get; set; }
        public bool SatisfyContan4 { get; set; }
        public bool SatisfyDensity3m { get; set; }
        public bool SatisfyTwoRules { get; set; }
        public bool IsBresCalculation { get; set; }
        public double TaludHellingLokaal { get; set; }
        public double TaludHellingGemiddeld { get; set; }
        public SandParticleSizeType SandTypeUserDefined { get; set; }
        public List<TaludSurfacePoint> TaludSurfacePointList
        {
            get { return taludSurfacePointList; }
            set { taludSurfacePointList = value; }
        }
        public GeometryPointString RequiredMinimalTaludList
        {
            get { return requiredMinimalTaludList; }
            set { requiredMinimalTaludList = value; }
        }
        public bool CompliesWithCUR113_1C1 { get; set; }
        public bool CompliesWithBressing { get; set; }

        /// <summary>
        /// The two checks are independent; a result whose flag is false keeps its earlier value.
        /// </summary>
        public void Execute()
        {
            if (IsVerwekingCalculation)
                CompliesWithCUR113_1C1 = CalcCompliesWithCUR113_1C1();
            if (IsBresCalculation)
                CompliesWithBressing = CalcCompliesWithBressing();
        }

        /// <summary>
        /// The order matters. The tables must exist before anything is compared with them, and the
        /// averages must be written into the points before CheckSurfacePoint reads them.
        /// </summary>
        public bool CalcCompliesWithBressing()
        {
            FillTaludTables();
            CalcSlopeAverages(TaludSurfacePointList);
            return CalcCompliesWithoutFlatBanks();
        }
        private bool CalcCompliesWithCUR113_1C1()
        {
            bool calcBeschermingCUR113_1C1;
            // Cube root of depth over 30 m. A depth of 30 gives 1, making the thresholds below 7
            // and 4; a depth of 240 gives 2, making them 14 and 8. A negative depth makes Math.Pow
            // return NaN, so both slope flags come out false.
            double helling = System.Math.Pow(Taluddiepte / 30.0, 1.0/3.0);
            // All five flags are set on every call, even when an earlier rule already decides the
            // result.
            SatisfyBaldi = RelatieveDichtheid1m > 0.5;
            SatisfyContan7 = Taludhelling > slopeCriterium1 * helling;
            SatisfyContan4 = Taludhelling > slopeCriterium2 * helling;
            SatisfyDensity3m = RelatieveDichtheid3m > 0.5;
            SatisfyTwoRules = SatisfyContan4 && SatisfyDensity3m;
            // The result is Baldi, or else Contan7, or else Contan4 and Density3m together, tried
            // in that order.
            calcBeschermingCUR113_1C1 = SatisfyBaldi;
            if (!calcBeschermingCUR113_1C1)
                calcBeschermingCUR113_1C1 = SatisfyContan7;
            if (!calcBeschermingCUR113_1C1)
                calcBeschermingCUR113_1C1 = SatisfyTwoRules;
            return calcBeschermingCUR113_1C1;
        }
        /// <summary>
        /// Clears before adding, so repeated calls don't add rows twice. Each row gives the minimum
        /// local slope and minimum depth-averaged slope for levels between Top and Bottom; the
        /// coarse table allows gentler slopes from -5 down.
        /// </summary>
        private void FillTaludTables()
        {
            taludRecFijnList.Clear();
            taludRecFijnList.Add(new TaludFase { Top = 0.0, Bottom = -5.0, LocalSlope = 2.0, AverageSlope = 2.00 });
            taludRecFijnList.Add(new TaludFase { Top = -5.0, Bottom = -10.0, LocalSlope = 3.0, AverageSlope = 2.50 });
            taludRecFijnList.Add(new TaludFase { Top = -10.0, Bottom = -15.0, LocalSlope = 4.0, AverageSlope = 3.00 });
            taludRecFijnList.Add(new TaludFase { Top = -15.0, Bottom = -20.0, LocalSlope = 5.0, AverageSlope = 3.50 });
            taludRecFijnList.Add(new TaludFase { Top = -20.0, Bottom = -25.0, LocalSlope = 6.0, AverageSlope = 4.00 });
            taludRecFijnList.Add(new TaludFase { Top = -25.0, Bottom = -30.0, LocalSlope = 8.0, AverageSlope = 4.67 });
            taludRecFijnList.Add(new TaludFase { Top = -30.0, Bottom = -35.0, LocalSlope = 10.0, AverageSlope = 5.43 });
            taludRecFijnList.Add(new TaludFase { Top = -35.0, Bottom = -40.0, LocalSlope = 10.0, AverageSlope = 6.00 });

            taludRecGrofList.Clear();
            taludRecGrofList.Add(new TaludFase { Top = 0.0, Bottom = -5.0, LocalSlope = 2.0, AverageSlope = 2.000 });
            taludRecGrofList.Add(new TaludFase { Top = -5.0, Bottom = -10.0, LocalSlope = 2.0, AverageSlope = 2.000 });
            taludRecGrofList.Add(new TaludFase { Top = -10.0, Bottom = -15.0, LocalSlope = 3.0, AverageSlope = 2.333 });
            taludRecGrofList.Add(new TaludFase { Top = -15.0, Bottom = -20.0, LocalSlope = 3.0, AverageSlope = 2.500 });
            taludRecGrofList.Add(new TaludFase { Top = -20.0, Bottom = -25.0, LocalSlope = 4.0, AverageSlope = 2.800 });
            taludRecGrofList.Add(new TaludFase { Top = -25.0, Bottom = -30.0, LocalSlope = 4.0, AverageSlope = 3.000 });
            taludRecGrofList.Add(new TaludFase { Top = -30.0, Bottom = -35.0, LocalSlope = 6.0, AverageSlope = 3.430 });
            taludRecGrofList.Add(new TaludFase { Top = -35.0, Bottom = -40.0, LocalSlope = 6.0, AverageSlope = 3.750 });
        }
        /// <summary>
        /// Uses the first row whose range holds the level, with both bounds included, so a level of
        /// exactly -5 is checked against the 0 to -5 row. A point above 0 or below -40 matches no
        /// row and fails. Example with the fine table: level -12, slope 4.5 and average 3.1 meet
        /// the -10 to -15 row's 4.0 and 3.00, so the point passes.
        /// </summary>
        private bool CheckSurfacePoint(TaludSurfacePoint ASurfacePoint, List<TaludFase> ATaludTableList)
        {
            bool calcCheck = false;
            for (int i = 0; i < ATaludTableList.Count; i++)
            {
                if ((ASurfacePoint.Level <= ATaludTableList[i].Top) && (ASurfacePoint.Level >= ATaludTableList[i].Bottom))
                {
                    calcCheck = (ASurfacePoint.Slope >= ATaludTableList[i].LocalSlope) && (ASurfacePoint.AverageSlope >= ATaludTableList[i].AverageSlope);
                    break;
                }
            }
            return calcCheck;
        }
        /// <summary>
        /// Picks the coarse table only for CoarseSandAndGravel and the fine table for every other
        /// sand type. Returns 999 when the depth lies in no row; the top bound is excluded here, so
        /// a depth of exactly 0 also gives 999.
        /// </summary>
        private double DetermineAverageSlope(double ADepth)
        {
            List<TaludFase> talud;
            double calcSlope = 999.0;
            talud = taludRecFijnList;
            if (this.SandTypeUserDefined == SandParticleSizeType.CoarseSandAndGravel)
                talud = taludRecGrofList;
            for (int i = 0; i < talud.Count; i++)
            {
                if ((ADepth < talud[i].Top) && (ADepth >= talud[i].Bottom))
                {
                    if (i == 0)
                    {
                        calcSlope = talud[i].LocalSlope;
                    }
                    else
                    {
                        // Below the first row: the previous row's average slope weighted by its
                        // bottom level, plus the previous row's local slope over the depth below
                        // that bottom, all divided by the depth.
                        calcSlope = (talud[i - 1].AverageSlope * talud[i - 1].Bottom +
                            (talud[i - 1].Bottom - ADepth) * talud[i - 1].LocalSlope) / ADepth;
                    }
                    break;
                }
            }
            return calcSlope;
        }
        /// <summary>
        /// Same row lookup as DetermineAverageSlope, returning that row's local slope, or 999
        /// outside the table.
        /// </summary>
        private double DetermineLocalSlope(double ADepth)
        {
            List<TaludFase> talud;
            double calcSlope = 999.0;
            talud = taludRecFijnList;
            if (this.SandTypeUserDefined == SandParticleSizeType.CoarseSandAndGravel)
                talud = taludRecGrofList;
            for (int i = 0; i < talud.Count; i++)
            {
                if ((ADepth < talud[i].Top) && (ADepth >= talud[i].Bottom))
                {
                    calcSlope = talud[i].LocalSlope;
                    break;
                }
            }
            return calcSlope;
        }
        private bool CalcCompliesWithoutFlatBanks()
        {
            bool calcCompliesWithoutFlatBanks = false;
            // Needs at least one surface point, because the required profile is built from the
            // last point's level; an empty list makes that index -1 and throws.
            FillMinimalTaludNoBanks();
            // Too fine sand never complies. For the other types the result starts true, and only
            // MediumFineSand and CoarseSandAndGravel points are tested against a table. The first
            // failing point ends the loop.
            if (this.SandTypeUserDefined != SandParticleSizeType.TooFineSand)
            {
                calcCompliesWithoutFlatBanks = true;
                for (int i = 0; i < TaludSurfacePointList.Count; i++)
                {
                    if (SandTypeUserDefined == SandParticleSizeType.MediumFineSand)
                        calcCompliesWithoutFlatBanks = CheckSurfacePoint(TaludSurfacePointList[i], taludRecFijnList);
                    if (SandTypeUserDefined == SandParticleSizeType.CoarseSandAndGravel)
                        calcCompliesWithoutFlatBanks = CheckSurfacePoint(TaludSurfacePointList[i], taludRecGrofList);
                    if (!calcCompliesWithoutFlatBanks)
                        break;
                }
            }
            return calcCompliesWithoutFlatBanks;
        }
        /// <summary>
        /// Walks the points in order and judges only those with a flat bank. Each such point's
        /// slope must reach the table's average slope for the depth between it and the previous
        /// bank level. Any failing point makes the result false, but the loop still runs to the
        /// end.
        /// </summary>
        private bool CalcCompliesWithFlatBanks()
        {
            bool calcCompliesWithFlatBanks = true;
            FillMinimalTalud();
            double level = 0;
            for (int i = 0; i < TaludSurfacePointList.Count; i++)
            {
                if (TaludSurfacePointList[i].FlatBankWidth > 0)
                {
                    if (TaludSurfacePointList[i].FlatBankWidth < TaludSurfacePointList[i].Level)
                        calcCompliesWithFlatBanks = false;
                    double depthS = TaludSurfacePointList[i].Level;
                    double hS = DetermineAverageSlope(depthS - level);
                    if (TaludSurfacePointList[i].Slope < hS)
                        calcCompliesWithFlatBanks = false;
                    level = depthS;
                }
            }
            return calcCompliesWithFlatBanks;
        }
        /// <summary>
        /// Turns each point's slope into a depth-weighted running mean from level 0 down to that
        /// point. Example: levels -5 and -10 with slopes 2 and 4 give h of 5 and 5, hCum of 10 then
        /// 30, and averages 2 then 3. The first point's depth is measured from 0.
        /// </summary>
        private void CalcSlopeAverages(List<TaludSurfacePoint> ASurfacePointLIst)
        {
            double hCum = 0;
            double h;
            double zBottom = 0;
            TaludSurfacePoint sTemp;
            for (int i = 0; i < ASurfacePointLIst.Count; i++)
            {
                sTemp = ASurfacePointLIst[i];
                if (i == 0)
                {
                    h = System.Math.Abs(ASurfacePointLIst[i].Level);
                    zBottom = h;
                }
                else
                {
                    h = System.Math.Abs(ASurfacePointLIst[i].Level - ASurfacePointLIst[i - 1].Level);
                    zBottom += h;
                }
                hCum += ASurfacePointLIst[i].Slope * h;
                // A point still at the start level has no depth to average over; its own slope
                // stands for the average.
                sTemp.AverageSlope = zBottom > 0 ? hCum / zBottom : ASurfacePointLIst[i].Slope;
                // TaludSurfacePoint is a struct, so sTemp is a copy; without this write-back the
                // list would keep the old average.
                ASurfacePointLIst[i] = sTemp;
            }
        }
        /// <summary>
        /// True as soon as any point has a positive bank width.
        /// </summary>
        private bool HasFlatBanks(List<TaludSurfacePoint> ASurfacePointLIst)
        {
            bool hasFlatBanks = false;
            for (int i = 0; i < ASurfacePointLIst.Count; i++)
            {
                if (ASurfacePointLIst[i].FlatBankWidth > 0)
                {
                    hasFlatBanks = true;
                    break;
                }
            }
            return hasFlatBanks;
        }
        /// <summary>
        /// Builds the minimal profile as pairs of cumulative horizontal distance and level,
        /// starting at the origin. Rows fully above the deepest point add their full 5 m height
        /// times their local slope. The row holding the deepest level adds only the part down to
        /// it, and deeper rows add nothing. Example with the fine table and a deepest level of -12:
        /// 5×2 gives 10 at -5, 5×3 gives 25 at -10, and 2×4 gives 33 at -12.
        /// </summary>
        private void FillMinimalTaludNoBanks()
        {
            List<TaludFase> table;
            if (SandTypeUserDefined == SandParticleSizeType.CoarseSandAndGravel)
                table = taludRecGrofList;
            else
            table = taludRecFijnList;
            RequiredMinimalTaludList.Points.Clear();
            RequiredMinimalTaludList.Points.Add(new GeometryPoint(0,0,0));
            int i = 0;
            double hCum = 0;
            double level = this.TaludSurfacePointList[this.TaludSurfacePointList.Count - 1].Level;
            for (; i < table.Count; i++)
            {
                if (table[i].Bottom > level)
                {
                    hCum += (table[i].Top - table[i].Bottom) * table[i].LocalSlope;
                    RequiredMinimalTaludList.Points.Add(new GeometryPoint(hCum, 0, table[i].Bottom));
                }
                else if (table[i].Top > level)
                {
                    hCum += (table[i].Top - level) * table[i].LocalSlope;
                    RequiredMinimalTaludList.Points.Add(new GeometryPoint(hCum, 0, level));
                }
            }
        }
        /// <summary>
        /// Builds a profile for banked slopes from the surface points, starting at the origin and
        /// skipping the first point. Only a point below the current level that has a bank, or is
        /// the last point, adds segments. Steps of yLabda (5) add one point each while the drop
        /// from the current level exceeds the step, and a final segment reaches the point's level.
        /// A second point at that level then moves the horizontal distance on by the level's
        /// absolute value, and that level becomes the new reference.
        /// </summary>
        private void FillMinimalTalud()
        {
            double level = 0.0;
            double levelPrevious = 0.0;
            double hCum = 0.0;
            double h;
            double yLabda = 5.0;
            double ySubtotaal = 0;
            RequiredMinimalTaludList.Points.Clear();
            RequiredMinimalTaludList.Points.Add(new GeometryPoint(0, 0, -0));
            for (int i = 1; i < TaludSurfacePointList.Count; i++)
            {
                if (TaludSurfacePointList[i].Level < level)
                {
                    if ((TaludSurfacePointList[i].FlatBankWidth > 0) || (i == TaludSurfacePointList.Count - 1))
                    {
                        double zLevel = TaludSurfacePointList[i].Level;
                        h = yLabda;
                        while (level - zLevel > h)
                        {
                            ySubtotaal = DetermineLocalSlope((h - 0.001));
                            RequiredMinimalTaludList.Points.Add(new GeometryPoint(hCum + ySubtotaal * yLabda, 0, h));
                            levelPrevious = h;
                            hCum += ySubtotaal * yLabda;
                            h += yLabda;
                        }
                        ySubtotaal = DetermineLocalSlope((level - zLevel));
                        hCum += ySubtotaal * (levelPrevious - zLevel);
                        RequiredMinimalTaludList.Points.Add(new GeometryPoint(hCum, 0, zLevel));
                        if (i != TaludSurfacePointList.Count)
                        {
                            hCum += System.Math.Abs(zLevel);
                            RequiredMinimalTaludList.Points.Add(new GeometryPoint(hCum, 0, zLevel));
                            levelPrevious = zLevel;
                            level = zLevel;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// One table row: a depth band from Top down to Bottom (levels are negative below 0), with
        /// the minimal local and depth-averaged slopes required in that band.
        /// </summary>
        public struct TaludFase
        {
            public double AverageSlope;
            public double Bottom;
            public double LocalSlope;
            public double Top;
        }
        /// <summary>
        /// Level is the point's height, negative below 0; AverageSlope is written by
        /// CalcSlopeAverages rather than supplied by the caller.
        /// </summary>
        public struct TaludSurfacePoint
        {
            public double AverageSlope;
            public double FlatBankWidth;
            public double Level;
            public double Slope;
        }
        public struct Taludpoint
        {
            public double Xcoor;
            public double Ycoor;
        }
    }
}
