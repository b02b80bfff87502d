/*
 * Base for comparison conditions, holding the two compared arithmetic sides and default answers
 * that each comparison overrides: false, no notifier, empty text, and no unit or location need.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LogicExpr {
	
	public ArithExpr left;
	public ArithExpr right;
	

	public LogicExpr(){		
	}
	
	/// <summary>
	/// Anything but NONE counts.
	/// </summary>
	public bool hasNotifier( ArithExpr.NotifierType type){
		return ( type != ArithExpr.NotifierType.NONE );
	}
	
	public virtual bool findValueWithContext(Dictionary<string, object> context) {
		return false;
	}
	
	public virtual ArithExpr.NotifierType findNotifierType () {
		return ArithExpr.NotifierType.NONE;
	}	

	public virtual string toString() {
		return System.String.Empty;
	}
	
	public virtual bool needsUnit() {
		return false;
	}
	
	public virtual bool needsLocation() {
		return false;
	}	
}
