/*
 * Sets up a feedback billboard that keeps its raw colors, is marked Updatable and disposes itself
 * once OnLateUpdate's counter passes 4.
 */
using System;
using UnityEngine;

namespace PC.WorldView
{
	[Serializable]
	public class PCFeedbackBillboardData : PCBillboardData
	{
		public void Initialize(Transform transformToFollow, Color labelColor, string labelString, Color iconColor, Sprite iconSprite, Color backgroundImageColor)
		{
			this.BillboardType = EBillboardType.Feedback;
			this.BaseInitialize(transformToFollow, labelColor, labelString, iconColor, iconSprite, backgroundImageColor, false);
			this.AutoDestroyAfterTime = 4f;
			this.Updatable = true;
		}
	}
}
