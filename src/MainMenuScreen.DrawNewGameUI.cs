/*
 * Draws the race-selection step of the new-game menu: the back and next buttons, the galaxy and
 * race windows, and, while the race window is transitioning in, one layer per race that crossfades
 * by that race's alphas entry. Each visible layer shows a header image, the race's lore in a box,
 * and a left-to-right row of trait icons near the bottom of the screen. A single cursor,
 * specialStart, advances after each icon, so the order of the if blocks fixes the row order. All
 * drawing goes through one immediate-mode batch, so later calls paint over earlier ones.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Predestination;

namespace Predestination
{
    public partial class MainMenuScreen : GameScreen
    {
		public void DrawNewGameUI(ref GameTime gameTime)
		{
			// Ratios of the current resolution to a 1920x1080 reference; at 2560x1080, widthscale
			// is 1.333 and heightscale is 1.0.
			var widthscale = (float)GameOptions.screenWidth / 1920;
			var heightscale = (float)GameOptions.screenHeight / 1080;
			// s2 starts as the smaller ratio (1.0 in that example); inside the race loop it is
			// replaced by the larger one before the header is scaled with it.
			var s2 = widthscale;
			if (widthscale > heightscale)
				s2 = heightscale;
			// Base gap in pixels, used to place the back button and the trait row and to offset
			// the +/- markers; uiScale 1.5 gives 15.
			var spacing = (int)(Shared.uiScale * 10);

			// Immediate sort mode sends each draw as it is issued, so draw order here is paint
			// order: buttons and windows first, race layers on top of them.
			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
			// The back button is moved every frame to sit level with the next button, two gaps in
			// from the left edge. This must happen before specialStart is computed, because
			// specialStart reads backButton.bounds.Right.
			backButton.Move(spacing * 2, nextButton.bounds.Y);
			backButton.Draw();
			nextButton.Draw();

			galaxyWindow.Draw(Color.White, GameOptions.uiColour);
			raceSelectWindow.Draw(Color.White, GameOptions.uiColour);

			// Race layers only appear once the race window's transition is above zero; at 0 the
			// whole loop is skipped.
			if (raceSelectWindow.transition > 0f)
			{
				for (var i = 0; i < raceSelectWindow.races.Count; i++)
				{
					// Races whose crossfade weight has reached zero are skipped, so only races
					// with some opacity are drawn. alphas must have at least as many entries as
					// races. Every layer uses the same positions, so overlapping races blend by
					// their alphas.
					if (alphas[i] <= 0f) continue;
					// The header is scaled by the larger resolution ratio, so on a wide screen it
					// grows with width rather than height.
					s2 = Math.Max(widthscale, heightscale);
					var race = raceSelectWindow.races[i];
					// Opacity falls off quadratically with the window transition and is weighted
					// by this race's own fade: transition 0.5 with alpha 1 gives 0.25. The normal
					// colour, the green plus colour and the red minus colour all share this alpha.
					var col = new Color(1f, 1f, 1f, raceSelectWindow.transition * raceSelectWindow.transition * alphas[i]);
					var pcol = new Color(0.4f, 1f, 0.4f, raceSelectWindow.transition * raceSelectWindow.transition * alphas[i]);
					var ncol = new Color(1f, 0.4f, 0.4f, raceSelectWindow.transition * raceSelectWindow.transition * alphas[i]);
					// Anchor for the lore box, about 29% across and 35% down; at 1920x1080 that is
					// (548.6, 378).
					var headerpos = new Vector2(GameOptions.screenWidth / 3.5f, (int)(GameOptions.screenHeight * 0.35f));
					// Box of half the descBox texture size at the current UI scale, centred on
					// headerpos. For example, an 800x600 texture at uiScale 1 gives 400x300
					// starting at (348, 228).
					var descboxpos = new Rectangle((int)(headerpos.X - descBox.Width * 0.5f * Shared.uiScale * 0.5f), (int)(headerpos.Y - descBox.Height * 0.5f * Shared.uiScale * 0.5f), (int)(descBox.Width * Shared.uiScale * 0.5f), (int)(descBox.Height * Shared.uiScale * 0.5f));

					// Header image anchor in the same column, 15% down (162 at 1080 high).
					var headerposb = new Vector2(GameOptions.screenWidth / 3.5f, (int)(GameOptions.screenHeight * 0.15f));

					var race_header = raceSelectWindow.races[i].images.header;
					// The origin is the texture centre, so the header is centred on headerposb and
					// drawn at 1.25 times s2.
					SpriteBatchXNA.Draw(race_header, headerposb, new Rectangle(0,0,race_header.Width, race_header.Height), col, 0f,
						new Vector2(race_header.Width / 2, race_header.Height / 2), s2
						* 1.25f, SpriteEffects.None, 0f);

					// The text box keeps the same left edge but is pushed down 28 scaled pixels
					// and grown by a tenth using integer division, so 400x300 becomes 440x330.
					var descbox = new Rectangle(descboxpos.X, (int)(descboxpos.Y + Shared.uiScale * 28), descboxpos.Width + descboxpos.Width / 10, descboxpos.Height + descboxpos.Height / 10);

					// Lore is wrapped into that box at 14 point, in the race layer's faded colour.
					Shared.DrawTextInBox(14f, true, race.lore, descbox, col);

					// The trait row starts ten gaps right of the back button and ten gaps above
					// the bottom edge; at uiScale 1 on a 1080-high screen, y is 980.
					var specialStart = backButton.bounds.Right + spacing * 10;
					var specialHeight = GameOptions.screenHeight - spacing * 10;
					// Each archetype check compares against a single enum value, so at most one of
					// these four icons is drawn.
					if (race.archetype == Race.Archetype.Aquatic)
					{
						archetypeAquatic.Move(specialStart, specialHeight);
						archetypeAquatic.Draw(col, col);
						// Every icon in the row advances the cursor by archetypeAquatic's width
						// plus one gap, so all slots in the row share that width.
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.archetype == Race.Archetype.Humanoid)
					{
						archetypeHumanoid.Move(specialStart, specialHeight);
						archetypeHumanoid.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.archetype == Race.Archetype.Reptilian)
					{
						archetypeReptilian.Move(specialStart, specialHeight);
						archetypeReptilian.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.archetype == Race.Archetype.Robotic)
					{
						archetypeRobotic.Move(specialStart, specialHeight);
						archetypeRobotic.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}

					// Boolean traits come next; each adds an icon with no plus or minus marker.
					if (race.ancient)
					{
						ancient.Move(specialStart, specialHeight);
						ancient.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.creative)
					{
						creative.Move(specialStart, specialHeight);
						creative.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.eatscoal)
					{
						eatscoal.Move(specialStart, specialHeight);
						eatscoal.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.blackMarket)
					{
						blackmarket.Move(specialStart, specialHeight);
						blackmarket.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.lithovore)
					{
						lithovore.Move(specialStart, specialHeight);
						lithovore.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.lucky)
					{
						lucky.Move(specialStart, specialHeight);
						lucky.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.unlucky)
					{
						unlucky.Move(specialStart, specialHeight);
						unlucky.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetOrbitalScan)
					{
						orbitalScan.Move(specialStart, specialHeight);
						orbitalScan.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.telepathic)
					{
						telepathic.Move(specialStart, specialHeight);
						telepathic.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.transdimensional)
					{
						transdimensional.Move(specialStart, specialHeight);
						transdimensional.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.uncreative)
					{
						uncreative.Move(specialStart, specialHeight);
						uncreative.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.warlord)
					{
						warlord.Move(specialStart, specialHeight);
						warlord.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetShipCruiser)
					{
						homePlanetShipCruiser.Move(specialStart, specialHeight);
						homePlanetShipCruiser.Draw(col, col);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}

					// Stats above their neutral value get the icon plus a green plus. Neutral is 1
					// for multipliers such as armourHP and 0 for additive bonuses such as
					// armourRegen. A value exactly at neutral draws nothing in either section.
					if (race.armourHP > 1f)
					{
						armourHP.Move(specialStart, specialHeight);
						armourHP.Draw(col, col);
						// The marker is centred one gap right and one gap down from the point
						// passed to Move.
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.armourRegen > 0f)
					{
						armourRegen.Move(specialStart, specialHeight);
						armourRegen.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.shieldHP > 1f)
					{
						shieldHP.Move(specialStart, specialHeight);
						shieldHP.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.shieldRegen > 1f)
					{
						shieldRegen.Move(specialStart, specialHeight);
						shieldRegen.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.combatSpeedBonus > 0f)
					{
						combatSpeed.Move(specialStart, specialHeight);
						combatSpeed.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.beamWeaponDamage > 1f)
					{
						beamDamage.Move(specialStart, specialHeight);
						beamDamage.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.projectileWeaponDamage > 1f)
					{
						projectileDamage.Move(specialStart, specialHeight);
						projectileDamage.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.droneWeaponDamage > 1f)
					{
						droneDamage.Move(specialStart, specialHeight);
						droneDamage.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.missileWeaponDamage > 1f)
					{
						missileDamage.Move(specialStart, specialHeight);
						missileDamage.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					// Tax is left out for Robotic races in both the bonus and the penalty section,
					// whatever their taxBonus.
					if (race.taxBonus > 1f && race.archetype != Race.Archetype.Robotic)
					{
						tax.Move(specialStart, specialHeight);
						tax.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.scanRange > 0f)
					{
						scanRange.Move(specialStart, specialHeight);
						scanRange.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.spyRollBonusRace > 0f)
					{
						spying.Move(specialStart, specialHeight);
						spying.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.researchFactor > 1f)
					{
						research.Move(specialStart, specialHeight);
						research.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.populationGrowthRate > 1f)
					{
						growthRate.Move(specialStart, specialHeight);
						growthRate.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.metalProductionFactorRace > 1f)
					{
						metalProduction.Move(specialStart, specialHeight);
						metalProduction.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.foodProductionFactorRace > 1f)
					{
						foodProduction.Move(specialStart, specialHeight);
						foodProduction.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.moraleIncreaseRaceBonus > 0f)
					{
						moraleBonus.Move(specialStart, specialHeight);
						moraleBonus.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.groundCombatBonusRace > 0f)
					{
						groundCombat.Move(specialStart, specialHeight);
						groundCombat.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.diplomacy > 0)
					{
						diplomacy.Move(specialStart, specialHeight);
						diplomacy.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}

					// Homeworld resources are compared with per-resource baselines: ruins 2, coal
					// 4, food 4, gold 0, ore 4, uranium 1. Counts above the baseline get a plus
					// here.
					if (race.homePlanetAncientRuins > 2)
					{
						homeworldAncientRuins.Move(specialStart, specialHeight);
						homeworldAncientRuins.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetCoal > 4)
					{
						homeworldCoal.Move(specialStart, specialHeight);
						homeworldCoal.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					} 
					if (race.homePlanetFood > 4)
					{
						homeworldFood.Move(specialStart, specialHeight);
						homeworldFood.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetGold > 0)
					{
						homeworldGold.Move(specialStart, specialHeight);
						homeworldGold.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetOre > 4)
					{
						homeworldOre.Move(specialStart, specialHeight);
						homeworldOre.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetUranium > 1)
					{
						homeworldUranium.Move(specialStart, specialHeight);
						homeworldUranium.Draw(col, col);
						Shared.DrawText(16f, true, "+", new Vector2(specialStart + spacing, specialHeight + spacing), pcol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}

					// Below-neutral stats are drawn after all bonuses and use a larger 18 point
					// red minus, so penalties always sit at the right end of the row.
					if (race.armourHP < 1f)
					{
						armourHP.Move(specialStart, specialHeight);
						armourHP.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					// armourRegen counts as a penalty only when it is negative, because its
					// neutral value is 0.
					if (race.armourRegen < 0f)
					{
						armourRegen.Move(specialStart, specialHeight);
						armourRegen.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.shieldHP < 1f)
					{
						shieldHP.Move(specialStart, specialHeight);
						shieldHP.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.shieldRegen < 1f)
					{
						shieldRegen.Move(specialStart, specialHeight);
						shieldRegen.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.combatSpeedBonus < 0f)
					{
						combatSpeed.Move(specialStart, specialHeight);
						combatSpeed.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.beamWeaponDamage < 1f)
					{
						beamDamage.Move(specialStart, specialHeight);
						beamDamage.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.projectileWeaponDamage < 1f)
					{
						projectileDamage.Move(specialStart, specialHeight);
						projectileDamage.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.droneWeaponDamage < 1f)
					{
						droneDamage.Move(specialStart, specialHeight);
						droneDamage.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.missileWeaponDamage < 1f)
					{
						missileDamage.Move(specialStart, specialHeight);
						missileDamage.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.taxBonus < 1f && race.archetype != Race.Archetype.Robotic)
					{
						tax.Move(specialStart, specialHeight);
						tax.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.scanRange < 0f)
					{
						scanRange.Move(specialStart, specialHeight);
						scanRange.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.spyRollBonusRace < 0f)
					{
						spying.Move(specialStart, specialHeight);
						spying.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.researchFactor < 1f)
					{
						research.Move(specialStart, specialHeight);
						research.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.populationGrowthRate < 1f)
					{
						growthRate.Move(specialStart, specialHeight);
						growthRate.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.metalProductionFactorRace < 1f)
					{
						metalProduction.Move(specialStart, specialHeight);
						metalProduction.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.foodProductionFactorRace < 1f)
					{
						foodProduction.Move(specialStart, specialHeight);
						foodProduction.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.moraleIncreaseRaceBonus < 0f)
					{
						moraleBonus.Move(specialStart, specialHeight);
						moraleBonus.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.groundCombatBonusRace < 0f)
					{
						groundCombat.Move(specialStart, specialHeight);
						groundCombat.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.diplomacy < 0)
					{
						diplomacy.Move(specialStart, specialHeight);
						diplomacy.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}

					// Homeworld counts below the same baselines get a minus. A count equal to its
					// baseline shows no icon, so coal 4, for example, is not listed.
					if (race.homePlanetAncientRuins < 2)
					{
						homeworldAncientRuins.Move(specialStart, specialHeight);
						homeworldAncientRuins.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetCoal < 4)
					{
						homeworldCoal.Move(specialStart, specialHeight);
						homeworldCoal.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetFood < 4)
					{
						homeworldFood.Move(specialStart, specialHeight);
						homeworldFood.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					// Gold's baseline is 0, so only a negative count reaches this icon.
					if (race.homePlanetGold < 0)
					{
						homeworldGold.Move(specialStart, specialHeight);
						homeworldGold.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetOre < 4)
					{
						homeworldOre.Move(specialStart, specialHeight);
						homeworldOre.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
					if (race.homePlanetUranium < 1)
					{
						homeworldUranium.Move(specialStart, specialHeight);
						homeworldUranium.Draw(col, col);
						Shared.DrawText(18f, true, "-", new Vector2(specialStart + spacing, specialHeight + spacing), ncol, Shared.CentreAxis.bothAxes, true);
						specialStart += archetypeAquatic.bounds.Width + spacing;
					}
				}
			}
			// Closes the single batch that every draw above went through; Begin and End must stay
			// paired.
			SpriteBatchXNA.End();
		}
    }
}
