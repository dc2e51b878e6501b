/*
 * Computes a grid of stress and stability results for a slope model and marks the grid points that
 * fail. Sliq_Calc allocates the SliqInfo grid, then runs CalcAlfa once, or once per tabulated
 * slope up to model.Beta. For each point CalcAlfa loads the soil and derives parA, parB and
 * smaxGa. CalcXY then fits Ko and alfafit, Spann gives stresses, Stabi2 gives lambda, and negative
 * lambda flags the point Instable. AlfMacht fills shared fields that Ko_fit and Alpha_Fit read, so
 * it must run first. UpdatePoints finally post-processes the flags.
 */
using Quarovan.Geometry;
using Quarovan.Mathematics;
using Quarovan.Standard.Calculate;
using Quarovan.Geotechnics.Soils;
using System;
using System.Collections.Generic;

namespace Quarovan.FlowSlide.Data
{
	public class CalculationSliq2D : Standard.Calculate.Calculation
	{
		/// <summary>
		/// Coefficients filled by AlfMacht for the current tangent and height; Ko_fit and Alpha_Fit
		/// read them, and Ko_fit also overwrites h5 and h6 for each point.
		/// </summary>
		private double h0;
		private double h1;
		private double h10;
		private double h11;
		private double h12;
		private double h13;
		private double h2;
		private double h3;
		private double h4;
		private double h5;
		private double h6;
		private double h7;
		private double h8;
		private double h9;
		/// <summary>
		/// Tangent times height, set by AlfMacht and used as a horizontal offset in Ko_fit's circle
		/// construction.
		/// </summary>
		private double hoogalf;
		/// <summary>
		/// Trace of intermediate values; cleared at the start of each Sliq_Calc and passed into
		/// Stabi2.
		/// </summary>
		private List<String> log = new List<string>();
		/// <summary>
		/// Reset to 0.8 each Sliq_Calc and lowered by CalcXY to the smallest tangent at which a
		/// point gave negative lambda.
		/// </summary>
		private double minhel;
		/// <summary>
		/// Caps the slope steps at 35, the last index Helling tabulates.
		/// </summary>
		private int maxhel = 35;
		/// <summary>
		/// nu enters the elastic K terms in Stabi2; nuster enters the isotropic stress in Spann and
		/// the derivatives in Stabi2.
		/// </summary>
		private double nu = 0.3d;
		private double nuster = 0.4d;
		private Sliq2DModel model;
		/// <summary>
		/// Powers of the slope tangent from AlfMacht, read by Ko_fit for its starting guess.
		/// </summary>
		private double p1;
		private double p2;
		private double p3;
		private double p4;
		private double p5;
		private double p6;
		private double p7;
		/// <summary>
		/// Derived per soil in Standardproperties and consumed by Stabi2.
		/// </summary>
		private double parA;
		private double parB;
		private double smaxGa;
		/// <summary>
		/// Soil of the point being processed; reassigned per point in CalcAlfa before
		/// Standardproperties and Stabi2 read it.
		/// </summary>
		private Soil soil;
		/// <summary>
		/// Default grid sizes, replaced by the model's XMax and YMax in Sliq_Calc.
		/// </summary>
		private int xmax = 25;
		private int ymax = 20;

		public CalculationSliq2D()
		{
		}

		public void Standardproperties()
		{
			// smaxGa is 6 sin(phi) / (3 - sin(phi)); for a friction angle of 30 degrees this gives
			// 6*0.5/2.5 = 1.2. ParS2 must stay below smaxGa, otherwise the denominators in
			// sharedTerm and parB change sign or reach zero.
			smaxGa = 6d * Math.Sin(GeneralMathRoutines.DegreeToRadian(soil.FrictionAngle)) / (3d - Math.Sin(GeneralMathRoutines.DegreeToRadian(soil.FrictionAngle)));
			// sharedTerm feeds both parA and parB; all three results depend on the soil field, so
			// this must follow each soil assignment.
			double sharedTerm = soil.ParM / (Math.Pow(soil.ParS2, soil.ParR) * (soil.ParR - soil.ParM + soil.ParS2 / (smaxGa - soil.ParS2)));
			parA = 1d / Math.Pow(soil.ParS2, soil.ParM) + sharedTerm;
			parB = sharedTerm * (smaxGa - soil.ParS2);
		}

