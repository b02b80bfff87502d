/*
 * Every frame, scales this object in x and y by the copied widget's height over 340 (height 680
 * gives 2) and matches its local position.
 */
using UnityEngine;

public class ScaleToCopyOtherUnit : MonoBehaviour
{
    public UIWidget widgetToCopy;
	void Start ()
    {
		
	}

    void Update()
    {
        float aDividend = widgetToCopy.height / 340f;

        gameObject.transform.localScale = new Vector3(aDividend,aDividend,1f);
        gameObject.transform.localPosition = widgetToCopy.transform.localPosition;
    }
}
