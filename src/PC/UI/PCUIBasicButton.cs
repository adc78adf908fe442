/*
 * Wraps a Unity Button so that owners react to clicks through two delegate fields instead of the
 * button's own event, and adjusts the button's text, icon, background and canvas group. Initialize
 * must run before clicks reach those delegates. Passing true to Initialize also makes
 * SetInteractable dim the canvas group through a private event. OnDestroy drops both delegates so
 * the destroyed view holds no click handlers.
 */
using System;
using PC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIBasicButton : PCUIView
    {
        [SerializeField] private Button MyButton;
        public Button Button => MyButton;
        [SerializeField] protected TextMeshProUGUI Text;
        [SerializeField] protected Image Icon;
        [SerializeField] protected CanvasGroup MyCanvasGroup;

        [HideInInspector] public Action<PCUIBasicButton> ClickAction;
        public Action SimpleClickAction;

        public virtual void Initialize(bool initializeCanvasGroup = false)
        {
            // Clearing first means a repeated Initialize leaves a single OnButtonClick listener,
            // so handlers don't fire twice per click.
            MyButton.onClick.RemoveAllListeners();
            MyButton.onClick.AddListener(OnButtonClick);
            if (initializeCanvasGroup) InitializeCanvasGroup();
        }

        private void InitializeCanvasGroup()
        {
            InteractibilityChanged -= SetCanvasGroup; // Pro jistotu
            InteractibilityChanged += SetCanvasGroup;
        }

        public void SetIcon(Sprite sprite)
        {
            Icon.sprite = sprite;
        }

        public void SetIconActive(bool active)
        {
            Icon.gameObject.SetActive(active);
        }

        public void SetIconColor(Color newColor)
        {
            Icon.color = newColor;
        }

        public void SetIconAlpha(float alpha)
        {
            // Only the alpha changes; the RGB values are copied from the current color.
            Icon.color = new Color(Icon.color.r, Icon.color.g, Icon.color.b, alpha);
        }

        public void SetMyCanvasGroupAlpha(float alpha)
        {
            MyCanvasGroup.alpha = alpha;
        }

        public virtual void SetBackgroundColor(Color newColor)
        {
            if (MyButton.targetGraphic)
                MyButton.targetGraphic.color = newColor;
        }

        public Color GetBackgroundColor()
        {
            if (MyButton.targetGraphic)
                return MyButton.targetGraphic.color;
            // With no target graphic there is no color to read, so white is returned as the
            // fallback.
            return Color.white;
        }

        private void OnButtonClick()
        {
            // ClickAction receives the button itself, so one handler can serve several buttons; it
            // runs before SimpleClickAction.
            ClickAction?.Invoke(this);
            SimpleClickAction?.Invoke();
        }

        public void SetText(string text)
        {
            Text.text = text;
        }

        public virtual void SetInteractable(bool interactable)
        {
            MyButton.interactable = interactable;
            // This event has a listener only after Initialize(true); otherwise only the button's
            // own interactable flag changes.
            InteractibilityChanged?.Invoke(interactable);
        }

        private void SetCanvasGroup(bool active)
        {
            // An interactable button shows at full opacity, and a non-interactable one fades to
            // 0.3.
            if (active) SetMyCanvasGroupAlpha(1f);
            else SetMyCanvasGroupAlpha(0.3f);
        }

        private event Action<bool> InteractibilityChanged;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClickAction = null;
            SimpleClickAction = null;
        }
    }
}
