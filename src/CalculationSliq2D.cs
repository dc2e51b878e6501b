using Quarovan.Geometry;
using Quarovan.Mathematics;
using Quarovan.Standard.Calculate;
using Quarovan.Geotechnics.Soils;
using System;
using System.Collections.Generic;

namespace Quarovan.FlowSlide.Data
{
	/// <summary>
	/// Runs the flow-slide stability check on a grid of xmax by ymax points under the slope and
	/// marks points where the stability factor lambda comes out negative.
	/// </summary>
	public class CalculationSliq2D : Standard.Calculate.Calculation
	{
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
		private double hoogalf;
		private List<String> log = new List<string>();
		private double minhel;
		private int maxhel = 35;
		private double nu = 0.3d;
		private double nuster = 0.4d;
		private Sliq2DModel model;
		private double p1;
		private double p2;
		private double p3;
		private double p4;
		private double p5;
		private double p6;
		private double p7;
		private double parA;
		private double parB;
		private double smaxGa;
		private Soil soil;
		private int xmax = 25;
		private int ymax = 20;

		public CalculationSliq2D()
		{
		}

		/// <summary>
		/// Must run after soil is set for the current grid point, because parA, parB and smaxGa
		/// depend on that soil and Stabi2 reads them.
		/// </summary>
		public void Standardproperties()
		{
			// smaxGa is 6 sin(phi) / (3 - sin(phi)); for a friction angle of 30 degrees this gives
			// 6*0.5/2.5 = 1.2. ParS2 must stay below smaxGa, otherwise the denominators in num and
			// parB change sign or reach zero.
			smaxGa = 6d * Math.Sin(GeneralMathRoutines.DegreeToRadian(soil.FrictionAngle)) / (3d - Math.Sin(GeneralMathRoutines.DegreeToRadian(soil.FrictionAngle)));
			double num = soil.ParM / (Math.Pow(soil.ParS2, soil.ParR) * (soil.ParR - soil.ParM + soil.ParS2 / (smaxGa - soil.ParS2)));
			parA = 1d / Math.Pow(soil.ParS2, soil.ParM) + num;
			parB = num * (smaxGa - soil.ParS2);
		}

		/// <summary>
		/// Overwrites model.Beta with each trial slope while it runs and restores the caller's
		/// value only at the end, so an exception leaves model.Beta changed.
		/// </summary>
		public void Sliq_Calc(Sliq2DModel aModel)
		{
			model = aModel;
			xmax = model.XMax;
			ymax = model.YMax;

			log.Clear();

			InitRek();
			minhel = 0.8d;

			double beta = model.Beta;
			// Number of tabulated slopes not steeper than beta, used as the total run count for
			// progress reporting.
			int num = GetRuns(beta);
			if (model.VariableBeta)
			{
				// Steps through the tabulated slopes from the gentlest up to beta. Points found
				// unstable at a gentler slope are skipped at steeper ones, because CalcXY runs
				// only for points not yet marked Instable.
				for (int i = 1; i <= maxhel && Helling(i) <= beta; i++)
				{
					log.Add("hel=" + i);
					model.Beta = Helling(i);
					CalcAlfa(i, num);
				}
			}
			else
			{
				CalcAlfa(1, 1);
			}
			UpdatePoints();
			model.Beta = beta;
		}

