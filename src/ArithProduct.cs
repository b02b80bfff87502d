using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Binary product node; the notifier type and the unit and location needs of either operand carry
/// up to the node.
/// </summary>
public class ArithProduct : ArithExpr{
	
	private ArithExpr left;
	private ArithExpr right;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ArithProduct"/> class.
	/// </summary>
	/// <param name='theLeft'>
	/// The Left must be an instance
	/// </param>
	/// <param name='theRight'>
	/// The Right must be an instance
	/// </param>
	public ArithProduct(ArithExpr theLeft, ArithExpr theRight){
		left = theLeft;
		right = theRight;
	}
	
	/// <summary>
	/// The left operand wins when both carry a notifier, so only one notifier type is ever
	/// reported.
	/// </summary>
	public override NotifierType findNotifierType () {
		NotifierType leftType = left.findNotifierType();
		NotifierType rightType = right.findNotifierType();
		
		if( hasNotifier(leftType) ){
			return leftType;
		}
		return rightType;
	}	
	
	public override float findValueWithContext(Dictionary<string, object> context) {		
		return left.findValueWithContext(context) * right.findValueWithContext(context);
	}
	
	public override string toString() {
		// Parenthesised so nested trees print unambiguously, for example "((a + b) * 2)".
		return "("+left.toString()+" * "+right.toString()+")";
	}

	public override bool needsUnit() {
		return (left.needsUnit() || right.needsUnit());
	}
	
	public override bool needsLocation() {
		return (left.needsLocation() || right.needsLocation());
	}
}
