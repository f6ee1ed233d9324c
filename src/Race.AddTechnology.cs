/*
 * Adds a researched technology to a race and updates what depends on it, plus a helper that
 * recounts the race's remaining star claims. AddTechnology first rejects techs the race already
 * has, by reference or by IsSameTech. It then looks across every research field, era and block for
 * a copy of the tech and adds that copy in its place. After that it refreshes blueprints, race
 * stats, ship designs, planet screen windows and, during turn end, owned planets.
 */
using System;

namespace Predestination
{
	public partial class Race
	{
		public void AddTechnology(Technology tech, bool canRefreshShipDesigns, bool setRPToCost, bool sameTech)
		{
			// This check runs before the duplicate check, so a temporal tech can fire the decloak
			// event even when the race already has it.
			if(tech.temporal == true && Level.galaxy.revenantsDecloaked == false && Level.galaxy.revenantAttacks == true) {
				Level.RevenantDecloakEvent(false);
				
			}
			if(AlreadyHaveTech(tech) == true) {
				return;
			}
			
			// Techs that are unnamed or not available skip every step below, but
			// Deposit.UpdateDescriptions still runs.
			if(tech != null && tech.name != null && tech.available == true) {
				if(setRPToCost == true)
					tech.researchPoints = tech.researchPointCost;
				
				tech.locked = true;
				
				bool sameTechResearched = false;
				// Only one of a set of identical techs ends up in the list. If a copy is found and
				// added, this call returns at the check below and the copy's own call does the
				// refresh work.
				if(sameTech == false){
					for(int i = 0; i < researchFields.Count; i++) {
						for(int j = 0; j < researchFields[i].eras.Count; j++) {
							for(int k = 0; k < researchFields[i].eras[j].blocks.Count; k++) {
								for(int l = 0; l < researchFields[i].eras[j].blocks[k].technologies.Length; l++) {
									Technology t = researchFields[i].eras[j].blocks[k].technologies[l];
									
									if(t != null) {
										if(sameTechResearched == false) {
											if(!((object)t == (object)tech)) {
												bool sameTechnology = Technology.IsSameTech(t, tech);
												
												if(sameTechnology == true) {
													// The copy is added with sameTech set to true, so it
													// does not search for copies of its own. The flag
													// then stops the outer loop after the first copy added.
													AddTechnology(t, canRefreshShipDesigns, setRPToCost, true);
													// Set from the list rather than to true, because the
													// recursive call can reject the copy without adding
													// it.
													sameTechResearched = technology.Contains(t);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				
				if(technology.Contains(tech) == true) {
					return;
				}
				if(sameTechResearched == true) {
					return;
				}
				if(tech.infrastructure != null) {
					if(tech.infrastructure.building != null) {
						// The tech's building is swapped for a clone of the building fetched by
						// its name, so the tech does not keep the object it was loaded with.
						tech.infrastructure.building = Building.Fetch(tech.infrastructure.building.name).Clone();
					}
				}
				technology.Add(tech);
				// Blueprints are rebuilt after each new tech once either colony feature is on.
				if(enableColonyBlueprints == true || enableAdvancedColonyModule == true) {
					RefreshBlueprints();
				}
				if(tech.effects.Contains("enableColonyBlueprints") == true) {
					enableColonyBlueprints = true;
					RefreshBlueprints();
				}
				// Before galaxy generation, Update is skipped.
				if(Level.galaxy.generated == true)
					Update();
				
				bool refreshPlanetWindow = false;
				bool refreshColonyAndGlobal = false;
				// Effects are matched as lowercase substrings, so both spellings of armour and any
				// effect mentioning colony or blueprint set a flag.
				for(int i = 0; i < tech.effects.Count; i++) {
					if(tech.effects[i].ToLowerInvariant().Contains("armour")) {
						refreshPlanetWindow = true;
					}
					if(tech.effects[i].ToLowerInvariant().Contains("armor")) {
						refreshPlanetWindow = true;
					}
					if(tech.effects[i].ToLowerInvariant().Contains("scout")) {
						refreshColonyAndGlobal = true;
					}
					if(tech.effects[i].ToLowerInvariant().Contains("blueprint")) {
						refreshColonyAndGlobal = true;
					}
					if(tech.effects[i].ToLowerInvariant().Contains("colony")) {
						refreshColonyAndGlobal = true;
					}
					if(tech.effects[i].ToLowerInvariant().Contains("enableextracity")) {
						refreshColonyAndGlobal = true;
					}
				}
				if(tech.buildings != null) {
					if(tech.buildings.Count > 0) {
						refreshColonyAndGlobal = true;
					}
				}
				if(tech.infrastructure != null) {
					refreshColonyAndGlobal = true;
				}
				
				if(canRefreshShipDesigns == true) {
					if((tech.modules != null && tech.modules.Count > 0)
						|| (tech.weapons != null && tech.weapons.Count > 0)
						|| ((tech.effects.Contains("enableFrigateHull") == true || tech.effects.Contains("enableCruiserHull") == true || tech.effects.Contains("enableBattleshipHull") == true || tech.effects.Contains("enableShipyard") == true))
						|| tech.effects.Contains("enableMissileHull") == true
						|| refreshPlanetWindow == true) {
						LoadShipDesignList(-1);
					}
				}
				if(refreshColonyAndGlobal == true) {
					// Window refreshes are only scheduled for the local player's race.
					if(number == Level.myRace) {
						if(PlanetScreen.instance != null) {
							if(PlanetScreen.instance.globalWindow != null)
								PlanetScreen.instance.globalWindow.scheduleRefresh = true;
							if(PlanetScreen.instance.colonyWindow != null)
								PlanetScreen.instance.colonyWindow.scheduleRefresh = true;
							if(PlanetScreen.instance.hostileWindow != null)
								PlanetScreen.instance.hostileWindow.scheduleRefresh = true;
						}
					}
				}
				
				if((tech.buildings != null && tech.buildings.Count > 0) || tech.infrastructure != null || tech.effects.Count > 0) {
					if(Level.galaxy.generated == true) {
						// Planets are only recomputed while a turn is ending.
						if(Shared.endingTurn == true) {
							// Refresh planets
							for(int i = 0; i < Level.galaxy.stars.Count; i++) {
								if(Level.galaxy.stars[i].planets != null) {
									for(int j = 0; j < Level.galaxy.stars[i].planets.Count; j++) {
										if(Level.galaxy.stars[i].planets[j] != null && Level.galaxy.stars[i].planets[j].exists == true) {
											if(Level.galaxy.stars[i].planets[j].owner == number) {
												if(Level.galaxy.stars[i].planets[j].aiGovernor != null) {
													bool maintenanceMode = Level.galaxy.stars[i].planets[j].aiGovernor.maintenanceMode;
													// Maintenance mode is switched off for the
													// UpdateStats call and then set back to its saved
													// value.
													Level.galaxy.stars[i].planets[j].aiGovernor.maintenanceMode = false;
													Level.galaxy.stars[i].planets[j].UpdateStats(true);
													Level.galaxy.stars[i].planets[j].aiGovernor.maintenanceMode = maintenanceMode;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Runs on every path except the three early returns.
			Deposit.UpdateDescriptions();
		}
		
		/// <summary>
		/// Returns true when the same object is in the list, or when any owned tech passes
		/// IsSameTech.
		/// </summary>
		private bool AlreadyHaveTech(Technology tech) {
			if(technology.Contains(tech)) {
				return true;
			}
			
			for(int j = 0; j < technology.Count; j++) {
				if(Technology.IsSameTech(tech, technology[j]) == true) {
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Resets the count to the limit, then subtracts one for each star this race has claimed
		/// but does not own. For example, a limit of 3 with two claimed stars, one of them owned,
		/// leaves 2.
		/// </summary>
		public void UpdateStarClaims()
		{
			starClaimsLeft = starClaimLimit;
			
			for(int i = 0; i < Level.galaxy.stars.Count; i++) {
				if(Level.galaxy.stars[i].starClaim == number) {
					if(Level.galaxy.stars[i].Owner(number) == false) {
						starClaimsLeft--;
					}
				}
			}
		}
	}
}
