/*
 * Shows the defender's combat totals for a pending attack beside the defending grid. ShowPanel
 * stores the attack's cards and grids. When visuals are on, it picks the side of the defending
 * grid that faces away from the attacker, anchors the button and the analysis widget there with
 * NGUI relative anchors, and enables them. On every call it then runs the TerrainModifier
 * condition check and gets armor, artillery and infantry defence totals from AttackSetupManager,
 * writing them to the labels only when visuals are shown. HidePanel turns the button and panel off
 * again.
 */
using UnityEngine;

using System.Collections.Generic;

public class CombatAnalysisPanel : MonoBehaviour
{
    public GameObject button;
    public UIPanel panel;
    public UILabel armorLabel;
    public UILabel artilleryLabel;
    public UILabel infantryLabel;
    public List<object> defendingCardsList;
    public List<object> attackingCardsList;
    //bool for what nations cardsites the attackers
    public bool isAttackAllied = false;
    public List<Nuts_GridPosition> attackingNutsGrids;
    public Nuts_GridPosition defendingNutsGrid;

    public bool playerIsAttacker = false;
    public UIWidget combatAnalysisWidget;
    public TerrainModifier terrainModifier;
    public AttackSetupManager attackSetupManager;
    public bool attackerContainsFamousGeneral = false;

    /// <summary>
    /// Both start hidden until ShowPanel turns them on.
    /// </summary>
    void Start()
    {
        button.SetActive(false);
        panel.enabled = false;
    }

    /// <summary>
    /// The defendingGrid and attackingGrid transforms are read only when showVisuals is true, so
    /// callers that pass false may pass null for the attacker grid, as the coordinated assault
    /// does.
    /// </summary>
    public void ShowPanel(bool showVisuals, bool isPlayerAttacker, List<object> defenderList, List<object> attackerList, Nuts_GridPosition defenderGridPosition, List<Nuts_GridPosition> attackerGridPositions, Transform defendingGrid, Transform attackingGrid, bool isAttackerAllied)
    {
        isAttackAllied = isAttackerAllied;
        defendingCardsList = defenderList;
        attackingCardsList = attackerList;
        defendingNutsGrid = defenderGridPosition;
        attackingNutsGrids = attackerGridPositions;
        playerIsAttacker = isPlayerAttacker;
        attackerContainsFamousGeneral = false;
        if (showVisuals)
        {
            // The offset runs from attacker to defender. Example: an attacker at (2, 0) and a
            // defender at (5, 1) give (3, 1); since |3| > |1| and 3 > 0, the Right placement is
            // used and the widgets sit past the defender's right edge, away from the attacker.
            // When |x| equals |y|, the vertical branch is taken.
            Vector3 vectorDiff = defendingGrid.position - attackingGrid.position;
            if (Mathf.Abs(vectorDiff.x) > Mathf.Abs(vectorDiff.y))
            {
                //Attacker is on the left or right
                if (vectorDiff.x > 0)
                {
                    SetButtonAnchorsRight(defendingGrid);
                    SetAnalysisRight(defendingGrid);
                }
                else
                {
                    SetButtonAnchorsLeft(defendingGrid);
                    SetAnalysisLeft(defendingGrid);
                }
            }
            else
            {
                //Attacker is above or below
                if (vectorDiff.y > 0)
                {
                    SetButtonAnchorsUp(defendingGrid);
                    SetAnalysisUp(defendingGrid);
                }
                else
                {
                    SetButtonAnchorsDown(defendingGrid);
                    SetAnalysisDown(defendingGrid);
                }
            }
            button.SetActive(true);
            panel.enabled = true;
        }
        //Calculate and Display Defenders Stats
        int artilleryDefense = 0;
        int infantryDefense = 0;
        int armorDefense = 0;
        // The TerrainModifier is looked up on the first call that finds the field empty and is
        // kept after that.
        if (terrainModifier == null)
        {
            terrainModifier = FindObjectOfType<TerrainModifier>();
        }
        // The terrain check runs before the totals are taken and runs even when nothing is shown,
        // so the defence totals are computed on every call.
        terrainModifier.CheckForConditions(null, defendingCardsList, isAttackAllied, defendingNutsGrid);
        attackSetupManager.CalculateTotalDefenderNumbers(defendingCardsList, false, true, true, out artilleryDefense, out infantryDefense, out armorDefense);
        // With visuals off, the labels keep their text from the last attack that was shown.
        if (showVisuals)
        {
            armorLabel.text = armorDefense.ToString();
            artilleryLabel.text = artilleryDefense.ToString();
            infantryLabel.text = infantryDefense.ToString();
        }
    }

