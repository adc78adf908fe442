/*
 * Information billboard data with a warning mode and a tooltip-refresh callback. Initialize skips
 * FixColor for warning or deposit billboards and stores only the warning flag.
 */
using System;
using UnityEngine;

namespace PC.WorldView
{
	[Serializable]
	public class PCInformationBillboardData : PCBillboardData
	{
		public Action EventRefreshBillboardTooltip;

		public void Initialize(Transform transformToFollow, Color labelColor, string labelString, Color iconColor, Sprite iconSprite, Color backgroundImageColor, bool isWarning, bool isFromDeposit = false)
		{
			this.BillboardType = EBillboardType.Information;
			this.BaseInitialize(transformToFollow, labelColor, labelString, iconColor, iconSprite, backgroundImageColor, !(isWarning | isFromDeposit));
			this.IsWarningBillboard = isWarning;
			this.EnableWarningIcon = this.IsWarningBillboard;
		}

		public void InvokeEventRefreshBillboardTooltip() => this.EventRefreshBillboardTooltip?.Invoke();

		/// <summary>
		/// Only flags the change; the next Refresh applies the warning colors and icon.
		/// </summary>
		public void SetIsWarning(bool isWarning)
		{
			if (this.IsWarningBillboard == isWarning)
				return;
			this.IsWarningBillboard = isWarning;
			this.IsDirty = true;
		}
	}
}
