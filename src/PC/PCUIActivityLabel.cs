/*
 * Shows one of two serialized objects: the active-cluster one when SwitchActivity gets true, the
 * inactive one otherwise.
 */
using UnityEngine;


namespace PC
{
	public class PCUIActivityLabel : MonoBehaviour
	{
		[SerializeField]
		private GameObject ActiveClusterObject;

		[SerializeField]
		private GameObject InactiveClusterObject;

		public void SwitchActivity(bool active)
		{
			ActiveClusterObject.SetActive(active);
			InactiveClusterObject.SetActive(!active);
		}
	}
}
