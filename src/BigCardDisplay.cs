/*
 * Renders one enlarged card, as a face for unit, event and terrain cards or as a back for the
 * opponent's cards. ShowCard is the entry point: it stores the object in theCardObject, re-enables
 * the panel and base sprites, then dispatches on the exact runtime type to ShowUnit, ShowEvent,
 * ShowBack or the inline terrain branch. Each path sets the active state of the unit, event and
 * location groups itself. ShowUnit reads theCardObject to choose between live Card values and raw
 * card data, so it relies on ShowCard having set that field first. HideCard only disables the
 * panel.
 */
using UnityEngine;
using System;

public class BigCardDisplay : MonoBehaviour
{
    public UISprite bottomSprite;
    public UISprite topSprite;
    public UISprite germanUnitBar;
    public UISprite germanEventBar;
    public UISprite germanTerrainBar;
    public UISprite usUnitBar;
    public UISprite usEventBar;
    public UISprite usTerrainBar;
    public UILabel unitLabel;
    public UILabel infantryLabel;
    public UILabel armorLabel;
    public UILabel artilleryLabel;
    public UILabel cohesionLabel;
    public UILabel locationLabel;
    public UISprite armorSprite;
    public UISprite artillerySprite;
    public UISprite infantrySprite;
    public UISprite americanMechSprite;
    public UISprite germanMechSprite;
    public UISprite legSprite;
    public UISprite unitBackgroundSprite;
    public UI2DSprite photoSprite;
    public GameObject unitObject;
    public GameObject eventObject;
    public GameObject locationObject;
    public UILabel locationTypeLabel;
    public UILabel locationDescriptionLabel;
    /// <summary>
    /// Last photo loaded from Resources; it is copied to the photo only when the load succeeds, so
    /// a missing asset leaves the previous photo showing.
    /// </summary>
    private Sprite spriteToShow;
    public UIPanel panel;
    public UILabel notesLabel;
    public DivisionDisplay divisionDisplay;

    public Type cardType;
    /// <summary>
    /// Last object passed to ShowCard; ShowUnit checks whether it is a Card to decide where the
    /// stat numbers come from.
    /// </summary>
    public object theCardObject;
    public UISprite cardBackSprite;
    public UISprite discardIcon;
    public UILabel discardLabel;

    // Event stuff
    public UISprite eventPhaseSide;
    public UISprite eventBackground;
    public UISprite eventIcon;
    public UILabel eventDescriptionLabel;
    public UISprite playOnIcon;
    public UILabel playOnLabel;

