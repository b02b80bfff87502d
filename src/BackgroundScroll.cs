using UnityEngine;

/// <summary>
/// Script to cause the background (or border gizmo) art to move along the screen.
/// </summary>
public class BackgroundScroll : MonoBehaviour {
    public UIRoot root;               //  the root transform this needs to fit.
    public UI2DSprite sprite;       //  the sprite we're being applied to.
    public bool tween = true;       //   do we tween it for the motion effect? Tried several variants of tween and the current one seemed best.

    /// <summary>
    /// Sets up the sprite's width, height, and tween.
    /// </summary>
    void Start() {

        int root_height = root.activeHeight;
        // Example: an activeHeight of 720 on a 1080-pixel screen gives 0.667, so a 1920-pixel-wide
        // screen is 1280 root units wide.
        var act = (float)root.activeHeight / (float)Screen.height;       //	the scale factor of the root vs the actual screen height

        sprite.height = root_height;                 //we want to make the gizmo art as tall as the screen, that is to say the same height as the root
        sprite.width = Mathf.FloorToInt(root_height * 2.11157f);   //fit the aspect ratio, pre-determined

        var sw_havl = Mathf.Ceil(Screen.width * act);                //	the screen's width in units of the root's scale

        if ( tween ) {
            // Over 30 seconds the sprite slides from right edges aligned to left edges aligned,
            // and PingPong then sends it back.
            TweenPosition sspriteMove = TweenPosition.Begin(sprite.gameObject, 30f, new Vector3(-sw_havl / 2f + sprite.width / 2f, 0)); //if you do tween it, set the ending you wish to tween to here
            sspriteMove.from = new Vector3(sw_havl / 2f - sprite.width / 2f, 0); 		//	the starting point!  pretty happy with how this abructly starts
            sspriteMove.style = UITweener.Style.PingPong;
        }
    }
}