		public void Sliq_Calc(Sliq2DModel aModel)
		{
			// InitRek and every later step read model, xmax and ymax, so these are assigned before
			// the grid is allocated.
			model = aModel;
			xmax = model.XMax;
			ymax = model.YMax;

			log.Clear();

			InitRek();
			minhel = 0.8d;

			// Each slope step writes its tangent into model.Beta, so the original is kept and
			// restored after UpdatePoints.
			double beta = model.Beta;
			// runs counts the tabulated slopes not above beta and scales progress: beta 0.1 gives
			// 8, since Helling(9) ≈ 0.105 exceeds it.
			int runs = GetRuns(beta);
			if (model.VariableBeta)
			{
				// Steps through the tangents in increasing order until one exceeds beta; with beta
				// below 0.05 no step runs.
				for (int i = 1; i <= maxhel && Helling(i) <= beta; i++)
				{
					log.Add("hel=" + i);
					model.Beta = Helling(i);
					CalcAlfa(i, runs);
				}
			}
			else
			{
				CalcAlfa(1, 1);
			}
			// Points flagged Instable in earlier steps stay flagged, since CalcAlfa skips them on
			// later steps.
			UpdatePoints();
			model.Beta = beta;
		}

		public void InitRek()
		{
			// Allocates indices 0 to xmax and 0 to ymax; row and column 0 are created, but the
			// calculation loops start at 1.
			model.SliqInfo = new SliqInfo[xmax + 1, ymax + 1];
			for (int i = 0; i <= xmax; i++)
			{
				for (int j = 0; j <= ymax; j++)
				{
					model.SliqInfo[i, j] = new SliqInfo();
				}
			}
		}

		/// <summary>
		/// Returns a fixed tangent for indices 1 to 35, increasing from 0.05 to 0.8, and 1 for any
		/// other index. GetRuns and Sliq_Calc rely on the increasing order to stop at the first
		/// value above beta.
		/// </summary>
		public double Helling(int i)
		{
			switch (i)
			{
				case 1:
					return 0.05d;
				case 2:
					return 0.05714285714285714d;
				case 3:
					return 0.06666666666666667d;
				case 4:
					return 0.07142857142857142d;
				case 5:
					return 0.07692307692307693d;
				case 6:
					return 0.08333333333333333d;
				case 7:
					return 0.09090909090909091d;
				case 8:
					return 0.1d;
				case 9:
					return 0.10526315789473684d;
				case 10:
					return 0.1111111111111111d;
				case 11:
					return 0.11764705882352941d;
				case 12:
					return 0.125d;
				case 13:
					return 0.13333333333333333d;
				case 14:
					return 0.14285714285714285d;
				case 15:
					return 0.15384615384615385d;
				case 16:
					return 0.16666666666666666d;
				case 17:
					return 0.18181818181818182d;
				case 18:
					return 0.2d;
				case 19:
					return 0.21052631578947367d;
				case 20:
					return 0.2222222222222222d;
				case 21:
					return 0.23529411764705882d;
				case 22:
					return 0.25d;
				case 23:
					return 0.26666666666666666d;
				case 24:
					return 0.2857142857142857d;
				case 25:
					return 0.3076923076923077d;
				case 26:
					return 0.3333333333333333d;
				case 27:
					return 0.36363636363636365d;
				case 28:
					return 0.4d;
				case 29:
					return 0.4444444444444444d;
				case 30:
					return 0.5d;
				case 31:
					return 0.5714285714285714d;
				case 32:
					return 0.6666666666666666d;
				case 33:
					return 0.7142857142857143d;
				case 34:
					return 0.7692307692307692d;
				case 35:
					return 0.8d;
			}

			return 1d;
		}

		/// <summary>
		/// Precomputes what Ko_fit and Alpha_Fit need for one tangent malf and height. h0 is
		/// sin(atan(malf)) and slopeLength is the length along the slope: malf 0.5 and hoogte 10
		/// give h0 ≈ 0.447, slopeLength ≈ 22.36 and h13 ≈ 11.18. For positive malf, h2 and h9 are
		/// negative and h4 and h11 positive, which sets Ko_fit's step directions.
		/// </summary>
		public void AlfMacht(double hoogte, double malf)
		{
			double slopeLength = 0.0d;
			double angle = 0.0d;
			p1 = Math.Pow(malf, -2.0d);
			p2 = Math.Pow(malf, -0.45d);
			p3 = Math.Pow(malf, -0.53d);
			p4 = Math.Pow(malf, -0.085d);
			p5 = Math.Pow(malf, 0.1d);
			p6 = Math.Pow(malf, -0.32d);
			p7 = Math.Pow(malf, -0.38d);
			hoogalf = malf * hoogte;
			angle = Math.Atan(malf);
			h0 = malf / Math.Sqrt(1.0d + malf * malf);
			h1 = 0.9d * hoogte * p5;
			h2 = 1.0d / (-1.4d * p2);
			h3 = 11.14d * hoogte * p3;
			h4 = 1.0d / (4.25d * p4);
			h7 = hoogalf * hoogalf;
			h8 = 0.91d * hoogte * p6;
			h9 = 1.0d / (-1.25d * p7);
			h10 = 0.285d * hoogte * p1;
			h11 = 1.0d / (1.88d * p2);
			slopeLength = hoogte / Math.Sin(angle);
			h12 = 0.25d * slopeLength;
			h13 = 0.5d * slopeLength;
		}

