/*
 * Displays one trait as an icon, a translated label and an alpha level. Set pulls the trait out of
 * a view model and hands it to Setup. Setup also pushes the trait into the serialized
 * TraitViewModel, activates the object, and applies the sprite, the name and either half or full
 * alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PC.Extensions;
using PC.Traits;
using VM.MVVM;

namespace PC.UI
{
    public class PCUITribeTraitIcon : PCUIView, IView<PCTraitViewModel>
    {
        [SerializeField]
        private Image BackgroudImage = default;
        [SerializeField]
        protected CanvasGroup MyCanvasGroup = default;
        [SerializeField]
        protected Image Icon = default;
        [SerializeField]
        protected TextMeshProUGUI Label = default;
        [SerializeField]
        private PCUITribeWindow TribeWindow = default;
        [SerializeField]
        private PCTraitViewModel TraitViewModel = default;
        public PCTraitInstance TraitInstance { get; private set; }

        public void Initialize()
        {
        }
        public void Set(PCTraitViewModel viewModel)
        {
            // A null view model is ignored, and the previous trait stays displayed.
            if (viewModel == null)
            {
                return;
            }

            TraitInstance = viewModel.GetTrait;

            Setup(TraitInstance);
        }

        public void Setup(PCTraitInstance traitInstance, bool halfAlpha = false)
        {
            Initialize();
            TraitInstance = traitInstance;

            // Setup dereferences traitInstance and TraitViewModel, so both must be non-null.
            TraitViewModel.Set(TraitInstance);

            if (!gameObject.activeSelf)
                gameObject.SetActive(true);


            SetIcon(TraitInstance.Icon);


            // The label is optional here, although SetLabelColor assumes it exists.
            if (Label)
            {
                Label.SetText(TraitInstance.NameKey.GetTranslationFromId(),true);
            }
            
            if (MyCanvasGroup)
            {
                // A canvas group dims the icon and all its children. Without one, only the icon is
                // dimmed.
                MyCanvasGroup.alpha = halfAlpha ? 0.4f : 1f;
            }
            else
            {
                Icon.SetAlpha(halfAlpha ? 0.4f : 1f);
            }
        }

        public void SetIcon(Sprite sprite)
        {
            Icon.sprite = sprite;
        }

        public void SetIconColor(Color color)
        {
            Icon.color = color;
        }
        public void SetLabelColor(Color color)
        {
            Label.color = color;
        }

        private string GetTraitOwnerString()
        {
            return $"{TraitInstance.Owner} Trait";
        }
    }
}
