/*
 * Serialized asset of billboard tuning values, created from the Unity Create menu and edited in
 * the inspector. It holds only data and no logic, so how each number is applied depends on the
 * code that reads it.
 */
using PC.WorldView;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PC.UI
{
	[CreateAssetMenu(fileName = "PCBillboard", menuName = "PC/UI/BillboardAsset")]
	public class PCBillboardDefaultsAsset : SerializedScriptableObject
	{
		public PCBillboardLabel BillboardLabelPrefab;

		/// <summary>
		/// Range keeps the inspector slider between 0 and 1, and the header groups the fields below
		/// it.
		/// </summary>
		[Header("3D Flags Scale Up By Distance To Camera")]
		[Range(0f, 1f)]
		public float IncreaseDepositGroupFlagScaleByDistanceToCameraInfluence;

		public float DistanceToCameraMiniIconThreshold = 200f;

		public float DistanceToCameraInformationBillboardThreshold = 350f;

		/// <summary>
		/// Each billboard kind has a base scale and a content scale. Content scales default to 1.5,
		/// except building priority, which defaults to 3.
		/// </summary>
		[Header("Defalut Billboards Sizes")]
		public float LogisticRequestExecutorScale = 1f;

		public float LogisticRequestExecutorContentScale = 1.5f;

		public float BuildingScale = 1f;

		public float BuildingContentScale = 1.5f;

		public float DepositScale = 1f;

		public float DepositContentScale = 1.5f;

		public float DepositGroupScale = 1f;

		public float DepositGroupContentScale = 1.5f;

		public float ExplorationScale = 1f;

		public float ExplorationContentScale = 1.5f;

		public float BuildingPriorityContentScale = 3f;

		[Header("2D Icons Size Reduction By Distance To Camera")]
		public float ReduceScaleBelowDistanceToCameraRange = 1000f;

		/// <summary>
		/// Both values below are limited to 0–1 in the inspector.
		/// </summary>
		[Range(0f, 1f)]
		public float ReduceScaleByDistanceToCameraInfluence = 0.8f;

		[Range(0f, 1f)]
		public float MaxScaleReduction = 0.3f;
	}
}
