/*
 * Resolves a named variable to a float from the evaluation context; its text form is the bare name
 * and it never reports a notifier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArithVariable : ArithExpr{
	
	private string name;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ArithVariable"/> class.
	/// </summary>
	public ArithVariable(string theName){
		name = theName;
	}
	
	public override NotifierType findNotifierType () {
		return NotifierType.NONE;
	}	
	
	/// <summary>
	/// A missing name, a value that is neither float nor string, or an unparsable string all give
	/// 0; only the parse failure is logged.
	/// </summary>
	public override float findValueWithContext(Dictionary<string, object> context) {
		float retVal = 0.0f;
		
		object contextValue;
		if( context.TryGetValue(name, out contextValue) ){
			if( contextValue.GetType() == typeof(float) ){
				retVal = (float)contextValue;
			} else if ( contextValue.GetType() == typeof(string) ){
				if (!float.TryParse((string)contextValue, out retVal)) {
					Debug.LogError("Failed to parse value '" +contextValue+ "'.");				
				}
			}
		}
		return retVal;
	}
	
	private bool definedInContext(Dictionary<string, object> context) {
		return context.ContainsKey(name);
	}
	
	public override string toString() {
		return name;
	}
}
