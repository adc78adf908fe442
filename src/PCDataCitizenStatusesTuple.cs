using System;

/// <summary>
/// The data of a citizen status: its id, texts, category and how bad it is.
/// </summary>
[Serializable]
public class PCDataCitizenStatusesTuple
{
    /// <summary>
    /// How strongly the status is shown as a problem.
    /// </summary>
    public enum EProblemTier
    {
        none,
        mild,
        severe
    }

    /// <summary>
    /// Whether the status is good for the citizen, a problem, or one that stops it from fulfilling its needs.
    /// </summary>
    public enum ETier
    {
        Positive,
        Problem,
        Critical_Problem
    }

    public string ID;
    public string NameKey;
    public string DescriptionKey;
    public string StatusCategory;
    public EProblemTier ProblemTier;
    public ETier Tier;
}