    public void ShowCard(object cardObject, bool isPlayer)
    {
        // Recorded before dispatch because ShowUnit inspects theCardObject rather than its own
        // parameter.
        cardType = cardObject.GetType();
        theCardObject = cardObject;
        // ShowBack turns these off again; every face path relies on them being on.
        panel.enabled = true;
        topSprite.enabled = true;
        photoSprite.enabled = true;
        bottomSprite.enabled = true;
        // Null-guarded here, but ShowBack sets it without a check, so any display that can show an
        // opponent card needs this sprite assigned.
        if (cardBackSprite != null)
            cardBackSprite.enabled = false;

        // Types are compared exactly, so a subclass of any of these types matches no branch and
        // only the sprite resets above take effect.
        if (cardObject.GetType() == typeof(Card))
        {
            Card theCard = cardObject as Card;
            // isPlayer decides face or back; for a face, the Card's isUnit then chooses its unit
            // data or its event data.
            if (isPlayer)
            {
                if (theCard.isUnit)
                    ShowUnit(theCard.data);
                else
                    ShowEvent(theCard.eventData);
            }
            else
            {
                ShowBack(theCard.isAllied);
            }
        }
        else if (cardObject.GetType() == typeof(CardData))
        {
            CardData theCard = cardObject as CardData;
            if (isPlayer)
                ShowUnit(theCard);
            else
                ShowBack(theCard.isAllied);
        }
        else  if (cardObject.GetType() == typeof(EventCardData))
        {
            EventCardData theCard = cardObject as EventCardData;
            if (isPlayer)
                ShowEvent(theCard);
            else
                ShowBack(theCard.isAllied);
        }
        else if (cardObject.GetType() == typeof(TerrainCardData))
        {
            // Terrain cards do not consult isPlayer and always show their face. ShowDivision(0) is
            // the same call the back and event views make.
            divisionDisplay.ShowDivision(0);
            TerrainCardData theCard = cardObject as TerrainCardData;
            locationObject.SetActive(true);
            eventObject.SetActive(false);
            unitObject.SetActive(false);
            // A bridged card shows its terrain type name followed by ", BRIDGE".
            if (theCard.isBridged)
                locationTypeLabel.text = theCard.terrainType.ToString() + ", BRIDGE";
            else
                locationTypeLabel.text = theCard.terrainType.ToString();

            // Cleared first so terrain types that fall to the default case show no description.
            locationDescriptionLabel.text = string.Empty;
            switch (theCard.terrainType)
            {
                case TerrainModifier.TerritoryType.CITY:
                    locationDescriptionLabel.text = "Defender\n2 units +1 cohesion\nAbsorbs 1st, 3rd and 5th hit";
                    break;
                case TerrainModifier.TerritoryType.FOREST:
                    locationDescriptionLabel.text = "German attacking artillery hit chance reduced to 1/6th\nAttacker\nArmor value halved\nDefender\nInfantry armor value +1";
                    break;
                case TerrainModifier.TerritoryType.RIDGE:
                    locationDescriptionLabel.text = "Attacker\nArmor value halved\nArtillery value -1\nDefender\nArmor value doubled\nCohesion value +1";
                    break;
                case TerrainModifier.TerritoryType.RIVER:
					// A river card named exactly "Our River" gets the non-combat text; any other
					// river name gets the attacker penalty text.
					if(theCard.name == "Our River")
					{
						locationDescriptionLabel.text = "\nBridge cannot be destroyed\nNo impact on combat.";
					}
					else
					{
                    	locationDescriptionLabel.text = "\nAttacker\nInfantry value halved\nNo mech units may cross except at a bridge";
					}
                    break;
                case TerrainModifier.TerritoryType.TOWN:
                    locationDescriptionLabel.text = "Defender\n1 Leg unit +1 cohesion\nAbsorbs 1st hit";
                    break;
                case TerrainModifier.TerritoryType.VILLAGE:
                    locationDescriptionLabel.text = "Defender\n2 units +1 cohesion\nAbsorbs 1st and 3rd hit";
                    break;
                default:
                    break;
            }
            
            unitLabel.text = theCard.name;
            // This label carries entry points for units and phase names for events; terrain cards
            // show none.
            locationLabel.text = string.Empty;
            spriteToShow = Resources.Load<Sprite>("Cards/" + theCard.photoID);
            if (spriteToShow != null)
            {
                photoSprite.sprite2D = spriteToShow;
            }
            // The card's side picks the terrain bar and the top art.
            if (theCard.isAllied)
            {
                usTerrainBar.enabled = true;
                germanTerrainBar.enabled = false;
                topSprite.spriteName = "card_front_usa_top";
            }
            else
            {
                germanTerrainBar.enabled = true;
                usTerrainBar.enabled = false;
                topSprite.spriteName = "card_front_germany_top";
            }

        }
    }

    private void ShowBack(bool isAllied)
    {
        // Shows only the side's back art: the face sprites and all three content groups are
        // hidden, and the title and location labels are blanked.
        cardBackSprite.enabled = true;
        if (isAllied)
        {
            cardBackSprite.spriteName = "card_back_usa";
        }
        else
        {
            cardBackSprite.spriteName = "card_back_germany";
        }

        topSprite.enabled = false;
        photoSprite.enabled = false;
        bottomSprite.enabled = false;

        unitObject.SetActive(false);
        eventObject.SetActive(false);
        locationObject.SetActive(false);
        divisionDisplay.ShowDivision(0);
        locationLabel.text = string.Empty;
        unitLabel.text = string.Empty;
    }

