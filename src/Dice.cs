/*
 * Rolls a six-sided die (Random.Range's int maximum is exclusive, so 1 to 6) and succeeds only
 * when the roll exceeds threshold.
 */
using UnityEngine;
public static class Dice  {
	public static bool DiceRoll(int threshold) {
		int diceRoll = Random.Range(1,7);
		if(diceRoll > threshold) {
			return true;
		} else {
			return false;
		}
	}
}
