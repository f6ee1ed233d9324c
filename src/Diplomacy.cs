/*
 * Runs the AI side of diplomacy between races and puts a value on every item that can change
 * hands. On its turn slot, ExecuteSpontaneousAI sends each AI race into one of two branches.
 * ExecuteWarAI picks a planet to attack or times peace bids through SueForPeaceTimer and
 * SueForPeace. ExecuteNonWarAI either targets a weaker race with war or a threatening deal, or
 * builds an ordinary offer through ConstructDiplomaticOffer and its balancing step. Deals, threats
 * and treaties are scored by Deal.EvaluateDeal, judged by ConsiderOffer, and carried out by
 * ExecuteDeal or RejectDeal, whose threats may in turn call DeclareWar or BreakTreaty. All of it
 * reads and changes shared static state in Level and GalaxyAI, and outgoing actions are queued as
 * Event objects on Level.diplomacyQueue instead of being applied at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Predestination
{
	public static class Diplomacy
	{
		/// <summary>
		/// Entry point for each race. Races without a galaxy AI are skipped. A race at war with
		/// anyone takes the war branch and all others take the peacetime branch.
		/// </summary>
		public static void ExecuteSpontaneousAI(Race race)
		{
			if (race.galaxyAI == null)
				return;

			// wars[i] is true when this race is at war with race i. The list is indexed by race
			// number and handed to the war branch so it does not have to ask again.
			List<bool> wars = new List<bool>();

			for (int i = 0; i < Level.races.Count; i++)
			{
				wars.Add(Level.RacesAtWar(race.number, i));
			}

			bool theyreAtWarWithSomeoneElse = false;
			for (int i = 0; i < wars.Count; i++)
				if (wars[i])
					theyreAtWarWithSomeoneElse = true;


			if (theyreAtWarWithSomeoneElse)
				ExecuteWarAI(race, wars);
			else
				ExecuteNonWarAI(race);

		}

		/// <summary>
		/// Peacetime decision on this race's turn slot. After a countdown runs out, it either picks
		/// the race it outclasses most and opens hostilities with it, or sends a random met race an
		/// ordinary offer. The generosity of that offer follows favour, difficulty and relative
		/// strength.
		/// </summary>
		private static void ExecuteNonWarAI(Race race)
		{
			// Test used to prevent races from declaring war at the same time.
			int raceTest = Level.turn % Level.races.Count;
			// Only the race whose number equals the turn modulo the race count acts. With 5 races,
			// race 2 acts on turns 2, 7, 12 and so on.
			if (raceTest != race.number)
				return;



			int targetRace = -1;

			// warCounter counts down between decisions. It drops one step per active turn, or two
			// for warlords and Military leaders, so those reach zero about twice as fast.
			race.warCounter--;

			if (race.warlord || race.leader.personality == PlanetAI.PlanetAIPersonality.Military)
				race.warCounter--;

			// When the countdown runs out it is reset first, to 7 through 13 (Next excludes its
			// upper bound), whatever the outcome below.
			if (race.warCounter <= 0)
			{

				// If all of this succeeds, set the warCounter back to a random value.
				race.warCounter = Shared.random.Next(7, 14);

				// Our side counts only fleet strength. Each candidate below also has its average
				// planet defence added, so targets look stronger than their fleets alone.
				int myMilitaryPower = GalaxyAI.militaryFleetStrengthScore[race.number];

				// One entry per race index: the strength gap for a race we could attack, or -1 for
				// every other race. This keeps the index equal to the race number in the selection
				// loop.
				List<int> relativeMilitaryPowerOfTargetRaces = new List<int>();
				bool atLeastOneIsWeaker = false;

				for (int i = 0; i < GalaxyAI.militaryFleetStrengthScore.Count - 1; i++)
				{
					// Create a value; this is what the race's strength would be if their planet defences were their winning battle fleet.
					int thisRaceMilitaryPower = GalaxyAI.militaryFleetStrengthScore[i];
					float planetDefenseScore = 0;
					float count = 0;
					// Averages this race's per-planet defence scores into one number.
					for (int j = 0; j < GalaxyAI.planetDefenseScore[i].Count; j++)
					{
						planetDefenseScore += GalaxyAI.planetDefenseScore[i][j];
						count++;
					}

					planetDefenseScore /= count;
					int planetDefenseScoreInt = (int)planetDefenseScore;

					thisRaceMilitaryPower += planetDefenseScoreInt;

					int theirRelativeScore = -1;

					// Only met, living, non-revenant races other than ourselves are candidates.
					if (i != race.number && race.metRaces[i] && !Level.races[i].revenant && !Level.races[i].eliminated)
					{
						// Want to be default of 3, so we attack when they're much weaker.
						float powerMultiplierRequiredToAttack = 3f;

						// The default bar of 3 is lowered for Military leaders (2) and Erratic
						// leaders (2 to 3) and raised for Agricultural ones (3.5).
						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Military)
							powerMultiplierRequiredToAttack = 2f;

						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Erratic)
							powerMultiplierRequiredToAttack = 2f + (float)Shared.random.NextDouble();

						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
							powerMultiplierRequiredToAttack = 3.5f;

						// Treaties raise the bar: an alliance doubles it and each peace treaty
						// adds 1.
						List<Diplomacy.Treaty> treaties = Level.WorkOutTreatiesBetweenTwoRaces(race.number, i);
						for (int j = 0; j < treaties.Count; j++)
						{
							if (treaties[j].type == Diplomacy.Treaty.TreatyType.Alliance)
								powerMultiplierRequiredToAttack *= 2f;
							else if (treaties[j].type == Diplomacy.Treaty.TreatyType.Peace)
								powerMultiplierRequiredToAttack += 1f;
						}

						// Harder difficulties lower the bar. Example: a Military leader starts at
						// 2, an alliance doubles that to 4, Hard gives 3, and favour 30 then
						// applies 0.9 and 0.875, for about 2.36.
						if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Hard)
							powerMultiplierRequiredToAttack *= 0.75f;
						else if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Impossible)
							powerMultiplierRequiredToAttack *= 0.55f;



						// Favour thresholds stack. Below 25, all three factors apply, for a
						// combined factor of about 0.67.
						if (race.favour[i] < 50)
							powerMultiplierRequiredToAttack *= 0.9f;
						if (race.favour[i] < 35)
							powerMultiplierRequiredToAttack *= 0.875f;
						if (race.favour[i] < 25)
							powerMultiplierRequiredToAttack *= 0.85f;

						// Make sure I'm bigger than 1000 - because the AI doesn't attack badly.
						if (myMilitaryPower > (thisRaceMilitaryPower * powerMultiplierRequiredToAttack))
							if (myMilitaryPower > 1000)
							{
								// The gap is in raw score points. The largest gap wins below, so
								// the AI prefers the race it outclasses by the most points, not by
								// the highest ratio.
								theirRelativeScore = myMilitaryPower - thisRaceMilitaryPower;
								atLeastOneIsWeaker = true;
							}

					}

					relativeMilitaryPowerOfTargetRaces.Add(theirRelativeScore);

				}

				// Entries that are not above -1 can never be picked, and on ties the earliest race
				// index is kept.
				int highestrelativeMilitaryPowerOfTargetRaces = -1;
				int indexofbestTarget = -1;

				for (int i = 0; i < relativeMilitaryPowerOfTargetRaces.Count; i++)
				{
					if (relativeMilitaryPowerOfTargetRaces[i] > highestrelativeMilitaryPowerOfTargetRaces)
					{
						highestrelativeMilitaryPowerOfTargetRaces = relativeMilitaryPowerOfTargetRaces[i];
						indexofbestTarget = i;
					}
				}

				// Condition to attack, just one, needs to have less than ours.
				if (indexofbestTarget >= 0 && race.galaxyAI.goal == GalaxyAI.AIGoal.Conquer)
				{
					if (atLeastOneIsWeaker)
					{
						// So, the AI has decided to attack someone.

						Diplomacy.Deal newDeal = null;
						// One draw is shared by the whole favour ladder. With favour 15 and a draw
						// of 0.4, the 10, 20 and 30 random tests all fail, so the unconditional 30
						// branch builds a threat deal.
						double random = Shared.random.NextDouble();

						// Can't really send a diplomatic offer to a new race when your fleets are at their doorstep.
						if (race.favour[indexofbestTarget] <= 00)
							DeclareWar(race.number, indexofbestTarget, false);
						else if (race.favour[indexofbestTarget] <= 10 && random <= 0.5)
							DeclareWar(race.number, indexofbestTarget, false);
						else if (race.favour[indexofbestTarget] <= 20 && random <= 0.35f)
							DeclareWar(race.number, indexofbestTarget, false);
						else if (race.favour[indexofbestTarget] <= 30 && random <= 0.2f)
							DeclareWar(race.number, indexofbestTarget, false);
						else if (race.favour[indexofbestTarget] <= 30)
						{
							// war declared with threat
							newDeal = ConstructDiplomaticOffer(race.number, indexofbestTarget, 1, 0, false, false);
							// The war threat is added only if the offer has any scored content.
							// The deal is then re-scored so that the threat counts.
							if (newDeal.itemsInOffer + newDeal.itemsInDemands > 0)
							{
								newDeal.demandCoercions.Add(new Diplomacy.Threat(Diplomacy.Threat.ThreatType.ThreatDeclareWar, race.number, indexofbestTarget, -1, null));
								newDeal.EvaluateDeal(false, false);
							}

						}
						else if (race.favour[indexofbestTarget] <= 50 && random <= 0.5)
						{
							// war declared without threat - no value
							newDeal = ConstructDiplomaticOffer(race.number, indexofbestTarget, 1f, 0f, true, false);

						}
						else if (race.favour[indexofbestTarget] <= 50)
						{
							// war declared without threat - no value
							newDeal = ConstructDiplomaticOffer(race.number, indexofbestTarget, 1.5f, 0.5f, true, false);

						}
						else if (race.favour[indexofbestTarget] <= 75)
						{
							// war declared without threat - no value
							newDeal = ConstructDiplomaticOffer(race.number, indexofbestTarget, 1f, 0.5f, true, false);
						}
						else if (race.favour[indexofbestTarget] <= 90)
						{
							// war declared with threat
							newDeal = ConstructDiplomaticOffer(race.number, indexofbestTarget, 1f, 2f, false, false);
						}
						else if (race.favour[indexofbestTarget] <= 100)
						{
							// war declared with threat
							if (random < 0.5f)
								newDeal = ConstructDiplomaticOffer(race.number, indexofbestTarget, 0.5f, 2f, false, false);
							else
								newDeal = ConstructDiplomaticOffer(race.number, indexofbestTarget, 0f, 1f, false, false);
						}


						// For favour above 100 no branch matches, newDeal stays null and nothing
						// is sent.
						if (newDeal != null)
						{
							Diplomacy.Event diplomaticEvent = new Diplomacy.Event();
							diplomaticEvent.raceOrigin = race.number;
							diplomaticEvent.raceTarget = indexofbestTarget;
							diplomaticEvent.deal = newDeal;

							// Only deals with scored entries on both sides are queued. An offered
							// treaty is scored on both sides, so a treaty alone satisfies this.
							if (newDeal.itemsInDemands != 0 && newDeal.itemsInOffer != 0)
							{
								Level.diplomacyQueue.Add(diplomaticEvent);
							}
						}


					}

				}
				else
				{
					// No war target, so make a regular offer to a random race we've met.
					List<int> candidateRaces = new List<int>();
					// Candidates are met, living, non-revenant races.
					for (int i = 0; i < race.metRaces.Length; i++)
					{
						if (race.metRaces[i] && !Level.races[i].revenant && !Level.races[i].eliminated)
							candidateRaces.Add(i);
					}

					if (candidateRaces.Count > 0)
					{
						int otherRace = candidateRaces[Shared.random.Next(0, candidateRaces.Count)];
						float demandMultiplier = 1f;
						float offerMultiplier = 1f;
						float emptyOfferChance = 0f;
						float emptyDemandChance = 0f;

						// The better the relations, the more we offer and the less we demand.
						if (race.favour[otherRace] < 10)
						{
							demandMultiplier = 1.25f;
							offerMultiplier = 0.75f;
							emptyDemandChance = 0.25f;
							emptyOfferChance = 0f;
						}
						// The tiers are checked in rising order and each later match overwrites
						// the earlier one, so the highest tier reached wins. Favour 65 ends with
						// demand 0.95, offer 1.05, no empty-demand chance and a 2.5% empty-offer
						// chance.
						if (race.favour[otherRace] >= 10)
						{
							demandMultiplier = 1.2f;
							offerMultiplier = 0.8f;
							emptyDemandChance = 0.15f;
							emptyOfferChance = 0f;
						}
						if (race.favour[otherRace] >= 20)
						{
							demandMultiplier = 1.15f;
							offerMultiplier = 0.85f;
							emptyDemandChance = 0.1f;
							emptyOfferChance = 0f;
						}
						if (race.favour[otherRace] >= 30)
						{
							demandMultiplier = 1.1f;
							offerMultiplier = 0.9f;
							emptyDemandChance = 0.05f;
							emptyOfferChance = 0f;
						}
						if (race.favour[otherRace] >= 40)
						{
							demandMultiplier = 1.05f;
							offerMultiplier = 0.95f;
							emptyDemandChance = 0.25f;
							emptyOfferChance = 0f;
						}
						if (race.favour[otherRace] >= 50)
						{
							demandMultiplier = 1f;
							offerMultiplier = 1f;
							emptyDemandChance = 0.1f;
							emptyOfferChance = 0.01f;
						}
						if (race.favour[otherRace] >= 60)
						{
							demandMultiplier = 0.95f;
							offerMultiplier = 1.05f;
							emptyDemandChance = 0f;
							emptyOfferChance = 0.025f;
						}
						if (race.favour[otherRace] >= 70)
						{
							demandMultiplier = 0.9f;
							offerMultiplier = 1.1f;
							emptyDemandChance = 0f;
							emptyOfferChance = 0.05f;
						}
						if (race.favour[otherRace] >= 80)
						{
							demandMultiplier = 0.8f;
							offerMultiplier = 1.2f;
							emptyDemandChance = 0f;
							emptyOfferChance = 0.1f;
						}
						if (race.favour[otherRace] >= 90)
						{
							demandMultiplier = 0.75f;
							offerMultiplier = 1.3f;
							emptyDemandChance = 0f;
							emptyOfferChance = 0.15f;
						}
						if (race.favour[otherRace] >= 100)
						{
							demandMultiplier = 0.65f;
							offerMultiplier = 1.4f;
							emptyDemandChance = 0f;
							emptyOfferChance = 0.25f;
						}

						// Difficulty shifts these values after the favour tiers. On Easy at favour
						// 65, the offer multiplier becomes 1.15 and the demand multiplier 0.85.
						if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Easy)
						{
							offerMultiplier += 0.1f;
							demandMultiplier -= 0.1f;
							emptyOfferChance *= 1.5f;
							emptyDemandChance *= 0.75f;
						}
						if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Hard)
						{
							offerMultiplier -= 0.15f;
							demandMultiplier += 0.15f;
							emptyOfferChance *= 0.5f;
							emptyDemandChance *= 1.25f;
							emptyDemandChance += 0.02f;
						}
						if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Impossible)
						{
							offerMultiplier -= 0.25f;
							demandMultiplier += 0.25f;
							emptyOfferChance = 0f;
							emptyDemandChance *= 1.5f;
							emptyDemandChance += 0.05f;
						}

						// Both scores are floored at 400 so that weak or empty fleets cannot make
						// the ratio huge or divide by zero. A Military leader rates its own side
						// 20% higher.
						float ourMilitaryScore = Math.Max(400, GalaxyAI.militaryFleetStrengthScore[race.number]);
						float theirMilitaryScore = Math.Max(400, GalaxyAI.militaryFleetStrengthScore[otherRace]);

						if (Level.races[race.number].leader.personality == PlanetAI.PlanetAIPersonality.Military)
							ourMilitaryScore *= 1.2f;

						float relativeMilitary = ourMilitaryScore / theirMilitaryScore;

						// When clearly weaker (under half), the AI never makes an empty demand and
						// offers less. Near parity (0.5 to 2) it makes no empty offers. At 2 or
						// more, nothing changes.
						if (relativeMilitary < 0.5f)
						{
							emptyDemandChance = 0f;
							emptyOfferChance += 0.05f;
							offerMultiplier *= 0.8f;
						}
						else if (relativeMilitary < 2f)
						{
							emptyDemandChance *= 1.25f;
							emptyOfferChance = 0f;
							offerMultiplier *= 1.1f;
						}

						// A single roll is tested against both chances, so both sides can be
						// emptied together when the roll is below both. ConstructDiplomaticOffer
						// then takes its zero-demand path, because that path is checked first.
						double roll = Shared.random.NextDouble();
						if (roll < emptyOfferChance)
							offerMultiplier = 0f;
						if (roll < emptyDemandChance)
							demandMultiplier = 0f;

						Diplomacy.Deal offer = ConstructDiplomaticOffer(race.number, otherRace, offerMultiplier, demandMultiplier, true, true);
						Diplomacy.Event offerEvent = new Diplomacy.Event();
						offerEvent.raceOrigin = race.number;
						offerEvent.raceTarget = otherRace;
						offerEvent.deal = offer;

						// Same rule as for war deals: only deals with entries on both sides are
						// queued.
						if (offer.itemsInDemands != 0 && offer.itemsInOffer != 0)
						{
							Level.diplomacyQueue.Add(offerEvent);
						}
					}
				}

			}
		}


		/// <summary>
		/// Builds a diplomatic offer from one race to another.
		/// </summary>
		private static Diplomacy.Deal ConstructDiplomaticOffer(int offeringRace, int receivingRace, float offerMultiplier, float demandMultiplier, bool threatsAllowed, bool treatiesAllowed)
		{

			// First gathers candidate items for both sides. It then either builds a one-item deal
			// when a multiplier is zero, or builds a treaty-led deal and balances it through
			// ConstructDiplomaticOfferSubBalanceDeal.
			List<Diplomacy.Treaty> treaties = Level.WorkOutTreatiesBetweenTwoRaces(offeringRace, receivingRace);

			bool war = Level.RacesAtWar(offeringRace, receivingRace);
			bool peace = Level.RacesHavePeace(offeringRace, receivingRace);
			bool alliance = Level.RacesHaveAlliance(offeringRace, receivingRace);
			bool sensors = Level.RacesHaveTreaty(offeringRace, receivingRace, Treaty.TreatyType.Sensors);
			bool trade = Level.RacesHaveTreaty(offeringRace, receivingRace, Treaty.TreatyType.Trade);
			bool research = Level.RacesHaveTreaty(offeringRace, receivingRace, Treaty.TreatyType.Research);


			// A multiplier of exactly zero selects the one-item paths below, and demandZero is
			// checked first.
			bool demandZero = demandMultiplier == 0;
			bool offerZero = offerMultiplier == 0;

			// favourO is how the offering race feels about the receiver, and it drives every
			// favour threshold below.
			int favourO = (int)Level.races[offeringRace].favour[receivingRace];
			int favourR = (int)Level.races[receivingRace].favour[offeringRace];

			// True when the offering race has an alliance with anyone; this makes a new alliance
			// offer much less likely.
			bool alliancesPresent = false;
			for (int i = 0; i < Level.races.Count; i++)
			{
				if (Level.RacesHaveAlliance(offeringRace, i))
					alliancesPresent = true;
			}

			Diplomacy.Deal deal = new Diplomacy.Deal(offeringRace, receivingRace);

			// The pool a deal may draw from is money on hand minus one turn's income, capped at
			// 2000. It can be negative, and the greater-than-100 checks below then exclude it.
			int offerSpaceMoneyAvailable = Level.races[offeringRace].spaceMoney - Level.races[offeringRace].spaceMoneyPerTurn;
			offerSpaceMoneyAvailable = Math.Min(offerSpaceMoneyAvailable, 2000);

			List<Technology> offerTechnologyListTotal = new List<Technology>();
			// offerTechnologyListTotal is filled with the offerer's tradeable technologies that
			// the receiver lacks, cheapest first. It is the list the steps below draw from.
			List<Technology> offerResearchedTechnologies = TechnologiesForTrade(offerTechnologyListTotal, offeringRace, receivingRace);

			List<Deposit> offerStrategicResources = new List<Deposit>();
			// Resources the receiver already has are left out.
			for (int i = 0; i < Level.races[offeringRace].strategicResourcesForTrade.Count; i++)
			{
				if (!Level.races[receivingRace].strategicResources.Contains(Level.races[offeringRace].strategicResourcesForTrade[i]))
					offerStrategicResources.Add(Level.races[offeringRace].strategicResourcesForTrade[i]);
			}

			List<Diplomacy.Treaty> offerBreakableTreaties = new List<Diplomacy.Treaty>();
			List<int> offerBreakableTreatiesIndices = new List<int>();
			// Collects treaties in the offering race's list whose receiver is the other race. The
			// indices are kept alongside so a cancel threat can name the treaty's slot in that
			// list.
			for (int i = 0; i < Level.races[offeringRace].treaties.Count; i++)
			{
				Diplomacy.Treaty thisTreaty = Level.races[offeringRace].treaties[i];
				if (thisTreaty.raceOfReceiver == receivingRace)
				{
					offerBreakableTreaties.Add(thisTreaty);
					offerBreakableTreatiesIndices.Add(i);
				}

			}

			// The same pools seen from the receiver's side, used for demands.
			int demandSpaceMoneyAvailable = Level.races[receivingRace].spaceMoney - Level.races[receivingRace].spaceMoneyPerTurn;
			demandSpaceMoneyAvailable = Math.Min(demandSpaceMoneyAvailable, 2000);

			List<Technology> demandTechnologyListTotal = new List<Technology>();
			List<Technology> demandResearchedTechnologies = TechnologiesForTrade(demandTechnologyListTotal, receivingRace, offeringRace);

			List<Deposit> demandStrategicResources = new List<Deposit>();
			for (int i = 0; i < Level.races[receivingRace].strategicResourcesForTrade.Count; i++)
			{
				if (!Level.races[offeringRace].strategicResources.Contains(Level.races[receivingRace].strategicResourcesForTrade[i]))
					demandStrategicResources.Add(Level.races[receivingRace].strategicResourcesForTrade[i]);
			}

			List<Diplomacy.Treaty> demandBreakableTreaties = new List<Diplomacy.Treaty>();
			List<int> demandBreakableTreatiesIndices = new List<int>();
			for (int i = 0; i < Level.races[receivingRace].treaties.Count; i++)
			{
				Diplomacy.Treaty thisTreaty = Level.races[receivingRace].treaties[i];
				if (thisTreaty.raceOfReceiver == offeringRace)
				{
					demandBreakableTreaties.Add(thisTreaty);
					demandBreakableTreatiesIndices.Add(i);
				}

			}


			// The demand side gets one item. About half the time it is money: 100 plus up to a
			// quarter of the pool above 100, so a pool of 900 gives 100 to 300. Otherwise it is
			// one random technology. With neither available, the deal stays empty.
			if (demandZero)
			{
				double random = Shared.random.NextDouble();
				if (random < 0.5 && demandSpaceMoneyAvailable > 100)
				{
					float multiplier = 0.25f * (float)Shared.random.NextDouble();
					float amountleft = demandSpaceMoneyAvailable - 100;
					deal.demandSpaceMoney = (int)(100 + (amountleft * multiplier));
				}
				else
				{
					if (demandTechnologyListTotal.Count > 0)
					{
						Technology t = demandTechnologyListTotal[Shared.random.Next(0, demandTechnologyListTotal.Count)];
						deal.demandTechnologies.Add(t);
					}
				}

				deal.EvaluateDeal(false, false);
				return deal;

			}

			// The offer side gets the same one-item treatment when the offer multiplier is zero.
			if (offerZero)
			{
				double random = Shared.random.NextDouble();
				if (random < 0.5 && offerSpaceMoneyAvailable > 100)
				{
					float multiplier = 0.25f * (float)Shared.random.NextDouble();
					float amountleft = offerSpaceMoneyAvailable - 100;
					deal.offerSpaceMoney = (int)(100 + (amountleft * multiplier));
				}
				else
				{
					if (offerTechnologyListTotal.Count > 0)
					{
						Technology t = offerTechnologyListTotal[Shared.random.Next(0, offerTechnologyListTotal.Count)];
						deal.offerTechnologies.Add(t);
					}
				}

				deal.EvaluateDeal(false, false);
				return deal;
			}

			// Same floored, Military-boosted strength ratio as in ExecuteNonWarAI.
			float ourRaceMilitaryScore = Math.Max(400, GalaxyAI.militaryFleetStrengthScore[offeringRace]);
			float theirRaceMilitaryScore = Math.Max(400, GalaxyAI.militaryFleetStrengthScore[receivingRace]);

			if (Level.races[offeringRace].leader.personality == PlanetAI.PlanetAIPersonality.Military)
				ourRaceMilitaryScore *= 1.2f;

			float relativeMilitary = ourRaceMilitaryScore / theirRaceMilitaryScore;

			bool modTreatiesAllianceAccep = true;

			// With any alliance already in place, only one offer in ten may include a new
			// alliance.
			if (alliancesPresent && Shared.random.NextDouble() < 0.90f)
				modTreatiesAllianceAccep = false;


			if (treatiesAllowed)
			{


				// Peace and alliance are offered more readily the stronger we are. Above 3x
				// strength, peace needs favour over 25 and alliance over 50. Above 2x, they need
				// over 50 and over 80. Otherwise peace needs over 90, or over 50 for Agricultural
				// leaders.
				if (relativeMilitary > 3f)
				{
					if (favourO > 25 && !peace)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Peace, offeringRace, receivingRace));
					if (favourO > 50 && peace && !alliance && modTreatiesAllianceAccep)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Alliance, offeringRace, receivingRace));
				}
				else if (relativeMilitary > 2f)
				{
					if (favourO > 50 && !peace)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Peace, offeringRace, receivingRace));
					if (favourO > 80 && peace && !alliance && modTreatiesAllianceAccep)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Alliance, offeringRace, receivingRace));
				}
				else
				{
					if (favourO > 90 && !peace)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Peace, offeringRace, receivingRace));
					else if (Level.races[offeringRace].leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
						if (favourO > 50 && !peace)
							deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Peace, offeringRace, receivingRace));
				}

				// The three extra treaties are tried in order, each only while nothing has been
				// offered yet, so at most one of sensors, trade or research is added.
				float additionaloffermultiplier = 0.25f;
				if (deal.offerTreaties.Count == 0 && !sensors)
				{
					int treaty_testOPlanetsOwned = GalaxyAI.starsOwned[offeringRace].Count;
					int treaty_testRPlanetsOwned = GalaxyAI.starsOwned[receivingRace].Count;

					// The chance scales with favour: 25%, 30% above 50, 40% above 75, 50% above
					// 85. It applies in full when the offerer owns fewer stars than the receiver
					// and halved otherwise, so favour 80 gives 40% or 20%.
					additionaloffermultiplier = 0.25f; if (favourO > 50) additionaloffermultiplier = 0.3f; if (favourO > 75) additionaloffermultiplier = 0.4f; if (favourO > 85) additionaloffermultiplier = 0.5f;

					double r = Shared.random.NextDouble();
					if (treaty_testOPlanetsOwned < treaty_testRPlanetsOwned && !sensors && r < additionaloffermultiplier)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Sensors, offeringRace, receivingRace));
					else if (!sensors && r < additionaloffermultiplier / 2)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Sensors, offeringRace, receivingRace));
				}

				if (deal.offerTreaties.Count == 0 && !trade)
				{
					// Trade compares controlled planets instead of stars.
					int treaty_testOPlanetsOwned = GalaxyAI.planetsControlled[offeringRace].Count;
					int treaty_testRPlanetsOwned = GalaxyAI.planetsControlled[receivingRace].Count;

					additionaloffermultiplier = 0.25f; if (favourO > 50) additionaloffermultiplier = 0.3f; if (favourO > 75) additionaloffermultiplier = 0.4f; if (favourO > 85) additionaloffermultiplier = 0.5f;

					double r = Shared.random.NextDouble();
					if (treaty_testOPlanetsOwned < treaty_testRPlanetsOwned && !trade && r < additionaloffermultiplier)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Trade, offeringRace, receivingRace));
					else if (!trade && r < additionaloffermultiplier / 2)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Trade, offeringRace, receivingRace));
				}

				if (deal.offerTreaties.Count == 0 && !research)
				{
					int treaty_testOResearchPT = Level.races[offeringRace].calculatedResearchPerTurnWithoutTreaties;
					int treaty_testRResearchPT = Level.races[receivingRace].calculatedResearchPerTurnWithoutTreaties;

					// The receiver's research is raised by 10% for each of two conditions, so the
					// offerer more often counts itself as behind. For example, 200 becomes 220 and
					// then 242.
					if (Level.races[offeringRace].leader.personality == PlanetAI.PlanetAIPersonality.Intelligent)
						treaty_testRResearchPT += treaty_testRResearchPT / 10;

					if (Level.races[offeringRace].creative || Level.races[offeringRace].researchFactor > 1.0f)
						treaty_testRResearchPT += treaty_testRResearchPT / 10;

					additionaloffermultiplier = 0.25f; if (favourO > 50) additionaloffermultiplier = 0.3f; if (favourO > 75) additionaloffermultiplier = 0.4f; if (favourO > 85) additionaloffermultiplier = 0.5f;

					double r = Shared.random.NextDouble();
					if (treaty_testOResearchPT < treaty_testRResearchPT && !research && r < additionaloffermultiplier)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Research, offeringRace, receivingRace));
					else if (!research && r < additionaloffermultiplier / 2)
						deal.offerTreaties.Add(new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Research, offeringRace, receivingRace));
				}
			}


			// With no treaty to offer, the deal opens with demands. Half the time this is the
			// first missing strategic resource. Otherwise it is one random technology, plus a
			// second when r2 is below 0.5 and a third when r2 is below 0.25. Each picked
			// technology is removed from the pool so none repeats.
			if (deal.offerTreaties.Count == 0)
			{
				// No 'good' treaty available to offer
				// Therefore generate some random demands
				double r = Shared.random.NextDouble();
				if (demandStrategicResources.Count > 0 && r < 0.5)
					deal.demandStrategicResources.Add(demandStrategicResources[0]);
				else
				{
					double r2 = Shared.random.NextDouble();
					if (demandTechnologyListTotal.Count > 0)
					{
						Technology t = demandTechnologyListTotal[Shared.random.Next(0, demandTechnologyListTotal.Count)];
						deal.demandTechnologies.Add(t);
						demandTechnologyListTotal.Remove(t);
					}

					if (demandTechnologyListTotal.Count > 0 && r2 < 0.5)
					{
						Technology t = demandTechnologyListTotal[Shared.random.Next(0, demandTechnologyListTotal.Count)];
						deal.demandTechnologies.Add(t);
						demandTechnologyListTotal.Remove(t);
					}

					if (demandTechnologyListTotal.Count > 0 && r2 < 0.25)
					{
						Technology t = demandTechnologyListTotal[Shared.random.Next(0, demandTechnologyListTotal.Count)];
						deal.demandTechnologies.Add(t);
						demandTechnologyListTotal.Remove(t);
					}
				}

			}

			// Balance the deal with threats, resources, technologies and money.
			ConstructDiplomaticOfferSubBalanceDeal(offeringRace, receivingRace, offerMultiplier, demandMultiplier,
				threatsAllowed,
				war,
				favourO,
				deal,
				offerSpaceMoneyAvailable, offerTechnologyListTotal, offerStrategicResources, offerBreakableTreaties, offerBreakableTreatiesIndices,
				demandBreakableTreaties, demandBreakableTreatiesIndices,
				relativeMilitary);

			return deal;
		}


		/// <summary>
		/// Ends a war between two races. Both races get a -50 WarReached100Turns memory of each
		/// other, any mediator is credited, every War treaty between them is deleted from both
		/// lists, and both races' peace-override fields are cleared. Called from ExecuteDeal when a
		/// peace treaty is signed and from ExecuteWarAI.
		/// </summary>
		private static void MakePeace(int initiator, int receiver)
		{
			bool AtWar = Level.RacesAtWar(initiator, receiver);
			if (AtWar)
			{
				// The memory lasts 50 turns, or 100 for predefined enemies. DeclareWar deletes
				// these memories if war resumes.
				int eventMemorySize = 50;
				if (Level.races[initiator].predefinedEnemiesWith == receiver || Level.races[receiver].predefinedEnemiesWith == initiator)
					eventMemorySize *= 2;

				Level.races[initiator].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.WarReached100Turns, -50, receiver, eventMemorySize);
				Level.races[receiver].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.WarReached100Turns, -50, initiator, eventMemorySize);
			}

			// A pending override aimed at the other race means a third party brokered this peace.
			// The mediator gets +10 for 100 turns if its enablePeaceMediator flag is set.
			if (Level.races[initiator].attemptPeaceOverridePersistence == receiver || Level.races[receiver].attemptPeaceOverridePersistence == initiator)
			{
				// Someone mediated peace for them, so give the mediating race credit
				int mediatingRace = Level.races[initiator].attemptPeaceOverridePersistence == receiver ? Level.races[initiator].attemptPeaceOverrideMediator : Level.races[receiver].attemptPeaceOverrideMediator;
				if (Level.races[mediatingRace].enablePeaceMediator)
				{
					Level.races[mediatingRace].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.PeaceMediator, 10, -1, 100);
				}
			}


			bool observedYoureStillAtWar = false;
			// War treaties may sit in either race's list with either race as initiator, so both
			// lists are scanned for both orders. RemoveAt(i--) steps back so the next entry is not
			// skipped.
			for (int i = 0; i < Level.races[initiator].treaties.Count; i++)
			{
				if (Level.races[initiator].treaties[i].type == Treaty.TreatyType.War)
				{
					if ((Level.races[initiator].treaties[i].raceOfInitiator == initiator && Level.races[initiator].treaties[i].raceOfReceiver == receiver)
					|| (Level.races[initiator].treaties[i].raceOfInitiator == receiver && Level.races[initiator].treaties[i].raceOfReceiver == initiator))
					{
						Level.races[initiator].treaties.RemoveAt(i--);
						observedYoureStillAtWar = true;
					}
				}
			}
			for (int i = 0; i < Level.races[receiver].treaties.Count; i++)
			{
				if (Level.races[receiver].treaties[i].type == Treaty.TreatyType.War)
				{
					if ((Level.races[receiver].treaties[i].raceOfInitiator == initiator && Level.races[receiver].treaties[i].raceOfReceiver == receiver)
					|| (Level.races[receiver].treaties[i].raceOfInitiator == receiver && Level.races[receiver].treaties[i].raceOfReceiver == initiator))
					{
						Level.races[receiver].treaties.RemoveAt(i--);
						observedYoureStillAtWar = true;
					}
				}
			}

			// Clearing all four fields on both sides stops ExecuteWarAI from acting on the
			// finished override.
			Level.races[initiator].attemptPeaceOverride = -1;
			Level.races[initiator].attemptPeaceOverrideMediator = -1;
			Level.races[initiator].attemptPeaceOverridePersistence = -1;
			Level.races[initiator].attemptPeaceOverridePersistenceTurns = -1;
			Level.races[receiver].attemptPeaceOverride = -1;
			Level.races[receiver].attemptPeaceOverrideMediator = -1;
			Level.races[receiver].attemptPeaceOverridePersistence = -1;
			Level.races[receiver].attemptPeaceOverridePersistenceTurns = -1;
		}

		/// <summary>
		/// Tops up a deal whose scaled balance favours the initiator. Below zero, the AI may first
		/// add a threat, then strategic resources or technologies, then money, re-scoring after
		/// most steps.
		/// </summary>
		private static void ConstructDiplomaticOfferSubBalanceDeal(int offeringRace, int receivingRace, float offerMultiplier, float demandMultiplier, bool threatsAllowed, bool war, int favourO,
											Diplomacy.Deal deal,
											int offerSpaceMoneyAvailable, List<Technology> offerTechnologyListTotal, List<Deposit> offerStrategicResources, List<Diplomacy.Treaty> offerBreakableTreaties, List<int> offerBreakableTreatiesIndices,
											List<Diplomacy.Treaty> demandBreakableTreaties, List<int> demandBreakableTreatiesIndices,
											float relativeMilitary)
		{

			int net = 0;
			deal.EvaluateDeal(false, false);
			// net is the receiver's value times the demand multiplier minus the initiator's value
			// times the offer multiplier. Example: 200 to the receiver, 300 to the initiator and
			// both multipliers at 1 give net -100, so balancing starts. An offer multiplier of 0.5
			// would give net 50, and nothing would be added.
			net = (int)(deal.valueToReceiver * demandMultiplier) - (int)(deal.valueToInitiator * offerMultiplier);

			// The chance of a threat falls with favour: 65% below 25, then 50%, 25% at 50, 15% at
			// 60, 5% at 75, and none from 90.
			if (threatsAllowed && net < 0)
			{
				double r = Shared.random.NextDouble();
				float threatChance = 0.65f;
				if (favourO >= 25)
					threatChance = 0.50f;
				if (favourO >= 50)
					threatChance = 0.25f;
				if (favourO >= 60)
					threatChance = 0.15f;
				if (favourO >= 75)
					threatChance = 0.05f;
				if (favourO >= 90)
					threatChance = 0.00f;

				if (r < threatChance)
				{
					// A war threat needs more than double the strength and no current war.
					// Otherwise the AI threatens to cancel one of its own treaties with the
					// receiver, or else one held by the receiver.
					if (relativeMilitary > 2 && !war)
					{
						// War offer
						deal.demandCoercions.Add(new Diplomacy.Threat(Diplomacy.Threat.ThreatType.ThreatDeclareWar, offeringRace, receivingRace, -1, null));
					}
					else if (offerBreakableTreaties.Count > 0)
					{
						// Treaty Cancel offer
						int r1 = Shared.random.Next(0, offerBreakableTreaties.Count);
						Diplomacy.Treaty threatCancelTreaty = offerBreakableTreaties[r1];
						deal.demandCoercions.Add(new Diplomacy.Threat(Diplomacy.Threat.ThreatType.ThreatCancelTreaty, offeringRace, receivingRace, offerBreakableTreatiesIndices[r1], threatCancelTreaty));
					}
					else if (demandBreakableTreaties.Count > 0)
					{
						// Treaty Cancel - Their Idea offer
						int r1 = Shared.random.Next(0, demandBreakableTreaties.Count);
						Diplomacy.Treaty threatCancelTreaty = demandBreakableTreaties[r1];
						deal.demandCoercions.Add(new Diplomacy.Threat(Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea, offeringRace, receivingRace, demandBreakableTreatiesIndices[r1], threatCancelTreaty));
					}
				}

				deal.EvaluateDeal(false, false);
				net = (int)(deal.valueToReceiver * demandMultiplier) - (int)(deal.valueToInitiator * offerMultiplier);
			}


			if (net < 0)
			{
				double r = Shared.random.NextDouble();
				if (offerStrategicResources.Count > 0 && r < 0.5)			// The AI doesn't value strategic resources but wants to be able to sell them more often.
					deal.offerStrategicResources.Add(offerStrategicResources[0]);
				else
				{
					// Up to four random technologies are added one at a time, stopping as soon as
					// net reaches zero. Each one is removed from the pool.
					int t = 0;
					while (t < 4 && net < 0 && offerTechnologyListTotal.Count > 0)
					{
						Technology technology = offerTechnologyListTotal[Shared.random.Next(0, offerTechnologyListTotal.Count)];
						deal.offerTechnologies.Add(technology);
						offerTechnologyListTotal.Remove(technology);
						t++;
						deal.EvaluateDeal(false, false);
						net = (int)(deal.valueToReceiver * demandMultiplier) - (int)(deal.valueToInitiator * offerMultiplier);
					}
				}

			}

			double r0 = Shared.random.NextDouble();
			if (r0 < 0.5f)			// Control how much money is added here, AI tends to just dump all it's money randomly into the deal - not a great start.
			{
				// Money is 100 plus up to a quarter of the pool above 100; if the deal is still
				// short, up to half of what remains is added. A pool of 1100 first gives 100 to
				// 350, then, after say 300, up to 400 more.
				if (net < 0 && offerSpaceMoneyAvailable > 100)
				{
					float multiplier = 0.25f * (float)Shared.random.NextDouble();
					float amountleft = offerSpaceMoneyAvailable - 100;
					deal.offerSpaceMoney = (int)(100 + (amountleft * multiplier));
					deal.EvaluateDeal(false, false);
					net = (int)(deal.valueToReceiver * demandMultiplier) - (int)(deal.valueToInitiator * offerMultiplier);
					if (net < 0)
					{
						int diff = offerSpaceMoneyAvailable - deal.offerSpaceMoney;
						multiplier = 0.5f * (float)Shared.random.NextDouble();
						deal.offerSpaceMoney = deal.offerSpaceMoney + (int)(diff * multiplier);
					}
				}
			}


		}

		/// <summary>
		/// Sorts a copy of the race's technologies by research cost. It appends to
		/// technologyListTotal, cheapest first, those the other race lacks that are tradeable,
		/// selectable and not locked to another archetype. The return value is the full sorted
		/// list, filtered or not.
		/// </summary>
		public static List<Technology> TechnologiesForTrade(List<Technology> technologyListTotal, int race, int otherRace)
		{
			List<Technology> technologyList = new List<Technology>();
			for (int i = 0; i < Level.races[race].technology.Count; i++)
			{
				technologyList.Add(Level.races[race].technology[i]);
			}

			technologyList.Sort(
							delegate (Technology x, Technology y)
							{
								return x.researchPointCost.CompareTo(y.researchPointCost);
							}
						);


			for (int i = 0; i < technologyList.Count; i++)
			{
				Technology tech = technologyList[i];

				bool haveIt = false;
				// Whether the other race already has a technology is decided by
				// Technology.IsSameTech, not by reference.
				for (int j = 0; j < Level.races[otherRace].technology.Count; j++)
				{
					if (Technology.IsSameTech(tech, Level.races[otherRace].technology[j]))
					{
						haveIt = true;
					}
				}

				// Race Lock code - if we have a race locked tech, check if the recipient is that race.
				bool raceLockRace = false;
				// A race-locked technology only goes to races of its lock archetype.
				if (tech.raceLocked && Level.races[otherRace].archetype != tech.raceLockRace)
					raceLockRace = true;

				if (!haveIt && !technologyList[i].cantselectmanually && technologyList[i].tradeable && !raceLockRace)
				{
					technologyListTotal.Add(technologyList[i]);

				}

			}

			return technologyList;
		}


		/// <summary>
		/// Queues a war declaration from wardeclarer on wartarget. A surprise attack also costs the
		/// declarer standing with the target. In every case, pending diplomacy between the two is
		/// dropped, the memories left by MakePeace are erased and an open diplomacy screen is
		/// closed. Wars between other races that the player can see raise a popup.
		/// </summary>
		public static void DeclareWar(int wardeclarer, int wartarget, bool surpriseAttack)
		{
			if (surpriseAttack)
			{
				// The SurpriseAttack penalty (-10 for 100 turns) applies only if the two were not
				// already at war. Each peace treaty between them adds a further BrokePeaceTreaty
				// -10.
				bool wartargetWasAtWar = Level.RacesAtWar(wardeclarer, wartarget);
				if (!wartargetWasAtWar)
				{
					Level.races[wartarget].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.SurpriseAttack, -10, wardeclarer, 100);
				}

				List<Diplomacy.Treaty> treatiesBetweenInitBroker = Level.WorkOutTreatiesBetweenTwoRaces(wardeclarer, wartarget);
				for (int i = 0; i < treatiesBetweenInitBroker.Count; i++)
				{
					if (treatiesBetweenInitBroker[i].type == Diplomacy.Treaty.TreatyType.Peace)
					{
						Level.races[wartarget].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.BrokePeaceTreaty, -10, wardeclarer, 100);
					}
				}

			}

			// WarReached100Turns memories between the pair are removed in both directions.
			// RemoveAt(i--) keeps the loop from skipping entries.
			for (int i = 0; i < Level.races[wardeclarer].memoryEvents.Count; i++)
			{
				if (Level.races[wardeclarer].memoryEvents[i].raceEventOccurredTo == wartarget && Level.races[wardeclarer].memoryEvents[i].typeOfEvent == MemoryEvent.MemoryEventType.WarReached100Turns)
				{
					Level.races[wardeclarer].memoryEvents.RemoveAt(i--);
				}
			}

			for (int i = 0; i < Level.races[wartarget].memoryEvents.Count; i++)
			{
				if (Level.races[wartarget].memoryEvents[i].raceEventOccurredTo == wardeclarer && Level.races[wartarget].memoryEvents[i].typeOfEvent == MemoryEvent.MemoryEventType.WarReached100Turns)
				{
					Level.races[wartarget].memoryEvents.RemoveAt(i--);
				}
			}


			// Remove all diplomatic events between these two races.
			List<Diplomacy.Event> removeList = new List<Diplomacy.Event>();
			// Matches are collected first and removed afterwards, so the queue is not changed
			// while it is being indexed.
			for (int i = 0; i < Level.diplomacyQueue.Count; i++)
			{
				if (Level.diplomacyQueue[i].raceOrigin == wardeclarer && Level.diplomacyQueue[i].raceTarget == wartarget
					|| Level.diplomacyQueue[i].raceOrigin == wartarget && Level.diplomacyQueue[i].raceTarget == wardeclarer)
				{
					removeList.Add(Level.diplomacyQueue[i]);
				}
			}
			for (int i = 0; i < removeList.Count; i++)
			{
				Level.diplomacyQueue.Remove(removeList[i]);
			}


			Diplomacy.Event newEvent = new Diplomacy.Event();
			newEvent.raceTarget = wartarget;
			newEvent.raceOrigin = wardeclarer;
			newEvent.declareWar = true;

			// Declare a war on all old treaties.
			List<Diplomacy.Treaty> treaties = Level.WorkOutTreatiesBetweenTwoRaces(wardeclarer, wartarget);
			// The event carries every current treaty between the pair, so processing it can break
			// them.
			newEvent.breakTreaties = treaties;
			Level.diplomacyQueue.Add(newEvent);

			// Close Diplomacy.
			if (DiplomacyScreen.instance != null && DiplomacyScreen.instance.IsActive)
			{
				DiplomacyScreen.instance.Close();
			}


			// Only wars between two other races are announced, and only when the player has met at
			// least one of them.
			if (wartarget != Level.myRace && wardeclarer != Level.myRace)
			{
				if (Level.races[Level.myRace].metRaces[wardeclarer] || Level.races[Level.myRace].metRaces[wartarget])
				{
					MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);

					popup.AddImage(MainUI.commandIcon.whiteImage, 1.0f, false, new Vector2(0.05f, 0.1f));
					popup.AddTitle("War Declaration", 16.0f, true);
					popup.AddText("You have intercepted a wide-band subspace signal from another race announcing its hostile intentions. \n \n " + Level.races[wardeclarer].demonym + " has declared war on " + Level.races[wartarget].demonym + ".", 12.0f, true, 0.2f, 0.8f);

					popup.AddRightButton("Close", null);
					MainUI.taskBar.AddPopup(TaskBar.TaskbarType.WarDeclared, popup, false);
				}
			}
		}

		// Not efciient algorithm, but so small code to care.
		private static void ExecuteWarAI(Race race, List<bool> wars)
		{
			// Test used to prevent races from declaring war at the same time.
			int raceTest = Level.turn % Level.races.Count;
			// Uses the same turn slot as the peacetime branch. It lists reachable enemy colonies
			// and finds the strongest idle fleet. It then handles a pending peace override, makes
			// peace bids when it has no fleet or faces a much stronger enemy, or splits off the
			// warships and sends them at one chosen planet.
			if (raceTest != race.number)
				return;



			// Races flagged AIDoesNotAttack do nothing here, not even peace bids.
			if (race.AIDoesNotAttack)
				return;

			// Need to construct a list of planets to attacc
			// Get the sum besieging fleet strength

			List<Planet> warPlanetTargets = new List<Planet>();
			for (int i = 0; i < Level.galaxy.stars.Count; i++)
			{
				for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
				{
					// Targets are existing, owned, colonised planets of races we are at war with,
					// at stars that the galaxy screen says our ships can reach.
					if (Level.galaxy.stars[i].planets[j].exists && Level.galaxy.stars[i].planets[j].owner >= 0 && Level.galaxy.stars[i].planets[j].colonies != null && Level.galaxy.stars[i].planets[j].colonies.Count > 0)
						if (wars[Level.galaxy.stars[i].planets[j].owner] && Level.galaxy.stars[i].planets[j].owner != race.number)
						{
							if (GalaxyScreen.instance.CanSendShipTo3DCoordinates(Level.galaxy.stars[i].StarPosition, race.number))
							{
								warPlanetTargets.Add(Level.galaxy.stars[i].planets[j]);
							}
						}
				}
			}

			// With no reachable target the turn ends here, before any peace bid.
			if (warPlanetTargets.Count == 0)
				return;

			List<int> strengthOfPlanets = new List<int>();
			for (int idx = 0; idx < warPlanetTargets.Count; idx++)
			{
				int thisPlanetStrength = 0;
				Planet thePlanet = warPlanetTargets[idx];
				// A planet's strength is the summed military score of the defence fleet it would
				// field.
				List<Ship> planetsShips = thePlanet.GenerateDefenseFleet(true, thePlanet.owner);
				for (int j = 0; j < planetsShips.Count; j++)
				{
					thisPlanetStrength += planetsShips[j].MilitaryScore();
				}
				strengthOfPlanets.Add(thisPlanetStrength);
			}

			// Get the strongest fleet AND nearby fleets

			List<Fleet> largestFleets = new List<Fleet>();
			List<int> fleetStrengths = new List<int>();
			for (int i = 0; i < Level.fleets.Count; i++)
			{
				if (Level.fleets[i].owner == race.number)
				{
					// Only fleets parked at a star (not moving, with start equal to destination)
					// and with some military score are candidates.
					if (!Level.fleets[i].moving && Level.fleets[i].startStar == Level.fleets[i].destinationStar)
					{
						int strengthOfFleet = 0;
						for (int j = 0; j < Level.fleets[i].ships.Count; j++)
						{
							strengthOfFleet += Level.fleets[i].ships[j].MilitaryScore();
						}
						if (strengthOfFleet > 0)
						{
							largestFleets.Add(Level.fleets[i]);
							fleetStrengths.Add(strengthOfFleet);
						}
					}
				}
			}

			// Strictly greater keeps the first fleet on ties. If no fleet qualified, largestFleet
			// stays null.
			Fleet largestFleet = null;
			int largestFleetNumber = 0;
			for (int i = 0; i < largestFleets.Count; i++)
			{
				if (fleetStrengths[i] > largestFleetNumber)
				{
					largestFleetNumber = fleetStrengths[i];
					largestFleet = largestFleets[i];
				}
			}

			// On sue for peace, if they're the aggressor just don't accept
			if (race.attemptPeaceOverride >= 0)
			{
				// The override is acted on once. If the races are still at war and neither side
				// has cut contact, peace is made at once when the other race is also persisting
				// toward us; otherwise a peace deal is sent. The override is cleared either way.
				if (Level.RacesAtWar(race.number, race.attemptPeaceOverride))
				{
					if (race.cutOffContact[race.attemptPeaceOverride] <= 0 && Level.races[race.attemptPeaceOverride].cutOffContact[race.number] <= 0)
					{
						if (Level.races[race.attemptPeaceOverride].attemptPeaceOverridePersistence == race.number)
							MakePeace(race.number, race.attemptPeaceOverride);
						else
							SueForPeace(race, race.attemptPeaceOverride);
					}
				}
				race.attemptPeaceOverride = -1;
			}
			else if (largestFleet == null || largestFleetNumber == 0)
			{
				// Sue for peace from all races
				for (int i = 0; i < wars.Count - 1; i++)
				{
					// Without a usable fleet, each enemy's timer is ticked four times. With 4
					// races, a fresh timer of 9 fires during the third active turn.
					if (wars[i] && i != race.number)
					{
						// Function will handle whether the race is receptive or not
						SueForPeaceTimer(race, i);
						SueForPeaceTimer(race, i);
						SueForPeaceTimer(race, i);
						SueForPeaceTimer(race, i);
					}
				}
			}
			else
			{
				// Is this fleet stronger by a 1/4 than any enemies?

				bool hadWeakerEnemies = false;
				for (int i = 0; i < wars.Count - 1; i++)
				{
					if (wars[i] && i != race.number)
					{
						if (race.galaxyAI != null)
						{
							// An enemy fleet score above 4/3 of ours triggers two ticks; above
							// double ours, both tests pass and four ticks are made. Example: ours
							// 1000 against 1500 gives 1000 - 1125 < 0 but 1000 - 750 > 0, so two
							// ticks.
							float relativeMilitaryScoreNeededToAttack = (GalaxyAI.militaryFleetStrengthScore[race.number]) - (GalaxyAI.militaryFleetStrengthScore[i] * 0.75f);
							float relativeMilitaryScoreNeededToSueForPeace = (GalaxyAI.militaryFleetStrengthScore[race.number]) - (GalaxyAI.militaryFleetStrengthScore[i] * 0.5f);

							if (relativeMilitaryScoreNeededToSueForPeace < 0)
							{
								SueForPeaceTimer(race, i);
								SueForPeaceTimer(race, i);
								hadWeakerEnemies = true;
							}

							if (relativeMilitaryScoreNeededToAttack < 0)
							{
								SueForPeaceTimer(race, i);
								SueForPeaceTimer(race, i);
								hadWeakerEnemies = true;
							}
						}
					}
				}

				// Any enemy that strong stops the attack for this turn.
				if (hadWeakerEnemies)
					return;

				// Go attack someone!

				List<Planet> targetPlanets = new List<Planet>();
				List<int> fleetmyFleetStrengths = new List<int>();
				List<int> fleetReachTimes = new List<int>();
				for (int i = 0; i < warPlanetTargets.Count; i++)
				{
					// Only planets weaker than the fleet are kept, together with the surplus
					// strength and the turns needed to get there. A distance of 25 at speed 10
					// gives 3 turns, and anything within 1 unit counts as 0.
					if (strengthOfPlanets[i] < largestFleetNumber)
					{
						// Technically on the outskirts of the player's territory you may have 3-5 fleets right next to each other.
						int myFleetStrengthAtTarget = largestFleetNumber - strengthOfPlanets[i];

						// Need to calculate whether we'll be there in time for the diplomacy AI
						float distanceOfNextHop = Vector3.Distance(Level.galaxy.stars[largestFleet.startStar].StarPosition, warPlanetTargets[i].parentStar.StarPosition);
						int turnsToReach = (int)Math.Ceiling(distanceOfNextHop / largestFleet.speed);
						if (distanceOfNextHop <= 1)
							turnsToReach = 0;

						targetPlanets.Add(warPlanetTargets[i]);
						fleetmyFleetStrengths.Add(myFleetStrengthAtTarget);
						fleetReachTimes.Add(turnsToReach);

					}
				}
				if (targetPlanets.Count == 0)
				{
					return;
				}

				List<int> theyGuardPlanetStrength = new List<int>();
				for (int i = 0; i < targetPlanets.Count; i++)
				{
					List<Fleet> guardFleetsAround = new List<Fleet>();
					for (int j = 0; j < Level.fleets.Count; j++)
					{
						if (Level.fleets[j].owner == targetPlanets[i].owner)
						{
							// Each enemy fleet's speed toward the target is measured by briefly
							// pointing testDestinationStar at the target and recalculating. The
							// field is then restored so the fleet's own plans are untouched, and
							// testSpeed is read after the recalculation.
							float distanceFleetToEnemy = Vector3.Distance(Level.fleets[j].currentLoc, targetPlanets[i].parentStar.StarPosition);

							// Work out the fleet's speed towards the target, then restore its test destination.
							int theirDestinationWas = Level.fleets[j].testDestinationStar;
							Level.fleets[j].testDestinationStar = targetPlanets[i].parentStar.starNumber;
							Level.fleets[j].RecalculateSpeed();
							Level.fleets[j].testDestinationStar = theirDestinationWas;

							int fleetreachTime = (int)Math.Ceiling(distanceFleetToEnemy / Level.fleets[j].testSpeed);

							// Enemy fleets that can arrive within our own travel time count as
							// guards. A fleet computed as 0 turns away is not counted.
							if (fleetreachTime < fleetReachTimes[i] + 1 && fleetreachTime > 0)
								guardFleetsAround.Add(Level.fleets[j]);
						}
					}

					int defenseStrength = 0;
					for (int j = 0; j < guardFleetsAround.Count; j++)
					{
						for (int k = 0; k < guardFleetsAround[j].ships.Count; k++)
						{
							defenseStrength += guardFleetsAround[j].ships[k].MilitaryScore();
						}
					}

					theyGuardPlanetStrength.Add(defenseStrength);
				}

				// So now we have a list of strengths for our fleet vs target's fleets at planets
				// We also know the strength of the target planet

				List<Planet> bestPlanetsToAttack = new List<Planet>();
				List<Planet> okPlanetsToAttack = new List<Planet>();
				List<Planet> okPlanetsToPlayItSafe = new List<Planet>();
				List<Planet> poorPlanetsToNotAttack = new List<Planet>();

				for (int i = 0; i < targetPlanets.Count; i++)
				{
					// Planets fall into tiers. No guards is best. A surplus below half the guard
					// strength is poor. A surplus above the guards is ok, and below them is
					// play-it-safe; an exact tie falls in none. Surplus 300 against guards 400 is
					// play-it-safe, since 300 - 200 ≥ 0 but 300 - 400 < 0.
					int difference = fleetmyFleetStrengths[i] - theyGuardPlanetStrength[i];
					int differenceAt50Perc = fleetmyFleetStrengths[i] - theyGuardPlanetStrength[i] / 2;

					if (theyGuardPlanetStrength[i] == 0)
						bestPlanetsToAttack.Add(targetPlanets[i]);
					else if (differenceAt50Perc < 0)
						poorPlanetsToNotAttack.Add(targetPlanets[i]);
					else if (difference > 0)
						okPlanetsToAttack.Add(targetPlanets[i]);
					else if (difference < 0)
						okPlanetsToPlayItSafe.Add(targetPlanets[i]);
				}

				Planet targetPlanetChoice = null;

				// The best non-empty tier is used, with a planet picked at random within it.
				// Play-it-safe targets are taken by Military leaders always and by Erratic ones
				// half the time. Poor targets are taken by Military and Erratic leaders a quarter
				// of the time and by others one time in ten. Otherwise nothing is attacked this
				// turn.
				if (bestPlanetsToAttack.Count > 0)
				{
					targetPlanetChoice = bestPlanetsToAttack[Shared.random.Next(0, bestPlanetsToAttack.Count)];
				}
				else if (okPlanetsToAttack.Count > 0)
				{
					targetPlanetChoice = okPlanetsToAttack[Shared.random.Next(0, okPlanetsToAttack.Count)];
				}
				else if (okPlanetsToPlayItSafe.Count > 0)
				{
					// The AI considers it's on the back foot.

					if (race.galaxyAI.personality == PlanetAI.PlanetAIPersonality.Military)
					{
						targetPlanetChoice = okPlanetsToPlayItSafe[Shared.random.Next(0, okPlanetsToPlayItSafe.Count)];
					}
					else if (race.galaxyAI.personality == PlanetAI.PlanetAIPersonality.Erratic)
					{
						double rnd = Shared.random.NextDouble();
						if (rnd < 0.5)
							targetPlanetChoice = okPlanetsToPlayItSafe[Shared.random.Next(0, okPlanetsToPlayItSafe.Count)];
					}
					else if (race.galaxyAI.personality == PlanetAI.PlanetAIPersonality.Erratic)
					{
						double rnd = Shared.random.NextDouble();
						if (rnd < 0.25)
							targetPlanetChoice = okPlanetsToPlayItSafe[Shared.random.Next(0, okPlanetsToPlayItSafe.Count)];
					}
				}
				else if (poorPlanetsToNotAttack.Count > 0)
				{
					// use the same bit as in okPlaytsafe, but change the chances.

					if (race.galaxyAI.personality == PlanetAI.PlanetAIPersonality.Military)
					{
						double rnd = Shared.random.NextDouble();
						if (rnd < 0.25)
							targetPlanetChoice = poorPlanetsToNotAttack[Shared.random.Next(0, poorPlanetsToNotAttack.Count)];
					}
					else if (race.galaxyAI.personality == PlanetAI.PlanetAIPersonality.Erratic)
					{
						double rnd = Shared.random.NextDouble();
						if (rnd < 0.25)
							targetPlanetChoice = poorPlanetsToNotAttack[Shared.random.Next(0, poorPlanetsToNotAttack.Count)];
					}
					else
					{
						double rnd = Shared.random.NextDouble();
						if (rnd < 0.10)
							targetPlanetChoice = poorPlanetsToNotAttack[Shared.random.Next(0, poorPlanetsToNotAttack.Count)];
					}

				}

				if (targetPlanetChoice != null)
				{
					// The split and dispatch run under the ships-by-race lock.
					// DispatchFleetToAttack takes the same lock again, which a C# lock allows on
					// the same thread.
					lock (GalaxyScreen.instance.systemWindow.lockShipsByRace)
					{
						// Split the fleet up such that we have all our warships against that planet
						List<Ship> splitFleetShips = new List<Ship>();
						for (int i = 0; i < largestFleet.ships.Count; i++)
						{
							int militaryScore = largestFleet.ships[i].MilitaryScore();
							// Structures and ships with no military score stay behind.
							if (militaryScore > 0 && largestFleet.ships[i].shipClass != Ship.ShipClass.Structure)
								splitFleetShips.Add(largestFleet.ships[i]);
						}
						// Only armed non-structure ships move to the new fleet, which is
						// registered in Level.fleets before it is sent.
						Fleet splitFleet = largestFleet.Split(splitFleetShips);
						Level.fleets.Add(splitFleet);

						DispatchFleetToAttack(splitFleet, targetPlanetChoice);
					}
				}
			}

		}

		/// <summary>
		/// Orders every ship in the fleet to attack the target planet's owner on arrival, sets the
		/// fleet's destination to the planet's star, and asks Level to dispatch fleets.
		/// </summary>
		private static void DispatchFleetToAttack(Fleet largestFleet, Planet target)
		{
			lock (GalaxyScreen.instance.systemWindow.lockShipsByRace)
			{
				// Set every ship in the fleet to attack the planet on arrival.
				for (int i = 0; i < largestFleet.ships.Count; i++)
				{
					largestFleet.ships[i].attackOnArrival = true;
					largestFleet.ships[i].attackPlanet = target.planetNumber;
					largestFleet.ships[i].attackingRace = target.owner;
				}

				largestFleet.SetDestination(target.parentStar.starNumber, false, true, false);
				// If setting the destination did not start the fleet moving, the attack-on-arrival
				// flags are cleared again, so the ships hold no attack order for a trip that did
				// not begin.
				if (!largestFleet.moving)
				{
					for (int i = 0; i < largestFleet.ships.Count; i++)
					{
						largestFleet.ships[i].attackOnArrival = false;
					}
				}



				Level.DispatchFleets();
			}
		}

		/// <summary>
		/// Counts down a per-enemy timer and calls SueForPeace when it reaches zero. Callers tick
		/// it several times in one turn to shorten the wait.
		/// </summary>
		private static void SueForPeaceTimer(Race race, int i)
		{
			// The list is rebuilt with 1 + 33 / raceCount for every race when it is missing or
			// shorter than the race count; with 4 races that is 9 ticks.
			if (race.sueForPeaceTimer == null || race.sueForPeaceTimer.Count < Level.races.Count)
			{
				race.sueForPeaceTimer = new List<int>();
				for (int j = 0; j < Level.races.Count; j++)
				{
					race.sueForPeaceTimer.Add(1 + (33 / Level.races.Count));
				}
			}

			// Only count down while the races can still communicate
			if (race.cutOffContact[i] == 0 && Level.races[i].cutOffContact[race.number] == 0)
			{
				// Timers only run while neither side has cut contact.
				race.sueForPeaceTimer[i]--;

				if (race.sueForPeaceTimer[i] <= 0)
				{
					SueForPeace(race, i);
					// The reset draws from 33-n-1 to 33+n+1 (Next excludes its upper bound),
					// divides by the race count n and adds 1. With 4 races that is 28 to 38
					// divided by 4, plus 1, so 8 to 10 ticks.
					race.sueForPeaceTimer[i] = 1 + (Shared.random.Next(33 - Level.races.Count - 1, 33 + Level.races.Count + 2) / Level.races.Count);
				}
			}
		}

		/// <summary>
		/// Attempts to negotiate peace. If all else fails, a beleaguered race may surrender.
		/// </summary>
		private static void SueForPeace(Race race, int i)
		{
			// Starts from a bare peace treaty, scored with the predefined friend and enemy
			// adjustments. While the initiator's value still exceeds the receiver's, it adds up to
			// two strategic resources, up to six technologies and some money, re-scoring after
			// each.
			Diplomacy.Treaty treaty = new Diplomacy.Treaty(Diplomacy.Treaty.TreatyType.Peace, race.number, i);
			Diplomacy.Deal newDeal = new Diplomacy.Deal(race.number, i);
			newDeal.offerTreaties.Add(treaty);
			newDeal.EvaluateDeal(false, true);

			if (newDeal.valueToInitiator > newDeal.valueToReceiver)
			{
				// Try buying peace
				if (Level.races[race.number].strategicResourcesForTrade != null && Level.races[race.number].strategicResourcesForTrade.Count > 0)
				{
					// Resources already shared with the enemy are skipped, and the rest are added
					// in list order.
					List<Deposit> notYetShared = new List<Deposit>();
					for (int j = 0; j < Level.races[race.number].strategicResourcesForTrade.Count; j++)
					{
						if (!Level.races[race.number].strategicResourcesForTrade[j].sharedWith.Contains(i))
							notYetShared.Add(Level.races[race.number].strategicResourcesForTrade[j]);
					}

					if (notYetShared.Count > 0)
					{
						newDeal.offerStrategicResources.Add(notYetShared[0]);
						notYetShared.RemoveAt(0);
						newDeal.EvaluateDeal(false, true);
					}

					// Can't do it with just one resource, have to make sure we're definitely selling both.
					if (newDeal.valueToInitiator > newDeal.valueToReceiver && notYetShared.Count > 0)
					{
						newDeal.offerStrategicResources.Add(notYetShared[0]);
						notYetShared.RemoveAt(0);
						newDeal.EvaluateDeal(false, true);
					}
				}

			}

			// And now trade technologies.
			if (newDeal.valueToInitiator > newDeal.valueToReceiver)
			{
				List<Technology> techList = new List<Technology>();
				Diplomacy.TechnologiesForTrade(techList, race.number, i);
				if (techList.Count > 0)
				{
					// Adds at most six random tradeable technologies, stopping once the deal no
					// longer favours the initiator.
					for (int j = 0; j < 6; j++)
					{
						if (newDeal.valueToInitiator > newDeal.valueToReceiver && techList.Count > 0)
						{
							int choice = Shared.random.Next(0, techList.Count);
							newDeal.offerTechnologies.Add(techList[choice]);
							techList.RemoveAt(choice);
							newDeal.EvaluateDeal(false, true);
						}
					}
				}
			}

			if (newDeal.valueToInitiator > newDeal.valueToReceiver)
			{
				// Money is current funds divided by 5 to 9, capped at 1500 and never negative.
				// Funds of 4000 with a divisor of 8 give 500.
				newDeal.offerSpaceMoney = Math.Max(0, Math.Min(race.spaceMoney / Shared.random.Next(5, 10), 1500));
				newDeal.EvaluateDeal(false, true);
			}

			// At this point, we include the cost of defences - if we've got a lot of treasure, and can still really use it on this player,
			// then give up and surrender. But only beleaguered races will do this and not every time.
			if (newDeal.valueToInitiator > newDeal.valueToReceiver)
			{
				// The initiator's remaining advantage is compared with twice this race's average
				// planet defence score. Only a gap beyond that opens the surrender check.
				float planetDefenseScore = 0;
				float count = 0;
				for (int j = 0; j < GalaxyAI.planetDefenseScore[race.number].Count; j++)
				{
					planetDefenseScore += GalaxyAI.planetDefenseScore[race.number][j];
					count++;
				}

				planetDefenseScore /= count;
				int planetDefenseScoreInt = (int)planetDefenseScore;


				if (newDeal.valueToInitiator > (newDeal.valueToReceiver + (planetDefenseScoreInt * 2)))
				{
					float myPlanetsCount = 0;
					float averagePlanetsCount = 0;
					float race_count = 0;
					// Collects this race's own planet count and the average over other living
					// races that hold any planets.
					for (int j = 0; j < GalaxyAI.planetsControlled.Count; j++)
					{
						if (j == race.number)
							myPlanetsCount = GalaxyAI.planetsControlled[j].Count;
						else
						{
							if (!Level.races[j].eliminated && GalaxyAI.planetsControlled[j].Count > 0)
							{
								race_count++;
								averagePlanetsCount += GalaxyAI.planetsControlled[j].Count;
							}
						}
					}

					// Example: if other races average 16 planets, ours must be below 4 and at most
					// 3, so 3 planets qualify. An average of 3 or less never allows surrender.
					averagePlanetsCount /= race_count;

					// Make sure that we don't surrender in a battle in which we're approximately level

					if (myPlanetsCount < (averagePlanetsCount / 4) && myPlanetsCount <= 3 && averagePlanetsCount > 3)
					{
						// OK, so we're below a quarter the average number of stars
						// And we have 3 or less planets
						// And average stars > 3 - because 2 stars at war is a lot to stuff up, you need a buffer

						// OK, we can sue for surrender
						double chance = Shared.random.NextDouble();
						// The base chance depends on leader personality: Military 0.1, Erratic
						// 0.5, the other listed ones 0.3. It doubles when the enemy leader has the
						// same personality and is quartered for warlords. An Erratic leader facing
						// an Erratic enemy reaches 1.0 and always surrenders unless it is a
						// warlord.
						bool surrenders = false;
						float chanceOfSurrender = 0.0f;
						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Agricultural)
							chanceOfSurrender = 0.3f;
						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Balanced)
							chanceOfSurrender = 0.3f;
						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Erratic)
							chanceOfSurrender = 0.5f;
						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Industrial)
							chanceOfSurrender = 0.3f;
						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Intelligent)
							chanceOfSurrender = 0.3f;
						if (race.leader.personality == PlanetAI.PlanetAIPersonality.Military)
							chanceOfSurrender = 0.1f;

						// Races with the same personality as the other side are more likely to surrender.
						if (race.leader.personality == Level.races[i].leader.personality)
							chanceOfSurrender *= 2.0f;

						if (race.warlord)
							chanceOfSurrender /= 4.0f;

						surrenders = chance < chanceOfSurrender;

						if (surrenders)
						{
							// Skip the diplomatic process and just submit our colonies
							Diplomacy.Event diplomaticEvent = new Diplomacy.Event();
							diplomaticEvent.raceOrigin = race.number;
							diplomaticEvent.raceTarget = i;
							diplomaticEvent.surrender = true;
							// A surrender event replaces the peace deal, and nothing else is
							// queued.
							Level.diplomacyQueue.Add(diplomaticEvent);
							return;
						}
					}


				}
			}


			// Otherwise send the original peace deal as a front.
			Diplomacy.Event newEvent = new Diplomacy.Event();
			// The peace deal is sent with whatever was added, even if it still favours the
			// initiator.
			newEvent.raceOrigin = race.number;
			newEvent.raceTarget = i;
			newEvent.deal = newDeal;
			Level.diplomacyQueue.Add(newEvent);
		}

		/// <summary>
		/// Scores money as 100 times the larger of its share of the receiver's funds and its share
		/// of the offerer's funds. For example, 500 against funds of 1000 and 2000 gives max(0.5,
		/// 0.25), so 50. The result is truncated to an integer before being returned as a float.
		/// </summary>
		public static float ValueMoney(int money, Race race, Race raceOffering)
		{
			int value = 0;

			float valueMultiplier = money / (float)race.spaceMoney;
			float valueMultiplierOffer = money / (float)raceOffering.spaceMoney;
			float best = Math.Max(valueMultiplierOffer, valueMultiplier);

			value = (int)(100 * best);
			return value;
		}

		/// <summary>
		/// Finds the technology in the race's research tree by field, era, block and slot. It
		/// scores it as 100 times its cost relative to the costliest technology in the same field,
		/// never below 10. For example, a cost of 300 against a field maximum of 1200 gives 25.
		/// </summary>
		public static float ValueTechnology(Technology technology, Race race, Race raceOffering)
		{
			int value = 10;
			int field = -1;
			int era = -1;
			int block = -1;
			int tech = -1;
			// The tech == -1 conditions end the outer loops once the inner break has recorded a
			// match.
			for (int i = 0; i < race.researchFields.Count && tech == -1; i++)       // Research Field
			{
				for (int j = 0; j < race.researchFields[i].eras.Count && tech == -1; j++)       // Research Era
				{
					for (int k = 0; k < race.researchFields[i].eras[j].blocks.Count && tech == -1; k++)     // Research Block
					{
						for (int m = 0; m < race.researchFields[i].eras[j].blocks[k].technologies.Length; m++)    // Research Technology
						{
							if (race.researchFields[i].eras[j].blocks[k].technologies[m] != null)
							{
								if (Technology.IsSameTech(race.researchFields[i].eras[j].blocks[k].technologies[m], technology))
								{
									field = i;
									era = j;
									block = k;
									tech = m;
									break;
								}
							}

						}
					}
				}
			}

			// If we can't find it (in Shield capacity case) then just return 100.
			if (tech == -1)
				return 100;

			// The fifth field gets a fixed high value.
			if (field == 4)
				return 100;

			// Otherwise, proceed.

			Technology techObj = race.researchFields[field].eras[era].blocks[block].technologies[tech];
			// Find the most expensive tech in that same field - arguably we could just go for absolute max, but eh.

			Technology techmax = null;
			int techMaxCost = 0;

			for (int j = 0; j < race.researchFields[field].eras.Count; j++)       // Research Era
			{
				for (int k = 0; k < race.researchFields[field].eras[j].blocks.Count; k++)     // Research Block
				{
					for (int m = 0; m < race.researchFields[field].eras[j].blocks[k].technologies.Length; m++)    // Research Technology
					{
						if (race.researchFields[field].eras[j].blocks[k].technologies[m] != null)
						{
							int cost = race.researchFields[field].eras[j].blocks[k].technologies[m].researchPoints;

							if (cost > techMaxCost)
							{
								techMaxCost = cost;
								techmax = race.researchFields[field].eras[j].blocks[k].technologies[m];
							}
						}

					}
				}
			}

			value = (int)(100.0f * (techObj.researchPointCost / (float)techMaxCost));
			value = Math.Max(10, value);

			return value;
		}

		/// <summary>
		/// Removes a treaty from its initiator's list and penalises the breaker toward the other
		/// party. When both races are given, it returns the scorned race's message to the player.
		/// The scorned race is the party other than the breaker.
		/// </summary>
		internal static string BreakTreaty(Treaty breakTreaty, int whoBrokeTreaty, int whoTheyBrokeItWith)
		{
			Level.races[breakTreaty.raceOfInitiator].treaties.Remove(breakTreaty);
			int raceScorned = breakTreaty.raceOfInitiator;
			if (whoBrokeTreaty >= 0)
			{
				if (breakTreaty.raceOfInitiator == whoBrokeTreaty)
					raceScorned = breakTreaty.raceOfReceiver;
			}

			// netvalue is what the scorned party stood to gain over the breaker. A treaty broken
			// by its initiator, worth 300 to the receiver and 150 to the initiator, gives 150 and
			// an angry message. Values from 25 to 99 give a neutral message, and anything lower a
			// happy one.
			int netvalue = breakTreaty.valueToInitiator - breakTreaty.valueToReceiver;
			if (whoBrokeTreaty >= 0)
			{
				if (breakTreaty.raceOfInitiator == whoBrokeTreaty)
					netvalue = breakTreaty.valueToReceiver - breakTreaty.valueToInitiator;
			}

			string ret = "";

			// Without both race ids, no penalty or message is produced and the empty string is
			// returned.
			if (whoBrokeTreaty >= 0 && whoTheyBrokeItWith >= 0)
			{
				if (breakTreaty.type == Diplomacy.Treaty.TreatyType.Alliance)
				{
					// Alliances and other treaties record different memory types, but both at -10
					// for 100 turns.
					Level.races[whoBrokeTreaty].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.BrokeAllianceTreaty, -10, whoTheyBrokeItWith, 100);
				}
				else
				{
					Level.races[whoBrokeTreaty].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.BrokeOtherTreaty, -10, whoTheyBrokeItWith, 100);
				}

				if (netvalue >= 100)
					return Race.SelectMessage(raceScorned, Level.myRace, Race.MessageType.DealCancelledAngry, true);
				else if (netvalue >= 25)
					return Race.SelectMessage(raceScorned, Level.myRace, Race.MessageType.DealCancelledNeutral, true);
				else
					return Race.SelectMessage(raceScorned, Level.myRace, Race.MessageType.DealCancelledHappy, true);
			}

			return ret;
		}

		/// <summary>
		/// Stops sharing a deposit with the race it was traded to and bumps that race's contact
		/// counter toward the breaker. It also flags the open diplomacy screen's offer as changed
		/// and penalises the breaker by a quarter of the resource's value. With
		/// ValueStrategicResource returning 100, the penalty is -25 and the angry message is
		/// chosen.
		/// </summary>
		internal static string BreakStrategicResourceTrade(Deposit deposit, int whoBrokeTreaty, int whoTheyBrokeItWith)
		{
			int raceScorned = whoTheyBrokeItWith;
			int netvalue = ValueStrategicResource(deposit, whoTheyBrokeItWith);
			Level.races[whoTheyBrokeItWith].contactCounter[whoBrokeTreaty]++;
			DiplomacyScreen.instance.bottomWindow.offerChanged = true;

			deposit.sharedWith.Remove(whoTheyBrokeItWith);

			int memoryEventValue = (int)(netvalue * 0.25f);
			if (memoryEventValue > 0)
			{
				Level.races[whoBrokeTreaty].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.BrokeOtherTreaty, -memoryEventValue, whoTheyBrokeItWith, 100);
			}

			if (netvalue >= 90)
				return Race.SelectMessage(raceScorned, Level.myRace, Race.MessageType.DealCancelledAngry, true);
			else if (netvalue >= 25)
				return Race.SelectMessage(raceScorned, Level.myRace, Race.MessageType.DealCancelledNeutral, true);
			else
				return Race.SelectMessage(raceScorned, Level.myRace, Race.MessageType.DealCancelledHappy, true);
		}

		/// <summary>
		/// EvaluateDeal splits this flat value by deposit type, for example halving it across two
		/// categories for Helium3.
		/// </summary>
		public static int ValueStrategicResource(Deposit deposit, int race)
		{
			// Every strategic resource currently has the same value.
			int value = 100;

			return value;
		}

		/// <summary>
		/// Signs a treaty directly, storing it only in the offering race's list with its age reset
		/// to 0.
		/// </summary>
		internal static void AddTreaty(int raceOffering, Treaty treaty)
		{
			Level.races[raceOffering].treaties.Add(treaty);
			treaty.state = Treaty.State.Signed;
			treaty.age = 0;
		}

		/// <summary>
		/// Lets a race claim a star toward a race it has met. The star must be unclaimed, have no
		/// owned planet, and the claimer must have claims left. The claim is applied to the star at
		/// once, the target declares the system off limits, and an event is queued to report it.
		/// </summary>
		internal static void SendStarClaim(int claimingRace, int raceToSendClaimTo, int starToClaim)
		{
			if (!Level.races[claimingRace].metRaces[raceToSendClaimTo])
				return;

			// Make sure no-one else has claimed it, and that it doesn't have a planet.
			bool beingClaimed = Level.galaxy.stars[starToClaim].starClaim >= 0;
			bool havePlanet = false;
			for (int i = 0; i < Level.galaxy.stars[starToClaim].planets.Count; i++)
			{
				if (Level.galaxy.stars[starToClaim].planets[i].exists && Level.galaxy.stars[starToClaim].planets[i].owner >= 0)
					havePlanet = true;
			}

			bool starsInsteadOfBribes = Level.races[claimingRace].starClaimsLeft > 0;

			if (!beingClaimed && !havePlanet && starsInsteadOfBribes)
			{
				// Cause a claim on that star
				Diplomacy.Event newEvent = new Diplomacy.Event();
				newEvent.raceOrigin = claimingRace;
				newEvent.raceTarget = raceToSendClaimTo;
				newEvent.claimStar = starToClaim;
				newEvent.claimingAStar = true;
				Level.galaxy.stars[starToClaim].Claim(claimingRace);

				Level.diplomacyQueue.Add(newEvent);
				Level.races[raceToSendClaimTo].DeclareSystemOffLimits(starToClaim);
			}
		}

		/// <summary>
		/// One remembered diplomatic event held by a race: its strength toward another race, which
		/// fades over its lifetime unless it is permanent.
		/// </summary>
		[System.Serializable]
		public class MemoryEvent
		{
			public enum MemoryEventType
			{
				UseBioWeapon,
				UseCouncilBannedWeapon,
				SpyCaught,
				UnfairDeal,
				FairDeal,
				GenerousGift,
				Extortion,
				FirstContact,
				TreatyReached100Turns,
				TreatyReached200Turns,
				AllianceReached100Turns,
				Unknown,
				WarReached100Turns,
				WarReached200Turns,
				SurpriseAttack,
				BrokePeaceTreaty,
				BrokeAllianceTreaty,
				BrokeOtherTreaty,
				MistreatCitizens,
				DiplomaticThreats,
				RejectedDeal,
				PeaceMediator,
				StarClaimViolated,
			}

			public MemoryEventType typeOfEvent;
			public int turnEventOccurredOn;
			/// <summary>
			/// Current, possibly faded, strength of the memory.
			/// </summary>
			public int eventEffectStrength;
			public int eventEffectStrengthBase;				// The above gets multiplied by memory loss. The base is unaltered.
			public int raceEventOccurredTo;
			/// <summary>
			/// Total lifetime in turns; zero or less means the memory never expires.
			/// </summary>
			public int memoryLasts;
			public int turnsLeft;
			public bool expires;

			private MemoryEvent()
			{
			}

			/// <summary>
			/// Starts at full strength, with turnsLeft equal to the whole lifetime.
			/// </summary>
			public MemoryEvent(MemoryEventType type, int turn, int strength, int race, int numTurnsLast)
			{
				typeOfEvent = type;
				turnEventOccurredOn = turn;
				eventEffectStrength = strength;
				eventEffectStrengthBase = strength;
				raceEventOccurredTo = race;
				memoryLasts = numTurnsLast;
				expires = true;
				turnsLeft = numTurnsLast;

				if (memoryLasts <= 0)
					expires = false;

			}

			/// <summary>
			/// Called once per turn. It recomputes strength from the base, scaled by the fraction
			/// of life remaining, and returns true when an expiring memory has run out. Example:
			/// base -40, lifetime 100 and 75 turns left after the decrement give -30. Permanent
			/// memories keep full strength and always return false.
			/// </summary>
			internal bool Increment()
			{
				eventEffectStrength = eventEffectStrengthBase;
				if (expires)
				{
					turnsLeft--;
					if (memoryLasts > 0)
					{
						float memoryFactor = (turnsLeft / (float)memoryLasts);
						if (memoryFactor < 1.0f)
						{
							eventEffectStrength = (int)(eventEffectStrength * memoryFactor);
						}
					}
					if (turnsLeft <= 0)
					{
						return true;
					}
				}
				else
				{
					return false;
				}
				return false;
			}
		}

		/// <summary>
		/// A two-sided proposal: the offer lists go from raceOfInitiator to raceOfReceiver, and the
		/// demand lists go the other way. EvaluateDeal fills in the two values and item counts that
		/// the AI and ConsiderOffer read.
		/// </summary>
		public class Deal
		{
			public List<Ship> offerShips;
			public List<Star> offerStars;
			public List<Technology> offerTechnologies;
			public List<Diplomacy.Treaty> offerTreaties;
			public List<Deposit> offerStrategicResources;
			public int offerSpaceMoney;
			public int raceOfReceiver;
			public int valueToReceiver;
			/// <summary>
			/// Counts of scored entries on each side at the last evaluation, not of list items. A
			/// Helium3 deposit adds two entries, and an offered treaty counts on both sides.
			/// </summary>
			public int itemsInDemands;
			public int itemsInOffer;
			/// <summary>
			/// Number of war or cancel-treaty threats counted on the receiver's side at the last
			/// evaluation.
			/// </summary>
			public int threatsinoffer;

			public List<Ship> demandShips;
			public List<Star> demandStars;
			public List<Technology> demandTechnologies;
			public List<Diplomacy.Threat> demandCoercions;
			public List<Deposit> demandStrategicResources;
			public int demandSpaceMoney;
			public int raceOfInitiator;
			public int valueToInitiator;

			/// <summary>
			/// Copies the scalar fields and fills new lists with the same entries, so the clone's
			/// lists can change without touching this deal.
			/// </summary>
			public Deal Clone()
			{
				Diplomacy.Deal clone = new Deal(raceOfInitiator, raceOfReceiver);
				clone.offerSpaceMoney = offerSpaceMoney;
				clone.valueToReceiver = valueToReceiver;
				clone.itemsInDemands = itemsInDemands;
				clone.itemsInOffer = itemsInOffer;
				clone.threatsinoffer = threatsinoffer;
				clone.demandSpaceMoney = demandSpaceMoney;
				clone.valueToInitiator = valueToInitiator;
				for (int i = 0; i < offerShips.Count; i++)
					clone.offerShips.Add(offerShips[i]);
				for (int i = 0; i < offerStars.Count; i++)
					clone.offerStars.Add(offerStars[i]);
				for (int i = 0; i < offerTechnologies.Count; i++)
					clone.offerTechnologies.Add(offerTechnologies[i]);
				for (int i = 0; i < offerTreaties.Count; i++)
					clone.offerTreaties.Add(offerTreaties[i]);
				for (int i = 0; i < offerStrategicResources.Count; i++)
					clone.offerStrategicResources.Add(offerStrategicResources[i]);
				for (int i = 0; i < demandShips.Count; i++)
					clone.demandShips.Add(demandShips[i]);
				for (int i = 0; i < demandStars.Count; i++)
					clone.demandStars.Add(demandStars[i]);
				for (int i = 0; i < demandTechnologies.Count; i++)
					clone.demandTechnologies.Add(demandTechnologies[i]);
				for (int i = 0; i < demandCoercions.Count; i++)
					clone.demandCoercions.Add(demandCoercions[i]);
				for (int i = 0; i < demandStrategicResources.Count; i++)
					clone.demandStrategicResources.Add(demandStrategicResources[i]);

				return clone;
			}

			/// <summary>
			/// raceOfOfferer supplies the offer lists and raceOfDemands receives them and is asked
			/// for the demand lists. All lists start empty and both money amounts at 0.
			/// </summary>
			public Deal(int raceOfOfferer, int raceOfDemands)
			{
				raceOfInitiator = raceOfOfferer;
				offerShips = new List<Ship>();
				offerStars = new List<Star>();
				offerTechnologies = new List<Technology>();
				offerStrategicResources = new List<Deposit>();
				offerTreaties = new List<Diplomacy.Treaty>();
				offerSpaceMoney = 0;

				raceOfReceiver = raceOfDemands;
				demandShips = new List<Ship>();
				demandStars = new List<Star>();
				demandTechnologies = new List<Technology>();
				demandStrategicResources = new List<Deposit>();
				demandCoercions = new List<Diplomacy.Threat>();
				demandSpaceMoney = 0;

			}

			public enum ScoreType
			{
				Military = 0,
				Territory = 1,
				Scientific = 2,
				Diplomatic = 3,
				Threat = 4,
			}

			/// <summary>
			/// A single scored item with its category. It is multiplied at most once by personality
			/// and processed at most once for race stats.
			/// </summary>
			public class ScorePair
			{
				public float score;
				public ScoreType type;
				private bool multiplied;				// Once multiplied by personality, this can't happen again.
				private bool multipliedByRace;	// When multiplied by race, this can't happen again.
				public bool strategicresource;

				public ScorePair(float scoreIn, ScoreType typeIn)
				{
					score = scoreIn;
					type = typeIn;
					multiplied = false;
					strategicresource = false;
					multipliedByRace = false;
				}

				public ScorePair(float scoreIn, ScoreType typeIn, bool strategicResource)
				{
					score = scoreIn;
					type = typeIn;
					multiplied = false;
					multipliedByRace = false;
					strategicresource = strategicResource;
				}

				/// <summary>
				/// Agricultural leaders value territory x1.5. Erratic leaders value threats x0.75
				/// and then jitter any score by up to ±15%; a draw of 0.9 adds 12%. Industrial
				/// leaders give science and territory x1.25, Intelligent leaders science x1.5, and
				/// Military leaders military x1.5 and threats x0.5.
				/// </summary>
				internal void MultiplyByLeaderPersonality(PlanetAI.PlanetAIPersonality personality, Random random)
				{
					if (multiplied)
						return;

					if (personality == PlanetAI.PlanetAIPersonality.Agricultural)
					{
						if (type == ScoreType.Territory)
						{
							score *= 1.5f;
						}
					}

					if (personality == PlanetAI.PlanetAIPersonality.Erratic)
					{
						if (type == ScoreType.Threat)
						{
							score *= 0.75f;
						}
						if (personality == PlanetAI.PlanetAIPersonality.Erratic)
						{
							float random1 = (float)random.NextDouble();
							score = score + (score * 0.15f * ((random1 - 0.5f) * 2.0f));
						}
					}
					if (personality == PlanetAI.PlanetAIPersonality.Industrial)
					{
						if (type == ScoreType.Scientific)
						{
							score *= 1.25f;
						}
						if (type == ScoreType.Territory)
						{
							score *= 1.25f;
						}
					}
					
					if (personality == PlanetAI.PlanetAIPersonality.Intelligent)
					{
						if (type == ScoreType.Scientific)
						{
							score *= 1.5f;
						}
					}
					if (personality == PlanetAI.PlanetAIPersonality.Military)
					{
						if (type == ScoreType.Military)
						{
							score *= 1.5f;
						}
						if (type == ScoreType.Threat)
						{
							score *= 0.5f;
						}
					}

					multiplied = true;
				}

				/// <summary>
				/// Builds a multiplier from the race's flags, +0.2 for diplomatic or scientific
				/// entries with Xeno and +0.5 for threats with Subversion, and marks the pair as
				/// processed.
				/// </summary>
				internal void MultiplyByRaceStats(Race race)
				{
					if (multipliedByRace)
						return;

					float multiplier = 1.0f;

					if (race.enableXeno && (type == ScoreType.Diplomatic || type == ScoreType.Scientific))
					{
						multiplier += 0.2f;
					}
					if (race.enableSubversion && type == ScoreType.Threat)
					{
						multiplier += 0.5f;
					}

					multipliedByRace = true;
				}

			}

			/// <summary>
			/// Shortcut that looks up both leaders' personalities.
			/// </summary>
			public void EvaluateDeal(bool truerandom, bool includePredefinedModifications)
			{
				EvaluateDeal(Level.races[raceOfInitiator].leader.personality, Level.races[raceOfReceiver].leader.personality, truerandom, includePredefinedModifications);
			}



			/// <summary>
			/// Scores the deal twice. What the receiver gets goes into valueToReceiver: offered
			/// money, ships, technologies, resources and treaties, plus war and cancel-treaty
			/// threats. What the initiator gets goes into valueToInitiator: demanded items, the
			/// same treaties from its side, and other coercions. Each entry is a ScorePair adjusted
			/// by the relevant leader's personality, and the sums and entry counts are stored on
			/// the deal.
			/// </summary>
			public void EvaluateDeal(PlanetAI.PlanetAIPersonality initiatorPersonality, PlanetAI.PlanetAIPersonality receiverPersonality, bool truerandom, bool includePredefinedModifications)
			{
				Random random = Shared.random;
				// With truerandom false a fixed seed is used, so the Erratic jitter is the same on
				// every evaluation and repeated scoring of one deal stays stable.
				if (!truerandom)
				{
					random = new Random(55152);
				}

				// Evaluate the diplomatic offer from the receiver's perspective
				List<Diplomacy.Deal.ScorePair> tempScores = new List<Diplomacy.Deal.ScorePair>();

				if (offerSpaceMoney > 0)
				{
					tempScores.Add(new ScorePair((int)(Diplomacy.ValueMoney(offerSpaceMoney, Level.races[raceOfReceiver], Level.races[raceOfInitiator])), ScoreType.Diplomatic));

				}

				for (int i = 0; i < offerShips.Count; i++)
				{
					tempScores.Add(new ScorePair(offerShips[i].MilitaryScore(), ScoreType.Military));
				}

				for (int i = 0; i < offerTechnologies.Count; i++)
				{
					// The score is also cached on the Technology object as tempValue.
					offerTechnologies[i].tempValue = (int)ValueTechnology(offerTechnologies[i], Level.races[raceOfReceiver], Level.races[raceOfInitiator]);
					tempScores.Add(new ScorePair(offerTechnologies[i].tempValue, ScoreType.Scientific));
				}

				// Deposit types not listed here add no entry, and Helium3's value is split into
				// two half entries.
				for (int i = 0; i < offerStrategicResources.Count; i++)
				{
					// These huge conditionals mean the AI knows what strategic resources are useful for.
					int value = ValueStrategicResource(offerStrategicResources[i], raceOfReceiver);
					if (offerStrategicResources[i].type == Deposit.DepositType.CoffeeBeans)
					{
						tempScores.Add(new ScorePair(value, ScoreType.Scientific, true));

					}

					// Required for: Sensors Array, Controlling More Star Systems, Subversion Comms, Warp+ engines, Wormhole dangers...
					if (offerStrategicResources[i].type == Deposit.DepositType.Helium3)
					{
						tempScores.Add(new ScorePair(value / 2, ScoreType.Military, true));
						tempScores.Add(new ScorePair(value / 2, ScoreType.Territory, true));
					}

					// Required for: more powerful guns, allows some disassembling
					if (offerStrategicResources[i].type == Deposit.DepositType.Neodymium)
					{
						tempScores.Add(new ScorePair(value, ScoreType.Military, true));
					}

					// Required for: Subversion Comms taking over planets and ships, and heavier armour than Neutronium.
					if (offerStrategicResources[i].type == Deposit.DepositType.Osmium)
					{
						tempScores.Add(new ScorePair(value, ScoreType.Military, true));
					}

				}

				for (int i = 0; i < offerTreaties.Count; i++)
				{
					offerTreaties[i].Update();
					int treatyValue = offerTreaties[i].valueToReceiver;
					// A treaty written in the opposite direction is valued from its initiator's
					// side instead.
					if (offerTreaties[i].raceOfReceiver != raceOfReceiver)
					{
						treatyValue = offerTreaties[i].valueToInitiator;
					}

					// Handle Predefined Friends and Enemies.
					if (includePredefinedModifications)
					{
						if (Level.races[raceOfInitiator].predefinedFriendsWith == raceOfReceiver || Level.races[raceOfReceiver].predefinedFriendsWith == raceOfInitiator)
						{
							// Predefined friends cut every treaty by a quarter and then give back
							// a quarter of the rest for peace or alliance: 400 becomes 300, then
							// 375. Predefined enemies cut a quarter and, for peace or alliance, a
							// quarter again: 400 becomes 300, then 225.
							treatyValue -= (treatyValue / 4);
							if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Peace)
								treatyValue += (treatyValue / 4);

							if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Alliance)
								treatyValue += (treatyValue / 4);
						}
					}
					if (includePredefinedModifications)
					{
						if (Level.races[raceOfInitiator].predefinedEnemiesWith == raceOfReceiver || Level.races[raceOfReceiver].predefinedEnemiesWith == raceOfInitiator)
						{
							treatyValue -= (treatyValue / 4);
							if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Peace)
								treatyValue -= (treatyValue / 4);

							if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Alliance)
								treatyValue -= (treatyValue / 4);
						}
					}

					// Handle Other Treaties for Diplomatic System
					if (includePredefinedModifications)
					{
						// An alliance is worth a quarter less to a receiver that already has any
						// alliance.
						bool alliancesPresent = false;
						for (int j = 0; j < Level.races.Count; j++)
						{
							if (Level.RacesHaveAlliance(raceOfReceiver, j))
								alliancesPresent = true;
						}

						if (alliancesPresent && offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Alliance)
						{
							treatyValue -= (treatyValue / 4);
						}
					}

					// Treaty categories: research is scientific, sensors is territory, alliance is
					// military, and peace, trade or war are diplomatic.
					if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Research)
					{
						tempScores.Add(new ScorePair(treatyValue, ScoreType.Scientific));
					}
					else if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Sensors)
					{
						tempScores.Add(new ScorePair(treatyValue, ScoreType.Territory));
					}
					else if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Alliance)
					{
						tempScores.Add(new ScorePair(treatyValue, ScoreType.Military));
					}
					else
					{
						tempScores.Add(new ScorePair(treatyValue, ScoreType.Diplomatic));
					}
				}

				threatsinoffer = 0;
				// Only threats of war or treaty cancellation are scored here, as value to the
				// receiver. The other coercions are scored for the initiator below.
				for (int i = 0; i < demandCoercions.Count; i++)
				{
					demandCoercions[i].Update();
					// Threats of cancelling a treaty or declaring war count towards the receiver's side.
					if (demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty || demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea ||
						demandCoercions[i].type == Diplomacy.Threat.ThreatType.ThreatDeclareWar)
					{
						tempScores.Add(new ScorePair(demandCoercions[i].valueOfThreat, ScoreType.Threat));
						threatsinoffer++;
					}
				}


				// Sort the tempScores to find the best.
				List<Diplomacy.Deal.ScorePair> sortedTempScores = new List<Diplomacy.Deal.ScorePair>();
				for (int i = 0; i < tempScores.Count; i++)
				{
					tempScores[i].MultiplyByLeaderPersonality(receiverPersonality, random);
					tempScores[i].MultiplyByRaceStats(Level.races[raceOfReceiver]);
				}

				bool added = false;
				// An entry goes first when it beats any existing one and is appended otherwise.
				// The sums below do not depend on this order.
				for (int i = 0; i < tempScores.Count; i++)
				{
					added = false;
					for (int j = 0; j < sortedTempScores.Count; j++)
					{
						if (tempScores[i].score > sortedTempScores[j].score)
						{
							sortedTempScores.Insert(0, tempScores[i]);
							j = sortedTempScores.Count + 1; // Insert should always occur before an item, and never at the end.
							added = true;
						}
					}

					if (!added)
					{
						sortedTempScores.Add(tempScores[i]);
					}
				}

				// Evaluate
				float evalMultiply = 1.0f;
				valueToReceiver = 0;
				for (int i = 0; i < sortedTempScores.Count; i++)
				{
					valueToReceiver += (int)(sortedTempScores[i].score);
				}
				valueToReceiver = (int)(valueToReceiver * evalMultiply);
				// itemsInOffer counts scored entries, not list items.
				itemsInOffer = sortedTempScores.Count;


				// Evaluate the diplomatic offer from the initiator's perspective
				List<Diplomacy.Deal.ScorePair> tempScores2 = new List<Diplomacy.Deal.ScorePair>();

				if (demandSpaceMoney > 0)
				{
					tempScores2.Add(new ScorePair((int)(Diplomacy.ValueMoney(demandSpaceMoney, Level.races[raceOfInitiator], Level.races[raceOfReceiver])), ScoreType.Diplomatic));
				}

				for (int i = 0; i < demandShips.Count; i++)
				{
					tempScores2.Add(new ScorePair(demandShips[i].MilitaryScore(), ScoreType.Military));
				}

				for (int i = 0; i < demandTechnologies.Count; i++)
				{
					demandTechnologies[i].tempValue = (int)ValueTechnology(demandTechnologies[i], Level.races[raceOfInitiator], Level.races[raceOfReceiver]);
					tempScores2.Add(new ScorePair(demandTechnologies[i].tempValue, ScoreType.Scientific));
				}
				for (int i = 0; i < demandStrategicResources.Count; i++)
				{
					// These huge conditionals mean the AI knows what strategic resources are useful for.
					int value = ValueStrategicResource(demandStrategicResources[i], raceOfInitiator);
					if (demandStrategicResources[i].type == Deposit.DepositType.CoffeeBeans)
					{
						tempScores2.Add(new ScorePair(value, ScoreType.Scientific));

					}

					// Required for: Sensors Array, Controlling More Star Systems, Subversion Comms, Warp+ engines, Wormhole dangers...
					if (demandStrategicResources[i].type == Deposit.DepositType.Helium3)
					{
						tempScores2.Add(new ScorePair(value / 2, ScoreType.Military));
						tempScores2.Add(new ScorePair(value / 2, ScoreType.Territory));
					}

					// Required for: more powerful guns, allows some disassembling
					if (demandStrategicResources[i].type == Deposit.DepositType.Neodymium)
					{
						tempScores2.Add(new ScorePair(value, ScoreType.Military));
					}

					// Required for: Subversion Comms taking over planets and ships, and heavier armour than Neutronium.
					if (demandStrategicResources[i].type == Deposit.DepositType.Osmium)
					{
						tempScores2.Add(new ScorePair(value, ScoreType.Military));
					}

				}

				for (int i = 0; i < offerTreaties.Count; i++)
				{
					offerTreaties[i].Update();
					// Treaties are scored again from the initiator's side, so each offered treaty
					// adds an entry on both sides. No predefined adjustments apply on this side.
					int treatyValue = offerTreaties[i].valueToInitiator;
					if (offerTreaties[i].raceOfInitiator != raceOfInitiator)
					{
						treatyValue = offerTreaties[i].valueToReceiver;
					}

					if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Research)
					{
						tempScores2.Add(new ScorePair(treatyValue, ScoreType.Scientific));
					}
					else if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Sensors)
					{
						tempScores2.Add(new ScorePair(treatyValue, ScoreType.Territory));
					}
					else if (offerTreaties[i].type == Diplomacy.Treaty.TreatyType.Alliance)
					{
						tempScores2.Add(new ScorePair(treatyValue, ScoreType.Military));
					}
					else
					{
						tempScores2.Add(new ScorePair(treatyValue, ScoreType.Diplomatic));
					}
				}


				// Coercions other than war and cancel threats go to the initiator's side.
				for (int i = 0; i < demandCoercions.Count; i++)
				{
					demandCoercions[i].Update();
					if (demandCoercions[i].type != Diplomacy.Threat.ThreatType.ThreatCancelTreaty && demandCoercions[i].type != Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea &&
						demandCoercions[i].type != Diplomacy.Threat.ThreatType.ThreatDeclareWar)
					{
						tempScores2.Add(new ScorePair(demandCoercions[i].valueOfThreat, ScoreType.Threat));
					}
				}

				// Sort the tempScores to find the best.
				List<Diplomacy.Deal.ScorePair> sortedTempScores2 = new List<Diplomacy.Deal.ScorePair>();
				for (int i = 0; i < tempScores2.Count; i++)
				{
					tempScores2[i].MultiplyByLeaderPersonality(initiatorPersonality, random);
					tempScores2[i].MultiplyByRaceStats(Level.races[raceOfInitiator]);
				}

				bool added2 = false;
				for (int i = 0; i < tempScores2.Count; i++)
				{
					added2 = false;
					for (int j = 0; j < sortedTempScores2.Count; j++)
					{
						if (tempScores2[i].score > sortedTempScores2[j].score)
						{
							sortedTempScores2.Insert(0, tempScores2[i]);
							j = sortedTempScores2.Count + 1; // Insert should always occur before an item, and never at the end.
							added2 = true;
						}
					}

					if (!added2)
					{
						sortedTempScores2.Add(tempScores2[i]);
					}
				}

				// Evaluate
				float evalMultiply2 = 1.0f;
				valueToInitiator = 0;
				for (int i = 0; i < sortedTempScores2.Count; i++)
				{
					valueToInitiator += (int)(sortedTempScores2[i].score);
				}
				itemsInDemands = sortedTempScores2.Count;
				valueToInitiator = (int)(valueToInitiator * evalMultiply2);
			}

			/// <summary>
			/// Returns true when the receiver thinks the deal is acceptable, false when it doesn't.
			/// </summary>
			/// <returns></returns>
			public bool ConsiderOffer(int seedadd)
			{
				// While any tutorial popup is queued, every offer is accepted.
				if (TutorialPopup.tutorials.Count > 0)
					return true;


				int valueReceiver = (valueToReceiver - valueToInitiator);
				// Deals that demand nothing are always accepted.
				if (valueToReceiver > 0 && valueToInitiator == 0)
					return true;

				// A receiver getting at least twice what it gives accepts outright; 400 against
				// 200 passes.
				if (valueToReceiver >= (valueToInitiator * 2))
					return true;


				// The seed text lists the turn and each item's identifying fields, so the same
				// deal on the same turn produces the same hash within a run. Because the turn is
				// part of the text, the same deal can be judged differently on a later turn.
				string uniqueSeedToDeal = Level.turn * 12 + "-";
				if (offerSpaceMoney > 0)
					uniqueSeedToDeal += "OSM-";
				if (demandSpaceMoney > 0)
					uniqueSeedToDeal += "DSM-";
				for (int i = 0; i < offerShips.Count; i++)
					uniqueSeedToDeal += offerShips[i].name + "-";
				for (int i = 0; i < offerShips.Count; i++)
					uniqueSeedToDeal += (int)offerShips[i].armour + "-";
				for (int i = 0; i < offerShips.Count; i++)
					uniqueSeedToDeal += offerShips[i].weapons.Count + "-";
				for (int i = 0; i < offerShips.Count; i++)
					uniqueSeedToDeal += offerShips[i].modules.Count + "-";
				for (int i = 0; i < demandShips.Count; i++)
					uniqueSeedToDeal += demandShips[i].name + "-";
				for (int i = 0; i < demandShips.Count; i++)
					uniqueSeedToDeal += (int)demandShips[i].armour + "-";
				for (int i = 0; i < demandShips.Count; i++)
					uniqueSeedToDeal += demandShips[i].weapons.Count + "-";
				for (int i = 0; i < demandShips.Count; i++)
					uniqueSeedToDeal += demandShips[i].modules.Count + "-";
				for (int i = 0; i < offerStars.Count; i++)
					uniqueSeedToDeal += offerStars[i].starNumber + "-";
				for (int i = 0; i < offerStars.Count; i++)
					uniqueSeedToDeal += offerStars[i].StarPosition + "-";
				for (int i = 0; i < demandStars.Count; i++)
					uniqueSeedToDeal += demandStars[i].starNumber + "-";
				for (int i = 0; i < demandStars.Count; i++)
					uniqueSeedToDeal += demandStars[i].StarPosition + "-";
				for (int i = 0; i < offerStrategicResources.Count; i++)
					uniqueSeedToDeal += offerStrategicResources[i].sq + "-";
				for (int i = 0; i < offerStrategicResources.Count; i++)
					uniqueSeedToDeal += offerStrategicResources[i].type + "-";
				for (int i = 0; i < demandStrategicResources.Count; i++)
					uniqueSeedToDeal += demandStrategicResources[i].sq + "-";
				for (int i = 0; i < demandStrategicResources.Count; i++)
					uniqueSeedToDeal += demandStrategicResources[i].type + "-";
				for (int i = 0; i < offerTechnologies.Count; i++)
					uniqueSeedToDeal += offerTechnologies[i].name + "-";
				for (int i = 0; i < demandTechnologies.Count; i++)
					uniqueSeedToDeal += demandTechnologies[i].name + "-";
				for (int i = 0; i < offerTreaties.Count; i++)
					uniqueSeedToDeal += offerTreaties[i].effectForInitiator + "-";
				for (int i = 0; i < offerTreaties.Count; i++)
					uniqueSeedToDeal += offerTreaties[i].effectForReceiver + "-";
				for (int i = 0; i < offerTreaties.Count; i++)
					uniqueSeedToDeal += offerTreaties[i].valueToInitiator + "-";
				for (int i = 0; i < offerTreaties.Count; i++)
					uniqueSeedToDeal += offerTreaties[i].valueToReceiver + "-";
				for (int i = 0; i < demandCoercions.Count; i++)
					uniqueSeedToDeal += demandCoercions[i].coercionBreakTreaty + "-";
				for (int i = 0; i < demandCoercions.Count; i++)
					uniqueSeedToDeal += demandCoercions[i].coercionMakePeaceRaceID + "-";
				for (int i = 0; i < demandCoercions.Count; i++)
					uniqueSeedToDeal += demandCoercions[i].effectRace + "-";
				for (int i = 0; i < demandCoercions.Count; i++)
					uniqueSeedToDeal += demandCoercions[i].raceOfThreatener + "-";
				for (int i = 0; i < demandCoercions.Count; i++)
					uniqueSeedToDeal += demandCoercions[i].raceThreatened + "-";
				for (int i = 0; i < demandCoercions.Count; i++)
					uniqueSeedToDeal += demandCoercions[i].threatTreatyCancelIndex + "-";
				for (int i = 0; i < demandCoercions.Count; i++)
					uniqueSeedToDeal += demandCoercions[i].turnsEffective + "-";
				for (int i = 0; i < demandCoercions.Count; i++)
					uniqueSeedToDeal += demandCoercions[i].valueOfThreat + "-";
				int hash = uniqueSeedToDeal.GetHashCode();

				// The same deal is always seen the same way.
				Random nonStochastic = new Random(hash + seedadd);

				// Favour divided by 100, clamped to 0 through 1.25, scales how far each side's
				// value may swing.
				float relationsModifier = Level.races[raceOfReceiver].favour[raceOfInitiator] / 100.0f;
				relationsModifier = Math.Max(0, relationsModifier);
				relationsModifier = Math.Min(1.25f, relationsModifier);

				// Example: receiver value 300, initiator value 400, favour 50. The modifier is
				// 0.5, the favourable bonus 100, the unfavourable bonus 134 + 100 = 234, and the
				// stochastic ranges 102 and 136. The receiver side lands in 198 to 399 and the
				// initiator side in 166 to 535. Higher favour widens the downward swing on the
				// initiator side, which makes acceptance more likely.
				int favourableBonus = (int)(relationsModifier * valueToReceiver * (0.67f));
				int unfavourableBonus = (int)(relationsModifier * valueToInitiator * (0.67f)) + (int)Level.races[raceOfReceiver].favour[raceOfInitiator] * 2;
				int favourableStochastic = (int)(0.34f * valueToReceiver);
				int unfavourableStochastic = (int)(0.34f * valueToInitiator);

				// Random.Next throws if the lower bound exceeds the upper bound, which negative values
				// or favour (e.g. a weak war threat) give, so an upper bound below the lower one is raised to it.
				int tempValueBasedMyRandom1 = nonStochastic.Next(-favourableStochastic, Math.Max(-favourableStochastic, favourableBonus));
				int tempValueBasedMyRandom2 = nonStochastic.Next(-unfavourableBonus, Math.Max(-unfavourableBonus, unfavourableStochastic));

				int valueReceiverCOnsi = valueToReceiver + tempValueBasedMyRandom1;
				int valueInitiatorCOnsi = valueToInitiator + tempValueBasedMyRandom2;

				int valueReceiverNew = valueReceiverCOnsi - valueInitiatorCOnsi;
				bool acceptDeal = false;

				// Strictly greater: equal values are rejected.
				if (valueReceiverNew > 0)
					acceptDeal = true;

				return acceptDeal;
			}

			/// <summary>
			/// Estimates the chance of the deal being accepted by the given personality.
			/// </summary>
			public float SimulateDealChances(PlanetAI.PlanetAIPersonality advisorPersonality)
			{
				// Runs 400 trials and returns the share accepted; 100 acceptances give 0.25. Each
				// trial re-scores the deal with the advisor's personality as receiver and calls
				// ConsiderOffer with the trial number as an extra seed. Afterwards the deal keeps
				// the values computed for the advisor.
				int dealWorked = 0;
				int iterations = 400;


				for (int i = 0; i < iterations; i++)
				{
					// Scoring uses the fixed seed, so only ConsiderOffer's seed varies between
					// trials.
					EvaluateDeal(Level.races[raceOfInitiator].leader.personality, advisorPersonality, false, false);

					bool accept = ConsiderOffer(i);

					if (accept)
						dealWorked++;
				}

				float ret = dealWorked / (float)iterations;

				return ret;
			}


			/// <summary>
			/// Executes the deal with its own computed net value.
			/// </summary>
			public void ExecuteDeal()
			{
				ExecuteDeal(-1);
			}

			/// <summary>
			/// Applies an accepted deal. It records memories for plain trades, then moves
			/// resources, treaties, technologies, planets and money in both directions. Finally it
			/// carries out coercions and updates the contact and offer bookkeeping.
			/// </summary>
			public void ExecuteDeal(int netValueOverride)
			{
				int netValue = valueToReceiver - valueToInitiator;
				// A non-negative override replaces the computed net value.
				if (netValueOverride >= 0)
					netValue = netValueOverride;

				// Memories of generosity or fairness are only recorded for deals with no treaties
				// and no coercions. diplomaticPoints is a tenth of the net value's size.
				if (offerTreaties.Count == 0 && demandCoercions.Count == 0)
				{
					// Diplomatic Memory - honorable gestures
					int diplomaticPoints = (int)System.Math.Max(0.0f, System.Math.Abs(netValue * 0.10f));

					// A deal with nothing scored on the demand side counts as a gift. Its points
					// are (|net| - 50) times 0.25, 0.2, 0.1 or 0.05 depending on difficulty, so
					// 450 on Normal gives 80. Gifts worth 50 or less earn nothing.
					if (itemsInDemands == 0)
					{
						// Gift
						float diffMult = 0.25f;

						if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Normal)
							diffMult = 0.20f;
						if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Hard)
							diffMult = 0.10f;
						if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Impossible)
							diffMult = 0.05f;

						int genorosityMemoryPoints = (int)(System.Math.Max(0.0f, System.Math.Abs(netValue) - 50) * diffMult);
						if (genorosityMemoryPoints > 0)
							Level.races[raceOfInitiator].DiplomaticPenalty(MemoryEvent.MemoryEventType.GenerousGift, genorosityMemoryPoints, raceOfReceiver, 100);
					}
					else if (netValue > 0)
					{
						// Otherwise a positive net records a FairDeal bonus and a negative one an
						// UnfairDeal penalty, both of that tenth.
						Level.races[raceOfInitiator].DiplomaticPenalty(MemoryEvent.MemoryEventType.FairDeal, diplomaticPoints, raceOfReceiver, 100);
					}
					else if (netValue < 0)
					{
						Level.races[raceOfInitiator].DiplomaticPenalty(MemoryEvent.MemoryEventType.UnfairDeal, -diplomaticPoints, raceOfReceiver, 100);
					}

				}

				for (int i = 0; i < offerStrategicResources.Count; i++)
				{
					offerStrategicResources[i].sharedWith.Add(raceOfReceiver);
				}

				// Signed treaties are stored only in the initiator's list. A peace treaty also
				// ends any war through MakePeace.
				for (int i = 0; i < offerTreaties.Count; i++)
				{
					offerTreaties[i].state = Treaty.State.Signed;
					offerTreaties[i].age = 0;
					Level.races[raceOfInitiator].treaties.Add(offerTreaties[i]);

					if (offerTreaties[i].type == Treaty.TreatyType.Peace)
					{
						MakePeace(raceOfInitiator, raceOfReceiver);
					}
				}
				for (int i = 0; i < offerTechnologies.Count; i++)
				{
					// Technologies are completed and added for the receiving race.
					Level.races[raceOfReceiver].CompleteResearch(offerTechnologies[i], true, true);
					Level.races[raceOfReceiver].AddTechnology(offerTechnologies[i], true, true);
				}
				for (int i = 0; i < offerStars.Count; i++)
				{
					for (int j = 0; j < offerStars[i].planets.Count; j++)
					{
						// Only planets still owned by the giving race change hands, through
						// ConquerPlanet with memory suppressed.
						if (offerStars[i].planets[j].exists && offerStars[i].planets[j].owner == raceOfInitiator)
						{
							// Conquer the planet, but don't push diplomatic memory for it.
							offerStars[i].planets[j].ConquerPlanet(raceOfReceiver, true);
						}
					}
				}
				Level.races[raceOfReceiver].spaceMoney += offerSpaceMoney;
				Level.races[raceOfInitiator].spaceMoney -= offerSpaceMoney;
				for (int i = 0; i < demandStrategicResources.Count; i++)
				{
					demandStrategicResources[i].sharedWith.Add(raceOfInitiator);
				}
				for (int i = 0; i < demandCoercions.Count; i++)
				{
					// Each coercion applies its in-game effect and the threatener's memory
					// penalty.
					demandCoercions[i].Agree();
				}
				for (int i = 0; i < demandTechnologies.Count; i++)
				{
					Level.races[raceOfInitiator].CompleteResearch(demandTechnologies[i], true, true);
					Level.races[raceOfInitiator].AddTechnology(demandTechnologies[i], true, true);
				}
				for (int i = 0; i < demandStars.Count; i++)
				{
					for (int j = 0; j < demandStars[i].planets.Count; j++)
					{
						if (demandStars[i].planets[j].exists && demandStars[i].planets[j].owner == raceOfReceiver)
						{
							// Conquer the planet, but don't push diplomatic memory for it.
							demandStars[i].planets[j].ConquerPlanet(raceOfInitiator, true);
						}
					}
				}
				Level.races[raceOfInitiator].spaceMoney += demandSpaceMoney;
				Level.races[raceOfReceiver].spaceMoney -= demandSpaceMoney;

				// A deal that favoured the initiator adds one to the receiver's contact counter
				// toward the initiator, and a deal with coercions adds another.
				if (netValue < 0)
				{
					Level.races[raceOfReceiver].contactCounter[raceOfInitiator]++;
				}
				if (demandCoercions.Count > 0)
				{
					Level.races[raceOfReceiver].contactCounter[raceOfInitiator]++;
				}

				// Tracks the balance of offered over demanded entries sent to this receiver.
				Level.races[raceOfInitiator].recentDiplomacyOffers[raceOfReceiver] += (itemsInOffer - itemsInDemands);


			}

			/// <summary>
			/// Records a refusal, where raceOffers is the receiver that refused and raceDemands is
			/// the initiator. The worse the deal was for the receiver relative to its favour, the
			/// larger the Extortion penalty and contact count. Every coercion then carries out its
			/// threat through Decline.
			/// </summary>
			public void RejectDeal()
			{
				int raceOffers = raceOfReceiver;
				int raceDemands = raceOfInitiator;
				int dealtoRaceOffers = valueToReceiver - valueToInitiator;

				// Diplomatic Memory
				int dp = 0;
				int cc = 0;

				// A shortfall worse than minus the receiver's favour gives -2 and 2 contacts. Any
				// other non-positive balance gives -1 and 1, and a favourable deal gives 0.
				if (dealtoRaceOffers < -Level.races[raceOffers].favour[raceDemands])
				{
					dp = -2;
					cc = 2;
				}
				else if (dealtoRaceOffers <= 0)
				{
					dp = -1;
					cc = 1;
				}

				// The penalty doubles under an AI counter-offer, and doubles again on Hard or
				// quadruples on Impossible, before favour of 50 and of 75 each add 1. Example: a
				// balance of -80 at favour 40 on Hard gives -4, so Extortion -4 and RejectedDeal
				// -2.
				if (DiplomacyScreen.instance.aiCounterOfferInEffect)
					dp *= 2;

				if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Hard)
					dp *= 2;
				if (Level.difficultyLevel == PlanetAI.PlanetAIDifficulty.Impossible)
					dp *= 4;

				if (Level.races[raceOffers].favour[raceDemands] >= 50)
					dp += 1;
				if (Level.races[raceOffers].favour[raceDemands] >= 75)
					dp += 1;


				if (dp < 0)
				{
					Level.races[raceDemands].DiplomaticPenalty(MemoryEvent.MemoryEventType.Extortion, dp, raceOffers, 100);
				}

				// RejectedDeal is recorded with dp + 2, so refusing a favourable deal at favour 75
				// or more records +4.
				Level.races[raceOffers].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.RejectedDeal, dp + 2, raceDemands, 100);

				Level.races[raceOffers].contactCounter[raceDemands] += cc;

				for (int i = 0; i < demandCoercions.Count; i++)
				{
					demandCoercions[i].Decline();
				}
			}
		}

		/// <summary>
		/// A queued diplomatic action. Which fields matter depends on its kind: a deal, a war
		/// declaration with treaties to break, a surrender, or a star claim.
		/// </summary>
		public class Event
		{
			public enum FirstContactCondition
			{
				None = 0,
				ScoutShip = 1,
				CombatShip = 2,
				ColonyShip = 3,
				AmbassadorShip = 4,
				PlanetInRange = 5,
				Missile = 6,
				Wormhole,
				RevenantAwaken,
				Eliminated,
			}

			public Deal deal;
			/// <summary>
			/// Which Race the event originally came from. So, declaring a war, this is the race who must fight for the
			/// next 50 turns as a result.
			/// </summary>
			public int raceOrigin;
			public int raceTarget;
			public int firstContactFavour;
			public FirstContactCondition firstContactCondition;
			public GalacticCouncil.CouncilResolution councilVote;
			public bool spyCaught;
			public Planet spyCaughtPlanet;
			public List<Diplomacy.Treaty> breakTreaties;
			public bool declareWar;
			public bool surrender;
			public bool claimViolated;
			public int claimStar;
			public bool claimingAStar;

			public Event()
			{
				firstContactCondition = FirstContactCondition.None;
				// claimStar starts at -1, so events that are not claims name no star.
				claimStar = -1;
			}
		}

		/// <summary>
		/// An agreement between two races, holding its state, the per-turn effect on each side and
		/// the value each side places on it. Update recomputes the effects and values from current
		/// game state.
		/// </summary>
		[System.Serializable]
		public class Treaty
		{
			public enum State
			{
				Unoffered = 0,
				Offered = 1,
				Signed = 2,
				Broken = 3,
			}

			public enum TreatyType
			{
				Alliance = 0,
				Trade = 1,
				Research = 2,
				War = 3,
				Peace = 4,
				Sensors = 5,
			}

			public int raceOfReceiver;
			public int raceOfInitiator;
			public int age;									// Age is only used by AI Diplomacy + to determine the progress bar.
			public TreatyType type;
			public State state;
			/// <summary>
			/// Per-turn effect for each side: income for trade, research for research, and a star
			/// count for sensors.
			/// </summary>
			public int effectForInitiator;
			public int effectForReceiver;
			public int valueToInitiator;
			public int valueToReceiver;

			private Treaty()
			{
			}

			public Treaty(TreatyType type, int raceIntitator, int raceReceiver)
			{
				this.type = type;
				state = State.Unoffered;
				age = 0;
				raceOfReceiver = raceReceiver;
				raceOfInitiator = raceIntitator;
				valueToInitiator = 0;
				valueToReceiver = 0;
			}

			/// <summary>
			/// For a signed trade treaty, adds each side's effect to its per-turn income, plus half
			/// again for a receiver with cheaper trade routes. An effect of 6 gives such a receiver
			/// 9.
			/// </summary>
			public void Execute()
			{
				if (state != State.Signed)
					return;

				if (type == TreatyType.Trade)
				{
					Level.races[raceOfInitiator].spaceMoneyPerTurn += this.effectForInitiator;
					Level.races[raceOfReceiver].spaceMoneyPerTurn += this.effectForReceiver;

					if (Level.races[raceOfReceiver].enableCheaperTradeRoutes)
						Level.races[raceOfReceiver].spaceMoneyPerTurn += this.effectForReceiver / 2;
				}
			}

			public void Update()
			{
				valueToInitiator = 0;
				valueToReceiver = 0;

				// An alliance is worth 500 times the partner's military over one's own, with both
				// floored at 500. Initiator 1000 and receiver 2000 give 1000 to the initiator and
				// 250 to the receiver.
				if (type == TreatyType.Alliance)
				{
					int threatOfInitiator = 0;
					int threatOfReceiver = 0;

					threatOfInitiator = GalaxyAI.militaryTotalScore[raceOfInitiator];
					threatOfReceiver = GalaxyAI.militaryTotalScore[raceOfReceiver];

					threatOfInitiator = Math.Max(threatOfInitiator, 500);
					threatOfReceiver = Math.Max(threatOfReceiver, 500);

					float percR = (threatOfReceiver / (float)threatOfInitiator);
					float percI = (threatOfInitiator / (float)threatOfReceiver);

					valueToInitiator = (int)(percR * 500.0f);
					valueToReceiver = (int)(percI * 500.0f);
				}

				// Peace uses the same ratios at 200, doubled while the two races are at war.
				if (type == TreatyType.Peace)
				{
					int threatOfInitiator = 0;
					int threatOfReceiver = 0;

					threatOfInitiator = GalaxyAI.militaryTotalScore[raceOfInitiator];
					threatOfReceiver = GalaxyAI.militaryTotalScore[raceOfReceiver];

					threatOfInitiator = Math.Max(threatOfInitiator, 500);
					threatOfReceiver = Math.Max(threatOfReceiver, 500);

					float percR = (threatOfReceiver / (float)threatOfInitiator);
					float percI = (threatOfInitiator / (float)threatOfReceiver);

					valueToInitiator = (int)(percR * 200.0f);
					valueToReceiver = (int)(percI * 200.0f);

					// Bonus points for making a peace from a war and ending it.
					bool atWar = Level.RacesAtWar(raceOfInitiator, raceOfReceiver);
					if (atWar)
					{
						valueToInitiator *= 2;
						valueToReceiver *= 2;
					}
				}
				if (type == TreatyType.Research)
				{
					// The rate is 1% plus 1% per full 25 turns of age, up to 6%. Age 60 gives 3%,
					// so a partner producing 300 research gives an effect of 10 and a value of
					// 100.
					float researchValue = (Math.Min((int)(age / 25f), 5) + 1) * 0.01f;         // Can be up to 6% (1% base + 5%).

					effectForInitiator = (int)(Level.races[raceOfReceiver].calculatedResearchPerTurnWithoutTreaties * researchValue) + 1;
					effectForReceiver = (int)(Level.races[raceOfInitiator].calculatedResearchPerTurnWithoutTreaties * researchValue) + 1;


					valueToInitiator = 10 * effectForInitiator;
					valueToReceiver = 10 * effectForReceiver;
				}
				if (type == TreatyType.Sensors)
				{
					// Count the stars each race has a colony on
					int enemyPlanetsOnInit = 0;
					// Each side's effect is the number of stars where the other side has a colony,
					// counted once per star, and its value is ten times that.
					int enemyPlanetsOnRecv = 0;

					// Loop all stars
					for (int starIterate = 0; starIterate < Level.galaxy.stars.Count; starIterate++)
					{
						bool hasAnInitiatorColonyOnThisStar = false;
						bool hasAReceiverColonyOnThisStar = false;

						for (int planetIterate = 0; planetIterate < Level.galaxy.stars[starIterate].planets.Count; planetIterate++)
						{
							// Add planet count for initiator and receiver (for that star).
							if (Level.galaxy.stars[starIterate].planets[planetIterate].exists)
							{
								if (Level.galaxy.stars[starIterate].planets[planetIterate].owner == raceOfInitiator && !hasAnInitiatorColonyOnThisStar)
								{
									enemyPlanetsOnInit++;
									hasAnInitiatorColonyOnThisStar = true;
								}

								if (Level.galaxy.stars[starIterate].planets[planetIterate].owner == raceOfReceiver && !hasAReceiverColonyOnThisStar)
								{
									enemyPlanetsOnRecv++;
									hasAReceiverColonyOnThisStar = true;
								}
							}
						}
					}

					effectForInitiator = enemyPlanetsOnRecv;
					effectForReceiver = enemyPlanetsOnInit;

					valueToInitiator = 10 * effectForInitiator;
					valueToReceiver = 10 * effectForReceiver;
				}

				if (type == TreatyType.Trade)
				{
					// The trade rate starts at 0.5 per star and gains 0.5 per full 50 turns of
					// age, up to 3.0.
					float tradeValue = (Math.Min((int)(age / 50f), 5) + 1) * 0.50f;

					// This just goes off all planets benefiting from a trade agreement.
					int starsOnInit = 0;
					int starsOnRecv = 0;

					// Loop all stars
					for (int starIterate = 0; starIterate < Level.galaxy.stars.Count; starIterate++)
					{
						bool hasAnInitiatorColonyOnThisStar = false;
						bool hasAReceiverColonyOnThisStar = false;

						for (int planetIterate = 0; planetIterate < Level.galaxy.stars[starIterate].planets.Count; planetIterate++)
						{
							// Add planet count for initiator and receiver (for that star).
							if (Level.galaxy.stars[starIterate].planets[planetIterate].exists)
							{
								if (Level.galaxy.stars[starIterate].planets[planetIterate].owner == raceOfInitiator && !hasAnInitiatorColonyOnThisStar)
								{
									starsOnInit++;
									hasAnInitiatorColonyOnThisStar = true;
								}

								if (Level.galaxy.stars[starIterate].planets[planetIterate].owner == raceOfReceiver && !hasAReceiverColonyOnThisStar)
								{
									starsOnRecv++;
									hasAReceiverColonyOnThisStar = true;
								}
							}
						}

						// Provide an extra boost if both races have a colony on this star.
						if (hasAnInitiatorColonyOnThisStar && hasAReceiverColonyOnThisStar)
						{
							starsOnInit++;
							starsOnRecv++;
						}
					}

					// Example: age 120 gives a rate of 1.5. A receiver on 8 stars, 2 of them
					// shared, counts 10, so the initiator's effect is 15 and its value 150.
					effectForInitiator = (int)(tradeValue * starsOnRecv);
					effectForReceiver = (int)(tradeValue * starsOnInit);

					valueToInitiator = 10 * effectForInitiator;
					valueToReceiver = 10 * effectForReceiver;
				}
			}
		}

		/// <summary>
		/// A coercion attached to a deal's demands. It stores its target details, values itself on
		/// construction and on each evaluation, and carries out its effect through Agree or Decline
		/// once the deal is settled.
		/// </summary>
		[System.Serializable]
		public class Threat
		{
			public enum ThreatType
			{
				ThreatCancelTreaty = 0,
				ThreatCancelTreatyThatWasTheirIdea = 1,
				ThreatDeclareWar = 2,
				CoercionStopSpying = 3,
				CoercionMakePeace = 4,
				CoercionBreakTreaty = 5,
			}

			public int raceThreatened;
			public int raceOfThreatener;
			public ThreatType type;
			public int effectRace;
			public int threatTreatyCancelIndex;
			public int coercionMakePeaceRaceID;
			public Diplomacy.Treaty coercionBreakTreaty;
			public int valueOfThreat;
			public int turnsEffective;

			private Threat()
			{
			}

			/// <summary>
			/// variable is the treaty index for cancel threats or the race id for make-peace
			/// coercions. breakTreatyVar is the treaty for the break and cancel types.
			/// </summary>
			public Threat(ThreatType type, int raceOfThreatener, int raceThreatened, int variable, Diplomacy.Treaty breakTreatyVar)
			{
				this.type = type;
				this.raceOfThreatener = raceOfThreatener;
				this.raceThreatened = raceThreatened;
				this.valueOfThreat = 0;

				if (type == ThreatType.CoercionBreakTreaty)
				{
					coercionBreakTreaty = breakTreatyVar;
				}
				if (type == ThreatType.CoercionMakePeace)
				{
					coercionMakePeaceRaceID = variable;
				}
				if (type == ThreatType.ThreatCancelTreaty)
				{
					threatTreatyCancelIndex = variable;
					coercionBreakTreaty = breakTreatyVar;
				}
				if (type == ThreatType.ThreatCancelTreatyThatWasTheirIdea)
				{
					threatTreatyCancelIndex = variable;
					coercionBreakTreaty = breakTreatyVar;
				}
				Update();
			}


			/// <summary>
			/// Only to be called on 'final' configurations i.e of Diplomacy.Deal having been accepted in the interface.
			/// This does Diplomatic Memory Changes and direct/immediate changes to Level, which aren't intended to be done iteratively.
			/// </summary>
			public void Agree()
			{
				// Every accepted threat costs the threatener -10 toward the threatened race for 50
				// turns. It is also logged in recentThreats, which lowers the value of later
				// threats of the same type.
				int penalty = -10;

				// Do in game effects, and set penalty.
				if (type == ThreatType.CoercionBreakTreaty)
				{
					// The treaty broken is the threatened race's agreement with its partner,
					// meaning the side of the treaty that is not the threatened race.
					int treatyRaceOriginal = coercionBreakTreaty.raceOfInitiator;
					if (coercionBreakTreaty.raceOfInitiator == raceThreatened)
					{
						treatyRaceOriginal = coercionBreakTreaty.raceOfReceiver;
					}

					Diplomacy.BreakTreaty(coercionBreakTreaty, raceThreatened, treatyRaceOriginal);
				}
				else if (type == ThreatType.CoercionMakePeace)
				{
					Level.races[raceThreatened].attemptPeaceOverride = coercionMakePeaceRaceID;
					Level.races[raceThreatened].attemptPeaceOverridePersistence = coercionMakePeaceRaceID;
					// The threatened race is set to seek peace with the named race for 12 turns,
					// with the threatener recorded as mediator.
					Level.races[raceThreatened].attemptPeaceOverridePersistenceTurns = 12;
					Level.races[raceThreatened].attemptPeaceOverrideMediator = raceOfThreatener;
				}

				else if (type == ThreatType.CoercionStopSpying)
				{
					Level.races[raceThreatened].StopSpying(raceOfThreatener, 100);
				}

				turnsEffective = 50;
				Level.races[raceOfThreatener].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.DiplomaticThreats, penalty, raceThreatened, turnsEffective);
				Level.races[raceOfThreatener].recentThreats.Add(this);
			}

			/// <summary>
			/// Only to be called on 'final' configurations i.e of Diplomacy.Deal having been rejected in the interface.
			/// This does Diplomatic Memory Changes and direct/immediate changes to Level, which aren't intended to be done iteratively.
			/// </summary>
			public void Decline()
			{
				// A refused threat is carried out. Either war is declared, or the stated treaty is
				// cancelled by its index in the threatener's list. In the their-idea case the
				// index is in the threatened race's list, and an extra -10 applies.
				if (type == ThreatType.ThreatDeclareWar)
				{
					Diplomacy.DeclareWar(raceOfThreatener, raceThreatened, false);
				}
				else if (type == ThreatType.ThreatCancelTreaty)
				{
					Diplomacy.BreakTreaty(Level.races[raceOfThreatener].treaties[threatTreatyCancelIndex], raceOfThreatener, raceThreatened);
				}
				else if (type == ThreatType.ThreatCancelTreatyThatWasTheirIdea)
				{
					Diplomacy.BreakTreaty(Level.races[raceThreatened].treaties[threatTreatyCancelIndex], raceOfThreatener, raceThreatened);
					Level.races[raceOfThreatener].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.DiplomaticThreats, -10, raceThreatened, 50);
				}

				// The common -10 penalty and the recentThreats entry apply here as they do on
				// Agree.
				turnsEffective = 50;
				Level.races[raceOfThreatener].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.DiplomaticThreats, -10, raceThreatened, turnsEffective);
				Level.races[raceOfThreatener].recentThreats.Add(this);
			}



			/// <summary>
			/// Sets a base value by type, lets the specific valuers replace it, then reduces it for
			/// recent threats of the same type. Stop-spying coercions keep their base of 100.
			/// </summary>
			public void Update()
			{
				valueOfThreat = 0;

				if (type == Diplomacy.Threat.ThreatType.CoercionBreakTreaty)
				{
					valueOfThreat = 100;
				}
				if (type == Diplomacy.Threat.ThreatType.CoercionMakePeace)
				{
					valueOfThreat = 200;
				}

				if (type == Diplomacy.Threat.ThreatType.CoercionStopSpying)
				{
					valueOfThreat = 100;
				}

				if (type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty)
				{
					valueOfThreat = 100;
				}

				if (type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
				{
					valueOfThreat = 150;
				}

				if (type == Diplomacy.Threat.ThreatType.ThreatDeclareWar)
				{
					valueOfThreat = 100;
				}


				if (type == Diplomacy.Threat.ThreatType.ThreatDeclareWar)
				{
					ValueThreatDeclareWar();
				}
				if (type == Diplomacy.Threat.ThreatType.CoercionMakePeace)
				{
					ValueCoercionMakePeace();
				}
				if (type == Diplomacy.Threat.ThreatType.CoercionBreakTreaty)
				{
					ValueThreatBreakTreaty(coercionBreakTreaty);
				}
				if (type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty)
				{
					ValueCancelTreaty(coercionBreakTreaty);
				}
				if (type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
				{
					ValueCancelTreaty(coercionBreakTreaty);
				}

				AdjustThreatValueForRecentThreats();

			}

			/// <summary>
			/// War threat value is (ours / theirs - 0.5) x 200, with both scores floored at 500.
			/// 1500 against 1000 gives 200, while 500 against 2000 gives -50.
			/// </summary>
			private void ValueThreatDeclareWar()
			{
				int originalScore = Math.Max(GalaxyAI.militaryTotalScore[raceOfThreatener], 500);
				int threatenedScore = Math.Max(GalaxyAI.militaryTotalScore[raceThreatened], 500);
				float scorePerc = (originalScore / (float)threatenedScore) - 0.5f;

				valueOfThreat = (int)(scorePerc * 200.0f);
			}

			private void ValueCoercionStarClaim()
			{
				// Planets control is a better evaluation for star claims.
				int originalScore = Math.Max(GalaxyAI.planetsControlled[raceOfThreatener].Count, 3);
				int threatenedScore = Math.Max(GalaxyAI.planetsControlled[raceThreatened].Count, 3);
				float scorePerc = (originalScore / (float)threatenedScore);

				valueOfThreat = (int)(scorePerc * 50.0f);
			}

			/// <summary>
			/// Make-peace value is 200 times the threatened race's military over that of the race
			/// to make peace with: 1000 against 500 gives 400.
			/// </summary>
			private void ValueCoercionMakePeace()
			{
				int originalScore = Math.Max(GalaxyAI.militaryTotalScore[coercionMakePeaceRaceID], 500);
				int threatenedScore = Math.Max(GalaxyAI.militaryTotalScore[raceThreatened], 500);
				float scorePerc = (threatenedScore / (float)originalScore);

				valueOfThreat = (int)(scorePerc * 200.0f);
			}

			/// <summary>
			/// The value rests on the treaty's partner side, the one not threatened. It adds that
			/// partner's favour toward the threatened race, at least 10, and an age term of at
			/// least 100.
			/// </summary>
			private void ValueThreatBreakTreaty(Diplomacy.Treaty treaty)
			{
				int raceThatISeeTreatiesFrom = treaty.raceOfReceiver;
				if (treaty.raceOfReceiver == raceThreatened)
				{
					raceThatISeeTreatiesFrom = treaty.raceOfInitiator;
				}

				valueOfThreat = 100;
				int originalScore = Math.Max(GalaxyAI.militaryTotalScore[raceThatISeeTreatiesFrom], 500);
				int threatenedScore = Math.Max(GalaxyAI.militaryTotalScore[raceThreatened], 500);
				float scorePerc = (originalScore / (float)threatenedScore);

				// The partner-to-threatened ratio is multiplied by 100 for peace, 200 for alliance
				// and 34 for other treaties.
				if (treaty.type == Treaty.TreatyType.Peace)
					valueOfThreat = (int)(scorePerc * 100.0f);
				else if (treaty.type == Treaty.TreatyType.Alliance)
					valueOfThreat = (int)(scorePerc * 200.0f);
				else
					valueOfThreat = (int)(scorePerc * 34.0f);

				valueOfThreat += (int)(Math.Max(Level.races[raceThatISeeTreatiesFrom].favour[raceThreatened], 10.0f));
				// The age term is a third of the treaty's age when that exceeds 100, and 100
				// otherwise.
				valueOfThreat += (int)(Math.Max(treaty.age * 0.34f, 100.0f));
			}

			/// <summary>
			/// War and cancel threats lose half their value for each of the threatener's recent
			/// threats of that type, so two on record leave a quarter.
			/// </summary>
			private void AdjustThreatValueForRecentThreats()
			{
				if (type == Diplomacy.Threat.ThreatType.ThreatDeclareWar || type == Diplomacy.Threat.ThreatType.ThreatCancelTreaty)
				{
					for (int i = 0; i < Level.races[raceOfThreatener].recentThreats.Count; i++)
					{
						if (Level.races[raceOfThreatener].recentThreats[i].type == type)
							valueOfThreat /= 2;

					}
				}
			}

			/// <summary>
			/// Cancel-threat value is the threatener-to-threatened ratio times 100 for peace or
			/// alliance and 34 otherwise. It adds a third of the threatened race's favour (at least
			/// 10) and a third of the age (at most 100), and their-idea cancels add half again.
			/// Example: ratio 1.2 on an alliance gives 120, favour 60 adds 20 and age 150 adds 51,
			/// for 191, or 286 for their idea.
			/// </summary>
			private void ValueCancelTreaty(Diplomacy.Treaty treaty)
			{
				valueOfThreat = 100;
				int originalScore = Math.Max(GalaxyAI.militaryTotalScore[raceOfThreatener], 500);
				int threatenedScore = Math.Max(GalaxyAI.militaryTotalScore[raceThreatened], 500);
				float scorePerc = (originalScore / (float)threatenedScore);

				if (treaty.type == Treaty.TreatyType.Peace)
					valueOfThreat = (int)(scorePerc * 100.0f);
				else if (treaty.type == Treaty.TreatyType.Alliance)
					valueOfThreat = (int)(scorePerc * 100.0f);
				else
					valueOfThreat = (int)(scorePerc * 34.0f);


				valueOfThreat += (int)(Math.Max(Level.races[raceThreatened].favour[raceOfThreatener] * 0.34f, 10.0f));
				valueOfThreat += (int)(Math.Min(treaty.age * 0.34f, 100.0f));

				if (type == Diplomacy.Threat.ThreatType.ThreatCancelTreatyThatWasTheirIdea)
				{
					valueOfThreat += (valueOfThreat / 2);
				}

			}


			/// <summary>
			/// Counts down the turns a threat stays on record, returning true once it should be
			/// dropped.
			/// </summary>
			internal bool AdvanceOneTurn()
			{
				turnsEffective--;
				if (turnsEffective <= 0)
				{
					return true;
				}
				return false;
			}
		}
	}
}