    private void ShowUnit(CardData cardData)
    {
        unitObject.SetActive(true);
        eventObject.SetActive(false);
        locationObject.SetActive(false);
        unitLabel.text = cardData.name;
        // A live Card supplies its values through its Get methods; a bare CardData shows its raw
        // fields.
        if (theCardObject.GetType() == typeof(Card))
        {
            Card theCard = theCardObject as Card;
            infantryLabel.text = theCard.GetInfantry().ToString();
            armorLabel.text = theCard.GetArmor().ToString();
            artilleryLabel.text = theCard.GetArtillery().ToString();
            cohesionLabel.text = theCard.GetCohesion().ToString();
        }
        else
        {
            infantryLabel.text = cardData.infantry.ToString();
            armorLabel.text = cardData.armor.ToString();
            artilleryLabel.text = cardData.artillery.ToString();
            cohesionLabel.text = cardData.cohesion.ToString();
        }
       

        // Empty when the card has no entry point; see GetLocationString for the formats.
        locationLabel.text = GetLocationString(cardData);


        // Only the first matching note is shown, in this order, so a card that both may not
        // counterbattery and may move as mech on entry shows just the counterbattery note. The
        // last two rules match on the card's exact name.
        if (cardData.mayNotCounterbattery)
        {
            notesLabel.text = "May not counterbattery";
        }
        else if (cardData.mechOnTurnOfEntry)
        {
            notesLabel.text = "May move as mech on turn of entry";
        }
        else if (cardData.name == "Engineer Combat Group")
        {
            notesLabel.text = "Treated as encircled, immune to cohesion checks";
        }
        else if (cardData.name == "Von der Heydte Drop")
        {
            notesLabel.text = "1/3rd chance of placement, only reinforces to F2";
        }
        else
        {
            // Cleared so a note from the previously shown unit does not carry over.
            notesLabel.text = string.Empty;
        }
        
        spriteToShow = Resources.Load<Sprite>("Cards/" + cardData.photoID);
        if (spriteToShow != null)
        {
            photoSprite.sprite2D = spriteToShow;
        }
        divisionDisplay.ShowDivision(cardData.division);
        // isNorth picks the bar art for both sides: north cards use the sprite named for units,
        // others the one named for events.
        if (cardData.isAllied)
        {
            if (cardData.isNorth)
                usUnitBar.spriteName = "card_front_usa_unit";
            else
                usUnitBar.spriteName = "card_front_usa_event";

            usUnitBar.enabled = true;
            germanUnitBar.enabled = false;
            topSprite.spriteName = "card_front_usa_top";
            unitBackgroundSprite.spriteName = "HUD_icon_unit_USA";
            // Exactly one of the three movement icons ends up enabled: the leg icon for
            // non-mechanized units, otherwise the mech icon of the card's side.
            if (cardData.mechanized)
            {
                legSprite.enabled = false;
                americanMechSprite.enabled = true;
                germanMechSprite.enabled = false;
            }
            else
            {
                legSprite.enabled = true;
                americanMechSprite.enabled = false;
                germanMechSprite.enabled = false;
            }
        }
        else
        {
            if (cardData.isNorth)
                germanUnitBar.spriteName = "card_front_germany_unit";
            else
                germanUnitBar.spriteName = "card_front_germany_event";

            germanUnitBar.enabled = true;
            usUnitBar.enabled = false;
            topSprite.spriteName = "card_front_germany_top";
            unitBackgroundSprite.spriteName = "HUD_icon_unit_Germany";
            if (cardData.mechanized)
            {
                legSprite.enabled = false;
                americanMechSprite.enabled = false;
                germanMechSprite.enabled = true;
            }
            else
            {
                legSprite.enabled = true;
                americanMechSprite.enabled = false;
                germanMechSprite.enabled = false;
            }
        }
    }

