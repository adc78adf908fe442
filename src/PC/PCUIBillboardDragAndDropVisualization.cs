/*
 * Shows a floating copy of a billboard's icon and label that follows the cursor while that
 * billboard is dragged. LinkToBillboard binds one billboard, copies its look, and subscribes to
 * its four drag events, which show, move and hide the copy. OnDrag records the ground point under
 * the cursor, and LateUpdate projects that point back to the screen every frame so the copy stays
 * over the same ground spot when the camera moves. LateUpdate also rescales the copy by camera
 * distance. Show can lock the copy visible so that later hide requests are ignored.
 */
using TMPro;
using PC.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using PC.TerrainGrid;

namespace PC
{
	public class PCUIBillboardDragAndDropVisualization : MonoBehaviour
	{
		[Inject] private PCTerrainGridSelectionController GridSelectionController = null;

		[SerializeField] private GameObject DragAndDropVisualization = null;
		[SerializeField] private Image DragAndDropImage = null;
		[SerializeField] private TextMeshProUGUI DragAndDropLabel = null;

		[Inject] public PCBillboardDefaultsAsset BillboardDefaults = null;

		private PCUIBillboard LinkedBillboard = null;
		private float DefaultScale = 0;
		private float DistanceScale = 0;
		/// <summary>
		/// While true, Show ignores hide requests but still honours show requests. Only a Show call
		/// with a non-null hideLock changes it.
		/// </summary>
		private bool HideLock = false;
		/// <summary>
		/// The ground point under the cursor. It is null until the first OnDrag after linking, and
		/// LateUpdate does nothing while it is null.
		/// </summary>
		private Vector3? WorldPosition = null;

		private void Awake()
		{
			Show( false );
		}
		
		public void LinkToBillboard( PCUIBillboard billboard, bool show = true )
		{
			// Unsubscribes from the previous billboard first, so its drag events stop driving this
			// copy and relinking the same billboard does not add its handlers twice.
			RemoveCallbacks( );
			
			LinkedBillboard = billboard;
			GridSelectionController.ActiveDraggingBillboard = LinkedBillboard;
			AddCallbacks( );

			// Text, colour, sprite and active state are copied only once here. Positions and label
			// size are copied again in every LateUpdate.
			DragAndDropLabel.color = LinkedBillboard.Label.color;
			DragAndDropLabel.SetText( LinkedBillboard.Label.text );
			DragAndDropImage.sprite = LinkedBillboard.Icon.sprite;
			DragAndDropLabel.gameObject.TrySetActive( LinkedBillboard.Label.gameObject.activeSelf );
			DragAndDropImage.gameObject.TrySetActive( LinkedBillboard.Icon.gameObject.activeSelf );
			WorldPosition = null;

			DragAndDropVisualization.transform.localScale = billboard.transform.localScale;

			if ( show )
			{
				Show( true );
			}
		}

		public void LateUpdate( )
		{
			if ( !LinkedBillboard || WorldPosition == null )
			{
				return;
			}

			RefreshPosition( GridSelectionController.Get_Main_RTS_Camera.GetThisCamera.WorldToScreenPoint( WorldPosition.Value ) );
			
			UpdateDistanceToCamera( );
			// For example, a handler DefaultScale of 1 and a DistanceScale of 0.5 give a scale of
			// (0.5, 0.5, 1). Z stays at 1 so the UI depth is not scaled.
			float finalScale = LinkedBillboard.ParentBillboardHandler.DefaultScale * DistanceScale;
			transform.localScale = new Vector3( finalScale, finalScale, 1f );

			if ( DragAndDropImage.gameObject.activeSelf )
			{
				DragAndDropImage.rectTransform.anchoredPosition = LinkedBillboard.Icon.rectTransform.anchoredPosition;
			}
				
			if ( DragAndDropLabel.gameObject.activeSelf )
			{
				DragAndDropLabel.rectTransform.sizeDelta = LinkedBillboard.Label.rectTransform.sizeDelta;
				DragAndDropLabel.rectTransform.anchoredPosition = LinkedBillboard.Label.rectTransform.anchoredPosition;
			}
		}

		private void AddCallbacks( )
		{
			if ( LinkedBillboard != null )
			{
				LinkedBillboard.EventBillboardBeginDrag += OnBeginDrag;
				LinkedBillboard.EventBillboardDrag += OnDrag;
				LinkedBillboard.EventBillboardEndDrag += OnEndDrag;
				LinkedBillboard.EventBillboardCancelDrag += OnCancelDrag;
			}
		}
		
		private void RemoveCallbacks( )
		{
			if ( LinkedBillboard != null )
			{
				LinkedBillboard.EventBillboardBeginDrag -= OnBeginDrag;
				LinkedBillboard.EventBillboardDrag -= OnDrag;
				LinkedBillboard.EventBillboardEndDrag -= OnEndDrag;
				LinkedBillboard.EventBillboardCancelDrag -= OnCancelDrag;
			}
		}

		public void OnBeginDrag( )
		{
			Show( true );
		}

		public void OnDrag( )
		{
			// Sets the copy straight to the mouse position for this frame. The stored ground point
			// then takes over in LateUpdate.
			WorldPosition = GridSelectionController.Get_Main_RTS_Camera.CursorGroundPos( );
			RefreshPosition( Input.mousePosition );
		}

		private void RefreshPosition( Vector3 screenPosition )
		{
			// Unity's null check. With no image or no canvas there is no rect to convert into, so
			// the position stays as it was.
			if ( !DragAndDropImage || !DragAndDropImage.canvas )
			{
				return;
			}

			Vector2 relativePosition;
			// Converts the screen point into the canvas's local space through the canvas camera,
			// then back to world space, so the same steps work for overlay and camera canvases.
			RectTransformUtility.ScreenPointToLocalPointInRectangle( DragAndDropImage.canvas.transform as RectTransform, screenPosition,
				DragAndDropImage.canvas.worldCamera, out relativePosition );
			
			DragAndDropVisualization.transform.position = DragAndDropImage.canvas.transform.TransformPoint( relativePosition );
		}

		public void OnEndDrag( )
		{
			Show( false );
		}
		
		public void OnCancelDrag( )
		{
			Show( false );
		}

		/// <summary>
		/// Example: Show(true, true) shows and locks, so a following OnEndDrag has no effect.
		/// Show(false, false) unlocks and hides.
		/// </summary>
		public void Show( bool value, bool? hideLock = null )
		{
			if ( hideLock != null )
			{
				HideLock = hideLock.Value;
			}

			if ( HideLock && !value )
			{
				return;
			}

			DragAndDropVisualization.SetActive( value );
		}
		
		private void UpdateDistanceToCamera( )
		{
			// Only reached from LateUpdate after the null check, so WorldPosition.Value has a
			// value here.
			float distanceToCamera = ( WorldPosition.Value - GridSelectionController.Get_Main_RTS_Camera.LastPosition ).magnitude;

			DistanceScale = PCUIBillboardHandler.GetDistanceScale( distanceToCamera, BillboardDefaults, GridSelectionController.TerrainGridManager.LegacyWorldRescaler );
		}
	}
}
