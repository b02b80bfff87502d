using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Binary remainder node; it follows the same notifier and needs rules as the other arithmetic
/// nodes.
/// </summary>
public class ArithRemainder : ArithExpr{
	
	private ArithExpr left;
	private ArithExpr right;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ArithRemainder"/> class.
	/// </summary>
	/// <param name='theLeft'>
	/// The Left must be an instance
	/// </param>
	/// <param name='theRight'>
	/// The Right must be an instance
	/// </param>
	public ArithRemainder(ArithExpr theLeft, ArithExpr theRight){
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
		// Float remainder takes the sign of the left operand, so -7 % 3 gives -1; a zero divisor
		// gives NaN.
		return left.findValueWithContext(context) % right.findValueWithContext(context);			
	}
	
	public override string toString() {
		return "("+left.toString()+" % "+right.toString()+")";
	}

	public override bool needsUnit() {
		return (left.needsUnit() || right.needsUnit());
	}
	
	public override bool needsLocation() {
		return (left.needsLocation() || right.needsLocation());
	}
}
