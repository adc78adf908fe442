/*
 * Declares what a view exposes: an active check, Show and Hide with paired events, an update hook
 * and controller registration.
 */
using System;
using DG.Tweening;
using PC.ViewModels;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PC.UI
{
    public interface IView
    {
        public bool IsActiveView();
        public event Action EventShow;
        public event Action EventHide;
        public void Show();
        public void Hide();
        public void OnUpdate();
        public void RegisterToControllers();

    }
}
