using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// Parses card condition strings and evaluates them against grid positions and cards.
/// </summary>
public class EntityListManager : MonoBehaviour {
	
	Dictionary<string, object> contextBaseDictionary = new Dictionary<string, object>();
	Dictionary<string, object> contextAdditionalDictionary = new Dictionary<string, object>();
		
	static string equalsString = "==";
	static string notEqualString = "!=";
	static string lessEqualsString = "<=";
	static string greaterEqualsString = ">=";
	static string lessString = "<";
	static string greaterString = ">";

	/// <summary>
	/// Every evaluation context is copied from this base, so TRUE and FALSE resolve as 1 and 0 in
	/// every condition.
	/// </summary>
	void Start () {
		contextBaseDictionary.Add("TRUE", 1.0f);
		contextBaseDictionary.Add("FALSE", 0.0f);
	}
	
	public void ParseCard(string stringToParse, Card card){
		LogicExpr expr = Parse(stringToParse);

		// A side that did not parse leaves the condition out, as a string that is not one comparison does.
		if( expr != null && card != null && ((Evaluator)expr.left).isValid() && ((Evaluator)expr.right).isValid() ){
			ArithExpr.NotifierType type = expr.findNotifierType();

			// A weather condition is stored both as a notifier and as a condition. Other notifier
			// conditions are stored only as notifiers, and plain ones only as conditions.
			if( type == ArithExpr.NotifierType.WEATHER ){
				// Weather needs to start off the evaluation process.
				card.AddNotifier(type);
				card.AddCondition(expr);
			} else if ( type != ArithExpr.NotifierType.NONE ) {							
				card.AddNotifier( type );
			} else {
				card.AddCondition( expr );
			}
		}
	}
	
	
	public bool EvaluateConditions(List<LogicExpr> conditions, 
		List<Nuts_GridPosition> triggeredGrids, List<Card> triggeredCards,
		out List<Nuts_GridPosition> validGrids, out List<object> validCards ){
		
		validCards = null;
		validGrids = null;

		// No conditions means everything passes; both out lists are then left null.
		if( conditions == null || conditions.Count == 0){
			return true;
		}
		
		bool hasUnitCondition = false;
		bool hasLocationCondition = false;
		foreach( LogicExpr condition in conditions ){
			// Conditions that need neither a unit nor a location are checked once against the base
			// context, and any false one fails the whole set.
			if( condition.needsLocation() || condition.needsUnit() ){
				if( condition.needsLocation() ){
					hasLocationCondition = true;
				}
				if( condition.needsUnit() ){
					hasUnitCondition = true;
				}			
			} else if ( ! condition.findValueWithContext(contextBaseDictionary) ){
				// An invalid generic value so all is lost.
				return false;
			}
		}
		validGrids = EvaluateGrids(conditions, triggeredGrids, triggeredCards);
		validCards = EvaluateCardsAtGrids(conditions, validGrids, triggeredCards);
		
		// With a unit condition, the grids are narrowed to those holding at least one surviving
		// card, with no duplicates.
		if(hasUnitCondition){
			// Clear the grids
			validGrids.Clear();
			// Only check cards that are also valid
			foreach( Card card in validCards){
				Nuts_GridPosition position = card.GetNutsGrid();
				if( position != null && ! validGrids.Contains(position) ){
					validGrids.Add(position);
				}
			}
		}
		// A set with neither kind of condition still succeeds, even when both lists are empty.
		bool locationSuccess = (!hasLocationCondition || validGrids.Count > 0);
		bool unitSuccess = (!hasUnitCondition || validCards.Count > 0);
		return locationSuccess && unitSuccess;
	}
	
	List<Nuts_GridPosition> EvaluateGrids(List<LogicExpr> conditions, List<Nuts_GridPosition> triggeredGrids, 
		List<Card> triggeredCards){

		// Populate a list with possible grids that we can eliminate to make the search faster
		List<Nuts_GridPosition> validGridPositions = null;
		
		// ?: We already know some grids that the active card is on or has targeted.
		if( triggeredGrids != null && triggeredGrids.Count > 0){
			// Make a copy of the triggered grid positions to consider for eliminating/keeping.
			validGridPositions = new List<Nuts_GridPosition>(triggeredGrids);
		} else if ( triggeredCards != null && triggeredCards.Count > 0){
			// Make a list of all the grids the active cards are on.
			validGridPositions = new List<Nuts_GridPosition>();
			foreach( Card card in triggeredCards){
				Nuts_GridPosition position = card.GetNutsGrid();
				if( position != null && ! validGridPositions.Contains(position) ){
					validGridPositions.Add(position);
				}
			}
		} else {
			// Find all the grids to work through
			GameGridManager theGridManager = GameObject.FindObjectOfType<GameGridManager>();
			validGridPositions = new List<Nuts_GridPosition>(theGridManager.activeGrids);
		}
		
		// Update the valid grids given the current context and the conditions required.
		contextAdditionalDictionary = new Dictionary<string, object>(contextBaseDictionary);
		foreach( LogicExpr condition in conditions ){
			if( condition.needsLocation() ){
				// The loop runs backwards so RemoveAt does not skip the next element.
				for (int i = validGridPositions.Count-1; i >= 0; i--){
					Nuts_GridPosition level = validGridPositions[i];
					contextAdditionalDictionary["nutsGridLocation"] = level;
					if(!condition.findValueWithContext(contextAdditionalDictionary)){
						validGridPositions.RemoveAt(i);
						// Stopping at empty skips the remaining conditions; an empty list fails
						// either way.
						if( validGridPositions.Count == 0 ){
							return validGridPositions;
						}
					}
				}
			}
		}
		return validGridPositions;
	}
	
