/*
 * Builds the main menu's race-trait icons, gives each one a title and a description template,
 * keeps a second copy of every template, and registers each icon with the shared tooltip registry
 * on MainUI. LoadRaceIconsAndTooltips works in four fixed passes over the same traits: create the
 * ColouredUIElement icons, assign the titles, assign the texts and their copies, then call
 * MainUI.tooltips.Register once per icon. Registration has to come last because it receives the
 * element objects and the string values as they are at call time. Many texts carry %race%, %amt%
 * and %bonus% tokens that stay literal throughout this method. LoadContent does nothing, and
 * Update only forwards to GameScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
    public partial class MainMenuScreen : GameScreen
    {
        /// <summary>
        /// Each call replaces every icon field with a new ColouredUIElement and registers the new
        /// objects, so any object read from these fields before the call is not the one registered
        /// afterwards. No step checks whether a field was already set. Neither LoadContent nor
        /// Update below calls this method, so it must run on some other path before the icons or
        /// their tooltips are used.
        /// </summary>
        private void LoadRaceIconsAndTooltips()
        {
            #region Load Race Traits
            // Every icon is built with the same empty strings and the same two zeros, so the icons
            // differ only in their image path under RaceStatIcons. blank loads the same Uncreative
            // path as uncreative further down. It is the only element in this method that gets no
            // title, no text and no Register call.
            blank = new ColouredUIElement("", "\\RaceStatIcons\\Uncreative", "", 0, 0);
            // The four archetype icons share one title below and are told apart only by their
            // texts, which contain no tokens.
            archetypeAquatic = new ColouredUIElement("", "\\RaceStatIcons\\Archetype Aquatic", "", 0, 0);
            archetypeHumanoid = new ColouredUIElement("", "\\RaceStatIcons\\Archetype Humanoid", "", 0, 0);
            archetypeReptilian = new ColouredUIElement("", "\\RaceStatIcons\\Archetype Reptilian", "", 0, 0);
            archetypeRobotic = new ColouredUIElement("", "\\RaceStatIcons\\Archetype Robotic", "", 0, 0);

            // Ship combat stat icons. Each has a matching title and a template that uses %race%
            // and %amt%. The HP and damage texts also use %bonus%, while the regeneration and
            // speed texts do not.
            armourHP = new ColouredUIElement("", "\\RaceStatIcons\\Armour HP", "", 0, 0);
            armourRegen = new ColouredUIElement("", "\\RaceStatIcons\\Armour Regeneration", "", 0, 0);
            shieldHP = new ColouredUIElement("", "\\RaceStatIcons\\Shield HP", "", 0, 0);
            shieldRegen = new ColouredUIElement("", "\\RaceStatIcons\\Shield Regeneration", "", 0, 0);
            combatSpeed = new ColouredUIElement("", "\\RaceStatIcons\\Combat Speed", "", 0, 0);
            beamDamage = new ColouredUIElement("", "\\RaceStatIcons\\Beam Weapon Damage", "", 0, 0);
            projectileDamage = new ColouredUIElement("", "\\RaceStatIcons\\Projectile Weapon Damage", "", 0, 0);
            droneDamage = new ColouredUIElement("", "\\RaceStatIcons\\Drone Weapon Damage", "", 0, 0);
            missileDamage = new ColouredUIElement("", "\\RaceStatIcons\\Missile Weapon Damage", "", 0, 0);

            // Fixed racial traits. Every template in this group uses only the %race% token, so no
            // amount is ever substituted into them.
            creative = new ColouredUIElement("", "\\RaceStatIcons\\Creative", "", 0, 0);
            // ancient loads the Creative image path, so the two traits show the same picture, and
            // replacing that one image file changes both icons.
            ancient = new ColouredUIElement("", "\\RaceStatIcons\\Creative", "", 0, 0);
            eatscoal = new ColouredUIElement("", "\\RaceStatIcons\\Eats Coal", "", 0, 0);
            // blackmarket loads the Hardy image path, and its template copy is later stored in
            // hardyTooltipOriginal. In this method, Hardy and black market therefore refer to the
            // same icon and text.
            blackmarket = new ColouredUIElement("", "\\RaceStatIcons\\Hardy", "", 0, 0);
            lithovore = new ColouredUIElement("", "\\RaceStatIcons\\Lithovore", "", 0, 0);
            lucky = new ColouredUIElement("", "\\RaceStatIcons\\Lucky", "", 0, 0);
            unlucky = new ColouredUIElement("", "\\RaceStatIcons\\Unlucky", "", 0, 0);
            orbitalScan = new ColouredUIElement("", "\\RaceStatIcons\\Orbital Scan", "", 0, 0);
            telepathic = new ColouredUIElement("", "\\RaceStatIcons\\Telepathic", "", 0, 0);
            transdimensional = new ColouredUIElement("", "\\RaceStatIcons\\Transdimensional", "", 0, 0);
            // Same image path as blank above, so the two elements show the same picture even
            // though only this one gets a tooltip.
            uncreative = new ColouredUIElement("", "\\RaceStatIcons\\Uncreative", "", 0, 0);
            warlord = new ColouredUIElement("", "\\RaceStatIcons\\Warlord", "", 0, 0);

            // The image is named after a crashed cruiser, but the title reads Crashed Escort
            // Ships. Its text uses only %race%.
            homePlanetShipCruiser = new ColouredUIElement("", "\\RaceStatIcons\\Homeworld Crashed Cruiser", "", 0, 0);

            // Economy, intelligence and society stat icons. Every template in this group uses
            // %race%, %amt% and %bonus%, except scanRange, whose text has ly written directly
            // after %amt% and has no %bonus%.
            tax = new ColouredUIElement("", "\\RaceStatIcons\\Tax", "", 0, 0);
            scanRange = new ColouredUIElement("", "\\RaceStatIcons\\Scan Range", "", 0, 0);
            spying = new ColouredUIElement("", "\\RaceStatIcons\\Spying", "", 0, 0);
            research = new ColouredUIElement("", "\\RaceStatIcons\\Research", "", 0, 0);
            growthRate = new ColouredUIElement("", "\\RaceStatIcons\\Population Growth Rate", "", 0, 0);
            metalProduction = new ColouredUIElement("", "\\RaceStatIcons\\Metal Production", "", 0, 0);
            foodProduction = new ColouredUIElement("", "\\RaceStatIcons\\Food Production", "", 0, 0);
            // moraleBonus loads the Infrastructure Maintenance Cost image, while its title and
            // text describe morale. Changing that image therefore changes the picture shown for
            // the morale trait.
            moraleBonus = new ColouredUIElement("", "\\RaceStatIcons\\Infrastructure Maintenance Cost", "", 0, 0);
            groundCombat = new ColouredUIElement("", "\\RaceStatIcons\\Ground Combat", "", 0, 0);
            diplomacy = new ColouredUIElement("", "\\RaceStatIcons\\Diplomacy", "", 0, 0);

            // Homeworld start bonuses. The Ancient Ruins, Coal and Gold texts use %amt%; the Food,
            // Ore and Uranium texts use only %race%.
            homeworldAncientRuins = new ColouredUIElement("", "\\RaceStatIcons\\Homeworld Ancient Ruins", "", 0, 0);
            homeworldCoal = new ColouredUIElement("", "\\RaceStatIcons\\Homeworld Coal", "", 0, 0);
            homeworldFood = new ColouredUIElement("", "\\RaceStatIcons\\Homeworld Food", "", 0, 0);
            homeworldGold = new ColouredUIElement("", "\\RaceStatIcons\\Homeworld Gold", "", 0, 0);
            homeworldOre = new ColouredUIElement("", "\\RaceStatIcons\\Homeworld Ore", "", 0, 0);
            homeworldUranium = new ColouredUIElement("", "\\RaceStatIcons\\Homeworld Uranium", "", 0, 0);
            #endregion

            // Titles are passed to Register as its second argument. All four archetypes get the
            // same title, Archetype.
            archetypeAquaticTooltipTitle = "Archetype";
            archetypeHumanoidTooltipTitle = "Archetype";
            archetypeReptilianTooltipTitle = "Archetype";
            archetypeRoboticTooltipTitle = "Archetype";
            armourHPTooltipTitle = "Armour Hitpoints";
            armourRegenTooltipTitle = "Armour Regeneration";
            shieldHPTooltipTitle = "Shield Hitpoints";
            shieldRegenTooltipTitle = "Shield Regeneration";
            combatSpeedTooltipTitle = "Combat Speed";
            beamDamageTooltipTitle = "Beam Weapon Damage";
            projectileDamageTooltipTitle = "Projectile Weapon Damage";
            droneDamageTooltipTitle = "Drone Weapon Damage";
            missileDamageTooltipTitle = "Missile Weapon Damage";
            ancientTooltipTitle = "Ancient";
            creativeTooltipTitle = "Creative";
            eatscoalTooltipTitle = "Internal Combustion";
            blackmarketTooltipTitle = "Black Market";
            lithovoreTooltipTitle = "Lithovore";
            luckyTooltipTitle = "Lucky";
            unluckyTooltipTitle = "Unlucky";
            orbitalScanTooltipTitle = "Orbital Scan";
            telepathicTooltipTitle = "Telepathic";
            transdimensionalTooltipTitle = "Transdimensional";
            uncreativeTooltipTitle = "Uncreative";
            warlordTooltipTitle = "Warlord";
            // The title here differs from both the field name and the image name, so it can only
            // be found by the value of homePlanetShipCruiserTooltipTitle.
            homePlanetShipCruiserTooltipTitle = "Crashed Escort Ships";
            taxTooltipTitle = "Tax Generation";
            scanRangeTooltipTitle = "Scan Range";
            spyingTooltipTitle = "Spying";
            researchTooltipTitle = "Research";
            growthRateTooltipTitle = "Population Growth";
            metalProductionTooltipTitle = "Metal Production";
            foodProductionTooltipTitle = "Food Production";
            moraleBonusTooltipTitle = "Bonus Morale";
            groundCombatTooltipTitle = "Ground Combat";
            diplomacyTooltipTitle = "Diplomacy";
            homeworldAncientRuinsTooltipTitle = "Homeworld: Ancient Ruins";
            homeworldCoalTooltipTitle = "Homeworld: Extra Coal";
            homeworldGoldTooltipTitle = "Homeworld: Extra Gold";
            homeworldUraniumTooltipTitle = "Homeworld: Extra Uranium";
            homeworldFoodTooltipTitle = "Homeworld: Organic Rich";
            homeworldOreTooltipTitle = "Homeworld: Mineral Rich";

            // Archetype texts have no tokens, so they read the same for every race and need no
            // substitution before display.
            archetypeAquaticTooltip = "Aquatic races build their cities in Ocean environments. They plant Coral Reefs which start out empty but grow deposits of metallic coral or clusters of fish over time. Aquatic coral infrastructure can only be built in Ocean environments and takes up a lot of space.";
            archetypeHumanoidTooltip = "Humanoid races build their cities in Terran environments, and can efficiently farm Terran hexes. They harvest deposits on the planet with industrial infrastructure such as the Ore Refinery.";
            archetypeReptilianTooltip = "Reptilian races build their cities in Desert environments, and can efficiently farm Desert hexes. Reptiles suffer a 50% decrease in population growth rate, but each city contains a Brood Hatchery that increases population growth by 15%. Specialised hatcheries that produce workers, soldiers or scientists can be unlocked through research.";
            archetypeRoboticTooltip = "Robotic races build their cities in Ice environments and consume energy cells instead of food. Robot planets always have 100% health and morale ratings, but don't generate any tax and must make money by mining the cryptocurrency ByteCoin.";
            // Stat texts are templates whose %race%, %amt% and %bonus% tokens are left as literal
            // characters. For example, armourHPTooltip is registered below beginning with "%race%
            // gain a %amt% %bonus%" exactly as written, because nothing in this method replaces
            // the tokens.
            armourHPTooltip = "%race% gain a %amt% %bonus% to the armour hitpoints of all ships. Races with penalties to armour hitpoints have a poor understanding of metallurgy, while those with bonuses have advanced metallurgical knowledge.";
            armourRegenTooltip = "The crashed %race% ship was equipped with an autonomous nano-regeneration unit, which can be reproduced and equipped to all ships. Ships belonging to %race% automatically regenerate %amt% of their armour hitpoints each round in fleet combat.";
            shieldHPTooltip = "%race% gain a %amt% %bonus% to the shield hitpoints of all ships. Races with penalties to shield hitpoints have a poor understanding of force field physics, while those with bonuses have advanced knowledge in the field of repulsive kinetics.";
            shieldRegenTooltip = "The crashed %race% ship was equipped with a regenerative shield matrix, which survived the crash and can be reproduced. Ships belonging to %race% automatically regenerate an additional %amt% of their shield hitpoints each round in fleet combat.";
            combatSpeedTooltip = "The crashed %race% ship was equipped with an efficient thruster assembly, which survived the crash and can be reproduced. Ships belonging to %race% gain %amt% speed in fleet combat.";
            beamDamageTooltip = "The crashed %race% ship was equipped with a Continuous Laser Beam. The focusing lens has survived the crash and can be reproduced, granting all ships belonging to %race% a %amt% %bonus% to damage with beam weapons.";
            projectileDamageTooltip = "The crashed %race% ship was equipped with a Magnetic Rail Gun. The magnetic coil has survived the crash and can be reproduced, granting all ships belonging to %race% a %amt% %bonus% to damage with projectile weapons.";
            droneDamageTooltip = "The crashed %race% ship was equipped with a squadron of Fighters. One of the fighters survived the crash largely in tact, providing a template for weapon miniaturisation. All ships belonging to %race% a %amt% %bonus% to damage with drone weapons.";
            missileDamageTooltip = "The crashed %race% ship was equipped with a Nuclear Missile Launcher. The warheads have been destroyed, but the launcher assembly has survived the crash and can be reproduced, granting all ships belonging to %race% a %amt% %bonus% to damage with missile weapons.";
            // The unit ly follows %amt% with no space. Replacing %amt% with 3 would give "a bonus
            // of 3ly", so any value put in for %amt% here must not carry its own unit.
            scanRangeTooltip = "The crashed %race% ship was equipped with a powerful sensor array, part of which survived the crash. As a result, %race% get a bonus of %amt%ly to scan range around all colonies.";
            creativeTooltip = "%race% are natural scientists with a keen creative streak, allowing them to consider multiple applications of the same research field. At any point where the tech trees split off, Creative races can research any option without locking off the others, allowing them to come back and research all alternative technologies.";
            // The +25% figure is written into the text itself rather than supplied through %amt%,
            // so changing that bonus means editing this string.
            ancientTooltip = "%race% are ancient, with a long recorded history going back thousands of years. They have a firmer grasp of Ancient Ruins and gain a +25% boost to the research bonus from all Artifact Excavations.";
            eatscoalTooltip = "%race% burn fossil fuel pellets in an internal combustion engine instead of running on energy cells. Several specialised robotic technologies in the technology trees are replaced with different technologies that offer alternative power sources.";
            blackmarketTooltip = "%race% have a highly developed instinct for trade and barter. The money generated each turn by the Industrial Market, Energy Market, and Agricultural Market are doubled, and the cost of rushing ship production by purchasing it on the open market is reduced by 25%.";
            lithovoreTooltip = "%race% don't eat food at all. NOT IMPLEMENTED";
            luckyTooltip = "%race% are naturally lucky, suffering fewer planetary disasters and more positive events than other races. Lucky races will are also more likely to have positive Temporal Rifts spawn in their territory and tend to be overlooked by the Revenants.";
            unluckyTooltip = "%race% are naturally unlucky, suffering more planetary disasters than usual and fewer positive events. Unlucky races are also more likely to have harmful Temporal Rifts spawn in their territory and may be more frequently attacked by Revenants.";
            orbitalScanTooltip = "The %race%'s ship managed to fire a probe into orbit before crash-landing on the planet. They start the game with their homeworld completely scanned, revealing all deposits on the planet.";
            // The +20% is literal text. Unlike the stat templates, this one has no %amt% token for
            // it.
            telepathicTooltip = "%race% have natural telepathic abilities, providing a +20% bonus to all diplomatic actions and an almost complete immunity to enemy spies.";
            // The +2ly/turn value is literal text, not a token.
            transdimensionalTooltip = "%race% have an awareness that extends beyond our dimension, allowing them to see shortcuts through space other races would miss. Transdimensional races gain +2ly/turn to the FTL speed of all ships and warp missiles, and all wormholes are visible to them at the start of the game.";
            uncreativeTooltip = "%race% are a closed-minded people with rigid thought patterns. At any point where the tech trees split off into multiple paths, only one path will be unlocked at random and all other paths will be unavailable for research.";
            // The +15, +1 and -5% figures are literal text. Only %race% is a token in this
            // template.
            warlordTooltip = "%race% are natural strategists and at their best during war. Warlord races are produce more Elite ship crew members, train new ground troops at double speed, and get a +15 ground combat bonus when defending against enemy troops. They also gain +1 command point for each star system colonised, but suffer from a -5% morale penalty for each city without a Military Barracks.";
            taxTooltip = "%race% have a %amt% %bonus% to tax generation within their cities. Races with bonuses to tax generation have advanced understanding of economic theory, while those with penalties lose money through poor economic policies and corruption";
            spyingTooltip = "%race% have a %amt% %bonus% to all spying actions. Races with bonuses to spying are skilled at the art of sabotage and avoiding detection, while those with penalties find it difficult to complete missions without being noticed.";
            researchTooltip = "%race% have a %amt% %bonus% to research. Races with bonuses to research are naturally intelligent and logical, while those with penalties naturally struggle with complex concepts and the scientific method.";
            growthRateTooltip = "%race% have a %amt% %bonus% to population growth rates on all planets. Races with bonuses to population growth rates have short reproduction cycles and longer lifespans, while those with penalties may have high infant mortality rates or slow reproductive cycles.";
            metalProductionTooltip = "%race% have a %amt% %bonus% to all metal production. Races with bonuses to metal production are naturally industrious and can work long hours, while those with penalties are too physically weak for sustained manual labour.";
            foodProductionTooltip = "%race% have a %amt% %bonus% to all food production. Races with bonuses to food production are natural farmers with advanced agricultural knowledge, while those with penalties have always relied on importing food and struggle to grow their own.";
            moraleBonusTooltip = "%race% has a %amt% %bonus% to morale on all planets, making increased citizen tax possible. Races with bonuses to morale tend to work together toward common goals and thrive in the face of adversity, while those with penalties are selfish and easily discouraged.";
            groundCombatTooltip = "%race% have a %amt% %bonus% to ground combat. Races with bonuses to ground combat have high strength and endurance on the battlefield, while those with penalties are physically weaker and have always relied on technology to make up the difference.";
            diplomacyTooltip = "%race% have a %amt% %bonus% to its base diplomatic rating with other races. Races with bonuses to diplomacy have great powers of persuasion and command of language, while those with penalties have had little diplomatic experience with other races.";
            // This text begins with the %race% token immediately followed by "ship", with no
            // possessive, unlike the homeworld texts that follow it.
            homePlanetShipCruiserTooltip = "%race% ship that was pulled back in time was accompanied by additional ships that managed to survive the temporal transition and crashed near your damaged vessel. As a result, there are two crashed ships near your starting city that provide a huge starting boost in research instead of just one.";
            homeworldAncientRuinsTooltip = "The %race%'s ship has crash-landed on the ancient homeworld of a once technologically impressive race. Their new homeworld has %amt% additional Ancient Ruins on it that will provide bonus research and could uncover a powerful piece of ancient infrastructure.";
            homeworldCoalTooltip = "The planet that the %race%'s ship has crash-landed on has %amt% additional Fossil Fuel deposits.";
            homeworldFoodTooltip = "The planet that the %race%'s ship has crash-landed on is organic rich and will contain larger areas of Fertile Soil to help with farming.";
            homeworldGoldTooltip = "The planet that the %race%'s ship has crash-landed on has %amt% Gold Deposits that will provide additional money per turn when harvested with an Ore Refinery.";
            homeworldOreTooltip = "The planet that the %race%'s ship has crash-landed on is mineral rich and will contain larger Ore deposits than usual.";
            homeworldUraniumTooltip = "The planet that the %race%'s ship has crash-landed on has an additional Uranium deposit.";

            // Copies of every template, taken after the texts are assigned and before
            // registration. C# strings are immutable, so assigning new text to a tooltip field
            // later leaves these copies holding the untouched templates with their tokens. The ??
            // "" fallback cannot trigger here, because each source field was given a non-null
            // literal a few lines above.
            archetypeAquaticTooltipOriginal = archetypeAquaticTooltip ?? "";
            archetypeHumanoidTooltipOriginal = archetypeHumanoidTooltip ?? "";
            archetypeReptilianTooltipOriginal = archetypeReptilianTooltip ?? "";
            archetypeRoboticTooltipOriginal = archetypeRoboticTooltip ?? "";
            armourHPTooltipOriginal = armourHPTooltip ?? "";
            armourRegenTooltipOriginal = armourRegenTooltip ?? "";
            shieldHPTooltipOriginal = shieldHPTooltip ?? "";
            shieldRegenTooltipOriginal = shieldRegenTooltip ?? "";
            combatSpeedTooltipOriginal = combatSpeedTooltip ?? "";
            beamDamageTooltipOriginal = beamDamageTooltip ?? "";
            projectileDamageTooltipOriginal = projectileDamageTooltip ?? "";
            droneDamageTooltipOriginal = droneDamageTooltip ?? "";
            missileDamageTooltipOriginal = missileDamageTooltip ?? "";
            scanRangeTooltipOriginal = scanRangeTooltip ?? "";
            ancientTooltipOriginal = ancientTooltip ?? "";
            creativeTooltipOriginal = creativeTooltip ?? "";
            eatscoalTooltipOriginal = eatscoalTooltip ?? "";
            // The black-market template is copied into hardyTooltipOriginal. No field named after
            // black market receives a copy in this method.
            hardyTooltipOriginal = blackmarketTooltip ?? "";
            lithovoreTooltipOriginal = lithovoreTooltip ?? "";
            luckyTooltipOriginal = luckyTooltip ?? "";
            unluckyTooltipOriginal = unluckyTooltip ?? "";
            orbitalScanTooltipOriginal = orbitalScanTooltip ?? "";
            telepathicTooltipOriginal = telepathicTooltip ?? "";
            transdimensionalTooltipOriginal = transdimensionalTooltip ?? "";
            uncreativeTooltipOriginal = uncreativeTooltip ?? "";
            warlordTooltipOriginal = warlordTooltip ?? "";
            homePlanetShipCruiserTooltipOriginal = homePlanetShipCruiserTooltip ?? "";
            taxTooltipOriginal = taxTooltip ?? "";
            spyingTooltipOriginal = spyingTooltip ?? "";
            researchTooltipOriginal = researchTooltip ?? "";
            growthRateTooltipOriginal = growthRateTooltip ?? "";
            metalProductionTooltipOriginal = metalProductionTooltip ?? "";
            foodProductionTooltipOriginal = foodProductionTooltip ?? "";
            moraleBonusTooltipOriginal = moraleBonusTooltip ?? "";
            groundCombatTooltipOriginal = groundCombatTooltip ?? "";
            diplomacyTooltipOriginal = diplomacyTooltip ?? "";
            homeworldAncientRuinsTooltipOriginal = homeworldAncientRuinsTooltip ?? "";
            homeworldCoalTooltipOriginal = homeworldCoalTooltip ?? "";
            homeworldFoodTooltipOriginal = homeworldFoodTooltip ?? "";
            homeworldGoldTooltipOriginal = homeworldGoldTooltip ?? "";
            homeworldOreTooltipOriginal = homeworldOreTooltip ?? "";
            // The homeworld copies are taken in the same order as the texts above, but the order
            // does not matter, because each line copies a different field.
            homeworldUraniumTooltipOriginal = homeworldUraniumTooltip ?? "";

            // The archetype icons use the Register overload that takes a title and a text only.
            // Every other trait below passes an extra "???" between its title and its text.
            // Register receives the string values held at this moment, so assigning a new value to
            // a tooltip field afterwards does not change what these calls passed.
            MainUI.tooltips.Register(archetypeAquatic, archetypeAquaticTooltipTitle, archetypeAquaticTooltip, true);
            MainUI.tooltips.Register(archetypeHumanoid, archetypeHumanoidTooltipTitle, archetypeHumanoidTooltip, true);
            MainUI.tooltips.Register(archetypeReptilian, archetypeReptilianTooltipTitle, archetypeReptilianTooltip, true);
            MainUI.tooltips.Register(archetypeRobotic, archetypeRoboticTooltipTitle, archetypeRoboticTooltip, true);
            // Each call pairs an element with its own title and text fields, and these arguments
            // are the only link between them. Passing one trait's fields next to another's element
            // would attach the wrong tooltip without any error. Every element must already be
            // constructed above, or Register would receive null.
            MainUI.tooltips.Register(armourHP, armourHPTooltipTitle, "???", armourHPTooltip, true);
            MainUI.tooltips.Register(armourRegen, armourRegenTooltipTitle, "???", armourRegenTooltip, true);
            MainUI.tooltips.Register(shieldHP, shieldHPTooltipTitle, "???", shieldHPTooltip, true);
            MainUI.tooltips.Register(shieldRegen, shieldRegenTooltipTitle, "???", shieldRegenTooltip, true);
            MainUI.tooltips.Register(combatSpeed, combatSpeedTooltipTitle, "???", combatSpeedTooltip, true);
            MainUI.tooltips.Register(beamDamage, beamDamageTooltipTitle, "???", beamDamageTooltip, true);
            MainUI.tooltips.Register(projectileDamage, projectileDamageTooltipTitle, "???", projectileDamageTooltip, true);
            MainUI.tooltips.Register(droneDamage, droneDamageTooltipTitle, "???", droneDamageTooltip, true);
            MainUI.tooltips.Register(missileDamage, missileDamageTooltipTitle, "???", missileDamageTooltip, true);
            MainUI.tooltips.Register(creative, creativeTooltipTitle, "???", creativeTooltip, true);
            MainUI.tooltips.Register(ancient, ancientTooltipTitle, "???", ancientTooltip, true);
            MainUI.tooltips.Register(eatscoal, eatscoalTooltipTitle, "???", eatscoalTooltip, true);
            MainUI.tooltips.Register(blackmarket, blackmarketTooltipTitle, "???", blackmarketTooltip, true);
            MainUI.tooltips.Register(lithovore, lithovoreTooltipTitle, "???", lithovoreTooltip, true);
            MainUI.tooltips.Register(lucky, luckyTooltipTitle, "???", luckyTooltip, true);
            MainUI.tooltips.Register(unlucky, unluckyTooltipTitle, "???", unluckyTooltip, true);
            MainUI.tooltips.Register(orbitalScan, orbitalScanTooltipTitle, "???", orbitalScanTooltip, true);
            MainUI.tooltips.Register(telepathic, telepathicTooltipTitle, "???", telepathicTooltip, true);
            MainUI.tooltips.Register(transdimensional, transdimensionalTooltipTitle, "???", transdimensionalTooltip, true);
            MainUI.tooltips.Register(uncreative, uncreativeTooltipTitle, "???", uncreativeTooltip, true);
            MainUI.tooltips.Register(warlord, warlordTooltipTitle, "???", warlordTooltip, true);
            MainUI.tooltips.Register(homePlanetShipCruiser, homePlanetShipCruiserTooltipTitle, "???", homePlanetShipCruiserTooltip, true);
            // The economy stats are registered in a different order from their field assignments.
            // Only the element-to-field pairing matters, not the sequence of calls.
            MainUI.tooltips.Register(tax, taxTooltipTitle, "???", taxTooltip, true);
            MainUI.tooltips.Register(scanRange, scanRangeTooltipTitle, "???", scanRangeTooltip, true);
            MainUI.tooltips.Register(spying, spyingTooltipTitle, "???", spyingTooltip, true);
            MainUI.tooltips.Register(research, researchTooltipTitle, "???", researchTooltip, true);
            MainUI.tooltips.Register(growthRate, growthRateTooltipTitle, "???", growthRateTooltip, true);
            MainUI.tooltips.Register(metalProduction, metalProductionTooltipTitle, "???", metalProductionTooltip, true);
            MainUI.tooltips.Register(foodProduction, foodProductionTooltipTitle, "???", foodProductionTooltip, true);
            MainUI.tooltips.Register(moraleBonus, moraleBonusTooltipTitle, "???", moraleBonusTooltip, true);
            MainUI.tooltips.Register(groundCombat, groundCombatTooltipTitle, "???", groundCombatTooltip, true);
            MainUI.tooltips.Register(diplomacy, diplomacyTooltipTitle, "???", diplomacyTooltip, true);
            // All six homeworld icons are registered with texts that still hold their raw tokens.
            MainUI.tooltips.Register(homeworldAncientRuins, homeworldAncientRuinsTooltipTitle, "???", homeworldAncientRuinsTooltip, true);
            MainUI.tooltips.Register(homeworldCoal, homeworldCoalTooltipTitle, "???", homeworldCoalTooltip, true);
            MainUI.tooltips.Register(homeworldFood, homeworldFoodTooltipTitle, "???", homeworldFoodTooltip, true);
            MainUI.tooltips.Register(homeworldGold, homeworldGoldTooltipTitle, "???", homeworldGoldTooltip, true);
            MainUI.tooltips.Register(homeworldOre, homeworldOreTooltipTitle, "???", homeworldOreTooltip, true);
            MainUI.tooltips.Register(homeworldUranium, homeworldUraniumTooltipTitle, "???", homeworldUraniumTooltip, true);
        }

        /// <summary>
        /// Overrides GameScreen.LoadContent with an empty body, so the base LoadContent is not
        /// called for this screen and nothing here builds the race icons.
        /// </summary>
        public override void LoadContent()
        {

        }

        /// <summary>
        /// Adds no per-frame behaviour of its own. The base call is its only step, and both focus
        /// flags are passed through unchanged.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Removing this call would stop GameScreen.Update from running for this screen on
            // every frame.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
    }
}
