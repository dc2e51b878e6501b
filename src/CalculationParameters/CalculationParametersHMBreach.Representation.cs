namespace Quarovan.FlowSlide.Data.CalculationParameters
{
// ReSharper disable InconsistentNaming

    public partial class CalculationParametersHMBreach
    {
        /// <summary>
        /// Injected function to determine the visible state of a named parameter
        /// </summary>
        public System.Func<string, bool> IsVisibleInjection { get; set; }

        /// <summary>
        /// Public function to determine named parameter visible state
        /// </summary>
        /// <param name="property">Property name to check</param>
        /// <returns></returns>
        public bool IsVisible(string property)
        {
            // With no injected function every parameter is shown, so the default is visible rather
            // than hidden.
            if (IsVisibleInjection == null)
            {
                return true;
            }
            return IsVisibleInjection(property);
        }

        /// <summary>
        /// Public function to determine named parameter enable state
        /// </summary>
        /// <param name="property">Property name to check</param>
        /// <returns></returns>
        public bool IsEnabled(string property)
        {
            // Every parameter is always enabled, whatever its name; only visibility can be changed
            // from outside.
            return true;
        }
    }
}
