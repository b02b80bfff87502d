// Stand-in for NGUI's NGUITools: child creation, parent lookup and activation; sound is silent and the
// editor/change notifications do nothing.
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		// Unlike NGUI's AddChild, this one does not give the child the parent's layer, so the
		// child keeps the prefab's layer.
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (; trans != null; trans = trans.parent)
		{
			T comp = trans.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static void MarkParentAsChanged(GameObject go) { }

	public static AudioSource PlaySound(AudioClip clip) { return null; }

	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch) { return null; }

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetDirty(Object obj) { }
}
