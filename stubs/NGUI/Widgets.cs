// Stand-in for NGUI's widgets (UIRect, UIWidget, UIBasicSprite, UISprite, UI2DSprite, UILabel, UIAtlas, NGUIText):
// they only hold their state (text, colour, size, anchors, sprite); nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }

	// Anchors are only held; no layout follows from them.
	public void ResetAnchors() { }
}

public class UIWidget : UIRect
{
	/// <summary>
	/// Only Center exists here, while NGUI's Pivot has nine values.
	/// </summary>
	public enum Pivot { Center }

	[field: SerializeField] public Color color { get; set; } = Color.white;
	[field: SerializeField] public int depth { get; set; }
	[field: SerializeField] public int width { get; set; } = 100;
	[field: SerializeField] public int height { get; set; } = 100;
	[field: SerializeField] public Pivot pivot { get; set; } = Pivot.Center;

	public override float alpha
	{
		get { return color.a; }
		set { Color c = color; c.a = value; color = c; }
	}
}

public abstract class UIBasicSprite : UIWidget
{
	/// <summary>
	/// NGUI's AdvancedType also has Tiled.
	/// </summary>
	public enum AdvancedType { Invisible, Sliced }

	public AdvancedType leftType = AdvancedType.Sliced;
	public AdvancedType rightType = AdvancedType.Sliced;
}

public class UISprite : UIBasicSprite
{
	[field: SerializeField] public UIAtlas atlas { get; set; }
	[field: SerializeField] public string spriteName { get; set; }
}

public class UI2DSprite : UIBasicSprite
{
	[field: SerializeField] public Sprite sprite2D { get; set; }
}

public class UILabel : UIWidget
{
	[field: SerializeField] public string text { get; set; } = "";
	[field: SerializeField] public int fontSize { get; set; } = 16;
	[field: SerializeField] public NGUIText.Alignment alignment { get; set; }
}

public class UIAtlas : MonoBehaviour
{
}

public static class NGUIText
{
	/// <summary>
	/// NGUI's Alignment also has Left, Center and Justified.
	/// </summary>
	public enum Alignment { Automatic, Right }
}
