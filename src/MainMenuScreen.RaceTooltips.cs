/*
 * Builds the trait tooltips shown while a species is being chosen for a new game, and regenerates
 * the preview galaxy when galaxy settings change. UpdateTooltips is called from the new-game input
 * handler whenever the selected race changes. It resets every working tooltip string from its
 * stored template and fills in the %race%, %amt% and %bonus% placeholders from the selected Race's
 * values. It then registers each finished string, with a title and a side label, against its UI
 * element in MainUI.tooltips. UpdateGalaxy takes the galaxy window's settings, picks placeholder
 * races and generates a new Galaxy from a random seed. It then publishes that galaxy as
 * Level.galaxy and rebuilds the galaxy screen's star field and sector grid from it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace Predestination
{
	public partial class MainMenuScreen : GameScreen
	{
		/// <summary>
		/// Runs as a fixed sequence of passes over the same set of trait strings, and each pass
		/// relies on the one before it. The strings are reset from their templates, %race% is
		/// substituted, a positive flag is computed per trait, %amt% gets a signed amount, %bonus%
		/// gets "bonus" or "penalty", and then everything is registered. Every pass stores the
		/// result of Replace back into the field, because strings are immutable and Replace returns
		/// a new string. A placeholder missing from a template is simply left alone.
		/// </summary>
		private void UpdateTooltips()
		{
			// Any open tooltip is closed first so it is not left showing text built for the
			// previously selected species.
			MainUI.tooltips.ForceClose();
			// Each tooltip is rebuilt from its stored template on every call. Replacing
			// placeholders in the working copy only would consume them, and a second species pick
			// would then show the first species' values. A null template becomes empty, so the
			// Replace calls below never fail on null.
			this.archetypeAquaticTooltip = (this.archetypeAquaticTooltipOriginal ?? "");
			// In this method the Original fields are only read, as templates. The working fields
			// are overwritten on every call, so any change made to them outside this method does
			// not survive the next species change.
			this.archetypeHumanoidTooltip = (this.archetypeHumanoidTooltipOriginal ?? "");
			this.archetypeReptilianTooltip = (this.archetypeReptilianTooltipOriginal ?? "");
			this.archetypeRoboticTooltip = (this.archetypeRoboticTooltipOriginal ?? "");
			this.armourHPTooltip = (this.armourHPTooltipOriginal ?? "");
			this.armourRegenTooltip = (this.armourRegenTooltipOriginal ?? "");
			this.shieldHPTooltip = (this.shieldHPTooltipOriginal ?? "");
			this.shieldRegenTooltip = (this.shieldRegenTooltipOriginal ?? "");
			this.combatSpeedTooltip = (this.combatSpeedTooltipOriginal ?? "");
			this.beamDamageTooltip = (this.beamDamageTooltipOriginal ?? "");
			this.projectileDamageTooltip = (this.projectileDamageTooltipOriginal ?? "");
			this.droneDamageTooltip = (this.droneDamageTooltipOriginal ?? "");
			this.missileDamageTooltip = (this.missileDamageTooltipOriginal ?? "");
			this.scanRangeTooltip = (this.scanRangeTooltipOriginal ?? "");
			this.ancientTooltip = (this.ancientTooltipOriginal ?? "");
			this.creativeTooltip = (this.creativeTooltipOriginal ?? "");
			this.eatscoalTooltip = (this.eatscoalTooltipOriginal ?? "");
			this.blackmarketTooltip = (this.hardyTooltipOriginal ?? "");
			this.lithovoreTooltip = (this.lithovoreTooltipOriginal ?? "");
			this.luckyTooltip = (this.luckyTooltipOriginal ?? "");
			this.unluckyTooltip = (this.unluckyTooltipOriginal ?? "");
			this.orbitalScanTooltip = (this.orbitalScanTooltipOriginal ?? "");
			this.telepathicTooltip = (this.telepathicTooltipOriginal ?? "");
			this.transdimensionalTooltip = (this.transdimensionalTooltipOriginal ?? "");
			this.uncreativeTooltip = (this.uncreativeTooltipOriginal ?? "");
			this.warlordTooltip = (this.warlordTooltipOriginal ?? "");
			this.homePlanetShipCruiserTooltip = (this.homePlanetShipCruiserTooltipOriginal ?? "");
			this.taxTooltip = (this.taxTooltipOriginal ?? "");
			this.spyingTooltip = (this.spyingTooltipOriginal ?? "");
			this.researchTooltip = (this.researchTooltipOriginal ?? "");
			this.growthRateTooltip = (this.growthRateTooltipOriginal ?? "");
			this.metalProductionTooltip = (this.metalProductionTooltipOriginal ?? "");
			this.foodProductionTooltip = (this.foodProductionTooltipOriginal ?? "");
			this.moraleBonusTooltip = (this.moraleBonusTooltipOriginal ?? "");
			this.groundCombatTooltip = (this.groundCombatTooltipOriginal ?? "");
			this.diplomacyTooltip = (this.diplomacyTooltipOriginal ?? "");
			this.homeworldAncientRuinsTooltip = (this.homeworldAncientRuinsTooltipOriginal ?? "");
			this.homeworldCoalTooltip = (this.homeworldCoalTooltipOriginal ?? "");
			this.homeworldFoodTooltip = (this.homeworldFoodTooltipOriginal ?? "");
			this.homeworldGoldTooltip = (this.homeworldGoldTooltipOriginal ?? "");
			this.homeworldOreTooltip = (this.homeworldOreTooltipOriginal ?? "");
			this.homeworldUraniumTooltip = (this.homeworldUraniumTooltipOriginal ?? "");
			// selectedRace must be a valid index into the race list. This lookup runs after the
			// templates are reset, so an out-of-range index throws with the tooltips reset but not
			// registered, and the ForceClose above has already run.
			Race race = this.raceSelectWindow.races[this.selectedRace];
			// Replace substitutes every occurrence of "%race%", not just the first. If properName
			// were null, String.Replace would remove the placeholder rather than throw.
			this.archetypeAquaticTooltip = this.archetypeAquaticTooltip.Replace("%race%", race.properName);
			this.archetypeHumanoidTooltip = this.archetypeHumanoidTooltip.Replace("%race%", race.properName);
			this.archetypeReptilianTooltip = this.archetypeReptilianTooltip.Replace("%race%", race.properName);
			this.archetypeRoboticTooltip = this.archetypeRoboticTooltip.Replace("%race%", race.properName);
			this.armourHPTooltip = this.armourHPTooltip.Replace("%race%", race.properName);
			this.armourRegenTooltip = this.armourRegenTooltip.Replace("%race%", race.properName);
			this.shieldHPTooltip = this.shieldHPTooltip.Replace("%race%", race.properName);
			this.shieldRegenTooltip = this.shieldRegenTooltip.Replace("%race%", race.properName);
			this.combatSpeedTooltip = this.combatSpeedTooltip.Replace("%race%", race.properName);
			this.beamDamageTooltip = this.beamDamageTooltip.Replace("%race%", race.properName);
			this.projectileDamageTooltip = this.projectileDamageTooltip.Replace("%race%", race.properName);
			this.droneDamageTooltip = this.droneDamageTooltip.Replace("%race%", race.properName);
			this.missileDamageTooltip = this.missileDamageTooltip.Replace("%race%", race.properName);
			this.scanRangeTooltip = this.scanRangeTooltip.Replace("%race%", race.properName);
			this.ancientTooltip = this.ancientTooltip.Replace("%race%", race.properName);
			this.creativeTooltip = this.creativeTooltip.Replace("%race%", race.properName);
			this.eatscoalTooltip = this.eatscoalTooltip.Replace("%race%", race.properName);
			this.blackmarketTooltip = this.blackmarketTooltip.Replace("%race%", race.properName);
			this.lithovoreTooltip = this.lithovoreTooltip.Replace("%race%", race.properName);
			this.luckyTooltip = this.luckyTooltip.Replace("%race%", race.properName);
			this.unluckyTooltip = this.unluckyTooltip.Replace("%race%", race.properName);
			this.orbitalScanTooltip = this.orbitalScanTooltip.Replace("%race%", race.properName);
			this.telepathicTooltip = this.telepathicTooltip.Replace("%race%", race.properName);
			this.transdimensionalTooltip = this.transdimensionalTooltip.Replace("%race%", race.properName);
			this.uncreativeTooltip = this.uncreativeTooltip.Replace("%race%", race.properName);
			this.warlordTooltip = this.warlordTooltip.Replace("%race%", race.properName);
			this.homePlanetShipCruiserTooltip = this.homePlanetShipCruiserTooltip.Replace("%race%", race.properName);
			this.taxTooltip = this.taxTooltip.Replace("%race%", race.properName);
			this.spyingTooltip = this.spyingTooltip.Replace("%race%", race.properName);
			this.researchTooltip = this.researchTooltip.Replace("%race%", race.properName);
			this.growthRateTooltip = this.growthRateTooltip.Replace("%race%", race.properName);
			this.metalProductionTooltip = this.metalProductionTooltip.Replace("%race%", race.properName);
			this.foodProductionTooltip = this.foodProductionTooltip.Replace("%race%", race.properName);
			this.moraleBonusTooltip = this.moraleBonusTooltip.Replace("%race%", race.properName);
			this.groundCombatTooltip = this.groundCombatTooltip.Replace("%race%", race.properName);
			this.diplomacyTooltip = this.diplomacyTooltip.Replace("%race%", race.properName);
			this.homeworldAncientRuinsTooltip = this.homeworldAncientRuinsTooltip.Replace("%race%", race.properName);
			this.homeworldCoalTooltip = this.homeworldCoalTooltip.Replace("%race%", race.properName);
			this.homeworldFoodTooltip = this.homeworldFoodTooltip.Replace("%race%", race.properName);
			this.homeworldGoldTooltip = this.homeworldGoldTooltip.Replace("%race%", race.properName);
			this.homeworldOreTooltip = this.homeworldOreTooltip.Replace("%race%", race.properName);
			this.homeworldUraniumTooltip = this.homeworldUraniumTooltip.Replace("%race%", race.properName);
			// Each trait gets a bool that drives both the "+" sign and the "bonus"/"penalty" word.
			// Archetype flags are true only for the species' own archetype, so the other three
			// read as penalties.
			this.archetypeAquaticPositive = (race.archetype == Race.Archetype.Aquatic);
			// At most one of these four flags can be true, because all four compare the same
			// archetype field against different values.
			this.archetypeHumanoidPositive = (race.archetype == Race.Archetype.Humanoid);
			this.archetypeReptilianPositive = (race.archetype == Race.Archetype.Reptilian);
			this.archetypeRoboticPositive = (race.archetype == Race.Archetype.Robotic);
			// Most multiplier traits count as positive only when above 1. Exactly 1 counts as not
			// positive, so a neutral value is labelled "penalty" and shown without a sign, for
			// example "0%".
			this.armourHPPositive = (race.armourHP > 1f);
			this.armourRegenPositive = (race.armourRegen > 1f);
			this.shieldHPPositive = (race.shieldHP > 1f);
			this.shieldRegenPositive = (race.shieldRegen > 1f);
			// Combat speed is an integer bonus, so its test is against 0 rather than 1. A bonus of
			// exactly 0 counts as not positive.
			this.combatSpeedPositive = (race.combatSpeedBonus > 0);
			this.beamDamagePositive = (race.beamWeaponDamage > 1f);
			this.projectileDamagePositive = (race.projectileWeaponDamage > 1f);
			this.droneDamagePositive = (race.droneWeaponDamage > 1f);
			this.missileDamagePositive = (race.missileWeaponDamage > 1f);
			// Scan range is judged against a baseline of 5, not a multiplier of 1. Its amount
			// below is the difference from 5, for example 7 gives +2.
			this.scanRangePositive = (race.scanRange > 5f);
			// Special traits take their flag straight from the race's boolean, with no threshold.
			// Lucky and unlucky are separate fields, so both flags can be true at once or both
			// false.
			this.creativePositive = race.creative;
			this.eatscoalPositive = race.eatscoal;
			this.ancientPositive = race.ancient;
			this.blackMarketPositive = race.blackMarket;
			this.lithovorePositive = race.lithovore;
			this.luckyPositive = race.lucky;
			this.unluckyPositive = race.unlucky;
			this.orbitalScanPositive = race.homePlanetOrbitalScan;
			this.telepathicPositive = race.telepathic;
			this.transdimensionalPositive = race.transdimensional;
			this.uncreativePositive = race.uncreative;
			this.warlordPositive = race.warlord;
			this.homePlanetShipCruiserPositive = race.homePlanetShipCruiser;
			// Tax, research, growth and the two production factors are multipliers tested against
			// 1. Spying, morale, ground combat and diplomacy are offsets tested against 0, so a
			// zero offset is labelled "penalty".
			this.taxPositive = (race.taxBonus > 1f);
			this.spyingPositive = (race.spyRollBonusRace > 0f);
			this.researchPositive = (race.researchFactor > 1f);
			this.growthRatePositive = (race.populationGrowthRate > 1f);
			this.metalProductionPositive = (race.metalProductionFactorRace > 1f);
			this.foodProductionPositive = (race.foodProductionFactorRace > 1f);
			this.moraleBonusPositive = (race.moraleIncreaseRaceBonus > 0f);
			this.groundCombatPositive = (race.groundCombatBonusRace > 0);
			this.diplomacyPositive = (race.diplomacy > 0);
			// Homeworld resources have per-resource thresholds: ruins above 2, coal, food and ore
			// above 4, gold above 0, uranium above 1. A count at or below its threshold is
			// labelled "penalty".
			this.homeworldAncientRuinsPositive = (race.homePlanetAncientRuins > 2);
			this.homeworldCoalPositive = (race.homePlanetCoal > 4);
			this.homeworldFoodPositive = (race.homePlanetFood > 4);
			this.homeworldGoldPositive = (race.homePlanetGold > 0);
			this.homeworldOrePositive = (race.homePlanetOre > 4);
			// Every homeworld threshold is zero or more and the test is strictly greater-than, so
			// a race with none of a resource is always labelled "penalty" for it.
			this.homeworldUraniumPositive = (race.homePlanetUranium > 1);
			// amount, sign, newValue and newValue2 are reused for every trait. Each block must set
			// sign before building its string, or the previous trait's sign would carry over.
			int amount = 0;
			string sign = "";
			string newValue = "";
			string newValue2 = "";
			if (this.archetypeAquaticPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// amount is still 0 here, so archetype tooltips always show "+0" or "0" for %amt%. Their
			// side label is the archetype name, registered further down.
			newValue = (sign + amount.ToString() ?? "");
			// newValue is only used here as the %amt% replacement. It is not kept as a side label
			// for the archetype tooltips.
			this.archetypeAquaticTooltip = this.archetypeAquaticTooltip.Replace("%amt%", newValue);
			if (this.archetypeHumanoidPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			newValue = (sign + amount.ToString() ?? "");
			this.archetypeHumanoidTooltip = this.archetypeHumanoidTooltip.Replace("%amt%", newValue);
			if (this.archetypeReptilianPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			newValue = (sign + amount.ToString() ?? "");
			this.archetypeReptilianTooltip = this.archetypeReptilianTooltip.Replace("%amt%", newValue);
			if (this.archetypeRoboticPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			newValue = (sign + amount.ToString() ?? "");
			this.archetypeRoboticTooltip = this.archetypeRoboticTooltip.Replace("%amt%", newValue);
			// The sign comes from the flag, never from the rounded amount. For example, an
			// armourHP of 1.004 sets the flag, but (1.004 - 1) * 100 rounds to 0, so the text
			// reads "+0%" with "bonus".
			if (this.armourHPPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// A multiplier becomes a signed percent: 1.25 gives +25%, 0.8 gives -20%. A negative
			// value already carries its own minus sign, so only positive values get a "+" prefix.
			amount = (int)Math.Round((double)((race.armourHP - 1f) * 100f));
			// The amount string is built once for the tooltip's side label and again as the %amt%
			// substitution in the body, so both show the same value.
			string armourHPAmount = sign + amount.ToString() + "%";
			// Float multipliers are not exact. For example, (1.1 - 1) * 100 comes out near
			// 10.000002 in float arithmetic, and the rounding above turns it back into 10.
			newValue2 = (sign + amount.ToString() + "%");
			this.armourHPTooltip = this.armourHPTooltip.Replace("%amt%", newValue2);
			if (this.armourRegenPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// Unlike its neighbours, this value is not offset by 1 before scaling, so 0.5 shows as
			// 50%.
			amount = (int)Math.Round((double)(race.armourRegen * 100f));
			// Its flag still tests armourRegen against 1. So 1.2 reads "+120%" as a bonus, while
			// 0.9 reads "90%" with no sign and is labelled "penalty".
			string armourRegenAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.armourRegenTooltip = this.armourRegenTooltip.Replace("%amt%", newValue2);
			if (this.shieldHPPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// This amount is registered without a "%" suffix, unlike the other multiplier-based
			// traits.
			amount = (int)Math.Round((double)((race.shieldHP - 1f) * 100f));
			string shieldHPAmount = sign + amount;
			// The body text here also gets no percent sign, which matches the side label built
			// just above.
			newValue = (sign + amount.ToString() ?? "");
			this.shieldHPTooltip = this.shieldHPTooltip.Replace("%amt%", newValue);
			if (this.shieldRegenPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// Shield regen keeps the offset-by-1 form, so a value of 1.5 shows "+50%" and 0.7
			// shows "-30%".
			amount = (int)Math.Round((double)((race.shieldRegen - 1f) * 100f));
			string shieldRegenAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.shieldRegenTooltip = this.shieldRegenTooltip.Replace("%amt%", newValue2);
			if (this.combatSpeedPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// The combat speed bonus is an integer count shown as-is, with no scaling and no
			// percent sign.
			amount = race.combatSpeedBonus;
			// Joining a string with an int converts the int the same way ToString does, so this
			// label and the body text below always match.
			string combatSpeedAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.combatSpeedTooltip = this.combatSpeedTooltip.Replace("%amt%", newValue);
			if (this.beamDamagePositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// The four weapon-damage traits share one form: the multiplier minus 1, times 100,
			// rounded, with a percent sign. A multiplier of 0.75 gives "-25%" and the word
			// "penalty".
			amount = (int)Math.Round((double)((race.beamWeaponDamage - 1f) * 100f));
			string beamDamageAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.beamDamageTooltip = this.beamDamageTooltip.Replace("%amt%", newValue2);
			if (this.projectileDamagePositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			amount = (int)Math.Round((double)((race.projectileWeaponDamage - 1f) * 100f));
			string projectileDamageAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.projectileDamageTooltip = this.projectileDamageTooltip.Replace("%amt%", newValue2);
			if (this.droneDamagePositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			amount = (int)Math.Round((double)((race.droneWeaponDamage - 1f) * 100f));
			string droneDamageAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.droneDamageTooltip = this.droneDamageTooltip.Replace("%amt%", newValue2);
			if (this.missileDamagePositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			amount = (int)Math.Round((double)((race.missileWeaponDamage - 1f) * 100f));
			string missileDamageAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.missileDamageTooltip = this.missileDamageTooltip.Replace("%amt%", newValue2);
			if (this.scanRangePositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// Math.Round uses banker's rounding by default, so a difference of 2.5 shows as 2, not
			// 3.
			amount = (int)Math.Round((double)(race.scanRange - 5f));
			// Scan range has no percent sign. A range of exactly 5 is not above the baseline, so
			// it shows "0" with "penalty", and a range of 3 shows "-2".
			string scanRangeAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.scanRangeTooltip = this.scanRangeTooltip.Replace("%amt%", newValue);
			// Example: a tax bonus of 1.2 gives "+20%" and "bonus", and a tax bonus of 1.0 gives
			// "0%" and "penalty".
			if (this.taxPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			amount = (int)Math.Round((double)((race.taxBonus - 1f) * 100f));
			string taxAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.taxTooltip = this.taxTooltip.Replace("%amt%", newValue2);
			if (this.spyingPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// The cast truncates toward zero, so 1.9 shows as 1 and -1.9 shows as -1. The percent
			// traits round instead.
			amount = race.spyRollBonusRace;
			// Spying's flag tests above 0, so a bonus of 0 shows as "0" with "penalty". A positive
			// bonus gets a "+".
			string spyingAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.spyingTooltip = this.spyingTooltip.Replace("%amt%", newValue);
			if (this.researchPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// Research, growth, metal and food all use the multiplier-to-percent form. For
			// example, a research factor of 0.9 gives "-10%" and 1.05 gives "+5%".
			amount = (int)Math.Round((double)((race.researchFactor - 1f) * 100f));
			string researchAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.researchTooltip = this.researchTooltip.Replace("%amt%", newValue2);
			if (this.growthRatePositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			amount = (int)Math.Round((double)((race.populationGrowthRate - 1f) * 100f));
			string growthRateAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.growthRateTooltip = this.growthRateTooltip.Replace("%amt%", newValue2);
			if (this.metalProductionPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// Example: a metal factor of 1.5 gives "+50%", and 0.5 gives "-50%" with "penalty".
			amount = (int)Math.Round((double)((race.metalProductionFactorRace - 1f) * 100f));
			string metalProductionAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.metalProductionTooltip = this.metalProductionTooltip.Replace("%amt%", newValue2);
			if (this.foodProductionPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			amount = (int)Math.Round((double)((race.foodProductionFactorRace - 1f) * 100f));
			string foodProductionAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.foodProductionTooltip = this.foodProductionTooltip.Replace("%amt%", newValue2);
			if (this.moraleBonusPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// This is also truncated rather than rounded, and shown without a percent sign.
			amount = race.moraleIncreaseRaceBonus;
			// Morale has no percent sign. A bonus of 0 shows "0" with "penalty", and only values
			// above 0 get a "+".
			string moraleBonusAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.moraleBonusTooltip = this.moraleBonusTooltip.Replace("%amt%", newValue);
			if (this.groundCombatPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// Ground combat is an integer shown unchanged and without a percent sign. For example,
			// 2 gives "+2" and -1 gives "-1".
			amount = race.groundCombatBonusRace;
			string groundCombatAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.groundCombatTooltip = this.groundCombatTooltip.Replace("%amt%", newValue);
			if (this.diplomacyPositive)
			{
				sign = "+";
			}
			else
			{
				sign = "";
			}
			// Diplomacy is an integer shown directly as a percent, for example 10 gives +10%.
			amount = race.diplomacy;
			// A negative diplomacy value keeps its own minus sign, so -5 gives "-5%" and the word
			// "penalty".
			string diplomacyAmount = sign + amount.ToString() + "%";
			newValue2 = (sign + amount.ToString() + "%");
			this.diplomacyTooltip = this.diplomacyTooltip.Replace("%amt%", newValue2);
			// Both branches leave the prefix empty, so homeworld counts never get a "+" even when
			// their flag is positive. The flag still chooses between "bonus" and "penalty".
			if (this.homeworldAncientRuinsPositive)
			{
				sign = "";
			}
			else
			{
				sign = "";
			}
			// Homeworld amounts are raw counts, not offsets from their thresholds. A ruins value
			// of 3 shows as "3".
			amount = race.homePlanetAncientRuins;
			string homeworldAncientRuinsAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.homeworldAncientRuinsTooltip = this.homeworldAncientRuinsTooltip.Replace("%amt%", newValue);
			if (this.homeworldCoalPositive)
			{
				sign = "";
			}
			else
			{
				sign = "";
			}
			// Coal must be above 4 to count as a bonus, so a count of 4 shows "4" with "penalty"
			// and 5 shows "5" with "bonus".
			amount = race.homePlanetCoal;
			string homeworldCoalAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.homeworldCoalTooltip = this.homeworldCoalTooltip.Replace("%amt%", newValue);
			if (this.homeworldFoodPositive)
			{
				sign = "";
			}
			else
			{
				sign = "";
			}
			amount = race.homePlanetFood;
			string homeworldFoodAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.homeworldFoodTooltip = this.homeworldFoodTooltip.Replace("%amt%", newValue);
			if (this.homeworldGoldPositive)
			{
				sign = "";
			}
			else
			{
				sign = "";
			}
			// Gold counts as a bonus from 1 upward. A count of 0 shows "0" with "penalty", and 1
			// shows "1" with "bonus".
			amount = race.homePlanetGold;
			string homeworldGoldAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.homeworldGoldTooltip = this.homeworldGoldTooltip.Replace("%amt%", newValue);
			if (this.homeworldOrePositive)
			{
				sign = "";
			}
			else
			{
				sign = "";
			}
			amount = race.homePlanetOre;
			string homeworldOreAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.homeworldOreTooltip = this.homeworldOreTooltip.Replace("%amt%", newValue);
			if (this.homeworldUraniumPositive)
			{
				sign = "";
			}
			else
			{
				sign = "";
			}
			// Uranium 1 is at its threshold and reads "penalty"; 2 reads "bonus". With no sign,
			// the word is the only cue that separates them.
			amount = race.homePlanetUranium;
			string homeworldUraniumAmount = sign + amount;
			newValue = (sign + amount.ToString() ?? "");
			this.homeworldUraniumTooltip = this.homeworldUraniumTooltip.Replace("%amt%", newValue);
			// The "bonus" and "penalty" words are fixed English strings substituted into %bonus%.
			// Each trait's flag chooses between them independently of its displayed sign.
			string newValue3 = "bonus";
			string newValue4 = "penalty";
			// newValue5 is reassigned in both branches of every check, so its starting value never
			// reaches a tooltip.
			string newValue5 = newValue3;
			// This pass reads the same flags that chose each "+" sign above. So for archetypes and
			// numeric traits the word always agrees with whether the amount got a "+". Only the
			// homeworld counts, which never get a sign, break that pairing.
			if (this.archetypeAquaticPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.archetypeAquaticTooltip = this.archetypeAquaticTooltip.Replace("%bonus%", newValue5);
			if (this.archetypeHumanoidPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.archetypeHumanoidTooltip = this.archetypeHumanoidTooltip.Replace("%bonus%", newValue5);
			if (this.archetypeReptilianPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.archetypeReptilianTooltip = this.archetypeReptilianTooltip.Replace("%bonus%", newValue5);
			if (this.archetypeRoboticPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.archetypeRoboticTooltip = this.archetypeRoboticTooltip.Replace("%bonus%", newValue5);
			if (this.armourHPPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.armourHPTooltip = this.armourHPTooltip.Replace("%bonus%", newValue5);
			if (this.armourRegenPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.armourRegenTooltip = this.armourRegenTooltip.Replace("%bonus%", newValue5);
			if (this.shieldHPPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.shieldHPTooltip = this.shieldHPTooltip.Replace("%bonus%", newValue5);
			if (this.shieldRegenPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.shieldRegenTooltip = this.shieldRegenTooltip.Replace("%bonus%", newValue5);
			if (this.combatSpeedPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.combatSpeedTooltip = this.combatSpeedTooltip.Replace("%bonus%", newValue5);
			if (this.beamDamagePositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.beamDamageTooltip = this.beamDamageTooltip.Replace("%bonus%", newValue5);
			if (this.projectileDamagePositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.projectileDamageTooltip = this.projectileDamageTooltip.Replace("%bonus%", newValue5);
			if (this.droneDamagePositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.droneDamageTooltip = this.droneDamageTooltip.Replace("%bonus%", newValue5);
			if (this.missileDamagePositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.missileDamageTooltip = this.missileDamageTooltip.Replace("%bonus%", newValue5);
			if (this.scanRangePositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.scanRangeTooltip = this.scanRangeTooltip.Replace("%bonus%", newValue5);
			if (this.taxPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.taxTooltip = this.taxTooltip.Replace("%bonus%", newValue5);
			if (this.spyingPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.spyingTooltip = this.spyingTooltip.Replace("%bonus%", newValue5);
			if (this.researchPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.researchTooltip = this.researchTooltip.Replace("%bonus%", newValue5);
			if (this.growthRatePositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.growthRateTooltip = this.growthRateTooltip.Replace("%bonus%", newValue5);
			if (this.metalProductionPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.metalProductionTooltip = this.metalProductionTooltip.Replace("%bonus%", newValue5);
			if (this.foodProductionPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.foodProductionTooltip = this.foodProductionTooltip.Replace("%bonus%", newValue5);
			if (this.moraleBonusPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.moraleBonusTooltip = this.moraleBonusTooltip.Replace("%bonus%", newValue5);
			if (this.groundCombatPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.groundCombatTooltip = this.groundCombatTooltip.Replace("%bonus%", newValue5);
			if (this.diplomacyPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.diplomacyTooltip = this.diplomacyTooltip.Replace("%bonus%", newValue5);
			// For the homeworld tooltips this word, driven by the thresholds set earlier, is the
			// only place bonus or penalty status shows, since their amounts carry no sign.
			if (this.homeworldAncientRuinsPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.homeworldAncientRuinsTooltip = this.homeworldAncientRuinsTooltip.Replace("%bonus%", newValue5);
			if (this.homeworldCoalPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.homeworldCoalTooltip = this.homeworldCoalTooltip.Replace("%bonus%", newValue5);
			if (this.homeworldFoodPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.homeworldFoodTooltip = this.homeworldFoodTooltip.Replace("%bonus%", newValue5);
			if (this.homeworldGoldPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.homeworldGoldTooltip = this.homeworldGoldTooltip.Replace("%bonus%", newValue5);
			if (this.homeworldOrePositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.homeworldOreTooltip = this.homeworldOreTooltip.Replace("%bonus%", newValue5);
			if (this.homeworldUraniumPositive)
			{
				newValue5 = newValue3;
			}
			else
			{
				newValue5 = newValue4;
			}
			this.homeworldUraniumTooltip = this.homeworldUraniumTooltip.Replace("%bonus%", newValue5);
			// Registration comes last, after all placeholders are replaced, so the final text is
			// what gets registered. Special traits use the fixed label "[Special]" instead of an
			// amount. Their flags are computed above but do not change their text.
			MainUI.tooltips.Register(this.archetypeAquatic, this.archetypeAquaticTooltipTitle, "Aquatic", this.archetypeAquaticTooltip, true);
			// Each call pairs a UI element field with its title field, a side label and the
			// finished body text. All of them pass true as the last argument.
			MainUI.tooltips.Register(this.archetypeHumanoid, this.archetypeHumanoidTooltipTitle, "Humanoid", this.archetypeHumanoidTooltip, true);
			MainUI.tooltips.Register(this.archetypeReptilian, this.archetypeReptilianTooltipTitle, "Reptilian", this.archetypeReptilianTooltip, true);
			MainUI.tooltips.Register(this.archetypeRobotic, this.archetypeRoboticTooltipTitle, "Robotic", this.archetypeRoboticTooltip, true);
			// The special-trait bodies only had %race% replaced. They get no %amt% or %bonus%
			// pass, so any such placeholder in their templates is registered exactly as written.
			MainUI.tooltips.Register(this.ancient, this.ancientTooltipTitle, "[Special]", this.ancientTooltip, true);
			MainUI.tooltips.Register(this.creative, this.creativeTooltipTitle, "[Special]", this.creativeTooltip, true);
			MainUI.tooltips.Register(this.eatscoal, this.eatscoalTooltipTitle, "[Special]", this.eatscoalTooltip, true);
			MainUI.tooltips.Register(this.blackmarket, this.blackmarketTooltipTitle, "[Special]", this.blackmarketTooltip, true);
			MainUI.tooltips.Register(this.lithovore, this.lithovoreTooltipTitle, "[Special]", this.lithovoreTooltip, true);
			MainUI.tooltips.Register(this.lucky, this.luckyTooltipTitle, "[Special]", this.luckyTooltip, true);
			MainUI.tooltips.Register(this.unlucky, this.unluckyTooltipTitle, "[Special]", this.unluckyTooltip, true);
			MainUI.tooltips.Register(this.orbitalScan, this.orbitalScanTooltipTitle, "[Special]", this.orbitalScanTooltip, true);
			MainUI.tooltips.Register(this.telepathic, this.telepathicTooltipTitle, "[Special]", this.telepathicTooltip, true);
			MainUI.tooltips.Register(this.transdimensional, this.transdimensionalTooltipTitle, "[Special]", this.transdimensionalTooltip, true);
			MainUI.tooltips.Register(this.uncreative, this.uncreativeTooltipTitle, "[Special]", this.uncreativeTooltip, true);
			MainUI.tooltips.Register(this.warlord, this.warlordTooltipTitle, "[Special]", this.warlordTooltip, true);
			MainUI.tooltips.Register(this.homePlanetShipCruiser, this.homePlanetShipCruiserTooltipTitle, "[Special]", this.homePlanetShipCruiserTooltip, true);
			// Numeric traits pass the computed amount string as the side label.
			MainUI.tooltips.Register(this.armourHP, this.armourHPTooltipTitle, armourHPAmount, this.armourHPTooltip, true);
			MainUI.tooltips.Register(this.armourRegen, this.armourRegenTooltipTitle, armourRegenAmount, this.armourRegenTooltip, true);
			MainUI.tooltips.Register(this.shieldHP, this.shieldHPTooltipTitle, shieldHPAmount, this.shieldHPTooltip, true);
			MainUI.tooltips.Register(this.shieldRegen, this.shieldRegenTooltipTitle, shieldRegenAmount, this.shieldRegenTooltip, true);
			MainUI.tooltips.Register(this.combatSpeed, this.combatSpeedTooltipTitle, combatSpeedAmount, this.combatSpeedTooltip, true);
			MainUI.tooltips.Register(this.beamDamage, this.beamDamageTooltipTitle, beamDamageAmount, this.beamDamageTooltip, true);
			MainUI.tooltips.Register(this.projectileDamage, this.projectileDamageTooltipTitle, projectileDamageAmount, this.projectileDamageTooltip, true);
			MainUI.tooltips.Register(this.droneDamage, this.droneDamageTooltipTitle, droneDamageAmount, this.droneDamageTooltip, true);
			MainUI.tooltips.Register(this.missileDamage, this.missileDamageTooltipTitle, missileDamageAmount, this.missileDamageTooltip, true);
			MainUI.tooltips.Register(this.tax, this.taxTooltipTitle, taxAmount, this.taxTooltip, true);
			MainUI.tooltips.Register(this.scanRange, this.scanRangeTooltipTitle, scanRangeAmount, this.scanRangeTooltip, true);
			MainUI.tooltips.Register(this.spying, this.spyingTooltipTitle, spyingAmount, this.spyingTooltip, true);
			MainUI.tooltips.Register(this.research, this.researchTooltipTitle, researchAmount, this.researchTooltip, true);
			MainUI.tooltips.Register(this.growthRate, this.growthRateTooltipTitle, growthRateAmount, this.growthRateTooltip, true);
			MainUI.tooltips.Register(this.metalProduction, this.metalProductionTooltipTitle, metalProductionAmount, this.metalProductionTooltip, true);
			MainUI.tooltips.Register(this.foodProduction, this.foodProductionTooltipTitle, foodProductionAmount, this.foodProductionTooltip, true);
			MainUI.tooltips.Register(this.moraleBonus, this.moraleBonusTooltipTitle, moraleBonusAmount, this.moraleBonusTooltip, true);
			MainUI.tooltips.Register(this.groundCombat, this.groundCombatTooltipTitle, groundCombatAmount, this.groundCombatTooltip, true);
			MainUI.tooltips.Register(this.diplomacy, this.diplomacyTooltipTitle, diplomacyAmount, this.diplomacyTooltip, true);
			// Homeworld labels are the bare counts, so a coal count of 6 is labelled "6", with no
			// sign or percent.
			MainUI.tooltips.Register(this.homeworldAncientRuins, this.homeworldAncientRuinsTooltipTitle, homeworldAncientRuinsAmount, this.homeworldAncientRuinsTooltip, true);
			MainUI.tooltips.Register(this.homeworldCoal, this.homeworldCoalTooltipTitle, homeworldCoalAmount, this.homeworldCoalTooltip, true);
			MainUI.tooltips.Register(this.homeworldFood, this.homeworldFoodTooltipTitle, homeworldFoodAmount, this.homeworldFoodTooltip, true);
			MainUI.tooltips.Register(this.homeworldGold, this.homeworldGoldTooltipTitle, homeworldGoldAmount, this.homeworldGoldTooltip, true);
			MainUI.tooltips.Register(this.homeworldOre, this.homeworldOreTooltipTitle, homeworldOreAmount, this.homeworldOreTooltip, true);
			MainUI.tooltips.Register(this.homeworldUranium, this.homeworldUraniumTooltipTitle, homeworldUraniumAmount, this.homeworldUraniumTooltip, true);
		}

		/// <summary>
		/// Called by the new-game input handler when the galaxy window reports a change, with
		/// numPlayers set to one more than the window's race setting. Each call replaces the
		/// preview galaxy with a newly generated one, so every change to a setting runs a full
		/// generation. mapis2D is passed both to the constructor and to GenerateGalaxy.
		/// </summary>
		private void UpdateGalaxy(Galaxy.GalaxySize galaxySize, Galaxy.GalaxyAge galaxyAge, Galaxy.GalaxyType galaxyType, int numPlayers, int gasColour, bool mapis2D)
		{
			// A new Random is seeded from the clock, so two calls very close together can produce
			// the same preview.
			Random random = new Random();
			// Placeholder races are picked before the galaxy is built so generation has one per
			// player.
			Level.FakePickRaces(numPlayers);
			// The seed is a random number from 12345 to 54320 turned into a string, so each
			// preview gets a different layout.
			this.galaxy = new Galaxy(string.Concat(random.Next(12345, 54321)), galaxyAge, galaxySize, galaxyType, mapis2D, false, gasColour, Galaxy.RevenantAttackType.Off);
			// Level.galaxy and the galaxy screen are updated only after generation finishes, so a
			// half-built galaxy is never rendered.
			this.galaxy.GenerateGalaxy(false, false, Level.EmpireAge.PreWarp, mapis2D, false, true);
			// From here, this.galaxy and Level.galaxy refer to the same object, so any later
			// change made through either one is seen by both.
			Level.galaxy = this.galaxy;
			// The star field and sector grid are rebuilt to match the new galaxy, and must follow
			// the assignment to Level.galaxy above.
			Game1.galaxyScreen.BuildStarField();
			Game1.galaxyScreen.SetUpSectorGrid(0f);
		}
	}
}
