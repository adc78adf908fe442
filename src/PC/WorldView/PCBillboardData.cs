/*
 * Holds the state of one world-space billboard that follows a transform: its colors, label, icon
 * sprites, tooltip text, display flags and interaction callbacks. Setters compare new values with
 * current ones and raise IsDirty only on a real change, so a consumer can tell which billboards
 * need redrawing. Show and Hide move the object between the PCBillboards add-or-refresh and remove
 * queues. Refresh recomputes colors by BillboardType and then calls Show. The Root and Information
 * branches cast this to the matching subclass, so BillboardType must match the runtime type that
 * each subclass Initialize sets.
 */
using System;
using UnityEngine;

namespace PC.WorldView
{
	[Serializable]
	public class PCBillboardData
	{
		public EBillboardType BillboardType;

		public Transform TransformToFollow;

		/// <summary>
		/// Overwritten on every Refresh without raising IsDirty.
		/// </summary>
		public object ReferenceObject;

		public Color PrimaryColor = Color.black;

		public Color? MiniIconColor;

		/// <summary>
		/// On a Root billboard, Refresh copies PrimaryColor into both IconColor and LabelColor
		/// while this is true.
		/// </summary>
		public bool ForceOverrideIconColor;

		public Color LabelColor = Color.white;

		public string LabelString = "";

		public Sprite IconSprite;

		public Sprite BlinkingIconSprite;

		public Color IconColor = Color.white;

		public Color BackgroundImageColor = Color.black;

		public Vector3 Offset;

		public bool DragAndDropVisualization;

		public Action EventBillboardClicked;

		public Action<bool> EventBillboardHoverChanged;

		public Action EventBillboardBeginDrag;

		public Action EventBillboardDrag;

		public Action EventBillboardEndDrag;

		public Action EventBillboardCancelDrag;

		public bool IsInteractableForced;

		public bool IsTooltipEnabled;

		public string TooltipTitle = "";

		public string TooltipAdditionalInfo = "";

		public string TooltipDescription = "";

		public string TooltipHeader = "";

		public bool IsFromDeposit;

		public bool IsWarningBillboard;

		public float OverrideIconScale = 1f;

		/// <summary>
		/// Set by BaseInitialize and not cleared by ClearState.
		/// </summary>
		public bool Initialized;

		public bool Visible;

		public bool Selected;

		/// <summary>
		/// Changed through SetDuringRemove, which stamps RemovedAtFrame with Time.frameCount on the
		/// switch from false to true. ClearState zeroes both fields.
		/// </summary>
		public bool DuringRemove;

		public int RemovedAtFrame;

		public bool Disposed;

		/// <summary>
		/// Raised by every setter here that changes something visible. No code in these classes
		/// clears it.
		/// </summary>
		public bool IsDirty;

		public bool Updatable;

		/// <summary>
		/// Accumulates PCWorldViewController.BillboardsUpdateDeltaTime in OnLateUpdate until it
		/// passes AutoDestroyAfterTime. An after-time of zero or less turns auto-disposal off.
		/// </summary>
		public float AutoDestroyTimeCounter;

		public float AutoDestroyAfterTime;

		public float AdditionalHorizontalOffset;

		public float AdditionalVerticalOffset;

		public bool EnableDefaultBackground;

		public bool EnableIconOutline;

		public bool EnableOuterFiller;

		public bool EnableHorizontalFiller;

		public bool EnableWarningIcon;

		public bool EnableSquareBackground;

		public void InvokeEventBillboardClicked() => this.EventBillboardClicked?.Invoke();

		public void InvokeEventBillboardHoverChanged(bool active) => this.EventBillboardHoverChanged?.Invoke(active);

		public void InvokeEventBillboardBeginDrag() => this.EventBillboardBeginDrag?.Invoke();

		public void InvokeEventBillboardDrag() => this.EventBillboardDrag?.Invoke();

		public void InvokeEventBillboardEndDrag() => this.EventBillboardEndDrag?.Invoke();

		public void InvokeEventBillboardCancelDrag() => this.EventBillboardCancelDrag?.Invoke();

