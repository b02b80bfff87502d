/*
 * Keeps the stat modifiers attached to the Card on the same GameObject, answers rule queries from
 * them, and expires timed effects when a draw and reinforcement phase begins. A Stat_Modifier can
 * be shared: its attachedCards lists every card holding it. AddStatModifier and RemoveModifier
 * keep that list and this one in step, adding or removing the card's event indicator. When the
 * last card lets go of a modifier, its source card is taken off the board.
 */
using UnityEngine;
using System.Collections.Generic;

public class Modifier_Attached : MonoBehaviour
{
		public List<Stat_Modifier> statModifiers = new List<Stat_Modifier>();
	private GamePhaseManager gamePhaseManager;
	private WeatherManager weatherManager;


		/// <summary>
		/// Matches on a substring of the source event's name; modifiers without event data never
		/// match, and an empty list gives false.
		/// </summary>
		public bool ContainsStatModifierContainingText(string textToCheck)
		{
				if (statModifiers != null && statModifiers.Count > 0) {
						foreach (Stat_Modifier mod in statModifiers) {
								if (mod.sourceEventData != null && mod.sourceEventData.name.Contains(textToCheck)) {
										return true;
								}
						}
				}

				return false;
		}
	
		/// <summary>
		/// American and German advance modifiers count alike; the getter below returns the first of
		/// either.
		/// </summary>
		public int GetAdvanceIntoOccupiedModifierCount()
		{
				int		answer	= 0;

				foreach (Stat_Modifier statModifier in statModifiers)
				{
						if (statModifier.name == "AmericanAdvanceIntoOccupied")
						{
								answer++;
						}else if (statModifier.name == "GermanAdvanceIntoOccupied")
						{
								answer++;
						}
				}

				return answer;
		}

		public Stat_Modifier GetAdvanceIntoOccupiedModifier()
		{
				foreach (Stat_Modifier statModifier in statModifiers)
				{
						if (statModifier.name == "AmericanAdvanceIntoOccupied")
						{
								return statModifier;
						}
						else if (statModifier.name == "GermanAdvanceIntoOccupied")
						{
								return statModifier;
						}
				}

				return null;
		}

		public bool modCantMove()
		{
				foreach (Stat_Modifier statModifier in statModifiers)
				{
						if (statModifier.MOD_CANT_MOVE)
						{
								return true;
						}
				}
				
				return false;
		}
		
		public bool modCantAttack()
		{
				foreach (Stat_Modifier statModifier in statModifiers)
				{
						if (statModifier.MOD_CANT_ATTACK)
						{
								return true;
						}
				}
				
				return false;
		}


		/// <summary>
		/// A modifier marked to ignore fuel shortage does not force leg movement.
		/// </summary>
		public bool modChangeMechToLeg()
		{
				foreach (Stat_Modifier statModifier in statModifiers)
				{
						if (statModifier.MOD_CHANGE_MECH_TO_LEG && !statModifier.ignoreFuelShortage)
						{
								return true;
						}
				}
				
				return false;
		}

		/// <summary>
		/// Depends only on the mud flag of WeatherManager, not on any attached modifier; the
		/// manager is looked up once and cached.
		/// </summary>
		public bool modMoveToTownsAndCitiesOnly()
		{
			if (weatherManager == null)
			{
				weatherManager = FindObjectOfType<WeatherManager>();
			}

			return weatherManager.mud;
		}

		/// <summary>
		/// Walks backwards because RemoveEventModifier deletes entries from statModifiers. Each SS
		/// Fanatical Effort modifier is removed and costs the card one hit if the card still has
		/// cohesion. Two such modifiers mean two hits, and a card whose cohesion falls to zero or
		/// less goes to the dead-card area.
		/// </summary>
		public void ApplyHitsToSSFanaticalEffortCards()
		{
				for (int i = statModifiers.Count - 1; i >= 0; i--)
				{
						Stat_Modifier statModifier = statModifiers [i];

						if (statModifier.sourceEventData != null && statModifier.sourceEventData.name == "SS Fanatical Effort")
						{
								Card card = gameObject.GetComponent<Card>();
								
								if (card != null)
								{
										RemoveEventModifier (statModifier, card, true);

										if (CohesionCheck.ValueForCard(card) > 0)
										{
												card.AddHit(true, false);

												if (CohesionCheck.ValueForCard(card) <= 0)
												{
														GameGridManager	cardGridManager = FindObjectOfType<GameGridManager>();
														cardGridManager.deadCards.AddCardToArea(card);
												}
										}
								}
						}
				}
		}


	void Start ()
	{
		Init();
	}
	
	/// <summary>
	/// The null check makes repeated calls subscribe to phase changes only once.
	/// </summary>
	void Init ()
	{
		if (gamePhaseManager == null){
			gamePhaseManager = FindObjectOfType<GamePhaseManager>();
			gamePhaseManager.nextPhaseStartNotifier += new GamePhaseManager.NextPhaseStart(StateChange);
		}
	}
	
	void OnDestroy ()
	{
		if (gamePhaseManager != null)
		{
			gamePhaseManager.nextPhaseStartNotifier -= new GamePhaseManager.NextPhaseStart(StateChange);
		}
	}
	