    /// <summary>
    /// Public, and unlike ShowCard it neither sets theCardObject nor enables the panel or base
    /// sprites, so a direct call assumes the display is already visible.
    /// </summary>
    public void ShowEvent(EventCardData eventCardData)
    {
        divisionDisplay.ShowDivision(0);
        spriteToShow = Resources.Load<Sprite>("Cards/" + eventCardData.photoID);
        if (spriteToShow != null)
        {
            photoSprite.sprite2D = spriteToShow;
        }
        eventIcon.spriteName = eventCardData.icon;
        eventObject.SetActive(true);
        unitObject.SetActive(false);
        locationObject.SetActive(false);
        unitLabel.text = eventCardData.name;
        locationLabel.text = string.Empty;
        // A null or empty disposal hides both the discard icon and its text.
        if (eventCardData.disposal == null || eventCardData.disposal == string.Empty)
        {
            discardIcon.enabled = false;
            discardLabel.text = string.Empty;
        }
        else
        {
            discardIcon.enabled = true;
            discardLabel.text = eventCardData.disposal;
        }

        playOnIcon.enabled = true;
        // Three values get readable labels; any other value shows its enum name as written.
        if (eventCardData.playOn == EventCardData.PlayOn.Full_Map)
        {
            playOnLabel.text = "Full Map";
        }
        else if (eventCardData.playOn == EventCardData.PlayOn.All_Units)
        {
            playOnLabel.text = "All Units";
        }
        else if (eventCardData.playOn == EventCardData.PlayOn.FamousGeneral)
        {
            playOnLabel.text = "General";
        }
        else
        {
            playOnLabel.text = eventCardData.playOn.ToString();
        }

        eventDescriptionLabel.text = eventCardData.summary;

        if (eventCardData.isAllied)
        {
            if (eventCardData.isNorth)
                usEventBar.spriteName = "card_front_usa_unit";
            else
                usEventBar.spriteName = "card_front_usa_event";

            usEventBar.enabled = true;
            germanEventBar.enabled = false;
            topSprite.spriteName = "card_front_usa_top";
            eventBackground.spriteName = "HUD_icon_event_USA";
        }
        else
        {
            if (eventCardData.isNorth)
                germanEventBar.spriteName = "card_front_germany_unit";
            else
                germanEventBar.spriteName = "card_front_germany_event";

            germanEventBar.enabled = true;
            usEventBar.enabled = false;
            topSprite.spriteName = "card_front_germany_top";
            eventBackground.spriteName = "HUD_icon_event_Germany";
        }

        // Runs after locationLabel was cleared above, so a phase with no case below leaves that
        // label empty.
        ShowEventPhase(eventCardData.allowedPhase);
    }

    /// <summary>
    /// Reuses locationLabel as the phase caption and eventPhaseSide as the side badge. American
    /// phases show the USA turn icon and German phases the Germany one, while ANYTIME and
    /// EITHER_COMBAT belong to neither side and hide the badge. A phase not listed changes neither,
    /// so the badge keeps whatever state the previous card left.
    /// </summary>
    private void ShowEventPhase(GamePhaseManager.GamePhase gamePhase)
    {
        switch (gamePhase)
        {
            case GamePhaseManager.GamePhase.AMERICAN_COHESION:
                eventPhaseSide.enabled = true;
                eventPhaseSide.spriteName = "HUD_icon_turn_USA";
                locationLabel.text = "COHESION";
                break;
            case GamePhaseManager.GamePhase.AMERICAN_COMBAT:
                eventPhaseSide.enabled = true;
                eventPhaseSide.spriteName = "HUD_icon_turn_USA";
                locationLabel.text = "COMBAT";
                break;
            case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
                eventPhaseSide.enabled = true;
                eventPhaseSide.spriteName = "HUD_icon_turn_USA";
                locationLabel.text = "REINFORCEMENT";
                break;
            case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
                eventPhaseSide.enabled = true;
                eventPhaseSide.spriteName = "HUD_icon_turn_USA";
                locationLabel.text = "MOVEMENT";
                break;
            case GamePhaseManager.GamePhase.GERMAN_COHESION:
                eventPhaseSide.enabled = true;
                eventPhaseSide.spriteName = "HUD_icon_turn_germany";
                locationLabel.text = "COHESION";
                break;
            case GamePhaseManager.GamePhase.GERMAN_COMBAT:
                eventPhaseSide.enabled = true;
                eventPhaseSide.spriteName = "HUD_icon_turn_germany";
                locationLabel.text = "COMBAT";
                break;
            case GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT:
                eventPhaseSide.enabled = true;
                eventPhaseSide.spriteName = "HUD_icon_turn_germany";
                locationLabel.text = "REINFORCEMENT";
                break;
            case GamePhaseManager.GamePhase.GERMAN_MOVEMENT:
                eventPhaseSide.enabled = true;
                eventPhaseSide.spriteName = "HUD_icon_turn_germany";
                locationLabel.text = "MOVEMENT";
                break;
            case GamePhaseManager.GamePhase.ANYTIME:
                eventPhaseSide.enabled = false;
                locationLabel.text = "ANYTIME";
                break;
            case GamePhaseManager.GamePhase.EITHER_COMBAT:
                eventPhaseSide.enabled = false;
                locationLabel.text = "COMBAT";
                break;
        }
    }

