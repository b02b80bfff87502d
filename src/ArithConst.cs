/*
 * Leaf of the expression tree that holds a fixed float. It ignores the context, reports no
 * notifier and needs neither a unit nor a location.
 */
using System;
using System.Collections.Generic;

public class ArithConst : ArithExpr
{
	private float value;
	
	public ArithConst(float theValue)
	{
		value = theValue;
	}
	
	public override float findValueWithContext(Dictionary<string, System.Object> context)
	{
		return value;
	}
	
	public override NotifierType findNotifierType()
	{		
		return NotifierType.NONE;
	}
	
	public override string toString()
	{
		// Formatting follows float.ToString under the current culture, so the decimal separator
		// can vary.
		return value.ToString();
	}
	
	public override bool needsLocation()
	{
		return false;
	}
	
	public override bool needsUnit()
	{
		return false;
	}
}
