using System;

/// <summary>
/// The data of an activity that fulfills a need: which need, by how much, how long it takes
/// and the category it is listed under.
/// </summary>
[Serializable]
public class PCDataActivitiesFulfillmentsTuple
{
    public enum ECategory
    {
        Basic,
        Health,
        Social
    }

    public string ID;
    public string FulfillsNeedsString;
    public ECategory Category;
    public string NeedID;
    public float Amount;
    public int DurationTicks;
}