		/// <summary>
		/// The fixColor path runs colors through FixColor with the current BillboardType, so
		/// subclasses set the type before calling this. The background color also becomes
		/// PrimaryColor. The blinking sprite is cleared directly, without raising IsDirty.
		/// </summary>
		public void BaseInitialize(Transform transformToFollow, Color labelColor, string labelString, Color iconColor, Sprite iconSprite, Color backgroundImageColor, bool fixColor = true)
		{
			this.TransformToFollow = transformToFollow;
			this.LabelColor = fixColor ? this.FixColor(this.BillboardType, labelColor) : labelColor;
			this.LabelString = labelString ?? "";
			this.IconColor = fixColor ? this.FixColor(this.BillboardType, iconColor) : iconColor;
			this.IconSprite = iconSprite;
			this.BackgroundImageColor = (this.PrimaryColor = backgroundImageColor);
			this.BlinkingIconSprite = (Sprite)null;
			this.Initialized = true;
		}

		public void SetBillboardTooltip(string title = "", string additionalInfo = "", string header = "", string description = "")
		{
			this.TooltipTitle = title;
			this.TooltipAdditionalInfo = additionalInfo;
			this.TooltipDescription = description;
			this.TooltipHeader = header;
			this.IsTooltipEnabled = true;
		}

		public void DisableBillboardTooltip() => this.IsTooltipEnabled = false;

		public virtual void OnLateUpdate() => this.UpdateAutoDestroyCounter();

		/// <summary>
		/// With AutoDestroyAfterTime 4 and a counter that steps from 3.9 to 4.1, the second check
		/// fails and Dispose runs. Later calls stop at the first check because the counter then
		/// exceeds the limit, so Dispose is reached once.
		/// </summary>
		private void UpdateAutoDestroyCounter()
		{
			if ((double)this.AutoDestroyAfterTime <= 0.0 || (double)this.AutoDestroyTimeCounter > (double)this.AutoDestroyAfterTime)
				return;
			this.AutoDestroyTimeCounter += PCWorldViewController.BillboardsUpdateDeltaTime;
			if ((double)this.AutoDestroyTimeCounter <= (double)this.AutoDestroyAfterTime)
				return;
			this.Dispose();
		}

		public void RefreshIconScale(float scale) => this.OverrideIconScale = scale;

		/// <summary>
		/// Each style writes all three flags, so at most one stays enabled. A value outside these
		/// four cases leaves the flags unchanged.
		/// </summary>
		public void RefreshBackgroundStyle(EBillboardBackgroundStyle bgStyle)
		{
			switch (bgStyle)
			{
				case EBillboardBackgroundStyle.DefaultBgEnabled:
					this.EnableSquareBackground = false;
					this.EnableDefaultBackground = true;
					this.EnableIconOutline = false;
					break;
				case EBillboardBackgroundStyle.IconOutlineNoBg:
					this.EnableSquareBackground = false;
					this.EnableDefaultBackground = false;
					this.EnableIconOutline = true;
					break;
				case EBillboardBackgroundStyle.SquareBgEnabled:
					this.EnableDefaultBackground = false;
					this.EnableSquareBackground = true;
					this.EnableIconOutline = false;
					break;
				case EBillboardBackgroundStyle.NoDefaultBgNoOutline:
					this.EnableSquareBackground = false;
					this.EnableDefaultBackground = false;
					this.EnableIconOutline = false;
					break;
			}
		}

		/// <summary>
		/// Resets selection and removal bookkeeping so the instance can be reused. It does not
		/// touch Visible, and it raises IsDirty only if a blinking sprite was set.
		/// </summary>
		public void ClearState()
		{
			this.Selected = false;
			this.SetBlinkingIcon((Sprite)null);
			this.SetDuringRemove(false);
			this.RemovedAtFrame = 0;
			this.Disposed = false;
		}

		/// <summary>
		/// Setting true again keeps the frame of the first switch. Setting false leaves
		/// RemovedAtFrame as it was.
		/// </summary>
		public void SetDuringRemove(bool value)
		{
			if (this.DuringRemove == value)
				return;
			this.DuringRemove = value;
			if (!this.DuringRemove)
				return;
			this.RemovedAtFrame = Time.frameCount;
		}

		/// <summary>
		/// Uses the Unity object inequality operator, and marks the billboard dirty only when the
		/// sprite actually changes.
		/// </summary>
		public void SetBlinkingIcon(Sprite icon)
		{
			if (!((UnityEngine.Object)this.BlinkingIconSprite != (UnityEngine.Object)icon))
				return;
			this.BlinkingIconSprite = icon;
			this.IsDirty = true;
		}

