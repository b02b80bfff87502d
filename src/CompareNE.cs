/*
 * Condition that holds when the two sides evaluate to different floats in one context.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NotifierType = ArithExpr.NotifierType;

public class CompareNE : LogicExpr{

	public CompareNE(ArithExpr theLeft, ArithExpr theRight){
		left = theLeft;
		right = theRight;
	}

	/// <summary>
	/// The left side's notifier type is preferred; the right side's is returned only when the left
	/// reports NONE.
	/// </summary>
	public override NotifierType findNotifierType () {
		NotifierType leftType = left.findNotifierType();
		NotifierType rightType = right.findNotifierType();
		if( hasNotifier(leftType) ){
			return leftType;
		}
		return rightType;
	}	
	
	public override bool findValueWithContext(Dictionary<string, object> context) {
		float leftValue = left.findValueWithContext(context);
		float rightValue = right.findValueWithContext(context);
		// Exact comparison with no tolerance; unlike the other comparisons, NaN on either side
		// makes this true.
		return leftValue != rightValue;
	}
	
	public override string toString() {
		return left.toString() + " != " + right.toString();
	}

	public override bool needsUnit() {
		return (left.needsUnit() || right.needsUnit());
	}
	
	public override bool needsLocation() {
		return (left.needsLocation() || right.needsLocation());
	}
}