		/// <summary>
		/// For a kinked slope, evaluates Ko and alfafit once for the upper tangent (model.Alfa) and
		/// once for tgalf, then blends them linearly along xras. The second AlfMacht call leaves
		/// the fields set for tgalf.
		/// </summary>
		public void Calc_Knik(double tgalf, double hoogte, double xras, double yras, double l1, double l2, double l3, double l4, double lx, ref double alfafit, ref double Ko)
		{
			double koUpper = 0.0d;
			double koLower = 0.0d;
			double alfafitUpper = 0.0d;
			double alfafitLower = 0.0d;
			double blendLength = 0.0d;
			double upperShare = 0.0d;
			double lowerWeight = 0.0d;
			// Each AlfMacht call replaces the shared fields, so every Ko_fit and Alpha_Fit pair
			// follows its own AlfMacht call. xras is rescaled by l3/lx or l4/lx before each fit.
			AlfMacht(hoogte, model.Alfa);
			Ko_fit((xras * l3) / lx, yras, hoogte, model.Alfa, ref koUpper);
			Alpha_Fit((xras * l3) / lx, yras, hoogte, model.Alfa, ref alfafitUpper);
			AlfMacht(hoogte, tgalf);
			Ko_fit((xras * l4) / lx, yras, hoogte, tgalf, ref koLower);
			Alpha_Fit((xras * l4) / lx, yras, hoogte, tgalf, ref alfafitLower);
			// Weights sum to 1 and move from all upper at xras 0 to half and half at l1: with l1 =
			// 4 and xras = 2 the split is 0.75 upper and 0.25 lower.
			if (xras < l1)
			{
				blendLength = 2.0d * l1;
				upperShare = blendLength - xras;
				alfafit = (upperShare * alfafitUpper) / blendLength + (xras * alfafitLower) / blendLength;
				Ko = (upperShare * koUpper) / blendLength + (xras * koLower) / blendLength;
				return;
			}
			// Beyond l1 the upper weight falls from 0.5 at l1 to 0 at l1 + l2 while the lower
			// rises to 1, so the blend is continuous at l1. Past l1 + l2 the upper weight turns
			// negative.
			blendLength = 2.0d * l2;
			upperShare = (l1 + l2) - xras;
			lowerWeight = 0.5d + (xras - l1) / blendLength;
			alfafit = (upperShare * alfafitUpper) / blendLength + lowerWeight * alfafitLower;
			Ko = (upperShare * koUpper) / blendLength + lowerWeight * koLower;
		}

		public void Alpha_Fit(double xras, double yras, double hoogte, double tgalf, ref double alfafit)
		{
			double depth = 0.0d;
			double xOffset = 0.0d;
			double ratio = 0.0d;
			double radius = 0.0d;
			double centreOffset = 0.0d;
			// hoogte / h0 is the slope length, so xOffset measures xras from the slope's midpoint.
			xOffset = xras - hoogte / (2.0d * h0);
			if (yras != 0.0d)
			{
				if (xOffset != 0.0d)
				{
					radius = Math.Sqrt(xOffset * xOffset + (yras - centreOffset) * (yras - centreOffset));
					depth = radius + centreOffset;
					// Only the second pair of assignments affects depth; the first pair is
					// overwritten.
					centreOffset = (h13 * h13 - (xOffset * xOffset + yras * yras)) / (2.0d * yras);
					radius = Math.Sqrt(xOffset * xOffset + (yras + centreOffset) * (yras + centreOffset));
					depth = radius - centreOffset;
				}
				else
				{
					depth = yras;
				}
				// Inclination fades with depth: tgalf 0.5, hoogte 10 and depth 9.125 give ratio
				// 0.25 and alfafit 0.5 × (1 - 0.5) = 0.25. At 1.825 × hoogte or deeper it is 0,
				// and negative results are clamped to 0.
				if (depth < 1.825d * hoogte)
				{
					ratio = (depth * tgalf) / (1.825d * hoogte);
					alfafit = tgalf * (1.0d - Math.Sqrt(ratio));
					if (alfafit < 0.0d)
					{
						alfafit = 0.0d;
						return;
					}
				}
				else
				{
					alfafit = 0.0d;
					return;
				}
			}
			else
			{
				alfafit = tgalf;
			}
		}

