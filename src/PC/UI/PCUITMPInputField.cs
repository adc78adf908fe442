/*
 * TextMeshPro input field that also raises inspector-assigned events when the pointer enters or
 * leaves it. Each event fires after the base class has handled the pointer event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace PC.UI
{
	public class PCUITMPInputField : TMP_InputField
	{
		[SerializeField]
		private UnityEvent EventPointerEnter;

		[SerializeField]
		private UnityEvent EventPointerExit;

		public override void OnPointerEnter(PointerEventData pointerEventData)
		{
			base.OnPointerEnter(pointerEventData);
			EventPointerEnter?.Invoke();
		}

		public override void OnPointerExit(PointerEventData pointerEventData)
		{
			base.OnPointerExit(pointerEventData);
			EventPointerExit?.Invoke();
		}
	}
}
