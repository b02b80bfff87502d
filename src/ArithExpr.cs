/*
 * Base node of a float expression tree. Subclasses override evaluation against a context
 * dictionary, text rendering, the notifier type and whether a unit or location is needed. The
 * defaults here give 0, an empty string, NONE and false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArithExpr
{
	public enum NotifierType {NONE, UNIT_MOVED, UNIT_ATTACKED, UNIT_BLITZED,
		UNIT_ATTACKED_BY_UNITS, UNITS_IN_ATTACK, UNIT_MOVED_FROM, WEATHER}
	public NotifierType notifierType;
	
	public ArithExpr()
	{
	}
	
	/// <summary>
	/// Any value other than NONE counts as having a notifier.
	/// </summary>
	public bool hasNotifier(NotifierType type) {
		return type != NotifierType.NONE;
	}
	
	public virtual NotifierType findNotifierType()
	{
		return NotifierType.NONE;
	}
	
	public virtual float findValueWithContext(Dictionary<string, System.Object> context)
	{
		return 0;
	}
	
	public virtual string toString()
	{
		return "";
	}
	
	
	public virtual bool needsUnit() {
		return false;
	}
	
	public virtual bool needsLocation() {
		return false;
	}	
}
