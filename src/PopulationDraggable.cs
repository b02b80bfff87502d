/*
 * Highlights a drop zone while something is dragged over it and restores the normal colours when
 * the drag leaves. Both bars are optional, but populationLabel is not null-checked, so it must be
 * assigned.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopulationDraggable : MonoBehaviour {

	public UISprite topBar;
	public UISprite bottomBar;
	public UILabel populationLabel;
	public Color normalColor = Color.white;
	public Color highlightedColor = Color.yellow;
	public Color normalPopSpriteColor = Color.white;
	public Color normalPopLabelColor = Color.white;
	public Color highlightedPopSpriteColor = Color.yellow;
	public Color highlightedPopLabelColor = Color.yellow;
	/// <summary>
	/// Every sprite in this list is recoloured on both drag over and drag out.
	/// </summary>
	public List<UISprite> populationSprites = new List<UISprite>();
	
	public void OnDragOver(GameObject draggedObject)
	{
		if (topBar != null)
		{
			topBar.color = highlightedColor;
		}
		
		if (bottomBar != null)
		{
			bottomBar.color = highlightedColor;	
		}
		
		foreach (var item in populationSprites)
		{
			item.color = highlightedPopSpriteColor;
		}
		
		populationLabel.color = highlightedPopLabelColor;
	}
	
	/// <summary>
	/// Reverses OnDragOver using the normal colours.
	/// </summary>
	public void OnDragOut(GameObject draggedObject)
	{
		if (topBar != null)
		{
			topBar.color = normalColor;
		}
		
		if (bottomBar != null)
		{
			bottomBar.color = normalColor;	
		}
		
		foreach (var item in populationSprites)
		{
			item.color = normalPopSpriteColor;
		}
		
		populationLabel.color = normalPopLabelColor;
	}
}
