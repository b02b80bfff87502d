/*
 * A serializable set of four pixel-free integer insets with value equality. Equals compares all
 * four sides, and == and != route through static object.Equals, so null on either side is handled.
 */
using System;

[Serializable]
public class UniWebViewEdgeInsets
{
	public int top;
	public int left;
	public int bottom;
	public int right;

	public UniWebViewEdgeInsets (int aTop, int aLeft, int aBottom, int aRight)
	{
		top = aTop;
		left = aLeft;
		bottom = aBottom;
		right = aRight;
	}

	public override int GetHashCode()
	{
		// The hash is the sum of the sides, so (1,2,3,4) and (4,3,2,1) both hash from 10; equal
		// insets still always get equal hashes.
		return (top + left + bottom + right).GetHashCode();
	}

	public override bool Equals(object obj)
	{
		if (obj == null || GetType() != obj.GetType()) {
			return false;
		}

		UniWebViewEdgeInsets comObj = (UniWebViewEdgeInsets)obj;
		return (top == comObj.top && left == comObj.left && bottom == comObj.bottom && right == comObj.right) ? true : false ;
	}

	public static bool operator == (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) {
		// object.Equals gives true for two nulls and false for one null, and otherwise calls the
		// override above.
		return Equals(inset1, inset2);
	}

	public static bool operator != (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) {
		return !Equals(inset1, inset2);
	}
}