		/// <summary>
		/// Finds Ko by bisection on trialHeight until the two power-law estimates koFromHeight and
		/// koFromWidth agree within 0.01. The step halves on every outer pass.
		/// </summary>
		public void Ko_fit(double xras, double yras, double hoogte, double tgalf, ref double Ko)
		{
			double trialWidth = 0.0d;
			double trialHeight = 0.0d;
			double centreY = 0.0d;
			double radius = 0.0d;
			double pointDistance = 0.0d;
			double step = 0.0d;
			double xDistance = 0.0d;
			double koFromHeight = 0.0d;
			double koFromWidth = 0.0d;
			int passes = 0;
			bool done = false;
			bool pointOutsideCircle = false;

			// The starting width is where the inner-branch law gives Ko 0.7: koFromWidth = (w /
			// h10)^h11 inverts to w = h10 × 0.7^(1/h11), with h11 = 1/(1.88 p2). The starting
			// height follows the same rule through h3 and h4.
			trialWidth = 0.285d * p1 * hoogte * Math.Pow(0.7d, 1.88d * p2);
			trialHeight = 11.14d * hoogte * p3 * Math.Pow(0.7d, 4.25d * p4);
			centreY = -hoogalf * trialWidth / trialHeight + 0.5d * trialHeight - trialWidth * trialWidth / (2.0d * trialHeight);
			radius = Math.Sqrt(hoogalf * hoogalf + (trialHeight - centreY) * (trialHeight - centreY));
			pointDistance = Math.Sqrt((xras + hoogalf) * (xras + hoogalf) + (yras - centreY) * (yras - centreY));
			// pointOutsideCircle picks which set of fitted coefficients applies, depending on which of
			// the two distances is larger.
			if (radius < pointDistance)
			{
				pointOutsideCircle = true;
			}
			else
			{
				pointOutsideCircle = false;
			}
			if (pointOutsideCircle)
			{
				// Outside the circle the distance is measured back from the far end of the slope,
				// whose length is hoogte / sin(atan(tgalf)).
				xDistance = hoogte / Math.Sin(Math.Atan(tgalf)) - xras;
			}
			else
			{
				xDistance = xras;
			}
			// The initial step divides by yras, so yras must be nonzero. h5 and h6 are stored for
			// the centre formula inside the loop.
			step = ((((xDistance * xDistance + 2.0d * hoogalf * xDistance) + yras * yras) / yras) - yras) * 0.5d;
			trialHeight = yras + step;
			h5 = xDistance * hoogalf;
			h6 = xDistance * xDistance;
			done = false;
			passes = 0;
			do
			{
				step = 0.5d * step;
				// Moves trialHeight halfway towards yras until 2*radius >= trialHeight, keeping the
				// square root on the next line meaningful.
				do
				{
					if (pointOutsideCircle)
					{
						koFromHeight = Math.Pow(trialHeight / h1, h2);
					}
					else
					{
						koFromHeight = Math.Pow(trialHeight / h3, h4);
					}
					centreY = (h5 / (yras - trialHeight) + (trialHeight + yras) * 0.5d) + h6 / (2.0d * (yras - trialHeight));
					radius = Math.Sqrt(h7 + (trialHeight - centreY) * (trialHeight - centreY));
					if (2.0d * radius < trialHeight)
					{
						trialHeight -= (trialHeight - yras) * 0.5d;
					}
				} while (!(2.0d * radius >= trialHeight));
				trialWidth = Math.Sqrt(Math.Abs(radius * radius - centreY * centreY)) - hoogalf;
				if (pointOutsideCircle)
				{
					koFromWidth = Math.Pow(trialWidth / h8, h9);
				}
				else
				{
					koFromWidth = Math.Pow(trialWidth / h10, h11);
				}
				// Clamps both estimates to 0.7 and stops when both fall below it on the
				// pointOutsideCircle branch.
				if (pointOutsideCircle && koFromWidth < 0.7d && koFromHeight < 0.7d)
				{
					koFromWidth = 0.7d;
					koFromHeight = 0.7d;
					done = true;
				}
				else
				{
					passes++;
					// Each branch moves trialHeight so that koFromHeight rises when koFromWidth is
					// higher: with positive h4 that means raising it, with negative h2 lowering
					// it.
					if (koFromWidth > koFromHeight + 0.01d)
					{
						if (pointOutsideCircle)
						{
							trialHeight -= step;
						}
						else
						{
							trialHeight += step;
						}
					}
					else if (koFromWidth < koFromHeight - 0.01d)
					{
						if (pointOutsideCircle)
						{
							trialHeight += step;
						}
						else
						{
							trialHeight -= step;
						}
					}
					else
					{
						done = true;
					}
				}
				// Caps the search at 10000 counted passes; the result is then the average of
				// whatever the two estimates reached.
				if (passes >= 10000)
				{
					done = true;
				}
			} while (!done);
			// The two estimates agree within 0.01 unless the pass cap or the 0.7 clamp ended the
			// loop.
			Ko = (koFromHeight + koFromWidth) * 0.5d;
		}

