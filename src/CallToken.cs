using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits "name(p1, p2)" into a name and a list of raw string parameters. A failed parse leaves the
/// name empty and the parameter list null.
/// </summary>
public class CallToken {
		
	enum State {
		kStart,
		kHadOpenParen,
		kHadOpenParenAndNonWhitespace,
		kHadCloseParen,
		kInsideQuotes,
		kInsideQuotesAfterEscapeCharacter,
		kAfterQuotes,
		kFail
	};
	
	public string tokenName = string.Empty;
	public List<object> tokenParams = new List<object>();
	
	public CallToken (string definition) {
		
		// "somename(parameter1, parameter2, parameter3)"
		// We allow whitespace around the parameters, but only (potentially) quoted strings are 
		// preserved in their entirety, other readings are trimmed.
		// Numbers can't be parsed since they might not be meant to be constants, they might refer to variables.
		// Escaped doublequotes can occur only inside quoted strings.
		// Backslashes preceding other characters are a syntax failure.
		// Other characters are syntax failures.
		// The token may not contain any parameters, in which case the parameter list will be empty.

		// Pass 1: Parse the String to check it is valid and to identify the name and any parameters (as strings).

		// var
		// var(
		// var(a
		// var()
		// var()a
		// var(a, () (1
		// var("abcd efg hijk") >= distance(asdfasdfsda)
		
		State myState = State.kFail;
		int parenCount = 0;
		List<object> retVal = new List<object>();
		// An empty definition keeps the empty name, so valid() is false.
		if( definition.Length < 1 ){
			tokenParams = null;
			return;
		}
		
		myState = State.kStart;
		
		int startPos = 0;
		for (int c = 0; c < definition.Length; c ++) {
			char inputChar = definition[c];

			switch(myState){
			case State.kStart:
				if(inputChar == '('){
					// The name must be letters only and at least one character long.
					if(c == 0){
						// missing token name - first character immediately '(', not valid
						myState = State.kFail;
						break;
					} else {
						tokenName = definition.Substring(0, c);
						myState = State.kHadOpenParen;
						startPos = c+1;
					}
				} else if ((inputChar < 'a' || inputChar > 'z') && (inputChar < 'A' || inputChar > 'Z')) {
					myState = State.kFail;
				}
				break;
			case State.kHadOpenParen:
				if (inputChar == ')') {
					// A close paren only ends the token at depth 0; a nested call's parameters
					// stay inside one raw parameter string.
					if(parenCount == 0){
						// The last parameter is not trimmed here, unlike those ended by a comma.
						if (retVal.Count > 0 || definition.Substring( startPos, c-startPos ).Trim().Length > 0)
							retVal.Add(definition.Substring( startPos, c-startPos ));
						myState = State.kHadCloseParen;
					} else {
						parenCount --;
					}
				} else if (inputChar == ',') {
					if(parenCount == 0) {
						string substr = definition.Substring( startPos, c-startPos );
						substr = substr.Trim();
						retVal.Add(substr);
						startPos = c+1;
					}
				} else if (inputChar == '(') {
					// sub function starting
					parenCount ++;
				} else if (inputChar == '"') {
					// Note that this means you cannot have a string's first character start off with whitespace, which is judged to be 
					// somewhat pedantic, and we don't care, since whitespace only really makes sense at the start and end of strings.
					myState = State.kInsideQuotes;
					startPos = c+1;
				} else if (inputChar < 32 || inputChar > 127) {
					myState = State.kFail;
				} else if (!char.IsWhiteSpace(inputChar)){
					myState = State.kHadOpenParenAndNonWhitespace;
				}
				break;
			case State.kHadOpenParenAndNonWhitespace:
				if (inputChar == ')') {
					if(parenCount == 0){
						retVal.Add(definition.Substring( startPos, c-startPos ).Trim());
						myState = State.kHadCloseParen;
					} else {
						parenCount --;
					}
				} else if (inputChar == ',') {
					if(parenCount == 0) {
						string substr = definition.Substring( startPos, c-startPos );
						substr = substr.Trim();
						retVal.Add(substr);
						startPos = c+1;
						myState = State.kHadOpenParen;
					}
				} else if (inputChar == '(') {
					// sub function starting
					parenCount ++;
				} else if ( inputChar < 32 | inputChar > 127) {
					myState = State.kFail;
				}
				break;
			case State.kHadCloseParen:
				myState = State.kFail;
				break;
			case State.kInsideQuotes:
				if( inputChar == '"') {
					// The quoted text is added without trimming, so surrounding spaces inside the
					// quotes are kept.
					retVal.Add(definition.Substring( startPos, c-startPos ));
					myState = State.kAfterQuotes;
				} else if (inputChar == '\\') {
					// escape char to allow quotemarks inside of strings
					myState = State.kInsideQuotesAfterEscapeCharacter;
				} else if ( inputChar < 32 || inputChar > 127) {
					myState = State.kFail;
				} else {
					// inside some quotes so ignore parens and commas
				}
				break;
			case State.kInsideQuotesAfterEscapeCharacter:
				if ( inputChar < 32 | inputChar > 127) {
					myState = State.kFail;
				} else {
					// remove the backslash escape character - found in combination with a quote or backslash in the string - 
					// backslash isn't really in the string so that all such strings are comparable by reference to their usage id and usage data.
					definition = definition.Remove(c-1,1);
					// since we've removed a character the next loop would increment c wrong, so this fixes it.
					c--;
					myState = State.kInsideQuotes;
				}
				break;
			case State.kAfterQuotes:
				if( inputChar == ')') {
					// The quoted value was already added at its closing quote, so nothing more is
					// added here.
					myState = State.kHadCloseParen;
				} else if ( inputChar == ',') {
					startPos = c+1;
					myState = State.kHadOpenParen;
				} else if (!char.IsWhiteSpace(inputChar)){
					myState = State.kFail;
				}
				break;
			case State.kFail:
				break;
			} // switch(myState)
		} // for (int c = 0; c < definition.Length; c ++)
		
		// Any state other than a closed paren at the end of input, such as "var(" or "var", counts
		// as a failure.
		if ( myState != State.kHadCloseParen && myState != State.kFail ){
			// plugin didn't end with a close parenthesis - it's a fail.
			myState = State.kFail;
		}

		if ( myState == State.kFail ){
			if( tokenName != string.Empty ){
				tokenName = string.Empty;
			}
			tokenParams = null;
		} else {
			// Transfer our temporary list to the member list.
			tokenParams = new List<object>(retVal);
		}
	}
	
	/// <summary>
	/// Only a successful parse leaves a non-empty name.
	/// </summary>
	public bool valid () {
		return ( tokenName != string.Empty );
	}
}
