using System;
using System.Collections.Generic;

/// <summary>
/// The data of a tribe: id, texts, how many citizens it brings at the start and what it
/// needs, knows and believes at first.
/// </summary>
[Serializable]
public class PCDataCitizenTribesTuple
{
    public string ID;
    public string NameKey;
    public string DescriptionKey;

    /// <summary>
    /// The citizens the tribe has at the start of a new game; a tribe with none arrives later.
    /// </summary>
    public int StartingCitizens;
    public List<string> HighNeeds = new List<string>();
    public List<string> Traits = new List<string>();
    public int StartingSkillPoints;
    public int MaxExperience = 100;
    public int MainIdeologyLevel = 1;
    public int SecondaryIdeologyLevel = 1;
}
