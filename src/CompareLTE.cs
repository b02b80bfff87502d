/*
 * Condition that holds when the left side's value does not exceed the right side's; its text form
 * joins the two sides with "<=" and adds no parentheses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NotifierType = ArithExpr.NotifierType;

public class CompareLTE : LogicExpr{

	public CompareLTE(ArithExpr theLeft, ArithExpr theRight){
		left = theLeft;
		right = theRight;
	}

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
		// Equal values pass, e.g. 5 <= 5; NaN on either side fails.
		return leftValue <= rightValue;
	}
	
	public override string toString() {
		return left.toString() + " <= " + right.toString();
	}

	public override bool needsUnit() {
		return (left.needsUnit() || right.needsUnit());
	}
	
	/// <summary>
	/// Either side needing a location makes the condition run per grid.
	/// </summary>
	public override bool needsLocation() {
		return (left.needsLocation() || right.needsLocation());
	}
}
