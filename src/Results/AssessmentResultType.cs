namespace Quarovan.FlowSlide.Data.Results
{
    /// <summary>
    /// The results of an assessment
    /// </summary>
    public enum AssessmentResultType
    {
        /// <summary>
        /// The enum values are fixed explicitly at 0, 1 and 2.
        /// </summary>
        Pass = 0,

        Fail = 1,
        
        NotAvailable = 2
    }
}
