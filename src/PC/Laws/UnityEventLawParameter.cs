/*
 * A serializable Unity event whose listeners receive a PCLaw.
 */
using System;
using UnityEngine.Events;

namespace PC.Laws
{
    [Serializable]
    public class UnityEventLawParameter : UnityEvent<PCLaw>
    {
    }
}
