/*
 * Shows the cohesion check object only during the two cohesion phases and hides it otherwise,
 * switching it each time GamePhaseManager announces a new phase.
 */
using UnityEngine;

public class CohesionCheckManager : MonoBehaviour
{
    public GameObject cohesionCheckObject;

    GamePhaseManager gamePhaseManager;

    // Use this for initialization
    void Start()
    {
        // If no GamePhaseManager is found, NewPhase is never called and the object stays hidden.
        gamePhaseManager = FindObjectOfType<GamePhaseManager>();
        if (gamePhaseManager != null)
        {
            gamePhaseManager.nextPhaseStartNotifier += NewPhase;
        }
        cohesionCheckObject.SetActive(false);
    }

    void OnDestroy()
    {
        // Unsubscribes so the notifier doesn't call back into a destroyed component.
        if (gamePhaseManager != null)
        {
            gamePhaseManager.nextPhaseStartNotifier -= NewPhase;
        }
    }

    void NewPhase(bool reset)
    {
        if (gamePhaseManager == null)
        {
            return;
        }
      switch (gamePhaseManager.phase)
            {
                // The German case falls through to the American one, so both cohesion phases show
                // the object; every other phase hides it.
                case GamePhaseManager.GamePhase.GERMAN_COHESION:

                case GamePhaseManager.GamePhase.AMERICAN_COHESION:
                    cohesionCheckObject.SetActive(true);
                    break;

                case GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT:
                case GamePhaseManager.GamePhase.AMERICAN_MOVEMENT:
                case GamePhaseManager.GamePhase.AMERICAN_COMBAT:

                default:
                    cohesionCheckObject.SetActive(false);
                    break;
            }
        
    }

}
