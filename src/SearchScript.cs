/*
 * Shows every child of the list holder when the input is empty, otherwise only children whose
 * names contain the typed text, then asks the grid to reposition.
 */
using UnityEngine;
using System.Collections.Generic;

public class SearchScript : MonoBehaviour {

	public UIInput inputScript;

	public UIGrid listHolder;

	public void OnChange(){
		
	Debug.Log("input typed:" + inputScript.value);
	
	List<Transform> children = new List<Transform>();
	
	for (int j = 0; j < listHolder.transform.childCount; j++) {
		children.Add(listHolder.transform.GetChild(j));
	}
	
	if(inputScript.value == string.Empty){
	foreach (Transform child in children)
		{
			child.gameObject.SetActive(true);
		}
	}else{
		foreach (Transform child in children)
		{
			// Case-sensitive substring match on the child's name.
			if(child.name.Contains(inputScript.value))
			{
				child.gameObject.SetActive(true);
			}else{
				child.gameObject.SetActive(false);
			}
		}
	}
	listHolder.repositionNow = true;
	}
}
