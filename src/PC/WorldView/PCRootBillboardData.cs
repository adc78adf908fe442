/*
 * Root billboard data, adding a rotator color, three filler colors with values and change
 * callbacks, a filler function and a bottom label. Initialize stores the callbacks and
 * OuterFillerFunc without invoking them. Refresh on the base class later writes the brightened
 * primary into either the rotator or the outer filler color and compares BottomLabel.
 */
using System;
using UnityEngine;

namespace PC.WorldView
{
	[Serializable]
	public class PCRootBillboardData : PCBillboardData
	{
		public bool UpdateOuterLine = true;

		public Action<string> LabelStringChangeActionRef;

		public Color RotatorImageColor = Color.green;

		public Color OuterFillerColor = Color.white;

		public float OuterFillerValue;

		public Action<float> OuterFillerChangeActionRef;

		public Color InnerFillerColor = Color.red;

		public float InnerFillerValue;

		public Action<float> InnerFillerChangeActionRef;

		public Color SecondaryInnerFillerColor = Color.red;

		public float SecondaryInnerFillerValue = 0.5f;

		public Action<float> SecondaryInnerFillerChangeActionRef;

		public Func<float> OuterFillerFunc;

		public string BottomLabel;

		public void Initialize(
		  Transform transformToFollow,
		  Color labelColor,
		  string labelString,
		  Action<string> labelStringChangeActionRef,
		  Color iconColor,
		  Sprite iconSprite,
		  string bottomLabel,
		  Color backgroundImageColor,
		  Color rotatorImageColor,
		  Color outerFillerColor,
		  float outerFillerValue,
		  Action<float> outerFillerChangeActionRef,
		  Color innerFillerColor,
		  float innerFillerValue,
		  Action<float> innerFillerChangeActionRef,
		  Color secondaryInnerFillerColor,
		  float secondaryInnerFillerValue,
		  Action<float> secondaryInnerFillerChangeActionRef)
		{
			this.UpdateOuterLine = true;
			// Set before BaseInitialize so that the label and icon colors get the Root brightening
			// in FixColor.
			this.BillboardType = EBillboardType.Root;
			this.BaseInitialize(transformToFollow, labelColor, labelString, iconColor, iconSprite, backgroundImageColor);
			this.LabelStringChangeActionRef = labelStringChangeActionRef;
			// The rotator and each filler color go through the same Root rule, so a dark input
			// such as black is stored as (0.4,0.4,0.4).
			this.RotatorImageColor = this.FixColor(this.BillboardType, rotatorImageColor);
			this.OuterFillerColor = this.FixColor(this.BillboardType, outerFillerColor);
			this.OuterFillerValue = outerFillerValue;
			this.OuterFillerChangeActionRef = outerFillerChangeActionRef;
			this.InnerFillerColor = this.FixColor(this.BillboardType, innerFillerColor);
			this.InnerFillerValue = innerFillerValue;
			this.InnerFillerChangeActionRef = innerFillerChangeActionRef;
			this.SecondaryInnerFillerColor = this.FixColor(this.BillboardType, secondaryInnerFillerColor);
			this.SecondaryInnerFillerValue = secondaryInnerFillerValue;
			this.SecondaryInnerFillerChangeActionRef = secondaryInnerFillerChangeActionRef;
			this.BottomLabel = bottomLabel;
		}
	}
}
