/*
 * Every frame, copies the reference label's font size onto each listed label that is active,
 * enabled and has non-empty text.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnifyFontSize : MonoBehaviour {
  public UILabel labelToCopy;
  public List<UILabel > labelsToUnify = new List<UILabel>();

  void Update () {
  foreach(UILabel label in labelsToUnify){
     
     if ( label.isActiveAndEnabled  && !string.IsNullOrEmpty( label.text ) ) {
      label.fontSize =  labelToCopy.fontSize;
     }
  }
  
  }
}