	List<object> EvaluateCardsAtGrids(List<LogicExpr> conditions, List<Nuts_GridPosition> grids, 
		List<Card> triggeredCards){

		List<object> validCards = new List<object>();
		
		foreach( Nuts_GridPosition gridPos in grids){
			// Get contents
			if( triggeredCards == null || triggeredCards.Count == 0 ){
				validCards.AddRange( gridPos.FindAll(Nuts_GridPosition.FindCards) );
			} else {
				List<object> potentialCards = gridPos.FindAll(Nuts_GridPosition.FindCards);
				// Only cards that are on the grid and also in the triggered list are kept.
				foreach( Card potentialCard in potentialCards ){
					if( triggeredCards.Contains( potentialCard ) ){
						validCards.Add(potentialCard);
					}
				}
			} 			
		}
		// Special case: when we have conditions on a grid discard that don't need to be refreshed
		// each time but that will change when cards are discarded.
		if( conditions.Count > 0 ){
			LogicExpr firstCondition = conditions[0];
			// Only the first condition's text is checked; when it mentions getDeadCards, the grid
			// cards are replaced by the dead-card units.
			if( firstCondition.toString().Contains("getDeadCards") ){
				GameGridManager theGridManager = GameObject.FindObjectOfType<GameGridManager>();
				validCards = theGridManager.deadCards.cards.FindAll(Nuts_GridPosition.FindUnits);				
			}
		}
		
		// Update the valid cards given the current context and the conditions required.
		contextAdditionalDictionary = new Dictionary<string, object>(contextBaseDictionary);
		foreach( LogicExpr condition in conditions ){
			if( condition.needsUnit() ){
				// The loop runs backwards so RemoveAt does not skip the next element.
				for (int i = validCards.Count-1; i >= 0; i--){
					contextAdditionalDictionary["card"] = validCards[i];
					if(!condition.findValueWithContext(contextAdditionalDictionary)){
						validCards.RemoveAt(i);
						if( validCards.Count == 0 ){
							return validCards;
						}
					}
				}
			}
		}
		return validCards;
	}
	
	LogicExpr Parse(string stringToParse){
		LogicExpr rootExpression = null;
		// Supported operators are:
		// <
		// <=
		// >
		// >= 
		// ==
		// !=
		
		if( stringToParse.Contains(equalsString) ){
			string[] comparisonParts = Regex.Split(stringToParse, equalsString);
			// Any count other than two parts, as in "a == b == c", leaves the result null, and the
			// caller then skips the card.
			if( comparisonParts.Length == 2 ){
				rootExpression = new CompareE( 
					new Evaluator(comparisonParts[0]),
					new Evaluator(comparisonParts[1]) );
			}
		} else if ( stringToParse.Contains(notEqualString) ){
			string[] comparisonParts = Regex.Split(stringToParse, notEqualString);
			if( comparisonParts.Length == 2 ){
				rootExpression = new CompareNE( 
					new Evaluator(comparisonParts[0]),
					new Evaluator(comparisonParts[1]) );
			}
		} else if ( stringToParse.Contains(lessEqualsString) ){
			string[] comparisonParts = Regex.Split(stringToParse, lessEqualsString);
			if( comparisonParts.Length == 2 ){
				rootExpression = new CompareLTE( 
					new Evaluator(comparisonParts[0]),
					new Evaluator(comparisonParts[1]) );
			}
		} else if ( stringToParse.Contains(greaterEqualsString) ){
			string[] comparisonParts = Regex.Split(stringToParse, greaterEqualsString);
			if( comparisonParts.Length == 2 ){
				rootExpression = new CompareGTE( 
					new Evaluator(comparisonParts[0]),
					new Evaluator(comparisonParts[1]) );
			}
		} else if ( stringToParse.Contains(lessString) ){
			string[] comparisonParts = Regex.Split(stringToParse, lessString );
			if( comparisonParts.Length == 2 ){
				rootExpression = new CompareLT( 
					new Evaluator(comparisonParts[0]),
					new Evaluator(comparisonParts[1]) );
			}
		} else if ( stringToParse.Contains(greaterString) ){
			string[] comparisonParts = Regex.Split(stringToParse, greaterString );
			if( comparisonParts.Length == 2 ){
				rootExpression = new CompareGT( 
					new Evaluator(comparisonParts[0]),
					new Evaluator(comparisonParts[1]) );
			}
		}
		return rootExpression;
	}	
	
}
