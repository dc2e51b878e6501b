/*
 * Base for calculation result objects, deriving a three-state CalculationResult from two flags:
 * Successful says whether a result exists, and Succeeded says whether it passed. Setting either
 * flag recomputes CalculationResult, which AllResults watches on the global and detailed results.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Quarovan.Standard;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Reflection;
using Quarovan.Geometry;

namespace Quarovan.FlowSlide.Data.Results
{
    public abstract class ResultsBase
    {
        private CalculationResultType calculationResult;
        private GeometryPointString schematizationLine;

        private bool succeeded;
        private bool successful;

        protected ResultsBase()
        {
             InitializeOutputVariables();         
        }

        [Browsable(false)]
        public virtual bool Succeeded
        {
            get { return succeeded; }
            set
            {
                this.SetAndNotify2(out succeeded, value, rb => rb.Succeeded, true, true);
                SetCalculationResult();
            }
        }

        [Label("Was calculation successful")]
        public bool Successful
        {
            get { return successful; }
            set
            {
                this.SetAndNotify2(out successful, value, rb => rb.Successful, true, true);
                SetCalculationResult();
            }
        }

        /// <summary>
        /// Can be set directly, but the next Succeeded or Successful assignment overwrites it from
        /// the flags.
        /// </summary>
        public virtual CalculationResultType CalculationResult
        {
            get { return calculationResult; }
            set { this.SetAndNotify2(out calculationResult, value, rb => rb.CalculationResult, true, true); }
        }

        [Label("Schematization line")]
        public GeometryPointString SchematizationLine
        {
            get { return schematizationLine; }
            set { this.SetAndNotify2(out schematizationLine, value, rb => rb.SchematizationLine, true, true); }
        }

        public virtual void ClearOutput()
        {
            InitializeOutputVariables();
        }

        /// <summary>
        /// Used by the constructor and ClearOutput; with both flags false, CalculationResult ends
        /// at ResultNotAvailable, and the schematization line is replaced by a new empty one.
        /// </summary>
        private void InitializeOutputVariables()
        {
            Succeeded = false;
            Successful = false;
            SchematizationLine = new GeometryPointString();
        }

        /// <summary>
        /// Successful false gives ResultNotAvailable whatever Succeeded is; e.g. Successful true
        /// with Succeeded false gives ResultFailed. Setting the flags one at a time passes through
        /// intermediate results.
        /// </summary>
        private void SetCalculationResult()
        {
            if (!successful)
                CalculationResult = CalculationResultType.ResultNotAvailable;
            else
                CalculationResult = succeeded ? CalculationResultType.ResultPassed : CalculationResultType.ResultFailed;
        }
    }
}
