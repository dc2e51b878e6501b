using System;
using System.Linq;
using Quarovan.Standard.Logging;
using Xunit;
using Xunit.Abstractions;

namespace Quarovan.FlowSlide.Data.Tests
{
    public class ScratchTests
    {
        private readonly ITestOutputHelper output;
        public ScratchTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Scratch()
        {
            var project = TestProjects.Foreshore(); project.Sliq2DEnabled = true;
            var calc = new FlowSlideCalculations { Progress = p => output.WriteLine("P " + p), TextualProgress = t => output.WriteLine("T " + t) };
            calc.RunCalculation(project);
            foreach (var m in LogManager.Messages) output.WriteLine("LOG " + m.Message);
            foreach (var o in new object[] { project.ResultsSliq2D })
            {
                output.WriteLine("== " + o.GetType().Name);
                foreach (var p in o.GetType().GetProperties()) { try { output.WriteLine(p.Name + " = " + p.GetValue(o)); } catch (Exception e) { output.WriteLine(p.Name + " ! " + e.GetType().Name); } }
            }
            output.WriteLine("pts " + string.Join(" ", project.ResultsSliq2D.ResultPoints.Select(p => $"({p.X:F1},{p.Z:F1},{p.Instable})"))); output.WriteLine("sl2 sch " + string.Join(" ", project.ResultsSliq2D.SchematizationLine.Points.Select(p => $"({p.X:F2},{p.Z:F2})"))); output.WriteLine("new " + string.Join(" ", project.ResultsSliq2D.NewSurfaceLine.Points.Select(p => $"({p.X:F2},{p.Z:F2})")));output.WriteLine("cur sch " + string.Join(" ", project.ResultsCur.SchematizationLine.Points.Select(p => $"({p.X:F2},{p.Z:F2})")));
            output.WriteLine("glob sch " + string.Join(" ", project.ResultsGlobal.SchematizationLine.Points.Select(p => $"({p.X:F2},{p.Z:F2})")));
            output.WriteLine("eval " + string.Join(" ", project.ResultsGlobal.EvaluationLine.Points.Select(p => $"({p.X:F2},{p.Z:F2})")));
            output.WriteLine("det sch " + string.Join(" ", project.ResultsDetailed.SchematizationLine.Points.Select(p => $"({p.X:F2},{p.Z:F2})")));
            output.WriteLine("prob sch " + string.Join(" ", project.ResultsProbabilistic.SchematizationLine.Points.Select(p => $"({p.X:F2},{p.Z:F2})")));
        }
    }
}
