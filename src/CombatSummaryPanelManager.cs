using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script for the combat summary panel. This is the panel that lists
/// off the units that will shoot back during an Assault type attack,
/// or the battle by battle outcome including first round losses.
/// </summary>
public class CombatSummaryPanelManager : MonoBehaviour {
	public UITable defenderListObject;	//	the one on the left
	public UITable attackerListObject; // the one on the right
    public UITable originalTable;          //      the place cards come OUT of.
	
	/// <summary>
	/// Null means none of these cards are parented to the panel. While non-null, setup skips the
	/// reparenting and keeps the cards already shown. Close resets both to null.
	/// </summary>
	List<object> defenderCards;
	List<object> attackerCards;

	//any string objects we create get put in here so we can clea nthem up later.
	List<GameObject> createdStringObjects = new List<GameObject>();

    public GameObject defenderLabelPrefab;

    /// <summary>
    /// activeSelf ignores parents, so this stays true while an inactive parent hides the panel.
    /// </summary>
    public bool isVisible {
        get {
            return gameObject.activeSelf;
        }
    }

	/// <summary>
    /// Sets up the combat summary with all the cards involved in the battle
    /// and any strings returned.
    /// </summary>
    /// <param name="validDefenderCards"></param>
    /// <param name="validDefenderStrings"></param>
    /// <param name="validAttackerCards"></param>
    /// <param name="validAttackerStrings"></param>
    /// <param name="playerIsAttacker"></param>
    /// <param name="attackType"></param>
	public void SetupCombatSummaryPanel(List<object> validDefenderCards, List<string> validDefenderStrings, List<object> validAttackerCards, List<string> validAttackerStrings, bool playerIsAttacker, AttackSetupManager.Type attackType )
	{
		gameObject.SetActive(true);

		//clean up last time's labels
		for(int i = createdStringObjects.Count - 1; i >= 0; i--)
		{
			Destroy(createdStringObjects[i]);
		}
        
        if(defenderCards == null)
        {
            //parent defender cards to defenderCards table
            defenderCards = validDefenderCards;
            foreach(object o in validDefenderCards)
            {
			    Card card = o as Card;
			    if (card != null)
			    {
				    card.Refresh();
				    card.unavaliableOverlay.enabled = false;
	
			    	card.gameObject.SetActive(true);
			    	card.gameObject.transform.parent = defenderListObject.gameObject.transform;
			    	// MarkParentAsChanged lets the card's widgets pick up the panel of their new
			    	// parent.
			    	NGUITools.MarkParentAsChanged(card.gameObject);
			    }
            }
        }

        //parent defender strings to defenderListObject table
		var frame = NGUITools.FindInParents<UIPanel>(defenderListObject.gameObject);
		
		foreach(string s in validDefenderStrings)
		{
			var go = NGUITools.AddChild(defenderListObject.gameObject, defenderLabelPrefab);
			createdStringObjects.Add(go);
            var goLabel = go.GetComponent<UILabel>();
            if(goLabel != null)
            {
				// Labels span the panel width less 8 units, e.g. 292 in a 300-wide panel.
				goLabel.width = Mathf.FloorToInt( frame.width - 8);
				goLabel.text = s;
            }
		}

		// Labels sort ahead of cards in this table.
		defenderListObject.onCustomSort = CustomListSort;

		defenderListObject.repositionNow = true;
        
		//we repeat the spiel above for the attacker fodder
		var frame2 = NGUITools.FindInParents<UIPanel>(attackerListObject.gameObject);
        
        if(attackerCards == null)
        {
            // When the player bombards, attackerCards stays null, so Close leaves those attacker
            // cards where they are.
            if(!(!FindObjectOfType<AttackSetupManager>().isFullAssault && playerIsAttacker)) //only run if it is under assault or the attacker is the defender
            {
                attackerCards = validAttackerCards;
                foreach(object o in validAttackerCards)
                {
					Card card = o as Card;
					if (card != null)
					{
						card.Refresh();
						card.unavaliableOverlay.enabled = false;

						card.gameObject.SetActive(true);
						card.gameObject.transform.parent = attackerListObject.gameObject.transform;
						NGUITools.MarkParentAsChanged(card.gameObject);
					}
		}
            }
        }

		foreach(string s in validAttackerStrings)
		{
			var go = NGUITools.AddChild(attackerListObject.gameObject, defenderLabelPrefab);
			createdStringObjects.Add(go);
            var goLabel = go.GetComponent<UILabel>();
            if(goLabel != null)
			{
				goLabel.width = Mathf.FloorToInt(frame2.width - 8);
				goLabel.text = s;
				// Right-aligned so the text sits in the right-hand attacker column.
				goLabel.alignment = NGUIText.Alignment.Right;
			}
		}

		attackerListObject.onCustomSort = CustomListSort;
		
		attackerListObject.repositionNow = true;
	}

    /// <summary>
    /// Closes the combat summary panel, returning all cards that are temporarily
    /// parented to it back to their original parent.
    /// </summary>
	public void CloseCombatSummary()
	{
		// Cards go back to originalTable hidden, and the created labels are destroyed.
		gameObject.SetActive(false);
		
		if (defenderCards != null)
		{
			foreach (object o in defenderCards)
			{
				Card card = o as Card;
				if (card != null)
				{
					card.Refresh();
					card.gameObject.SetActive(false);
					
					//reset cards back to be being draggable to a row and back to the cardTable parent
					card.gameObject.transform.parent = originalTable.gameObject.transform;
					NGUITools.MarkParentAsChanged(card.gameObject);
				}
	}
		}

		if (attackerCards != null)
		{
			foreach(object o in attackerCards)
			{
				Card card = o as Card;
				if (card != null)
				{
					card.Refresh();
					card.gameObject.SetActive(false);
					
					//reset cards back to be being draggable to a row and back to the cardTable parent
					card.gameObject.transform.parent = originalTable.gameObject.transform;
					NGUITools.MarkParentAsChanged(card.gameObject);
				}
	}
		}

		//clean up our strings
		for(int i = createdStringObjects.Count - 1; i >= 0; i--)
		{
			Destroy(createdStringObjects[i]);
		}
		createdStringObjects.Clear();

		// The original table needs a new layout for the cards just moved back into it.
		originalTable.repositionNow = true;

		defenderCards = null;//	and clean up our lists
		attackerCards = null;
	}

	/// <summary>
	/// Comparer for UITable: any child with a UILabel comes before any child without one. Within
	/// each group it returns 0 and sets no order.
	/// </summary>
	public static int CustomListSort(Transform a, Transform b)
	{
		UILabel aLabel = a.GetComponent<UILabel>();
		UILabel bLabel = b.GetComponent<UILabel>();
		
		if (aLabel != null && bLabel != null)
		{
			return 0;
		}
		else if (aLabel != null)
		{
			return -1;
		}
		else if (bLabel != null)
		{
			return 1;
		}
        else {
            return 0;
        }
	}
}