		/// <summary>
		/// Does nothing on an already hidden billboard. The object is taken off the add-or-refresh
		/// queue before joining the remove queue, so the latest request replaces any pending show.
		/// </summary>
		public virtual void Hide()
		{
			if (!this.Visible)
				return;
			PCBillboards.BillboardsDataToAddOrRefresh.Remove(this);
			PCBillboards.BillboardsDataToRemove.Add(this);
			this.Visible = false;
			this.IsDirty = true;
			this.SetDuringRemove(false);
		}

		/// <summary>
		/// A hidden billboard is always queued and made visible. A visible one is re-queued only
		/// when IsDirty is set, so an unchanged Refresh adds no work.
		/// </summary>
		public virtual void Show()
		{
			if (!this.Visible)
			{
				PCBillboards.BillboardsDataToRemove.Remove(this);
				PCBillboards.BillboardsDataToAddOrRefresh.Add(this);
				this.Visible = true;
				this.IsDirty = true;
			}
			else
			{
				if (!this.IsDirty)
					return;
				PCBillboards.BillboardsDataToRemove.Remove(this);
				PCBillboards.BillboardsDataToAddOrRefresh.Add(this);
			}
		}

		/// <summary>
		/// Only sets flags: Visible and the PCBillboards queues are left alone. Repeat calls return
		/// early.
		/// </summary>
		public virtual void Dispose()
		{
			if (this.Disposed)
				return;
			this.Disposed = true;
			this.IsDirty = true;
		}

		/// <summary>
		/// Root: a color with grayscale below 0.4 is lifted per channel to 0.9c+0.4, so black
		/// becomes (0.4,0.4,0.4) and blue (0,0,1) becomes (0.4,0.4,1.3), with no clamp. Feedback: a
		/// color with grayscale above 0.7 and channel sum above 1.4 is halved, so white becomes
		/// (0.5,0.5,0.5). Alpha and all other types are returned unchanged.
		/// </summary>
		public Color FixColor(EBillboardType type, Color color)
		{
			if (type == EBillboardType.Root)
			{
				if ((double)color.grayscale < 0.40000000596046448)
				{
					color.r = color.r * 0.9f + 0.4f;
					color.g = color.g * 0.9f + 0.4f;
					color.b = color.b * 0.9f + 0.4f;
				}
			}
			else if (type == EBillboardType.Feedback && (double)color.grayscale > 0.69999998807907104 && (double)color.r + (double)color.g + (double)color.b > 1.399999976158142)
			{
				color.r *= 0.5f;
				color.g *= 0.5f;
				color.b *= 0.5f;
			}
			return color;
		}

