namespace Quarovan.FlowSlide.Data
{
    /// <summary>
    /// Bottom of refraction.
    /// </summary>
    public enum KnikPositie
    {
        /// <summary>
        /// The bottom.
        /// </summary>
        OnderKnik = 0,

        /// <summary>
        /// The top.
        /// </summary>
        BovenKnik = 1
    }
}
