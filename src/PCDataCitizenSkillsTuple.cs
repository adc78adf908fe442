using System;
using System.Collections.Generic;

/// <summary>
/// The data of a skill: id, texts, top level and the productivity bonus at each level.
/// </summary>
[Serializable]
public class PCDataCitizenSkillsTuple
{
    public string ID;
    public string NameKey;
    public string DescriptionKey;
    public int MaxLevel = 3;
    public List<int> ProductivitySkilBonus = new List<int>();
}
