using Sirenix.OdinInspector;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using DG.Tweening;
using VM;
using VM.MVVM;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.ViewModels;
using I2.Loc;

namespace PC.UI
{
	// le component pour utiliser avec le prefab
    [RequireComponent(typeof(UnityEngine.UI.Toggle))]
    public class PCUITribeLeaderToggle : PCUIView, IView<PCCitizenTribeLeaderViewModel>
    {
        [Inject] VMColorLibrary ColorLibrary;

        [SerializeField] PCUITribeWindow TribeWindow;

        //Toggle selection for the different Leaders
        [SerializeField] ToggleGroup ToggleGroup;

        [SerializeField] VMFixedTooltip Tooltip;

        // stocker la tribe
		public PCCitizenTribe Tribe { get; set; }

        // si on enregistre la leader
		bool ToggleRegistered = false;


        // chaque leader ouvre l'onglet de sa tribe correspondante
        public void Set(PCCitizenTribeLeaderViewModel viewModel)
        {
            UnityEngine.UI.Toggle toggle = gameObject.GetComponent<UnityEngine.UI.Toggle>();
            Tribe = viewModel.Tribe;
            // Removing before adding keeps exactly one ToggleClick listener when Set is called
            // again for a reused toggle, so a click opens the tribe panel once.
            toggle.onValueChanged.RemoveListener(ToggleClick);
            toggle.onValueChanged.AddListener(ToggleClick);

            // Registration runs once per component; later calls to Set only swap the Tribe that
            // ToggleClick passes on.
            RegisterWithToggleGroup();

            if (Tribe != null)
                SetTooltip();
        }

        //when clicked, the selected Leader shows the tribe
        private void ToggleClick(bool active)
            => TribeWindow.OpenTribePanel(Tribe, active);

        //register the Toggle
        void RegisterWithToggleGroup()
        {
	        // on enregistre le Toggle dans le group pour les boutons
	        // on vérifie si y'a pas déjà le Toggle enregistré
            if (ToggleRegistered)
                return;

            // The flag is set before the group is touched, so the toggle is never registered in
            // ToggleGroup twice.
            ToggleRegistered = true;

            UnityEngine.UI.Toggle toggle = gameObject.GetComponent<UnityEngine.UI.Toggle>();
            toggle.group = ToggleGroup;
            ToggleGroup.RegisterToggle(toggle);
        }


        //sets up tooltip
        private void SetTooltip()
        {
        }
    }
}