		/// <summary>
		/// Splits unit weight times depth yras into normal and shear parts under an inclination of
		/// atan(alfafit). With gamma 20, yras 2, alfafit 0 and Ko 0.5 this gives normSY 40, normSX
		/// 20, txy 0, normSgem 30, isospan 28, devspan 10, txyrel ≈ 0.714 and psi 0.
		/// </summary>
		public void Spann(double yras, double alfafit, double Ko, ref double normSY, ref double normSX, ref double txy, ref double normSgem, ref double isospan, ref double devspan, ref double txyrel, ref double psi)
		{
			double angle = 0.0d;
			double stressSum = 0.0d;
			double stressDifference = 0.0d;
			double halfDifference = 0.0d;
			double halfDifferenceSquared = 0.0d;
			angle = Math.Atan(alfafit);
			normSY = soil.GetGamma(model.GammaWater) * yras * Math.Cos(angle);
			normSX = Ko * normSY;
			stressSum = normSY + normSX;
			stressDifference = normSY - normSX;
			halfDifference = stressDifference * 0.5d;
			halfDifferenceSquared = halfDifference * halfDifference;
			txy = soil.GetGamma(model.GammaWater) * yras * Math.Sin(angle);
			normSgem = 0.5d * stressSum;
			isospan = ((1.0d + nuster) / 3.0d) * stressSum;
			devspan = Math.Sqrt(halfDifferenceSquared + txy * txy);
			txyrel = (2.0d * devspan) / isospan;
			// psi comes from atan(2 txy / (normSY - normSX)) and is shifted by π when normSX is
			// not smaller, so the angle stays on the matching branch.
			if (normSX < normSY)
			{
				psi = Math.Atan((2.0d * txy) / stressDifference);
				return;
			}
			psi = 3.14159265358979d + Math.Atan((2.0d * txy) / stressDifference);
		}

