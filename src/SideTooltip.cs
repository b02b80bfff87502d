/*
 * Shows its tooltip panel while pressed or hovered and hides it on release or hover exit; the
 * label text is set from outside.
 */
using UnityEngine;

public class SideTooltip : MonoBehaviour {
	
	public GameObject panel;
	public UILabel tooltipText;
	void OnPress(bool isDown)
	{
		panel.SetActive(isDown);
	}
	void OnHover(bool isOver)
	{
		panel.SetActive(isOver);
	}
	
	public void SetTooltipText(string text)
	{
		tooltipText.text = text;
	}
}
