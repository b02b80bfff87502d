/*
 * Runs the column-by-column choice of starting Axis units. Setup reads the map choice from
 * GameSetupData, picks the first column and copies the given unit list. Each SetupColumn call then
 * sends the last column's unchosen candidates back to previousGrid and places the chosen ones on
 * the board at their entry points. It then shows the eligible cards for the new column in the
 * table. SelectUnit moves cards between validCards and selectedCards. When the AI is not the
 * Allies, or setup is randomised, the AI picks every column and the columns advance automatically.
 * Passing the last column deals the German hand.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSetupManager : MonoBehaviour
{
    public UILabel unitCounterLabel;
    public UILabel titleLabel;
    public UITable previousGrid;
    public UITable table;
    public UIButton hitContinueButton;
    public GameObject panel;
    public List<object> validCards = new List<object>();
    public List<object> axisCards = new List<object>();
    public List<object> selectedCards = new List<object>();
    public GridPosition axisDeckGrid;
    int column;

    public AI ai;
    bool playingFull = true;
    bool playingNorth;
    bool playingSouth;
    bool			randomiseSetup;

    /// <summary>
    /// Casts each selected entry to Card and reports whether any is artillery. An empty selection
    /// gives false.
    /// </summary>
    bool selectedArtillery()
    {
        foreach (Card card in selectedCards)
        {
            if (card.data.isArtilleryUnit)
            {
                return true;
            }
        }

        return false;
    }

    public void Setup(List<object> unitsToAssignTo)
    {
        randomiseSetup = GameSetupData.randomiseAxisSetup;

        // On the full map playingNorth and playingSouth are cleared, and playingFull decides
        // instead.
        if (GameSetupData.setupPlayAsNorth && GameSetupData.setupPlayAsSouth)
        {
            playingFull = true;
            playingNorth = false;
            playingSouth = false;
        }
        else
        {
            playingFull = false;
            playingNorth = GameSetupData.setupPlayAsNorth;
            playingSouth = GameSetupData.setupPlayAsSouth;
        }

        // The manual picking panel only opens when the AI plays the Allies and randomising is off.
        // Otherwise SetupColumn makes the picks through the AI.
        if (AI.isAllied && !randomiseSetup)
        {
            panel.SetActive(true);
        }

        // A north-only map begins at column 3 (column D). The full map and the south-only map
        // begin at column 0 (column A).
        if (playingNorth && playingSouth)
        {
            column = 0;
        }
        else if (playingNorth)
        {
            column = 3;
        }
        else
        {
            column = 0;
        }

        selectedCards.Clear();


        // A copy, so removing placed units below never alters the caller's list.
        axisCards = new List<object>(unitsToAssignTo);
        titleLabel.text = "CHOOSE START UNITS\nCOLUMN A";

        SetupColumn(column);
        table.onCustomSort = CustomListSort;
    }

    /// <summary>
    /// Sort order for the table: Card entries before non-cards, artillery before non-artillery,
    /// then higher division first. For two non-artillery cards of divisions 2 and 5, (2, 5) returns
    /// 1, so division 5 is listed first.
    /// </summary>
    public static int CustomListSort(Transform a, Transform b)
    {
        var aCard = a.GetComponent<Card>();
        var bCard = b.GetComponent<Card>();

        if (aCard != null && bCard != null)
        {
            if (aCard.data.isArtilleryUnit == bCard.data.isArtilleryUnit)
            {
                if (aCard.data.division == bCard.data.division)
                {
                    return 0;
                }
                if (aCard.data.division > bCard.data.division)
                {
                    return -1;
                }
                return 1;

            }
            else
            {
                if (aCard.data.isArtilleryUnit)
                {
                    return -1;  //Treated as less, for aCard comparer, we want it sorted to the front of the selection order.
                }
                else if (bCard.data.isArtilleryUnit)
                {
                    return 1; //Treated as greater, for bCard comparer, we want it sorted to the from of the selection order.
                }
            }
        }
        else
        {
            if (aCard != null)
            {
                return -1;
            }
            if (bCard != null)
            {
                return 1;
            }
        }
        return 0; //Two non-card entries are treated as equal with respect to the comparison
    }

    /// <summary>
    /// In AI mode SetupColumn calls this itself, so it recurses once per column until the end
    /// condition in SetupColumn is met.
    /// </summary>
    public void NextColumn()
    {
        SetupColumn(column + 1);
    }

    void UpdateTitleLabel(int columnNumber)
    {
        // Indices 0 to 5 give columns A to F. Any other index clears the title.
        switch (columnNumber)
        {
            case 0:
                titleLabel.text = "CHOOSE START UNITS\nCOLUMN A";
                break;
            case 1:
                titleLabel.text = "CHOOSE START UNITS\nCOLUMN B";
                break;
            case 2:
                titleLabel.text = "CHOOSE START UNITS\nCOLUMN C";
                break;
            case 3:
                titleLabel.text = "CHOOSE START UNITS\nCOLUMN D";
                break;
            case 4:
                titleLabel.text = "CHOOSE START UNITS\nCOLUMN E";
                break;
            case 5:
                titleLabel.text = "CHOOSE START UNITS\nCOLUMN F";
                break;
            default:
                titleLabel.text = string.Empty;
                break;
        }
    }

    //Select Col A,B,C Units, then Setup Col D,E,F Units
    void SetupColumn(int columnNumber)
    {
        // The end condition. South-only finishes after columns 0 to 2, when 3 is reached.
        // North-only finishes after columns 3 to 5, and the full map after 0 to 5, when 6 is
        // reached. For example, north starts at 3, advances to 4 and 5, and ends on 6.
        if ((playingSouth && columnNumber == 3) || (((playingFull) || (playingNorth)) && columnNumber == 6))
        {
            panel.gameObject.SetActive(false);

            //Move the valid entry cards back to place they were dealt from, then deactivate game object
            foreach (Card card in validCards)
            {
                // Unchosen candidates go back under previousGrid hidden, the same as when moving
                // between columns.
                card.gameObject.transform.parent = previousGrid.gameObject.transform;
                NGUITools.MarkParentAsChanged(card.gameObject);
                card.gameObject.SetActive(false);
                card.Refresh();
            }
            validCards.Clear();

            //Update local axisCards object to exclude the units already selected for play
            GameGridManager gameGridManager = FindObjectOfType<GameGridManager>();
            foreach (Card card in selectedCards)
            {
                card.gameObject.transform.parent = previousGrid.gameObject.transform;
                NGUITools.MarkParentAsChanged(card.gameObject);
                card.gameObject.SetActive(false);
                card.Refresh();

                // Put on board and notify gridmanager
                gameGridManager.PlaceCard(card, gameGridManager.getNutsGrid((int)card.data.entryPoint.x, (int)card.data.entryPoint.y), false);

                // Placed units leave axisCards, so no later column offers them again.
                axisCards.Remove(card);
            }
            //Clear selected cards, since no longer need the list, since we can apply their settings now without delay?
            selectedCards.Clear();

            DeckManagers d = GameObject.FindObjectOfType<DeckManagers>();
            // The German deal runs only once every column has been placed.
            d.InitialDealGerman();
        }
        else
        {
            //Update GUI
            UpdateTitleLabel(columnNumber);
            column = columnNumber;
            //clear all valid cards and move them back to def deck
            foreach (Card card in validCards)
            {
                card.gameObject.transform.parent = previousGrid.gameObject.transform;
                NGUITools.MarkParentAsChanged(card.gameObject);
                card.gameObject.SetActive(false);
                card.Refresh();
            }
            validCards.Clear();

            //Update local axisCards object to exclude the units already selected for play
            GameGridManager gameGridManager = FindObjectOfType<GameGridManager>();
            foreach (Card card in selectedCards)
            {
                card.gameObject.transform.parent = previousGrid.gameObject.transform;
                NGUITools.MarkParentAsChanged(card.gameObject);
                card.gameObject.SetActive(false);
                card.Refresh();

                // Put on board
                gameGridManager.PlaceCard(card, gameGridManager.getNutsGrid((int)card.data.entryPoint.x, (int)card.data.entryPoint.y), false);

                axisCards.Remove(card);
            }
            //Clear selected cards, since no longer need the list, since we can apply their settings now without delay?
            selectedCards.Clear();

            //Add Valid cards to the validCards list (for moving back on next column)
            foreach (object obj in axisCards)
            {
                // The exact type check skips any non-Card entries in axisCards.
                if (obj.GetType() == typeof(Card))
                {
                    Card card = obj as Card;

                    // A card is eligible only if it is not reinforcement-only and its entry column
                    // equals the current column.
                    if (!card.data.reinforceOnly && card.data.entryPoint.x == columnNumber)
                    {
                        validCards.Add(card);
                    }
                }
            }

            //Move the valid cards into the visible table
            foreach (var validCard in validCards)
            {
                var card = validCard as Card;
                if (card != null)
                {
                    card.gameObject.SetActive(true);

                    card.gameObject.transform.parent = table.gameObject.transform;
                    NGUITools.MarkParentAsChanged(card.gameObject);
                    card.Refresh();
                }
            }

            // Continue stays hidden until SelectUnit allows it.
            table.repositionNow = true;
            hitContinueButton.gameObject.SetActive(false);

            UpdateLabel();

            if (!AI.isAllied || randomiseSetup)
            {
                // The AI's picks are treated as selected, and NextColumn places them on the
                // following call. A whole AI setup therefore finishes within the first Setup call.
                List<object> column_baseIndex = ai.SelectInitialAxisCards(columnNumber, validCards);
                selectedCards.AddRange(column_baseIndex);
                NextColumn();
            }
        }


    }


    public void SelectUnit(Card card)
    {
        if (validCards.Contains(card))
        {
            // At most five units per column. Continue appears only when the fifth is added and
            // artillery is among them. Removing any card hides it again.
            if (selectedCards.Count < 5)
            {
                selectedCards.Add(card);
                card.tickSprite.enabled = true;
                card.highlightSprite.enabled = true;
                if (selectedCards.Count == 5 && selectedArtillery())
                {
                    hitContinueButton.gameObject.SetActive(true);
                }
                // The card leaves validCards, so the next click on it takes the deselect branch.
                validCards.Remove(card);
            }
        }
        else if (selectedCards.Contains(card))
        {
            selectedCards.Remove(card);
            card.tickSprite.enabled = false;
            card.highlightSprite.enabled = false;
            hitContinueButton.gameObject.SetActive(false);
            validCards.Add(card);
        }

        UpdateLabel();
    }

    public void UpdateLabel()
    {
        // For example, three selected cards with no artillery give "3 Units Selected, No
        // Artillery". No selection clears the label.
        if (selectedCards.Count > 0)
        {
            if (selectedCards.Count == 1)
            {
                if (selectedArtillery())
                {
                    unitCounterLabel.text = selectedCards.Count + " Unit Selected";
                }
                else
                {
                    unitCounterLabel.text = selectedCards.Count + " Unit Selected, No Artillery";
                }
            }
            else
            {
                if (selectedArtillery())
                {
                    unitCounterLabel.text = selectedCards.Count + " Units Selected";
                }
                else
                {
                    unitCounterLabel.text = selectedCards.Count + " Units Selected, No Artillery";
                }
            }
        }
        else
        {
            unitCounterLabel.text = string.Empty;
        }
    }
}
