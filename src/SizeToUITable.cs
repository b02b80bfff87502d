/*
 * Fits a background sprite around a UITable by recentring and resizing it whenever the table
 * repositions: once at Start and again on each onReposition.
 */
using UnityEngine;

public class SizeToUITable : MonoBehaviour {
	public UITable table;
	public UISprite sprite;
	
	void Start () {
		table.onReposition += TableRepositioned;
		TableRepositioned();
	}
	
	void TableRepositioned()
	{
		Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(table.transform);
		
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(table.transform);
		
		sprite.transform.position = b.center;
		// The world-space bounds give the centre and the table-local bounds give the size, padded
		// by 25 on each axis; for example, a 200.4 by 80 table yields a 226 by 105 sprite.
		sprite.height = Mathf.CeilToInt(bounds.size.y) + 25;
		sprite.width = Mathf.CeilToInt(bounds.size.x) + 25;
	}
}
