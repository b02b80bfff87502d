using UnityEngine;
using System.Collections;

/// <summary>
/// Drag & drop item -- put on a box collider and it will become draggable with the mouse.
/// </summary>

public class DragDropCard : UIDragDropItem
{
	public Card card;
	
	/// <summary>
	/// Falls back to a Card on the same object when none is assigned; the drag handlers call card
	/// without a null check.
	/// </summary>
	protected override void Start(){	
	
		if (card == null)
		{
			card = this.gameObject.GetComponent<Card>();
			if(card == null)
			{
			}
		}
		base.Start();
	}
	
	//-------------------------------------------------------------------
	
	/// <summary>
	/// Notification sent when the drag operation begins.
	/// </summary>
	protected override void OnDragDropStart()
	{
		if (enabled)
		{
			card.OnDragDropStart();
			base.OnDragDropStart();
			StartCoroutine(EnablePopCollider());
		}
	}
	
	/// <summary>
	/// Waits two end-of-frame points after the drag starts before turning on the population
	/// collider.
	/// </summary>
	System.Collections.IEnumerator EnablePopCollider(){

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		CardListManager cardListManager = FindObjectOfType<CardListManager>();		
		if(cardListManager != null)
		{
			cardListManager.populationCollider.SetActive( true );
		}
		
	}
	
	//-------------------------------------------------------------------
	
	/// <summary>
	/// Notification sent every frame when there is a drag happening.
	/// </summary>
	protected override void OnDragDropMove(Vector2 delta)
	{
		if (enabled)
		{
			card.OnDragDropMove(delta);
		}
	}
	
	//-------------------------------------------------------------------

	/// <summary>
	/// Notification sent when the drag event has ended.
	/// </summary>
	protected override void OnDragDropRelease(GameObject surface)
	{
		if (enabled)
		{

			// The card is told about the release before the base class reparents it, then finished
			// once the drop is done.
			card.OnDragDropRelease(surface, mParent);
			base.OnDragDropRelease(surface);	
			card.OnDragDropFinished();
		}
		// Stops a pending EnablePopCollider when the drag ends before it has run.
		StopAllCoroutines();
	}	
}
