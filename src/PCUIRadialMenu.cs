/*
 * Builds a circular menu from equal wedge pieces made by an injected factory. CreateRadialMenu
 * clears the old pieces, creates the requested number and redraws. RedrawRadialMenu gives each
 * piece 360/count degrees and has it draw and rotate itself by its index. It then re-anchors the
 * piece at the centre with its current size and moves its pivot without moving it.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;


public class PCUIRadialMenu : MonoBehaviour
{
	[SerializeField]
	public PCUIRadialMenuPiece RadialPiecePrefab;
	
	[SerializeField]
	private RectTransform ContainerTransform;

	[SerializeField]
	[Range(-1f, 1f)]
	private float SeparatorDistance =  0.05f;

	[SerializeField]
	private List<PCUIRadialMenuPiece> RadialMenuPieces;

	[Inject]
	protected GenericMonoFactory MenuFactory;
	

	public void CreateRadialMenu(int piecesCount = 10)
	{
		Clear();
		
		for (var i = 0; i < piecesCount; i++)
		{
			InstantiatePiece().gameObject.name = "piece" + i;
		}

		RedrawRadialMenu();
	}

	
	public void RedrawRadialMenu()
	{
		var count = RadialMenuPieces.Count;
		// Example: 8 pieces give 45 degrees each. With no pieces the loop below does not run.
		var angleCover = (360f / count);

		for (var i = 0; i < count; i++)
		{
			var menuPieceRt = RadialMenuPieces[i].GetComponent<RectTransform>();
			// The piece first stretches across the full width of the parent's upper half with zero
			// offsets; that rect is the size kept when it is re-anchored.
			menuPieceRt.anchorMin = new Vector2(0f, 0.5f);
			menuPieceRt.anchorMax = new Vector2(1f, 1f);
			menuPieceRt.offsetMin = new Vector2(0f, 0f);
			menuPieceRt.offsetMax = new Vector2(0f, 0f);
			
			RadialMenuPieces[i].RedrawPiece(angleCover, SeparatorDistance, i);
			
			PreparePieceForInGameInteractions(menuPieceRt);
			
			// RedrawPiece leaves the pivot at (0.5, 0); SetNewPivot moves it while adjusting the
			// position, so the piece stays where it was drawn.
			RadialMenuPieces[i].SetNewPivot(.5f, .3f);
		}
	}


	public PCUIRadialMenuPiece InstantiatePiece()
	{
		PCUIRadialMenuPiece newPiece = null;
		if (!newPiece)
		{
			// Pieces go under ContainerTransform, or under this object when it is unset.
			newPiece = MenuFactory.Create(RadialPiecePrefab, ContainerTransform ? ContainerTransform.transform : transform);
		}
		
		RadialMenuPieces.Add(newPiece);

		return newPiece;
	}


	private void PreparePieceForInGameInteractions(RectTransform menuPieceRt)
	{
		var rect = menuPieceRt.rect;
		var width = rect.width;
		var height = rect.height;
            
		// With equal anchors, sizeDelta is the rect size, so the size measured under the stretched
		// anchors is kept after centring.
		menuPieceRt.anchorMin = new Vector2(.5f, .5f);
		menuPieceRt.anchorMax = new Vector2(.5f, .5f);
		menuPieceRt.localPosition = Vector2.zero;
		menuPieceRt.sizeDelta = new Vector2(width, height);
	}	
	

	/// <summary>
	/// This destroys the direct children of the piece parent (ContainerTransform when set, else this object),
	/// and it destroys them immediately so they are gone before new pieces are created.
	/// </summary>
	public virtual void Clear()
	{
		RadialMenuPieces.Clear();
		var menuPieces = new List<Transform>();
		var pieceParent = ContainerTransform ? ContainerTransform.transform : transform;
		foreach (Transform menuPieceTransform in pieceParent)
		{
			// Excludes this object itself, which is a child of pieceParent when ContainerTransform
			// is its parent.
			if (menuPieceTransform != transform)
			{
				menuPieces.Add(menuPieceTransform);
			}
		}
		
		menuPieces.ForEach(t => DestroyImmediate(t.gameObject));
	}
}
