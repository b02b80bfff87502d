/*
 * Drives a deploy-selection panel for one grid position. A Show method opens the panel, clears the
 * selection and records which side is choosing. CardSelected and CardDeSelected then keep the
 * selected list in step with card clicks and refresh the instruction text and confirm button.
 * Cards of the other side are ignored. The Allied path clears before each add, so it keeps at most
 * one card, while the Axis path accumulates any number. Confirm and Back both just hide the panel
 * and do not read the selection here.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectionGrid : MonoBehaviour {	
	bool isAllied;
	Nuts_GridPosition grid;
	public UILabel titleLabel;
	public UILabel instructionLabel;
	
	public UIButton backButton;
	public UIButton confirmButton;
	
	/// <summary>
	/// Holds Card objects typed as object; only CardSelected adds to it and only CardDeSelected
	/// removes single entries.
	/// </summary>
	List<object> selected = new List<object>();
	
	public void ShowAxisDeploy(Nuts_GridPosition nutsGrid)
	{
		gameObject.SetActive(true);
		selected.Clear();
		grid = nutsGrid;
		isAllied = false;
		titleLabel.text = "Choose units to deploy to "+nutsGrid.name;
		UpdateAxisDeployInstructions();
		backButton.enabled = true;
		confirmButton.isEnabled = false;
	}
	public void ShowAlliedDeploy(Nuts_GridPosition nutsGrid)
	{
		gameObject.SetActive(true);
		selected.Clear();
		grid = nutsGrid;
		isAllied = true;
		titleLabel.text = "Choose unit to deploy to "+nutsGrid.name;
		UpdateAlliedDeployInstructions();
		backButton.enabled = true;
		confirmButton.isEnabled = false;
	}
	public void UpdateAlliedDeployInstructions()
	{
		// With one card the label names it and confirm is enabled; if that entry is not a Card,
		// the text and button keep their previous state.
		if(selected.Count == 0)
		{
			instructionLabel.text = string.Empty;
			confirmButton.isEnabled = false;
		}
		else if(selected.Count == 1)
		{
			Card card = selected[0] as Card;
			if(card != null)
			{
				instructionLabel.text = "Deploy "+card.data.name+" to "+grid.name;
				confirmButton.isEnabled = true;
			}
		}
	}
	public void UpdateAxisDeployInstructions()
	{
		if(selected.Count == 0)
		{
			instructionLabel.text = string.Empty;
			confirmButton.isEnabled = false;
		}
		else
		{
			// For example, three selected cards give "Deploy these 3 units to " followed by the
			// grid name.
			instructionLabel.text = "Deploy these "+selected.Count+" units to "+grid.name;
			confirmButton.isEnabled = true;
		}
	}
	
	public void CardSelected(Card card)
	{
		// A card whose side differs from the panel's current side falls through both branches and
		// changes nothing.
		if(card.data.isAllied && isAllied)
		{
			selected.Clear();
			selected.Add(card);
			UpdateAlliedDeployInstructions();
		}
		else
		if(!card.data.isAllied && !isAllied)
		{
			selected.Add(card);
			UpdateAxisDeployInstructions();
		}
	}
	public void CardDeSelected(Card card)
	{
		if(card.data.isAllied && isAllied)
		{
			selected.Remove(card);
			UpdateAlliedDeployInstructions();
		}
		else
		if(!card.data.isAllied && !isAllied)
		{
			selected.Remove(card);
			UpdateAxisDeployInstructions();
		}
	}
	
	public void ConfirmButtonPressed()
	{
		gameObject.SetActive(false);
	}
	public void BackButtonPressed()
	{
		gameObject.SetActive(false);
	}
}
