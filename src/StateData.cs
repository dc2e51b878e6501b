/*
 * Holds a state value for one depth, with a flag telling whether it was calculated.
 */
namespace Quarovan.FlowSlide.Data
{
    public class StateData
    {
        public double Depth;
        public bool IsCalculated;
        public double State;
    }
}