		public void InitRek()
		{
			// Size is xmax+1 by ymax+1 so indices 1..xmax and 1..ymax can be used directly; row
			// and column 0 are created but never computed.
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
		/// Tabulated trial slopes (tangent values) for indices 1 to 35, in ascending order; any
		/// other index returns 1. GetRuns and the loop in Sliq_Calc rely on the ascending order to
		/// stop early.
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
		/// Precomputes powers of the slope tangent and the h-coefficients that Ko_fit and Alpha_Fit
		/// read from fields, so it must be called with the same height and tangent before those
		/// methods.
		/// </summary>
		public void AlfMacht(double hoogte, double malf)
		{
			double num = 0.0d;
			double num2 = 0.0d;
			p1 = Math.Pow(malf, -2.0d);
			p2 = Math.Pow(malf, -0.45d);
			p3 = Math.Pow(malf, -0.53d);
			p4 = Math.Pow(malf, -0.085d);
			p5 = Math.Pow(malf, 0.1d);
			p6 = Math.Pow(malf, -0.32d);
			p7 = Math.Pow(malf, -0.38d);
			hoogalf = malf * hoogte;
			num2 = Math.Atan(malf);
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
			num = hoogte / Math.Sin(num2);
			h12 = 0.25d * num;
			h13 = 0.5d * num;
		}

		/// <summary>
		/// For a kinked slope, evaluates Ko and alfafit once for the upper tangent (model.Alfa) and
		/// once for tgalf, then blends them linearly along xras. The second AlfMacht call leaves
		/// the fields set for tgalf.
		/// </summary>
		public void Calc_Knik(double tgalf, double hoogte, double xras, double yras, double l1, double l2, double l3, double l4, double lx, ref double alfafit, ref double Ko)
		{
			double num = 0.0d;
			double num2 = 0.0d;
			double num3 = 0.0d;
			double num4 = 0.0d;
			double num5 = 0.0d;
			double num6 = 0.0d;
			double num7 = 0.0d;
			AlfMacht(hoogte, model.Alfa);
			Ko_fit((xras * l3) / lx, yras, hoogte, model.Alfa, ref num);
			Alpha_Fit((xras * l3) / lx, yras, hoogte, model.Alfa, ref num3);
			AlfMacht(hoogte, tgalf);
			Ko_fit((xras * l4) / lx, yras, hoogte, tgalf, ref num2);
			Alpha_Fit((xras * l4) / lx, yras, hoogte, tgalf, ref num4);
			// Left of l1 the weight moves from the first fit towards an even mix, reaching 50/50
			// at xras = l1; past l1 the second fit's weight grows by (xras - l1)/(2 l2).
			if (xras < l1)
			{
				num5 = 2.0d * l1;
				num6 = num5 - xras;
				alfafit = (num6 * num3) / num5 + (xras * num4) / num5;
				Ko = (num6 * num) / num5 + (xras * num2) / num5;
				return;
			}
			num5 = 2.0d * l2;
			num6 = (l1 + l2) - xras;
			num7 = 0.5d + (xras - l1) / num5;
			alfafit = (num6 * num3) / num5 + num7 * num4;
			Ko = (num6 * num) / num5 + num7 * num2;
		}

		public void Alpha_Fit(double xras, double yras, double hoogte, double tgalf, ref double alfafit)
		{
			double num = 0.0d;
			double num2 = 0.0d;
			double num3 = 0.0d;
			double num4 = 0.0d;
			double num5 = 0.0d;
			// Horizontal offset from a point at half height along the slope; h0 is the sine of the
			// slope angle.
			num2 = xras - hoogte / (2.0d * h0);
			// At the surface (yras = 0) the full slope tangent is returned; deeper points get a
			// reduced value that reaches 0 at 1.825 times the height.
			if (yras != 0.0d)
			{
				if (num2 != 0.0d)
				{
					num4 = Math.Sqrt(num2 * num2 + (yras - num5) * (yras - num5));
					num = num4 + num5;
					// Only the second pair of assignments affects num; the first pair is
					// overwritten.
					num5 = (h13 * h13 - (num2 * num2 + yras * yras)) / (2.0d * yras);
					num4 = Math.Sqrt(num2 * num2 + (yras + num5) * (yras + num5));
					num = num4 - num5;
				}
				else
				{
					num = yras;
				}
				if (num < 1.825d * hoogte)
				{
					num3 = (num * tgalf) / (1.825d * hoogte);
					alfafit = tgalf * (1.0d - Math.Sqrt(num3));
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
		/// Finds Ko by bisection on the height num2 until the two power-law estimates num10 and
		/// num11 agree within 0.01. The step size num8 halves on every outer pass.
		/// </summary>
		public void Ko_fit(double xras, double yras, double hoogte, double tgalf, ref double Ko)
		{
			double num = 0.0d;
			double num2 = 0.0d;
			double num3 = 0.0d;
			double num6 = 0.0d;
			double num7 = 0.0d;
			double num8 = 0.0d;
			double num9 = 0.0d;
			double num10 = 0.0d;
			double num11 = 0.0d;
			int num12 = 0;
			bool flag = false;
			bool flag2 = false;

			num = 0.285d * p1 * hoogte * Math.Pow(0.7d, 1.88d * p2);
			num2 = 11.14d * hoogte * p3 * Math.Pow(0.7d, 4.25d * p4);
			num3 = -hoogalf * num / num2 + 0.5d * num2 - num * num / (2.0d * num2);
			num6 = Math.Sqrt(hoogalf * hoogalf + (num2 - num3) * (num2 - num3));
			num7 = Math.Sqrt((xras + hoogalf) * (xras + hoogalf) + (yras - num3) * (yras - num3));
			// flag2 picks which set of fitted coefficients applies, depending on which of the two
			// distances is larger.
			if (num6 < num7)
			{
				flag2 = true;
			}
			else
			{
				flag2 = false;
			}
			if (flag2)
			{
				num9 = hoogte / Math.Sin(Math.Atan(tgalf)) - xras;
			}
			else
			{
				num9 = xras;
			}
			// Divides by yras, so yras must be nonzero; the calculation grid always starts at j =
			// 1, so yras is positive there.
			num8 = ((((num9 * num9 + 2.0d * hoogalf * num9) + yras * yras) / yras) - yras) * 0.5d;
			num2 = yras + num8;
			h5 = num9 * hoogalf;
			h6 = num9 * num9;
			flag = false;
			num12 = 0;
			do
			{
				num8 = 0.5d * num8;
				// Moves num2 halfway towards yras until 2*num6 >= num2, keeping the square root on
				// the next line meaningful.
				do
				{
					if (flag2)
					{
						num10 = Math.Pow(num2 / h1, h2);
					}
					else
					{
						num10 = Math.Pow(num2 / h3, h4);
					}
					num3 = (h5 / (yras - num2) + (num2 + yras) * 0.5d) + h6 / (2.0d * (yras - num2));
					num6 = Math.Sqrt(h7 + (num2 - num3) * (num2 - num3));
					if (2.0d * num6 < num2)
					{
						num2 -= (num2 - yras) * 0.5d;
					}
				} while (!(2.0d * num6 >= num2));
				num = Math.Sqrt(Math.Abs(num6 * num6 - num3 * num3)) - hoogalf;
				if (flag2)
				{
					num11 = Math.Pow(num / h8, h9);
				}
				else
				{
					num11 = Math.Pow(num / h10, h11);
				}
				// Clamps both estimates to 0.7 and stops when both fall below it on the flag2
				// branch.
				if (flag2 && num11 < 0.7d && num10 < 0.7d)
				{
					num11 = 0.7d;
					num10 = 0.7d;
					flag = true;
				}
				else
				{
					num12++;
					if (num11 > num10 + 0.01d)
					{
						if (flag2)
						{
							num2 -= num8;
						}
						else
						{
							num2 += num8;
						}
					}
					else if (num11 < num10 - 0.01d)
					{
						if (flag2)
						{
							num2 += num8;
						}
						else
						{
							num2 -= num8;
						}
					}
					else
					{
						flag = true;
					}
				}
				// Caps the search at 10000 passes; the last estimate is then used even if it did
				// not converge.
				if (num12 >= 10000)
				{
					flag = true;
				}
			} while (!flag);
			Ko = (num10 + num11) * 0.5d;
		}

		/// <summary>
		/// Computes in-plane stresses at depth yras from the submerged unit weight and the fitted
		/// slope angle alfafit, and returns the principal direction psi.
		/// </summary>
		public void Spann(double yras, double alfafit, double Ko, ref double normSY, ref double normSX, ref double txy, ref double normSgem, ref double isospan, ref double devspan, ref double txyrel, ref double psi)
		{
			double num = 0.0d;
			double num2 = 0.0d;
			double num3 = 0.0d;
			double num4 = 0.0d;
			double num5 = 0.0d;
			num = Math.Atan(alfafit);
			normSY = soil.GetGamma(model.GammaWater) * yras * Math.Cos(num);
			normSX = Ko * normSY;
			num2 = normSY + normSX;
			num3 = normSY - normSX;
			num4 = num3 * 0.5d;
			num5 = num4 * num4;
			txy = soil.GetGamma(model.GammaWater) * yras * Math.Sin(num);
			normSgem = 0.5d * num2;
			// Isotropic stress with the nuster factor, used by Stabi2 as the reference stress
			// level.
			isospan = ((1.0d + nuster) / 3.0d) * num2;
			devspan = Math.Sqrt(num5 + txy * txy);
			txyrel = (2.0d * devspan) / isospan;
			if (normSX < normSY)
			{
				psi = Math.Atan((2.0d * txy) / num3);
				return;
			}
			// When normSX is at least normSY the angle is shifted by pi to give the other
			// principal direction. An equal pair divides by zero, which Math.Atan turns into plus
			// or minus pi/2.
			psi = 3.14159265358979d + Math.Atan((2.0d * txy) / num3);
		}

		/// <summary>
		/// Builds a 3x3 system from the elastic and plastic stiffness terms and solves it by
		/// elimination in decimal. The result lambda is 1 over that determinant-like value, and a
		/// negative lambda marks instability.
		/// </summary>
		public void Stabi2(List<string> log, double normSY, double normSX, double txy, double isospan, double txyrel, double psi, double smax, ref double lambda, ref string debugInfo)
		{
			double evoldm = 50d;
			double evol = soil.Ks0 * Math.Pow(isospan / evoldm, soil.ParU);
			double num = smax - txyrel;
			double num2 = Math.Pow(isospan / evoldm, soil.ParV);
			double num3 = Math.Pow(txyrel, soil.ParM - 1.0d);
			double num4 = Math.Pow(txyrel, soil.ParR - 1.0d);
			double num5 = Math.Pow(txyrel, soil.ParR);
			double num6 = txyrel / smaxGa;
			double num7 = num6 * num6;
			double num8 = 1d - num7;
			double num9 = num8 * num8;
			log.Add("gee=" + soil.Gee.ToString("F5"));
			double b = soil.Evoldm * num2 * (parA * soil.ParM * num3 - parB * ((soil.ParR * num4) / num + num5 / (num * num)));
			double a = 1d / soil.Gee * ((1d + num7) / num9) * num2;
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
			double h2 = 0.5 * Math.Sin(psi);
			double h1 = 0.5;
			double h4 = 0.5 * Math.Cos(psi);
			double h3 = 0.5;
			double hv1 = 0.0 - h4;
			log.Add("b1=" + b.ToString("F5"));
			log.Add("b2=" + a.ToString("F5"));
			double c1 = v3 * b + h2 * a;
			double c2 = h1 * b + h4 * a;
			double c3 = h3 * b + hv1 * a;
			log.Add("ha2=" + h2.ToString("F5"));
			log.Add("ha4=" + h4.ToString("F5"));
			log.Add("hulp1=" + c1.ToString("F5"));
			log.Add("hulp2=" + c2.ToString("F5"));
			log.Add("hulp3=" + c3.ToString("F5"));
			// Converting to decimal throws OverflowException for NaN, infinities or values beyond
			// the decimal range, for example when txyrel reaches smax.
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
			log.Add("hulp7=" + num6.ToString("F5"));
			log.Add("hulp8=" + num8.ToString("F5"));
			log.Add("hulp9=" + hulp5.ToString("F5"));
			log.Add("hulp10=" + hulp6.ToString("F5"));
			double Kee = 3.0 * (1.0 - 2.0 * nu) * evol;
			decimal K11 = System.Convert.ToDecimal(Kee / (2.0 * (1.0 + nu)));
			decimal K12 = (1m) / K11;
			decimal K13 = new decimal(0, 0, 0, false, 1);
			decimal K21 = new decimal(0, 0, 0, false, 1);
			decimal K22 = new decimal(0, 0, 0, false, 1);
			decimal K31 = System.Convert.ToDecimal((1 - nu * nuster) / Kee);
			decimal K32 = System.Convert.ToDecimal(-nu * (1 + nuster) / Kee);
			decimal K33 = new decimal(0, 0, 0, false, 1);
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
			decimal num10 = (a43 - (a53 / a55) * a45) / ((a54 / a55) * a45 - a44) * (a34 - (a54 / a55) * a35) + a33 - (a53 / a55) * a35;
			lambda = System.Convert.ToDouble(num10);
			// A zero result is kept as zero instead of being inverted, so such points count as
			// stable.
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

		private int GetRuns(double beta)
		{
			int num = 1;
			while ((num <= maxhel) && (Helling(num) <= beta))
			{
				num++;
			}
			num--;
			return num;
		}

		private void CalcAlfa(int run, int runs)
		{
			model.ComputeImaginarySlope();
			double num = model.CorrectedBeta;
			if (!model.Knik)
			{
				AlfMacht(model.CorrectedHeight, num);
			}

			// Spacing dx = width/(xmax+1) keeps the last column inside the width. With ymax = 20
			// the vertical spacing is height/10, so rows reach twice the corrected height.
			double num2 = model.CorrectedWidth / (xmax + 1);
			double num3 = model.CorrectedHeight / (ymax / 2d);

			double xRas = 0d;
			int i;
			if (model.Knik)
			{
				// For a kinked slope nothing is computed when the corrected slope is gentler than
				// Alfa.
				if (num >= model.Alfa)
				{
					for (i = 1; i <= xmax; i++)
					{
						xRas += num2;
						double num5 = 0.0d;

						for (int j = 1; j <= ymax; j++)
						{
							num5 += num3;
							SliqInfo sliqInfo = model.SliqInfo[i, j];

							sliqInfo.XIndex = i;
							sliqInfo.YIndex = j;
							sliqInfo.XRas = xRas;
							sliqInfo.YRas = num5;

							soil = model.GetSoil(sliqInfo);
							Standardproperties();

							if (!sliqInfo.Instable)
							{
								CalcXY(num, xRas, num5, smaxGa, sliqInfo);
							}

							// Progress fraction in this run. For example i = 2, j = 1 with xmax =
							// 25 and ymax = 20 gives 21/500.
							double num7 = Convert.ToDouble((i - 1) * ymax + j) / Convert.ToDouble(xmax * ymax);
							DoProgress((run - 1 + num7) / runs);
						}
					}
				}
			}
			else
			{
				for (i = 1; i <= xmax; i++)
				{
					xRas = xRas + num2;
					double yRas = 0.0d;
					for (int j = 1; j <= ymax; j++)
					{
						yRas = yRas + num3;

						SliqInfo sliqInfo = model.SliqInfo[i, j];

						sliqInfo.XIndex = i;
						sliqInfo.YIndex = j;
						sliqInfo.XRas = xRas;
						sliqInfo.YRas = yRas;

						soil = model.GetSoil(sliqInfo);
						Standardproperties();

						if (!sliqInfo.Instable)
						{
							CalcXY(num, xRas, yRas, smaxGa, sliqInfo);
						}

						double num7 = Convert.ToDouble((i - 1) * ymax + j) / Convert.ToDouble(xmax * ymax);
						DoProgress((run - 1 + num7) / runs);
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
			double num = 0.0d;
			double num2 = 0.0d;
			double num3 = 0.0d;
			double txy = 0.0d;
			double num5 = 0.0d;
			double num6 = 0.0d;
			double num7 = 0.0d;
			double isospan = 0.0d;
			double txyrel = 0.0d;
			double psi = 0.0d;
			double lambda = 0.0d;
			double num9 = model.CorrectedHeight;
			double num10 = model.CorrectedWidth;
			if (model.Knik)
			{
				double lx = model.Hoogte2 / Math.Sin(Math.Atan(model.Alfa));
				double ly = model.Hoogte1 / Math.Sin(Math.Atan(model.Beta));
				double l3 = num9 / Math.Sin(Math.Atan(model.Alfa));
				double l4 = num9 / Math.Sin(Math.Atan(model.Beta));
				Calc_Knik(model.Beta, num9, xras, yras, lx, ly, l3, l4, num10, ref num3, ref num2);
			}
			else
			{
				Ko_fit(xras, yras, num9, tgalf, ref num2);
				log.Add("Ko=" + num2.ToString("F5"));
				Alpha_Fit(xras, yras, num9, tgalf, ref num3);
				log.Add("alfafit=" + num3.ToString("F5"));
			}

			Spann(yras, num3, num2, ref num, ref num5, ref txy, ref num6, ref isospan, ref num7, ref txyrel, ref psi);
			log.Add("normSY=" + num.ToString("F5"));
			log.Add("normSX=" + num5.ToString("F5"));
			log.Add("txy=" + txy.ToString("F5"));
			log.Add("normSgem=" + num6.ToString("F5"));
			log.Add("isospan=" + isospan.ToString("F5"));
			log.Add("devspan=" + num7.ToString("F5"));
			log.Add("txyrel=" + txyrel.ToString("F5"));
			log.Add("psi=" + psi.ToString("F5"));
			string debugInfo = "";
			Stabi2(log, num, num5, txy, isospan, txyrel, psi, smax, ref lambda, ref debugInfo);
			log.Add("lambda=" + lambda.ToString("F5"));
			// minhel records the gentlest tangent at which any point failed. It starts at 0.8 in
			// Sliq_Calc.
			if (lambda < 0.0d)
			{
				if (tgalf < minhel)
				{
					minhel = tgalf;
				}
			}
			sliqInfo.Tgalfinsta = model.Beta;
			sliqInfo.Tgalpinsta = num3;
			sliqInfo.Koinsta = num2;
			sliqInfo.Pinsta = num6;
			sliqInfo.Qinsta = num7;
			sliqInfo.Labinsta = lambda;
			sliqInfo.Alfafit = num3;
			sliqInfo.DebugInfo = debugInfo;

			if (lambda < 0)
				sliqInfo.Instable = true;
		}

		/// <summary>
		/// First clears instability above the water level. Then it repeatedly fills gaps between
		/// the first and last unstable points in each column and row until nothing changes. Finally
		/// it marks points lying above the ground surface as Imaginary.
		/// </summary>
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

			// Column spans count filled points as well, but row spans use only Instable, so the
			// loop repeats until both passes add nothing.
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
						// Stops at the first point in this column that is below the surface, so
						// only the topmost run of points can be Imaginary.
						break;
					}
				}
			}
		}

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
