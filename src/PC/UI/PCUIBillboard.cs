/*
 * Binds one billboard data object to a set of Unity UI elements (background, icon, blinking icon,
 * label) and turns pointer input on them into click, hover and drag events. Setup attaches the
 * data and routes the six event delegates to the data's invoke methods. ExecuteLateUpdate, called
 * from outside each frame, then copies dirty data into the visuals, repositions icon and label,
 * plays a shrink-out while the data is being removed, updates hover and animates the blinking
 * icon. Initialize must run before any of this, because it caches the layout defaults and
 * background transform those steps read. Hover state is shared through the static
 * CurrentHoveredBillboard, and raycast-target changes are reported to ParentBillboardHandler.
 */
using System;
using I2.Loc;
using Junkhive.Audio;
using PC.PCInput;
using PC.WorldView;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VM;
using static UnityEngine.Debug;

namespace PC.UI;

public class PCUIBillboard : SerializedMonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
    ICancelHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IInputDontBlockMouseScroll
{
    /// <summary>
    /// Last billboard that became hovered; UpdateIsHovered sets it and clears it when that
    /// billboard or a stale unhovered one loses hover.
    /// </summary>
    public static PCUIBillboard CurrentHoveredBillboard;

    /// <summary>
    /// Any subscriber on these six delegates makes CanInteract true, which in turn enables raycasts
    /// on the background.
    /// </summary>
    public System.Action EventBillboardClicked;
    public System.Action<bool> EventBillboardHoverChanged;
    public System.Action EventBillboardBeginDrag;
    public System.Action EventBillboardDrag;
    public System.Action EventBillboardEndDrag;
    public System.Action EventBillboardCancelDrag;

    /// <summary>
    /// Makes the billboard count as interactable even with no event subscribers.
    /// </summary>
    public bool IsInteractableForced;
    public bool IsTooltipEnabled;

    public Image NoBackgroundContainer;

    public PCUIBillboardHandler ParentBillboardHandler;

    public CanvasGroup MyCanvasGroup;

    public Image MainBackground;
    public GameObject DefaultBackgroundGO;
    public Image DefaultBackground;
    public PCUIImageOutline IconOutline;
    Transform MainBackgroundTransform;

    public Image Icon;
    public CanvasGroup IconCanvasGroup;
    public Image BlinkingIcon;
    /// <summary>
    /// Set once in Awake and checked before every BlinkingIcon access, so billboards without that
    /// image skip all blinking logic.
    /// </summary>
    bool IsBlinkingIcon;

    public TextMeshProUGUI Label;

    public GameObject WarningIcon;

    public GameObject SquareBackgroundGO;
    public Image SquareBackground;

    protected VMFixedTooltip Tooltip;

    public bool AlwaysVisible;

    public string TooltipTitle = "";
    public string TooltipAdditionalInfo = "";
    public string TooltipDescription = "";
    public string TooltipHeader = "";

    float DefaultLabelOffset;
    /// <summary>
    /// Multiplier applied to the data's background alpha in Refresh; for information billboards
    /// Refresh overwrites it with 1, its current value or 0.
    /// </summary>
    float DefaultMainBackgroundAlpha;
    /// <summary>
    /// Cached last applied colour so Refresh only writes to the Image when a channel actually
    /// differs.
    /// </summary>
    Color CurrentMainBackgroundColor;

    public float RotatorSpeed = 50f;
    float HoveredAlpha = 0.75f;

    float DefaultLabelHeight;

    float DefaultIconOffset;
    /// <summary>
    /// Starts black, so the first Refresh with any other icon colour writes through to the images.
    /// </summary>
    Color CurrentIconColor = Color.black;
    /// <summary>
    /// A second qualifying release within this many seconds of a click is swallowed instead of
    /// firing another click.
    /// </summary>
    float DoubleClickDelay = 0.25f;

    /// <summary>
    /// When non-null, Refresh shows this text instead of the data's label.
    /// </summary>
    [HideInInspector] public string LabelStringToOverrideByGroup = null;

    public bool DataIsAlive => BillboardData != null && BillboardData.Initialized && !BillboardData.Disposed;
    public bool DataIsDirty => DataIsAlive && BillboardData.IsDirty;
    public bool DataIsVisible => DataIsAlive && BillboardData.Visible;

    float DefaultIconHeight = 34f;
    float DefaultIconWidth = 34f;

    public PCBillboardData BillboardData;

    /// <summary>
    /// Raised by SetIcon, SetBlinkingIcon and SetLabel; consumed by FixLabelAndIconPosition so
    /// layout is recomputed only after a change.
    /// </summary>
    public bool WasIconOrLabelChange;

    bool WasFirstLateUpdate;

    string LabelString = "";

    bool WasMouseDown;
    bool Hovered = false;

    public bool IsHovered() { return Hovered; }

    bool MouseOver = false;

    public bool IsMouseOver() { return MouseOver; }

    bool DuringDrag = false;

    public bool IsDuringDrag() { return DuringDrag; }

    float LastClickTimestamp;

    /// <summary>
    /// Runs once the serialized fields are assigned; keeps the blinking icon cleared and hidden
    /// whenever a reference is present.
    /// </summary>
    void Awake() {
        IsBlinkingIcon = !BlinkingIcon.SafeIsUnityNull();
        if (IsBlinkingIcon) {
            BlinkingIcon.sprite = null;
            BlinkingIcon.gameObject.TrySetActive(false);
        }
    }

    /// <summary>
    /// Reads the prefab's current label and icon offsets and sizes as defaults that UpdateIconPos
    /// and UpdateLabelPos restore later, so it must run before any content is applied.
    /// MainBackgroundTransform is cached from the background present at this point.
    /// </summary>
    public virtual void Initialize() {
        DefaultLabelOffset = Label.rectTransform.anchoredPosition.y;
        DefaultLabelHeight = Label.rectTransform.sizeDelta.y;

        DefaultIconOffset = Icon.rectTransform.anchoredPosition.y;

        MainBackgroundTransform = MainBackground.transform;
        CurrentMainBackgroundColor = MainBackground.color;
        DefaultMainBackgroundAlpha = CurrentMainBackgroundColor.a;
        UpdateMainBackgroundRaycastTarget(false);

        Vector2 iconSizeDelta = Icon.rectTransform.sizeDelta;
        DefaultIconHeight = iconSizeDelta.y;
        DefaultIconWidth = iconSizeDelta.x;

        // May be null when no tooltip component is attached; OnPointerEnter checks before use.
        Tooltip = this.gameObject.GetComponent<VMFixedTooltip>();
    }

    /// <summary>
    /// Touches the raycaster only on an actual change, so the parent handler is asked to rebuild
    /// once per toggle rather than every frame.
    /// </summary>
    void UpdateMainBackgroundRaycastTarget(bool active) {
        if (MainBackground.raycastTarget != active) {
            MainBackground.raycastTarget = active;
            ParentBillboardHandler.MarkToUpdateGraphicRaycaster();
        }
    }

    public bool CanInteract() { return IsInteractableForced || EventBillboardClicked != null || EventBillboardHoverChanged != null || EventBillboardBeginDrag != null || EventBillboardDrag != null || EventBillboardEndDrag != null || EventBillboardCancelDrag != null; }

    /// <summary>
    /// Cancelling first lets the data receive a cancel event for an unfinished drag before hover is
    /// cleared.
    /// </summary>
    void OnDisable() {
        CancelDrag();
        OnHidden();
    }

    /// <summary>
    /// Returns the billboard to an empty state before it is bound to other data. Only the click and
    /// hover delegates are cleared here.
    /// </summary>
    public virtual void Clear() {
        Icon.sprite = null;
        Icon.gameObject.TrySetActive(false);

        if (IsBlinkingIcon) {
            BlinkingIcon.sprite = null;
            BlinkingIcon.gameObject.TrySetActive(false);
        }

        LabelStringToOverrideByGroup = null;
        LabelString = "";
        Label.SetText("");
        Label.gameObject.TrySetActive(false);

        AlwaysVisible = false;

        WasIconOrLabelChange = false;

        UpdateIsHovered(false);

        ClearEvents();
    }

    /// <summary>
    /// Drag delegates are not touched, so drag subscribers survive this call.
    /// </summary>
    public void ClearEvents() {
        EventBillboardClicked = null;
        EventBillboardHoverChanged = null;
        UpdateMainBackgroundRaycastTarget(false);
    }

    /// <summary>
    /// Raised with this billboard when a left-button drag begins, after EventBillboardBeginDrag.
    /// </summary>
    internal event Action<PCUIBillboard> EventDragAndDropActivated;

    /// <summary>
    /// Does nothing when the same data is passed again. For new data it clears first, unsubscribes
    /// from the old data and subscribes to the new; each subscription is preceded by a removal so a
    /// handler is never attached twice.
    /// </summary>
    public virtual void Setup(PCBillboardData billboardData) {
        if (BillboardData != billboardData) {
            //Our Data is no longer active, if there was anything before we should clean events and all
            Clear();

            //Clear My Events from Old billboardData
            if (BillboardData != null) {
                EventBillboardClicked -= BillboardData.InvokeEventBillboardClicked;
                EventBillboardHoverChanged -= BillboardData.InvokeEventBillboardHoverChanged;
                EventBillboardDrag -= BillboardData.InvokeEventBillboardDrag;
                EventBillboardBeginDrag -= BillboardData.InvokeEventBillboardBeginDrag;
                EventBillboardEndDrag -= BillboardData.InvokeEventBillboardEndDrag;
                EventBillboardCancelDrag -= BillboardData.InvokeEventBillboardCancelDrag;
            }

            BillboardData = billboardData;
            if (BillboardData != null) {
                // Forces the next Refresh to apply every property even if the data was clean.
                BillboardData.IsDirty = true;

                /*Setup Myself With New Data*/

                EventBillboardClicked -= BillboardData.InvokeEventBillboardClicked;
                EventBillboardClicked += BillboardData.InvokeEventBillboardClicked;

                EventBillboardHoverChanged -= BillboardData.InvokeEventBillboardHoverChanged;
                EventBillboardHoverChanged += BillboardData.InvokeEventBillboardHoverChanged;

                EventBillboardDrag -= BillboardData.InvokeEventBillboardDrag;
                EventBillboardDrag += BillboardData.InvokeEventBillboardDrag;

                EventBillboardBeginDrag -= BillboardData.InvokeEventBillboardBeginDrag;
                EventBillboardBeginDrag += BillboardData.InvokeEventBillboardBeginDrag;

                EventBillboardEndDrag -= BillboardData.InvokeEventBillboardEndDrag;
                EventBillboardEndDrag += BillboardData.InvokeEventBillboardEndDrag;

                EventBillboardCancelDrag -= BillboardData.InvokeEventBillboardCancelDrag;
                EventBillboardCancelDrag += BillboardData.InvokeEventBillboardCancelDrag;

                IsInteractableForced = BillboardData.IsInteractableForced;

                IsTooltipEnabled = BillboardData.IsTooltipEnabled;
                TooltipTitle = BillboardData.TooltipTitle;
                TooltipAdditionalInfo = BillboardData.TooltipAdditionalInfo;
                TooltipDescription = BillboardData.TooltipDescription;
                TooltipHeader = BillboardData.TooltipHeader;

                /*Custom Setup Override*/
                transform.localPosition = BillboardData.Offset;

                // Default background wins over square. If square is requested but
                // SquareBackgroundGO is unassigned, MainBackground keeps its previous image.
                if (BillboardData.EnableDefaultBackground) {
                    if (SquareBackgroundGO) SquareBackgroundGO.TrySetActive(false);
                    DefaultBackgroundGO.TrySetActive(true);
                    MainBackground = DefaultBackground;
                }
                else if (BillboardData.EnableSquareBackground) {
                    DefaultBackgroundGO.TrySetActive(false);
                    if (SquareBackgroundGO) {
                        SquareBackgroundGO.TrySetActive(true);
                        MainBackground = SquareBackground;
                    }
                }
                else {
                    DefaultBackgroundGO.TrySetActive(false);
                    if (SquareBackgroundGO) SquareBackgroundGO.TrySetActive(false);
                    MainBackground = NoBackgroundContainer;
                }

                Vector3 iconCurrentScale = Icon.transform.localScale;
                // Scale is written only when x or y differ, and the uniform override also sets z.
                if (!(iconCurrentScale.x.Equals(BillboardData.OverrideIconScale) && iconCurrentScale.y.Equals(BillboardData.OverrideIconScale))) {
                    Icon.transform.localScale = new Vector3(BillboardData.OverrideIconScale, BillboardData.OverrideIconScale, BillboardData.OverrideIconScale);
                }

                IconOutline.SwitchOutlineState(BillboardData.EnableIconOutline);
            }
        }
    }

    /// <summary>
    /// Applies data to the visuals when forced or dirty and returns true; returns false when there
    /// is no data or nothing to apply.
    /// </summary>
    public virtual bool Refresh(bool force = false) {
        //Update from Data
        if (BillboardData != null) {
            if (force || BillboardData.IsDirty) {
                if (BillboardData.BillboardType == EBillboardType.Information) {
                    // Warning billboards get full opacity, square backgrounds keep the current
                    // multiplier, others get 0. A multiplier set to 0 stays 0 for later refreshes
                    // of this component, even if square background is enabled again.
                    float nextAlpha = ((PCInformationBillboardData)BillboardData).IsWarningBillboard ? 1f : BillboardData.EnableSquareBackground ? DefaultMainBackgroundAlpha : 0f;
                    if (DefaultMainBackgroundAlpha != nextAlpha) DefaultMainBackgroundAlpha = nextAlpha;
                }

                Color mainBackgroundColor = BillboardData.BackgroundImageColor;
                // Example: data alpha 0.8 with multiplier 0.5 gives 0.4; deposit data keeps 0.8
                // unchanged.
                if (!BillboardData.IsFromDeposit) {
                    mainBackgroundColor.a *= DefaultMainBackgroundAlpha;
                }

                if (
                    CurrentMainBackgroundColor.r != mainBackgroundColor.r ||
                    CurrentMainBackgroundColor.g != mainBackgroundColor.g ||
                    CurrentMainBackgroundColor.b != mainBackgroundColor.b ||
                    CurrentMainBackgroundColor.a != mainBackgroundColor.a
                ) {
                    MainBackground.color = CurrentMainBackgroundColor = mainBackgroundColor;
                }

                if (
                    CurrentIconColor.r != BillboardData.IconColor.r ||
                    CurrentIconColor.g != BillboardData.IconColor.g ||
                    CurrentIconColor.b != BillboardData.IconColor.b ||
                    CurrentIconColor.a != BillboardData.IconColor.a
                ) {
                    CurrentIconColor = BillboardData.IconColor;
                    Icon.color = BillboardData.IconColor;
                    if (IsBlinkingIcon) BlinkingIcon.color = BillboardData.IconColor;
                }

                // Both setters skip work when the sprite is unchanged and flag layout for
                // FixLabelAndIconPosition otherwise.
                SetIcon(BillboardData.IconSprite);
                SetBlinkingIcon(BillboardData.BlinkingIconSprite);

                if (Label.color.r != BillboardData.LabelColor.r || Label.color.g != BillboardData.LabelColor.g || Label.color.b != BillboardData.LabelColor.b || Label.color.a != BillboardData.LabelColor.a) {
                    Label.color = BillboardData.LabelColor;
                }

                // The label is shown only when some background or the outer filler is enabled;
                // otherwise it is hidden without changing LabelString.
                if (BillboardData.EnableDefaultBackground || BillboardData.EnableSquareBackground || BillboardData.EnableOuterFiller) {
                    if (LabelStringToOverrideByGroup != null) {
                        SetLabel(LabelStringToOverrideByGroup);
                    }
                    else {
                        SetLabel(BillboardData.LabelString);
                    }
                }
                else {
                    Label.gameObject.TrySetActive(false);
                }

                // Clearing the flag here means later frames skip Refresh until the data marks
                // itself dirty again.
                BillboardData.IsDirty = false;

                return true;
            }
        }

        return false;
    }

    protected virtual void RefreshTooltip() { }

    /// <summary>
    /// Also resets the alpha multiplier to the given colour's alpha, which later Refresh calls
    /// multiply with.
    /// </summary>
    public void SetupMainBackgroundColor(Color color) {
        MainBackground.color = color;
        CurrentMainBackgroundColor = MainBackground.color;
        DefaultMainBackgroundAlpha = CurrentMainBackgroundColor.a;
    }

    public void SetIcon(Sprite icon) {
        if (Icon.sprite != icon) {
            WasIconOrLabelChange = true;
            Icon.sprite = icon;
            // Restores the configured alpha, because UpdateBlinkingIcon may have faded the main
            // icon.
            Icon.SetAlpha(CurrentIconColor.a);
            if (icon != null) {
                Icon.gameObject.TrySetActive(true);
            }
            else {
                Icon.gameObject.TrySetActive(false);
            }
        }
    }

    public void SetBlinkingIcon(Sprite icon) {
        if (IsBlinkingIcon && BlinkingIcon.sprite != icon) {
            WasIconOrLabelChange = true;
            BlinkingIcon.sprite = icon;
            if (icon != null) {
                BlinkingIcon.gameObject.TrySetActive(true);
            }
            else {
                BlinkingIcon.gameObject.TrySetActive(false);
                // Blinking stopped, so the main icon's alpha, lowered by UpdateBlinkingIcon, is
                // put back.
                Icon.SetAlpha(CurrentIconColor.a);
            }
        }
    }

    /// <summary>
    /// A null text never equals LabelString, so it is stored and hides the label. Empty text hides
    /// the label without clearing its old text.
    /// </summary>
    public void SetLabel(string text) {
        if (!LabelString.Equals(text)) {
            WasIconOrLabelChange = true;
            LabelString = text;
            if (string.IsNullOrEmpty(LabelString))
                Label.gameObject.TrySetActive(false);
            else {
                Label.SetText(LabelString);
                Label.gameObject.TrySetActive(true);
            }
        }
    }

    /// <summary>
    /// Icon sits at its default offset only when it shares space with a label; otherwise it is
    /// centred. With an outline the size grows by half the thickness, for example 34 and thickness
    /// 4 gives 36.
    /// </summary>
    void UpdateIconPos() {
        if (Icon.sprite != null && (!string.IsNullOrEmpty(LabelString) || !string.IsNullOrEmpty(LabelStringToOverrideByGroup))) {
            Icon.rectTransform.anchoredPosition = new Vector2(0f, DefaultIconOffset);
        }
        else {
            Icon.rectTransform.anchoredPosition = new Vector2(0f, 0f);
        }

        if (BillboardData != null && BillboardData.EnableIconOutline) {
            Icon.rectTransform.sizeDelta = new Vector2(DefaultIconWidth + IconOutline.OutlineThickness / 2f, DefaultIconHeight + IconOutline.OutlineThickness / 2f);
        }
        else {
            Icon.rectTransform.sizeDelta = new Vector2(DefaultIconWidth, DefaultIconHeight);
        }
    }

    /// <summary>
    /// Mirrors UpdateIconPos. Feedback billboards keep their own label position when paired, and
    /// their own height when alone. Alone, other billboards get a height of at least their width,
    /// for example width 100 and default height 20 gives 100.
    /// </summary>
    void UpdateLabelPos() {
        if (Icon.sprite != null && (!string.IsNullOrEmpty(LabelString) || !string.IsNullOrEmpty(LabelStringToOverrideByGroup))) {
            if (this is not PCUIFeedbackBillboard) Label.rectTransform.anchoredPosition = new Vector2(0f, DefaultLabelOffset);
            Label.rectTransform.sizeDelta = new Vector2(Label.rectTransform.sizeDelta.x, DefaultLabelHeight);
        }
        else {
            if (this is not PCUIFeedbackBillboard) Label.rectTransform.sizeDelta = new Vector2(Label.rectTransform.sizeDelta.x, Mathf.Max(Label.rectTransform.sizeDelta.x, DefaultLabelHeight));
            Label.rectTransform.anchoredPosition = new Vector2(0f, 0f);
        }
    }

    public void FixLabelAndIconPosition() {
        if (WasIconOrLabelChange) {
            WasIconOrLabelChange = false;
            UpdateIconPos();
            UpdateLabelPos();
        }
    }

    /// <summary>
    /// While the data is being removed, the background shrinks by 5 units per unscaled second, so
    /// from 1 it takes about 0.2 seconds. When the next step would reach 0.01 or below, scale is
    /// reset to 1, the removal flag is cleared and the data is hidden.
    /// </summary>
    void UpdateMainBackgroundScaleAndHideIfRemoved() {
        Vector3 localScaleVector = Vector3.one;
        // Any data not in the middle of a removal, including null or plain visible data,
        // keeps the background at full scale.
        if (BillboardData is not { DuringRemove: true }) {
            if (MainBackgroundTransform.localScale != localScaleVector) {
                MainBackgroundTransform.localScale = localScaleVector;
            }
        }
        else if (BillboardData is { DuringRemove: true }) {
            var mainBackgroundLocalScale = MainBackgroundTransform.localScale;
            var reducedScale = mainBackgroundLocalScale - Time.unscaledDeltaTime * 5f * localScaleVector;
            if (reducedScale.x <= 0.01f) {
                if (mainBackgroundLocalScale != localScaleVector) {
                    MainBackgroundTransform.localScale = localScaleVector;
                }

                BillboardData.SetDuringRemove(false);
                BillboardData.Hide();
            }
            else {
                if (mainBackgroundLocalScale != reducedScale) {
                    MainBackgroundTransform.localScale = reducedScale;
                }
            }
        }
    }

    /// <summary>
    /// Disposed data still updates while DuringRemove is set, so the shrink animation can finish
    /// and hide it.
    /// </summary>
    public void ExecuteLateUpdate() {
        if (BillboardData != null && BillboardData.Visible && (!BillboardData.Disposed || BillboardData.DuringRemove)) OnLateUpdate();
    }

    /// <summary>
    /// Order matters: Refresh raises the layout flag that FixLabelAndIconPosition reads in the same
    /// frame.
    /// </summary>
    protected virtual void OnLateUpdate() {
        Refresh();

        FixLabelAndIconPosition();

        UpdateMainBackgroundScaleAndHideIfRemoved();
        UpdateHover();
        UpdateBlinkingIcon();

        WasFirstLateUpdate = true;
    }

    /// <summary>
    /// Raycasts on the background follow interactability each frame. Hover is true only when the
    /// pointer is over, the background is active in the hierarchy, the billboard has interaction
    /// hooks and the billboards view allows interaction.
    /// </summary>
    void UpdateHover() {
        bool canInteract = CanInteract();
        bool canInteractWithBillboards = canInteract && ParentBillboardHandler.UIBillboardsView.Value.CanInteractWithBillboards;
        UpdateMainBackgroundRaycastTarget(canInteractWithBillboards);

        if (MouseOver && (!WasFirstLateUpdate || canInteract) && MainBackground.gameObject.activeInHierarchy) {
            UpdateIsHovered(canInteractWithBillboards);
        }
        else {
            UpdateIsHovered(false);
        }
    }

    /// <summary>
    /// Runs a two-second cycle from unscaled time. The blinking icon fades in between phase 0.2 and
    /// 0.3 and out between 0.7 and 0.8, and the main icon takes the complementary alpha. Example:
    /// unscaledTime 0.5 gives phase 0.25, mid fade-in, both near 0.5.
    /// </summary>
    void UpdateBlinkingIcon() {
        if (!IsBlinkingIcon || BlinkingIcon.sprite.SafeIsUnityNull()) return;
        
        float time = Time.unscaledTime * .5f % 1f;
        const float easeOffset = .2f;
        
        if(time < .5f) {
            time = AnimationCurve.EaseInOut(easeOffset, 0f, .5f - easeOffset, 1f).Evaluate(time);
        }
        else if (time >= .5f) {
            time = AnimationCurve.EaseInOut(.5f + easeOffset, 1f, 1f - easeOffset, 0f).Evaluate(time);
        }

        BlinkingIcon.SetAlpha(time);
        Icon.SetAlpha(1 - time);
    }

    /// <summary>
    /// OnShown runs only on an actual inactive-to-active change, resetting any stale hover from
    /// before the billboard was hidden.
    /// </summary>
    public virtual void Show() {
        if (!gameObject.activeSelf) {
            OnShown();
        }

        gameObject.TrySetActive(true);
    }

    public virtual void Hide() {
        gameObject.TrySetActive(false);
    }

    public void OnShown() { ForceToHover(false); }

    /// <summary>
    /// Hidden billboards no longer receive pointer exit, so hover is cleared here and the raycaster
    /// is rebuilt.
    /// </summary>
    public void OnHidden() {
        ForceToHover(false);
        ParentBillboardHandler.MarkToUpdateGraphicRaycaster();
    }

    /// <summary>
    /// Unbinding first detaches the data's events and clears visuals before hiding.
    /// </summary>
    public virtual void HideAndRelease() {
        Setup(null);
        Hide();
    }

    /// <summary>
    /// Fires the hover event only on change. The shared hovered reference is cleared only if it
    /// points here or at a billboard no longer hovered, so a newer hovered billboard keeps it.
    /// </summary>
    void UpdateIsHovered(bool value) {
        if (Hovered != value) {
            Hovered = value;
            if (Hovered) {
                RefreshTooltip();
                CurrentHoveredBillboard = this;
            }
            else if (CurrentHoveredBillboard) {
                if (CurrentHoveredBillboard == this || !CurrentHoveredBillboard.Hovered) CurrentHoveredBillboard = null;
            }

            EventBillboardHoverChanged?.Invoke(Hovered);
        }
    }

    /// <summary>
    /// Sets the pointer state too, so the next UpdateHover does not immediately undo the forced
    /// value.
    /// </summary>
    public void ForceToHover(bool hovered) {
        MouseOver = hovered;
        UpdateIsHovered(hovered);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        // Hides any special tooltip when a billboard with its own tooltip is entered.
        if (VMFixedTooltipController.Get().ShowingSpecialTooltip() && IsTooltipEnabled) VMFixedTooltipController.Get().HideSpecialTooltip();

        MouseOver = true;
        UpdateHover();

        if (Tooltip && Tooltip.enabled && !Tooltip.IsShown)
            Tooltip.OnPointerEnter(eventData);
    }

    /// <summary>
    /// Only the pointer flag changes; hover itself drops on the next UpdateHover.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData) { MouseOver = false; }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
        if (eventData.button != PointerEventData.InputButton.Left) return;

        WasMouseDown = true;
    }

    /// <summary>
    /// A click needs a left press on this billboard, the pointer still over it and hover active.
    /// Example: release at 1.0 fires and stamps 1.0; release at 1.2 is within 0.25 and is
    /// swallowed, resetting the stamp so the next release fires.
    /// </summary>
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData) {
        if (WasMouseDown && MouseOver && Hovered) {
            if (Time.unscaledTime - LastClickTimestamp <= DoubleClickDelay) {
                LastClickTimestamp = 0f;
            }
            else {
                EventBillboardClicked?.Invoke();
                LastClickTimestamp = Time.unscaledTime;
            }
        }

        // Cleared on every release so a later release without a fresh press cannot click.
        WasMouseDown = false;
    }

    public void OnBeginDrag(PointerEventData eventData) {
        // Non-left buttons never start a drag, so OnDrag and OnEndDrag ignore them through
        // DuringDrag.
        if (eventData is { button: not PointerEventData.InputButton.Left }) return;
        DuringDrag = true;
        EventBillboardBeginDrag?.Invoke();
        EventDragAndDropActivated?.Invoke(this);
    }

    public void OnDrag(PointerEventData eventData) {
        if (DuringDrag) {
            EventBillboardDrag?.Invoke();
        }
    }

    /// <summary>
    /// Drag end and cancel both fire only while a drag is active and clear the flag, so exactly one
    /// of them follows each begin.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData) {
        if (DuringDrag) {
            EventBillboardEndDrag?.Invoke();
            DuringDrag = false;
        }
    }

    public void OnCancel(BaseEventData eventData) {
        if (DuringDrag) {
            CancelDrag();
        }
    }

    public void CancelDrag() {
        if (DuringDrag) {
            EventBillboardCancelDrag?.Invoke();
            DuringDrag = false;
        }
    }
}
