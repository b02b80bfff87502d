/*
 * Subtracts one expression from another and evaluates both against the same context. The notifier
 * type and the unit and location needs are merged from both operands.
 */
using System;
using System.Collections.Generic;

public class ArithDifference : ArithExpr
{
	private ArithExpr left;
	private ArithExpr right;
	
	public ArithDifference(ArithExpr theLeft, ArithExpr theRight)
	{
		left = theLeft;
		right = theRight;
	}
	
	/// <summary>
	/// The left operand's notifier wins when it has one; otherwise the right operand's is returned,
	/// which may itself be NONE.
	/// </summary>
	public override NotifierType findNotifierType()
	{
		NotifierType leftNotifierType = left.findNotifierType();
		NotifierType rightNotifierType = right.findNotifierType();		
		
		if (hasNotifier (leftNotifierType)) {
			return leftNotifierType;
		} else {
			return rightNotifierType;
		}
	}
	
	public override float findValueWithContext(Dictionary<string, System.Object> context)
	{
		// Both sides receive the same context; for example, operands worth 7 and 3 give 4.
		return left.findValueWithContext(context) - right.findValueWithContext(context);
	}
	
	public override string toString()
	{
		// The parentheses keep nested differences unambiguous, for example ((a - b) - c).
		return "(" + left.toString() + " - " + right.toString() + ")";
	}
	
	public override bool needsUnit() {
		return left.needsUnit() ||  right.needsUnit();
	}
	
	public override bool needsLocation() {
		return left.needsLocation() || right.needsLocation ();
	}
}