	/// <summary>
	/// Acts only at the start of a draw and reinforcement phase, walking backwards because removing
	/// Looting deletes entries. Ignored fuel shortages end, and their cards show the normal
	/// shortage again. Looting is removed only when reset is true. Famous-general negation is
	/// cleared only at the German phase.
	/// </summary>
	void StateChange(bool reset = true)
	{
		Init();
		
		if (gamePhaseManager != null) {
			if (gamePhaseManager.phase == GamePhaseManager.GamePhase.AMERICAN_DRAW_AND_REINFORCEMENT || gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT){
					bool	someModsFound = false;

				for (int i = statModifiers.Count - 1; i >= 0; i--)
				{
					Stat_Modifier statModifier = statModifiers[i];

					if (statModifier.ignoreFuelShortage)
					{
							someModsFound = true;

							statModifier.ignoreFuelShortage = false;

							foreach (Card attachedCard in statModifier.attachedCards)
							{
									if (statModifier.sourceEventData != null)
									{
											attachedCard.DisplayFuelShortageAsNormal(statModifier.sourceEventData.name, statModifier.sourceEventData.effectSummary, statModifier.sourceEventData.icon, statModifier.sourceEventData.id);
									}
							}
					}

					if (reset && statModifier.sourceEventData != null && statModifier.sourceEventData.name == "Looting"){
						Card card = gameObject.GetComponent<Card>();
						
						if (card != null){
							RemoveEventModifier (statModifier, card, true);
						}
					}
						
						if (gamePhaseManager.phase == GamePhaseManager.GamePhase.GERMAN_DRAW_AND_REINFORCEMENT)
					{
							if (statModifier.negateFamousGeneral == true)
							{
									statModifier.negateFamousGeneral = false;

									FamousGeneralManager	famousGeneralManager = FindObjectOfType<FamousGeneralManager>();

									famousGeneralManager.UpdateVisuals();
							}
					}
				}

					// Fuel-shortage visuals are refreshed once after the loop, and only if some
					// modifier changed.
					if (someModsFound == true)
				{
						GameGridManager cardGridManager	= FindObjectOfType<GameGridManager>();
						cardGridManager.fuelShortageManager.UpdateVisuals();
					}
					
			}
		}
	}
		

	public void AddStatModifier(Stat_Modifier statModifier, Card card)
	{
		Init();
		// The card check stops the same card attaching a modifier twice.
		if (!statModifier.attachedCards.Contains(card))
		{
			statModifier.attachedCards.Add(card);
			statModifiers.Add(statModifier);

                        if (statModifier.sourceEventData != null)
			{
                            card.AddEventIndicator(statModifier.sourceEventData.name, statModifier.sourceEventData.effectSummary, statModifier.sourceEventData.icon, statModifier.sourceEventData.id);                                
			}
		}
	}

		/// <summary>
		/// Does nothing unless the card holds the modifier. Stats are refreshed after removal so
		/// they no longer include it.
		/// </summary>
		private void RemoveModifier(Stat_Modifier statModifier, Card card, bool destroyIfZero = true)
		{
		if (statModifier.attachedCards.Contains(card))
		{
				statModifier.attachedCards.Remove(card);
				statModifiers.Remove(statModifier);

				card.RefreshStats();

                                if (statModifier.sourceEventData != null)
				{
                                   card.RemoveEventIndicator(statModifier.sourceEventData.id);                                      
				}
				
				// Once no card holds the modifier and destroyIfZero is true, a famous general
				// source card is removed through the grid manager. Any other source card is freed
				// from its grid cell, hidden and destroyed.
				if (statModifier.attachedCards.Count == 0 && destroyIfZero)
			{
						if (statModifier.sourceCard != null)
					{
							if (statModifier.sourceEventData.name.Contains("Famous General") || statModifier.sourceEventData.name.Contains("Famous SS General"))
						{	
								GameGridManager	cardGridManager = FindObjectOfType<GameGridManager>();
								cardGridManager.RemoveFamousGeneralCard (statModifier.sourceCard);
						}
						else
						{
							// Release the grid
							if (statModifier.sourceCard.GetGridPos() != null){
								statModifier.sourceCard.GetGridPos().RemoveCardFromArea(statModifier.sourceCard);
							}
							statModifier.sourceCard.gameObject.SetActive(false);
							
							Destroy(statModifier.sourceCard.gameObject);
						}
				}
			}
		}
	}

		public void RemoveEventModifier(Stat_Modifier statModifier, Card card, bool destroyIfZero = true)
	{
		RemoveModifier(statModifier, card, destroyIfZero);
	}
		
		public void RemoveAttachedModifiers(Card card)
	{
		// Walks backwards, since each RemoveModifier call may delete the current entry.
		for (int i = statModifiers.Count-1; i >= 0; i--)
		{
			Stat_Modifier statModifier = statModifiers[i];
			
			RemoveModifier(statModifier, card, true);
		}
		}

		/// <summary>
		/// Collects the source cards of modifiers whose event is in a fixed list of battalion
		/// names; modifiers without a source card are skipped.
		/// </summary>
		public List<Card> GetModifierAttachedEventsThatAbsorbHits()
		{
				List<Card>	answer = new List<Card>();

				foreach (Stat_Modifier statModifier in statModifiers)
				{
						if (statModifier.sourceCard != null)
						{
								switch (statModifier.sourceEventData.name)
								{
								case "759th Tank Battalion":
								case "803rd TD Battalion":
								case "737th Tank Battalion":
								case "761st Tank Battalion":
								case "818th TD Battalion":
										answer.Add (statModifier.sourceCard);
										break;
								default:
										break;
								}
						}
				}

				return answer;
		}
}
