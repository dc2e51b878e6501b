// Stand-in for the maker's Quarovan.Probabilistic and Quarovan.Probabilistic.Calculation libraries:
// stochastic parameters, the limit state and a controller that runs a first-order second-moment
// (FOSM) calculation through the model. The normal distribution is MathNet.Numerics'.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using Quarovan.Probabilistic.Calculation;
using Quarovan.Standard;

namespace Quarovan.Probabilistic
{
    public enum DistributionType
    {
        None,
        Deterministic,
        Normal,
        LogNormal
    }

    public enum ProbabilisticMethod
    {
        Fosm
    }

    /// <summary>
    /// A stochastic parameter given by the mean and standard deviation of the variable itself.
    /// </summary>
    public class Stochast
    {
        public Stochast(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public DistributionType DistributionType { get; set; }
        public double Mean { get; set; }
        public double Deviation { get; set; }

        /// <summary>Whether the value varies: a Normal or LogNormal distribution with a deviation.</summary>
        internal bool IsVarying
        {
            get
            {
                return Deviation != 0 &&
                       (DistributionType == DistributionType.Normal || DistributionType == DistributionType.LogNormal);
            }
        }

        /// <summary>The value at standard normal u; the mean when the value does not vary.</summary>
        internal double GetValue(double u)
        {
            if (!IsVarying)
            {
                return Mean;
            }
            if (DistributionType == DistributionType.Normal)
            {
                return Mean + Deviation * u;
            }
            double variance = Math.Log(1 + Deviation * Deviation / (Mean * Mean));
            return Math.Exp(Math.Log(Mean) - variance / 2 + Math.Sqrt(variance) * u);
        }
    }

    /// <summary>Z = MaxValue less the response named by ResponseParameter.</summary>
    public class LimitStateFunction
    {
        public double MaxValue { get; set; }
        public string ResponseParameter { get; set; }

        public double GetZValue(Solicitation solicitation)
        {
            if (solicitation.Name != ResponseParameter)
            {
                throw new ArgumentException("The solicitation is not the response " + ResponseParameter);
            }
            return MaxValue - solicitation.Value;
        }
    }

    public class ProbabilisticInfo
    {
        public ProbabilisticMethod Method { get; set; }
    }

    /// <summary>The share of one parameter in the design point.</summary>
    public class StochastPointAlpha
    {
        /// <summary>The design value, in the parameter's own units.</summary>
        public double X { get; set; }

        /// <summary>Alpha squared; the factors of all parameters add up to 1.</summary>
        public double InfluenceFactor { get; set; }
    }

    public class DesignPoint
    {
        private readonly List<StochastPointAlpha> alphas = new List<StochastPointAlpha>();

        public double Beta { get; set; }
        public double ProbabilityNonFailure { get; set; }

        public List<StochastPointAlpha> Alphas
        {
            get { return alphas; }
        }
    }

    public class ProbabilisticProject
    {
        private readonly List<Stochast> parameters = new List<Stochast>();
        private readonly ProbabilisticInfo probabilisticInfo = new ProbabilisticInfo();

        public List<Stochast> Parameters
        {
            get { return parameters; }
        }

        public ProbabilisticInfo ProbabilisticInfo
        {
            get { return probabilisticInfo; }
        }

        public LimitStateFunction LimitStateFunction { get; set; }
        public DesignPoint DesignPoint { get; set; }
        public bool Succeeded { get; set; }
    }
}

namespace Quarovan.Probabilistic.Calculation
{
    public class Solicitation
    {
        public Solicitation(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public double Value { get; private set; }
    }

    public class Argument
    {
    }

    public interface IProbabilisticModel
    {
        string Name { get; }
        double ComputeLSF(LimitStateFunction limitStateFunction, Solicitation solicitation, double[] x);
        Solicitation ComputeSolicitation(double[] x);
        int GetMaxParallelThreads();
        void Finish();
        void Initialize(Argument[] arguments, ProbabilisticProject probabilisticProject);
        string[] GetInputParameters();
        string[] GetResponseParameters();
        void RegisterProgress(ProgressDelegate progressDelegate);
    }

    /// <summary>
    /// Runs the project's calculation through the model. FOSM: the limit state is linearised at the
    /// means in standard normal space (central differences), beta = Z / |gradient|, and the design
    /// point is where the linearised Z is 0 nearest the origin; the model is evaluated last there.
    /// </summary>
    public class Controller
    {
        private const double Step = 0.5;

        public ProbabilisticProject ProbabilisticProject { get; set; }
        public IProbabilisticModel Model { get; set; }

        public void Run()
        {
            ProbabilisticProject project = ProbabilisticProject;
            project.Succeeded = false;
            project.DesignPoint = null;
            Model.Initialize(new Argument[0], project);
            try
            {
                List<Stochast> parameters = project.Parameters;
                var u = new double[parameters.Count];
                double z = Evaluate(u);
                var gradient = new double[parameters.Count];
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i].IsVarying)
                    {
                        u[i] = Step;
                        double zUp = Evaluate(u);
                        u[i] = -Step;
                        double zDown = Evaluate(u);
                        u[i] = 0;
                        gradient[i] = (zUp - zDown) / (2 * Step);
                    }
                }
                double length = Math.Sqrt(gradient.Sum(g => g * g));
                double beta = z / length;
                if (length == 0 || double.IsNaN(beta) || double.IsInfinity(beta) || gradient.Any(g => double.IsNaN(g)))
                {
                    return;
                }
                var designPoint = new DesignPoint { Beta = beta, ProbabilityNonFailure = Normal.CDF(0, 1, beta) };
                for (int i = 0; i < parameters.Count; i++)
                {
                    double alpha = gradient[i] / length;
                    u[i] = -beta * alpha;
                    designPoint.Alphas.Add(new StochastPointAlpha { X = parameters[i].GetValue(u[i]), InfluenceFactor = alpha * alpha });
                }
                Evaluate(u);
                project.DesignPoint = designPoint;
                project.Succeeded = true;
            }
            finally
            {
                Model.Finish();
            }
        }

        private double Evaluate(double[] u)
        {
            double[] x = ProbabilisticProject.Parameters.Select((p, i) => p.GetValue(u[i])).ToArray();
            Solicitation solicitation = Model.ComputeSolicitation(x);
            return Model.ComputeLSF(ProbabilisticProject.LimitStateFunction, solicitation, x);
        }
    }
}
