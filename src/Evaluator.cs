using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Parses an infix arithmetic string into an ArithExpr tree by way of a postfix queue.
/// </summary>
public class Evaluator : ArithExpr {

	enum State {
		kStart,
		kNumber,
		kFunctionName,
		kFunctionParams,
		kFail
	};

	enum VariableState {
		kStart,
		kName,
		kEnd,
		kFail
	};
	
	private bool valid;
	public ArithExpr expression;
	
	
	public Evaluator(string theExpression){
		valid = true;
				
		// Split the string into tokens
		List<string> tokens = tokeniseExpression( theExpression);
		
		// ?: nothing valid
		if( valid && tokens.Count == 0 ){
			Debug.LogError("Can't parse '"+theExpression+"': No valid tokens.");			
			valid = false;
		}
		
		// Parse the expression
		List<object> postfixQueue = new List<object>();
		List<object> operatorStack = new List<object>();
		
		foreach(string token in tokens) {
			float value;
			// ?: token is a number
			if( float.TryParse(token, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ){
				postfixQueue.Add ( new ArithConst(value) );
			// ?: token is an operator
			} else if( token.Length == 1 ) {
				if( token == "(") {
					operatorStack.Add( token );
				} else if ( token == "+" | token == "-" | token == "*" | token == "/" | token == "%") {
					// Check any operators on the stack.
					bool goAgain = true;
					while( goAgain ){
						goAgain = false;
						if( operatorStack.Count > 0 ){
							string topOfStack = operatorStack[operatorStack.Count-1].ToString();
							// ?: If the operator on the stack binds at least as tightly then we pop it off the stack and into the queue
							if( topOfStack != "(" && ( topOfStack == "*" | topOfStack == "/" | topOfStack == "%" | token == "+" | token == "-" ) ) {
								postfixQueue.Add( operatorStack[operatorStack.Count-1] );
								operatorStack.RemoveAt(operatorStack.Count-1);
								goAgain = true;
							}
						}
					}
					operatorStack.Add( token );					
				}	else if( token == ")" ) {
					bool goAgain = true;
					while (goAgain) {
						goAgain = false;
						if( operatorStack.Count > 0 ){
							string topOfStack = operatorStack[operatorStack.Count-1].ToString();
							if( topOfStack != "(" ){
								postfixQueue.Add( operatorStack[operatorStack.Count-1] );
								goAgain = true;
							}
							// This runs for the "(" too, so the matching open paren is discarded
							// once the operators above it are moved.
							operatorStack.RemoveAt(operatorStack.Count-1);
						}
					}						
				} else {
					Debug.LogError("Can't parse '"+theExpression+"': Unrecognised operator '"+token+"'.");			
					valid = false;
				}
			// ?: Token is not a single character.
			} else if( token.Length > 1 ) {
				// Multi-character tokens are tried as a call first, then as a plain variable name.
				CallToken functionToken = new CallToken(token);
				if( functionToken.valid() ){
					// ?: Token is a function.
					postfixQueue.Add( new ArithFunction(functionToken));
				} else {
					// ?: Check if token is a variable
					string variableName = parseVariableName(token);
					if( variableName != string.Empty ){
						postfixQueue.Add( new ArithVariable(variableName));
					} else {
						Debug.LogError("Can't parse '"+theExpression+"': Unrecognised token '"+token+";.");		
						valid = false;
					}
				}
			}
		}
		// Empty operator stack into the postfix queue reverse order
		while( operatorStack.Count > 0 ){
			postfixQueue.Add ( operatorStack[operatorStack.Count -1] );
			operatorStack.RemoveAt(operatorStack.Count-1);
		}
		//  Parse the postfix queue
		List<object> evalStack = new List<object>();

		foreach( object entry in postfixQueue ) {
			// Anything that is not an ArithExpr in the queue is an operator string.
			if( entry.GetType().IsSubclassOf(typeof(ArithExpr) ) ){
				evalStack.Add( entry);
			} else {
				// A leading minus has one value under it and negates it, as in "-1" or "-1 + 2".
				if( evalStack.Count == 1 && entry.ToString() == "-" ){
					evalStack[0] = new ArithDifference(new ArithConst(0), evalStack[0] as ArithExpr);
				} else if( evalStack.Count < 2 ){
					Debug.LogError("Can't parse '"+theExpression+"': Too few input values.");	
					valid = false;
				} else {
					ArithExpr rightOp = evalStack[evalStack.Count-1] as ArithExpr;
					evalStack.RemoveAt(evalStack.Count-1);
					ArithExpr leftOp = evalStack[evalStack.Count-1] as ArithExpr;
					evalStack.RemoveAt(evalStack.Count-1);			
				
					// The first character picks the operation; postfix order makes rightOp the
					// value pushed last.
					char opCode = entry.ToString()[0];
					ArithExpr operation = null;
					switch (opCode){
					case '+':
					    operation = new ArithSum(leftOp, rightOp);
						break;
					case '-':
						operation = new ArithDifference(leftOp, rightOp);
						break;
					case '*':
						operation = new ArithProduct(leftOp, rightOp);
						break;
					case '/':
						operation = new ArithQuotient(leftOp, rightOp);
						break;
					case '%':
						operation = new ArithRemainder(leftOp, rightOp);
						break;
					default:
						Debug.LogError("Unhandled operator:" + opCode);
						break;
					}	
					if( operation != null ) {
						evalStack.Add (operation );	
					}
				}
			}
		}
		// Return the result
		if( evalStack.Count > 1) {
			Debug.LogError("Can't parse '"+theExpression+"': Too many input values.");	
		}
		// Any extra values beyond the first are dropped. With none, the expression is invalid.
		if( evalStack.Count > 0 ){
			expression = evalStack[0] as ArithExpr;
		} else {
			valid = false;
		}
	}

	public bool isValid () {
		return valid;
	}

	
	/// <summary>
	/// Accepts letters, optionally followed by trailing whitespace. Leading non-letters are skipped
	/// rather than rejected, and letters followed by a digit fail, returning empty.
	/// </summary>
	string parseVariableName(string token){
		
		string variableName = string.Empty;
		
		VariableState state = VariableState.kStart;	
		
		int startPos = 0;
		int endPos = 0;
		
		for (int c = 0; c < token.Length; c ++) {
			char inputChar = token[c];
			switch(state){
			case VariableState.kStart:
				// ?: first character must be alpha only
				if( ( inputChar >= 'a' && inputChar <= 'z' ) 
					|| ( inputChar >= 'A' && inputChar <= 'Z' ) ) {
					startPos = c;
					state = VariableState.kName;
				}
				break;
			case VariableState.kName:

				// ?: if alphanumeric, continue
				if( ( inputChar >= 'a' && inputChar <= 'z' ) 
					|| ( inputChar >= 'A' && inputChar <= 'Z') ) {
				} 
				// ?: if whitespace, end it
				else if( char.IsWhiteSpace(inputChar) ){
					state = VariableState.kEnd;
					endPos = c;
				} 
				// ?: otherwise fail
				else {
					state = VariableState.kFail;
				}
				break;
			case VariableState.kEnd:
				if( ! char.IsWhiteSpace(inputChar) ){
					state = VariableState.kFail;
				}
				break;
			case VariableState.kFail:
				break;
			} // switch(state)
		}
		
		
		if( state == VariableState.kName ) {
			endPos = token.Length;
		}
		
		// A name that ends at the end of the token uses the token length as its end.
		if( ( state == VariableState.kName || state == VariableState.kEnd ) 
			&& ( endPos > startPos && startPos >= 0 && endPos <= token.Length )  ){
			variableName = token.Substring(startPos, endPos - startPos);			
		}
		
		return variableName;
	}
	
	
	
	List<string> tokeniseExpression(string theExpression){

		State state = State.kStart;	
		
		// Tokenise the expression - this is done accoridng to some simple granmar rules. 
		// There are only three entity types: numbers [1,2,3,4.5], operators [+,-,/,*,%], 
		// and functions [name()] - this is coded in the algorithm by the state, and a 
		// flag to tell us how to treat each character as it comes in.
		
		// BNF Grammar:
		// expression = element, { element }
		// element    = operators, statement
		// statement  = value | function
		// value      = number
		// function   = name, ("params, {"," params })
		// operators  = "+" | "-" | "*" | "/" | "%" | "(" | ")"
		// params     = element, { element }
		// number     = digit, { digit | "." }
		// name       = letter, { letter }
		// digit      = "0" | "1" | "2" | "3" | "4" | "5" | "6" | "7" | "8" | "9"
		// latter     = "a" | "b" | ... "z" | "A" | ... "Z"

		// Original expression is [(0.0f != level.getColCells(thiscol.getTags())) ]

		
		// Tokens to read
		// (
		// 0.0f 
		// !=
		// level.getColCells(thiscol.getTags())
		// )

		
		string operators = @"+-*/%()";
		int countParenthesis = 0;
		
		state = State.kStart;
		int startPos = 0;
		
		List<string> tokens = new List<string>();
		
		for (int c = 0; c < theExpression.Length; c ++) {
			char inputChar = theExpression[c];

			switch(state){
			case State.kStart:
				// ?: ()+-*/%
				if( operators.Contains(inputChar.ToString()) ){
					tokens.Add(inputChar.ToString() );
				}
				// ?: [0-9.]
				else if( ( inputChar >= '0' && inputChar <= '9' ) || inputChar == '.' ) {
					startPos = c;
					state = State.kNumber;
				}
				// ?: [a-zA-Z]
				else if( ( inputChar >= 'a' && inputChar <= 'z' ) 
					|| ( inputChar >= 'A' && inputChar <= 'Z') ) {
					startPos = c;
					state = State.kFunctionName;
				}				
				// ?: Ignore white space
				else if( char.IsWhiteSpace(inputChar) || inputChar == '\t'){
				} else {
					state = State.kFail;
				}
				break;
			case State.kNumber:
				// ?: [0-9.] append to tokens
				if( ( inputChar >= '0' && inputChar <= '9' ) || inputChar == '.' ) {
				}
				// ?: this is a number, all other chars indicate end of number.
				else {
					// The character that ends a number is dropped unless it is an operator, so "3
					// x" loses the space.
					tokens.Add( theExpression.Substring(startPos, c-startPos) );
					if( operators.Contains(inputChar.ToString()) ){
						// add operators to the token list
						tokens.Add(inputChar.ToString() );
					}
					// ignore all other chars
					state = State.kStart;
				}
				break;
			case State.kFunctionName:
				// ?: [a-zA-Z] append to tokens
				if( ( inputChar >= 'a' && inputChar <= 'z' ) 
					|| ( inputChar >= 'A' && inputChar <= 'Z') ) {
				} 
				// ?: ( start count parens
				else if( inputChar == '(' ) {
					state = State.kFunctionParams;
				} 
				// ?: [+ - * / % ) ] end function
				else  if( operators.Contains(inputChar.ToString()) ) {
					tokens.Add( theExpression.Substring(startPos, c-startPos) );
					state = State.kStart;
					tokens.Add(inputChar.ToString() );
				}
				break;
			case State.kFunctionParams:
				if( inputChar == '(') {
					countParenthesis ++;
				} else if ( inputChar == ')' ){
					if(countParenthesis == 0) {
						// we're done
						tokens.Add( theExpression.Substring(startPos, 1 + c-startPos));
						state = State.kStart;
					} else {
						countParenthesis --;
					}
				}	
				break;
			case State.kFail:
				break;
			} // switch(state)
		}

		
		// Tokens still open at the end of input are flushed here; an unfinished call like "f(" is
		// dropped.
		if( state == State.kNumber ) {
			tokens.Add( theExpression.Substring(startPos) );
		} else if ( state == State.kFunctionName ){
			tokens.Add( theExpression.Substring(startPos) );			
		} else if( state == State.kFail ) {
			valid = false;
		}
		return tokens;
	}
	
	public override string toString() {
		return expression.toString();
	}

	public override NotifierType findNotifierType () {
		return expression.findNotifierType();
	}
		
	public override float findValueWithContext(Dictionary<string, object> context) {		
		return expression.findValueWithContext(context);
	}

	public override bool needsUnit() {
		return expression.needsUnit();
	}
	
	public override bool needsLocation() {
		return expression.needsLocation();
	}
}