		/// <summary>
		/// PrimaryColor and ReferenceObject are always overwritten. Every other field is compared
		/// channel by channel and marks the billboard dirty only on a change. The closing Show then
		/// queues it if it is new or dirty.
		/// </summary>
		public void Refresh(
		  string labelString,
		  Sprite iconSprite,
		  Color primaryColor,
		  object referenceObject,
		  string bottomLabel,
		  Color? backgroundColor = null)
		{
			this.SetBlinkingIcon((Sprite)null);
			this.PrimaryColor = primaryColor;
			this.ReferenceObject = referenceObject;
			if (labelString == null)
				labelString = "";
			if (!this.LabelString.Equals(labelString))
			{
				this.LabelString = labelString;
				this.IsDirty = true;
			}
			if ((UnityEngine.Object)this.IconSprite != (UnityEngine.Object)iconSprite)
			{
				this.IconSprite = iconSprite;
				this.IsDirty = true;
			}
			// The brightened primary goes to the rotator while the rotator alpha is above zero,
			// and to the outer filler otherwise.
			if (this.BillboardType == EBillboardType.Root)
			{
				Color color1 = this.FixColor(this.BillboardType, primaryColor);
				PCRootBillboardData pcRootBillboardData = this as PCRootBillboardData;
				if (pcRootBillboardData.RotatorImageColor.a > 0.0)
				{
					if (pcRootBillboardData.RotatorImageColor.r != color1.r || pcRootBillboardData.RotatorImageColor.g != color1.g || pcRootBillboardData.RotatorImageColor.b != color1.b || pcRootBillboardData.RotatorImageColor.a != color1.a)
					{
						pcRootBillboardData.RotatorImageColor = color1;
						this.IsDirty = true;
					}
				}
				else if (pcRootBillboardData.OuterFillerColor.r != color1.r || pcRootBillboardData.OuterFillerColor.g != color1.g || pcRootBillboardData.OuterFillerColor.b != color1.b || pcRootBillboardData.OuterFillerColor.a != color1.a)
				{
					pcRootBillboardData.OuterFillerColor = color1;
					this.IsDirty = true;
				}
				if (pcRootBillboardData.ForceOverrideIconColor)
				{
					if (this.IconColor.r != this.PrimaryColor.r || this.IconColor.g != this.PrimaryColor.g || this.IconColor.b != this.PrimaryColor.b || this.IconColor.a != this.PrimaryColor.a)
					{
						this.IconColor = this.PrimaryColor;
						this.IsDirty = true;
					}
					if (this.LabelColor.r != this.PrimaryColor.r || this.LabelColor.g != this.PrimaryColor.g || this.LabelColor.b != this.PrimaryColor.b || this.LabelColor.a != this.PrimaryColor.a)
					{
						this.LabelColor = this.PrimaryColor;
						this.IsDirty = true;
					}
				}
				// The default scales all four channels, so primary (1,0.5,0,1) gives
				// (0.2,0.1,0,0.2). Alpha is then set back to 1 because the primary is opaque, and
				// an explicit backgroundColor gets the same alpha rule.
				Color color2 = backgroundColor ?? primaryColor * 0.2f;
				if ((double)primaryColor.a >= 1.0)
					color2.a = 1f;
				if (this.BackgroundImageColor.r != color2.r || this.BackgroundImageColor.g != color2.g || this.BackgroundImageColor.b != color2.b || this.BackgroundImageColor.a != color2.a)
				{
					this.BackgroundImageColor = color2;
					this.IsDirty = true;
				}
				if (!pcRootBillboardData.BottomLabel.Equals(bottomLabel))
				{
					pcRootBillboardData.BottomLabel = bottomLabel;
					this.IsDirty = true;
				}
			}
			else if (this.BillboardType == EBillboardType.Information)
			{
				PCInformationBillboardData informationBillboardData = this as PCInformationBillboardData;
				// Label and icon share one color: a fixed reddish tone for warnings, white for
				// deposit billboards, otherwise the primary. FixColor returns the primary
				// unchanged for this type.
				Color color3 = informationBillboardData.IsWarningBillboard ? new Color(1f, 0.337254912f, 0.294117659f) : (informationBillboardData.IsFromDeposit ? Color.white : this.FixColor(this.BillboardType, primaryColor));
				if (this.LabelColor.r != color3.r || this.LabelColor.g != color3.g || this.LabelColor.b != color3.b || this.LabelColor.a != color3.a)
				{
					this.LabelColor = color3;
					this.IsDirty = true;
				}
				if (this.EnableWarningIcon != informationBillboardData.IsWarningBillboard)
				{
					this.EnableWarningIcon = informationBillboardData.IsWarningBillboard;
					this.IsDirty = true;
				}
				if (this.IconColor.r != color3.r || this.IconColor.g != color3.g || this.IconColor.b != color3.b || this.IconColor.a != color3.a)
				{
					this.IconColor = color3;
					this.IsDirty = true;
				}
				// Priority is an explicit backgroundColor first, then red for warnings, then the
				// primary.
				Color color4 = backgroundColor ?? (informationBillboardData.IsWarningBillboard ? Color.red : primaryColor);
				if (this.BackgroundImageColor.r != color4.r || this.BackgroundImageColor.g != color4.g || this.BackgroundImageColor.b != color4.b || this.BackgroundImageColor.a != color4.a)
				{
					this.BackgroundImageColor = color4;
					this.IsDirty = true;
				}
			}
			else if (this.BillboardType == EBillboardType.Feedback)
			{
				// Feedback billboards update only the background here; label and icon colors stay
				// as initialized.
				Color color = backgroundColor ?? primaryColor;
				if (this.BackgroundImageColor.r != color.r || this.BackgroundImageColor.g != color.g || this.BackgroundImageColor.b != color.b || this.BackgroundImageColor.a != color.a)
				{
					this.BackgroundImageColor = color;
					this.IsDirty = true;
				}
			}
			else if (this.BackgroundImageColor.r != primaryColor.r || this.BackgroundImageColor.g != primaryColor.g || this.BackgroundImageColor.b != primaryColor.b || this.BackgroundImageColor.a != primaryColor.a)
			{
				// Any other type passes through FixColor unchanged, so the compared value and the
				// stored value agree.
				Color color = this.FixColor(this.BillboardType, primaryColor);
				this.BackgroundImageColor = color;
				this.IsDirty = true;
			}
			this.Show();
		}
	}
}
