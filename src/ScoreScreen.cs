/*
 * Builds and shows the end-of-game score over a slowly turning galaxy backdrop. The constructor
 * fills two pairs of parallel lists in a fixed order: the valid score components, then one score
 * per component, then the mission score-card rows, then the star rating that sums both score
 * lists. For a real mission it also records completion and star flags and saves them. Each frame,
 * DrawUnderUI draws the backdrop with the camera placed by UpdateCameraPosition. DrawUIMasks and
 * DrawScoreWindow size the panel from the same row count, and DrawScoreWindow draws each row
 * through DrawScoreComponent or DrawScoreCardElement. HandleInput's quit button clears every
 * screen except the main menu.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Predestination;

namespace Predestination
{
	/// <summary>
	/// Scoring state is computed once in the constructor; only the score card is rebuilt later, on
	/// every DrawUnderUI call.
	/// </summary>
	public class ScoreScreen : GameScreen
	{
		/// <summary>
		/// Each value is one row kind. Total and Difficulty are not in the default list;
		/// DrawScoreWindow draws them as the two fixed rows at the bottom of the panel.
		/// CouncilResolutions is also absent from the default list, so it appears only through a
		/// mission's override.
		/// </summary>
		public enum ScoreComponent
		{
			SpeedBonus,
			RacesEliminated,
			RevenantsReleased,
			RevenantsDefeated,
			RiftsInvestigated,
			PlanetsColonised,
			TechnologiesKnown,
			AncientTreaties,
			Treasury,
			DiplomaticVictory,
			CouncilResolutions,
			ScientificVictory,
			PeaceMediations,
			RevenantAttackType,
			RevenantAttackSurvived,
			Total,
			Difficulty
		}

		Texture2D background;
		Texture2D logo;

		/// <summary>
		/// Refreshed from Level.galaxy on each UpdateCameraPosition call.
		/// </summary>
		Galaxy galaxy;

		//UI Elements
		ColouredUIElement backButton;
		ColouredUIElement nextButton;
		Effect holographicEffect;
		ColouredUIElement blank;
		ColouredUIElement quitButton;
		ColouredUIElement panelTop;
		ColouredUIElement panelSquare;
		ColouredUIElement panelRectangle;
		ColouredUIElement eliminated;
		ColouredUIElement blankHex;
		ColouredUIElement tick;
		ColouredUIElement cross;
		ColouredUIElement header;

		/// <summary>
		/// Points at the most recently constructed score screen; the constructor assigns it.
		/// </summary>
		public static ScoreScreen instance;

		/// <summary>
		/// Assembly version string, drawn in the top-right corner with a "V" prefix.
		/// </summary>
		String versionName;

		ColouredUIElement bronzeIcon;
		ColouredUIElement silverIcon;
		ColouredUIElement goldIcon;
		ColouredUIElement lockIcon;

		//Story Vars
		SingleplayerMission mission;

		/// <summary>
		/// Parallel to scoreComponentScores: score i belongs to component i. CalculateScores
		/// appends exactly one score per component, which keeps both counts equal as long as
		/// WorkOutValidScoreTypes ran first.
		/// </summary>
		public List<ScoreComponent> scoreComponentsValid = new List<ScoreComponent>();
		public List<int> scoreComponentScores = new List<int>();
		/// <summary>
		/// Copied from Level.difficultyLevel at construction; it selects the score multiplier in
		/// both WorkOutStarRating and DrawScoreWindow.
		/// </summary>
		public PlanetAI.PlanetAIDifficulty difficulty;

		/// <summary>
		/// Parallel to scoreCardScores. CalculateMissionScoreCard merges repeated types into one
		/// index, so each type occupies one row.
		/// </summary>
		public List<SingleplayerMission.ScoreCard.ScoreType> scoreCardTypes = new List<SingleplayerMission.ScoreCard.ScoreType>();
		public List<int> scoreCardScores = new List<int>();

		/// <summary>
		/// Reset at the start of CalculateScores and shown in the value column of their rows.
		/// </summary>
		int numPeaceMediations;
		int numCouncilResolutions;
		int numAncientTreaties;
		/// <summary>
		/// Written only while scoring a SpeedBonus component. DrawScoreWindow and
		/// DrawScoreComponent read them later to size the speed bar, so with no SpeedBonus row
		/// netTurns keeps its default 0 and no bar is drawn.
		/// </summary>
		int netTurns;
		int expectedTurn;

		bool exitingScreen;

		/// <summary>
		/// WorkOutStarRating always sets bronze; silver and gold are set only when the multiplied
		/// score is strictly above their thresholds.
		/// </summary>
		bool bronzeRating = false;
		bool silverRating = false;
		bool goldRating = false;

		/// <summary>
		/// Multiplied total used for the stars. DrawScoreWindow recomputes a local total of the
		/// same name each frame.
		/// </summary>
		int netScore = 0;
		int silverRatingThreshold = 0;
		int goldRatingThreshold = 0;

		public ScoreScreen()
		{
			instance = this;
			exitingScreen = false;
			// Null outside a mission (sandbox); every later use checks for null and for
			// realMission.
			mission = Level.singleplayerMission;
			difficulty = Level.difficultyLevel;
			versionName = Assembly.GetExecutingAssembly().GetName().Version.ToString();

			// Elements start off-screen at -1000,-1000; the draw methods Move each one into place
			// before drawing it.
			panelTop = new ColouredUIElement("", "New Game Panel Top", "", -1000, -1000);
			panelSquare = new ColouredUIElement("", "New Game Panel Block", "", -1000, -1000);
			panelRectangle = new ColouredUIElement("", "New Game Panel Block", "", -1000, -1000);
			eliminated = new ColouredUIElement("", "New Game Eliminated", "", -1000, -1000);
			blankHex = new ColouredUIElement("", "New Game Blank Hex", "", -1000, -1000);
			header = new ColouredUIElement("", "Score Screen Speed Bonus", "", 0, 0);
			cross = new ColouredUIElement("", "Score Screen Cross", "", -1000, -1000);
			tick = new ColouredUIElement("", "Score Screen Tick", "", -1000, -1000);

			bronzeIcon = new ColouredUIElement("", "Story Mission Star Bronze", "", -1000, -1000);
			silverIcon = new ColouredUIElement("", "Story Mission Star Silver", "", -1000, -1000);
			goldIcon = new ColouredUIElement("", "Story Mission Star Gold", "", -1000, -1000);
			lockIcon = new ColouredUIElement("", "Mission Locked", "", -1000, -1000);

			quitButton = new ColouredUIElement("FleetCombat\\Close Button", -1000, -1000);
			quitButton.AddText(14, "Main Menu", Color.White, Color.White);

			// Clears any tooltip still open from the previous screen.
			MainUI.tooltips.ForceClose();
			// Order matters: CalculateScores appends to the lists WorkOutValidScoreTypes has just
			// recreated, and WorkOutStarRating sums both score lists, so it must run last.
			WorkOutValidScoreTypes();
			CalculateScores();
			CalculateMissionScoreCard();
			WorkOutStarRating();

			// Only real missions record completion; sandbox games leave the saved mission state
			// alone.
			if (mission != null && mission.realMission)
			{
				mission.missionCompleted = true;
				// These flags are only ever set to true here, never cleared, so a lower rating on
				// a replay does not remove a star earned earlier.
				if (bronzeRating)
				{
					mission.missionCompletedBronze = true;
				}
				if (silverRating)
				{
					mission.missionCompletedSilver = true;
				}
				if (goldRating)
				{
					mission.missionCompletedGold = true;
				}
				// Entries are matched by name, so every entry in the static list with this
				// mission's name receives the same four flags.
				for (int i = 0; i < SingleplayerMission.missions.Count; i++)
				{
					if (SingleplayerMission.missions[i].name == mission.name)
					{
						SingleplayerMission.missions[i].missionCompleted = mission.missionCompleted;
						SingleplayerMission.missions[i].missionCompletedBronze = mission.missionCompletedBronze;
						SingleplayerMission.missions[i].missionCompletedSilver = mission.missionCompletedSilver;
						SingleplayerMission.missions[i].missionCompletedGold = mission.missionCompletedGold;
					}
				}

				// Saving happens only after all the flags have been copied across.
				SingleplayerMission.SaveMemoryEvents();
				SingleplayerMission.SaveMissionCompletion();
			}
		}
		/// <summary>
		/// Sums both score lists, then scales by difficulty and truncates: for example, 333 on
		/// Normal gives 499.5, stored as 499, and 900 on Hard gives 1800. A difficulty matching
		/// none of the four cases leaves the sum unscaled.
		/// </summary>
		void WorkOutStarRating()
		{
			netScore = 0;
			for (int i = 0; i < scoreComponentScores.Count; i++)
			{
				netScore += scoreComponentScores[i];
			}
			for (int i = 0; i < scoreCardScores.Count; i++)
			{
				netScore += scoreCardScores[i];
			}
			if (difficulty == PlanetAI.PlanetAIDifficulty.Easy)
			{
				netScore = (int)((float)netScore * 1.0f);
			}
			if (difficulty == PlanetAI.PlanetAIDifficulty.Normal)
			{
				netScore = (int)((float)netScore * 1.5f);
			}
			if (difficulty == PlanetAI.PlanetAIDifficulty.Hard)
			{
				netScore = (int)((float)netScore * 2.0f);
			}
			if (difficulty == PlanetAI.PlanetAIDifficulty.Impossible)
			{
				netScore = (int)((float)netScore * 2.5f);
			}

			// Defaults, replaced only by a real mission's positive thresholds; a mission value of
			// 0 keeps the default.
			silverRatingThreshold = 1000;
			goldRatingThreshold = 3000;

			if (mission != null && mission.realMission)
			{
				if (mission.silverRatingThreshold > 0)
				{
					silverRatingThreshold = mission.silverRatingThreshold;
				}
				if (mission.goldRatingThreshold > 0)
				{
					goldRatingThreshold = mission.goldRatingThreshold;
				}
			}

			// The comparisons are strict: with the defaults, 1800 earns silver but not gold, and
			// exactly 1000 earns bronze only.
			bronzeRating = true;
			if (netScore > silverRatingThreshold)
			{
				silverRating = true;
			}
			if (netScore > goldRatingThreshold)
			{
				goldRating = true;
			}
		}
		/// <summary>
		/// Computes the counters first and then one score per valid component, in list order. A
		/// component with no branch here, such as Total, scores 0 but still gets an entry, which
		/// keeps the lists aligned.
		/// </summary>
		void CalculateScores()
		{
			numPeaceMediations = 0;
			numCouncilResolutions = 0;
			numAncientTreaties = 0;
			int numRacesEliminated = 0;

			// Skips the player's own race and all revenant races. Only eliminations credited to
			// the player count, and treaties are counted only with races still alive.
			for (int i = 0; i < Level.races.Count; i++)
			{
				if (i != Level.myRace && Level.races[i].revenant == false)
				{
					if (Level.races[i].eliminated == true && Level.races[i].eliminatedBy == Level.myRace)
					{
						numRacesEliminated++;
					}

					if (Level.races[i].eliminated == false)
					{
						List<Diplomacy.Treaty> treaties = Level.WorkOutTreatiesBetweenTwoRaces(i, Level.myRace);
						for (int n = 0; n < treaties.Count; n++)
						{
							// Strictly older than 200; a treaty of age exactly 200 does not count.
							if (treaties[n].age > 200)
							{
								numAncientTreaties++;
							}
						}
					}
				}
			}

			// Counts only the accepted resolutions whose tabledBy is the player's race.
			for (int i = 0; i < Level.council.resolutionsAccepted.Count; i++)
			{
				if (Level.council.resolutionsAccepted[i].tabledBy == Level.myRace)
				{
					numCouncilResolutions++;
				}
			}

			for (int i = 0; i < scoreComponentsValid.Count; i++)
			{
				int scoreAmount = 0;

				if (scoreComponentsValid[i] == ScoreComponent.AncientTreaties)
				{
					scoreAmount = 5 * numAncientTreaties;
				}
				if (scoreComponentsValid[i] == ScoreComponent.CouncilResolutions)
				{
					scoreAmount = 2 * numCouncilResolutions;
				}
				if (scoreComponentsValid[i] == ScoreComponent.PeaceMediations)
				{
					scoreAmount = 10 * numPeaceMediations;
				}
				if (scoreComponentsValid[i] == ScoreComponent.PlanetsColonised)
				{
					scoreAmount = 2 * GalaxyAI.planetsControlled[Level.myRace].Count;
				}
				if (scoreComponentsValid[i] == ScoreComponent.RevenantsReleased)
				{
					if (Level.galaxy.revenantsReleased == true)
					{
						scoreAmount = 50;
					}
				}
				if (scoreComponentsValid[i] == ScoreComponent.RiftsInvestigated)
				{
					scoreAmount = 2 * Level.races[Level.myRace].riftsInvestigated;
				}
				if (scoreComponentsValid[i] == ScoreComponent.RevenantAttackSurvived)
				{
					scoreAmount = 2 * Level.races[Level.myRace].revenantAttacksSurvived;
				}
				if (scoreComponentsValid[i] == ScoreComponent.RacesEliminated)
				{
					scoreAmount = 50 * numRacesEliminated;
				}
				if (scoreComponentsValid[i] == ScoreComponent.TechnologiesKnown)
				{
					scoreAmount = 2 * Level.races[Level.myRace].technology.Count;
				}
				if (scoreComponentsValid[i] == ScoreComponent.Treasury)
				{
					// Integer division, capped at 100: 45,678 gives 45, 250,000 gives 100, and
					// anything below 1000 gives 0.
					scoreAmount = Math.Min(Level.races[Level.myRace].spaceMoney / 1000, 100);
				}
				// Fixed points per recorded attack size; a recorded value outside the four listed
				// sizes scores 0.
				if (scoreComponentsValid[i] == ScoreComponent.RevenantAttackType)
				{
					if (Level.galaxy.revenantAttackTypeRecorded == Galaxy.RevenantAttackType.Small)
					{
						scoreAmount = 25;
					}
					if (Level.galaxy.revenantAttackTypeRecorded == Galaxy.RevenantAttackType.Average)
					{
						scoreAmount = 50;
					}
					if (Level.galaxy.revenantAttackTypeRecorded == Galaxy.RevenantAttackType.Large)
					{
						scoreAmount = 100;
					}
					if (Level.galaxy.revenantAttackTypeRecorded == Galaxy.RevenantAttackType.Insane)
					{
						scoreAmount = 150;
					}
				}
				if (scoreComponentsValid[i] == ScoreComponent.ScientificVictory)
				{
					if (Level.victoryCondition == VictoryScreen.VictoryCondition.Technology)
					{
						scoreAmount = 100;
					}
				}
				if (scoreComponentsValid[i] == ScoreComponent.DiplomaticVictory)
				{
					if (Level.victoryCondition == VictoryScreen.VictoryCondition.Diplomacy)
					{
						scoreAmount = 100;
					}
					if (Level.victoryCondition == VictoryScreen.VictoryCondition.DiplomacyRevenants)
					{
						scoreAmount = 150;
					}
				}
				if (scoreComponentsValid[i] == ScoreComponent.RevenantsDefeated)
				{
					if (Level.victoryCondition == VictoryScreen.VictoryCondition.DestroyRevenants)
					{
						scoreAmount = 100;
					}
					if (Level.victoryCondition == VictoryScreen.VictoryCondition.DestroyRevenantsTemporalShielding)
					{
						scoreAmount = 150;
					}
				}
				// The expected turn comes from galaxy size, and a mission's positive
				// speedBonusThreshold replaces it. If no size matches and there is no override, it
				// stays 0.
				if (scoreComponentsValid[i] == ScoreComponent.SpeedBonus)
				{
					expectedTurn = 0;
					if (Level.galaxy.gsize == Galaxy.GalaxySize.Tiny)
					{
						expectedTurn = 1000;
					}
					if (Level.galaxy.gsize == Galaxy.GalaxySize.Small)
					{
						expectedTurn = 1200;
					}
					if (Level.galaxy.gsize == Galaxy.GalaxySize.Medium)
					{
						expectedTurn = 1400;
					}
					if (Level.galaxy.gsize == Galaxy.GalaxySize.Large)
					{
						expectedTurn = 1600;
					}
					if (Level.galaxy.gsize == Galaxy.GalaxySize.Huge)
					{
						expectedTurn = 1800;
					}
					if (Level.galaxy.gsize == Galaxy.GalaxySize.Colossal)
					{
						expectedTurn = 2000;
					}

					if (mission != null && mission.speedBonusThreshold > 0)
					{
						expectedTurn = mission.speedBonusThreshold;
					}

					// The bonus is the number of turns left before the expected turn: Medium
					// (1400) finished on turn 1100 gives 300. Finishing on turn 1500 gives
					// netTurns of -100 and no bonus.
					netTurns = expectedTurn - Level.turn;
					if (netTurns > 0)
					{
						scoreAmount = netTurns;
					}
				}

				scoreComponentScores.Add(scoreAmount);
			}
		}
		/// <summary>
		/// Rebuilds both lists from scratch, because DrawUnderUI calls this again on every frame;
		/// the result depends only on the mission's current state.
		/// </summary>
		void CalculateMissionScoreCard()
		{
			scoreCardTypes = new List<SingleplayerMission.ScoreCard.ScoreType>();
			scoreCardScores = new List<int>();

			if (mission != null && mission.realMission)
			{
				// Ending rows start at 0 and become positive only if the score card adds to them;
				// DrawScoreCardElement shows a tick for a positive value.
				if (mission.hasCanonEnding == true)
				{
					scoreCardTypes.Add(SingleplayerMission.ScoreCard.ScoreType.CanonEnding);
					scoreCardScores.Add(0);
				}
				if (mission.hasSecretEnding == true)
				{
					scoreCardTypes.Add(SingleplayerMission.ScoreCard.ScoreType.HiddenEnding);
					scoreCardScores.Add(0);
				}

				int scoreCount = 0;
				int bonusCount = 0;
				for (int i = 0; i < mission.stages.Count; i++)
				{
					for (int n = 0; n < mission.stages[i].objectives.Count; n++)
					{
						// A completed, unfailed objective adds its points to the bonus total if
						// optional and to the objective total otherwise. An optional objective
						// that failed subtracts its points from the bonus total. A failed required
						// objective changes nothing. For example, optional 20 done plus optional
						// 10 failed gives a bonus of 10.
						if (mission.stages[i].objectives[n].completed == true && mission.stages[i].objectives[n].failed == false)
						{
							if (mission.stages[i].objectives[n].optional == true)
							{
								bonusCount += mission.stages[i].objectives[n].pointsForCompletion;
							}
							else
							{
								scoreCount += mission.stages[i].objectives[n].pointsForCompletion;
							}
						}
						if (mission.stages[i].objectives[n].optional == true && mission.stages[i].objectives[n].failed == true)
						{
							bonusCount -= mission.stages[i].objectives[n].pointsForCompletion;
						}
					}
				}

				scoreCardTypes.Add(SingleplayerMission.ScoreCard.ScoreType.ObjectivePoints);
				scoreCardScores.Add(scoreCount);
				scoreCardTypes.Add(SingleplayerMission.ScoreCard.ScoreType.BonusPoints);
				scoreCardScores.Add(bonusCount);

				if (mission.scoreCard != null)
				{
					if (mission.scoreCard.entries != null)
					{
						if (mission.scoreCard.entries.Count > 0)
						{
							for (int i = 0; i < mission.scoreCard.entries.Count; i++)
							{
								// DecreaseFavour is folded into IncreaseFavour, so both add to the
								// single "Diplomatic Actions" row.
								var entry = mission.scoreCard.entries[i];
								if (entry == SingleplayerMission.ScoreCard.ScoreType.DecreaseFavour)
								{
									entry = SingleplayerMission.ScoreCard.ScoreType.IncreaseFavour;
								}

								// An existing type, including the ending and objective rows added
								// above, has the value added at its index; a new type is appended
								// as a row. values[i] is read for each entries[i], so values must
								// be at least as long as entries.
								if (scoreCardTypes.Contains(entry) == true)
								{
									int index = scoreCardTypes.IndexOf(entry);
									scoreCardScores[index] += mission.scoreCard.values[i];
								}
								else
								{
									scoreCardTypes.Add(entry);
									scoreCardScores.Add(mission.scoreCard.values[i]);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// A real mission's non-empty override replaces the default list completely; a null or
		/// empty override falls back to the 14 defaults. List order is the display order.
		/// </summary>
		void WorkOutValidScoreTypes()
		{
			scoreComponentsValid = new List<ScoreComponent>();
			scoreComponentScores = new List<int>();

			bool notOverrided = true;
			if (mission != null && mission.realMission)
			{
				if (mission.scoreComponentOverride != null)
				{
					if (mission.scoreComponentOverride.Count > 0)
					{
						for (int i = 0; i < mission.scoreComponentOverride.Count; i++)
						{
							scoreComponentsValid.Add(mission.scoreComponentOverride[i]);
						}

						notOverrided = false;
					}
				}
			}
			if (notOverrided == true)
			{
				scoreComponentsValid.Add(ScoreComponent.SpeedBonus);
				scoreComponentsValid.Add(ScoreComponent.RacesEliminated);
				scoreComponentsValid.Add(ScoreComponent.RevenantsReleased);
				scoreComponentsValid.Add(ScoreComponent.RevenantsDefeated);
				scoreComponentsValid.Add(ScoreComponent.ScientificVictory);
				scoreComponentsValid.Add(ScoreComponent.DiplomaticVictory);
				scoreComponentsValid.Add(ScoreComponent.RevenantAttackType);
				scoreComponentsValid.Add(ScoreComponent.RevenantAttackSurvived);
				scoreComponentsValid.Add(ScoreComponent.TechnologiesKnown);
				scoreComponentsValid.Add(ScoreComponent.PlanetsColonised);
				scoreComponentsValid.Add(ScoreComponent.RiftsInvestigated);
				scoreComponentsValid.Add(ScoreComponent.AncientTreaties);
				scoreComponentsValid.Add(ScoreComponent.PeaceMediations);
				scoreComponentsValid.Add(ScoreComponent.Treasury);
			}
		}

		public override void LoadContent()
		{
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}
		/// <summary>
		/// Tooltips receive input even while the screen is transitioning; everything else is
		/// ignored until the screen is Active.
		/// </summary>
		public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
		{
			if (MainUI.tooltips != null)
			{
				MainUI.tooltips.HandleInput(x, y, click, rightClick);
			}
			if (ScreenState != ScreenState.Active)
			{
				return;
			}

			MainUI.HandleInput(this, ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);

			// Quitting saves settings, resets the mission and reloads memory events and completion
			// from storage, after the constructor has saved them. It then removes every screen
			// that is neither a MainMenuScreen nor this one, and this screen exits through its own
			// transition.
			if (click && quitButton.Contains(x, y) == true)
			{
				GameOptions.SaveSettingsToFile();
				Level.ResetMission();
				SingleplayerMission.LoadMemoryEvents();
				SingleplayerMission.LoadMissionCompletion();

				MainMenuScreen.instance.justReOpened = true;

				GameScreen[] screens = Game1.reference.screenManager.GetScreens();
				for (int i = 0; i < screens.Length; i++)
				{
					if (screens[i].GetType() != typeof(MainMenuScreen) && screens[i] != this)
					{
						Game1.reference.screenManager.RemoveScreen(screens[i]);
					}
				}

				ExitScreen();
			}
		}
		/// <summary>
		/// Called once per DrawUnderUI frame. Zoom is set by galaxy size and then scaled by 0.75,
		/// so Medium gives 3.5 × 0.75 = 2.625.
		/// </summary>
		public void UpdateCameraPosition()
		{
			galaxy = Level.galaxy;
			if (Game1.galaxyScreen != null && galaxy != null)
			{
				//Set the zoom to a level that'll look nice
				if (galaxy.gsize == Galaxy.GalaxySize.Colossal)
				{
					Game1.galaxyScreen.zoomLevel = 2.0f;
				}
				if (galaxy.gsize == Galaxy.GalaxySize.Huge)
				{
					Game1.galaxyScreen.zoomLevel = 2.25f;
				}
				if (galaxy.gsize == Galaxy.GalaxySize.Large)
				{
					Game1.galaxyScreen.zoomLevel = 3.0f;
				}
				if (galaxy.gsize == Galaxy.GalaxySize.Medium)
				{
					Game1.galaxyScreen.zoomLevel = 3.5f;
				}
				if (galaxy.gsize == Galaxy.GalaxySize.Small)
				{
					Game1.galaxyScreen.zoomLevel = 4.0f;
				}
				if (galaxy.gsize == Galaxy.GalaxySize.Tiny)
				{
					Game1.galaxyScreen.zoomLevel = 5.5f;
				}
				Game1.galaxyScreen.zoomLevel *= 0.75f;

				Game1.galaxyScreen.mapPosition = Vector3.Zero;
				Vector3 mapDist = new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance, 0, 0);
				// Adds a small step on each call, which makes the camera orbit slowly; the
				// vertical angle is reset to -0.785 (about π/4 radians, i.e. 45° down).
				Shared.cameraGalaxy.leftrightRot += 0.0005f;
				Shared.cameraGalaxy.updownRot = -0.785f;
				// The camera starts at the map origin, updates its matrices, then backs off along
				// its forward vector by the jump distance times zoom, so it faces the origin from
				// that distance.
				Shared.cameraGalaxy.cameraPosition = Game1.galaxyScreen.mapPosition;
				Shared.cameraGalaxy.Update();
				Shared.cameraGalaxy.cameraPosition -= Shared.cameraGalaxy.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * Game1.galaxyScreen.zoomLevel);

				//Move the map up a bit so the cut scenes don't overlap the top/bottom bars
				float leftRightAdjust = 0.0f;
				Shared.cameraGalaxy.leftrightRot -= leftRightAdjust;
				// Tilts the camera down, rebuilds its matrices, then restores the stored angles.
				// The matrices used for drawing keep the tilt, while the next call starts from the
				// untilted angles.
				Shared.cameraGalaxy.updownRot -= 0.14f;
				Shared.cameraGalaxy.Update();
				Shared.cameraGalaxy.leftrightRot += leftRightAdjust;
				Shared.cameraGalaxy.updownRot += 0.14f;
			}

		}
		/// <summary>
		/// Draws the skybox first, then the galaxy layers behind the UI.
		/// </summary>
		public override void DrawUnderUI(ref GameTime gameTime)
		{
			Skybox.Draw(Shared.cameraGalaxy, gameTime);

			// Rebuilds the score card each frame, replacing the lists the draw methods read.
			CalculateMissionScoreCard();
			// Fades with the screen transition: TransitionPosition 0 gives alpha 1, 0.25 gives
			// 0.5, and 0.5 or more gives 0 or less, which skips the galaxy layers.
			float alpha = (0.5f - TransitionPosition) * 2;
			if (Shared.GameInitialised)
			{
				if (Game1.galaxyScreen != null && Galaxy.nebulas != null && Galaxy.dust != null)
				{
					UpdateCameraPosition();

					if (alpha > 0.0f)
					{
						// Layers are drawn in a fixed order: the star-chart plane, additive
						// nebulas, subtractive dust that darkens what is beneath it, then additive
						// star glow. Depth reads are off, so this order alone decides what covers
						// what.
						GraphicsStates.SetState(GraphicsStates.State.DrawPreMultipliedAlpha);
						GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
						GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
						
						Game1.galaxyScreen.DrawStarChartPlane(0.1f * alpha, GameOptions.galaxyScreenStarHeightLineAlpha, false, alpha, alpha);

						GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
						GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
						GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
						Galaxy.nebulas.Draw(Game1.galaxyScreen.starEffect, true, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, 1.0f, 0.25f * alpha, true);

						GraphicsStates.SetState(GraphicsStates.State.DrawSubtractive);
						GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
						GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
						Galaxy.dust.Draw(Game1.galaxyScreen.starEffect, true, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, 1.2f, 0.5f * alpha, true);

						GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
						GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
						GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
						Game1.galaxyScreen.playableStarField.alpha = alpha;
						Game1.galaxyScreen.playableStarField.DrawGlow(Game1.galaxyScreen.starEffect, false, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, -1, 1.0f);
					}
				}
			}
		}
		public override void DrawUI(ref GameTime gameTime)
		{
			DrawScoreWindow(ref gameTime, 1.0f);
		}
		/// <summary>
		/// Repeats DrawScoreWindow's height calculation so the panel backing matches the rows drawn
		/// on top of it.
		/// </summary>
		public override void DrawUIMasks(ref GameTime gameTime)
		{
			Color grey = new Color(1f, 1f, 1f, 1f);
			int ten = (int)(10 * Shared.uiScale);

			int height = 0;
			for (int i = 0; i < scoreComponentsValid.Count; i++)
			{
				bool hiddenScore = false;
				// Victory rows that scored 0 are hidden; the same three checks appear in
				// DrawScoreWindow and must stay identical, or the rows and the panel height will
				// disagree.
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.DiplomaticVictory)
				{
					hiddenScore = true;
				}
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.ScientificVictory)
				{
					hiddenScore = true;
				}
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.RevenantsDefeated)
				{
					hiddenScore = true;
				}

				if (hiddenScore == false)
				{
					// Each row is six "ten" units tall. At uiScale 1 that is 60 px, so 11 visible
					// rows, the 2 fixed rows and 2 card rows make 15 × 60 = 900 px.
					height += ten * 6;
				}
			}
			height += ten * 6; //Difficulty
			height += ten * 6; //Total

			for (int i = 0; i < scoreCardTypes.Count; i++)
			{
				height += ten * 6;
			}

			// Centres the rows vertically, then raises the panel by one star-icon height plus ten
			// to leave room for the star icons below it.
			panelTop.Move((GameOptions.screenWidth / 2) - (panelTop.bounds.Width / 2), (GameOptions.screenHeight / 2) - (height / 2) - (bronzeIcon.bounds.Height + ten));
			panelSquare.bounds = new Rectangle(panelTop.bounds.X, panelTop.bounds.Bottom, panelTop.bounds.Width, height);
			panelTop.Draw(grey, grey);
			panelSquare.Draw(grey, grey);

			// Keeps the quit button at the bottom-right corner with a 2 × ten margin.
			quitButton.Move(GameOptions.screenWidth - quitButton.bounds.Width - ten * 2, GameOptions.screenHeight - quitButton.bounds.Height - ten * 2);
			quitButton.Draw();
		}
		/// <summary>
		/// The local netScore below skips hidden rows, but those rows score 0, so it equals the sum
		/// WorkOutStarRating used before scaling.
		/// </summary>
		public void DrawScoreWindow(ref GameTime gameTime, float alpha)
		{
			int ten = (int)(10 * Shared.uiScale);
			Color grey = new Color(1f, 1f, 1f, alpha);
			Color blur = new Color(0.7f, 0.7f, 0.7f, alpha * 0.7f);

			int height = 0;
			for (int i = 0; i < scoreComponentsValid.Count; i++)
			{
				bool hiddenScore = false;
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.DiplomaticVictory)
				{
					hiddenScore = true;
				}
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.ScientificVictory)
				{
					hiddenScore = true;
				}
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.RevenantsDefeated)
				{
					hiddenScore = true;
				}

				if (hiddenScore == false)
				{
					height += ten * 6;
				}
			}
			height += ten * 6; //Difficulty
			height += ten * 6; //Total

			for (int i = 0; i < scoreCardTypes.Count; i++)
			{
				height += ten * 6;
			}

			//Draw
			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);

			quitButton.Draw();

			Shared.DrawTextInBox(16, true, "V" + versionName, new Rectangle(GameOptions.screenWidth - (int)(300f * Shared.uiScale), (int)(10f * Shared.uiScale), (int)(300f * Shared.uiScale), (int)(80f * Shared.uiScale)), Color.White, Shared.CentreAxis.bothAxes);

			// Positioned exactly as in DrawUIMasks, from the same height.
			panelTop.Move((GameOptions.screenWidth / 2) - (panelTop.bounds.Width / 2), (GameOptions.screenHeight / 2) - (height / 2) - (bronzeIcon.bounds.Height + ten));
			panelSquare.bounds = new Rectangle(panelTop.bounds.X, panelTop.bounds.Bottom, panelTop.bounds.Width, height);
			panelTop.Draw(grey, grey);
			panelSquare.Draw(grey, grey);

			if (mission == null || mission.realMission == false)
			{
				Shared.DrawTextInBox(18, true, "Score (Sandbox Game)", panelTop.bounds, grey, Shared.CentreAxis.bothAxes);
			}
			else
			{
				Shared.DrawTextInBox(18, true, "Score (Mission: " + mission.name + ")", panelTop.bounds, grey, Shared.CentreAxis.bothAxes);
			}

			int x = panelSquare.bounds.X;
			int y = panelSquare.bounds.Y;
			int netScore = 0;
			// y advances only for visible rows, so the card rows continue directly under the last
			// visible component row.
			for (int i = 0; i < scoreComponentsValid.Count; i++)
			{
				bool hiddenScore = false;
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.DiplomaticVictory)
				{
					hiddenScore = true;
				}
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.ScientificVictory)
				{
					hiddenScore = true;
				}
				if (scoreComponentScores[i] == 0 && scoreComponentsValid[i] == ScoreComponent.RevenantsDefeated)
				{
					hiddenScore = true;
				}

				if (hiddenScore == false)
				{
					DrawScoreComponent(ten, grey, x, y, scoreComponentsValid[i], scoreComponentScores[i]);
					netScore += scoreComponentScores[i];
					y += ten * 6;
				}
			}

			for (int i = 0; i < scoreCardTypes.Count; i++)
			{
				DrawScoreCardElement(ten, grey, x, y, scoreCardTypes[i], scoreCardScores[i]);
				netScore += scoreCardScores[i];
				y += ten * 6;
			}

			// Difficulty and Total are pinned to the last two rows of the panel, not placed from
			// y; the row count includes both of them.
			y = panelSquare.bounds.Bottom - ten * 12;

			// Uses the same multipliers as WorkOutStarRating, and the multiplied value is drawn in
			// the Total row.
			if (difficulty == PlanetAI.PlanetAIDifficulty.Easy)
			{
				netScore = (int)((float)netScore * 1.0f);
			}
			if (difficulty == PlanetAI.PlanetAIDifficulty.Normal)
			{
				netScore = (int)((float)netScore * 1.5f);
			}
			if (difficulty == PlanetAI.PlanetAIDifficulty.Hard)
			{
				netScore = (int)((float)netScore * 2.0f);
			}
			if (difficulty == PlanetAI.PlanetAIDifficulty.Impossible)
			{
				netScore = (int)((float)netScore * 2.5f);
			}

			DrawScoreComponent(ten, grey, x, y, ScoreComponent.Difficulty, 0);

			y = panelSquare.bounds.Bottom - ten * 6;

			DrawScoreComponent(ten, grey, x, y, ScoreComponent.Total, netScore);

			// The three stars sit below the panel at 1/18, 1/18 + 1/3 and 1/18 + 2/3 of its width;
			// a star not earned is drawn grayed out.
			bronzeIcon.Move(panelSquare.bounds.X + panelSquare.bounds.Width / 18, panelSquare.bounds.Bottom + ten);
			bronzeIcon.grayedOut = !bronzeRating;
			bronzeIcon.Draw(grey, grey);
			Shared.DrawTextInBox(12, true, "Bronze \n (0 - " + silverRatingThreshold + ")", new Rectangle(bronzeIcon.bounds.Right, bronzeIcon.bounds.Y, bronzeIcon.bounds.Width * 3, bronzeIcon.bounds.Height), grey, Shared.CentreAxis.bothAxes);

			silverIcon.Move(panelSquare.bounds.X + panelSquare.bounds.Width / 18 + panelSquare.bounds.Width / 3, panelSquare.bounds.Bottom + ten);
			silverIcon.grayedOut = !silverRating;
			silverIcon.Draw(grey, grey);
			Shared.DrawTextInBox(12, true, "Silver \n (" + silverRatingThreshold + " - " + goldRatingThreshold + ")", new Rectangle(silverIcon.bounds.Right, silverIcon.bounds.Y, silverIcon.bounds.Width * 3, silverIcon.bounds.Height), grey, Shared.CentreAxis.bothAxes);

			goldIcon.Move(panelSquare.bounds.X + panelSquare.bounds.Width / 18 + panelSquare.bounds.Width / 3 * 2, panelSquare.bounds.Bottom + ten);
			goldIcon.grayedOut = !goldRating;
			goldIcon.Draw(grey, grey);
			Shared.DrawTextInBox(12, true, "Gold \n (" + goldRatingThreshold + "+)", new Rectangle(goldIcon.bounds.Right, goldIcon.bounds.Y, goldIcon.bounds.Width * 3, goldIcon.bounds.Height), grey, Shared.CentreAxis.bothAxes);

			SpriteBatchXNA.End();

			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Immediate);

			// Fills the speed-bonus header in proportion to turns saved: 300 of 1400 gives about
			// 0.21 of its width. The source rectangle has the same width, so the texture is
			// cropped, not stretched. The header's position comes from the SpeedBonus row drawn
			// earlier in this frame, and the three additive draws brighten the fill.
			if (netTurns > 0)
			{
				float prop = ((float)netTurns / (float)expectedTurn);
				Rectangle hdrRect = new Rectangle(header.bounds.X, header.bounds.Y, (int)((float)header.bounds.Width * prop), header.bounds.Height);
				Rectangle srcRect = new Rectangle(0, 0, (int)((float)header.bounds.Width * prop), header.bounds.Height);
				SpriteBatchXNA.Draw(header.whiteImage, hdrRect, srcRect, grey);
				SpriteBatchXNA.Draw(header.whiteImage, hdrRect, srcRect, Shared.blue);
				SpriteBatchXNA.Draw(header.whiteImage, hdrRect, srcRect, Shared.blue);
			}

			// Highlights only the highest star earned. Bronze is always earned after
			// WorkOutStarRating, so the last branch covers it, and the repeated block adds a
			// second additive pass to brighten it further.
			if (goldRating == true)
			{
				goldIcon.Draw(Shared.blue, Shared.blue);
			}
			else if (silverRating == true)
			{
				silverIcon.Draw(Shared.blue, Shared.blue);
			}
			else
			{
				bronzeIcon.Draw(Shared.blue, Shared.blue);
			}
			if (goldRating == true)
			{
				goldIcon.Draw(Shared.blue, Shared.blue);
			}
			else if (silverRating == true)
			{
				silverIcon.Draw(Shared.blue, Shared.blue);
			}
			else
			{
				bronzeIcon.Draw(Shared.blue, Shared.blue);
			}

			SpriteBatchXNA.End();

		}

		/// <summary>
		/// Each row has three columns. With a panel width W of 900 and ten of 10: the label
		/// background is 280 wide; the recomputed text box starts 30 in and ends at the same right
		/// edge; the value column is W/2 = 450 wide; the score column is W/6 + 20 = 170 wide.
		/// </summary>
		void DrawScoreComponent(int ten, Color white, int x, int y, ScoreScreen.ScoreComponent scoreComponent, int scoreAmount)
		{
			Rectangle panelTextBoxRectangle = new Rectangle(x, y + 1, panelSquare.bounds.Width / 3 - ten * 2, ten * 6);
			// Total and Difficulty get no label background; their captions are drawn in the value
			// column instead.
			if (scoreComponent != ScoreComponent.Total && scoreComponent != ScoreComponent.Difficulty)
			{
				SpriteBatchXNA.Draw(panelSquare.whiteImage, new Rectangle(panelTextBoxRectangle.X + 1, panelTextBoxRectangle.Y + 1, panelTextBoxRectangle.Width - 2, panelTextBoxRectangle.Height - 2), white);
			}
			panelTextBoxRectangle = new Rectangle(x + ten * 3, y + 1, panelSquare.bounds.Width / 3 - ten * 5, ten * 6);
			if (scoreComponent == ScoreComponent.AncientTreaties)
			{
				Shared.DrawTextInBox(14, true, "Ancient Treaties:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.CouncilResolutions)
			{
				Shared.DrawTextInBox(14, true, "Council Resolutions:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.DiplomaticVictory)
			{
				Shared.DrawTextInBox(14, true, "Diplomatic Victory:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.PeaceMediations)
			{
				Shared.DrawTextInBox(14, true, "Peace Mediations:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.PlanetsColonised)
			{
				Shared.DrawTextInBox(14, true, "Planets Colonised:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.RacesEliminated)
			{
				Shared.DrawTextInBox(14, true, "Races Eliminated:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.RevenantAttackSurvived)
			{
				Shared.DrawTextInBox(14, true, "Revenant Waves Survived:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.RevenantAttackType)
			{
				Shared.DrawTextInBox(14, true, "Revenant Attacks:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.RevenantsDefeated)
			{
				Shared.DrawTextInBox(14, true, "Revenants Defeated:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.RevenantsReleased)
			{
				Shared.DrawTextInBox(14, true, "Revenants Released:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.RiftsInvestigated)
			{
				Shared.DrawTextInBox(14, true, "Rifts Investigated:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.ScientificVictory)
			{
				Shared.DrawTextInBox(14, true, "Scientific Victory:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.SpeedBonus)
			{
				Shared.DrawTextInBox(14, true, "Speed Bonus:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.TechnologiesKnown)
			{
				Shared.DrawTextInBox(14, true, "Technologies Known:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreComponent == ScoreComponent.Treasury)
			{
				Shared.DrawTextInBox(14, true, "Treasury:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}

			Rectangle valueRectangle = new Rectangle(panelTextBoxRectangle.Right - 1, y, panelSquare.bounds.Width / 2, ten * 6);
			SpriteBatchXNA.Draw(panelSquare.whiteImage, new Rectangle(valueRectangle.X + 1, valueRectangle.Y + 1, valueRectangle.Width - 2, valueRectangle.Height - 2), white);
			if (scoreComponent == ScoreComponent.AncientTreaties)
			{
				Shared.DrawTextInBox(14, true, numAncientTreaties.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.CouncilResolutions)
			{
				Shared.DrawTextInBox(14, true, numCouncilResolutions.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.PeaceMediations)
			{
				Shared.DrawTextInBox(14, true, numPeaceMediations.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.PlanetsColonised)
			{
				Shared.DrawTextInBox(14, true, GalaxyAI.planetsControlled[Level.myRace].Count.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.RiftsInvestigated)
			{
				Shared.DrawTextInBox(14, true, Level.races[Level.myRace].riftsInvestigated.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.TechnologiesKnown)
			{
				Shared.DrawTextInBox(14, true, Level.races[Level.myRace].technology.Count.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.Treasury)
			{
				Shared.DrawTextInBox(14, true, Level.races[Level.myRace].spaceMoney.ToString() + " BC", valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.RevenantAttackType)
			{
				Shared.DrawTextInBox(14, true, Level.galaxy.revenantAttackTypeRecorded.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.RevenantAttackSurvived)
			{
				Shared.DrawTextInBox(14, true, Level.races[Level.myRace].revenantAttacksSurvived.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.Difficulty)
			{
				Shared.DrawTextInBox(16, true, "Difficulty: " + difficulty.ToString(), valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			if (scoreComponent == ScoreComponent.Total)
			{
				Shared.DrawTextInBox(16, true, "Total Score:", valueRectangle, white, Shared.CentreAxis.bothAxes);
			}

			// Counts every rival that is neither the player's race nor a revenant race. The
			// eliminated icons start where a full row of that many icons would start: with 5
			// rivals and 40 px icons, the first icon is 100 px left of centre, and each next one
			// is 40 px further right.
			int submaxNumberOfElements = 0;
			if (scoreComponent == ScoreComponent.RacesEliminated)
			{
				for (int i = 0; i < Level.races.Count; i++)
				{
					if (i != Level.myRace && Level.races[i].revenant == false)
					{
						submaxNumberOfElements++;
					}
				}
			}

			if (scoreComponent == ScoreComponent.RacesEliminated)
			{
				int count = 0;
				for (int i = 0; i < Level.races.Count; i++)
				{
					if (i != Level.myRace && Level.races[i].revenant == false)
					{
						if (Level.races[i].eliminated == true && Level.races[i].eliminatedBy == Level.myRace)
						{
							// Race.raceImages is looked up by race name.
							ColouredUIElement img = Race.raceImages[Level.races[i].name].smallhexDiplomat;
							int _x = valueRectangle.Center.X - (img.bounds.Width / 2 * submaxNumberOfElements);
							img.Move(_x + img.bounds.Width * count, valueRectangle.Center.Y - (img.bounds.Height / 2));
							img.Draw(white, white);
							count++;
						}
					}
				}
			}
			// Draws the header centred in the value column, a vertical marker at the right end of
			// the bar that DrawScoreWindow fills, extended ten/2 above and below, and the caption
			// "turn / expected turns".
			if (scoreComponent == ScoreComponent.SpeedBonus)
			{
				header.Move(valueRectangle.Center.X - header.bounds.Width / 2, valueRectangle.Center.Y - header.bounds.Height / 2);
				header.grayedOut = false;
				header.Draw(white, white);

				if (netTurns > 0)
				{
					float prop = ((float)netTurns / (float)expectedTurn);
					Rectangle hdrRect = new Rectangle(header.bounds.X, header.bounds.Y, (int)((float)header.bounds.Width * prop), header.bounds.Height);
					Rectangle srcRect = new Rectangle(0, 0, (int)((float)header.bounds.Width * prop), header.bounds.Height);
					SpriteBatchXNA.DrawLine(new Vector2(hdrRect.Right, hdrRect.Top - ten / 2), new Vector2(hdrRect.Right, hdrRect.Bottom + ten / 2), white, 2);
				}

				Shared.DrawTextInBox(14, true, (Level.turn).ToString() + " / " + (expectedTurn).ToString() + " turns", valueRectangle, white, Shared.CentreAxis.bothAxes);
			}
			// Victory and release rows show a tick when achieved and a grayed cross otherwise,
			// centred in the value column.
			bool cross = false;
			bool tick = false;
			if (scoreComponent == ScoreComponent.DiplomaticVictory)
			{
				VictoryScreen.VictoryCondition condition = Level.victoryCondition;
				if (Level.victoryCondition == VictoryScreen.VictoryCondition.Diplomacy || Level.victoryCondition == VictoryScreen.VictoryCondition.DiplomacyRevenants)
				{
					tick = true;
				}
				else
				{
					cross = true;
				}
			}
			if (scoreComponent == ScoreComponent.ScientificVictory)
			{
				if (Level.victoryCondition == VictoryScreen.VictoryCondition.Technology)
				{
					tick = true;
				}
				else
				{
					cross = true;
				}
			}
			if (scoreComponent == ScoreComponent.RevenantsDefeated)
			{
				VictoryScreen.VictoryCondition condition = Level.victoryCondition;
				if (Level.victoryCondition == VictoryScreen.VictoryCondition.DestroyRevenants || Level.victoryCondition == VictoryScreen.VictoryCondition.DestroyRevenantsTemporalShielding)
				{
					tick = true;
				}
				else
				{
					cross = true;
				}
			}
			if (scoreComponent == ScoreComponent.RevenantsReleased)
			{
				if (Level.galaxy.revenantsReleased == true)
				{
					tick = true;
				}
				else
				{
					cross = true;
				}
			}
			if (tick == true)
			{
				this.tick.Move(valueRectangle.Center.X - this.tick.bounds.Width / 2, valueRectangle.Center.Y - this.tick.bounds.Height / 2);
				this.tick.Draw(white, white);
			}
			else if (cross == true)
			{
				this.cross.Move(valueRectangle.Center.X - this.cross.bounds.Width / 2, valueRectangle.Center.Y - this.tick.bounds.Height / 2);
				this.cross.grayedOut = true;
				this.cross.Draw(white, white);
			}

			Rectangle netScoreRectangle = new Rectangle(valueRectangle.Right - 1, y, panelSquare.bounds.Width / 6 + ten * 2, ten * 6);
			SpriteBatchXNA.Draw(panelSquare.whiteImage, new Rectangle(netScoreRectangle.X + 1, netScoreRectangle.Y + 1, netScoreRectangle.Width - 2, netScoreRectangle.Height - 2), white);
			// The Total row shows the multiplied total passed in. The Difficulty row shows the
			// multiplier as text, which must match the factors in WorkOutStarRating. All other
			// rows show the raw component score.
			if (scoreComponent == ScoreComponent.Total)
			{
				Shared.DrawTextInBox(16, true, scoreAmount.ToString(), netScoreRectangle, white, Shared.CentreAxis.bothAxes);
			}
			else if (scoreComponent == ScoreComponent.Difficulty)
			{
				string netDiffParsed = "";
				if (difficulty == PlanetAI.PlanetAIDifficulty.Easy)
				{
					netDiffParsed = "x 1.0";
				}
				if (difficulty == PlanetAI.PlanetAIDifficulty.Normal)
				{
					netDiffParsed = "x 1.5";
				}
				if (difficulty == PlanetAI.PlanetAIDifficulty.Hard)
				{
					netDiffParsed = "x 2.0";
				}
				if (difficulty == PlanetAI.PlanetAIDifficulty.Impossible)
				{
					netDiffParsed = "x 2.5";
				}
				Shared.DrawTextInBox(16, true, netDiffParsed, netScoreRectangle, white, Shared.CentreAxis.bothAxes);
			}
			else
			{
				Shared.DrawTextInBox(14, true, scoreAmount.ToString(), netScoreRectangle, white, Shared.CentreAxis.bothAxes);
			}
		}
		/// <summary>
		/// Uses the same three-column layout as DrawScoreComponent, but always draws the label
		/// background. DecreaseFavour never reaches this method because CalculateMissionScoreCard
		/// merges it into IncreaseFavour.
		/// </summary>
		void DrawScoreCardElement(int ten, Color white, int x, int y, SingleplayerMission.ScoreCard.ScoreType scoreCardType, int scoreAmount)
		{
			Rectangle panelTextBoxRectangle = new Rectangle(x, y + 1, panelSquare.bounds.Width / 3 - ten * 2, ten * 6);
			SpriteBatchXNA.Draw(panelSquare.whiteImage, new Rectangle(panelTextBoxRectangle.X + 1, panelTextBoxRectangle.Y + 1, panelTextBoxRectangle.Width - 2, panelTextBoxRectangle.Height - 2), white);

			panelTextBoxRectangle = new Rectangle(x + ten * 3, y + 1, panelSquare.bounds.Width / 3 - ten * 5, ten * 6);
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.BonusPoints)
			{
				Shared.DrawTextInBox(14, true, "Bonus Objectives:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.CanonEnding)
			{
				Shared.DrawTextInBox(14, true, "Canon Ending:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.IncreaseFavour)
			{
				Shared.DrawTextInBox(14, true, "Diplomatic Actions:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.HiddenEnding)
			{
				Shared.DrawTextInBox(14, true, "Secret Ending:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.ObjectivePoints)
			{
				Shared.DrawTextInBox(14, true, "Objective Points:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.Peaceful)
			{
				Shared.DrawTextInBox(14, true, "Peaceful Actions:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.Warmonger)
			{
				Shared.DrawTextInBox(14, true, "Warmonger Actions:", panelTextBoxRectangle, white, Shared.CentreAxis.yAxis);
			}

			Rectangle valueRectangle = new Rectangle(panelTextBoxRectangle.Right - 1, y, panelSquare.bounds.Width / 2, ten * 6);
			SpriteBatchXNA.Draw(panelSquare.whiteImage, new Rectangle(valueRectangle.X + 1, valueRectangle.Y + 1, valueRectangle.Width - 2, valueRectangle.Height - 2), white);

			bool cross = false;
			bool tick = false;
			// An ending is ticked only if its score-card total is positive; a total of 0 or less
			// shows the grayed cross.
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.CanonEnding)
			{
				if (scoreAmount > 0)
				{
					tick = true;
				}
				else
				{
					cross = true;
				}
			}
			if (scoreCardType == SingleplayerMission.ScoreCard.ScoreType.HiddenEnding)
			{
				if (scoreAmount > 0)
				{
					tick = true;
				}
				else
				{
					cross = true;
				}
			}
			if (tick == true)
			{
				this.tick.Move(valueRectangle.Center.X - this.tick.bounds.Width / 2, valueRectangle.Center.Y - this.tick.bounds.Height / 2);
				this.tick.Draw(white, white);
			}
			else if (cross == true)
			{
				this.cross.Move(valueRectangle.Center.X - this.cross.bounds.Width / 2, valueRectangle.Center.Y - this.tick.bounds.Height / 2);
				this.cross.grayedOut = true;
				this.cross.Draw(white, white);
			}

			Rectangle netScoreRectangle = new Rectangle(valueRectangle.Right - 1, y, panelSquare.bounds.Width / 6 + ten * 2, ten * 6);
			SpriteBatchXNA.Draw(panelSquare.whiteImage, new Rectangle(netScoreRectangle.X + 1, netScoreRectangle.Y + 1, netScoreRectangle.Width - 2, netScoreRectangle.Height - 2), white);
				Shared.DrawTextInBox(14, true, scoreAmount.ToString(), netScoreRectangle, white, Shared.CentreAxis.bothAxes);
		}
	}
}