		/// <summary>
		/// Derives lambda for one point from the soil parameters and the stress state. b and a are
		/// the two fitted compliance contributions. f4, f5 and f6 are the partial derivatives of
		/// txyrel with respect to normSX, normSY and txy. These are combined with psi-weighted
		/// terms and elastic K terms into a 3×3 set, which elimination reduces to one value whose
		/// reciprocal is lambda; a zero result stays zero.
		/// </summary>
		public void Stabi2(List<string> log, double normSY, double normSX, double txy, double isospan, double txyrel, double psi, double smax, ref double lambda, ref string debugInfo)
		{
			double evoldm = 50d;
			double evol = soil.Ks0 * Math.Pow(isospan / evoldm, soil.ParU);
			double smaxMargin = smax - txyrel;
			double stressLevelFactor = Math.Pow(isospan / evoldm, soil.ParV);
			double txyrelPowMMinus1 = Math.Pow(txyrel, soil.ParM - 1.0d);
			double txyrelPowRMinus1 = Math.Pow(txyrel, soil.ParR - 1.0d);
			double txyrelPowR = Math.Pow(txyrel, soil.ParR);
			// mobilisation compares txyrel with the failure ratio smaxGa; as it nears 1,
			// unmobilisedSquared goes to zero and a grows without bound.
			double mobilisation = txyrel / smaxGa;
			double mobilisationSquared = mobilisation * mobilisation;
			double unmobilised = 1d - mobilisationSquared;
			double unmobilisedSquared = unmobilised * unmobilised;
			log.Add("gee=" + soil.Gee.ToString("F5"));
			double b = soil.Evoldm * stressLevelFactor * (parA * soil.ParM * txyrelPowMMinus1 - parB * ((soil.ParR * txyrelPowRMinus1) / smaxMargin + txyrelPowR / (smaxMargin * smaxMargin)));
			double a = 1d / soil.Gee * ((1d + mobilisationSquared) / unmobilisedSquared) * stressLevelFactor;
			double hulp1 = normSY - normSX;
			double hulp2 = normSX + normSY;
			double hulp3 = Math.Sqrt(0.25 * hulp1 * hulp1 + txy * txy);
			double hulp4 = 3.0 / hulp3 * (1.0 + nuster) * 0.5 * hulp2;
			double hulp5 = 6.0 * hulp3 * (1.0 + nuster);
			double hulp6 = Math.Pow((1.0 + nuster), 2.0) * hulp2 * hulp2;
			double f4 = (-hulp1 * hulp4 - hulp5) / hulp6;
			double f5 = (hulp1 * hulp4 - hulp5) / hulp6;
			double f6 = (6.0 / ((1.0 + nuster) * hulp2)) * (1.0 / (2.0 * hulp3)) * 2.0 * txy;
			double v3 = 0.0;
			double ha2 = 0.5 * Math.Sin(psi);
			double ha1 = 0.5;
			double ha4 = 0.5 * Math.Cos(psi);
			double ha3 = 0.5;
			double hv1 = 0.0 - ha4;
			log.Add("b1=" + b.ToString("F5"));
			log.Add("b2=" + a.ToString("F5"));
			double c1 = v3 * b + ha2 * a;
			double c2 = ha1 * b + ha4 * a;
			double c3 = ha3 * b + hv1 * a;
			log.Add("ha2=" + ha2.ToString("F5"));
			log.Add("ha4=" + ha4.ToString("F5"));
			// The log labels hulp1 to hulp10 record c1 to c3 and other values, not the locals of
			// those names.
			log.Add("hulp1=" + c1.ToString("F5"));
			log.Add("hulp2=" + c2.ToString("F5"));
			log.Add("hulp3=" + c3.ToString("F5"));
			// Convert.ToDecimal throws OverflowException for NaN, infinities or values outside the
			// decimal range, so extreme stresses end the calculation here.
			decimal c1p = System.Convert.ToDecimal(c1 * f6);
			decimal c2p = System.Convert.ToDecimal(c1 * f5);
			decimal c3p = System.Convert.ToDecimal(c1 * f4);
			decimal c4p = System.Convert.ToDecimal(c2 * f6);
			decimal c5p = System.Convert.ToDecimal(c2 * f5);
			decimal c6p = System.Convert.ToDecimal(c2 * f4);
			decimal c7p = System.Convert.ToDecimal(c3 * f6);
			decimal c8p = System.Convert.ToDecimal(c3 * f5);
			decimal c9p = System.Convert.ToDecimal(c3 * f4);
			log.Add("hulp4=" + hulp1.ToString("F5"));
			log.Add("hulp5=" + hulp2.ToString("F5"));
			log.Add("hulp6=" + hulp4.ToString("F5"));
			log.Add("hulp7=" + mobilisation.ToString("F5"));
			log.Add("hulp8=" + unmobilised.ToString("F5"));
			log.Add("hulp9=" + hulp5.ToString("F5"));
			log.Add("hulp10=" + hulp6.ToString("F5"));
			double Kee = 3.0 * (1.0 - 2.0 * nu) * evol;
			decimal K11 = System.Convert.ToDecimal(Kee / (2.0 * (1.0 + nu)));
			decimal K12 = (1m) / K11;
			decimal K13 = 0.0m;
			decimal K21 = 0.0m;
			decimal K22 = 0.0m;
			decimal K31 = System.Convert.ToDecimal((1 - nu * nuster) / Kee);
			decimal K32 = System.Convert.ToDecimal(-nu * (1 + nuster) / Kee);
			decimal K33 = 0.0m;
			decimal K32b = K32;
			decimal a33 = K12 + c1p;
			decimal a34 = K13 + c2p;
			decimal a35 = K21 + c3p;
			decimal a43 = K22 + c4p;
			decimal a44 = K31 + c5p;
			decimal a45 = K32 + c6p;
			decimal a53 = K33 + c7p;
			decimal a54 = K32b + c8p;
			decimal a55 = K31 + c9p;
			// Eliminates through a55 and then the second row. Decimal division throws
			// DivideByZeroException if a55, or the denominator built from a54, a45 and a44, is
			// exactly zero.
			decimal determinant = (a43 - (a53 / a55) * a45) / ((a54 / a55) * a45 - a44) * (a34 - (a54 / a55) * a35) + a33 - (a53 / a55) * a35;
			lambda = System.Convert.ToDouble(determinant);
			if (lambda != 0.0d)
			{
				lambda = 1.0d / lambda;
			}
			// debug info
			debugInfo = "f4 = " + f4.ToString() + ";f5 = " + f5.ToString() + ";f6 = " + f6.ToString() +
					 "\nc1p = " + c1p.ToString() + ";c2p = " + c2p.ToString() + ";c3p = " + c3p.ToString() +
					 "\nc4p = " + c4p.ToString() + ";c5p = " + c5p.ToString() + ";c6p = " + c6p.ToString() +
					 "\nc7p = " + c7p.ToString() + ";c8p = " + c8p.ToString() + ";c9p = " + c9p.ToString();
		}

		/// <summary>
		/// The loop overshoots by one and the decrement corrects it, giving 0 when beta is below
		/// 0.05.
		/// </summary>
		private int GetRuns(double beta)
		{
			int runs = 1;
			while ((runs <= maxhel) && (Helling(runs) <= beta))
			{
				runs++;
			}
			runs--;
			return runs;
		}

