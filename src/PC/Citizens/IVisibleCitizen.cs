using PC.Logistics;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// A citizen shown in the world, that can be selected: the citizen, its portrait and the
    /// logistic executor it works as, if any.
    /// </summary>
    public interface IVisibleCitizen
    {
        PCCitizen GetCitizen();
        Sprite GetSprite();
        PCLogisticRequestExecutor GetExecutor();
    }
}
