// Stand-in for NGUI's UITable, UIGrid and NGUIMath: the containers stack their active children downwards by
// the children's widget bounds (in the custom sort order when one is set); the bounds are the boxes of the widgets
// (width x height round their position, pivot Center; scale and rotation are not applied, as in the engine stand-in's
// Transform).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public bool repositionNow;
	public Comparison<Transform> onCustomSort;
	public OnReposition onReposition;

	void Start() { Reposition(); }

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		NGUIMath.Stack(transform, onCustomSort);
		if (onReposition != null) onReposition();
	}
}

public class UIGrid : MonoBehaviour
{
	public bool repositionNow;

	void Start() { Reposition(); }

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition() { NGUIMath.Stack(transform, null); }
}

public static class NGUIMath
{
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		return Calculate(trans, null);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return Calculate(trans, trans);
	}

	// Box of the active widgets under trans, in world space (relativeTo null) or relative to relativeTo's position.
	static Bounds Calculate(Transform trans, Transform relativeTo)
	{
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		Vector3 origin = relativeTo != null ? relativeTo.position : Vector3.zero;
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			Vector3 half = new Vector3(w.width * 0.5f, w.height * 0.5f);
			Vector3 lo = w.transform.position - origin - half, hi = w.transform.position - origin + half;
			if (!any) { min = lo; max = hi; any = true; continue; }
			min = new Vector3(Math.Min(min.x, lo.x), Math.Min(min.y, lo.y), Math.Min(min.z, lo.z));
			max = new Vector3(Math.Max(max.x, hi.x), Math.Max(max.y, hi.y), Math.Max(max.z, hi.z));
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}

	internal static void Stack(Transform parent, Comparison<Transform> sort)
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.gameObject.activeSelf) children.Add(child);
		}
		if (sort != null) children.Sort(sort);
		float y = 0f;
		foreach (Transform child in children)
		{
			Bounds b = CalculateRelativeWidgetBounds(child);
			child.localPosition = new Vector3(-b.center.x, y - b.center.y - b.size.y * 0.5f, child.localPosition.z);
			y -= b.size.y;
		}
	}
}