		private void CalcAlfa(int run, int runs)
		{
			// ComputeImaginarySlope refreshes the corrected tangent, width and height, so it must
			// run before the spacing is derived.
			model.ComputeImaginarySlope();
			double tgalf = model.CorrectedBeta;
			if (!model.Knik)
			{
				// On a kinked slope AlfMacht is left to Calc_Knik, which calls it once per
				// segment.
				AlfMacht(model.CorrectedHeight, tgalf);
			}

			// xmax columns fit inside the width and ymax rows span twice the height: width 26 with
			// xmax 25 gives dx 1, and height 10 with ymax 20 gives dy 1, so yRas runs from 1 to
			// 20.
			double dx = model.CorrectedWidth / (xmax + 1);
			double dy = model.CorrectedHeight / (ymax / 2d);

			double xRas = 0d;
			int i;
			if (model.Knik)
			{
				// On a kinked slope points are computed only when the corrected tangent is at
				// least model.Alfa; otherwise this run leaves the grid unchanged.
				if (tgalf >= model.Alfa)
				{
					for (i = 1; i <= xmax; i++)
					{
						xRas += dx;
						double yRas = 0.0d;

						for (int j = 1; j <= ymax; j++)
						{
							yRas += dy;
							SliqInfo sliqInfo = model.SliqInfo[i, j];

							sliqInfo.XIndex = i;
							sliqInfo.YIndex = j;
							sliqInfo.XRas = xRas;
							sliqInfo.YRas = yRas;

							soil = model.GetSoil(sliqInfo);
							Standardproperties();

							// Points already Instable from an earlier step keep their stored
							// results.
							if (!sliqInfo.Instable)
							{
								CalcXY(tgalf, xRas, yRas, smaxGa, sliqInfo);
							}

							// Progress spans all runs: point 250 of 500 in run 2 of 4 reports (1 +
							// 0.5) / 4 = 0.375.
							double fraction = Convert.ToDouble((i - 1) * ymax + j) / Convert.ToDouble(xmax * ymax);
							DoProgress((run - 1 + fraction) / runs);
						}
					}
				}
			}
			else
			{
				for (i = 1; i <= xmax; i++)
				{
					xRas = xRas + dx;
					double yRas = 0.0d;
					for (int j = 1; j <= ymax; j++)
					{
						yRas = yRas + dy;

						SliqInfo sliqInfo = model.SliqInfo[i, j];

						sliqInfo.XIndex = i;
						sliqInfo.YIndex = j;
						sliqInfo.XRas = xRas;
						sliqInfo.YRas = yRas;

						soil = model.GetSoil(sliqInfo);
						Standardproperties();

						if (!sliqInfo.Instable)
						{
							CalcXY(tgalf, xRas, yRas, smaxGa, sliqInfo);
						}

						double fraction = Convert.ToDouble((i - 1) * ymax + j) / Convert.ToDouble(xmax * ymax);
						DoProgress((run - 1 + fraction) / runs);
					}
				}
			}
			if (run == runs)
			{
				DoProgress(1);
			}
		}

		private void CalcXY(double tgalf, double xras, double yras, double smax, SliqInfo sliqInfo)
		{
			double normSY = 0.0d;
			double ko = 0.0d;
			double alfafit = 0.0d;
			double txy = 0.0d;
			double normSX = 0.0d;
			double normSgem = 0.0d;
			double devspan = 0.0d;
			double isospan = 0.0d;
			double txyrel = 0.0d;
			double psi = 0.0d;
			double lambda = 0.0d;
			double correctedHeight = model.CorrectedHeight;
			double correctedWidth = model.CorrectedWidth;
			// The lengths reach Calc_Knik by position: lx and ly become its l1 and l2, and
			// correctedWidth becomes its lx.
			if (model.Knik)
			{
				double lx = model.Hoogte2 / Math.Sin(Math.Atan(model.Alfa));
				double ly = model.Hoogte1 / Math.Sin(Math.Atan(model.Beta));
				double l3 = correctedHeight / Math.Sin(Math.Atan(model.Alfa));
				double l4 = correctedHeight / Math.Sin(Math.Atan(model.Beta));
				Calc_Knik(model.Beta, correctedHeight, xras, yras, lx, ly, l3, l4, correctedWidth, ref alfafit, ref ko);
			}
			else
			{
				Ko_fit(xras, yras, correctedHeight, tgalf, ref ko);
				log.Add("Ko=" + ko.ToString("F5"));
				Alpha_Fit(xras, yras, correctedHeight, tgalf, ref alfafit);
				log.Add("alfafit=" + alfafit.ToString("F5"));
			}

			Spann(yras, alfafit, ko, ref normSY, ref normSX, ref txy, ref normSgem, ref isospan, ref devspan, ref txyrel, ref psi);
			log.Add("normSY=" + normSY.ToString("F5"));
			log.Add("normSX=" + normSX.ToString("F5"));
			log.Add("txy=" + txy.ToString("F5"));
			log.Add("normSgem=" + normSgem.ToString("F5"));
			log.Add("isospan=" + isospan.ToString("F5"));
			log.Add("devspan=" + devspan.ToString("F5"));
			log.Add("txyrel=" + txyrel.ToString("F5"));
			log.Add("psi=" + psi.ToString("F5"));
			string debugInfo = "";
			Stabi2(log, normSY, normSX, txy, isospan, txyrel, psi, smax, ref lambda, ref debugInfo);
			log.Add("lambda=" + lambda.ToString("F5"));
			if (lambda < 0.0d)
			{
				if (tgalf < minhel)
				{
					minhel = tgalf;
				}
			}
			// During a VariableBeta run model.Beta holds the current tabulated step, so Tgalfinsta
			// records that step.
			sliqInfo.Tgalfinsta = model.Beta;
			sliqInfo.Tgalpinsta = alfafit;
			sliqInfo.Koinsta = ko;
			sliqInfo.Pinsta = normSgem;
			sliqInfo.Qinsta = devspan;
			sliqInfo.Labinsta = lambda;
			sliqInfo.Alfafit = alfafit;
			sliqInfo.DebugInfo = debugInfo;

			// Instable is never cleared here; only UpdatePoints clears it, and only for points
			// above the water level.
			if (lambda < 0)
				sliqInfo.Instable = true;
		}

