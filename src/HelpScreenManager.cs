/*
 * Pages through a list of help images with left and right buttons, hiding each button at its end
 * of the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpScreenManager : MonoBehaviour 
{
	public GameObject leftButton;
	public GameObject rightButton;
	public UI2DSprite sprite;
	public List<Sprite> sprites;
	private int currentSprite = 0;
	
	public void OnRight ()
	{
		currentSprite++;

		UpdateSprite();
	}
	
	public void OnLeft()
	{
		currentSprite--;

		UpdateSprite();
	}
	
	private void UpdateSprite()
	{
		// With 5 sprites, right hides at index 4 and left at index 0, so the buttons cannot move
		// the index out of range.
		rightButton.SetActive(currentSprite < sprites.Count - 1);
		leftButton.SetActive(currentSprite > 0);
		
		// UpdateSprite runs only on button presses, so the buttons' first state comes from the
		// scene.
		sprite.sprite2D = sprites[currentSprite];
	}

	public void OnHide()
	{
		this.gameObject.SetActive(false);
	}
}