    public void HidePanel()
    {
        button.SetActive(false);
        panel.enabled = false;
    }

    /// <summary>
    /// NGUI relative anchors are fractions of the target, where 0 is its left or bottom edge and 1
    /// its right or top. Here the button spans 0.2 to 0.8 across and 0.8 to 1.4 up, a strip over
    /// the defender's top edge. ResetAnchors applies the new targets.
    /// </summary>
    void SetButtonAnchorsUp(Transform anchorTransform)
    {
        UISprite sprite = button.GetComponent<UISprite>();

        sprite.leftAnchor.target = anchorTransform;
        sprite.leftAnchor.relative = 0.2f;
        sprite.leftAnchor.absolute = 0;

        sprite.rightAnchor.target = anchorTransform;
        sprite.rightAnchor.relative = 0.8f;
        sprite.rightAnchor.absolute = 0;

        sprite.topAnchor.target = anchorTransform;
        sprite.topAnchor.relative = 1.4f;
        sprite.topAnchor.absolute = 0;

        sprite.bottomAnchor.target = anchorTransform;
        sprite.bottomAnchor.relative = 0.8f;
        sprite.bottomAnchor.absolute = 0;

        sprite.ResetAnchors();
    }

    /// <summary>
    /// Mirror of the Up placement: the button spans 0.2 to 0.8 across and runs from 0.2 down to
    /// -0.4, straddling the defender's bottom edge.
    /// </summary>
    void SetButtonAnchorsDown(Transform anchorTransform)
    {
        UISprite sprite = button.GetComponent<UISprite>();

        sprite.leftAnchor.target = anchorTransform;
        sprite.leftAnchor.relative = 0.2f;
        sprite.leftAnchor.absolute = 0;

        sprite.rightAnchor.target = anchorTransform;
        sprite.rightAnchor.relative = 0.8f;
        sprite.rightAnchor.absolute = 0;

        sprite.topAnchor.target = anchorTransform;
        sprite.topAnchor.relative = 0.2f;
        sprite.topAnchor.absolute = 0;

        sprite.bottomAnchor.target = anchorTransform;
        sprite.bottomAnchor.relative = -0.4f;
        sprite.bottomAnchor.absolute = 0;

        sprite.ResetAnchors();
    }

    /// <summary>
    /// Horizontal mirror: -0.4 to 0.2 across straddles the left edge, and 0.2 to 0.8 vertically
    /// keeps the button centred on the grid's height.
    /// </summary>
    void SetButtonAnchorsLeft(Transform anchorTransform)
    {
        UISprite sprite = button.GetComponent<UISprite>();

        sprite.leftAnchor.target = anchorTransform;
        sprite.leftAnchor.relative = -0.4f;
        sprite.leftAnchor.absolute = 0;

        sprite.rightAnchor.target = anchorTransform;
        sprite.rightAnchor.relative = 0.2f;
        sprite.rightAnchor.absolute = 0;

        sprite.topAnchor.target = anchorTransform;
        sprite.topAnchor.relative = 0.8f;
        sprite.topAnchor.absolute = 0;

        sprite.bottomAnchor.target = anchorTransform;
        sprite.bottomAnchor.relative = 0.2f;
        sprite.bottomAnchor.absolute = 0;

        sprite.ResetAnchors();
    }

    /// <summary>
    /// The span of 0.8 to 1.4 across straddles the right edge; the vertical extent matches the Left
    /// placement.
    /// </summary>
    void SetButtonAnchorsRight(Transform anchorTransform)
    {
        UISprite sprite = button.GetComponent<UISprite>();

        sprite.leftAnchor.target = anchorTransform;
        sprite.leftAnchor.relative = 0.8f;
        sprite.leftAnchor.absolute = 0;

        sprite.rightAnchor.target = anchorTransform;
        sprite.rightAnchor.relative = 1.4f;
        sprite.rightAnchor.absolute = 0;

        sprite.topAnchor.target = anchorTransform;
        sprite.topAnchor.relative = 0.8f;
        sprite.topAnchor.absolute = 0;

        sprite.bottomAnchor.target = anchorTransform;
        sprite.bottomAnchor.relative = 0.2f;
        sprite.bottomAnchor.absolute = 0;

        sprite.ResetAnchors();
    }

