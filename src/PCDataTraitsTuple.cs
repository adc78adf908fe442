using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The data of a trait: its id, texts, colour, what kind of effect it has and on what.
/// </summary>
[Serializable]
public class PCDataTraitsTuple
{
    /// <summary>
    /// What a trait acts on.
    /// </summary>
    public enum EFunctionalType
    {
        CitizenRelatedFactors,
        AffectingCitizensGlobally,
        ModifyTribeFeature,
        ModifyConstructionCost,
        GenerateResource,
        ModifyBuildingServiceCapacity
    }

    public string ID;
    public string NameKey;
    public string MechDescKey;
    public EFunctionalType FunctionalType;
    public Color Color = Color.white;

    /// <summary>
    /// The trait this one is part of, if any; such traits are listed under their parent.
    /// </summary>
    public string ParentID;
    public bool HideInTribeSummary;
    public List<string> AffectedStatusCategories = new List<string>();
}
