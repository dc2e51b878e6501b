/*
 * Removes from a surface line every characteristic point whose type MechanismSupport reports as
 * not visible. The matches are copied to an array first, so the collection is not changed while
 * the query still enumerates it.
 */
using System.Linq;
using Quarovan.Geotechnics.Mechanisms;
using Quarovan.Geotechnics.SurfaceLines;

namespace Quarovan.FlowSlide.Data.IO
{
    public static class FlowSlideCharacteristicPointPruner
    {
        public static void Prune(SurfaceLine2 surfaceLine)
        {
            var pointsToRemove = surfaceLine.CharacteristicPoints.Where(cp => !MechanismSupport.IsMechanismVisible(cp.CharacteristicPointType)).ToArray();
            foreach (var remove in pointsToRemove)
            {
                surfaceLine.CharacteristicPoints.Remove(remove);
            }
        }
    }
}
