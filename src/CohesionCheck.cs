using UnityEngine;

public class CohesionCheck : MonoBehaviour
{
    /// <summary>
    /// Rolls 1 to 6 and passes when the roll is at most the card's value. A 1 always passes and a 6
    /// always fails unless ignoreFailOnSix is set. A value of 0 or less fails without regard to the
    /// roll.
    /// </summary>
    public static bool DoCheck(Card card, bool ignoreFailOnSix)
    {
        int roll = (Random.Range(1, 7));
        int value = ValueForCard(card);
        if (value <= 0)
        {
            return false;
        }

        //Special case of 1==pass == 6==fail
        if (((roll != 1) && (roll > value)) || ((!ignoreFailOnSix) && (roll == 6)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// For units the first hit costs nothing: cohesion 4 with 2 hits gives 4 - (2 - 1) = 3. Leaders
    /// lose one per hit: 4 - 2 = 2.
    /// </summary>
    public static int ValueForCard(Card card)
    {
        //Units always have their baseCohesion
        if (card.isUnit)
        {
            return card.GetCohesion() - Mathf.Max(0, card.hits - 1);
        }
        else
        {
            //Leaders use the value for the card, minus any hits taken on combat
            return card.data.cohesion - card.hits;
        }
    }
}
