/*
 * Sets one label to a single numbered section of the game's rules, picked by the section field,
 * when the object starts. The label is first narrowed to 85 percent of the reference widget's
 * width, then the text is assigned, and then the enclosing table is asked to reposition so the
 * label's new height is laid out. The text uses [b] and [i] markup for bold headings and italics.
 * Leading blank lines separate each section from the entry above it in the table.
 */
using UnityEngine;

public class RulesText : MonoBehaviour
{
    /// <summary>
    /// Receives the section text; its width is overwritten at Start, so any width set in the editor
    /// is replaced.
    /// </summary>
    public UILabel label;
    /// <summary>
    /// Picks the case below; 1 through 15 are rules sections, and any other value, including an
    /// unset 0, clears the label.
    /// </summary>
    public int section;
    /// <summary>
    /// Table that holds the label; it is re-laid out after the text changes.
    /// </summary>
    public UITable table;
    /// <summary>
    /// Reference widget whose width sets the label width.
    /// </summary>
    public UIWidget widget;

    // Use this for initialization
    void Start()
    {
        // Rounds up, so a widget 801 wide gives 801 × 0.85 = 680.85, which becomes a label width
        // of 681.
        label.width = Mathf.CeilToInt(widget.width*.85f);
        switch (section)
        {
            // Section 1 opens with a single newline, while every other section opens with two, so
            // it sits closer to whatever is above it. It introduces the card kinds and unit
            // ratings that sections 4 and 10 define in detail.
            case 1:
                label.text = "\n" +
    "[b]1.0 Introduction[/b]\n" +
    "\n" +
    "NUTS! The Battle of the Bulge Card Game is a single player game played against the AI. " +
    "Each side has a hand of cards from which may be played each turn, along with a draw deck to bring new cards into their hand. The cards represent units, events or significant terrain. " +
    "Units are rated for infantry, armor, and artillery combat strengths, leg or mechanized movement, and cohesion. " +
    "Events are situations that arose during the battle ( for example, Bastogne), which accelerated or slowed the German attack.";
                break;
            // Gives only the card count per side; the North and South decks named here are the two
            // play areas that section 14 combines.
            case 2:
                label.text = "\n" +
    "\n" +
    "[b]2.0 Components[/b]\n" +
    "\n" +
    "The North and South sides are made up of 150 cards each.";
                break;
            // Defines the grid the other sections refer to: rows 0 to 5, with columns A–C for the
            // south set and D–F for the north. It points to sections 9.4 and 10.0 by number, so
            // renumbering those cases means editing this text too.
            case 3:
                label.text = "\n" +
    "\n" +
    "[b]3.0 The Play Area[/b]\n" +
    "\n" +
    "The playing area is broken into a grid. There are rows numbered 0 to 5, and columns lettered A-C for the south set and D-F for the north set. \n" +
    "Locations that are diagonal to each other are not considered adjacent. A unit or terrain feature will always occupy a grid location once brought into play.\n" +
    "There is no stacking limit for a grid location. As many units as a player would like may occupy a grid location. The only exceptions to this are found in rule section 9.4 Encirclement, and 10.0 Combat." +
    "";
                break;
            // Longest card section, split into subsections 4.1 to 4.4 under bold numbers. 4.1
            // refers to section 10.0 for divisional integrity. The terrain effects in 4.4 are
            // stated only here, and the Our River exception matches special rule 15.2.
            case 4:
                label.text = "\n" +
    "\n" +
    "[b]4.0 The Cards[/b]\n" +
    "\n" +
    "Cards are divided into three major types: combat cards, event cards and terrain cards.\n" +
    "\n" +
    "[b]4.1[/b] Combat Cards\n" +
    "Combat Cards have a name, division and photo. The division is important for determining divisional integrity (section 10.0).\n" +
    "In the upper corner is the start or entry area of the unit. Along the card there are four numbers. The infantry, armor and artillery combat values. And the units cohesion value. Those units with tank symbols on them are mechanized units for purposes of movement.\n" +
    "\n" +
    "[b]4.2[/b] Event Cards\n" +
    "Event Cards contain a graphic depiction of the event in question and a description of the effect of the card. They also include an indicator of the duration of the effect and when the card may be played. Some cards don't have a duration and thus remain in play until removed by combat, other card play or random chance, as stated on the card. Cards that say Movement may only be played during the appropriate Movement Phase. They cannot be played during the Combat Phase to block, blitz or advance after combat.\n" +
    "\n" +
    "[b]4.3[/b] Weather Cards\n" +
    "Weather cards must always be played when drawn. The weather is foul at the start of the game.\n" +
    "When weather is foul, no airstrikes or supply drops may be made.\n" +
    "When clear, there are no restrictions.\n" +
    "\n" +
    "[b]4.4[/b] Terrain Cards\n" +
    "Terrain Cards contain a photo, the name and the grid location of the feature they represent. At the bottom is a description of the effect of the feature. Terrain cards must be played on the turn they are drawn.\n" +
    "\n" +
    "On River cards ( except Our River ) halves the attackers total infantry combat value.\n" +
    "On Forest cards halves the attackers total armor combat value, and each defending infantry unit gains +1 to their armor value.\n" +
    "On Forested Ridge cards halve the attackers total armor combat value, and reduces the total artillery combat value by 1.\n" +
    "The defenders total armor value is doubled, and one unit within the ridge will gain +1 cohesion.\n" +
    "City, Town or Village cards will absorb hits from the attacker. These will be cleared after attacks are completed.";
                break;
            // Only section that uses [i] italics, for a strategy note set off from the rules. The
            // start areas A0–C0 and D0–F0 follow the column letters from section 3.
            case 5:
                label.text = "\n" +
    "\n" +
    "[b]5.0 Preparing for Play[/b]\n" +
    "\n" +
    "Some terrain and American unit cards start already placed in their grid locations.\n" +
    "\n" +
    "The German player places any five units from each respective column, one of which must be an artillery unit, in each of the start areas in play ( A0-C0, D0-F0 or if playing both A0-F0). \n" +
    "\n" +
    "[i]Note: The German player will likely want to pick a set for each column that maximises total firepower and/or artillery for his first turn attacks. Picking all three units of one division provides the extra combat strength of divisional integrity and artillery units' fire in the first combat round. Mechanized units provide the possibility of blitz movement and should also be considered.[/i]\n" +
    "\n" +
    "The American player draws seven cards and plays any terrain cards drawn. He then redraws to bring his hand back up to seven.\n" +
    "The German player draws 13 cards, which become his initial hand.\n" +
    "\n" +
    "Combat cards in the initial German hand may also be used in the opening movement and attack phase, like normal reinforcements.";
                break;
            // Lists the eight phases A to H, German half first and then American. The draw rules
            // in phases B and F are restated in section 8.1, so a change to one should be mirrored
            // in the other.
            case 6:
                label.text = "\n" +
    "\n" +
    "[b]6.0 Sequence of Play[/b]\n" +
    "\n" +
    "Each turn represents one day of the battle, for a total of 15 days.\n" +
    "Play follows a rigid sequence:\n" +
    "\n" +
    "[b]A. German Cohesion Check Phase:[/b] all German units with hits on them must make cohesion checks.\n" +
    "[b]B. German Draw and Reinforcement Phase:[/b] the German player draws three cards from his draw deck. He must play any terrain cards drawn. If he draws or holds a Foul Weather card, he must play it during his turn if the weather is currently clear. He may play unit cards from his hand into the respective grid locations.\n" +
    "[b]C. German Movement Phase:[/b] the German player may move his units.\n" +
    "[b]D. German Combat Phase:[/b] the German player declares his attacks and executes them, one at a time.\n" +
    "[b]E. American Cohesion Check Phase:[/b] all American units with hits on them must make cohesion checks.\n" +
    "[b]F. American Draw and Reinforcement Phase:[/b] the American player refills his hand to seven cards if he has four or fewer cards, or draws two cards if he has five or more cards, whichever is greater, from his draw deck.\n" +
    "He must play any terrain cards drawn.If he draws or holds a Weather Clear card, he must play it during his turn if the weather is currently foul. He may play unit cards from his hand into their respective grid locations.\n" +
    "[b]G. American Movement Phase:[/b] The American player may move his units.\n" +
    "[b]H. American Combat Phase:[/b] The American player declares his attacks and executes them, one at a time.\n" +
    "\n" +
    "The conclusion of all eight phases constitutes one full turn. The game is over at the end of the turn in which the German player meets the victory conditions, or the German deck is exhausted (Turn 15)." +
    "";
                break;
            // Cohesion check rules. The roll passes when it is at most the unit's value, minus one
            // for each hit beyond the first. For example, cohesion 4 with three hits becomes 2, so
            // a roll of 3 fails. A natural 6 always fails and a natural 1 always passes.
            case 7:
                label.text = "\n" +
    "\n" +
    "[b]7.0 Cohesion Checks[/b]\n" +
    "\n" +
    "A combat unit is required to make a cohesion check if it has any hits on it at the beginning of the Cohesion Phase. Additionally, being out of supply and some event cards may require units to make cohesion checks. \n" +
    "\n" +
    "To make a cohesion check, a die roll is calculated ( not shown ) and compared to the cohesion value of the unit in question. \n" +
    "If the roll is less than or equal to that value, the unit passes the check and all hits are removed from it. \n" +
    "If the roll is greater than the unit's cohesion value, the unit has failed and is removed from the game.\n" +
    "\n" +
    "A unit's base cohesion value may be modified by the effects of terrain, card play and also by -1 ( minus one ) for each hit beyond the first. Regardless of modification, a natural 6 always fails, while a natural one always passes.";
                break;
            // Unlike the other sections, the heading is followed by two blank lines. In 8.1, an
            // American player holding four cards draws three to reach seven, while one holding six
            // draws two and ends with eight.
            case 8:
                label.text = "\n" +
    "\n" +
    "[b]8.0 Draw and Reinforcements[/b]\n" +
    "\n" +
    "\n" +
    "[b]8.1[/b] The German player draws three cards every turn except the last, when he draws just one card. The American player draws to fill his hand to seven cards if he starts with four or fewer cards in his hand, or draws two cards if he has five or more cards in his hand. Both players must immediately play any terrain cards they draw. Both players must play a weather card if it would change the current weather. All other cards are played at the owning player's discretion.\n" +
    "\n" +
    "[b]8.2[/b] American combat units are played onto the grid location listed on the card.  Some cards have a range of locations. In those cases, the American player chooses the location through which the unit enters.\n" +
    "German units enter at the 0 row corresponding to the letter on the card. If all of the locations listed are enemy occupied, the unit may enter at the closest-numbered friendly row, or a single unit may attack into the area and attempt to force its way onto the play area by advancing after combat. If it fails, the reinforcing unit may attempt to enter at the same or another location on future turns.\n" +
    "Reinforcing units check for cohesion if they take hits.\n" +
    "Only one reinforcing American unit may be played in any grid location on a given turn. Reinforcing German units are not limited to one per turn in their listed grid location, but they are limited to one per turn if they attempt to reinforce at an alternate location.\n" +
    "American reinforcements are assumed to be able to cross river cards regardless of the presence or absence of bridge cards.If all the listed American locations are enemy controlled, the unit is placed in the nearest grid in the same column that isn't enemy controlled.";
                break;
            // Movement rules in subsections 9.1 to 9.5. 9.2 points to 9.3 for blitz moves, and
            // section 3 points here to 9.4 for encirclement, so these numbers must stay in step.
            case 9:
                label.text = "\n" +
    "\n" +
    "[b]9.0 Movement[/b]\n" +
    "\n" +
    "A player may move some, none or all of his units, as he choses each turn. Units may move from one grid location to an adjacent one during the movement phase. There are several types of movement, as follows.\n" +
    "\n" +
    "[b]9.1[/b] Leg Movement\n" +
    "Units that are not mechanized may move only one grid location per turn. They may enter river terrain cards without bridges. They may not attack the same turn they move.\n" +
    "\n" +
    "[b]9.2[/b] Mechanized Movement\n" +
    "Units that are mechanized may move two grid locations in one turn, or may move one grid location and then also attack in that same turn. In addition, mechanized units are eligible for a blitz move ( see 9.3). Mechanized units may only enter locations with river terrain cards if a bridge or engineer card has been played on that grid location.\n" +
    "Rivers don't affect U.S. mechanized units for movement or supply. Blown bridges, however, do affect movement and supply for both German and US forces.\n" +
    "\n" +
    "[b]9.3[/b] Blitz Movement\n" +
    "If mechanized units are involved in an attack, and the grid location being attacked contains a town or city terrain card, the attacking units may be eligible for blitz movement. During the armor round of the Combat Phase, if the attacker commits his armor, for each natural 6 rolled (not shown), the attacker may immediately move one mechanized unit into any grid location adjacent ( not diagonal ) to the defending unit(s) that's not occupied by enemy combat units (including encircled units). Any blitzing units lose their infantry round of combat.\n" +
    "\n" +
    "[b]9.4[/b] Encirclement Movement\n" +
    "Any unit(s) may move into and through any grid location that has all of its occupants placed under a town or city, though mechanized units would still be unable to cross a river card (unless an armored engineer card was also played.) Encircled units may only be attacked by enemy units occupying the same grid location. Conversely, the only units the encircled units may attack are enemy units in the same location; the may make combined attacks with friendly units if eligible. Encircled units may not move if any enemy units are present in the grid location. Units can never move into the same location as non-encircled enemy units.\n" +
    "\n" +
    "[b]9.5[/b] Rivers\n" +
    "River terrain always blocks the German player when moving mechanized units.\n" +
    "River terrain never blocks the American player when moving mech units. River terrain with a bridge will still block the German when moving mechanized units, until the city or town card is taken by the German player, or when a Bypass Route card is played, or when a Blitz move takes place, in which cases enemy units are ignored. River terrain with a blown bridge blocks movement of both players, and Blitz movement or Bypass route is not possible. When all German defenders are eliminated on a river terrain area, only American infantry can advance after combat, to retake the grid. After that takeover, American mechanized units may move in the following turn in that area like before.\n" +
    "Mechanized units can attack defenders on an unbridged river, but may not blitz move or advance across that river.";
                break;
            // Combat rules in subsections 10.1 to 10.6, referred to by number from sections 3 and
            // 4. Limits stated here: at most four units or two divisions per attack. Divisional
            // integrity needs three attacking units or two defending units of one division. If
            // armor is not committed, a defending armor value of 4 fires as 2, and 1 stays at 1.
            case 10:
                label.text = "\n" +
    "\n" +
    "[b]10.0 Combat[/b]\n" +
    "\n" +
    "[b]10.1[/b] Friendly units may attack enemy units in adjacent grid locations provided the leg units didn't move and the mechanized units didn't move more than one grid. Units that can't attack, or have attacked already, are not eligible. No more than four units or two divisions may participate in a single attack. Non-divisional units are always considered separate divisions. Units in a single grid location may attack different adjacent locations or encircled units as long as no unit attacks more than once. Units from different grid locations may not combine into attack unless a Famous General or Coordinated Attack card is played.\n" +
    "If there are five or more cards present in an attacking grid location there may be only one attack from that grid.\n" +
    "\n" +
    "[b]10.2[/b] Provided at least one defending unit is within the terrain type it's effects are utilized in combat. Units receive only the terrain cohesion bonus of one card ( or no card ), but combat effects are cumulative from both terrain cards. Losing all units within a terrain type will also mean you lose its effects in combat.\n" +
    "\n" +
    "If all defending units outside the city are eliminated, the attacker can move to encircle the remaining units.\n" +
    "\n" +
    "[b]10.3[/b] To determine the attack strength, total the strength in any one category ( artillery, armor or infantry). That's the total number of dice that will be rolled ( not shown ) during that particular category's segment.\n" +
    "\n" +
    "Terrain will modify those numbers, as well as decisions the players make at each stage.\n" +
    "\n" +
    "A final modifier is given for divisional integrity. That is, when attacking, if three units from the same division are attacking from the same grid location, add one to the total armor strength, and one to the infantry strength. On the defense, only two units of the same division are required to obtain divisional integrity. \n" +
    "\n" +
    "The attacker determines the type of attack he will employ\n" +
    "\n" +
    "[b]10.4[/b] Bombardment\n" +
    "Bombardment means only the artillery fire is exchanged in the attack. \n" +
    "\n" +
    "[b]10.5[/b] Assault\n" +
    "Assault means at least the infantry and artillery fire will be exchanged, plus your armor if committed. \n" +
    "\n" +
    "[b]10.6[/b] Committing Armor\n" +
    "If armor is committed, armor fire is exchanged as usual, but if it is not, no attacking armor is fired but the defender armor fire is reduced by half (to a minimum value of 1).\n" +
    "\n" +
    "Each type of fire is considered simultaneous, so a defending eliminated by attacking fire may still fire its corresponding value before being eliminated. Units are removed at the end of each type of fire.\n" +
    "If all defending units are eliminated, or if all defending units are under city or town cards, the attacker may advance any units from the grid locations that attacked, including units not involved in any other attacks, into the vacated grid location.";
                break;
            // A single paragraph with no subsections. It holds the rule for spreading hits and for
            // removal when hits reach cohesion.
            case 11:
                label.text = "\n" +
    "\n" +
    "[b]11.0 Marking Hits[/b]\n" +
    "\n" +
    "Hits are marked after each round of combat, all units must take at least one hit before any may take a second hit.  If the number of hits equals the cohesion value of a unit, it's eliminated and removed from the game.";
                break;
    // The cases from here on are indented differently from those above, but they build the label
    // text the same way.
    case 12:
        // Supply rules in 12.1 to 12.4. The American edge (row 5 plus the sides of A and F) and
        // the German edge (row 0) use the grid from section 3.
        label.text = "\n"+
            "\n"+
            "[b]12.0 Supply[/b]\n"+
            "\n"+
            "Supply represents the logistical constraints under which any army operates. Supply is checked at the beginning of the Cohesion Check Phase.\n"+
            "In the game, units are supplied as long as they can trace an uninterrupted chain of friendly grid locations to a friendly map edge. \n" +
            "\n"+
            "[b]12.1[/b] Friendly Edges\n"+
            "For American forces this is row 5, and the side of the A and F columns.\n"+
            "For German forces this is row 0.\n" +
            "\n"+
            "[b]12.2[/b] Friendly Grid\n"+
            "A grid is friendly if it's occupied by friendly forces, they were the last to pass through it, or it started friendly and hasn't changed since.\n"+
            "\n"+
            "[b]12.3[/b] Blocked Supply\n"+
            "Enemy forces in an encircled town or city block a line of supply, as do blown bridges not countered by an armored engineer bridge.\n"+
            "\n"+
            "[b]12.4[/b] Out Of Supply Effects\n"+
            "Units that can't trace a supply line may not attack, though they defend normally. \n"+
            "They may move, but only at leg rate, even if they are mechanized units. \n"+
            "Unit recieves one hit, provided that it wouldn't destroy it.\n"+
            "They will remain out of supply for that turn." +
            "";
    break;
    // The victory condition exits units into row 6, one row past the 0–5 grid of section 3.
    // Section 14.4 raises the count from three to six for combined play.
    case 13:
    label.text = "\n" +
    "\n" +
    "[b]13.0 Winning the Game[/b]\n" +
    "\n" +
    "To win the game, the German player must exit three mechanized units from the 5th row to the 6th row. When in the 6th row, those units may not return to play, this must be before the German draw deck is empty. Any other result is an American victory." +
    "";
    break;
    // Rules for playing both areas at once. 14.1 makes column C of the south area and column D of
    // the north area adjacent.
    case 14:
    label.text = "\n"+
    "\n"+
    "[b]14.0 Playing North and South[/b]\n"+
    "\n"+
    "For even more fun, play both the North and South sides at the same time. The rules for this is as follows.\n"+
    "\n"+
    "[b]14.1[/b] The play areas are adjacent. Thus column C of the south area and column D of the north area are adjacent and share all properties of adjacent grids.\n"+
    "\n"+
    "[b]14.2[/b] Event cards from the opposite deck may not be played across the border. Event cards from the deck belonging to a specific play area may be played on any units in their play area.\n"+
    "\n"+
    "[b]14.3[/b] Weather cards are universal to both decks, so weather changes affect both north and south sides.\n"+
    "\n"+
    "[b]14.4[/b] To win, a total of six german mechanized units must be exited in any combination from both decks.";
    break;
    // Special rules that cover mostly the first turn. 15.2 matches the Our River exception written
    // into section 4.4.
    case 15:
    label.text = "\n"+
    "\n"+
    "[b]15.0 Special Rules[/b]\n"+
    "\n"+
    "[b]15.1[/b] Throughout the first turn, no American unit may fire its artillery value.\n"+
    "\n"+
    "[b]15.2[/b] The Our River is considered bridged for the entire game.\n"+
    "\n"+
    "[b]15.3[/b] One additional artillery unit may participate in each German grids initial attack.\n"+
    "\n"+
    "[b]15.4[/b] American infantry units eliminated during the initial German attack get a special chance to reform and return to the game. During the first American Reinforcement Phase, on a successful reform the unit is placed back onto the grid immediately behind the unit's initial deployment area, unless that grid location is German-occupied, in which case it's placed on the grid behind that. The chance of a succesful reform is 1/6.";
    break;
            // For an unknown section the label is cleared, but the width change and table
            // reposition still happen.
            default:
                label.text = string.Empty;
                break;
        }
        // Asks the table to lay out its children again on its next update, so the label's new size
        // is taken into account.
        table.repositionNow = true;
    }

}
