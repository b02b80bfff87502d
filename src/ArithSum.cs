using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Binary sum node; the left operand's notifier type is preferred over the right's.
/// </summary>
public class ArithSum : ArithExpr{
	
	private ArithExpr left;
	private ArithExpr right;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ArithSum"/> class.
	/// </summary>
	/// <param name='theLeft'>
	/// The Left must be an instance
	/// </param>
	/// <param name='theRight'>
	/// The Right must be an instance
	/// </param>
	public ArithSum(ArithExpr theLeft, ArithExpr theRight){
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
	
	public override float findValueWithContext(Dictionary<string, object> context) {		
		return left.findValueWithContext(context) + right.findValueWithContext(context);
	}
	
	public override string toString() {
		// Parenthesised so nested trees print unambiguously, for example "(a + (b * c))".
		return "("+left.toString()+" + "+right.toString()+")";
	}
		
	public override bool needsUnit() {
		return (left.needsUnit() || right.needsUnit());
	}
	
	public override bool needsLocation() {
		return (left.needsLocation() || right.needsLocation());
	}
}
