using System.Collections.Generic;
using UnityEngine;

namespace PC.Citizens
{
    /// <summary>
    /// A tribe, read from data/: its data, colours and looks, starting skills, ideologies and
    /// the leaders it can have.
    /// </summary>
    public class PCCitizenTribeAsset : ScriptableObject
    {
        public PCDataCitizenTribesTuple Data = new PCDataCitizenTribesTuple();
        public Color MainColor = Color.white;
        public Color AttributeColor = Color.white;
        public Sprite EmblemIcon;
        public List<Sprite> BaseWorkersSprites = new List<Sprite>();
        public List<Material> MaleColorMaterials = new List<Material>();
        public List<Material> FemaleColorMaterials = new List<Material>();
        public List<PCCitizenSkillAsset> StartingSkills = new List<PCCitizenSkillAsset>();
        public PCCitizenIdeologyAsset MainIdeology;
        public PCCitizenIdeologyAsset SecondaryIdeology;
        public List<PCCitizenLeader> Leaders = new List<PCCitizenLeader>();
    }
}
