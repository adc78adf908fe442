using UnityEngine;

namespace PC.Citizens.Needs
{
    /// <summary>
    /// An activity a citizen does to fulfill a need (rest, eat, heal...), read from data/.
    /// </summary>
    public class PCCitizenActivityAsset : ScriptableObject
    {
        public PCDataActivitiesFulfillmentsTuple Data = new PCDataActivitiesFulfillmentsTuple();
    }
}
