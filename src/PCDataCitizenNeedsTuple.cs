using System;
using System.Collections.Generic;

/// <summary>
/// The data of a citizen need: its id, name, how fast it drops each tick and the statuses it
/// gives under each threshold (value below Item1 gives the status with id Item2); a lethal
/// need kills the citizen when it drops to nothing.
/// </summary>
[Serializable]
public class PCDataCitizenNeedsTuple
{
    public string ID;
    public string Name;
    public float InitialValue = 1f;
    public float DecayPerTick;
    public bool Lethal;
    public List<(float, string)> StatusesThreshold = new List<(float, string)>();
}