    /// <summary>
    /// Only disables the panel; groups, labels and theCardObject keep their values until the next
    /// ShowCard.
    /// </summary>
    public void HideCard()
    {
        panel.enabled = false;
    }

    /// <summary>
    /// Makes sure the panel is hidden when this component is destroyed.
    /// </summary>
    void OnDestroy()
    {
        HideCard();
    }

    /// <summary>
    /// Builds a short grid reference from a unit's entry points, where a coordinate of -1 marks an
    /// unused point. The first point is tested only on x, the second and third on both x and y.
    /// With one point it returns the column letter from Card.GetLetter followed by the row.
    /// </summary>
    public string GetLocationString(CardData data)
    {
        if (data.entryPoint.x != -1)
        {
            bool isPoint2 = false;
            bool isPoint3 = false;
            if (data.entryPoint2.x != -1 && data.entryPoint2.y != -1)
            {
                isPoint2 = true;
            }
            if (data.entryPoint3.x != -1 && data.entryPoint3.y != -1)
            {
                isPoint3 = true;
            }

            // With a third point, the range runs from the first to the third point and the second
            // only has to share the column or row: (1,2), (1,3), (1,5) give GetLetter(1) followed
            // by "2-5". Points sharing a row give the first letter, a dash, the third letter, then
            // the row.
            if (!isPoint2 && !isPoint3)
                return Card.GetLetter((int)data.entryPoint.x) + data.entryPoint.y;
            else if (isPoint3)
            {
                // all same x
                if (data.entryPoint.x == data.entryPoint2.x && data.entryPoint.x == data.entryPoint3.x)
                {
                    return Card.GetLetter((int)data.entryPoint.x) + data.entryPoint.y + "-" + data.entryPoint3.y;
                }
                // all same y
                else if (data.entryPoint.y == data.entryPoint2.y && data.entryPoint.y == data.entryPoint3.y)
                {
                    return Card.GetLetter((int)data.entryPoint.x) + "-" + Card.GetLetter((int)data.entryPoint3.x) + data.entryPoint.y;
                }
            }
            else
            {
                // Same x
                if (data.entryPoint.x == data.entryPoint2.x)
                {
                    return Card.GetLetter((int)data.entryPoint.x) + data.entryPoint.y + "-" + data.entryPoint2.y;
                }
                // same y
                else if (data.entryPoint.y == data.entryPoint2.y)
                {
                    return Card.GetLetter((int)data.entryPoint.x) + "-" + Card.GetLetter((int)data.entryPoint2.x) + data.entryPoint.y;
                }
            }
        }
        // Reached when there is no entry point, and also when the points share neither a column
        // nor a row, such as (1,2) and (3,4).
        return string.Empty;
    }
}
