/*
 * Runs the galaxy map screen. It turns mouse and keyboard input into camera orbit, zoom and pan
 * around mapPosition, picks the star or fleet under the cursor, opens system and fleet windows,
 * and sends colony, spy and survey ships between stars. Sensor reach is worked out from planet and
 * ship sensor ranges shared through treaties; input uses it to allow destinations and drawing uses
 * it to fade stars. DrawStarOverlays and DrawFleets write projected star positions and fleet icon
 * rectangles, which the mouse hit tests read. Grid, height-line and route geometry is rebuilt
 * under four nested locks taken in one fixed order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;

namespace Predestination {
	/// <summary>
	/// Stores the last constructed screen in the static instance field. Several methods here reach
	/// their locks and the reachability test through instance rather than this, so they assume a
	/// single live galaxy screen.
	/// </summary>
	public class GalaxyScreen : GameScreen {
		#region fields

		/// <summary>
		/// Hex grid dimensions. SetUpSectorGrid recomputes them and ends by fixing both at 14,
		/// giving 196 hexes.
		/// </summary>
		int numGridsx = 16, numGridsy = 16;
		List<Vector3> fleetlocstransformed;
		public static GalaxyScreen instance;
		public Texture2D planetFrame;
		public int cursor;
		public bool autosave = false;
		public bool isFleetWindowOpen;
		/// <summary>
		/// One-shot flag. The next HandleInput revalidates the system window's star, recomputes
		/// sensor range for the player's race, clears the flag and returns without handling any
		/// other input that frame.
		/// </summary>
		public bool justReOpened;
		public bool showSensorSpheres;
		public bool showSensorSpheresOverride;
		/// <summary>
		/// While true, sensor range is measured only from the exporting star and qualifying
		/// wormholes, sensor spheres are forced on, and OpenFleet does nothing.
		/// </summary>
		public bool exportingResources;
		/// <summary>
		/// When set, the next HandleInput reopens the planet screen on the tab named by
		/// exportUIRewind, clears export mode and recomputes sensor range before returning.
		/// </summary>
		public bool exportingResourcesSwitchBack;
		public int exportingResourceStar;
		public int exportingResourcePlanet;
		public ExportUIRewind exportUIRewind;
		/// <summary>
		/// HandleInput sets this every pass and DrawUnderUI rebuilds fleetLines while it is set. No
		/// method here clears it, so route dashes are rebuilt on each draw.
		/// </summary>
		public bool updateFleetLines;
		/// <summary>
		/// Warning button raised when a queued combat pair starts with the player's race; clicking
		/// it starts a fleet combat.
		/// </summary>
		ColouredUIElement combatWindow;
		BasicEffect basicEffect;
		public Effect starEffect;
		public Texture2D background;
		public Texture2D scoutIcon;
		public Texture2D missileIcon;
		/// <summary>
		/// Billboard scale per unit of star size. BuildStarField uses 0.012, and RefreshStarField
		/// uses 0.014 for tiny galaxies.
		/// </summary>
		float starsize;
		double lastClickedTime;
		/// <summary>
		/// Fade levels for star glows, height lines and names inside and outside the player's
		/// sensor reach. DrawUnderUI moves them each frame by a multiplicative step toward their
		/// targets.
		/// </summary>
		public float starsInsideSensorRangeAlpha;
		public float starsOutsideSensorRangeAlpha;
		/// <summary>
		/// Lock targets for the billboard field, height lines, grid arrays and in-range star list.
		/// Every method here that takes all four nests them in this order: star field, lines,
		/// grids, list. New code that takes them should keep that order so two threads never each
		/// hold one lock while waiting for the other.
		/// </summary>
		public string playableStarFieldLock = "w34345";
		public string linesLock = "345gf";
		public string gridsLock = "sdfgi4f";
		public string starsInsideSensorRangeListLock = "fjdo96";
		/// <summary>
		/// Guards racesSharingSensorRange. Monitor locks are reentrant, so
		/// CanSendShipTo3DCoordinates can call itself while holding this lock.
		/// WorkOutStarsWithinSensorRange can also call WorkOutSensorTreaties while holding it.
		/// </summary>
		public static object lockracesSharingSensorRange = new object();
		/// <summary>
		/// Star indices in the player's sensor reach. UpdateStarsInsideSensorRange replaces it
		/// wholesale. It is read for name alpha, height-line alpha, sphere marks and destination
		/// checks.
		/// </summary>
		public List<int> starsInsideSensorRangeList;
		/// <summary>
		/// Where the UI returns after export mode ends. Only the two planet tab values reopen a
		/// screen.
		/// </summary>
		public enum ExportUIRewind {
			PlanetStatsTab,
			PlanetServicesTab,
			GalaxySystemWindow,
			GalaxyTradeRouteMenu
		}

		public Tutorial tutorial;
		/// <summary>
		/// Billboard set with one star glow per galaxy star in star index order. It also holds
		/// per-star inside flags and alphas, which the drawing code reads.
		/// </summary>
		public GalaxyBillboardHandler playableStarField;

		#region Graphics fields

		private List<VertexPointSprite> nebulaVertices;
		private Texture2D nebTex;
		private Texture2D nebTex2;
		public Matrix projection;
		public Texture2D starBillboard;
		public GalaxyBillboardHandler nebulaHandler;
		public GalaxyBillboardHandler dustHandler;
		public GalaxyBillboardHandler blackHoleHandler;
		public Random generator;
		public Model cylinder;
		public Model sphere;
		public Texture2D blank;
		public Texture2D blankwhite;

		#region grid

		/// <summary>
		/// Six vertices per hex, stored hex by hex. Vertex 0, the corner at local (0, sr), doubles
		/// as the hex's reference position when the lit patch is chosen.
		/// </summary>
		public VertexPositionColor[] grids;
		public VertexPositionColor[] gridsCombined;
		/// <summary>
		/// Same corners as grids, drawn as outline lines through gridindices instead of filled
		/// triangles.
		/// </summary>
		public VertexPositionColor[] gridsBorder;
		public VertexPositionColor[] gridsBorderCombined;
		/// <summary>
		/// Twelve entries per hex: six line segments walking corners 0 to 5 and back to 0.
		/// </summary>
		private int[] gridindices;

		#endregion grid

		#region orbits

		public VertexPositionColor[][] orbits;

		#endregion orbits

		#region galaxyPlane

		public VertexPositionColor[] galaxyPlaneVertices;
		private short[] galaxyPlaneIndices;
		/// <summary>
		/// Two vertices per star. The first is the star in its own colour, the second is the point
		/// below it on the grid plane in white; together they form its height line.
		/// </summary>
		public VertexPositionColor[] lines;
		/// <summary>
		/// Scratch buffer for the hovered star's height line. DrawStarChartPlane writes only its
		/// first two slots.
		/// </summary>
		private VertexPositionColor[] warp;
		/// <summary>
		/// Dash segments for fleet routes, laid out as a line list and rebuilt by
		/// UpdateFleetLinesSubConstructLines.
		/// </summary>
		public VertexPositionColor[] fleetLines;

		#endregion galaxyPlane

		#endregion graphics fields

		#region window fields

		private List<ColouredUIElement> uiElements;
		private bool disableClickOnUI;
		/// <summary>
		/// Point the camera orbits. Right-drag moves it in the camera's screen plane, and each axis
		/// is clamped to plus or minus PRIVATEmaxStarSystemJumpDistance.
		/// </summary>
		public Vector3 mapPosition;
		/// <summary>
		/// Orbit distance as a multiple of PRIVATEmaxStarSystemJumpDistance. The scroll handler
		/// keeps it in [0.1, 4], and it also scales pan speed.
		/// </summary>
		public float zoomLevel = 2.0f;
		/// <summary>
		/// Pixels dragged with the right button held, summed over both axes. A right release counts
		/// as a click for the radial menu only while this is 12 or less.
		/// </summary>
		private float movedMap = 0;
		public SystemWindow systemWindow;
		/// <summary>
		/// Second system window that plays the closing animation of the previous view while
		/// systemWindow switches star. It copies the first window through Imprint.
		/// </summary>
		public SystemWindow systemWindow2;
		public ShipWindow shipWindow;
		/// <summary>
		/// Second ship window that plays the closing animation of the previous fleet while
		/// shipWindow shows a new one.
		/// </summary>
		public ShipWindow shipWindow2;
		public ShipDetailInfoWindow shipInfoWindow;
		/// <summary>
		/// Race indices consumed in pairs by HandleInput. A pair whose first entry is the player's
		/// race raises the combat warning button.
		/// </summary>
		public List<int> combatsToResolve;
		public bool resolvingCombat;
		/// <summary>
		/// For each race index, the races whose sensors it may use, itself included.
		/// WorkOutSensorTreaties appends 16 empty lists after the real races.
		/// </summary>
		public List<List<int>> racesSharingSensorRange = new List<List<int>>();
		/// <summary>
		/// HandleInput sets this to null before the ship window section; the send-ships branch acts
		/// only when it holds a fleet of the player's race.
		/// </summary>
		public Fleet movingFleet = null;
		/// <summary>
		/// Right-click menu of six display toggles. Its button ids are the strings HandleInput
		/// compares against.
		/// </summary>
		public RadialMenu radialMenu;
		private ColouredUIElement mapOptionSensorAreaFriendly;
		private ColouredUIElement mapOptionSensorAreaEnemy;
		private ColouredUIElement mapOptionStarClaims;
		private ColouredUIElement mapOptionTradeRoutesFriendly;
		private ColouredUIElement mapOptionTradeRoutesEnemy;
		private ColouredUIElement mapOptionSystemNames;

		#endregion window fields;

		#endregion fields;

		#region constructor

		public int testIntAlways0;

		/// <summary>
		/// Loads textures, models and the star shader, builds nebula and dust billboards, the star
		/// field and the sector grid, and positions the galaxy camera. The order matters. The
		/// camera is moved to a build pose before BuildStarField and SetUpSectorGrid and then
		/// returned to the play pose. The star field must exist before UpdateStarsInsideSensorRange
		/// writes its inside flags.
		/// </summary>
		public GalaxyScreen() {
			TransitionOnTime = TimeSpan.FromSeconds(1.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);

			instance = this;
			testIntAlways0 = 0;

			#region radialmenu

			// Creates the six toggle buttons and registers a tooltip for each.
			radialMenu = new RadialMenu();

			mapOptionSensorAreaFriendly = new ColouredUIElement(@"RadialMenus\Galaxy Sensor Area Friendly");
			MainUI.tooltips.Register(mapOptionSensorAreaFriendly, "Your Sensor Area", "(Toggle) Show the sensor coverage of your planets and from any Sensor treaties. This indicates where you can send your ships.", true);
			mapOptionSensorAreaEnemy = new ColouredUIElement(@"RadialMenus\Galaxy Sensor Area Enemy");
			MainUI.tooltips.Register(mapOptionSensorAreaEnemy, "Enemy Sensor Area", "(Toggle) Show the sensor coverage of all races in the game. This will help you see which systems are in range of an enemy race.", true);
			mapOptionStarClaims = new ColouredUIElement(@"RadialMenus\Galaxy Star Claims");
			MainUI.tooltips.Register(mapOptionStarClaims, "Show Star Claims", "(Toggle) Show icons next to all claimed star systems on the galaxy map. This will help you avoid colonising claimed star systems.", true);
			mapOptionTradeRoutesFriendly = new ColouredUIElement(@"RadialMenus\Galaxy Trade Routes Friendly");
			MainUI.tooltips.Register(mapOptionTradeRoutesFriendly, "Your Trade Routes", "(Toggle) Show all of your empire's trade routes on the galaxy map. This will help you organise trade routes and spot blockades.", true);
			mapOptionTradeRoutesEnemy = new ColouredUIElement(@"RadialMenus\Galaxy Trade Routes Enemy");
			MainUI.tooltips.Register(mapOptionTradeRoutesEnemy, "Other Trade Routes", "(Toggle) Show trade routes belonging to all other empires in the game. This will help you identify star systems of strategic value.", true);
			mapOptionSystemNames = new ColouredUIElement(@"RadialMenus\Galaxy System Names");
			MainUI.tooltips.Register(mapOptionSystemNames, "Show All System Names", "(Toggle) Show the names of all star systems, including those that are uninhabited. Toggling this off will show the names of only colonised stars.", true);

			// The third argument of each AddButton call equals the string HandleInput compares to
			// flip the matching GameOptions flag, so the two must be changed together.
			radialMenu.AddButton(mapOptionSensorAreaFriendly, "Toggle Friendly Sensor", "Toggle Friendly Sensor");
			radialMenu.AddButton(mapOptionTradeRoutesFriendly, "Your Trade Routes", "Your Trade Routes");
			radialMenu.AddButton(mapOptionStarClaims, "Toggle Star Claims", "Toggle Star Claims");
			radialMenu.AddButton(mapOptionSystemNames, "Show System Names", "Show System Names");
			radialMenu.AddButton(mapOptionTradeRoutesEnemy, "Enemy  Trade Routes", "Enemy Trade Routes");
			radialMenu.AddButton(mapOptionSensorAreaEnemy, "Toggle Enemy Sensor", "Toggle Enemy Sensor");
			#endregion radialmenu

			#region warp

			this.warp = new VertexPositionColor[4];

			#endregion warp

			#region starsInsideSensorRange

			starsInsideSensorRangeList = new List<int>();

			#endregion starsInsideSensorRange

			blank = Shared.Content.Load<Texture2D>("blankblack");
			blankwhite = Shared.Content.Load<Texture2D>("blank");

			starsInsideSensorRangeAlpha = 1.0f;
			starsOutsideSensorRangeAlpha = 1.0f;

			scoutIcon = Shared.Content.Load<Texture2D>(@"UIimages\scouticon");

			missileIcon = Shared.Content.Load<Texture2D>(@"UIimages\scouticon");

			sphere = Shared.Content.Load<Model>(@"Models\" + "geodesic");

			cylinder = Shared.Content.Load<Model>(@"Models\" + "circle2");
			Shared.backgroundTilt = Matrix.Identity;

			starBillboard = Shared.Content.Load<Texture2D>(@"star1");

			starEffect = Shared.Content.Load<Effect>(@"Shaders\optimisedgalaxybillboard");
			nebTex = Shared.Content.Load<Texture2D>(@"Nebulae\gas3");
			nebTex2 = Shared.Content.Load<Texture2D>(@"Nebulae\gas4");
			nebulaVertices = new List<VertexPointSprite>();

			// Both handlers reserve room for 200000 billboards and are built once here. Dust is
			// made subtractive, so it darkens what the additive nebula layer drew.
			nebulaHandler = new GalaxyBillboardHandler(ref nebTex, 1, generator, 200000);
			dustHandler = new GalaxyBillboardHandler(ref nebTex2, 0.3f, generator, 200000);
			uiElements = new List<ColouredUIElement>();
			nebulaHandler.Build(false, true);
			dustHandler.Build(false, true);
			dustHandler.MakeSubtractive();
			Game1.reference.IsMouseVisible = true;

			cursor = 0;

			basicEffect = new BasicEffect(Shared.Device);
			BuildUI();

			// Update is called after each pose change so the view and projection match the new
			// angles before anything projects with them.
			Shared.cameraGalaxy.cameraPosition = new Vector3(0, 0, 3);
			Shared.cameraGalaxy.zRot = 0f;
			Shared.cameraGalaxy.leftrightRot = 1.005f;
			Shared.cameraGalaxy.updownRot = -0.844f;
			Shared.cameraGalaxy.Update(false);

			shipInfoWindow = new ShipDetailInfoWindow(true, true, true);
			shipWindow = new ShipWindow();
			shipWindow2 = new ShipWindow();

			combatsToResolve = new List<int>();

			// set the camera to a position that we can build the starfield from
			Shared.cameraGalaxy.leftrightRot = 0.11f;
			Shared.cameraGalaxy.updownRot = -0.844f;

			Shared.cameraGalaxy.Update(false);

			// Both builders take the four screen locks through instance, which already points at
			// this screen because it was assigned at the top of the constructor.
			BuildStarField();
			SetUpSectorGrid(0);

			// Restores the play pose after the build pose used above.
			Shared.cameraGalaxy.cameraPosition = new Vector3(0, 0, 3);
			Shared.cameraGalaxy.zRot = 0f;
			Shared.cameraGalaxy.leftrightRot = 1.005f;
			Shared.cameraGalaxy.updownRot = -0.844f;
			Shared.cameraGalaxy.Update(false);

			systemWindow = new SystemWindow(0, 0, 0, 0);
			systemWindow2 = new SystemWindow(0, 0, 0, 0);

			// Returns at once if the game is not yet initialised. Otherwise it fills the in-range
			// list and the star field's inside flags.
			UpdateStarsInsideSensorRange(Level.myRace);
		}

		/// <summary>
		/// Rebuilds the existing star field with Reset, which uses scale 1 and the tiny-galaxy star
		/// size, and rebuilds the grid before recomputing sensor range. ResetElapsedTime stops the
		/// game from trying to catch up on the time spent loading.
		/// </summary>
		public override void LoadContent() {
			RefreshStarField();
			RefreshSectorGrid(0);

			UpdateStarsInsideSensorRange(Level.myRace);
			ScreenManager.Game.ResetElapsedTime();
		}

		#endregion constructor;

		#region updating

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		/// <summary>
		/// Handles input in a fixed order. One-shot states come first (autosave, reopen, export
		/// switch-back), then the sensor sphere flag, combat queue and shared MainUI input. Then
		/// come hover picking, fleet and system window actions, and star and fleet clicks. Last are
		/// camera zoom, rotate and pan, the camera rebuild, the radial menu and keys.
		/// Shared.interactedWithMenu starts each pass false; any step that takes the mouse sets it,
		/// and later steps skip that click. Several early returns end the pass before the camera is
		/// rebuilt.
		/// </summary>
		public override void HandleInput(ref GameTime gameTime, ref int x, ref int y, ref int xdif, ref int ydif,
										ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick, ref bool rightClickRelease,
										ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick) {

			Shared.interactedWithMenu = false;
			// Cleared before the save screen fades in, so one request autosaves once.
			if (autosave == true) {
				autosave = false;
				ScreenManager.FadeTopScreen("Save9", "", "Autosaving ...");
			}
			// While the end-turn method runs, galaxy-specific actions are skipped. MainUI input
			// and the camera still update.
			if (!Shared.executingEndTurnMethod) {
				if (Level.singleplayerMission.realMission == true) {
					Level.singleplayerMission.HandleInput(x, y, click);
				}

				#region handle reopening

				if (justReOpened) {
					if (systemWindow.activated) {
						// The stored star index is checked against the current star list. A valid
						// index is rebound so the window's contents refresh; an out-of-range one
						// closes the window without animation.
						if (systemWindow.starNumber >= 0 && systemWindow.starNumber < Level.galaxy.stars.Count) {
							systemWindow.SetStar(systemWindow.starNumber);
						} else
							systemWindow.CloseInstantly();
					}
					// Returning right after the recompute makes the rest of the input wait one
					// pass and then use fresh sensor data.
					UpdateStarsInsideSensorRange(Level.myRace);
					justReOpened = false;
					return;
				}

				#endregion handle reopening

				#region handle exporting resources

				if (exportingResourcesSwitchBack) {
					exportingResourcesSwitchBack = false;
					// Only the two planet tab values reopen the planet screen. For the system
					// window and trade route menu values the galaxy screen stays, and only export
					// mode ends.
					if (exportUIRewind == GalaxyScreen.ExportUIRewind.PlanetStatsTab) {
						OpenPlanet(exportingResourceStar, exportingResourcePlanet);
						PlanetScreen.instance.globalWindow.servicesTab.activated = false;
						PlanetScreen.instance.globalWindow.statsTab.activated = true;
						PlanetScreen.instance.globalWindow.infrastructureTab.activated = false;
					} else if (exportUIRewind == GalaxyScreen.ExportUIRewind.PlanetServicesTab) {
						OpenPlanet(exportingResourceStar, exportingResourcePlanet);
						PlanetScreen.instance.globalWindow.servicesTab.activated = true;
						PlanetScreen.instance.globalWindow.statsTab.activated = false;
						PlanetScreen.instance.globalWindow.infrastructureTab.activated = false;
					}
					// Export mode ends and sensor range is recomputed under normal rules before
					// this pass returns.
					exportingResources = false;
					UpdateStarsInsideSensorRange(Level.myRace);
					return;
				}

				#endregion handle exporting resources

				#region fleet window

				// Sensor spheres show while the player's own fleet window is open and not both
				// animating and closing. They also show while the system window picks a
				// destination for scrapped ships. The override and export mode force them on.
				if (shipWindow != null && shipWindow.activated && (!shipWindow.animating || !shipWindow.closing) && shipWindow.fleet.owner == Level.myRace) {
					showSensorSpheres = true;
				} else if (systemWindow != null && systemWindow.activated && (!systemWindow.animating || !systemWindow.closing) && systemWindow.scrapShipsButton.activated) {
					showSensorSpheres = true;
				} else {
					showSensorSpheres = false;
				}

				if (showSensorSpheresOverride || exportingResources) {
					showSensorSpheres = true;
				}

				// Entries are taken two at a time, so an odd trailing entry stays for a later
				// pass. Example with the player as race 0: [0, 3, 2, 0] raises a warning for race
				// 3 from the first pair and nothing for the second.
				while (combatsToResolve.Count > 1) {
					if (combatsToResolve[0] == Level.myRace) {
						int enemyRace = combatsToResolve[1];
						resolvingCombat = true;
						Vector2 warnButtonPosition = Vector2.Zero;
						// The warning button starts at the projected point of the fleet indexed by
						// the pair's first entry, or at the screen origin when that point is
						// beyond MaxDepth. It then animates to a fixed spot near the bottom
						// centre.
						Vector3 combatPosition = Shared.cameraGalaxy.Viewport.Project(Level.fleets[combatsToResolve[0]].currentLoc, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);

						if (combatPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth) {
							warnButtonPosition = new Vector2(combatPosition.X, combatPosition.Y);
						}
						combatWindow = new ColouredUIElement("", "fight warning button", "fight warning button", (int)warnButtonPosition.X, (int)warnButtonPosition.Y, 0, 0);
						combatWindow.Centre();
						combatWindow.AnimateTo(new Rectangle(GameOptions.screenWidth / 2 - 200, GameOptions.screenHeight - 100, 533, 104), 30);
					}
					combatsToResolve.RemoveAt(0);
					combatsToResolve.RemoveAt(0);
				}
			}

			#endregion fleet window

			// MainUI input runs even during the end-turn method and may set
			// Shared.interactedWithMenu, which every click check below respects.
			MainUI.menusDisabled = false;
			MainUI.HandleInput(this, ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click, ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown, ref doubleClick);
			if (!Shared.executingEndTurnMethod) {
				// While paused, the mouse and keyboard handlers are reset and the pass ends before
				// the camera is rebuilt.
				if (Shared.paused) {
					MouseHandler.Reset();
					KeyboardHandler.Reset();
					return;
				}

				// A right click not taken by a menu cancels export mode, and justReOpened makes
				// the next pass recompute sensor range.
				if (rightClick && !Shared.interactedWithMenu) {
					if (exportingResources) {
						exportingResources = false;
						justReOpened = true;
					}
				}

				// Block galaxy input while the system window animates or the mouse is inside it.
				if (systemWindow.activated && (systemWindow.animating || systemWindow.Intersects(x, y))) {
					if (click || leftmousedown || rightClick || rightmousedown) {
						Shared.interactedWithMenu = true;
					}
				}

				if (combatWindow != null && combatWindow.animating) {
					combatWindow.Animate();
				}

				// Clicking the combat warning starts a fleet combat and ends this pass.
				if (combatWindow != null && combatWindow.Contains(x, y) && click) {
					FleetCombat.instance.Start(Level.fleets[0], Level.fleets[1], null);
					return;
				}

				#region find closest things to mouse

				// The hit tests read iconRect and projectedPosition written by the previous draw,
				// so they lag the camera by one frame. The nearer of the two candidates wins. When
				// both distances are equal, including when neither is found, both are kept.
				float newestfarthestdist = float.MaxValue;
				Fleet fleetOvered = FindClosestFleetToMouse(x, y, out newestfarthestdist);
				float newestdisttostar = float.MaxValue;
				Star starOvered = FindClosestStarToMouse(x, y, out newestdisttostar);

				if (newestfarthestdist < newestdisttostar) {
					starOvered = null;
				}
				if (newestdisttostar < newestfarthestdist) {
					fleetOvered = null;
				}

				#endregion find closest things to mouse

				#region ship window

				movingFleet = null;
				if (shipWindow != null && shipWindow.activated) {
					shipWindow.HandleInput();
				}
				if (shipWindow2 != null && shipWindow2.activated) {
					shipWindow2.HandleInput();
				}
				// While the ship window closes, its fleet's preview is dropped and the click is
				// marked used, so it cannot also select something on the map.
				if (shipWindow != null && shipWindow.closing && shipWindow.activated) {
					if (shipWindow.fleet != null) {
						shipWindow.fleet.testMoving = false;
					}
					disableClickOnUI = true;
					Shared.interactedWithMenu = true;
					movingFleet = null;
				}
				// Null fleets are removed first so the loop below can touch every entry. Then
				// every fleet's testMoving flag is reset for this pass.
				if (Level.fleets != null) {
					bool cleanupFleets = false;
					for (int k = 0; k < Level.fleets.Count; k++) {
						if (Level.fleets[k] == null) {
							cleanupFleets = true;
						}
					}
					if (cleanupFleets)
						Level.FleetCleanup();
					for (int k = 0; k < Level.fleets.Count; k++) {
						if (Level.fleets[k] != null) {
							Level.fleets[k].testMoving = false;
						}
					}
				}
				if (movingFleet != null && movingFleet.owner == Level.myRace) {
					if (starOvered != null) {
						movingFleet.SetTestDestination(starOvered.starNumber, GameOptions.gameplayAutoWormholes);

						if (click) {
							if (CanSendShipToStar(movingFleet.testDestinationStar, movingFleet)) {
								List<Ship> ships = new List<Ship>();
								if (shipWindow != null) {
									for (int i = 0; i < shipWindow.selectedShips.Count; i++) {
										if (shipWindow.selectedShips[i]) {
											ships.Add(shipWindow.fleet.ships[i]);
										}
									}
								}
								Fleet toAdd = movingFleet.Split(ships);
								Level.fleets.Add(toAdd);
								toAdd.SetDestination(movingFleet.testDestinationStar, false);
								Level.MergeFleets();
								shipWindow.Close(GameOptions.timerWindowAnimationFrames);

								Sound.Play("button clicked");
								Shared.interactedWithMenu = true;
							}
						}
					}
				}

				// In scrap-ships mode the new fake fleet previews a route to the hovered star. A
				// click confirms it only when CanSendShipToStar allows that star, and hovering
				// empty space drops the preview.
				if (systemWindow != null && systemWindow.activated && systemWindow.scrapShipsButton.activated) {
					disableClickOnUI = true;
					movingFleet = null;
					if (starOvered != null) {
						systemWindow.newFakeFleet.SetTestDestination(starOvered.starNumber, GameOptions.gameplayAutoWormholes);

						if (click) {
							if (CanSendShipToStar(systemWindow.newFakeFleet.testDestinationStar, systemWindow.newFakeFleet)) {
								systemWindow.ConfirmFakeFleet(starOvered.starNumber);
								Sound.Play("button clicked");
								Shared.interactedWithMenu = true;
							}
						}
					} else
						systemWindow.newFakeFleet.testMoving = false;
				}
				#endregion ship window

				#region flag for re-initialisation

				// Set every pass, so DrawUnderUI rebuilds fleet route lines on each draw.
				updateFleetLines = true;
				isFleetWindowOpen = false;

				// A ship window anywhere in MainUI's open list blocks opening a system window by
				// star click below.
				for (int i = 0; i < MainUI.windowsOpen.Count; i++) {
					if (MainUI.windowsOpen[i] is ShipWindow) {
						isFleetWindowOpen = true;
						break;
					}
				}
				if (Game1.galaxyScreen.shipInfoWindow.shouldDraw) {
					Game1.galaxyScreen.shipInfoWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
				}
				if (systemWindow.activated) {
					systemWindow.HandleInput(click, clickRelease, rightClick, rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
				}
				#endregion flag for re-initialisation

				#region Open/Close system window

				#region Find if scrap ships button is activated

				bool scrapShipsButtonActivated = false;

				if (systemWindow.activated && systemWindow.scrapShipsButton.activated) {
					scrapShipsButtonActivated = true;
				}

				#endregion Find if scrap ships button is activated

				// A star click is handled only when no click is still disabled, no menu took the
				// input, and the scrap-ships pick is not active. An open system window is first
				// copied into systemWindow2, which animates the old view away. Clicking the star
				// already shown closes the window. Any other star opens it, unless a ship window
				// is open.
				if (!disableClickOnUI && click && starOvered != null && !Shared.interactedWithMenu && !scrapShipsButtonActivated) {
					disableClickOnUI = true;

					if (systemWindow.activated) {
						systemWindow2.Imprint(systemWindow);
						systemWindow2.CloseWindow();
					}
					if (starOvered.starNumber == systemWindow.starNumber && systemWindow.activated) {
						systemWindow.CloseWindow();
					} else if (!isFleetWindowOpen) {
						systemWindow.SetStar(starOvered.starNumber);
						systemWindow.background.StartAnimating();
					}
				} else if (!disableClickOnUI && click && !Shared.interactedWithMenu) {
					// Fleet clicks: a moving fleet opens its ship window. An idle fleet opens the
					// system window of the star it sits at, on the friendly or enemy ships tab
					// depending on its owner.
					if (fleetOvered != null && newestfarthestdist < newestdisttostar) {
						if (fleetOvered.moving) {
							OpenFleet(fleetOvered);
						} else {
							if (fleetOvered.owner == Level.myRace) {
								systemWindow.SetStar(fleetOvered.startStar);
								systemWindow.statsTab.activated = false;
								systemWindow.friendlyShipsTab.activated = true;
								systemWindow.enemyShipsTab.activated = false;
								systemWindow.background.StartAnimating();
							}
							else {
								systemWindow.SetStar(fleetOvered.startStar);
								systemWindow.statsTab.activated = false;
								systemWindow.friendlyShipsTab.activated = false;
								systemWindow.enemyShipsTab.activated = true;
								systemWindow.background.StartAnimating();
							}
						}
					}
				}
				if (systemWindow2.activated && systemWindow2.animating) {
					systemWindow2.Animate();
				}

				// disableClickOnUI stays set until every mouse button is up, so one held press
				// acts only once.
				if (disableClickOnUI) {
					if (!click && !leftmousedown && !rightmousedown) {
						disableClickOnUI = false;
					}
				}
				#endregion Open/Close system window
			}

			#region check mouse in UI

			// The camera reacts to scroll and drags only when the mouse is over no window and no
			// menu took the input.
			bool isMouseAlone = true;

			if (Shared.interactedWithMenu) {
				isMouseAlone = false;
			}
			if (systemWindow.activated && systemWindow.bounds.Contains(MouseHandler.x, MouseHandler.y)) {
				isMouseAlone = false;
			}
			if (systemWindow2.activated && systemWindow2.bounds.Contains(MouseHandler.x, MouseHandler.y)) {
				isMouseAlone = false;
			}
			if (Shared.victoryWindow != null && Shared.victoryWindow.open) {
				isMouseAlone = false;
			}
			if (shipWindow != null && shipWindow.activated && shipWindow.bounds.Contains(MouseHandler.x, MouseHandler.y)) {
				isMouseAlone = false;
			}
			if (shipInfoWindow != null && shipInfoWindow.isActive && shipInfoWindow.background.bounds.Contains(MouseHandler.x, MouseHandler.y)) {
				isMouseAlone = false;
			}

			#endregion check mouse in UI

			if (isMouseAlone) {
				if (scrolldif != 0) {
					Shared.cameraGalaxy.cameraPosition = mapPosition;
					// Zoom moves 0.001 per scroll unit and is clamped to [0.1, 4]. Example: a
					// scroll of 120 from 2.0 gives 1.88.
					zoomLevel -= scrolldif * 0.001f;

					if (zoomLevel < 0.1f) {
						zoomLevel = 0.1f;
					}

					if (zoomLevel > 4f) {
						zoomLevel = 4f;
					}
				} else if (leftmousedown) {
					// The top strip, down to the menu button's bottom, and the listed HUD icons
					// are excluded, so dragging from them does not turn the camera.
					Rectangle uiArea = new Rectangle(0, 0, GameOptions.screenWidth, MainUI.menuMenu.button.bounds.Bottom);

					if (!MainUI.endTurnButton.Contains(x, y) &&
						!MainUI.galaxyButton.Contains(x, y) && !MainUI.moneyIcon.Contains(x, y) &&
						!MainUI.populationIcon.Contains(x, y) &&
						!MainUI.commandIcon.Contains(x, y) && !MainUI.researchIcon.Contains(x, y) &&
						!uiArea.Contains(x, y)) {
						Shared.cameraGalaxy.cameraPosition = mapPosition;

						// 0.003 radians per pixel, so a 100-pixel drag turns the view about 17
						// degrees.
						Shared.cameraGalaxy.leftrightRot -= xdif * 0.003f;
						Shared.cameraGalaxy.updownRot -= ydif * 0.003f;
					}
				} else if (rightmousedown)
				{
					Rectangle uiArea = new Rectangle(0, 0, GameOptions.screenWidth, MainUI.menuMenu.button.bounds.Bottom);

					if (!MainUI.endTurnButton.Contains(x, y) &&
						!MainUI.galaxyButton.Contains(x, y) && !MainUI.moneyIcon.Contains(x, y) &&
						!MainUI.populationIcon.Contains(x, y) &&
						!MainUI.commandIcon.Contains(x, y) && !MainUI.researchIcon.Contains(x, y) &&
						!uiArea.Contains(x, y)) {
						// The summed drag tells a pan apart from a right click for the radial
						// menu.
						if (xdif != 0) {
							movedMap += Math.Abs(xdif);
						}
						if (ydif != 0) {
							movedMap += Math.Abs(ydif);
						}
						// Pan step per pixel grows with zoom. Example: zoom 2 and a jump distance
						// of 100 give 2.1 × 0.1 × 0.9 = 0.189 units per pixel.
						float mapspeedHere = (zoomLevel + 0.1f) * (GameOptions.PRIVATEmaxStarSystemJumpDistance / 1000f) * 0.9f;
						// Horizontal drag moves along the camera's left vector and vertical drag
						// along its up vector, so panning follows the current view direction.
						mapPosition.X += (xdif * mapspeedHere * Shared.cameraGalaxy.cameraMatrix.Left).X;
						mapPosition.Y += (xdif * mapspeedHere * Shared.cameraGalaxy.cameraMatrix.Left).Y;
						mapPosition.Z += (xdif * mapspeedHere * Shared.cameraGalaxy.cameraMatrix.Left).Z;
						mapPosition.X += (ydif * mapspeedHere * Shared.cameraGalaxy.cameraMatrix.Up).X;
						mapPosition.Y += (ydif * mapspeedHere * Shared.cameraGalaxy.cameraMatrix.Up).Y;
						mapPosition.Z += (ydif * mapspeedHere * Shared.cameraGalaxy.cameraMatrix.Up).Z;

						// Each axis is clamped separately, keeping the orbit point inside a cube
						// of half-side PRIVATEmaxStarSystemJumpDistance.
						if (mapPosition.X > GameOptions.PRIVATEmaxStarSystemJumpDistance)
							mapPosition.X = GameOptions.PRIVATEmaxStarSystemJumpDistance;
						if (mapPosition.Z > GameOptions.PRIVATEmaxStarSystemJumpDistance)
							mapPosition.Z = GameOptions.PRIVATEmaxStarSystemJumpDistance;
						if (mapPosition.Y > GameOptions.PRIVATEmaxStarSystemJumpDistance)
							mapPosition.Y = GameOptions.PRIVATEmaxStarSystemJumpDistance;

						if (mapPosition.X < -GameOptions.PRIVATEmaxStarSystemJumpDistance)
							mapPosition.X = -GameOptions.PRIVATEmaxStarSystemJumpDistance;
						if (mapPosition.Z < -GameOptions.PRIVATEmaxStarSystemJumpDistance)
							mapPosition.Z = -GameOptions.PRIVATEmaxStarSystemJumpDistance;
						if (mapPosition.Y < -GameOptions.PRIVATEmaxStarSystemJumpDistance)
							mapPosition.Y = -GameOptions.PRIVATEmaxStarSystemJumpDistance;
					}
				}
			}

			// Orbit rebuild. The camera is first placed at mapPosition and updated so cameraMatrix
			// reflects the current angles. It is then pulled back along Forward by the jump
			// distance times zoom and updated again. Without the first update the pull-back would
			// use last frame's direction.
			Shared.cameraGalaxy.cameraPosition = mapPosition;
			Shared.cameraGalaxy.Update(true);

			Shared.cameraGalaxy.cameraPosition -= Shared.cameraGalaxy.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
			Shared.cameraGalaxy.Update(true);

			#region update radial menu

			// The radial menu animates regardless of isMouseAlone; its input is only handled when the mouse is alone.
			if (radialMenu != null) {
				radialMenu.Animate();
				// A right release opens or closes the menu only when all of these hold: the drag
				// stayed within 12 pixels, no menu took the input, the mouse is off the system
				// window and alone. The pass then ends. Because of that return, movedMap is reset
				// on a later pass once the button is up.
				if (rightClickRelease && movedMap <= 12 && !Shared.interactedWithMenu && !systemWindow.bounds.Contains(x, y) && isMouseAlone) {
					if (radialMenu.isOpen) {
						radialMenu.Close();
						Shared.interactedWithMenu = true;
					} else {
						radialMenu.Open(x, y, true);
						Shared.interactedWithMenu = true;
					}
					return;
				} else if (radialMenu.isOpen && isMouseAlone) {
					// The result is the chosen button's id or an empty string, and each match
					// flips one display option.
					string result = radialMenu.HandleInput(x, y, click, rightClickRelease);
					if (result == "Toggle Friendly Sensor") {
						GameOptions.galaxyDisplayFriendlySensor = !GameOptions.galaxyDisplayFriendlySensor;
					}
					if (result == "Toggle Enemy Sensor") {
						GameOptions.galaxyDisplayEnemySensor = !GameOptions.galaxyDisplayEnemySensor;
					}
					if (result == "Toggle Star Claims") {
						GameOptions.galaxyDisplayStarClaims = !GameOptions.galaxyDisplayStarClaims;
					}
					if (result == "Your Trade Routes") {
						GameOptions.galaxyScreenShowTradeRoutes = !GameOptions.galaxyScreenShowTradeRoutes;
					}
					if (result == "Enemy Trade Routes") {
						GameOptions.galaxyDisplayEnemyTradeRoutes = !GameOptions.galaxyDisplayEnemyTradeRoutes;
					}
					if (result == "Show System Names") {
						GameOptions.galaxyDisplaySystemNames = !GameOptions.galaxyDisplaySystemNames;
					}
					// Any choice marks the input used, saves the settings and ends the pass.
					if (result.Length > 0) {
						Shared.interactedWithMenu = true;
						GameOptions.SaveSettingsToFile();
						return;
					}
				}
			}
			#endregion update radial menu

			// Reset after the radial check, so the release frame still sees the drag total.
			if (!rightmousedown) {
				movedMap = 0;
			}

			#region handle key presses

			if (!Shared.executingEndTurnMethod) {
				if (!KeyboardHandler.keyboardLock) {
					if (!MainUI.dialogPopup.animating) {
						if (!MainUI.dialogPopup.isActive) {
							// Held arrow or WASD keys rotate by Shared.deltaTime radians per pass
							// and rebuild the orbit the same way as the mouse path. Keys are read
							// only with no keyboard lock and no active or animating dialog.
							if (KeyboardHandler.IsKeyHeld(Keys.Up) || KeyboardHandler.IsKeyHeld(Keys.W)) {
								Shared.cameraGalaxy.updownRot -= Shared.deltaTime;
								Shared.cameraGalaxy.cameraPosition = mapPosition;
								Shared.cameraGalaxy.Update(true);
								Shared.cameraGalaxy.cameraPosition -= Shared.cameraGalaxy.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
								Shared.cameraGalaxy.Update(true);
							}

							if (KeyboardHandler.IsKeyHeld(Keys.Left) || KeyboardHandler.IsKeyHeld(Keys.A)) {
								Shared.cameraGalaxy.leftrightRot -= Shared.deltaTime;
								Shared.cameraGalaxy.cameraPosition = mapPosition;
								Shared.cameraGalaxy.Update(true);
								Shared.cameraGalaxy.cameraPosition -= Shared.cameraGalaxy.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
								Shared.cameraGalaxy.Update(true);
							}

							if (KeyboardHandler.IsKeyHeld(Keys.Right) || KeyboardHandler.IsKeyHeld(Keys.D)) {
								Shared.cameraGalaxy.leftrightRot += Shared.deltaTime;
								Shared.cameraGalaxy.cameraPosition = mapPosition;
								Shared.cameraGalaxy.Update(true);

								Shared.cameraGalaxy.cameraPosition -= Shared.cameraGalaxy.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
								Shared.cameraGalaxy.Update(true);
							}

							if (KeyboardHandler.IsKeyHeld(Keys.Down) || KeyboardHandler.IsKeyHeld(Keys.S)) {
								Shared.cameraGalaxy.updownRot += Shared.deltaTime;
								Shared.cameraGalaxy.cameraPosition = mapPosition;
								Shared.cameraGalaxy.Update(true);

								Shared.cameraGalaxy.cameraPosition -= Shared.cameraGalaxy.cameraMatrix.Forward * new Vector3(GameOptions.PRIVATEmaxStarSystemJumpDistance * zoomLevel);
								Shared.cameraGalaxy.Update(true);
							}

							#region pause menu

							// Escape unwinds one layer per press: export mode, then an idle ship
							// window, then an idle system window, and only then the pause menu.
							if (KeyboardHandler.IsKeyPressed(Keys.Escape)) {
								if (exportingResources) {
									exportingResources = false;
									justReOpened = true;
								} else if (shipWindow != null && shipWindow.activated && !shipWindow.animating) {
									shipWindow.Close(GameOptions.timerWindowAnimationFrames);
								} else if (systemWindow.activated && !systemWindow.animating) {
									systemWindow.CloseWindow();
								} else {
									ScreenManager.AddScreen(new PauseMenuScreen(), ControllingPlayer);
								}
							}

							#endregion pause menu
						}
					}
				}
				// The keyboard lock lasts one pass. It is cleared here whether or not keys were
				// handled, except while the end-turn method runs.
				KeyboardHandler.keyboardLock = false;
			}

			#endregion handle key presses

		}


		#region fleet / star input methods

		/// <summary>
		/// Returns the star whose hit box holds (x, y) and whose projected centre is nearest
		/// MouseHandler's position, with that pixel distance in diststar. With no match it returns
		/// null and float.MaxValue. The square box has side (size/2 + 50) × 40 / camera distance,
		/// so a star of size 20 seen from 40 units gets a 60-pixel box. Only stars with projected
		/// depth between 1000 and MaxDepth count.
		/// </summary>
		private Star FindClosestStarToMouse(int x, int y, out float diststar) {
			Vector3 projectedPosition = Vector3.Zero;
			Rectangle starBox = Rectangle.Empty;
			Star starToBeReturned = null;
			diststar = float.MaxValue;

			for (int i = 0; i < Level.galaxy.stars.Count; i++) {
				Star star = Level.galaxy.stars[i];

				projectedPosition = star.projectedPosition;
				float camDist = Vector3.Distance(star.StarPosition, Shared.cameraGalaxy.cameraPosition);

				float dist = Vector2.Distance(new Vector2(projectedPosition.X, projectedPosition.Y), new Vector2(MouseHandler.x, MouseHandler.y));

				int starObjectWidth = (int)((star.size / 2 + 50) * 40 / camDist);
				int starObjectHeight = (int)((star.size / 2 + 50) * 40 / camDist);
				starBox = new Rectangle((int)projectedPosition.X - starObjectWidth / 2, (int)projectedPosition.Y - starObjectHeight / 2, starObjectWidth, starObjectHeight);

				if (projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth && projectedPosition.Z > 1000) {
					if (starBox.Contains(x, y)) {
						if (dist < diststar) {
							starToBeReturned = star;
							diststar = dist;
						}
					}
				}
			}

			return starToBeReturned;
		}

		#endregion fleet / star input methods;

		#region helper methods

		#region sending ships/colonists/spies/marines to another star
		/// <summary>
		/// Returns the fleet whose last drawn icon rectangle holds (x, y) and whose rectangle
		/// centre is nearest MouseHandler's position, with that distance in dista. It holds the
		/// lock on Level.fleets during the scan.
		/// </summary>
		private static Fleet FindClosestFleetToMouse(int x, int y, out float dista) {
			lock(Level.fleets)
			{ 
				dista = float.MaxValue;
				Fleet fleetToBeReturned = null;

				for (int i = 0; i < Level.fleets.Count; i++) {
					Rectangle box = Level.fleets[i].iconRect;
					if (Level.fleets[i].iconRect.Contains(x, y)) {
						float dist = Vector2.Distance(new Vector2(Level.fleets[i].iconRect.Center.X, Level.fleets[i].iconRect.Center.Y),
													  new Vector2(MouseHandler.x, MouseHandler.y));
						if (dist < dista) {
							fleetToBeReturned = Level.fleets[i];
							dista = dist;
						}
					}
				}
				return fleetToBeReturned;
			}
		}

		/// <summary>
		/// Finds the fleet's index by reference and opens it. A fleet not in Level.fleets is
		/// ignored.
		/// </summary>
		public void OpenFleet(Fleet fleetToOpen) {
			lock(Level.fleets)
			{ 
				for (int i = 0; i < Level.fleets.Count; i++) { 
					if (Level.fleets[i] == fleetToOpen) {
						OpenFleet(i);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing in export mode. If the clicked fleet is already shown, its window closes
		/// toward the fleet's screen point. For another fleet, shipWindow2 copies and animates the
		/// old view away while shipWindow shows the new one. The system window is then closed and
		/// the click marked used.
		/// </summary>
		public void OpenFleet(int fleetToOpen) {
			if (exportingResources)
				return;
			if (shipWindow.activated) {
				Vector3 pos = Shared.cameraGalaxy.Viewport.Project(Level.fleets[fleetToOpen].currentLoc, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);

				Rectangle destination = new Rectangle((int)pos.X, (int)pos.Y, 0, 0);

				if (shipWindow.fleet == Level.fleets[fleetToOpen]) {
					shipWindow.finalBounds = destination;
					shipWindow.Close(GameOptions.timerWindowAnimationFrames);
				} else {
					shipWindow2.Imprint(shipWindow);

					shipWindow2.finalBounds = destination;
					shipWindow2.Close(GameOptions.timerWindowAnimationFrames);
					shipWindow.Activate(Level.fleets[fleetToOpen]);
				}
			} else {
				shipWindow.Activate(Level.fleets[fleetToOpen]);
			}
			systemWindow.CloseWindow();
			disableClickOnUI = true;
			Shared.interactedWithMenu = true;
		}

		/// <summary>
		/// Enters export mode. It records the return tab and the exporting star and planet, and
		/// sets justReOpened so the next pass recomputes sensor range under export rules. Every
		/// open window gets Close(1) followed by two Animate steps, and the system window opens on
		/// the exporting star.
		/// </summary>
		public void BeginExporting(int exportStar, int exportPlanet, ExportUIRewind rewind) {
			exportUIRewind = rewind;
			exportingResources = true;
			justReOpened = true;
			exportingResourceStar = exportStar;
			exportingResourcePlanet = exportPlanet;
			for (int i = 0; i < MainUI.windowsOpen.Count; i++) {
				MainUI.windowsOpen[i].Close(1);
				MainUI.windowsOpen[i].Animate();
				MainUI.windowsOpen[i].Animate();
			}
			systemWindow.SetStar(exportingResourceStar);
			systemWindow.background.StartAnimating();
		}
		#endregion sending ships/colonists/spies/marines to another star;

		#region Temporal Rift

		/// <summary>
		/// Places a temporal rift at a random offset from the given star and registers it. Returns
		/// null when no rift slot is open or when 100 placements all land within 10 units of some
		/// star.
		/// </summary>
		public TemporalRift AddTemporalRift(int starnumber, int planetNumber, TemporalRift.RiftType riftType, bool taskbarNotification) {
			if (!TemporalRift.IsRiftSlotOpen()) {
				return null;
			}

			int minRadius = 10;
			int maxRadius = 30;
			// The radius is 10 to 29, since Random.Next excludes its upper bound.
			int testingRadius = Shared.random.Next(minRadius, maxRadius);

			bool foundSomeProblem = true;
			int timesTried = 100;
			Vector3 directionToPutItIn = new Vector3(testingRadius, 0, 0);
			Matrix pitch = Matrix.Identity;
			Matrix yaw = Matrix.Identity;
			Matrix roll = Matrix.Identity;
			Vector3 possibleRelLocation = Vector3.Zero;
			do {
				// Random whole-degree pitch, yaw and roll turn the offset vector. Flat galaxies
				// drop Y, which can shorten the offset enough to fail the 10-unit check against
				// the home star.
				pitch = Matrix.CreateRotationX(MathHelper.ToRadians(Shared.random.Next(0, 360)));
				yaw = Matrix.CreateRotationY(MathHelper.ToRadians(Shared.random.Next(0, 360)));
				roll = Matrix.CreateRotationZ(MathHelper.ToRadians(Shared.random.Next(0, 360))); 

				possibleRelLocation = Vector3.Transform(directionToPutItIn, pitch * yaw * roll);
				if (Level.galaxy.flat) {
					possibleRelLocation.Y = 0;
				}

				// Any star closer than 10 units rejects the candidate and costs one of the 100
				// tries. Setting i2 past the count ends the scan.
				foundSomeProblem = false;
				for (int i2 = 0; i2 < Level.galaxy.stars.Count; i2++) {
					float distance = Vector3.Distance(Level.galaxy.stars[i2].StarPosition, (Level.galaxy.stars[starnumber].StarPosition + possibleRelLocation));
					if (distance < 10) {
						foundSomeProblem = true;
						i2 = Level.galaxy.stars.Count + 1;
						timesTried -= 1;
					}
				}
			} while (foundSomeProblem && timesTried > 0);

			// timesTried drops only on rejection, so it reaches 0 only after 100 rejections.
			if (!(timesTried > 0))
				return null;
			Vector3 starPosition = Level.galaxy.stars[starnumber].StarPosition + possibleRelLocation;
			var theRift = new TemporalRift(starPosition, riftType, starnumber, planetNumber);

			Level.galaxy.rifts.Add(theRift);
			theRift.EndTurn();

			// The taskbar entry appears only when the player's race could send a ship to the
			// rift's position.
			if (taskbarNotification && instance.CanSendShipTo3DCoordinates(theRift.star.StarPosition, Level.myRace))
				MainUI.taskBar.AddTemporalRift(theRift);

			return theRift;
		}

		#endregion Temporal Rift

		#region AI stuff

		/// <summary>
		/// Picks the colony ship nearest the target among idle fleets of the race, meaning start
		/// equals destination and not moving. A ship qualifies if its fleet is already at the
		/// target star or the ship has a non-zero FTL speed cap. Distance is measured from the
		/// fleet, so the first qualifying ship in the closest fleet wins. Nothing happens when no
		/// ship qualifies.
		/// </summary>
		public void SendColonyShip(int starToSendTo, int planetToSendTo, int race, PlanetAI ai = null) {
			Fleet colonyFleet = null;
			Ship colonyShip = null;
			float colonyShipDistFromTarget = float.MaxValue;
			for (int i = 0; i < Level.fleets.Count; i++) {
				Fleet fleet = Level.fleets[i];

				if (fleet.owner == race && fleet.startStar == fleet.destinationStar && fleet.moving == false) {
					for (int j = 0; j < fleet.ships.Count; j++) {
						if (fleet.startStar == starToSendTo || fleet.ships[j].ftlSpeedCap != 0) {
							if (fleet.ships[j].IsColonyShip()) {
								float distFromTarget = Vector3.Distance(fleet.currentLoc, Level.galaxy.stars[starToSendTo].StarPosition);
								if (distFromTarget < colonyShipDistFromTarget) {
									colonyFleet = fleet;
									colonyShip = fleet.ships[j];
									colonyShipDistFromTarget = distFromTarget;
								}
							}
						}
					}
				}
			}

			// The chosen ship is split into its own fleet with colonise-on-arrival set. Wormholes
			// are used automatically when the option is on or the owner is AI controlled.
			if (colonyFleet != null && colonyShip != null) {
				colonyShip.destinationPlanet = planetToSendTo;
				colonyShip.coloniseOnArrival = true;
				colonyShip.coloniseAI = ai;

				List<Ship> templist = new List<Ship>();
				templist.Add(colonyShip);
				Fleet toAdd = colonyFleet.Split(templist);

				Level.fleets.Add(toAdd);
				toAdd.SetDestination(starToSendTo, false, GameOptions.gameplayAutoWormholes || Level.races[colonyFleet.owner].galaxyAI != null);
				// AI owners also send a star claim to each other race in the loop that can reach
				// the target star.
				if (Level.races[colonyShip.owner].galaxyAI != null) {
					List<int> racesInRange = new List<int>();
					for (int otherRace = 0; otherRace < Level.races.Count - 1; otherRace++) {
						if (otherRace != colonyShip.owner && instance.CanSendShipTo3DCoordinates(Level.galaxy.stars[starToSendTo].StarPosition, otherRace)) {
							racesInRange.Add(otherRace);
						}
					}
					for (int k = 0; k < racesInRange.Count; k++) {
						Diplomacy.SendStarClaim(colonyShip.owner, racesInRange[k], starToSendTo);
					}
				}
			}
		}

		#endregion AI stuff;
		/// <summary>
		/// Hands the ship to the planet screen and queues a yes/no popup. The Yes button carries
		/// the planet and the No button carries the ship.
		/// </summary>
		public void TriggerColoniseScreen(int starToColonize, int planetToColonize, Ship colonyShip) {
			PlanetScreen.instance.colonyShip = colonyShip;

			Planet planetColonized = Level.galaxy.stars[starToColonize].planets[planetToColonize];

			MainUI.PopupInfo popup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.ColonisePlanet);
			popup.AddTitle("Colonise " + planetColonized.name + "?", 16, true);
			popup.AddLeftButton("Yes", planetColonized);
			popup.AddRightButton("No", colonyShip);
			popup.AddPlanetTooltip(planetColonized, new Vector2(0, -0.025f));

			MainUI.AddPopupToOpenedQueue(popup);
		}
		#endregion helper methods;

		public void OpenPlanet(int starNumber, int planetNumber) {
			Shared.SwitchToPlanetScreen(starNumber, planetNumber, false);
		}

		/// <summary>
		/// Same selection as SendColonyShip, but for spy ships. The nearest qualifying spy is split
		/// off with spyOnArrival set, and no star claims are sent.
		/// </summary>
		public void SendSpyToPlanet(int starNumber, int planetNumber, int raceNum) {
			Fleet fleetToSendSpyFrom = null;
			Ship spyToSend = null;
			float shortestDistanceToStar = float.MaxValue;
			for (int i = 0; i < Level.fleets.Count; i++) {
				Fleet fleet = Level.fleets[i];

				if (fleet.owner == raceNum && fleet.startStar == fleet.destinationStar && fleet.moving == false) {
					for (int j = 0; j < fleet.ships.Count; j++) {
						if (fleet.startStar == starNumber || fleet.ships[j].ftlSpeedCap != 0) {
							if (fleet.ships[j].IsSpyShip()) {
								float distFromTarget = Vector3.Distance(fleet.currentLoc, Level.galaxy.stars[starNumber].StarPosition);
								if (distFromTarget < shortestDistanceToStar) {
									fleetToSendSpyFrom = fleet;
									spyToSend = fleet.ships[j];
									shortestDistanceToStar = distFromTarget;
								}
							}
						}
					}
				}
			}
			if (fleetToSendSpyFrom != null && spyToSend != null) {
				spyToSend.destinationPlanet = planetNumber;
				spyToSend.spyOnArrival = true;

				List<Ship> templist = new List<Ship>();
				templist.Add(spyToSend);
				Fleet toAdd = fleetToSendSpyFrom.Split(templist);

				Level.fleets.Add(toAdd);
				toAdd.SetDestination(starNumber, false, GameOptions.gameplayAutoWormholes || Level.races[spyToSend.owner].galaxyAI != null);
			}
		}

		/// <summary>
		/// Same selection for survey ships, which are flagged scanOnArrival; AI owners may then
		/// claim the star.
		/// </summary>
		public void SendSurveyShipToPlanet(int starToSendTo, int planetToSendTo, int raceNum) {
			Fleet fleetToSendSpyFrom = null;
			Ship spyToSend = null;
			float shortestDistanceToStar = float.MaxValue;
			for (int i = 0; i < Level.fleets.Count; i++) {
				Fleet fleet = Level.fleets[i];

				if (fleet.owner == raceNum && fleet.startStar == fleet.destinationStar && fleet.moving == false) {
					for (int j = 0; j < fleet.ships.Count; j++) {
						if (fleet.startStar == starToSendTo || fleet.ships[j].ftlSpeedCap != 0) {
							if (fleet.ships[j].IsSurveyShip()) {
								float distFromTarget = Vector3.Distance(fleet.currentLoc, Level.galaxy.stars[starToSendTo].StarPosition);
								if (distFromTarget < shortestDistanceToStar) {
									fleetToSendSpyFrom = fleet;
									spyToSend = fleet.ships[j];
									shortestDistanceToStar = distFromTarget;
								}
							}
						}
					}
				}
			}
			if (fleetToSendSpyFrom != null && spyToSend != null) {
				spyToSend.destinationPlanet = planetToSendTo;
				spyToSend.scanOnArrival = true;

				List<Ship> templist = new List<Ship>();
				templist.Add(spyToSend);
				Fleet toAdd = fleetToSendSpyFrom.Split(templist);

				Level.fleets.Add(toAdd);
				toAdd.SetDestination(starToSendTo, false, GameOptions.gameplayAutoWormholes || Level.races[spyToSend.owner].galaxyAI != null);
				if (Level.races[spyToSend.owner].galaxyAI != null) {
					// The claim chance starts at 0.5, adds 0.1 per existing planet whose
					// environment matches the race's first colonisable environment, and adds 0.2
					// each for a Military personality and an Expand goal. Example: two matching
					// planets and a Military personality give 0.9. A total of 1.0 or more always
					// claims.
					float chanceStarClaimSent = 0.5f;
					// planets with an environment the race can colonise make a claim more likely

					for (int i = 0; i < Level.galaxy.stars[starToSendTo].planets.Count; i++) {
						if (Level.galaxy.stars[starToSendTo].planets[i].exists) {
							if (Level.galaxy.stars[starToSendTo].planets[i].environmentType == Level.races[spyToSend.owner].environmentsCanPlaceColonyIn[0]) {
								chanceStarClaimSent += 0.1f;
							}
						}
					}
					if (Level.races[spyToSend.owner].galaxyAI.personality == PlanetAI.PlanetAIPersonality.Military) {
						chanceStarClaimSent += 0.2f;
					}
					if (Level.races[spyToSend.owner].galaxyAI.goal == GalaxyAI.AIGoal.Expand) {
						chanceStarClaimSent += 0.2f;
					}

					if (Shared.random.NextDouble() < chanceStarClaimSent) {
						List<int> racesInRange = new List<int>();
						for (int otherRace = 0; otherRace < Level.races.Count - 1; otherRace++) {
							if (otherRace != spyToSend.owner && instance.CanSendShipTo3DCoordinates(Level.galaxy.stars[starToSendTo].StarPosition, otherRace)) {
								racesInRange.Add(otherRace);
							}
						}
						for (int k = 0; k < racesInRange.Count; k++) {
							Diplomacy.SendStarClaim(spyToSend.owner, racesInRange[k], starToSendTo);
						}
					}
				}
			}
		}
		#region colonise stuff

		/// <summary>
		/// Generates the planet first if needed. For the player's race without an AI colony order,
		/// it opens the planet screen so the first city is placed by hand. Otherwise the colony is
		/// founded at once, and an AI governor takes over if a colony was created; an order without
		/// an AI gets Easy and Balanced. The ship is then removed.
		/// </summary>
		public void ColonisePlanet(int race, int starNumber, int planetNumber, Ship colonyShip) {
			if (!Level.galaxy.stars[starNumber].planets[planetNumber].generated) {
				Level.galaxy.stars[starNumber].planets[planetNumber].GeneratePlanet(null, null);
			}

			if ((colonyShip == null || colonyShip.coloniseAI == null) && race == Level.myRace) {
				Level.galaxy.stars[starNumber].planets[planetNumber].placingColonyFromOrbit = true;
				OpenPlanet(starNumber, planetNumber);
				PlanetScreen.instance.placingCity = true;
				PlanetScreen.instance.infrastructureBeingPlaced = null;
				PlanetScreen.instance.roadBeingPlaced = null;
			} else {
				if (colonyShip.coloniseAI == null) {
					colonyShip.coloniseAI = new PlanetAI(PlanetAI.PlanetAIDifficulty.Easy, PlanetAI.PlanetAIPersonality.Balanced, PlanetAI.PlanetAISpecialisation.Balanced);
				}

				Level.galaxy.stars[starNumber].planets[planetNumber].ColonisePlanet(race);

				if (Level.galaxy.stars[starNumber].planets[planetNumber].colonies.Count > 0) {
					Level.galaxy.stars[starNumber].planets[planetNumber].PutAIInControl(colonyShip.coloniseAI.difficulty, colonyShip.coloniseAI.personality, colonyShip.coloniseAI.specialisation);
					Level.galaxy.stars[starNumber].planets[planetNumber].aiGovernor.MoveFirstCity();
				}

				colonyShip.state = Ship.ShipState.Unexist;
			}
		}

		#endregion colonise stuff;

		#region can a ship be sent to various things

		/// <summary>
		/// Overload that allows wormhole hops.
		/// </summary>
		public bool CanSendShipTo3DCoordinates(Vector3 vector3, int shipOwner) {
			return CanSendShipTo3DCoordinates(vector3, shipOwner, false);
		}

		/// <summary>
		/// True when the point lies strictly inside, at any star, the greatest sensor range among
		/// planets owned by races sharing sensors with shipOwner. When wormholes are allowed, a
		/// visited wormhole star whose far end is itself reachable makes points within 5 units of
		/// it reachable. That far-end check runs with wormholes off, so the recursion is one level
		/// deep. Direct coverage returns early, and the wormhole list is consulted only if no star
		/// covers the point.
		/// </summary>
		public bool CanSendShipTo3DCoordinates(Vector3 vector3, int shipOwner, bool ignoreWormholes) {
			if (GameOptions.CHEAT_IGNORE_SHIP_RANGE)
				return true;

			lock (lockracesSharingSensorRange) {
				List<List<int>> collidedArr = racesSharingSensorRange;
				List<int> alliedTourists = new List<int>();

				for (int i = 0; i < Level.galaxy.stars.Count; i++) {
					float alliedPlanetGreatestSensorPowerHere = 0;
					foreach (Planet planet in Level.galaxy.stars[i].planets) {
						if (planet == null)
							continue;
						if (!planet.exists)
							continue;
						// Owners up to 15 past the last race index land on one of the empty
						// padding lists and so are covered by no planet.
						if (!racesSharingSensorRange[shipOwner].Contains(planet.owner))
							continue;
						alliedPlanetGreatestSensorPowerHere = Math.Max(planet.sensorRange, alliedPlanetGreatestSensorPowerHere);
					}

					float dist = Vector3.Distance(vector3, Level.galaxy.stars[i].StarPosition);
					if (dist < alliedPlanetGreatestSensorPowerHere)
						return true;

					if (!ignoreWormholes) {
						if (Level.galaxy.stars[i].wormhole >= 0) {
							if (Level.galaxy.stars[i].visited[shipOwner] == true) {
								if (CanSendShipTo3DCoordinates(Level.galaxy.stars[Level.galaxy.stars[i].wormhole].StarPosition, shipOwner, true)) {
									alliedTourists.Add(i);
								}
							}
						}
					}
				}
				if (!ignoreWormholes) {
					for (int i = 0; i < alliedTourists.Count; i++) {
						float dist = Vector3.Distance(vector3, Level.galaxy.stars[alliedTourists[i]].StarPosition);
						if (dist < 5) {
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Cheat and revenant races reach everything. With valid indices, the star paired by
		/// wormhole with the fleet's start star is always reachable. Any other star's position must
		/// pass CanSendShipTo3DCoordinates. Out-of-range indices give false.
		/// </summary>
		public bool CanSendShipToStar(int star, Fleet fleet) {
			if (GameOptions.CHEAT_IGNORE_SHIP_RANGE)
				return true;

			if (Level.races[fleet.owner].revenant)
				return true;
			if (fleet.startStar < Level.galaxy.stars.Count && star < Level.galaxy.stars.Count) {
				if (Level.galaxy.stars[star].wormhole == fleet.startStar) {
					return true;
				}
				if (CanSendShipTo3DCoordinates(Level.galaxy.stars[star].StarPosition, fleet.owner)) {
					return true;
				}
			}
			return false;
		}

		#endregion can a ship be sent to various things;

		#endregion updating;

		#region drawing

		#region predrawtorendertargets

		/// <summary>
		/// Rebuilds the system windows' off-screen frames before the main pass draws them.
		/// </summary>
		public override void PreDrawToRenderTargets(ref GameTime gameTime) {
			if (systemWindow.activated)
				systemWindow.ReDrawFrames();
			if (systemWindow2.activated)
				systemWindow2.ReDrawFrames();
		}

		#endregion predrawtorendertargets;

		#region drawunderui

		/// <summary>
		/// Draw order: skybox, additive nebulae, subtractive dust, rifts, hover picking, then star
		/// names, which refresh every star's projectedPosition. After that come route lines, fleet
		/// icons, trade routes, sensor fades, grid and height lines, star glow, sensor spheres and
		/// claim icons.
		/// </summary>
		public override void DrawUnderUI(ref GameTime gameTime) {
			// unActFactor is 1 when the screen is fully shown and falls to 0 as it transitions
			// off, so the music fades with it.
			float unActFactor = 1f - transitionPosition;
			Music.SetVolume("Galaxy", unActFactor);

			GameOptions.uiColour = Color.LightBlue;
			Shared.Device.Clear(Color.Black);

			#region draw sphere and background

			DrawBackground(gameTime);

			GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
			GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
			GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
			Galaxy.nebulas.Draw(starEffect, true, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, 1, 0.25f, true);


			GraphicsStates.SetState(GraphicsStates.State.DrawSubtractive);
			GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
			GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
			Galaxy.dust.Draw(starEffect, true, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, 1.2f, 0.5f, true);

			// Any exception from rift drawing is caught and ignored, so the rest of the frame
			// still draws.
			try { 
				for (int i=0; i < Level.galaxy.rifts.Count; i++)
				{
					var rift = Level.galaxy.rifts[i];
					if(rift != null)
						rift.Draw(starEffect, Shared.cameraGalaxy, Galaxy.nebulas.billboard);
				}
			} catch (Exception) { }

			#endregion draw sphere and background;

			#region draw nebula names

			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);
			SpriteBatchXNA.End();

			#endregion draw nebula names

			#region find star / fleet overed

			// Same picking rule as HandleInput, repeated here because input and drawing run as
			// separate passes.
			float newestfarthestdist = float.MaxValue;
			Fleet fleetOvered = FindClosestFleetToMouse(MouseHandler.x, MouseHandler.y, out newestfarthestdist);
			float newestdisttostar = float.MaxValue;
			Star starOvered = FindClosestStarToMouse(MouseHandler.x, MouseHandler.y, out newestdisttostar);

			if (newestfarthestdist < newestdisttostar) {
				starOvered = null;
			}
			if (newestdisttostar < newestfarthestdist) {
				fleetOvered = null;
			}

			#endregion find star / fleet overed

			#region draw star overlays (star names, warp indicators)
			// Runs before anything in this frame that reads star.projectedPosition, such as trade
			// routes and claim icons, and before the next input hit test.
			DrawStarOverlays(starOvered);
			#endregion draw star overlays (star names, warp indicators);

			#region update fleet lines

			if (updateFleetLines)
			{
				UpdateFleetLines();
			}

			#endregion update fleet lines

			#region draw fleets

			// Also stores each fleet's iconRect for the next hit test.
			DrawFleets(starOvered);

			#endregion draw fleets

			#region draw sensor spheres

			DrawTradeRoutesEtc();

			bool isStarMouseoverActive = IsStarMouseoverActive(starOvered);
			// While spheres show, the inside fade rises by a factor of (1 + 0.03 × animMult) per
			// frame up to 1. The outside fade falls by (1 − 0.08 × animMult) to the option's floor
			// and snaps to 0 at 0.01 or less.
			if (showSensorSpheres) {
				if (starsInsideSensorRangeAlpha < 1f) {
					starsInsideSensorRangeAlpha *= 1f + (0.03f * Shared.animMult);
				} else {
					starsInsideSensorRangeAlpha = 1f;
				}
				if (starsOutsideSensorRangeAlpha > GameOptions.galaxyScreenFadeStarsOutsideSensorSphere) {
					starsOutsideSensorRangeAlpha *= 1f - (0.08f * Shared.animMult);
				} else {
					starsOutsideSensorRangeAlpha = GameOptions.galaxyScreenFadeStarsOutsideSensorSphere;
				}
				if (starsOutsideSensorRangeAlpha <= 0.01f)
				{
					starsOutsideSensorRangeAlpha = 0;
				}
			} else {
				// Multiplicative growth cannot leave 0, so 0 is first bumped to 0.01. Both fades
				// then move toward 0.6. Example: with animMult 1 the outside fade grows ×1.1 per
				// frame and reaches 0.6 from 0.01 in about 43 frames.
				if (starsOutsideSensorRangeAlpha == 0) {
					starsOutsideSensorRangeAlpha = 0.01f;
				}
				if (starsInsideSensorRangeAlpha > 0.6f) {
					starsInsideSensorRangeAlpha *= 1f - (0.05f * Shared.animMult);
				} else {
					starsInsideSensorRangeAlpha = 0.6f;
				}
				if (starsOutsideSensorRangeAlpha < 0.6f) {
					starsOutsideSensorRangeAlpha *= 1f + (0.1f * Shared.animMult);
				} else {
					starsOutsideSensorRangeAlpha = 0.6f;
				}
			}
			// When the option is on, the grid plane's alpha follows the outside fade, so the chart
			// dims along with the outside stars.
			float starChartAlpha = 0.5f;
			if (GameOptions.galaxyScreenFadeStarChartDuringSensorSphere) {
				starChartAlpha *= starsOutsideSensorRangeAlpha;
			}

			float uncalphainall = 1f - starsOutsideSensorRangeAlpha;
			lock (instance.playableStarFieldLock) {
				lock (instance.linesLock) {
					lock (instance.gridsLock) {
						lock (instance.starsInsideSensorRangeListLock) { 
							if (GameOptions.galaxyScreenShowStarChartPlane) {
								GraphicsStates.SetState(GraphicsStates.State.DrawPreMultipliedAlpha);
								GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
								GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
								DrawStarChartPlane(0.1f, GameOptions.galaxyScreenStarHeightLineAlpha, true, (starsInsideSensorRangeAlpha), (starsOutsideSensorRangeAlpha), starOvered);
							}
							// Billboards beyond the star count get alpha 0. Each star takes the
							// inside or outside fade according to its flag.
							for (int i = 0; i < playableStarField.alphas.Length; i++) {
								playableStarField.alphas[i] = 0;
								if (i < playableStarField.treeList.Count) {
									if (playableStarField.inside[i]) {
										playableStarField.alphas[i] = starsInsideSensorRangeAlpha * 1.0f;
									} else {
										playableStarField.alphas[i] = starsOutsideSensorRangeAlpha;
									}
								}
							}
							GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
							GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);
							GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneSolid);
							// The hovered star is passed to DrawGlow only while mouseover is
							// active; otherwise the index is -1.
							int starIndex = -1;
							if (isStarMouseoverActive && starOvered != null)
								starIndex = starOvered.starNumber;
							playableStarField.DrawGlow(starEffect, false, Shared.cameraGalaxy.cameraPosition, Shared.cameraGalaxy.viewMatrix, Shared.cameraGalaxy.projection, starIndex, 1f);

							GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);

							if (GameOptions.galaxyScreenShowSensorSpheres) {
								// The stencil is cleared once here and again inside each
								// DrawSensorSpheresWithStencil call.
								Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 1.0f, 0);
								for (int i = 0; i < Level.races.Count; i++) {
									// Friendly pass: the player's race and sensor-sharing races,
									// all tinted in the player's colour. Enemy pass: met races
									// that do not share, each in its own colour. Each pass is
									// gated by its display toggle.
									if ((i == Level.myRace || racesSharingSensorRange[Level.myRace].Contains(i)) && GameOptions.galaxyDisplayFriendlySensor)
									{
										Color colour = Level.races[i].colour;
										float alpha = 0.75f;
										if (i != Level.myRace) {
											colour = Level.races[Level.myRace].colour;
											alpha = 0.75f;
										}
										DrawSensorSpheresWithStencil(alpha, i, colour);
										if (showSensorSpheres && GameOptions.galaxyScreenShowGreenSensorSpheres)
											DrawSensorSpheres(uncalphainall, i);
									}
									if (i != Level.myRace && !racesSharingSensorRange[Level.myRace].Contains(i) && GameOptions.galaxyDisplayEnemySensor && Level.races[Level.myRace].metRaces[i])
									{
										Color colour = Level.races[i].colour;
										float alpha = 0.75f;
										DrawSensorSpheresWithStencil(alpha, i, colour);
										if (showSensorSpheres && GameOptions.galaxyScreenShowGreenSensorSpheres)
											DrawSensorSpheres(uncalphainall, i);
									}
								}
							}
						}
					}
				}
			}

			#endregion draw sensor spheres

			#region Draw Star Claim Icon
			// Claim icons appear for stars claimed by the player or by a race the player has met.
			// Each is centred on the star's last projected position at half texture size.
			if (GameOptions.galaxyDisplayStarClaims) {
				for (int i = 0; i < Level.galaxy.stars.Count; i++) {
					Star star = Level.galaxy.stars[i];
					if (star.starClaim >= 0 && (star.starClaim == Level.myRace || Level.races[Level.myRace].metRaces[star.starClaim])) {
						var clippedHex = Race.raceImages[Level.races[star.starClaim].name].smallhexDiplomat;
						Vector2 starPos = new Vector2(star.projectedPosition.X, star.projectedPosition.Y);
						int width = clippedHex.whiteImage.Width / 2;
						int height = clippedHex.whiteImage.Height / 2;
						Rectangle drawRectangle = new Rectangle((int)starPos.X - width / 2, (int)starPos.Y - height / 2, width, height);
						SpriteBatchXNA.Draw(clippedHex.whiteImage, drawRectangle, Color.White);
					}
				}
			}
			#endregion;
		}



		/// <summary>
		/// Returns whether the hovered star may glow. It is false when a menu took the input, the
		/// mouse is over a system window or the active ship info window, or a victory window is
		/// open. It is also false when a destination is being picked (scrap mode or ship window)
		/// and the star lies outside sensor reach.
		/// </summary>
		private bool IsStarMouseoverActive(Star starOvered) {
			bool isMyMouseAlone = true;

			if (Shared.interactedWithMenu) {
				isMyMouseAlone = false;
			}
			if (systemWindow.activated && systemWindow.bounds.Contains(MouseHandler.x, MouseHandler.y)) {
				isMyMouseAlone = false;
			}
			if (systemWindow2.activated && systemWindow2.bounds.Contains(MouseHandler.x, MouseHandler.y)) {
				isMyMouseAlone = false;
			}
			if (Shared.victoryWindow != null && Shared.victoryWindow.open) {
				isMyMouseAlone = false;
			}
			if (shipInfoWindow != null && shipInfoWindow.isActive && shipInfoWindow.background.bounds.Contains(MouseHandler.x, MouseHandler.y)) {
				isMyMouseAlone = false;
			}
			if (starOvered != null) {
				lock (instance.starsInsideSensorRangeListLock) { 
					if (systemWindow != null && systemWindow.activated && systemWindow.scrapShipsButton.activated && !starsInsideSensorRangeList.Contains(starOvered.starNumber) && !GameOptions.CHEAT_IGNORE_SHIP_RANGE) {
						isMyMouseAlone = false;
					}
					if (shipWindow != null && shipWindow.activated && !starsInsideSensorRangeList.Contains(starOvered.starNumber)) {
						isMyMouseAlone = false;
					}
				}
			}
			return isMyMouseAlone;
		}

		#endregion drawunderui;

		#region drawuimasks

		/// <summary>
		/// Mask pass: draws only the stencillable window parts, then MainUI.
		/// </summary>
		public override void DrawUIMasks(ref GameTime gameTime) {
			DrawWindows(GameOptions.uiColour, true);
			MainUI.Draw(gameTime, GameOptions.uiColour);
		}

		#endregion drawuimasks;

		#region drawui

		public override void DrawUI(ref GameTime gameTime) {

			#region SpriteBatchXNA.Begin

			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);

			#region draw menu

			MainUI.cluster.Draw(1f, 0);

			#endregion draw menu

			#region radial menu

			if (radialMenu != null) {
				radialMenu.Draw(Color.White, Color.White);
				// While the radial menu is open or animating, each button's highlight is synced
				// with its display option every frame.
				if (radialMenu.isOpen || radialMenu.animating) {
					if (GameOptions.galaxyDisplayFriendlySensor) {
						ScreenManager.AddHighlight(mapOptionSensorAreaFriendly, Shared.blue);
					} else {
						ScreenManager.RemoveHighlight(mapOptionSensorAreaFriendly);
					}
					if (GameOptions.galaxyDisplayEnemySensor) {
						ScreenManager.AddHighlight(mapOptionSensorAreaEnemy, Shared.blue);
					} else {
						ScreenManager.RemoveHighlight(mapOptionSensorAreaEnemy);
					}
					if (GameOptions.galaxyDisplayStarClaims) {
						ScreenManager.AddHighlight(mapOptionStarClaims, Shared.blue);
					} else {
						ScreenManager.RemoveHighlight(mapOptionStarClaims);
					}
					if (GameOptions.galaxyScreenShowTradeRoutes) {
						ScreenManager.AddHighlight(mapOptionTradeRoutesFriendly, Shared.blue);
					} else {
						ScreenManager.RemoveHighlight(mapOptionTradeRoutesFriendly);
					}
					if (GameOptions.galaxyDisplayEnemyTradeRoutes) {
						ScreenManager.AddHighlight(mapOptionTradeRoutesEnemy, Shared.blue);
					} else {
						ScreenManager.RemoveHighlight(mapOptionTradeRoutesEnemy);
					}
					if (GameOptions.galaxyDisplaySystemNames) {
						ScreenManager.AddHighlight(mapOptionSystemNames, Shared.blue);
					} else {
						ScreenManager.RemoveHighlight(mapOptionSystemNames);
					}
				}
			}

			#endregion radial menu

			SpriteBatchXNA.End();

			#endregion SpriteBatchXNA.Begin

			// Full window draw, after the mask pass drew only the stencillable parts.
			DrawWindows(GameOptions.uiColour, false);

			#region draw menu

			MainUI.Draw(gameTime, GameOptions.uiColour);
			MainUI.DrawUIContents(gameTime, GameOptions.uiColour);

			#endregion draw menu

			if (combatWindow != null) {
				combatWindow.Draw(0);
			}
			SpriteBatchXNA.End();

		}

		/// <summary>
		/// Draws a name below a 3D point, with size and opacity falling with camera distance. Size
		/// is 56/dist capped at the size factor, then 0.33 + that × factor, at least 0.33, drawn at
		/// 1.5×. Example with factor 1 and dist 112: 0.5, then 0.83, drawn at 1.245.
		/// </summary>
		private void DrawNebulaName(string name, Vector3 position) {
			int width = 25;
			float dist = Vector3.Distance(position, Shared.cameraGalaxy.cameraPosition);
			float size = Math.Max(40 / dist, 0.3f);
			size = 1 * (56 / dist);
			size = Math.Min(1 * GameOptions.galaxyScreenStarNameSizeFactor, size);
			size = 0.33f + (size * (GameOptions.galaxyScreenStarNameSizeFactor * 1));
			size = Math.Max(0.33f, size);

			string str = name;
			float GalaxyScreenStarNameFadeFactor = GameOptions.galaxyScreenStarNameFadeFactor;

			// Opacity is min(1, 56/(dist × fade))⁴ × 50, pushed further down when below 0.33.
			// Example with dist 200 and fade 1: 0.28, then 0.0784, then 0.00307, then 0.307,
			// ending at 0.262. Values above 1 are clamped by the Color constructor.
			float defaultSize = Math.Min(1f, (56 / (dist * GalaxyScreenStarNameFadeFactor)));
			defaultSize *= defaultSize;
			defaultSize *= defaultSize * 0.5f;
			defaultSize *= 100f;
			if (defaultSize < 0.33f) {
				defaultSize -= (0.33f - defaultSize) * 2;
			}
			float opacity = defaultSize;

			Vector2 middle = Shared.MeasureString(width, str);
			middle.X /= 2;
			Color c = new Color(0.6f, 0.6f, 0.6f, opacity);
			Color outline = new Color(0, 0, 0, opacity * 0.50f);
			Vector3 pos = Shared.cameraGalaxy.Viewport.Project(position, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);

			// Four 1-pixel diagonal copies in black at half opacity form the outline before the
			// grey fill, all 30 pixels below the point. Points past MaxDepth are skipped.
			if (pos.Z < Shared.cameraGalaxy.Viewport.MaxDepth) {
				SpriteBatchXNA.DrawString(Shared.Font(width, true), str, new Vector2(pos.X - 1, pos.Y - 1 + 30), outline, 0, middle, size * 1.5f, SpriteEffects.None, 0);
				SpriteBatchXNA.DrawString(Shared.Font(width, true), str, new Vector2(pos.X + 1, pos.Y + 1 + 30), outline, 0, middle, size * 1.5f, SpriteEffects.None, 0);
				SpriteBatchXNA.DrawString(Shared.Font(width, true), str, new Vector2(pos.X - 1, pos.Y + 1 + 30), outline, 0, middle, size * 1.5f, SpriteEffects.None, 0);
				SpriteBatchXNA.DrawString(Shared.Font(width, true), str, new Vector2(pos.X + 1, pos.Y - 1 + 30), outline, 0, middle, size * 1.5f, SpriteEffects.None, 0);

				SpriteBatchXNA.DrawString(Shared.Font(width, true), str, new Vector2(pos.X, pos.Y + 30), c, 0, middle, size * 1.5f, SpriteEffects.None, 0);
			}
		}

		#endregion drawui;

		#endregion drawing;

		#region initialisation

		#region starfield

		#region grids, planes and lines

		/// <summary>
		/// Builds the sector grid: 14×14 pointy hexes centred near the origin at height y. It
		/// lights a central patch, scales every vertex by 1.9, then builds the line and triangle
		/// indices and the per-star height lines. It runs under all four screen locks, the same
		/// ones DrawStarChartPlane takes, so drawing never sees half-built arrays.
		/// </summary>
		public void SetUpSectorGrid(float y) {
			lock (instance.playableStarFieldLock) {
				lock (instance.linesLock) {
					lock (instance.gridsLock) {
						lock (instance.starsInsideSensorRangeListLock) {
							numGridsx = (int)(GameOptions.PRIVATEmaxStarSystemJumpDistance / 25f);
							numGridsy = (int)(GameOptions.PRIVATEmaxStarSystemJumpDistance / 25f);

							numGridsx += numGridsx % 2;
							numGridsy += numGridsx / 3;
							numGridsy += numGridsy % 2;
							numGridsx = 14;
							numGridsy = 14;

							#region grids
							// Hex size per galaxy size; sizes not listed keep 22.
							var size = 22f;
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Colossal)
							{
								size = 7.5f;
							}
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Huge)
							{
								size = 8.5f;
							}
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Large)
							{
								size = 9f;
							}
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Medium)
							{
								size = 10f;
							}
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Small)
							{
								size = 14f;
							}
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Tiny)
							{
								size = 32f;
							}

							// Hex geometry from size s: sr = s/2 and cr ≈ 0.866s, giving height 2s
							// and width 2cr. Example s = 10: width 17.32 and height 20, with rows
							// 15 apart because neighbouring rows overlap by sr.
							float sr = (float)Math.Sin(MathHelper.ToRadians(30)) * size;
							float cr = (float)Math.Cos(MathHelper.ToRadians(30)) * size;

							var sgridZsize = size + 2 * sr;
							var sgridXsize = 2 * cr;

							grids = new VertexPositionColor[numGridsx * numGridsy * 6];
							gridsBorder = new VertexPositionColor[numGridsx * numGridsy * 6];

							for (int i = 0; i < numGridsx * numGridsy; i++)
							{
								// Column i % n steps one width, odd rows shift half a width, and
								// row i / n steps height − sr. Both axes are then shifted so the
								// grid centres near the origin. Example with s = 10 and n = 14:
								// the x shift is −121.2 and the z shift is −115.
								float x_ = ((float)(i % numGridsx * sgridXsize + i / numGridsx % 2 * sgridXsize / 2.0f));

								float z_ = (float)(i / numGridsx * (sgridZsize) - (i / numGridsx) * sr);

								x_ -= numGridsx * sgridXsize * 0.5f;
								z_ -= (numGridsy * sgridZsize - numGridsy * sr + sgridZsize) * 0.5f;

								// Corners go round the hex in local x, z: 0 (0, sr), 1 (cr, 0), 2
								// (2cr, sr), 3 (2cr, 1.5s), 4 (cr, 2s), 5 (0, 1.5s).
								grids[i * 6] = new VertexPositionColor(new Vector3(0 + x_, y, sr + z_), Color.White);
								grids[i * 6 + 1] = new VertexPositionColor(new Vector3(cr + x_, y, 0 + z_), Color.White);
								grids[i * 6 + 2] = new VertexPositionColor(new Vector3(sgridXsize + x_, y, sr + z_), Color.White);
								grids[i * 6 + 3] = new VertexPositionColor(new Vector3(sgridXsize + x_, y, sgridZsize - sr + z_), Color.White);
								grids[i * 6 + 4] = new VertexPositionColor(new Vector3(cr + x_, y, sgridZsize + z_), Color.White);
								grids[i * 6 + 5] = new VertexPositionColor(new Vector3(0 + x_, y, sgridZsize - sr + z_), Color.White);

								gridsBorder[i * 6] = new VertexPositionColor(new Vector3(0 + x_, y, sr + z_), Color.White);
								gridsBorder[i * 6 + 1] = new VertexPositionColor(new Vector3(cr + x_, y, 0 + z_), Color.White);
								gridsBorder[i * 6 + 2] = new VertexPositionColor(new Vector3(sgridXsize + x_, y, sr + z_), Color.White);
								gridsBorder[i * 6 + 3] = new VertexPositionColor(new Vector3(sgridXsize + x_, y, sgridZsize - sr + z_), Color.White);
								gridsBorder[i * 6 + 4] = new VertexPositionColor(new Vector3(cr + x_, y, sgridZsize + z_), Color.White);
								gridsBorder[i * 6 + 5] = new VertexPositionColor(new Vector3(0 + x_, y, sgridZsize - sr + z_), Color.White);

								// wub2 makes all six corners of this hex fully transparent in both
								// arrays, so only hexes lit below show.
								wub2(i);
							}

							#region illuminati nonsense

							bool[] gridEnabled = new bool[numGridsx * numGridsy];

							// Index 196/2 + 7 − 1 = 104, which is row 7, column 6, near the
							// middle. Its corner 0 is the patch centre.
							int centredGridIndex = numGridsx * numGridsy / 2 + numGridsx / 2 - 1;

							// Six more points surround the centre at radius R: two straight up and
							// down in z, and four at ±0.875R in x with ±R/2 in z. A hex is lit
							// when its corner 0 is nearer the centre than any of these, so the lit
							// patch is roughly the area within R/2 of the centre. R grows with
							// galaxy size and is 50 for sizes not listed.
							var threeBySquareRadius = 50f;
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Medium)
							{
								threeBySquareRadius = 75f;
							}
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Large)
							{
								threeBySquareRadius = 100f;
							}
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Huge)
							{
								threeBySquareRadius = 110f;
							}
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Colossal)
							{
								threeBySquareRadius = 120f;
							}
							var equalDist = threeBySquareRadius * 0.875f;
							var gridCentres = new Vector2[7];

							gridCentres[0] = new Vector2(grids[centredGridIndex * 6].Position.X, grids[centredGridIndex * 6].Position.Z);
							gridCentres[1] = new Vector2(gridCentres[0].X, gridCentres[0].Y - threeBySquareRadius);
							gridCentres[2] = new Vector2(gridCentres[0].X, gridCentres[0].Y + threeBySquareRadius);
							gridCentres[3] = new Vector2(gridCentres[0].X + equalDist, gridCentres[0].Y + threeBySquareRadius * 0.5f);
							gridCentres[4] = new Vector2(gridCentres[0].X + equalDist, gridCentres[0].Y - threeBySquareRadius * 0.5f);
							gridCentres[5] = new Vector2(gridCentres[0].X - equalDist, gridCentres[0].Y + threeBySquareRadius * 0.5f);
							gridCentres[6] = new Vector2(gridCentres[0].X - equalDist, gridCentres[0].Y - threeBySquareRadius * 0.5f);

							int enabledGridCount = 0;
							var middleGridCentre = new Vector2(grids[centredGridIndex * 6].Position.X, grids[centredGridIndex * 6].Position.Z);
							for (int i = 0; i < numGridsx * numGridsy; i++) {
								Vector2 gridCentre = new Vector2(grids[i * 6].Position.X, grids[i * 6].Position.Z);
								int colourIndex = -1;
								float distance = float.MaxValue;
								for (int j = 0; j < 7; j++) {
									float dist = Vector2.Distance(gridCentre, gridCentres[j]);
									if (dist < distance) {
										distance = dist;
										colourIndex = j;
									}
								}
								if (colourIndex == 0) {
									gridEnabled[i] = true;
									enabledGridCount++;
								}
							}

							for (int i = 0; i < gridEnabled.Length; i++) {
								if (gridEnabled[i]) {
									int index = i;

									grids[index * 6].Color = new Color(176, 176, 176, 255);
									grids[index * 6 + 1].Color = new Color(176, 176, 176, 255);
									grids[index * 6 + 2].Color = new Color(176, 176, 176, 255);
									grids[index * 6 + 3].Color = new Color(176, 176, 176, 255);
									grids[index * 6 + 4].Color = new Color(176, 176, 176, 255);
									grids[index * 6 + 5].Color = new Color(176, 176, 176, 255);

									gridsBorder[index * 6].Color = new Color(176, 176, 176, 255);
									gridsBorder[index * 6 + 1].Color = new Color(176, 176, 176, 255);
									gridsBorder[index * 6 + 2].Color = new Color(176, 176, 176, 255);
									gridsBorder[index * 6 + 3].Color = new Color(176, 176, 176, 255);
									gridsBorder[index * 6 + 4].Color = new Color(176, 176, 176, 255);
									gridsBorder[index * 6 + 5].Color = new Color(176, 176, 176, 255);
								}
							}
							// Scaling by 1.9 about the origin enlarges the whole grid, y included.
							// Both callers shown pass y = 0, where the scaled plane and the height
							// lines built below at unscaled y meet.
							for (int i = 0; i < numGridsx * numGridsy; i++) {
								grids[i * 6].Position *= 1.9f;
								grids[i * 6 + 1].Position *= 1.9f;
								grids[i * 6 + 2].Position *= 1.9f;
								grids[i * 6 + 3].Position *= 1.9f;
								grids[i * 6 + 4].Position *= 1.9f;
								grids[i * 6 + 5].Position *= 1.9f;

								gridsBorder[i * 6].Position *= 1.9f;
								gridsBorder[i * 6 + 1].Position *= 1.9f;
								gridsBorder[i * 6 + 2].Position *= 1.9f;
								gridsBorder[i * 6 + 3].Position *= 1.9f;
								gridsBorder[i * 6 + 4].Position *= 1.9f;
								gridsBorder[i * 6 + 5].Position *= 1.9f;
							}

							#endregion

							#region grid indices

							{
								// Each hex's six edges as line-list pairs: 0-1, 1-2, 2-3, 3-4,
								// 4-5, 5-0.
								gridindices = new int[numGridsx * numGridsy * 12];

								for (int i = 0; i < numGridsx * numGridsy; i++)
								{
									gridindices[i * 12] = i * 6;
									gridindices[i * 12 + 1] = i * 6 + 1;
									gridindices[i * 12 + 2] = i * 6 + 1;
									gridindices[i * 12 + 3] = i * 6 + 2;
									gridindices[i * 12 + 4] = i * 6 + 2;
									gridindices[i * 12 + 5] = i * 6 + 3;
									gridindices[i * 12 + 6] = i * 6 + 3;
									gridindices[i * 12 + 7] = i * 6 + 4;
									gridindices[i * 12 + 8] = i * 6 + 4;
									gridindices[i * 12 + 9] = i * 6 + 5;
									gridindices[i * 12 + 10] = i * 6 + 5;
									gridindices[i * 12 + 11] = i * 6;
								}
							}

							#endregion

							#region galaxy plane indices

							{
								// Four triangles per hex: (0,1,2), (0,2,3), (0,3,5) and (5,3,4).
								// Short indices suffice because the highest vertex index is 196 ×
								// 6 − 1 = 1175.
								galaxyPlaneIndices = new short[numGridsx * numGridsy * 12];

								for (int i = 0; i < numGridsx * numGridsy; i++)
								{
									galaxyPlaneIndices[i * 12] = (short)(i * 6);
									galaxyPlaneIndices[i * 12 + 1] = (short)(i * 6 + 1);
									galaxyPlaneIndices[i * 12 + 2] = (short)(i * 6 + 2);
									galaxyPlaneIndices[i * 12 + 3] = (short)(i * 6);
									galaxyPlaneIndices[i * 12 + 4] = (short)(i * 6 + 2);
									galaxyPlaneIndices[i * 12 + 5] = (short)(i * 6 + 3);
									galaxyPlaneIndices[i * 12 + 6] = (short)(i * 6);
									galaxyPlaneIndices[i * 12 + 7] = (short)(i * 6 + 3);
									galaxyPlaneIndices[i * 12 + 8] = (short)(i * 6 + 5);
									galaxyPlaneIndices[i * 12 + 9] = (short)(i * 6 + 5);
									galaxyPlaneIndices[i * 12 + 10] = (short)(i * 6 + 3);
									galaxyPlaneIndices[i * 12 + 11] = (short)(i * 6 + 4);
								}
							}

							#endregion

							#endregion grids

							#region lines

							{
								lines = new VertexPositionColor[Level.galaxy.stars.Count * 2];
								for (int i = 0; i < (Level.galaxy.stars.Count * 2); i++)
								{
									// C# evaluates the index expression i++ before the right side,
									// so both vertices read star i / 2. Example i = 6: slot 6 gets
									// star 3 and i becomes 7, then slot 7 reads 7 / 2 = 3; the
									// loop's own i++ then moves to 8.
									lines[i++] =
										new VertexPositionColor(
											Level.galaxy.stars[i / 2].StarPosition,
											Level.galaxy.stars[i / 2].starColour
											);
									lines[i] =
										new VertexPositionColor(new Vector3(Level.galaxy.stars[i / 2].StarPosition.X, y, Level.galaxy.stars[i / 2].StarPosition.Z),
																Color.White
																);
								}
							}

							#endregion

							// basicEffect takes the camera's projection as it is now, which is why
							// the constructor updates the camera before building.
							basicEffect.VertexColorEnabled = true;
							basicEffect.World = Matrix.Identity;
							basicEffect.Projection = Shared.cameraGalaxy.projection;
						}
					}
				}
			}
		}

		#endregion grids, planes and lines;

		#region starbills

		/// <summary>
		/// Creates the star billboard set with room for 64 billboards per star and a Random seeded
		/// from the hash of the game seed. It then adds one glow per star, sized star.size × 0.012.
		/// </summary>
		public void BuildStarField() {
			lock (instance.playableStarFieldLock) {
				lock (instance.linesLock) {
					lock (instance.gridsLock) {
						lock (instance.starsInsideSensorRangeListLock) { 
							playableStarField = new GalaxyBillboardHandler(ref
								starBillboard, 0.55f,
								new Random(Shared.seed.GetHashCode() * 1534 - 1245),
								Level.galaxy.stars.Count * 64);

							starsize = 0.012f;

							for (int i = 0; i < Level.galaxy.stars.Count; i++) {
								playableStarField.Add(Level.galaxy.stars[i].StarPosition, Level.galaxy.stars[i].starColour, Level.galaxy.stars[i].size * starsize);
							}

							playableStarField.Build(false, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the existing set in place with scale 1, rather than the 0.55 used by
		/// BuildStarField, and the same seed. Tiny galaxies use 0.014 per size unit.
		/// playableStarField must already exist, which the constructor ensures.
		/// </summary>
		public void RefreshStarField() {
			lock (instance.playableStarFieldLock) {
				lock (instance.linesLock) {
					lock (instance.gridsLock) {
						lock (instance.starsInsideSensorRangeListLock) { 
							playableStarField.Reset(ref starBillboard, 1f, new Random(Shared.seed.GetHashCode() * 1534 - 1245));

							starsize = 0.012f;
							if (Level.galaxy.gsize == Galaxy.GalaxySize.Tiny)
								starsize = 0.014f;

							for (int i = 0; i < Level.galaxy.stars.Count; i++) {
								playableStarField.Add(Level.galaxy.stars[i].StarPosition, Level.galaxy.stars[i].starColour, Level.galaxy.stars[i].size * starsize);
							}

							playableStarField.Build(false, false);
						}
					}
				}
			}
		}

		#endregion starbills

		public void RefreshSectorGrid(float y) {
			SetUpSectorGrid(y);
		}

		/// <summary>
		/// Lights one hex on a 16-wide layout, index row × 16 + column, in grey 176 in both arrays.
		/// </summary>
		private void wub(int row, int column) {
			int index = row * 16 + column;
			grids[index * 6].Color = new Color(176, 176, 176, 255);
			grids[index * 6 + 1].Color = new Color(176, 176, 176, 255);
			grids[index * 6 + 2].Color = new Color(176, 176, 176, 255);
			grids[index * 6 + 3].Color = new Color(176, 176, 176, 255);
			grids[index * 6 + 4].Color = new Color(176, 176, 176, 255);
			grids[index * 6 + 5].Color = new Color(176, 176, 176, 255);

			gridsBorder[index * 6].Color = new Color(176, 176, 176, 255);
			gridsBorder[index * 6 + 1].Color = new Color(176, 176, 176, 255);
			gridsBorder[index * 6 + 2].Color = new Color(176, 176, 176, 255);
			gridsBorder[index * 6 + 3].Color = new Color(176, 176, 176, 255);
			gridsBorder[index * 6 + 4].Color = new Color(176, 176, 176, 255);
			gridsBorder[index * 6 + 5].Color = new Color(176, 176, 176, 255);
		}

		private void wub2(int index) {
			grids[index * 6].Color = new Color(0, 0, 0, 0);
			grids[index * 6 + 1].Color = new Color(0, 0, 0, 0);
			grids[index * 6 + 2].Color = new Color(0, 0, 0, 0);
			grids[index * 6 + 3].Color = new Color(0, 0, 0, 0);
			grids[index * 6 + 4].Color = new Color(0, 0, 0, 0);
			grids[index * 6 + 5].Color = new Color(0, 0, 0, 0);

			gridsBorder[index * 6].Color = new Color(0, 0, 0, 0);
			gridsBorder[index * 6 + 1].Color = new Color(0, 0, 0, 0);
			gridsBorder[index * 6 + 2].Color = new Color(0, 0, 0, 0);
			gridsBorder[index * 6 + 3].Color = new Color(0, 0, 0, 0);
			gridsBorder[index * 6 + 4].Color = new Color(0, 0, 0, 0);
			gridsBorder[index * 6 + 5].Color = new Color(0, 0, 0, 0);
		}

		#endregion starfield

		#region sensor range

		/// <summary>
		/// Refreshes the player's view. Treaties are worked out first, then the in-range and
		/// out-of-range star lists, then the star field's inside flags. When spheres are showing,
		/// alphas jump to 1 inside and 0 outside; otherwise inside starts at 0.5, and DrawUnderUI
		/// fades from there. If the game is not initialised it returns before any of this, fleet
		/// cleanup included.
		/// </summary>
		public void UpdateStarsInsideSensorRange(int racenumber) {
			lock (instance.playableStarFieldLock) {
				lock (instance.linesLock) {
					lock (instance.gridsLock) {
						lock (instance.starsInsideSensorRangeListLock) {
							if (!Shared.GameInitialised) {
								return;
							}
							WorkOutSensorTreaties();
							starsInsideSensorRangeList = new List<int>();
							List<int> inside = new List<int>();
							List<int> outside = new List<int>();
							WorkOutStarsWithinSensorRange(racenumber, inside, outside);
							starsInsideSensorRangeList = inside;
							for (int i = 0; i < inside.Count; i++) {
								playableStarField.inside[inside[i]] = true;
							}
							for (int i = 0; i < outside.Count; i++) {
								playableStarField.inside[outside[i]] = false;
							}
							starsInsideSensorRangeAlpha = 0.5f;
							if (showSensorSpheres || showSensorSpheresOverride || exportingResources) {
								starsOutsideSensorRangeAlpha = 0;
								starsInsideSensorRangeAlpha = 1f;
							}
						}
					}
				}
			}
			Level.FleetCleanup();
		}

		/// <summary>
		/// Splits fleet indices into inside and outside for a race. A fleet is inside when it is
		/// within the greatest shared planet sensor range at some star. It is also inside within 5
		/// units of the far end of a wormhole the race has visited. Otherwise it must be within the
		/// greatest ship sensor range of a fleet owned by a sharing race. fleetInside stops a fleet
		/// being added twice, and null fleets end up in outside.
		/// </summary>
		public void WorkOutFleetsWithinSensorRange(int racenumber, List<int> inside, List<int> outside) {
			lock (lockracesSharingSensorRange) {
				bool[] fleetInside = new bool[Level.fleets.Count];
				List<int> wormholeExits = new List<int>();
				for (int i = 0; i < Level.galaxy.stars.Count; i++) {
					float sensorRange = 0;
					foreach (Planet planet in Level.galaxy.stars[i].planets) {
						if (planet.exists && racesSharingSensorRange[racenumber].Contains(planet.owner)) {
							sensorRange = Math.Max(sensorRange, planet.sensorRange);
						}
					}
					if (sensorRange > 0) {
						for (int j = 0; j < Level.fleets.Count; j++) {
							if (Level.fleets[j] == null || fleetInside[j])
								continue;
							float dist = Vector3.Distance(Level.fleets[j].currentLoc, Level.galaxy.stars[i].StarPosition);
							if (dist <= sensorRange) {
								fleetInside[j] = true;
								inside.Add(j);
							}
						}
					}
					if (Level.galaxy.stars[i].wormhole >= 0 && Level.galaxy.stars[i].visited[racenumber]) {
						wormholeExits.Add(Level.galaxy.stars[i].wormhole);
					}
				}
				for (int i = 0; i < wormholeExits.Count; i++) {
					for (int j = 0; j < Level.fleets.Count; j++) {
						if (Level.fleets[j] == null || fleetInside[j])
							continue;
						float dist = Vector3.Distance(Level.fleets[j].currentLoc, Level.galaxy.stars[wormholeExits[i]].StarPosition);
						if (dist <= 5) {
							fleetInside[j] = true;
							inside.Add(j);
						}
					}
				}
				for (int i = 0; i < Level.fleets.Count; i++) {
					if (Level.fleets[i] == null)
						continue;
					if (!racesSharingSensorRange[racenumber].Contains(Level.fleets[i].owner))
						continue;
					float shipSensorRange = 0;
					foreach (Ship ship in Level.fleets[i].ships) {
						shipSensorRange = Math.Max(shipSensorRange, ship.globalSensorRange);
					}
					if (shipSensorRange > 0) {
						for (int j = 0; j < Level.fleets.Count; j++) {
							if (!fleetInside[j]) {
								float dist = Vector3.Distance(Level.fleets[j].currentLoc, Level.fleets[i].currentLoc);
								if (dist <= shipSensorRange) {
									fleetInside[j] = true;
									inside.Add(j);
								}
							}
						}
					}
				}
				for (int i = 0; i < Level.fleets.Count; i++) {
					if (!fleetInside[i]) {
						outside.Add(i);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds racesSharingSensorRange. Each race lists itself, then every race it has a
		/// sensor treaty with. When the council's SensorShare resolution is accepted it lists every
		/// race, so it appears twice, which Contains ignores. 16 empty lists follow, so indices up
		/// to 16 past the last race stay in range.
		/// </summary>
		public void WorkOutSensorTreaties() {
			lock (lockracesSharingSensorRange) {
				bool sensorShareResolution = false;
				for (int i = 0; i < Level.council.resolutionsAccepted.Count; i++) {
					if (Level.council.resolutionsAccepted[i].type == GalacticCouncil.CouncilResolution.ResolutionType.SensorShare) {
						sensorShareResolution = true;
					}
				}
				List<List<int>> sharing = new List<List<int>>();
				for (int i = 0; i < Level.races.Count; i++) {
					List<int> racesSharing = new List<int>();
					racesSharing.Add(i);
					for (int j = 0; j < Level.races.Count; j++) {
						if (sensorShareResolution || Level.RacesHaveTreaty(i, j, Diplomacy.Treaty.TreatyType.Sensors)) {
							racesSharing.Add(j);
						}
					}
					sharing.Add(racesSharing);
				}
				for (int i = 0; i < 16; i++) {
					sharing.Add(new List<int>());
				}
				// The new list is built aside and swapped in with one assignment under the lock.
				racesSharingSensorRange = sharing;
			}
		}

		/// <summary>
		/// Fills inside and outside with star indices for a race. In normal mode each star lights
		/// every star within its greatest shared planet sensor range. Far ends of visited wormholes
		/// are added, and sharing races' fleets light stars within their greatest ship sensor
		/// range. Export mode limits the star pass to the exporting star and to wormhole stars
		/// whose far end lies within export range of it.
		/// </summary>
		public void WorkOutStarsWithinSensorRange(int racenumber, List<int> inside, List<int> outside) {
			lock (lockracesSharingSensorRange) {
				// An empty list means treaties were never worked out; the call re-enters the held
				// lock on the same thread.
				if (racesSharingSensorRange.Count == 0) {
					Game1.galaxyScreen.WorkOutSensorTreaties();
				}
				bool[] starInside = new bool[Level.galaxy.stars.Count];
				List<int> wormholeExits = new List<int>();
				for (int i = 0; i < Level.galaxy.stars.Count; i++) {
					bool wormholeInExportRange = false;
					// Export range is 50, or 100 with cheaper trade routes. Example: with cheaper
					// routes, a visited wormhole at star B whose far end is 80 units from the
					// exporting star qualifies.
					if (exportingResources && Level.galaxy.stars[i].wormhole >= 0 && Level.galaxy.stars[i].visited[racenumber]) {
						float exportRange = 50;
						if (Level.races[racenumber].enableCheaperTradeRoutes) {
							exportRange = 100;
						}
						float dist = Vector3.Distance(Level.galaxy.stars[exportingResourceStar].StarPosition, Level.galaxy.stars[Level.galaxy.stars[i].wormhole].StarPosition);
						wormholeInExportRange = dist < exportRange;
					}
					if (!exportingResources || (exportingResources && exportingResourceStar == i) || wormholeInExportRange) {
						float sensorRange = 0;
						foreach (Planet planet in Level.galaxy.stars[i].planets) {
							if (planet.exists && racesSharingSensorRange[racenumber].Contains(planet.owner)) {
								sensorRange = Math.Max(sensorRange, planet.sensorRange);
							}
						}
						// In export mode the range is fixed whatever the planets: 50 or 100 at the
						// exporting star, and 5 at a qualifying wormhole star.
						if (exportingResources) {
							sensorRange = 50;
							if (Level.races[racenumber].enableCheaperTradeRoutes) {
								sensorRange = 100;
							}
							if (wormholeInExportRange) {
								sensorRange = 5;
							}
						}
						// Far ends are collected only for stars that passed the mode filter above.
						if (Level.galaxy.stars[i].wormhole >= 0 && Level.galaxy.stars[i].visited[racenumber]) {
							wormholeExits.Add(Level.galaxy.stars[i].wormhole);
						}
						if (sensorRange > 0) {
							for (int j = 0; j < Level.galaxy.stars.Count; j++) {
								if (!starInside[j]) {
									float dist = Vector3.Distance(Level.galaxy.stars[j].StarPosition, Level.galaxy.stars[i].StarPosition);
									if (dist <= sensorRange) {
										starInside[j] = true;
										inside.Add(j);
									}
								}
							}
						}
					}
				}
				for (int i = 0; i < wormholeExits.Count; i++) {
					int exit = wormholeExits[i];
					if (!starInside[exit]) {
						starInside[exit] = true;
						inside.Add(exit);
					}
				}
				// Fleet sensors apply in both modes.
				for (int i = 0; i < Level.fleets.Count; i++) {
					if (Level.fleets[i] == null)
						continue;
					if (racesSharingSensorRange[racenumber].Contains(Level.fleets[i].owner)) {
						float shipSensorRange = 0;
						foreach (Ship ship in Level.fleets[i].ships) {
							shipSensorRange = Math.Max(shipSensorRange, ship.globalSensorRange);
						}
						if (shipSensorRange > 0) {
							for (int j = 0; j < Level.galaxy.stars.Count; j++) {
								if (!starInside[j]) {
									float dist = Vector3.Distance(Level.galaxy.stars[j].StarPosition, Level.fleets[i].currentLoc);
									if (dist <= shipSensorRange) {
										starInside[j] = true;
										inside.Add(j);
									}
								}
							}
						}
					}
				}
				for (int i = 0; i < Level.galaxy.stars.Count; i++) {
					if (!starInside[i]) {
						outside.Add(i);
					}
				}
			}
		}

		#endregion sensor range

		#region fleets

		/// <summary>
		/// Collects every route leg the player may see into parallel lists, then turns them into
		/// dashes. A fleet shows if it is revenant owned or the player's own, if the omniscient
		/// cheat is on, or if its location is reachable by the player. Moving fleets give a leg
		/// from their location to their destination plus one leg per autopilot hop, and previews
		/// add the same for their test route. Locks Level.fleets, then the sensor lock.
		/// </summary>
		public void UpdateFleetLines() {
			lock (Level.fleets) {
				lock (lockracesSharingSensorRange) {
					#region find all fleets

					List<int> movingFleetsOwners = new List<int>();
					List<bool> movingFleetsTesting = new List<bool>();
					List<int> movingFleetsStarting = new List<int>();
					List<int> movingFleetsEnding = new List<int>();
					List<int> movingFleetsDistanceTurns = new List<int>();
					List<bool> movingFleetsMissile = new List<bool>();
					List<Vector3> movingFleetsCurrentLoc = new List<Vector3>();

					bool cleanupFleets = false;
					for (int i = 0; i < Level.fleets.Count; i++) {
						if (Level.fleets[i] == null) {
							cleanupFleets = true;
						}
					}
					if (cleanupFleets)
						Level.FleetCleanup();

					for (int i = 0; i < Level.fleets.Count; i++) {
						if (Level.revenants != null && Level.fleets[i].owner == Level.revenants.number || GameOptions.CHEAT_OMNISCIENT || Level.myRace == Level.fleets[i].owner || CanSendShipTo3DCoordinates(Level.fleets[i].currentLoc, Level.myRace)) {
							if (Level.fleets[i].moving) {
								movingFleetsStarting.Add(Level.fleets[i].startStar);
								movingFleetsEnding.Add(Level.fleets[i].destinationStar);
								// Turns left is the ceiling of distance over speed; for example 25
								// units at speed 10 is 3 turns.
								movingFleetsDistanceTurns.Add((int)Math.Ceiling(Level.fleets[i].distanceLeftToGo / Level.fleets[i].speed));
								movingFleetsTesting.Add(false);
								movingFleetsOwners.Add(Level.fleets[i].owner);
								movingFleetsMissile.Add(Level.fleets[i].missile);
								movingFleetsCurrentLoc.Add(Level.fleets[i].currentLoc);
								// Autopilot legs chain star to star from the destination, each
								// with its stored turn count and starting at that star's position.
								if (Level.fleets[i].autoPilot != null && Level.fleets[i].autoPilot.Count > 0) {
									int startStarOverall = Level.fleets[i].destinationStar;
									if (startStarOverall >= 0) {
										for (int j = 0; j < Level.fleets[i].autoPilot.Count; j++) {
											movingFleetsStarting.Add(startStarOverall);
											movingFleetsEnding.Add(Level.fleets[i].autoPilot[j]);
											movingFleetsTesting.Add(false);
											movingFleetsDistanceTurns.Add(Level.fleets[i].autoPilotTurns[j]);
											movingFleetsOwners.Add(Level.fleets[i].owner);
											movingFleetsMissile.Add(Level.fleets[i].missile);
											movingFleetsCurrentLoc.Add(Level.galaxy.stars[startStarOverall].StarPosition);
											startStarOverall = Level.fleets[i].autoPilot[j];
										}
									}
								}
							}
							if (Level.fleets[i].testMoving) {
								movingFleetsStarting.Add(Level.fleets[i].startStar);
								movingFleetsEnding.Add(Level.fleets[i].testDestinationStar);
								movingFleetsDistanceTurns.Add((int)Math.Ceiling(Level.fleets[i].testDistanceLeftToGo / Level.fleets[i].testSpeed));
								movingFleetsTesting.Add(true);
								movingFleetsOwners.Add(Level.fleets[i].owner);
								movingFleetsMissile.Add(Level.fleets[i].missile);
								movingFleetsCurrentLoc.Add(Level.fleets[i].currentLoc);
								if (Level.fleets[i].testAutoPilot != null && Level.fleets[i].testAutoPilot.Count > 0) {
									int startStarOverall = Level.fleets[i].testDestinationStar;
									if (startStarOverall >= 0) {
										for (int j = 0; j < Level.fleets[i].testAutoPilot.Count; j++) {
											movingFleetsStarting.Add(startStarOverall);
											movingFleetsEnding.Add(Level.fleets[i].testAutoPilot[j]);
											movingFleetsTesting.Add(true);
											movingFleetsDistanceTurns.Add(Level.fleets[i].testAutoPilotTurns[j]);
											movingFleetsOwners.Add(Level.fleets[i].owner);
											movingFleetsMissile.Add(Level.fleets[i].missile);
											movingFleetsCurrentLoc.Add(Level.galaxy.stars[startStarOverall].StarPosition);
											startStarOverall = Level.fleets[i].testAutoPilot[j];
										}
									}
								}
							}
						}
					}

					#endregion find all fleets;

					// With the system window open, its fake fleets' previews join the lists.
					if (systemWindow.activated) {
						UpdateFleetLinesSubSystemWindow(movingFleetsOwners, movingFleetsMissile, movingFleetsStarting, movingFleetsEnding, movingFleetsDistanceTurns, movingFleetsTesting, movingFleetsCurrentLoc);
					}
					// A one-turn leg is drawn as if it took 6 turns, which gives a short hop more
					// dashes.
					for (int i = 0; i < movingFleetsDistanceTurns.Count; i++) {
						if (movingFleetsDistanceTurns[i] == 1) {
							movingFleetsDistanceTurns[i] = 6;
						}
					}

					// The sum sizes the dash buffer.
					int turnsLeft = 0;
					for (int j = 0; j < movingFleetsDistanceTurns.Count; j++) {
						turnsLeft += movingFleetsDistanceTurns[j];
					}
					UpdateFleetLinesSubConstructLines(movingFleetsOwners, movingFleetsMissile, movingFleetsStarting, movingFleetsEnding, movingFleetsDistanceTurns, movingFleetsTesting, movingFleetsCurrentLoc, turnsLeft);
				}
			}
		}

		/// <summary>
		/// Adds previews for the system window's fake fleets and its new fake fleet. The visibility
		/// test matches the real fleets', except that CanSendShipToStar is checked on the start
		/// star. Fake legs start at the start star's position, and the new fake fleet's start star
		/// is first reset to the window's star.
		/// </summary>
		private void UpdateFleetLinesSubSystemWindow(List<int> movingFleetsOwners, List<bool> movingFleetsMissile, List<int> movingFleetsStarting, List<int> movingFleetsEnding, List<int> movingFleetsDistanceTurns, List<bool> movingFleetsTesting, List<Vector3> movingFleetsCurrentLoc) {
			for (int j = 0; j < systemWindow.fakeFleets.Count; j++) {
				if (Level.revenants != null && systemWindow.fakeFleets[j].owner == Level.revenants.number || GameOptions.CHEAT_OMNISCIENT || Level.myRace == systemWindow.fakeFleets[j].owner || CanSendShipToStar(systemWindow.fakeFleets[j].startStar, systemWindow.fakeFleets[j])) {
					if (systemWindow.fakeFleets[j].testMoving) {
						movingFleetsStarting.Add(systemWindow.fakeFleets[j].startStar);
						movingFleetsEnding.Add(systemWindow.fakeFleets[j].testDestinationStar);
						movingFleetsDistanceTurns.Add((int)Math.Ceiling(systemWindow.fakeFleets[j].testDistanceLeftToGo / systemWindow.fakeFleets[j].testSpeed));
						movingFleetsTesting.Add(true);
						movingFleetsOwners.Add(systemWindow.fakeFleets[j].owner);
						movingFleetsMissile.Add(systemWindow.fakeFleets[j].missile);
						movingFleetsCurrentLoc.Add(Level.galaxy.stars[systemWindow.fakeFleets[j].startStar].StarPosition);
						if (systemWindow.fakeFleets[j].testAutoPilot != null && systemWindow.fakeFleets[j].testAutoPilot.Count > 0) {
							int startStarOverall = systemWindow.fakeFleets[j].testDestinationStar;
							for (int k = 0; k < systemWindow.fakeFleets[j].testAutoPilot.Count; k++) {
								movingFleetsStarting.Add(startStarOverall);
								movingFleetsEnding.Add(systemWindow.fakeFleets[j].testAutoPilot[k]);
								movingFleetsTesting.Add(true);
								movingFleetsDistanceTurns.Add(systemWindow.fakeFleets[j].testAutoPilotTurns[k]);
								movingFleetsOwners.Add(systemWindow.fakeFleets[j].owner);
								movingFleetsMissile.Add(systemWindow.fakeFleets[j].missile);
								movingFleetsCurrentLoc.Add(Level.galaxy.stars[startStarOverall].StarPosition);
								startStarOverall = systemWindow.fakeFleets[j].testAutoPilot[k];
							}
						}
					}
				}
			}

			if (systemWindow.newFakeFleet != null && systemWindow.newFakeFleet.testMoving) {
				systemWindow.newFakeFleet.startStar = systemWindow.starNumber;
				movingFleetsStarting.Add(systemWindow.newFakeFleet.startStar);
				movingFleetsEnding.Add(systemWindow.newFakeFleet.testDestinationStar);
				movingFleetsDistanceTurns.Add((int)Math.Ceiling(systemWindow.newFakeFleet.testDistanceLeftToGo / systemWindow.newFakeFleet.testSpeed));
				movingFleetsTesting.Add(true);
				movingFleetsOwners.Add(systemWindow.newFakeFleet.owner);
				movingFleetsMissile.Add(systemWindow.newFakeFleet.missile);
				movingFleetsCurrentLoc.Add(Level.galaxy.stars[systemWindow.newFakeFleet.startStar].StarPosition);
				if (systemWindow.newFakeFleet.testAutoPilot != null && systemWindow.newFakeFleet.testAutoPilot.Count > 0) {
					int startStarOverall = systemWindow.newFakeFleet.testDestinationStar;
					for (int k = 0; k < systemWindow.newFakeFleet.testAutoPilot.Count; k++) {
						movingFleetsStarting.Add(startStarOverall);
						movingFleetsEnding.Add(systemWindow.newFakeFleet.testAutoPilot[k]);
						movingFleetsTesting.Add(true);
						movingFleetsDistanceTurns.Add(systemWindow.newFakeFleet.testAutoPilotTurns[k]);
						movingFleetsOwners.Add(systemWindow.newFakeFleet.owner);
						movingFleetsMissile.Add(systemWindow.newFakeFleet.missile);
						movingFleetsCurrentLoc.Add(Level.galaxy.stars[startStarOverall].StarPosition);
						startStarOverall = systemWindow.newFakeFleet.testAutoPilot[k];
					}
				}
			}
		}

		/// <summary>
		/// Turns legs into a line list. A leg of T turns is cut into 8T pieces from its start to
		/// the end star, and every other piece is kept. That yields 4T dashes and 8T vertices,
		/// while the buffer holds 8 × total turns + 2. Totals below 0 or over 1000 leave the
		/// previous buffer unchanged. Unfilled slots keep default zero-length vertices.
		/// </summary>
		private void UpdateFleetLinesSubConstructLines(List<int> movingFleetsOwners, List<bool> movingFleetsMissile, List<int> movingFleetsStarting, List<int> movingFleetsEnding, List<int> movingFleetsDistanceTurns, List<bool> movingFleetsTesting, List<Vector3> movingFleetsCurrentLoc, int turnsLeft) {
			if (turnsLeft < 0) {
				return;
			}
			if (turnsLeft > 1000) {
				return;
			}
			fleetLines = new VertexPositionColor[Math.Max(turnsLeft, 0) * 8 + 2];
			int fleetLinesCount = 0;
			for (int i = 0; i < movingFleetsStarting.Count; i++) {
				bool testing = movingFleetsTesting[i];
				// j is 2T, so k runs over 8T pieces.
				for (int j = movingFleetsDistanceTurns[i] * 2, k = 0; k < j * 4; k++) {
					Vector3 colour = Level.races[movingFleetsOwners[i]].colour.ToVector3();
					// turn counts down from 2T at the start to 0 at the end and picks a gradient
					// entry. Alpha is that entry's green channel × 1.25. Missiles draw yellow, and
					// previews override either colour with the gradient colour itself.
					int turn = (j * 4 - k) / 4;
					float alpha = Colours.movingFleet.Get(turn).ToVector3().Y;
					alpha *= 1.25f;
					Color colo = new Color(colour.X, colour.Y, colour.Z, alpha);
					if (movingFleetsMissile[i]) {
						colo = Color.Yellow;
					}
					Vector3 finalLoc = Level.galaxy.stars[movingFleetsEnding[i]].StarPosition;
					if (testing) {
						colo = Colours.movingFleet.Get(turn);
					}
					// Each piece runs from k/(8T) to (k+1)/(8T) of the way. Example T = 2: 16
					// pieces of 1/16 each, and pieces 0, 2, … 14 are drawn.
					float percentVector = k / (float)(j * 4);
					Vector3 vec = finalLoc * percentVector + (1f - percentVector) * movingFleetsCurrentLoc[i];
					percentVector = (k + 1) / (float)(j * 4);
					Vector3 vec2 = finalLoc * percentVector + (1f - percentVector) * movingFleetsCurrentLoc[i];
					// The guard stops writing two slots before the end, so the final pair is never
					// written.
					if (k % 2 == 0) {
						if (fleetLinesCount + 2 < fleetLines.Length) {
							fleetLines[fleetLinesCount++] = new VertexPositionColor(vec, colo);
							fleetLines[fleetLinesCount++] = new VertexPositionColor(vec2, colo);
						}
					}
				}
			}
		}

		#endregion fleets;

		#region drawing methods

		/// <summary>
		/// Projects every star and stores the result in star.projectedPosition for hit tests,
		/// claims and trade routes. It draws the names of stars the player has visited or where a
		/// met race owns a planet, or all names with the omniscient cheat. The hovered star's name
		/// is then drawn again with fade factor 1. Returns early if any required list is missing or
		/// any race has no met-races array.
		/// </summary>
		public void DrawStarOverlays(Star starOvered) {
			if (Level.fleets == null)
				return;
			if (Level.galaxy == null)
				return;
			if (Level.galaxy.stars == null)
				return;
			if (Level.races == null)
				return;
			if (Level.races.Count == 0)
				return;
			for (int i = 0; i < Level.races.Count; i++) {
				if (Level.races[i].metRaces == null)
					return;
				if (Level.races[i].metRaces.Length == 0)
					return;
			}

			Vector3 projectedPosition = Vector3.Zero;
			Rectangle starBox = Rectangle.Empty;
			float diststar = float.MaxValue;
			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);
			#region everything

			for (int i = 0; i < Level.galaxy.stars.Count; i++) {
				Star star = Level.galaxy.stars[i];

				projectedPosition = Shared.cameraGalaxy.Viewport.Project(star.StarPosition, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);
				float camDist = Vector3.Distance(star.StarPosition, Shared.cameraGalaxy.cameraPosition);

				float dist = Vector2.Distance(new Vector2(projectedPosition.X, projectedPosition.Y), new Vector2(MouseHandler.x, MouseHandler.y));

				// Hit box side is (size/2 + 50) × 40 / camera distance, the same formula as
				// FindClosestStarToMouse. Its height sets the name offset.
				int starObjectWidth = (int)((star.size / 2 + 50) * 40 / camDist);
				int starObjectHeight = (int)((star.size / 2 + 50) * 40 / camDist);
				star.projectedPosition = projectedPosition;
				starBox = new Rectangle((int)projectedPosition.X - starObjectWidth / 2, (int)projectedPosition.Y - starObjectHeight / 2, starObjectWidth, starObjectHeight);
				bool anyAllyColonies = false;
				for (int j = 0; j < star.planets.Count; j++) {
					if (star.planets[j].exists) {
						if (star.planets[j].owner >= 0) {
							if (Level.races[Level.myRace].metRaces[star.planets[j].owner]) {
								anyAllyColonies = true;
							}
						}
					}
				}

				if (star.visited[Level.myRace] || GameOptions.CHEAT_OMNISCIENT || anyAllyColonies) {
					DrawStarName(star.starNumber, (int)(starObjectHeight * 0.6f * Shared.uiScale), camDist, false);
				}
			}

			if (starOvered != null) {
				Star star = starOvered;
				float camDist = Vector3.Distance(star.StarPosition, Shared.cameraGalaxy.cameraPosition);
				int starObjectWidth = (int)((star.size / 2 + 50) * 40 / camDist);
				int starObjectHeight = (int)((star.size / 2 + 50) * 40 / camDist);
				bool anyAllyColonies = false;
				for (int j = 0; j < star.planets.Count; j++) {
					if (star.planets[j].exists) {
						if (star.planets[j].owner >= 0) {
							if (Level.races[Level.myRace].metRaces[star.planets[j].owner]) {
								anyAllyColonies = true;
							}
						}
					}
				}
				if (star.visited[Level.myRace] || GameOptions.CHEAT_OMNISCIENT || anyAllyColonies) {
					DrawStarName(starOvered.starNumber, (int)(starObjectHeight * 0.6f * Shared.uiScale), camDist, true);
				}
			}

			#endregion
			SpriteBatchXNA.End();
		}

		/// <summary>
		/// Draws a star's name split into race-coloured parts, plus a countdown line for a temporal
		/// rift. Nothing is drawn when no planet has an owner and the all-names option is off, or
		/// when the star is past MaxDepth.
		/// </summary>
		private void DrawStarName(int starInd, int starYOffset, float distFromCamera, bool drawFullOpacity) {
			float GalaxyScreenStarNameFadeFactor = GameOptions.galaxyScreenStarNameFadeFactor;
			if (drawFullOpacity) {
				GalaxyScreenStarNameFadeFactor = 1.0f;
			}
			int width = 25;
			float originalmult = 1.4f;

			// Offset is doubled and scaled by 1.2 here, ×2.4 in all. It is halved again below and
			// raised to at least 1.35 × text height × size.
			starYOffset = (int)(starYOffset * 2 * (1f + ((originalmult - 1f) / 2f)));
			Star star = Level.galaxy.stars[starInd];
			bool anyAllyColonies = false;
			for (int j = 0; j < star.planets.Count; j++) {
				if (star.planets[j].exists) {
					if (star.planets[j].owner >= 0) {
						anyAllyColonies = true;
					}
				}
			}
			if (!anyAllyColonies && !GameOptions.galaxyDisplaySystemNames) {
				return;
			}
			// Rift stars get their name overwritten and twice the offset.
			if (star.temporalRift) {
				star.name = "Temporal Rift";
				starYOffset *= 2;
				GalaxyScreenStarNameFadeFactor *= 1f;
			}
			string str = star.name;

			Color tempColour = new Color(0.8f, 0.8f, 0.8f, 1);

			Vector2 pos = new Vector2(star.projectedPosition.X, star.projectedPosition.Y + starYOffset);

			bool riftInteriorDisregardPortion = true;
			if (star.projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth) {
				Vector2 middle = Shared.MeasureString(width, riftInteriorDisregardPortion, str);
				middle.X /= 2;
				float defaultsize = Math.Min(1f, (40f * originalmult / (distFromCamera * GalaxyScreenStarNameFadeFactor)));
				defaultsize *= defaultsize;
				defaultsize *= defaultsize * 0.5f;
				defaultsize *= 100f;
				if (defaultsize < 0.33f)
				{
					defaultsize -= (0.33f - defaultsize) * 2;
				}
				// Final size is 56/dist capped at the size factor, then 0.33 + that × factor, at
				// least 0.33, times 1.25. Example with factor 1 and dist 56: 1, then 1.33, then
				// 1.6625.
				defaultsize = (1f * (40f * originalmult / distFromCamera));
				defaultsize = Math.Min(1f * GameOptions.galaxyScreenStarNameSizeFactor, defaultsize);
				defaultsize = 0.33f + (defaultsize * (GameOptions.galaxyScreenStarNameSizeFactor * 1));
				defaultsize = Math.Max(0.33f, defaultsize);
				defaultsize *= 1.25f;
				starYOffset /= 2;
				starYOffset = (int)Math.Max(starYOffset, middle.Y * 1.35f * defaultsize);

				// Names take twice the star's fade, capped at 1.
				float baseA;
				if (starsInsideSensorRangeList.Contains(starInd)) {
					baseA = Math.Min(1.0f, starsInsideSensorRangeAlpha * 2);
				} else {
					baseA = Math.Min(1.0f, starsOutsideSensorRangeAlpha * 2);
				}

				string[] starNameSections = new string[Level.races.Count];
				for (int i = 0; i < Level.races.Count; i++) {
					starNameSections[i] = "";
				}
				if (star.temporalRift) {
					starNameSections[Level.races.Count - 1] = star.name;
				} else {
					starNameSections = SplitStarSystemNameByColonization(starInd);
				}
				for (int i = 0; i < starNameSections.Length; i++) {
					if (starNameSections[i] == null || starNameSections[i].Length == 0) continue;

					Color starNameColour;
					float sizesecond = defaultsize * 2;
					// Race parts use the race colour at baseA. The part for uncolonised planets
					// uses grey with alpha baseA × 2 × size, clamped by Color. Rifts use white.
					if (i < Level.races.Count && i >= 0) {
						starNameColour = new Color(Level.races[i].colour.ToVector4() * new Vector4(1, 1, 1, baseA));
						riftInteriorDisregardPortion = true;
					} else {
						starNameColour = new Color(0.6f, 0.6f, 0.6f, baseA * sizesecond);
					}
					if (star.temporalRift) {
						starNameColour = new Color(1f, 1f, 1f, baseA * sizesecond);
					}
					Color outline = new Color(0f, 0f, 0f, 0.25f * baseA * sizesecond);
					pos = new Vector2(star.projectedPosition.X, star.projectedPosition.Y + starYOffset);

					// Eight 1-pixel offsets in black at a quarter of the alpha make the outline
					// under the coloured text.
					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos + new Vector2(1, 1), outline, 0, middle, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos + new Vector2(-1, -1), outline, 0, middle, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos + new Vector2(1, -1), outline, 0, middle, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos + new Vector2(-1, 1), outline, 0, middle, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos + new Vector2(1, 0), outline, 0, middle, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos + new Vector2(-1, 0), outline, 0, middle, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos + new Vector2(0, -1), outline, 0, middle, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos + new Vector2(0, 1), outline, 0, middle, defaultsize, SpriteEffects.None, 0);

					SpriteBatchXNA.DrawString(Shared.Font(width, riftInteriorDisregardPortion), starNameSections[i], pos, starNameColour, 0, middle, defaultsize, SpriteEffects.None, 0);

					// Moving the origin left by the drawn width shifts the next part right, so the
					// parts join into one name.
					middle.X -= Shared.MeasureString(width, true, starNameSections[i]).X;
				}

				// Countdown text comes from the rift whose star is this one. Exceptions while
				// reading rifts are ignored and leave the text empty.
				if (star.temporalRift) {
					string tempString = "";

					try {
						for (int i = 0; i < Level.galaxy.rifts.Count; i++) {
							TemporalRift theRift = Level.galaxy.rifts[i];
							if (theRift != null && theRift.star == star) {
								tempString = "(open in " + Level.galaxy.rifts[i].numberofTurnsUntilOpen + " turns)";
								if (Level.galaxy.rifts[i].open) {
									tempString = "(close in " + Level.galaxy.rifts[i].numberofTurnsUntilClose + " turns)";
								}
							}
						}
					} catch (Exception) { }

					Vector2 middle2 = Shared.MeasureString(width, true, tempString);
					middle2.X /= 2;
					middle2.Y -= middle2.Y;
					// Countdown opacity uses the same distance curve as DrawNebulaName with 56 =
					// 40 × 1.4, and its size matches the name.
					defaultsize = Math.Min(1f, (40f * originalmult / (distFromCamera * GalaxyScreenStarNameFadeFactor)));
					if (playableStarField.inside[starInd]) {
						baseA = Math.Min(1.0f, starsInsideSensorRangeAlpha);
					} else {
						baseA = Math.Min(1.0f, starsOutsideSensorRangeAlpha);
					}
					defaultsize *= defaultsize;
					defaultsize *= defaultsize * 0.5f;
					defaultsize *= 100f;
					if (defaultsize < 0.33f) {
						defaultsize -= (0.33f - defaultsize) * 2;
					}
					float opacity = defaultsize;
					var c2 = new Color(0.75f, 0.75f, 0.75f, opacity);
					Color outline2 = new Color(0f, 0f, 0f, 0.25f * opacity);
					defaultsize = (1f * (40f * originalmult / distFromCamera));
					defaultsize = Math.Min(1f * GameOptions.galaxyScreenStarNameSizeFactor, defaultsize);
					defaultsize = 0.33f + (defaultsize * (GameOptions.galaxyScreenStarNameSizeFactor * 1));
					defaultsize = Math.Max(0.33f, defaultsize);
					defaultsize *= 1.25f;
					pos = new Vector2(star.projectedPosition.X, star.projectedPosition.Y + starYOffset);

					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos + new Vector2(1, 1), outline2, 0, middle2, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos + new Vector2(-1, -1), outline2, 0, middle2, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos + new Vector2(1, -1), outline2, 0, middle2, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos + new Vector2(-1, 1), outline2, 0, middle2, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos + new Vector2(1, 0), outline2, 0, middle2, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos + new Vector2(-1, 0), outline2, 0, middle2, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos + new Vector2(0, -1), outline2, 0, middle2, defaultsize, SpriteEffects.None, 0);
					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos + new Vector2(0, 1), outline2, 0, middle2, defaultsize, SpriteEffects.None, 0);

					SpriteBatchXNA.DrawString(Shared.Font(width, true), tempString, pos, c2, 0, middle2, defaultsize, SpriteEffects.None, 0);
				}

			}
		}

		/// <summary>
		/// Splits the name into per-race slices proportional to each race's colonised planets. When
		/// no race has one, slot races.Count holds the whole name. Math.Round rounds halves to
		/// even. Example with an 8-letter name, race 0 holding 1 planet and race 2 holding 3: race
		/// 0 gets letters 0–1 and race 1 an empty slice. Race 2 reaches 1.0 ≥ 0.95 and takes the
		/// remaining 6, and later races get empty slices.
		/// </summary>
		private string[] SplitStarSystemNameByColonization(int starInd) {
			Star starObj = Level.galaxy.stars[starInd];
			string starName = starObj.name;
			string[] splittedName = new string[Level.races.Count + 1];
			int[] among = GetRaceInfluenceInStarSystem(starObj);
			int total = 0;
			for (int i = 0; i < among.Length; i++) total += among[i];

			if (total == 0) {
				splittedName[Level.races.Count] = starName;
				return splittedName;
			}

			float colonizationRate = 0f;

			for (int i = 0; i < Level.races.Count; i++) {
				float ratio = among[i] / (float)total;
				int start = (int)Math.Round(colonizationRate * starName.Length);
				int len = 0;
				if (colonizationRate + ratio >= 0.95f) len = starName.Length - start;
				else len = (int)Math.Round(ratio * starName.Length);
				splittedName[i] = starName.Substring(start, len);
				colonizationRate += ratio;
			}

			return splittedName;
		}

		/// <summary>
		/// Counts, per race, the planets at the star that have colonies and an owner of 0 or more.
		/// </summary>
		private int[] GetRaceInfluenceInStarSystem(Star starSystem) {
			int[] race = new int[Level.races.Count];
			foreach (Planet planet in starSystem.planets) {
				if (planet.colonies == null || planet.colonies.Count == 0) continue;
				if (planet.owner < 0) continue;
				race[planet.owner]++;
			}
			return race;
		}

		/// <summary>
		/// Marks a scaled, translated cylinder into the stencil buffer, then switches to the
		/// stencil-tested blend state.
		/// </summary>
		private void DrawSensorHole(float size, Vector3 position) {
			GraphicsStates.SetState(GraphicsStates.State.StencilMaskDraw);
			var projection = Matrix.CreateScale(size) *
							 Matrix.CreateTranslation(position);

			// Calculating the needed coordinates...
			var transforms = new Matrix[cylinder.Bones.Count];
			cylinder.CopyAbsoluteBoneTransformsTo(transforms);

			foreach (ModelMesh Mesh in cylinder.Meshes) {
				foreach (BasicEffect e in Mesh.Effects) {
					e.LightingEnabled = false;
					e.TextureEnabled = false;
					e.View = Shared.cameraGalaxy.viewMatrix;
					e.Projection = Shared.cameraGalaxy.projection;
					e.World = transforms[Mesh.ParentBone.Index] * projection;
					e.CurrentTechnique.Passes[0].Apply();
					Mesh.Draw();
				}
			}
			GraphicsStates.SetState(GraphicsStates.State.StencilUseAlphaBlend);
		}

		/// <summary>
		/// Marks every sensor volume of one race into the cleared stencil, then fills the whole
		/// screen once with the colour at 0.15 alpha through that stencil. Overlapping spheres
		/// therefore tint their union once instead of stacking. Only planets owned by raceID count.
		/// Far ends of visited wormholes at stars in the player's in-range list get 5-unit spheres.
		/// In export mode only the exporting star (50 or 100) and wormhole stars whose far end is
		/// in range (5) are marked.
		/// </summary>
		private void DrawSensorSpheresWithStencil(float alpha, int raceID, Color colour) {
			Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 1.0f, 0); //clear stencil

			GraphicsStates.SetState(GraphicsStates.State.StencilMaskDraw);
			List<int> influencedStars = new List<int>();
			for (int i = 0; i < Level.galaxy.stars.Count; i++) {
				float actualSensorRange = 0;
				bool isExportingCounts = exportingResources && Level.galaxy.stars[i].wormhole >= 0 && Level.galaxy.stars[i].visited[Level.myRace] && (starsInsideSensorRangeList.Contains(Level.galaxy.stars[i].wormhole));
				if (!exportingResources || (exportingResources && exportingResourceStar == i) || isExportingCounts) {
					foreach (Planet planet in Level.galaxy.stars[i].planets) {
						if (planet.exists && planet.owner == raceID) {
							actualSensorRange = Math.Max(actualSensorRange, planet.sensorRange);
						}
					}
					if (Level.galaxy.stars[i].wormhole >= 0 && Level.galaxy.stars[i].visited[raceID] == true) {
						if (starsInsideSensorRangeList != null && starsInsideSensorRangeList.Contains(i)) {
							influencedStars.Add(Level.galaxy.stars[i].wormhole);
						}
					}
					if (exportingResources) {
						actualSensorRange = 50;
						if (Level.races[raceID].enableCheaperTradeRoutes) {
							actualSensorRange = 100;
						}
						if (isExportingCounts) {
							actualSensorRange = 5;
						}
					}
					if (actualSensorRange > 0) {
						DrawSensorSphere(actualSensorRange, Level.galaxy.stars[i].StarPosition, 0.75f * alpha, colour.ToVector3());
					}
				}
			}
			for (int i = 0; i < influencedStars.Count; i++) {
				DrawSensorSphere(5, Level.galaxy.stars[influencedStars[i]].StarPosition, 0.75f * alpha, colour.ToVector3());
			}

			Vector3 tCol = colour.ToVector3();
			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend);
			SpriteBatchXNA.Draw(blankwhite, new Rectangle(0, 0, GameOptions.screenWidth, GameOptions.screenHeight), new Color(tCol.X, tCol.Y, tCol.Z, 0.15f));
			SpriteBatchXNA.End();
		}
		
		/// <summary>
		/// Green wireframe spheres. A depth-only pass at a radius 0.01 smaller runs first, so the
		/// far side of each wireframe fails the depth test and only the near lines show. In export
		/// mode only the exporting star counts, with 50 or 100 if it has a sensor planet. Far ends
		/// of player-visited wormholes at in-range stars add 5-unit spheres.
		/// </summary>
		private void DrawSensorSpheres(float alpha, int raceID) {
			List<Vector3> positions = new List<Vector3>();
			List<float> sizes = new List<float>();
			for (int i = 0; i < Level.galaxy.stars.Count; i++) {
				if (!exportingResources || exportingResourceStar == i) {
					float actualSensorRange = 0;
					foreach (Planet planet in Level.galaxy.stars[i].planets) {
						if (planet.exists && planet.owner == raceID) {
							actualSensorRange = Math.Max(actualSensorRange, planet.sensorRange);
						}
					}

					if (exportingResources && actualSensorRange > 0) {
						actualSensorRange = 50;
						if (Level.races[raceID].enableCheaperTradeRoutes) {
							actualSensorRange = 100;
						}
					}

					if (actualSensorRange > 0 && actualSensorRange > 0) {
						positions.Add(Level.galaxy.stars[i].StarPosition);
						sizes.Add(actualSensorRange);
					}
					if (Level.galaxy.stars[i].wormhole >= 0 && Level.galaxy.stars[i].visited[Level.myRace] == true && actualSensorRange > 0) {
						if (starsInsideSensorRangeList != null && starsInsideSensorRangeList.Contains(i)) {
							positions.Add(Level.galaxy.stars[Level.galaxy.stars[i].wormhole].StarPosition);
							sizes.Add(5);
						}
					}
				}
			}
			GraphicsStates.SetState(GraphicsStates.State.DepthOnly);
			for (int i = 0; i < positions.Count; i++) {
				DrawSensorSphere(sizes[i] - 0.01f, positions[i], 1f);
			}
			GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
			GraphicsStates.SetCullMode(GraphicsStates.CullState.cullNoneWireFrame);
			for (int i = 0; i < positions.Count; i++) {
				DrawSensorSphere(sizes[i], positions[i], GameOptions.galaxyScreenSensorSphereGreenBrightness);
			}
		}

		/// <summary>
		/// Draws one translucent green sensor volume. Flat galaxies use the cylinder model at y = 0
		/// with the size doubled. Alpha is scaled by 0.2; ambient, diffuse and specular are zeroed
		/// and the emissive colour set to green.
		/// </summary>
		private void DrawSensorSphere(float size, Vector3 position, float alpha) {
			Model whatToDraw = sphere;
			if (Level.galaxy.flat) {
				whatToDraw = cylinder;
				position.Y = 0;
				size *= 2;
			}
			// The local named projection is the world scale-and-translate, applied after each
			// bone's absolute transform.
			var projection = Matrix.CreateScale(size) *
							 Matrix.CreateTranslation(position);

			// Calculating the needed coordinates...
			var transforms = new Matrix[whatToDraw.Bones.Count];
			whatToDraw.CopyAbsoluteBoneTransformsTo(transforms);

			foreach (ModelMesh Mesh in whatToDraw.Meshes) {
				foreach (BasicEffect e in Mesh.Effects) {
					e.LightingEnabled = false;
					e.TextureEnabled = false;
					e.Alpha = alpha * 0.2f;
					e.AmbientLightColor = new Vector3(0, 0, 0);
					e.DiffuseColor = new Vector3(0, 0, 0);
					e.SpecularColor = new Vector3(0, 0, 0);
					e.EmissiveColor = new Vector3(0, 0.9f, 0);
					e.View = Shared.cameraGalaxy.viewMatrix;
					e.Projection = Shared.cameraGalaxy.projection;
					e.World = transforms[Mesh.ParentBone.Index] * projection;
					e.CurrentTechnique.Passes[0].Apply();
					Mesh.Draw();
				}
			}
		}

		/// <summary>
		/// Same as the green overload but emits the given colour; the stencil marking uses it.
		/// </summary>
		private void DrawSensorSphere(float size, Vector3 position, float alpha, Vector3 colour) {
			Model whatToDraw = sphere;
			if (Level.galaxy.flat) {
				whatToDraw = cylinder;
				position.Y = 0;
				size *= 2;
			}
			var projection = Matrix.CreateScale(size) *
							 Matrix.CreateTranslation(position);

			// Calculating the needed coordinates...
			var transforms = new Matrix[whatToDraw.Bones.Count];
			whatToDraw.CopyAbsoluteBoneTransformsTo(transforms);

			foreach (ModelMesh Mesh in whatToDraw.Meshes) {
				foreach (BasicEffect e in Mesh.Effects) {
					e.LightingEnabled = false;
					e.TextureEnabled = false;
					e.Alpha = alpha * 0.2f;
					e.AmbientLightColor = new Vector3(0, 0, 0);
					e.DiffuseColor = new Vector3(0, 0, 0);
					e.SpecularColor = new Vector3(0, 0, 0);
					e.EmissiveColor = colour;
					e.View = Shared.cameraGalaxy.viewMatrix;
					e.Projection = Shared.cameraGalaxy.projection;
					e.World = transforms[Mesh.ParentBone.Index] * projection;
					e.CurrentTechnique.Passes[0].Apply();
					Mesh.Draw();
				}
			}
		}

		/// <summary>
		/// Draws the system and ship windows, the closing copies first so the live windows sit on
		/// top. System windows take the ship info window's animation value while it draws, and ship
		/// windows take the same value. With justStencillableParts only the mask parts and the ship
		/// info background are drawn.
		/// </summary>
		private void DrawWindows(Color buttonColour, bool justStencillableParts) {
			float percentanimated = 1f;
			float shipInfoWindowAnimationValue = 1f;
			if (systemWindow != null && (Game1.galaxyScreen.shipInfoWindow.shouldDraw)) {
				percentanimated = shipInfoWindow.background.percentageOfInitial;
			}
			if (shipWindow != null && (Game1.galaxyScreen.shipInfoWindow.shouldDraw)) {
				shipInfoWindowAnimationValue = shipInfoWindow.background.percentageOfInitial;
			}
			if (systemWindow2.activated) {
				systemWindow2.Draw(buttonColour, justStencillableParts, percentanimated);
			}

			if (systemWindow.activated) {
				systemWindow.Draw(buttonColour, justStencillableParts, percentanimated);
			}
			if (shipWindow != null && shipWindow.activated) {
				shipWindow.Draw(buttonColour, buttonColour, justStencillableParts, shipInfoWindowAnimationValue);
			}
			if (shipWindow2 != null && shipWindow2.activated) {
				shipWindow2.Draw(buttonColour, buttonColour, justStencillableParts, shipInfoWindowAnimationValue);
			}

			if (!justStencillableParts) {
				if (systemWindow.confirmScrapShips != null && systemWindow.confirmScrapShips.isActive) {
					systemWindow.confirmScrapShips.Draw();
				}
				if (shipInfoWindow != null && (shipInfoWindow.IsActive() || shipInfoWindow.ShouldDraw())) { //so you don't see this window for a split second each time you open a window
					shipInfoWindow.Draw();
				}
			} else {
				if (shipInfoWindow != null && (shipInfoWindow.IsActive() || shipInfoWindow.ShouldDraw())) { //so you don't see this window for a split second each time you open a window
					shipInfoWindow.background.Draw(1f - shipInfoWindowAnimationValue, 0);
				}
			}
		}

		/// <summary>
		/// Draws each visible fleet icon with its hover text and preview destination label, and
		/// stores each icon's rectangle. It then draws the route dashes built by UpdateFleetLines
		/// with a pulsing alpha. Visibility follows the same rule as the route lines. The system
		/// window's new fake fleet is also drawn while it previews a route.
		/// </summary>
		private void DrawFleets(Star starOvered) {
			if (Level.fleets.Count == 0)
				return;

			bool cleanupFleets = false;

			for (int i = 0; i < Level.fleets.Count; i++) {
				if (Level.fleets[i] == null) {
					cleanupFleets = true;
				}
			}
			if (cleanupFleets)
				Level.FleetCleanup();

			#region fleet stuff

			float x = 0;
			float y = 0;

			float width = Shared.uiScale * scoutIcon.Width * 0.8f;
			float height = Shared.uiScale * scoutIcon.Height * 0.8f;
			// Six slot offsets round an idle star, computed from x = y = 0: slot 0 above, 1 upper
			// right, 2 lower right, 3 below, 4 lower left, 5 upper left. They are scaled by
			// distance when used.
			float[] xs = new float[6], ys = new float[6];
			xs[5] = (int)(x - width);
			ys[5] = (int)(y - height / 2);
			xs[0] = (int)(x);
			ys[0] = (int)(y - height);
			xs[4] = (int)(x - width);
			ys[4] = (int)(y + height / 2);
			xs[1] = (int)(x + width);
			ys[1] = (int)(y - height / 2);
			xs[3] = (int)(x);
			ys[3] = (int)(y + height);
			xs[2] = (int)(x + width);
			ys[2] = (int)(y + height / 2);
			#endregion fleet stuff;

			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend);

			#region draw fleets

			Rectangle destinationrect = new Rectangle(0, 0, 0, 0);
			Color colour = Color.White;
			Color originalcolour = Color.White;
			float diststar = float.MaxValue;

			Vector3 projectedPosition = Vector3.Zero;

			List<Fleet> fleetstodraw = new List<Fleet>();
			for (int i = 0; i < Level.fleets.Count; i++) {
				fleetstodraw.Add(Level.fleets[i]);
			}
			if (Game1.galaxyScreen.systemWindow.newFakeFleet != null && Game1.galaxyScreen.systemWindow.newFakeFleet.testMoving) {
				fleetstodraw.Add(Game1.galaxyScreen.systemWindow.newFakeFleet);
			}

			for (int i = 0; i < fleetstodraw.Count; i++) {
				Fleet fleet = fleetstodraw[i];
				if (Level.revenants != null && fleet.owner == Level.revenants.number || GameOptions.CHEAT_OMNISCIENT || Level.myRace == fleet.owner || CanSendShipTo3DCoordinates(fleet.currentLoc, Level.myRace)) {
					projectedPosition = Shared.cameraGalaxy.Viewport.Project(fleet.currentLoc, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);
					int idleSlot = 0;
					for (int j = 0; j < Level.fleets.Count; j++) {
						// idleSlot counts earlier idle fleets at the same star. A seventh fleet wraps
						// to slot 0 and overlaps the first.
						if (j < i && i != j && Level.fleets[j].startStar == fleet.startStar && !Level.fleets[j].moving && !fleet.moving) {
							idleSlot++;
						}
					}
					idleSlot %= 6;
					float camDist;
					float distanceModifier2;
					colour = Level.races[fleet.owner].colour;
					// Icons take the race colour blended halfway toward white. Idle icons are half
					// transparent, a little more opaque when their star is hovered.
					originalcolour = new Color(colour.ToVector3() * 0.5f + new Vector3(0.5f, 0.5f, 0.5f));
					if (!fleet.moving) {
						originalcolour.A = 128;
						if (starOvered != null && starOvered.starNumber == fleet.startStar) {
							originalcolour.A = 176;
						}
					}

					// Icon scale works out to 20 / camera distance, for example 0.5 at 40 units.
					camDist = 40 / (Vector3.Distance(fleet.currentLoc, Shared.cameraGalaxy.cameraPosition));
					distanceModifier2 = 0.5f * camDist;
					float dist = 1f - Math.Min(Math.Max(distanceModifier2 * 10, 0), 1);

					if (projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth && projectedPosition.Z > 1000) {
						Vector2 offset = new Vector2(projectedPosition.X, projectedPosition.Y);
						if (!fleet.moving) {
							offset = new Vector2(projectedPosition.X + (xs[idleSlot] * 1 * Shared.uiScale * distanceModifier2),
								projectedPosition.Y + (ys[idleSlot] * 1 * distanceModifier2));
						}
						float actualx = offset.X - scoutIcon.Width * distanceModifier2 * 0.5f;
						float actualy = offset.Y - scoutIcon.Height * distanceModifier2 * 0.5f;
						destinationrect = new Rectangle((int)actualx, (int)actualy, (int)(scoutIcon.Width * Shared.uiScale * distanceModifier2), (int)(scoutIcon.Height * Shared.uiScale * distanceModifier2));

						if (fleet.missile == true) {
							SpriteBatchXNA.Draw(missileIcon, destinationrect, originalcolour);
						} else {
							SpriteBatchXNA.Draw(scoutIcon, offset, null, originalcolour, 0, new Vector2(scoutIcon.Width / 2f, scoutIcon.Height / 2f), distanceModifier2 * Shared.uiScale, SpriteEffects.None, 0);
						}

						fleet.iconRect = destinationrect;
						if (destinationrect.Contains(MouseHandler.x, MouseHandler.y))
						{
							if (fleet.moving) {
								int turns = (int)Math.Ceiling(fleet.distanceLeftToGo / fleet.speed);
								Shared.DrawText(10f, "(" + turns + " turns)", new Vector2(projectedPosition.X -
									Shared.MeasureString(10f, "(" + turns + " turns)").X / 2, projectedPosition.Y + 16), colour);
							} else {
								Shared.DrawText(10f, "(idle)", new Vector2(projectedPosition.X - Shared.MeasureString(10f, "(idle)").X / 2, projectedPosition.Y + 16), colour);
							}
						}
					}
					// The preview label sits at the final star and shows the turns to the first
					// stop plus every autopilot hop. It shows 1 turn when the first stop is the
					// start star's wormhole partner. It shows red "No FTL Drive" when no ship has
					// a non-zero FTL cap, and red "Not in Sensor Range" when the stop is
					// unreachable.
					if (fleet.testMoving) {
						int star = fleet.testDestinationStar;
						fleet.RecalculateSpeed();
						float distToStar = Vector3.Distance(fleet.currentLoc, Level.galaxy.stars[fleet.testDestinationStar].StarPosition);
						int turnsLeft = (int)Math.Ceiling(distToStar / fleet.testSpeed);
						for (int i2 = 0; i2 < fleet.testAutoPilot.Count; i2++) {
							star = fleet.testAutoPilot[i2];
							turnsLeft += fleet.testAutoPilotTurns[i2];
						}
						Vector3 overallStarLoc = Level.galaxy.stars[star].StarPosition;
						Vector3 overallproj = Shared.cameraGalaxy.Viewport.Project(overallStarLoc, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);

						if (Level.galaxy.stars[fleet.startStar].wormhole == fleet.testDestinationStar) {
							turnsLeft = 1;
						}

						if (CanSendShipToStar(fleet.testDestinationStar, fleet)) {
							bool fleetFTL = true;
							for (int i2 = 0; i2 < fleet.ships.Count; i2++) {
								if (fleet.ships[i2].ftlSpeedCap != 0) {
									fleetFTL = false;
								}
							}
							if (fleetFTL) {
								colour = Color.Red;
								Shared.DrawText(10f, true, "(No FTL Drive)", new Vector2(overallproj.X - Shared.MeasureString(10f, "(No FTL Drive)").X / 2, overallproj.Y + 16), colour);
							} else {
								colour = Color.Green;
								Shared.DrawText(10f, true, "(" + turnsLeft + " turns)", new Vector2(overallproj.X - Shared.MeasureString(10f, "(" + turnsLeft + " turns)").X / 2, overallproj.Y + 16), colour);
							}
						} else {
							colour = Color.Red;
							Shared.DrawText(10f, true, "Not in\nSensor Range", new Vector2(overallproj.X, overallproj.Y + 24), colour, Shared.CentreAxis.bothAxes, true);
						}
					}
				}
			}

			#endregion

			SpriteBatchXNA.End();

			#region draw lines

			if (fleetLines == null || fleetLines.Length < 2) {
				return;
			}
			basicEffect.View = Shared.cameraGalaxy.viewMatrix;
			// Pulse values above 1 are mirrored as 2 − pulse, and alpha is 0.75 + 0.25 × that.
			// Example: pulse 1.4 becomes 0.6, giving alpha 0.9.
			var pulse = Shared.pulse;
			if (pulse > 1.0f)
				pulse = 2.0f - pulse;

			basicEffect.Alpha = 0.75f + (0.25f * pulse);

			basicEffect.CurrentTechnique.Passes[0].Apply();
			Shared.Device.DrawUserPrimitives(PrimitiveType.LineList, fleetLines, 0, fleetLines.Length / 2);
			#endregion
		}

		/// <summary>
		/// Draws trade routes and wormhole links as screen-space lines between the stars' last
		/// projected positions. Routes between the same two stars, in either direction, are merged
		/// and coloured by the highest state value among them. Other races' routes are skipped
		/// unless the enemy option or the omniscient cheat is on. Each wormhole pair is drawn once,
		/// if either end was visited, the player's race is transdimensional, or omniscient is on.
		/// </summary>
		public void DrawTradeRoutesEtc() {
			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive);
			if (GameOptions.galaxyScreenShowTradeRoutes) {
				List<TradeRoute> tradeRoutesMeetingConditions = new List<TradeRoute>();

				List<int> used = new List<int>();

				for (int i = 0; i < Level.tradeRoutes.Count; i++) {
					if (used.Contains(i))
						continue;
					used.Add(i);
					if (Level.tradeRoutes[i].owner != Level.myRace && !GameOptions.CHEAT_OMNISCIENT && !GameOptions.galaxyDisplayEnemyTradeRoutes) {
						continue;
					}
					TradeRoute.TradeRouteState stateOfThis = Level.tradeRoutes[i].state;
					// The highest enum value in the group wins, and every member is marked used so
					// it is not drawn again.
					int index = (int)Level.tradeRoutes[i].state;
					for (int j = 0; j < Level.tradeRoutes.Count; j++) {
						if ((Level.tradeRoutes[i].starDestination == Level.tradeRoutes[j].starDestination && Level.tradeRoutes[i].starOrigin == Level.tradeRoutes[j].starOrigin) ||
							(Level.tradeRoutes[i].starDestination == Level.tradeRoutes[j].starOrigin && Level.tradeRoutes[i].starOrigin == Level.tradeRoutes[j].starDestination)) {
							index = Math.Max((int)Level.tradeRoutes[j].state, index);
							used.Add(j);
						}
					}
					stateOfThis = (TradeRoute.TradeRouteState)index;

					// The default colour is grey. Empty is red, ExceedsProduction purple,
					// RunsOutInFiveTurns yellow and RunsOutInOneTurn orange. Two lines are drawn,
					// 1 and 2 wide, the wider at 0.4 alpha.
					Color tradeRouteColour = new Color(0.5f, 0.5f, 0.5f, 0.6f);
					if (stateOfThis == TradeRoute.TradeRouteState.Empty) {
						tradeRouteColour = Shared.red;
					}
					if (stateOfThis == TradeRoute.TradeRouteState.ExceedsProduction) {
						tradeRouteColour = Shared.purple;
					}
					if (stateOfThis == TradeRoute.TradeRouteState.RunsOutInFiveTurns) {
						tradeRouteColour = Shared.yellow;
					}
					if (stateOfThis == TradeRoute.TradeRouteState.RunsOutInOneTurn) {
						tradeRouteColour = Shared.orange;
					}
					var tradeRouteColourOverlay = new Color(tradeRouteColour, 0.4f);

					// The line is drawn only when both ends are in front of MaxDepth.
					var pOisinsidePlane = Level.galaxy.stars[Level.tradeRoutes[i].starOrigin].projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth;
					var pDisinsideplane = Level.galaxy.stars[Level.tradeRoutes[i].starDestination].projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth;

					if (pOisinsidePlane && pDisinsideplane) {
						Vector2 starFrom = new Vector2(Level.galaxy.stars[Level.tradeRoutes[i].starOrigin].projectedPosition.X,
							Level.galaxy.stars[Level.tradeRoutes[i].starOrigin].projectedPosition.Y);
						Vector2 starTo = new Vector2(Level.galaxy.stars[Level.tradeRoutes[i].starDestination].projectedPosition.X,
							Level.galaxy.stars[Level.tradeRoutes[i].starDestination].projectedPosition.Y);

						SpriteBatchXNA.DrawLine(starFrom, starTo, tradeRouteColour, 1f);
						SpriteBatchXNA.DrawLine(starFrom, starTo, tradeRouteColourOverlay, 2f);
					}
				}
			}
			var wormholeStarsUsed = new List<int>();
			for (int i = 0; i < Level.galaxy.stars.Count; i++) {
				if (Level.galaxy.stars[i].special != null && Level.galaxy.stars[i].special.type == Star.Special.SpecialType.Wormhole) {
					if (wormholeStarsUsed.Contains(i))
						continue;
					if (Level.galaxy.stars[i].visited[Level.myRace] || Level.galaxy.stars[Level.galaxy.stars[i].wormhole].visited[Level.myRace] || GameOptions.CHEAT_OMNISCIENT || Level.races[Level.myRace].transdimensional) {
						var wormholeColour = new Color(1.0f, 1.0f, 1.0f, 0.5f);
						// Unstable links flicker: alpha drops each frame by a random amount up to
						// 0.25 × pulse.
						if (Level.galaxy.stars[i].unstableWormhole || Level.galaxy.stars[Level.galaxy.stars[i].wormhole].unstableWormhole) {
							var diceroll = (float)(0.25 * Shared.random.NextDouble()) * Shared.pulse;
							wormholeColour = new Color(1.0f, 1.0f, 1.0f, 0.5f - diceroll);
						}
						var pOisinsidePlane2 = Level.galaxy.stars[i].projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth;
						var pDisinsideplane2 = Level.galaxy.stars[Level.galaxy.stars[i].wormhole].projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth;

						if (pOisinsidePlane2 && pDisinsideplane2) {
							Vector2 starFrom = new Vector2(Level.galaxy.stars[i].projectedPosition.X, Level.galaxy.stars[i].projectedPosition.Y);
							Vector2 starTo = new Vector2(Level.galaxy.stars[Level.galaxy.stars[i].wormhole].projectedPosition.X, Level.galaxy.stars[Level.galaxy.stars[i].wormhole].projectedPosition.Y);
							SpriteBatchXNA.DrawWormholeLine(starFrom, starTo, wormholeColour, 6);
						}

						wormholeStarsUsed.Add(i);
						wormholeStarsUsed.Add(Level.galaxy.stars[i].wormhole);
					}
				}
			}
			SpriteBatchXNA.End();
		}

		/// <summary>
		/// Draws the grid below the 3d star chart and the height lines from each star down to it.
		/// </summary>
		public void DrawStarChartPlane(float planealpha, float linesAlpha, bool splitSensorRange, float alphaInsideSensorRange, float alphaOutsideSensorRange, Star starOvered = null) {
			// Draws the hex outlines and the filled plane with basicEffect at planealpha. When
			// linesAlpha is above 0 it recolours each star's height-line pair with the inside or
			// outside fade and draws them additively. A second line is drawn for the hovered star.
			lock (instance.playableStarFieldLock) {
				lock (instance.linesLock) {
					lock (instance.gridsLock) {
						lock (instance.starsInsideSensorRangeListLock) { 
							basicEffect.View = Shared.cameraGalaxy.viewMatrix;
							basicEffect.TextureEnabled = false;
							basicEffect.Alpha = planealpha;
							basicEffect.EmissiveColor = new Vector3(0.6f, 0.6f, 0.6f);
							basicEffect.DiffuseColor = new Vector3(0, 0, 0);
							basicEffect.CurrentTechnique.Passes[0].Apply();
							Shared.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, gridsBorder, 0, gridsBorder.Length, gridindices, 0, gridindices.Length / 2);

							basicEffect.Alpha = planealpha;
							basicEffect.EmissiveColor = new Vector3(0.9f, 0.9f, 0.9f);
							basicEffect.CurrentTechnique.Passes[0].Apply();
							Shared.Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, grids, 0, grids.Length, galaxyPlaneIndices, 0, galaxyPlaneIndices.Length / 3);


							if (linesAlpha > 0) {
								for (int i = 0; i < lines.Length; i++) {
									int index = i / 2;

									if (starsInsideSensorRangeList.Contains(index)) {
										lines[i].Color = new Color(Level.galaxy.stars[index].starColour.ToVector4() * new Vector4(1, 1, 1, starsInsideSensorRangeAlpha));
									} else {
										lines[i].Color = new Color(Level.galaxy.stars[index].starColour.ToVector4() * new Vector4(1, 1, 1, starsOutsideSensorRangeAlpha));
									}
								}
								GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
								basicEffect.Alpha = linesAlpha;
								basicEffect.CurrentTechnique.Passes[0].Apply();
								Shared.Device.DrawUserPrimitives(PrimitiveType.LineList, lines, 0, lines.Length / 2);

								// The hovered star's line goes down to y = 0, and only warp slots
								// 0 and 1 are written.
								if (starOvered != null) {
									//overall line
									warp[0] = new VertexPositionColor(starOvered.StarPosition, new Color(starOvered.starColour.ToVector3()));
									warp[1] = new VertexPositionColor(new Vector3(starOvered.StarPosition.X, 0, starOvered.StarPosition.Z), Color.White);
									Shared.Device.DrawUserPrimitives(PrimitiveType.LineList, warp, 0, warp.Length / 2);
								}

							}
						}
					}
				}
			}
		}

		private void DrawBackground(GameTime gameTime) {
			Skybox.Draw(Shared.cameraGalaxy, gameTime);
		}

		/// <summary>
		/// Adds a coloured blobby nebula and a grey dust layer that share the seed and position,
		/// with different size arguments.
		/// </summary>
		private void AddSupernovaRemnant(int seed, Vector3 color, Vector3 position, int size) {
			NebulaGraphics.AddBlobbyNebula(nebulaHandler, seed, 200, (int)(3.5f * size), size, position, 16, color, 11, 6, size * 0.5f, 0.9f);
			NebulaGraphics.AddBlobbyNebula(dustHandler, seed, 200, 3 * size, size - 1, position, 8, new Vector3(212, 212, 212), 11, 6, size * 0.4f, 0.4f);
		}

		/// <summary>
		/// Draws each nebula point as a screen sprite sized pointSize × 40 wide and pointSize × 30
		/// tall, divided by camera distance, at a tenth of its colour. Points past MaxDepth are
		/// skipped.
		/// </summary>
		private void DrawNebulae(Texture2D tex1) {
			Vector3 projectedPosition = Vector3.Zero;
			SpriteBatchXNA.Begin(GraphicsStates.State.DrawAdditive, SpriteSortMode.Deferred);
			for (int i = 0; i < nebulaVertices.Count; i++) {
				projectedPosition = Shared.cameraGalaxy.Viewport.Project(nebulaVertices[i].position, Shared.cameraGalaxy.projection, Shared.cameraGalaxy.viewMatrix, Matrix.Identity);
				float camDist = Vector3.Distance(nebulaVertices[i].position, Shared.cameraGalaxy.cameraPosition);
				int nebulaWidth = (int)(nebulaVertices[i].pointSize * 40 / camDist);
				int nebulaHeight = (int)(nebulaVertices[i].pointSize * 30 / camDist);
				if (projectedPosition.Z < Shared.cameraGalaxy.Viewport.MaxDepth) {
					SpriteBatchXNA.Draw(tex1, new Rectangle((int)projectedPosition.X - nebulaWidth / 2, (int)projectedPosition.Y - nebulaHeight / 2, nebulaWidth, nebulaHeight), new Color(nebulaVertices[i].color * 0.1f));
				}
			}
			SpriteBatchXNA.End();
		}

		#endregion drawing methods;

		private void BuildUI() {
		}

		/// <summary>
		/// Resets both windows' planet buttons and refreshes the open window's ship lists.
		/// </summary>
		public void RefreshStarSystemWindow() {
			systemWindow.DeActivateAllPlanetButtons();
			systemWindow2.DeActivateAllPlanetButtons();

			if (systemWindow.activated) {
				systemWindow.UpdateShipsEtc();
			}
		}

		#endregion initialisation;

		#region structs;

		/// <summary>
		/// Position, colour and point size laid out in 28 bytes, with colour at byte 12 and size at
		/// byte 24, matching VertexElements and SizeInBytes.
		/// </summary>
		private struct VertexPointSprite
		{
			public Vector3 position;
			public Vector3 color;
			public float pointSize;

			public VertexPointSprite(Vector3 position, Color color, float pointSize) 
			{
				this.position = position;
				this.color = color.ToVector3();
				this.pointSize = pointSize;
			}

			public static readonly VertexElement[] VertexElements = new VertexElement[]
			{
				new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
				new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Color, 0), 
				new VertexElement(sizeof(float) * 3 + sizeof(float) * 3, VertexElementFormat.Single, VertexElementUsage.PointSize, 0) 
			};

			public static int SizeInBytes = sizeof(float) * 7;
		}
		#endregion structs;
	}
}
