/*
 * Runs the selection step of a coordinated assault on one grid. Setup shows the panel, clears
 * earlier picks and highlights neighbours holding attack-ready mechanized units. The player's
 * picks then go through AddLocation and RemoveLocation, which track the selected grids and whether
 * any of them is north. The confirm button shows only when exactly the required number is picked
 * and one of them is north. ConfirmPressed hides the panel, gathers the attacking and defending
 * cards, passes them to CombatAnalysisPanel without visuals and sets up AttackSetupManager.
 */
using UnityEngine;

using System.Collections.Generic;

public class CoordinatedAttackManager : MonoBehaviour
{
    int locations;
    bool allied;
    List<Nuts_GridPosition> selectedGrids = new List<Nuts_GridPosition>();
    public UILabel indicatorLabel;
    public GameObject confirmButton;
    Nuts_GridPosition gridToAttack;
    bool meetsNorthCondition;

    /// <summary>
    /// Every call starts a fresh selection, so picks from an earlier assault don't carry over.
    /// </summary>
    public void Setup(Nuts_GridPosition attackedGrid, int amountOfLocations, bool isAllied)
    {
        gameObject.SetActive(true);
        meetsNorthCondition = false;
        selectedGrids.Clear();
        locations = amountOfLocations;
        allied = isAllied;
        gridToAttack = attackedGrid;
        confirmButton.SetActive(false);
        UpdateIndicatorText();
        HighlightGrids();
    }

    void HighlightGrids()
    {
        GameGridManager gameGridManager = FindObjectOfType<GameGridManager>();
        gameGridManager.ResetHighlights();
        gameGridManager.ResetMovementHighlights();
        // Each of the four neighbours is highlighted only if it is a valid grid holding a card
        // that passes the axis attack filter and is mechanized; the allied flag plays no part in
        // this test.
        if (Nuts_GridPosition.GridIsValid(gridToAttack.gridAbove))
        {
            List<object> validAttackSources = gridToAttack.gridAbove.FindAll(Nuts_GridPosition.AxisThatCanAttack);
            List<object> mechanizedSources = validAttackSources.FindAll(Nuts_GridPosition.FindMechanized);
            if (mechanizedSources != null)
            {
                if (mechanizedSources.Count > 0)
                {
                    gridToAttack.gridAbove.HighlightGrid();
                }
            }
        }
        if (Nuts_GridPosition.GridIsValid(gridToAttack.gridLeft))
        {
            List<object> validAttackSources = gridToAttack.gridLeft.FindAll(Nuts_GridPosition.AxisThatCanAttack);
            List<object> mechanizedSources = validAttackSources.FindAll(Nuts_GridPosition.FindMechanized);
            if (mechanizedSources != null)
            {
                if (mechanizedSources.Count > 0)
                {
                    gridToAttack.gridLeft.HighlightGrid();
                }
            }
        }
        if (Nuts_GridPosition.GridIsValid(gridToAttack.gridBelow))
        {
            List<object> validAttackSources = gridToAttack.gridBelow.FindAll(Nuts_GridPosition.AxisThatCanAttack);
            List<object> mechanizedSources = validAttackSources.FindAll(Nuts_GridPosition.FindMechanized);
            if (mechanizedSources != null)
            {
                if (mechanizedSources.Count > 0)
                {
                    gridToAttack.gridBelow.HighlightGrid();
                }
            }
        }
        if (Nuts_GridPosition.GridIsValid(gridToAttack.gridRight))
        {
            List<object> validAttackSources = gridToAttack.gridRight.FindAll(Nuts_GridPosition.AxisThatCanAttack);
            List<object> mechanizedSources = validAttackSources.FindAll(Nuts_GridPosition.FindMechanized);
            if (mechanizedSources != null)
            {
                if (mechanizedSources.Count > 0)
                {
                    gridToAttack.gridRight.HighlightGrid();
                }
            }
        }
        
    }