		private void UpdatePoints()
		{
			for (int i = 1; i <= xmax; i++)
			{
				for (int j = 1; j <= ymax; j++)
				{
					SliqInfo sliqInfo = model.SliqInfo[i, j];
					model.UpdateXY(sliqInfo);
					if (sliqInfo.Z > model.WaterLevel)
					{
						sliqInfo.Instable = false;
					}
				}
			}

			// Repeats until nothing changes. In each column, stable points between the first and
			// last failed or filled point are marked IsSurroundedByInstablePoints; in each row,
			// the same between the first and last Instable point. Column scans count filled points
			// but row scans do not, so fills made from rows can widen later column ranges.
			bool found = true;
			while (found)
			{
				found = false;
				for (int i = 1; i <= xmax; i++)
				{
					int firstInstablePointY = GetFirstInstablePointY(i);
					int lastInstablePointY = GetLastInstablePointY(i);
					if (firstInstablePointY > 0 && lastInstablePointY > 0)
					{
						for (int j = firstInstablePointY; j <= lastInstablePointY; j++)
						{
							SliqInfo sliqInfo = model.SliqInfo[i, j];
							if (!sliqInfo.Instable)
							{
								if (!sliqInfo.IsSurroundedByInstablePoints)
								{
									sliqInfo.IsSurroundedByInstablePoints = true;
									found = true;
								}
							}
						}
					}
				}
				for (int j = 1; j <= ymax; j++)
				{
					int firstInstablePointX = GetFirstInstablePointX(j);
					int lastInstablePointX = GetLastInstablePointX(j);
					if (firstInstablePointX > 0 && lastInstablePointX > 0)
					{
						for (int i = firstInstablePointX; i <= lastInstablePointX; i++)
						{
							SliqInfo sliqInfo = model.SliqInfo[i, j];
							if (!sliqInfo.Instable)
							{
								if (!sliqInfo.IsSurroundedByInstablePoints)
								{
									sliqInfo.IsSurroundedByInstablePoints = true;
									found = true;
								}
							}
						}
					}
				}
			}

			// Walks each column from row 1 and marks points above the ground line as Imaginary,
			// using model.Height left of X = 0 and GetYAtX elsewhere. The break at the first point
			// not above it limits marking to the leading run of each column.
			for (int i = 1; i <= xmax; i++)
			{
				for (int j = 1; j <= ymax; j++)
				{
					SliqInfo sliqInfo = model.SliqInfo[i, j];
					model.UpdateXY(sliqInfo);
					if ((sliqInfo.X < 0) && (model.Height < sliqInfo.Z))
					{
						sliqInfo.Imaginary = true;
					}
					else if ((sliqInfo.X >= 0) && (model.GetYAtX(sliqInfo.X) < sliqInfo.Z))
					{
						sliqInfo.Imaginary = true;
					}
					else
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first 1-based row holding a failed or filled point, or -1 if there is none.
		/// </summary>
		private int GetFirstInstablePointY(int cx)
		{
			for (int i = 1; i <= ymax; i++)
			{
				SliqInfo sliqInfo = model.SliqInfo[cx, i];
				if (sliqInfo.Instable || sliqInfo.IsSurroundedByInstablePoints)
				{
					return i;
				}
			}
			return -1;
		}

		private int GetLastInstablePointY(int cx)
		{
			for (int i = ymax; i >= 1; i--)
			{
				SliqInfo sliqInfo = model.SliqInfo[cx, i];
				if (sliqInfo.Instable || sliqInfo.IsSurroundedByInstablePoints)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Unlike the column scans, the row scans count only Instable points.
		/// </summary>
		private int GetFirstInstablePointX(int cy)
		{
			for (int i = 1; i <= xmax; i++)
			{
				SliqInfo sliqInfo = model.SliqInfo[i, cy];
				if (sliqInfo.Instable)
				{
					return i;
				}
			}
			return -1;
		}

		private int GetLastInstablePointX(int cy)
		{
			for (int i = xmax; i >= 1; i--)
			{
				SliqInfo sliqInfo = model.SliqInfo[i, cy];
				if (sliqInfo.Instable)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
