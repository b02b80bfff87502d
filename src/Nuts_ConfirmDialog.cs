/*
 * Shows a yes/no prompt: Setup places the dialog, sets its text and toggles its collider object,
 * and each button handler hides the dialog before invoking its callback if one is assigned.
 */
using UnityEngine;
using SolneNixRedBlueTools;

public class Nuts_ConfirmDialog : MonoBehaviour {

	public UILabel promptLabel;

	public delegate void ConfirmPressed();
	public ConfirmPressed confirmPressed;
	public delegate void DenyPressed();
	public DenyPressed denyPressed;

	public GameObject colliderObject;

	public void Setup(Vector3 localPosition, string promptText, bool enableCollider = true) {
		transform.localPosition = localPosition;
		promptLabel.text = promptText;
		colliderObject.SetActive(enableCollider);
	}

	public void Confirmed() {
		gameObject.SetActive(false);
		if (confirmPressed != null) {
			confirmPressed();
		}
	}

	public void Denied() {
		gameObject.SetActive(false);
		if (denyPressed != null) {
			denyPressed();
		}
	}
}
