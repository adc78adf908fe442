/*
 * Sets up a tech-tree category column from a category asset. SetupWithAsset turns the asset into a
 * translated label, colour and icon, passes them to Setup, and then stores the asset. Setup
 * renames the object and tints the label, background and separators, along with their mask copies.
 * On enable, when both the view model and a stored asset exist, the unlock node's perk and then
 * the asset are pushed into the view model.
 */
using PC.Extensions;
using PC.TechTree;
using PC.ViewModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUITechTreeCategory : PCUITreeCategory
    {
        public Image      SeparatorImage;
        [SerializeField] public  PCUITechTreeNode                        UnlockNode;
        [SerializeField] private PCTechTreeVerticalCategoryViewModel     CategoryViewModel;
        [SerializeField] private PCTechTreeCategoryAsset                 CategoryAsset;

        public Image            BackgroundImageForMask;
        public TextMeshProUGUI  CategoryLabelForMask;
        public Image            SeparatorImageAboveMask;

        public void SetupWithAsset(string categoryID, PCTechTreeCategoryAsset categoryAsset)
        {
            string label = categoryAsset.Data.NameKey.GetTranslationFromId();
            Color backgroundColor = categoryAsset.CategoryColor;
            Sprite backgroundImage = categoryAsset.Icon;

            Setup(categoryID, label, backgroundColor, backgroundImage);

            // This is stored after Setup. OnEnable refreshes the view model only when this field
            // is set, so a category set up through Setup alone never updates it.
            CategoryAsset = categoryAsset;
        }

        public override void Setup(string categoryID, string label, Color backgroundColor, Sprite backgroundImage)
        {
            name = categoryID + "_Category";

            CategoryID = categoryID;

            CategoryLabel.text = label;
            // Colours are multiplied rather than assigned, so each graphic keeps its own base
            // tint. For example, a white label (1,1,1,1) times a category colour (0.5,0.2,0.8,1)
            // becomes (0.5,0.2,0.8,1).
            CategoryLabel.color *= backgroundColor;

            BackgroundImage.color *= backgroundColor;
            BackgroundImage.sprite = backgroundImage;

            CategoryLabelForMask.text = label;
            CategoryLabelForMask.color *= backgroundColor;

            BackgroundImageForMask.color *= backgroundColor;
            BackgroundImageForMask.sprite = backgroundImage;

            SeparatorImage.color *= backgroundColor;
            SeparatorImageAboveMask.color *= backgroundColor;
        }

        private void OnEnable()
        {
            if (CategoryViewModel != null && CategoryAsset != null)
            {
                if (UnlockNode != null)
                {
                    CategoryViewModel.TechTreePerk = UnlockNode.TechTreePerk;
                }
                CategoryViewModel.Set(CategoryAsset);
            }
        }
    }
}
