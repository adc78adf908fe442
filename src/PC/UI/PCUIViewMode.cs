using System;
using System.Collections.Generic;
using PC.TerrainGrid;
using PC.WorldView;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// One of the world's view modes (default, deposit groups, building priorities, needs filter,
    /// districts). One mode is active at a time: showing a mode hides the active one, and hiding
    /// the active mode goes back to the default one. The world view controller hears each change.
    /// </summary>
    public class PCUIViewMode : MonoBehaviour, IView
    {
        private static readonly List<PCUIViewMode> Modes = new List<PCUIViewMode>();

        [Inject] private LazyInject<PCWorldViewController> WorldViewController;
        [Inject] private LazyInject<PCDepositGroupSelectionController> DepositGroupSelectionController;

        [SerializeField] private EViewType ViewType;

        private bool Active;
        private bool Registered;

        public event Action EventShow;
        public event Action EventHide;

        public EViewType Type => ViewType;

        private void Awake()
        {
            Modes.Add(this);
            Active = ViewType == EViewType.Default;
        }

        private void Start() => RegisterToControllers();

        private void OnDestroy() => Modes.Remove(this);

        public bool IsActiveView() => Active;

        public void Show()
        {
            if (Active)
            {
                return;
            }
            foreach (var mode in Modes.ToArray())
            {
                if (mode != this && mode.Active)
                {
                    mode.Active = false;
                    mode.EventHide?.Invoke();
                }
            }
            Active = true;
            EventShow?.Invoke();
        }

        public void Hide()
        {
            if (!Active)
            {
                return;
            }
            Active = false;
            EventHide?.Invoke();
            var defaultMode = Modes.Find(mode => mode.ViewType == EViewType.Default);
            if (defaultMode && defaultMode != this)
            {
                defaultMode.Show();
            }
        }

        /// <summary>
        /// Tells the controllers again which view is shown.
        /// </summary>
        public void OnUpdate()
        {
            if (Active)
            {
                WorldViewController.Value.OnViewChanged(ViewType);
            }
        }

        /// <summary>
        /// Lets the world view controller follow this mode, and the deposit group selection hide
        /// the deposit group mode and scavenge while it is shown; done once.
        /// </summary>
        public void RegisterToControllers()
        {
            if (Registered)
            {
                return;
            }
            Registered = true;
            EventShow += OnUpdate;
            if (ViewType == EViewType.DepositGroup)
            {
                DepositGroupSelectionController.Value.HideViewEvent += Hide;
                EventShow += () => DepositGroupSelectionController.Value.StartScavenge();
                EventHide += DepositGroupSelectionController.Value.CancelScavenge;
            }
        }
    }
}
