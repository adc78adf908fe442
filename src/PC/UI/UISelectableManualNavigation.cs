/*
 * Holds per-direction navigation settings for a Selectable, each of the four directions pairing a
 * navigation mode with a list of target Selectables, as data with no behaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
	[RequireComponent(typeof(Selectable))]
	public class PCUISelectableManualNavigation : MonoBehaviour
	{
		public DirectionNavigationData UpNavigationData;
		public DirectionNavigationData DownNavigationData;
		public DirectionNavigationData LeftNavigationData;
		public DirectionNavigationData RightNavigationData;
	}

	/// <summary>
	/// Serializable lets Unity store and edit each direction's settings inline on the component;
	/// targets start as an empty list, not null.
	/// </summary>
	[Serializable]
	public class DirectionNavigationData
	{
		public ENavigationMode NavigationMode = ENavigationMode.Automatic;
		public List<Selectable> NavigationTargets = new List<Selectable>();
	}
}