    /// <summary>
    /// The widget is two grid widths wide, from 1.6 to 3.6, starting 0.6 widths past the right edge
    /// so it clears the button, which reaches 1.4; top and bottom match the grid.
    /// </summary>
    void SetAnalysisRight(Transform anchorTransform)
    {
        //reset Anchors to fit where the attacker is.
        combatAnalysisWidget.leftAnchor.target = anchorTransform;
        combatAnalysisWidget.leftAnchor.relative = 1.6f;
        combatAnalysisWidget.leftAnchor.absolute = 0;

        combatAnalysisWidget.rightAnchor.target = anchorTransform;
        combatAnalysisWidget.rightAnchor.relative = 3.6f;
        combatAnalysisWidget.rightAnchor.absolute = 0;

        combatAnalysisWidget.topAnchor.target = anchorTransform;
        combatAnalysisWidget.topAnchor.relative = 1f;
        combatAnalysisWidget.topAnchor.absolute = 0;

        combatAnalysisWidget.bottomAnchor.target = anchorTransform;
        combatAnalysisWidget.bottomAnchor.relative = 0f;
        combatAnalysisWidget.bottomAnchor.absolute = 0;

        combatAnalysisWidget.ResetAnchors();
    }

    /// <summary>
    /// Same size and gap as the Right placement, mirrored: -2.6 to -0.6 leaves 0.6 widths between
    /// the widget and the left edge, clearing the button at -0.4.
    /// </summary>
    void SetAnalysisLeft(Transform anchorTransform)
    {
        combatAnalysisWidget.leftAnchor.target = anchorTransform;
        combatAnalysisWidget.leftAnchor.relative = -2.6f;
        combatAnalysisWidget.leftAnchor.absolute = 0;

        combatAnalysisWidget.rightAnchor.target = anchorTransform;
        combatAnalysisWidget.rightAnchor.relative = -0.6f;
        combatAnalysisWidget.rightAnchor.absolute = 0;

        combatAnalysisWidget.topAnchor.target = anchorTransform;
        combatAnalysisWidget.topAnchor.relative = 1f;
        combatAnalysisWidget.topAnchor.absolute = 0;

        combatAnalysisWidget.bottomAnchor.target = anchorTransform;
        combatAnalysisWidget.bottomAnchor.relative = 0f;
        combatAnalysisWidget.bottomAnchor.absolute = 0;

        combatAnalysisWidget.ResetAnchors();
    }

    /// <summary>
    /// Two widths wide and centred on the grid (-0.5 to 1.5), and one height tall, from 1.6 to 2.6,
    /// above the button's top at 1.4.
    /// </summary>
    void SetAnalysisUp(Transform anchorTransform)
    {
        combatAnalysisWidget.leftAnchor.target = anchorTransform;
        combatAnalysisWidget.leftAnchor.relative = -0.5f;
        combatAnalysisWidget.leftAnchor.absolute = 0;

        combatAnalysisWidget.rightAnchor.target = anchorTransform;
        combatAnalysisWidget.rightAnchor.relative = 1.5f;
        combatAnalysisWidget.rightAnchor.absolute = 0;

        combatAnalysisWidget.topAnchor.target = anchorTransform;
        combatAnalysisWidget.topAnchor.relative = 2.6f;
        combatAnalysisWidget.topAnchor.absolute = 0;

        combatAnalysisWidget.bottomAnchor.target = anchorTransform;
        combatAnalysisWidget.bottomAnchor.relative = 1.6f;
        combatAnalysisWidget.bottomAnchor.absolute = 0;

        combatAnalysisWidget.ResetAnchors();
    }

    /// <summary>
    /// Mirror of Up below the grid: -0.6 down to -1.6 vertically, clearing the button's bottom at
    /// -0.4.
    /// </summary>
    void SetAnalysisDown(Transform anchorTransform)
    {
        combatAnalysisWidget.leftAnchor.target = anchorTransform;
        combatAnalysisWidget.leftAnchor.relative = -0.5f;
        combatAnalysisWidget.leftAnchor.absolute = 0;

        combatAnalysisWidget.rightAnchor.target = anchorTransform;
        combatAnalysisWidget.rightAnchor.relative = 1.5f;
        combatAnalysisWidget.rightAnchor.absolute = 0;

        combatAnalysisWidget.topAnchor.target = anchorTransform;
        combatAnalysisWidget.topAnchor.relative = -0.6f;
        combatAnalysisWidget.topAnchor.absolute = 0;

        combatAnalysisWidget.bottomAnchor.target = anchorTransform;
        combatAnalysisWidget.bottomAnchor.relative = -1.6f;
        combatAnalysisWidget.bottomAnchor.absolute = 0;

        combatAnalysisWidget.ResetAnchors();
    }
}
