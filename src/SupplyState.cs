/*
 * Shows a map square's supply state. The state stored by SetState picks a team colour.
 * UpdateStateVisuals then chooses between four corner occupied markers when units are present and
 * a single supply tile when they are not. SetState and Start always redraw as though no units are
 * present, so callers pass true to UpdateStateVisuals to show the markers. Unclaimed and Encircled
 * change nothing, so sprites enabled by an earlier German or American state stay as they were.
 */
using UnityEngine;

public class SupplyState : MonoBehaviour {
	public UISprite topLeftSprite; //Back (from backwards view), Left in Unity.
	public UISprite topRightSprite; //Right
	public UISprite bottomLeftSprite; //Left in Unity
	public UISprite bottomRightSprite; //Right
	public UISprite supplyTile; //The pretty NSEW icon.
			
	public SupplyStates currentState;
	
	/// <summary>
	/// Reddish tint (1, 0.33, 0.33) for German supply; the American tint below is cyan (0.33, 1,
	/// 1).
	/// </summary>
	public Color germanSupplyColor = new Color(1, 1/3f, 1/3f);
	public Color americanSupplyColor = new Color(1/3f, 1 , 1);
	
	void Start () {
		UpdateStateVisuals(false);
	}
	
	/// <summary>
	/// Redraws with hasUnits false, so occupied markers are replaced by the supply tile until
	/// UpdateStateVisuals(true) is called again.
	/// </summary>
	public void SetState(SupplyStates state)
	{
		currentState = state;
		UpdateStateVisuals(false);
	}
	
	/// <summary>
	/// Shows the occupied markers in team colour when units are present, otherwise the supply tile in team colour.
	/// </summary>
	public void UpdateStateVisuals(bool hasUnits)
	{
		switch(currentState)
		{
		case SupplyStates.Unclaimed:
			//Show nothing.
			break;
		
		case SupplyStates.German:
			// With units, all four corners get the occupied sprite in team colour and the tile is
			// hidden; without units, the corners are hidden and the tile is tinted and shown.
			if(hasUnits)
			{
				topLeftSprite.enabled = true;
				topRightSprite.enabled = true;
				bottomLeftSprite.enabled = true;
				bottomRightSprite.enabled = true;
				topLeftSprite.color = germanSupplyColor;
				topLeftSprite.spriteName = "hud_map_occupied";
				topRightSprite.color = germanSupplyColor;
				topRightSprite.spriteName = "hud_map_occupied";
				bottomLeftSprite.color = germanSupplyColor;
				bottomLeftSprite.spriteName = "hud_map_occupied";
				bottomRightSprite.color = germanSupplyColor;
				bottomRightSprite.spriteName = "hud_map_occupied";
				supplyTile.enabled = false;
			}
			else
			{
				topLeftSprite.enabled = false;
				topRightSprite.enabled = false;
				bottomLeftSprite.enabled = false;
				bottomRightSprite.enabled = false;
				supplyTile.color = germanSupplyColor;
				supplyTile.enabled = true;
			}
			break;
		
		// Same steps as the German case, using the American colour.
		case SupplyStates.American:
			if(hasUnits)
			{
				topLeftSprite.enabled = true;
				topRightSprite.enabled = true;
				bottomLeftSprite.enabled = true;
				bottomRightSprite.enabled = true;
				topLeftSprite.color = americanSupplyColor;
				topLeftSprite.spriteName = "hud_map_occupied";
				topRightSprite.color = americanSupplyColor;
				topRightSprite.spriteName = "hud_map_occupied";
				bottomLeftSprite.color = americanSupplyColor;
				bottomLeftSprite.spriteName = "hud_map_occupied";
				bottomRightSprite.color = americanSupplyColor;
				bottomRightSprite.spriteName = "hud_map_occupied";
				supplyTile.enabled = false;
			}
			else
			{
				topLeftSprite.enabled = false;
				topRightSprite.enabled = false;
				bottomLeftSprite.enabled = false;
				bottomRightSprite.enabled = false;
				supplyTile.color = americanSupplyColor;
				supplyTile.enabled = true;
			}
			break;
		
		// Like Unclaimed, leaves every sprite as it is.
		case SupplyStates.Encircled:
			break;
		}
	}
	
	public enum SupplyStates
	{
		Unclaimed,
		German,
		American,
		Encircled,
	}
}