    /// <summary>
    /// Returns false without adding once the limit is reached. No duplicate check is made, so one
    /// grid added twice fills two slots. Example with locations 2: a non-north grid gives count 1
    /// and no button; a north grid then gives count 2 with the flag set and shows the button; a
    /// third add returns false.
    /// </summary>
    public bool AddLocation(Nuts_GridPosition gridPosition)
    {
        if (selectedGrids.Count < locations)
        {
            selectedGrids.Add(gridPosition);
            if (gridPosition.IsNorth())
            {
                meetsNorthCondition = true;
            }
            UpdateIndicatorText();
            if (selectedGrids.Count == locations && meetsNorthCondition)
            {
                confirmButton.SetActive(true);
            }
            else
            {
                confirmButton.SetActive(false);
            }
            return true;
        }
        return false;
    }

    public void RemoveLocation(Nuts_GridPosition gridPosition)
    {
        // List.Remove drops only the first match. If the removed grid was north, the flag is
        // rebuilt by scanning the remaining grids, since another north grid may still be selected.
        selectedGrids.Remove(gridPosition);
        if (gridPosition.IsNorth())
        {
            meetsNorthCondition = false;
            foreach (Nuts_GridPosition grid in selectedGrids)
            {
                   if (grid.IsNorth())
                {
                 meetsNorthCondition = true;
                    break;
                }
            }
        }
        UpdateIndicatorText();
        if (selectedGrids.Count == locations && meetsNorthCondition)
        {
            confirmButton.SetActive(true);
        }
        else
        {
            confirmButton.SetActive(false);
        }
    }

    public void ConfirmPressed()//Bring up Analysis Panel and Next Button
    {
        gameObject.SetActive(false);

        List<object> attackingCards = new List<object>();
        // Attackers are taken from the attacking side's cards on each selected grid and then
        // narrowed to those able to attack.
        if (allied)
        {
            foreach (Nuts_GridPosition grid in selectedGrids)
            {
                attackingCards.AddRange(grid.FindAll(Nuts_GridPosition.FindAllied));
            }
        }
        else
        {
            foreach (Nuts_GridPosition grid in selectedGrids)
            {
                attackingCards.AddRange(grid.FindAll(Nuts_GridPosition.FindAxis));
            }
        }
        attackingCards = attackingCards.FindAll(Nuts_GridPosition.CanAttack);
        CombatAnalysisPanel combatAnalysis = FindObjectOfType<CombatAnalysisPanel>();

        // Defenders come from the opposite side on the attacked grid. showVisuals is false and no
        // attacking grid is passed, so only the defence totals are calculated and nothing is
        // placed on screen.
        if (allied)
        {
            combatAnalysis.ShowPanel(false, true, gridToAttack.FindAll(Nuts_GridPosition.FindAxisDefenders), attackingCards, gridToAttack, selectedGrids, gridToAttack.gameObject.transform, null, true);
        }
        else
        {
            combatAnalysis.ShowPanel(false, true, gridToAttack.FindAll(Nuts_GridPosition.FindAlliedDefenders), attackingCards, gridToAttack, selectedGrids, gridToAttack.gameObject.transform, null, false);
        }
        AttackSetupManager attackSetUpManager = FindObjectOfType<AttackSetupManager>();
        // The flags passed to SetupPanel depend only on whether exactly two locations were
        // required.
        if (locations == 2)
        {
            attackSetUpManager.SetupPanel(0, true, true);
        }
        else
        {
            attackSetUpManager.SetupPanel(0, false, false);
        }
    }

    /// <summary>
    /// Rebuilt after every change, so the count shown matches the current selection.
    /// </summary>
    void UpdateIndicatorText()
    {
        indicatorLabel.text = "Select " + locations + " highlighted grids, (including at least one grid from columns D, E or F ) to perform a coordinated assault with\n" + selectedGrids.Count + " currently selected";
    }
}
