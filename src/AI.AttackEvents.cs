/*
 * Decides how the AI plays attack-related event cards and picks grids for some card effects.
 * CheckForAttackBasedEvents goes through the allowed event cards in hand and acts on three named
 * events. Friendly Fire and Boundary Confusion pick a random valid target and pass both cards to
 * the scene's AttackSetupManager, which then recounts attack and defender numbers. Panzer Scare
 * needs no target. The other methods answer single questions: whether to move a card to a grid,
 * whether to play Mass Surrender against a defender list, and which neighbouring grid to pick for
 * a fuel depot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public partial class AI : MonoBehaviour
{

    public void CheckForAttackBasedEvents()
    {
        List<object> allowedEventCardsInHand = GetAllowedEventCardsInHand();
        if (allowedEventCardsInHand != null)
        {
            // Each list element is cast to Card, so a non-Card entry would throw
            // InvalidCastException.
            foreach (Card card in allowedEventCardsInHand)
            {
                string name = card.eventData.name;
                if (name != null)
                {
                    if (name == "Friendly Fire")
                    {
                        if (card.validCards != null && card.validCards.Count > 0)
                        {
                            // Random.Range with ints excludes the maximum, so the index runs from
                            // 0 to Count-1; with 3 valid cards it yields 0, 1 or 2.
                            Card card2 = card.validCards[UnityEngine.Random.Range(0, card.validCards.Count)] as Card;
                            GridPosition gridPos = card.GetGridPos();

                            if (gridPos != null)
                            {
                                // The event card leaves its grid area here; unlike Boundary
                                // Confusion, it is not added to dead cards afterwards.
                                gridPos.RemoveCardFromArea(card);

                                AttackSetupManager asm = FindObjectOfType<AttackSetupManager>();
                                asm.SetCardToFriendlyFire(card2, card, true);
                                // Both totals are refreshed after the target is set, so they
                                // reflect the event's effect.
                                asm.UpdateAttackNumbers();
                                asm.UpdateDefenderNumbers();
                            }
                        }
                    }
                    else if (name == "Boundary Confusion")
                    {
                        if (card.validCards != null && card.validCards.Count > 0)
                        {
                            Card card3 = card.validCards[UnityEngine.Random.Range(0, card.validCards.Count)] as Card;
                            GridPosition gridPos2 = card.GetGridPos();
                            if (gridPos2 != null)
                            {
                                gridPos2.RemoveCardFromArea(card);
                                // The played Boundary Confusion card goes to the dead pile before
                                // the manager applies it to the target.
                                gameGridManager.deadCards.AddCardToArea(card);

                                AttackSetupManager asm = FindObjectOfType<AttackSetupManager>();
                                asm.SetCardToBoundaryConfusion(card3, card);
                                asm.UpdateAttackNumbers();
                                asm.UpdateDefenderNumbers();
                            }
                        }
                    }
                    else if (name == "Panzer Scare!")
                    {
                        // Panzer Scare has no target selection; the card runs its own effect once
                        // removed from its grid.
                        GridPosition gridPos3 = card.GetGridPos();
                        if (gridPos3 != null)
                        {
                            gridPos3.RemoveCardFromArea(card);
                            card.StartPanzerScare();
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Returns true when the new grid holds more friendly units than the card's current grid
    /// </summary>
    public bool ShouldMoveTrulyFamous(Card trulyFamousCard, Nuts_GridPosition newGridPosition)
    {
        // A missing card or destination never triggers a move.
        if (trulyFamousCard == null || newGridPosition == null)
        {
            return false;
        }

        Nuts_GridPosition myGrid = trulyFamousCard.GetNutsGrid();
        if (myGrid == null)
        {
            // A card that is not on any grid is always moved, whatever the counts.
            return true;
        }

        // The comparison is strict, so ties keep the card in place: 3 friendly units against 3
        // returns false.
        return newGridPosition.GetFriendlyUnitCount(true) > myGrid.GetFriendlyUnitCount(true);

    }




    /// <summary>
    /// Pairs a total with the list of cards that make it up; neither struct is used in this file.
    /// </summary>
    public struct PotentialTotalWithCards
    {
        public int total;
        public List<object> cards;

        public PotentialTotalWithCards(int in_total, List<object> in_cards)
        {
            total = in_total;
            cards = in_cards;
        }
    }

    public struct PlacementEvaluation
    {
        public Card card;
        public double score;
        public Nuts_GridPosition grid;
        public PlacementEvaluation(Card in_cardTryingToPlace, double in_score, Nuts_GridPosition in_grid)
        {
            card = in_cardTryingToPlace;
            score = in_score;
            grid = in_grid;
        }



    }


    public bool CheckForAndPossiblyPlayMassSurrender(List<object> defenderCardList)
    {
        // Only the non-allied AI considers Mass Surrender.
        if (isAllied)
        {
            return false;
        }

        if (defenderCardList == null || defenderCardList.Count == 0)
        {
            return false;
        }

        List<object> allowedEventCardsInHand = GetAllowedEventCardsInHand();

        if (allowedEventCardsInHand == null || allowedEventCardsInHand.Count == 0)
        {
            return false;
        }



        Card memc = null;
        // The first Mass Surrender card in hand is used; any others are ignored.
        foreach (Card card in allowedEventCardsInHand)
        {
            if (card.eventData.name == "Mass Surrender")
            {
                memc = card;
                break;
            }

        }
        if (memc == null)
        {
            return false;
        }


        List<object> fullDekedCards = new List<object>();
        foreach (Card card in defenderCardList)
        {
            // Only defenders outside city, town and village terrain are eligible; if every
            // defender is in one of those, nothing is played.
            if (card.terrainType != TerrainModifier.TerritoryType.CITY && card.terrainType != TerrainModifier.TerritoryType.TOWN && card.terrainType != TerrainModifier.TerritoryType.VILLAGE)
            {
                fullDekedCards.Add(card);
            }
        }

        if (fullDekedCards.Count == 0)
        {
            return false;
        }


        Card selectedCard = fullDekedCards[UnityEngine.Random.Range(0, fullDekedCards.Count)] as Card;
        // The event targets one eligible defender chosen at random, and true reports that the card
        // was played.
        memc.EventCardSelection(selectedCard);
        return true;

    }



    public Nuts_GridPosition GetFuelDepotSelection(Nuts_GridPosition chosenPosition)
    {
        if (chosenPosition == null)
        {
            return null;
        }
        Dictionary<Nuts_GridPosition, int> gridsAndStackCounts = new Dictionary<Nuts_GridPosition, int>();
        // Up to four neighbours are gathered, and GridIsValid filters out missing or invalid ones.
        if (Nuts_GridPosition.GridIsValid(chosenPosition.gridAbove))
        {
            gridsAndStackCounts.Add(chosenPosition.gridAbove, chosenPosition.gridAbove.GetFriendlyUnitCount(false));
        }

        if (Nuts_GridPosition.GridIsValid(chosenPosition.gridBelow))
        {
            gridsAndStackCounts.Add(chosenPosition.gridBelow, chosenPosition.gridBelow.GetFriendlyUnitCount(false));
        }

        if (Nuts_GridPosition.GridIsValid(chosenPosition.gridRight))
        {
            gridsAndStackCounts.Add(chosenPosition.gridRight, chosenPosition.gridRight.GetFriendlyUnitCount(false));
        }

        if (Nuts_GridPosition.GridIsValid(chosenPosition.gridLeft))
        {
            gridsAndStackCounts.Add(chosenPosition.gridLeft, chosenPosition.gridLeft.GetFriendlyUnitCount(false));
        }
        // LINQ orderby is a stable sort, so ties keep insertion order (above, below, right, left):
        // if above and right both count 2, above is returned.
        IEnumerable<KeyValuePair<Nuts_GridPosition, int>> sorted = from key in gridsAndStackCounts orderby key.Value descending select key;

        // The loop returns the first, highest-count entry; with no valid neighbours it never runs
        // and null is returned.
        foreach (KeyValuePair<Nuts_GridPosition, int> gridAndCount in sorted)
        {
            return gridAndCount.Key;
        }
        return null;
    }
}
