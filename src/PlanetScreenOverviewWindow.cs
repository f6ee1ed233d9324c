/*
 * Drives the right-hand planet panel of the planet screen for a planet owned by the player's race,
 * with three mutually exclusive tabs: Stats, Build and Services. Activate rebuilds the icon lists
 * through BuildBuildingList, resets the three scrollbars and sets up the trade route view; the
 * icon lists exist only after that call. HandleInput then routes clicks to the handler of the
 * active tab, and Draw lays out the tabs, writes a stencil mask from modulePanelMask and renders
 * the active tab's list. The icon lists, their tooltips, the shared scoutIcon and numberhex
 * elements, and the grayedOut flags are shared between the drawing and input paths; drawing code
 * sets most of the flags that the handlers later read. Drawing the Services tab also reads the
 * mouse directly to assign leaders and writes the planet's temporal acceleration.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
	public class PlanetScreenOverviewWindow : Window
	{
		/// <summary>
		/// Tags attached to each stat icon in BuildBuildingList. DrawStatEconomyIcon casts the tag
		/// back to pick the label and the value, so a new stat needs both a tagged icon and
		/// matching branches there.
		/// </summary>
		public enum StatType
		{
			Homeworld,
			BytecoinMining,
			CitizenTax,
			SpyDefense,
			CivilUnrest,
			Morale,
			Security,
			Health,
			Research,
			NetIncome,
			Population,
			ExportCosts,
			UpkeepCosts,
			BlackMarket,
			IndustrialTax,
			GroundCombat,
		}
		/// <summary>
		/// Panel area under the tab row. It is the parent of most list icons, the region every
		/// click handler tests first, and the shape DrawPanelMask writes into the stencil buffer so
		/// list drawing is clipped to it.
		/// </summary>
		public ColouredUIElement modulePanelMask;
		public ColouredUIElement line;
		ColouredUIElement metalReserveArrowLeft;
		ColouredUIElement metalReserveArrowRight;
		ColouredUIElement zoomToPlanetViewButton;
		public ColouredUIElement infrastructureTab;
		public ColouredUIElement statsTab;
		public ColouredUIElement servicesTab;

		public List<ColouredUIElement> buildingButtons;

		public bool renamingPlanet = false;

		/// <summary>
		/// Planet shown by the window, set by Activate. Every handler and drawer returns early when
		/// it is null or not owned by Level.myRace, so an enemy or unowned planet shows nothing and
		/// accepts no input.
		/// </summary>
		public Planet planet;
		private TradeRouteWindow tradeRouteWindow;

		/// <summary>
		/// Set by outside callers to request a Refresh. Draw consumes the request at the start of
		/// its next call and clears the flag, so the rebuild happens at most once per frame.
		/// </summary>
		public bool scheduleRefresh;

		ColouredUIElement smallIconBox;
		ColouredUIElement header;
		ColouredUIElement box;
		ColouredUIElement bigbox;
		ColouredUIElement boxBottom;
		ColouredUIElement bigboxBottom;
		ColouredUIElement infoButton;
		ColouredUIElement deleteButton;
		ColouredUIElement seedShipIcon;
		ColouredUIElement statCombatSpeed;
		ColouredUIElement statWarpSpeed;
		ColouredUIElement statArmourHP;
		ColouredUIElement statShieldHP;
		ColouredUIElement statArmourRegen;
		ColouredUIElement statShieldRegen;
		ColouredUIElement statBeamWeapon;
		ColouredUIElement statProjectileWeapon;
		ColouredUIElement statMissileWeapon;
		ColouredUIElement statDroneWeapon;
		/// <summary>
		/// Leaders of the player's race, filled by OpenLeaderSelector and kept index-aligned with
		/// assignments.
		/// </summary>
		List<PlanetLeader> leaders;
		Texture2D arrow;
		Texture2D spyIcon;
		/// <summary>
		/// Parallel to leaders: entry i holds the planet that leader i currently runs, or null when
		/// the leader is free. DrawServicesList reads assignments[i] for each leader, so the two
		/// lists must be rebuilt together.
		/// </summary>
		List<Planet> assignments;
		float leaderSelectAlpha;
		float selectingleader;
		/// <summary>
		/// Invisible element used only as an alpha animator for the leader selector. Activate and
		/// Refresh zero it, CloseLeaderSelector starts it animating, and DrawServicesList reads its
		/// alpha each frame.
		/// </summary>
		ColouredUIElement leaderSelectAnimator;
		ColouredUIElement changeLeaderButton;

		public List<Building> buildings;
		ColouredUIElement metalIcon;
		ColouredUIElement moneyIcon;
		ColouredUIElement energyIcon;
		ColouredUIElement batteryIcon;
		ColouredUIElement energyIconNegative;
		ColouredUIElement foodIcon;
		ColouredUIElement mineralIcon;
		ColouredUIElement uraniumIcon;
		ColouredUIElement researchIcon;
		ColouredUIElement coalIcon;
		ColouredUIElement popIcon;
		ColouredUIElement securityIcon;
		ColouredUIElement meter;
		ColouredUIElement territoryHeader;
		ColouredUIElement smallTerritoryIcon;
		ColouredUIElement tinyTerritoryIcon;
		ColouredUIElement teenyTerritoryIcon;
		ColouredUIElement tradeRouteBar;
		ColouredUIElement blankButton;

		/// <summary>
		/// Build-tab and Stats-tab icon lists, replaced on each BuildBuildingList. Each element's
		/// tag holds what it stands for (Infrastructure, Road, ColonyBlueprint, Colony or
		/// StatType), and the click and draw code casts it back according to the list, so an icon
		/// must only go into the list that matches its tag type.
		/// </summary>
		public List<ColouredUIElement> territoryIcon;
		public List<ColouredUIElement> roadIcon;
		public List<ColouredUIElement> cityIcon;
		public List<ColouredUIElement> orbitalIcon;
		public List<ColouredUIElement> stationIcon;
		/// <summary>
		/// One small blueprint button per city slot, index-aligned with cityShortcutIcon and, for
		/// filled slots, with planet.colonies.
		/// </summary>
		public List<ColouredUIElement> cityShortcutBlueprintIcon;
		/// <summary>
		/// One shortcut per possible city slot up to planet.maxColonies. Only slots that hold an
		/// existing colony get a tag and a tooltip.
		/// </summary>
		public List<ColouredUIElement> cityShortcutIcon;
		public List<ColouredUIElement> statEconomyIcon;
		public List<ColouredUIElement> statGeneralIcon;
		ColouredUIElement scoutIcon;
		ColouredUIElement numberhex;

		public ColouredUIElement soilEnrichmentButton;
		public ColouredUIElement soilEnrichmentIconSpacer;
		public ColouredUIElement oilDrillingButton;
		public ColouredUIElement oilDrillingIconSpacer;
		public ColouredUIElement metalDrillingButton;
		public ColouredUIElement metalDrillingIconSpacer;
		public ColouredUIElement terraformingIconTerran;
		public ColouredUIElement terraformingIconSpacer;
		public ColouredUIElement forgeVirusScanButton;
		public ColouredUIElement forgeSpyScanButton;
		public ColouredUIElement forgeMoneyButton;
		public ColouredUIElement forgeScienceButton;
		public ColouredUIElement forgeBuildRobotsButton;
		public ColouredUIElement forgeCannabalismButton;
		public ColouredUIElement forgePowerConsumption;
		public ColouredUIElement forgeConstructSeedShipButton;

		/// <summary>
		/// Screen placements computed in the constructor from the background image size and UI
		/// scale. inactiveBounds is where the window starts, beyond the right screen edge.
		/// </summary>
		Rectangle activeBounds;
		Rectangle inactiveBounds;
		/// <summary>
		/// Index into planet.scoutDrones of the scout picked on the Services tab, or -1 for none.
		/// Clicking the picked scout again clears it, and any forge or paid service action also
		/// resets it to -1.
		/// </summary>
		public int selectedScout;
		/// <summary>
		/// Index of the scout under the cursor. It is reset to -1 and set again during each
		/// DrawServicesList, and HandleServicesTab reads it to select a scout on click.
		/// </summary>
		public int mouseoverScout;

		Texture2D seperatingFrameGraphic;

		private Matrix view;
		private Vector3 rot;
		private Vector3 camPos;

		bool smoothScroll;
		int smoothScrollingTo;
		/// <summary>
		/// Cached city building used to render the 3D preview on each Build New City icon.
		/// FindCityModel fills it lazily whenever it is still null.
		/// </summary>
		Building citymodel;

		List<TradeRoute> routes;

		/// <summary>
		/// One scrollbar per tab, all tied to modulePanelMask. Each list subtracts its own
		/// moduleListScrollOffset from y, so every tab keeps a separate offset.
		/// </summary>
		public Scrollbar scrollbarStats;
		public Scrollbar scrollbarBuilding;
		public Scrollbar scrollbarServices;

		ColouredUIElement renameButton;

		/// <summary>
		/// Loads every icon element and texture the panel reuses, places the tab elements
		/// off-screen until Draw lays them out, registers the fixed tooltips and leaves the window
		/// parked at inactiveBounds. The base window is always created with the name PlanetColony,
		/// whatever windowName holds.
		/// </summary>
		public PlanetScreenOverviewWindow (string windowName, int topLeftX, int topLeftY, int width, int height) : base("PlanetColony", topLeftX, topLeftY, width, height)
		{
			popIcon = new ColouredUIElement ("", "populationicon", "", 0, 0);
			securityIcon = new ColouredUIElement ("", "populationicon", "", 0, 0);
			metalIcon = new ColouredUIElement ("", "metalicon", "", 0, 0);
			moneyIcon = new ColouredUIElement ("", "moneyicon", "", 0, 0);
			energyIcon = new ColouredUIElement ("", "powericonon", "", 0, 0);
			batteryIcon = new ColouredUIElement ("", "batteryicon", "", 0, 0);
			energyIconNegative = new ColouredUIElement ("", "powericonoff", "", 0, 0);
			// -1 marks that no scout is selected.
			selectedScout = -1;
			renameButton = new ColouredUIElement ("", "Rename Planet White", "", 0, 0);
			smallIconBox = new ColouredUIElement("PlanetScreen\\Teensy Weensy Territory Icon",0,0);

			foodIcon = new ColouredUIElement ("", "foodicon", "", 0, 0);
			mineralIcon = new ColouredUIElement ("", "mineralicon", "", 0, 0);
			uraniumIcon = new ColouredUIElement ("", "uraniumicon", "", 0, 0);
			coalIcon = new ColouredUIElement ("", "coalicon", "", 0, 0);
			researchIcon = new ColouredUIElement ("", "researchicon", "", 0, 0);

			tradeRouteWindow = new TradeRouteWindow ("", 0,0,0,0);
			infoButton = new ColouredUIElement("Tiny Info Button");
			deleteButton = new ColouredUIElement("Tiny Cancel Button");

			seedShipIcon = new ColouredUIElement ("", "Tiny Ship Button White", "", 0, 0);


			leaders = new List<PlanetLeader> ();
			assignments = new List<Planet>();
			// Starts hidden, inactive and at zero percentage so the leader selector begins in its
			// closed state.
			leaderSelectAnimator = new ColouredUIElement ("", "uraniumicon", "", 0, 0);
			leaderSelectAnimator.fadein = true;
			leaderSelectAnimator.visible = false;
			leaderSelectAnimator.activated = false;
			leaderSelectAnimator.animating = false;
			leaderSelectAnimator.percentageOfInitial = 0.0f;

			header = new ColouredUIElement ("", "PlanetScreen\\Territory Header White", "", 0, 0);
			box = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon");
			boxBottom = new ColouredUIElement("XP Button");
			bigbox = new ColouredUIElement("PlanetScreen\\Small Territory Icon");
			bigboxBottom = new ColouredUIElement("XP Button Big");

			// The folder path comes from GameOptions.UIName, so the active UI theme decides which
			// spy icon file loads.
			spyIcon = Shared.Content.Load <Texture2D> ("UIimages\\" + GameOptions.UIName + "\\"+"PlanetScreen\\Spy Installed Icon.png");

			// Placed with its top-left corner at the window's bottom-left corner and then moved up
			// by its own height, so the panel's bottom edge lines up with the window's bottom
			// edge.
			modulePanelMask = new ColouredUIElement ("", "\\PlanetScreen\\panelmask", "", bounds.Left, bounds.Bottom);
			modulePanelMask.MoveBy (0, -modulePanelMask.bounds.Height);

			// The three scrollbars share modulePanelMask as their area; Draw only draws the one
			// belonging to the active tab.
			scrollbarStats = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);
			scrollbarBuilding = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);
			scrollbarServices = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.LeftWithAngle);

			line = new ColouredUIElement ("\\PlanetScreen\\Line", topLeftX, topLeftY + 100);
			line.forceableMouseOver = true;

			// Tab elements start at -1000,-1000 so they cannot be hit before Draw places them
			// along the top of the panel. The Build tab starts active, which makes it the first
			// tab shown.
			infrastructureTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
			infrastructureTab.AddText(10.0f, false, "Build", Color.White, Color.White);
			infrastructureTab.mouseoverOnActivatedAndMouseover = true;
			infrastructureTab.activated = true;

			statsTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
			statsTab.AddText(10.0f, false, "Stats", Color.White, Color.White);
			statsTab.mouseoverOnActivatedAndMouseover = true;
			statsTab.activated = false;
			servicesTab = new ColouredUIElement("PlanetScreen\\Planet Global Tab", -1000, -1000);
			servicesTab.AddText(10.0f, false, "Services", Color.White, Color.White);
			servicesTab.mouseoverOnActivatedAndMouseover = true;
			servicesTab.activated = false;

			meter = new ColouredUIElement("PlanetScreen\\Stats Button", 0,0);
			territoryHeader = new ColouredUIElement("", "PlanetScreen\\Territory Header White", "", 0, 0);
			territoryHeader.AddText(16, true, "Territory Infrastructure:", Color.White, Color.White, true);

			rot = new Vector3 (0, 0, 0);
			camPos = new Vector3(0,1,0);
			seperatingFrameGraphic = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\"+"PlanetScreen\\ColonyWindowFrameDivider.png");

			numberhex = new ColouredUIElement ("", "PlanetScreen\\PlanetStatIcons\\numberhex", "", 0, 0);

			buildingButtons = new List<ColouredUIElement> ();
			metalReserveArrowLeft = new ColouredUIElement("\\PlanetScreen\\ColonyWindowArrowLeft", 0,0);
			metalReserveArrowRight = new ColouredUIElement("\\PlanetScreen\\ColonyWindowArrowRight", 0,0);
			zoomToPlanetViewButton = new ColouredUIElement("\\PlanetScreen\\ColonyWindowPlanetViewButton", 0,0);

			arrow = Shared.Content.Load<Texture2D>("terraformingarrow.png");
			// Right-aligned and vertically centred at UI scale: for a 1920x1080 screen, a 400x600
			// background image and uiScale 1 this gives X 1520 and Y 240. The last lines of the
			// constructor replace finalBounds with inactiveBounds.
			finalBounds.X = GameOptions.screenWidth - (int)(background.whiteImage.Width*Shared.uiScale);
			finalBounds.Y = GameOptions.screenHeight / 2 - (int)(background.whiteImage.Height * Shared.uiScale) / 2;
			finalBounds.Width = (int)(background.whiteImage.Width*Shared.uiScale);
			finalBounds.Height = (int)(background.whiteImage.Height * Shared.uiScale);

			// Parks the window past the right screen edge by three quarters of its width; with the
			// same numbers X is 1920 + 300 = 2220.
			inactiveBounds.X = GameOptions.screenWidth + (int)((background.whiteImage.Width*0.75f)*Shared.uiScale);
			inactiveBounds.Y = GameOptions.screenHeight/2 - (int)(background.whiteImage.Height*Shared.uiScale)/2;
			inactiveBounds.Width = (int)(background.whiteImage.Width*Shared.uiScale);
			inactiveBounds.Height = (int)(background.whiteImage.Height*Shared.uiScale);

			// Leaves three quarters of the width on screen: with the same numbers X is 1920 - 300
			// = 1620.
			activeBounds.X = GameOptions.screenWidth - (int)((background.whiteImage.Width * 0.75f) * Shared.uiScale);
			activeBounds.Y = inactiveBounds.Y;
			activeBounds.Width = (int)(inactiveBounds.Width * Shared.uiScale);
			activeBounds.Height = (int)(inactiveBounds.Height * Shared.uiScale);

			// A single scout element serves every scout drone. DrawScoutIcon moves it to each
			// scout's slot in turn, so after drawing its bounds belong to the last scout drawn.
			scoutIcon = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			MainUI.tooltips.Register(scoutIcon, "Scout Drone", "Send this scout to survey a particular area of the planet.");


			terraformingIconTerran = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			terraformingIconTerran.parent = modulePanelMask;

			terraformingIconSpacer = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			terraformingIconSpacer.parent = modulePanelMask;

			soilEnrichmentButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			soilEnrichmentButton.parent = modulePanelMask;
			soilEnrichmentIconSpacer = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			soilEnrichmentIconSpacer.parent = modulePanelMask;
			// Service buttons are stretched to 1.2 times the tile width and 0.6 times its height,
			// and their spacers are shrunk to 0.6 in both directions, which leaves room for the
			// row of six progress slots drawn between them.
			soilEnrichmentButton.bounds = new Rectangle(0, 0, (int)(soilEnrichmentButton.bounds.Width * 1.2f), (int)(soilEnrichmentButton.bounds.Height * 0.6f));
			soilEnrichmentIconSpacer.bounds = new Rectangle(0, 0, (int)(soilEnrichmentIconSpacer.bounds.Width * 0.6f), (int)(soilEnrichmentIconSpacer.bounds.Height * 0.6f));
			MainUI.tooltips.Register(soilEnrichmentButton, "Soil Enrichment", "Activate this service to enrich the soil on the planet, expanding fertile land areas to boost farm output.");

			oilDrillingButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			oilDrillingButton.parent = modulePanelMask;
			oilDrillingIconSpacer = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			oilDrillingIconSpacer.parent = modulePanelMask;
			oilDrillingButton.bounds = new Rectangle(0, 0, (int)(oilDrillingButton.bounds.Width * 1.2f), (int)(oilDrillingButton.bounds.Height * 0.6f));
			oilDrillingIconSpacer.bounds = new Rectangle(0, 0, (int)(oilDrillingIconSpacer.bounds.Width * 0.6f), (int)(oilDrillingIconSpacer.bounds.Height * 0.6f));
			MainUI.tooltips.Register(oilDrillingButton, "Oil Drilling", "Activate this service to drill for oil, revealing additional fossil fuel deposits near any existing deposits. Overuse of fossil fuels can alter a planet's climate, leaving it vulnerable to ecological disasters in the future.");

			metalDrillingButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			metalDrillingButton.parent = modulePanelMask;
			metalDrillingIconSpacer = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			metalDrillingIconSpacer.parent = modulePanelMask;
			metalDrillingButton.bounds = new Rectangle(0, 0, (int)(metalDrillingButton.bounds.Width * 1.2f), (int)(metalDrillingButton.bounds.Height * 0.6f));
			metalDrillingIconSpacer.bounds = new Rectangle(0, 0, (int)(metalDrillingIconSpacer.bounds.Width * 0.6f), (int)(metalDrillingIconSpacer.bounds.Height * 0.6f));
			MainUI.tooltips.Register(metalDrillingButton, "Seismic Excavation", "Activate this service to use explosives to crack the crust of a Barren planet, revealing new ore deposits and additional geothermal vents. Planets cracked in this manner can become seismically unstable and may suffer seismic disasters in the future.");

			teenyTerritoryIcon = new ColouredUIElement("PlanetScreen\\Teeny Weeny Territory Icon", 0, 0);
			tinyTerritoryIcon = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			smallTerritoryIcon = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);

			forgeBuildRobotsButton = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
			forgeBuildRobotsButton.parent = modulePanelMask;
			MainUI.tooltips.Register(forgeBuildRobotsButton, "Build Robotic Citizens", "Activate this service to manually build new citizens in the planet's Forge buildings. Each activation costs metal from the planet's reserves.");

			forgeCannabalismButton = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
			forgeCannabalismButton.parent = modulePanelMask;
			MainUI.tooltips.Register(forgeCannabalismButton, "Cannabalise Citizens", "Activate this service to instantly dismantle a number of citizens in exchange for metal.");

			forgeConstructSeedShipButton = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
			forgeConstructSeedShipButton.parent = modulePanelMask;
			MainUI.tooltips.Register(forgeConstructSeedShipButton, "Construct Seed Ship", "Activate this service to instantly build a makeshift seed ship from spare robot parts and metal. The seed ship carries thousands of citizens and can colonise another planet in the same star system, but it has no Faster Than Light drive.");

			forgeVirusScanButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			forgeVirusScanButton.parent = modulePanelMask;
			MainUI.tooltips.Register(forgeVirusScanButton, "Virus Scanner", "Toggle this service to enable a continuous scan of the planet's population for errant behavioural algorithms, increasing security on the planet by +50 at a cost of 50 energy/turn.");

			forgeSpyScanButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			forgeSpyScanButton.parent = modulePanelMask;
			MainUI.tooltips.Register(forgeSpyScanButton, "Spy Scanner", "Toggle this service to enable a continuous scan of the planet for infiltrated spies, providing a +50 defensive bonus against enemy spies at a cost of 50 energy/turn.");

			forgeMoneyButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			forgeMoneyButton.parent = modulePanelMask;
			MainUI.tooltips.Register(forgeMoneyButton, "ByteCoin Mining", "Toggle this service to enable a software uplink that dedicates a portion of each citizen's runtime to mining Bytecoins, providing +1 BC per 2,000 population on the planet at a cost of 100 energy/turn.");

			forgeScienceButton = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
			forgeScienceButton.parent = modulePanelMask;
			MainUI.tooltips.Register(forgeScienceButton, "Distributed Computing", "Toggle this service to enable a software uplink that dedicates a portion of each citizen's runtime to solving scientific problems, providing +1 research point per 2,000 population on the planet at a cost of 100 energy/turn.");
			forgePowerConsumption = new ColouredUIElement("", "PlanetScreen\\Forge Power Consumption Icon", "", 0, 0);
			forgePowerConsumption .parent = modulePanelMask;
			MainUI.tooltips.Register(forgePowerConsumption , "Forge Power Usage", "Measures the additional power consumption of the planet's main forge caused by activating software patches.");

			// The window starts off-screen, with both bounds and finalBounds at inactiveBounds
			// until an animation moves it.
			bounds = inactiveBounds;
			finalBounds = inactiveBounds;
		}

		/// <summary>
		/// Reloads the race's leader list and rebuilds assignments by scanning every existing
		/// planet of every star for a leader reference equal to each leader. The work is the number
		/// of leaders times all planets, and it also runs on every frame a leader tile is hovered
		/// in DrawServicesList. A leader found on several planets ends up paired with the last one
		/// scanned.
		/// </summary>
		void OpenLeaderSelector()
		{
			leaders = Level.races[Level.myRace].planetLeaders;
			// Pre-filled with one null per leader so assignments[i] can be set by index in the
			// scan below.
			assignments = new List<Planet>();
			for (int i = 0; i < leaders.Count; i++)
				assignments.Add(null);
			for (int i = 0; i < leaders.Count; i++)
				for (int j = 0; j < Level.galaxy.stars.Count; j++)
					for (int k = 0; k < Level.galaxy.stars[j].planets.Count; k++)
						if (Level.galaxy.stars[j].planets[k].exists && Level.galaxy.stars[j].planets[k].leader != null && Level.galaxy.stars[j].planets[k].leader == leaders[i])
							assignments[i] = Level.galaxy.stars[j].planets[k];

		}

		/// <summary>
		/// Puts the leader on the shown planet, recalculates the planet's stats and rebuilds
		/// assignments so the tile shows the new placement at once. The leader is not taken off any
		/// other planet here.
		/// </summary>
		public void AssignPlanetLeader(PlanetLeader leader)
		{
			planet.leader = leader;
			planet.UpdateStats();
			OpenLeaderSelector();
		}

		/// <summary>
		/// Starts the animator from full toward an empty rectangle over the standard window
		/// animation frame count; DrawServicesList reads the resulting alpha.
		/// </summary>
		public void CloseLeaderSelector()
		{
			leaderSelectAnimator.percentageOfInitial = 1.0f;
			leaderSelectAnimator.activated = true;
			leaderSelectAnimator.AnimateTo(Rectangle.Empty, GameOptions.timerWindowAnimationFrames);
		}


		/// <summary>
		/// Walks the race's technologies in order and keeps the first building whose city flag is
		/// set, for the 3D preview on city icons. Setting the loop counters to huge values ends
		/// both loops at the first match. If no technology grants a city building, citymodel stays
		/// null and the search runs again for each city icon on every draw.
		/// </summary>
		public void FindCityModel ()
		{
			citymodel = null;
			for (int i = 0; i < Level.races[Level.myRace].technology.Count; i++)
			{
				for (int j = 0; j < Level.races[Level.myRace].technology[i].buildings.Count; j++)
				{
					// Building.Fetch turns each building entry listed by the technology into its
					// Building object.
					Building b = Building.Fetch(Level.races[Level.myRace].technology[i].buildings[j]);
					if (b.city)
					{
						citymodel = b;
						j = 999999999;
					}
				}
				if (citymodel != null)
				{
					i = 999999;
				}
			}
		}
		
		
		//GUI game functions
		public void Activate(Planet planetToActivate)
		{
			// Always true, so every activation rebuilds the icon lists and the scrollbars before
			// the trade route view is set up.
			bool refresh = true;
			planet = planetToActivate;
			if (refresh)
			{
				BuildBuildingList();
				scrollbarStats.BuildScrollbar(refresh, Scrollbar.ScrollbarType.NoChange);
				scrollbarBuilding.BuildScrollbar(refresh, Scrollbar.ScrollbarType.NoChange);
				scrollbarServices.BuildScrollbar(refresh, Scrollbar.ScrollbarType.NoChange);
			}
			// Positions the embedded trade route view at the window's left edge and the panel's
			// top; DrawServicesList later draws it below the leader block.
			tradeRouteWindow.Activate(planet.parentStar.starNumber, planet.planetNumber, planet.owner,bounds.X, modulePanelMask.bounds.Y, false, false, false, true);
			// Resets the leader selector's fade so a newly opened planet does not inherit the
			// previous planet's animation state.
			leaderSelectAlpha = 0.0f;
			leaderSelectAnimator.percentageOfInitial = 0.0f;
			leaderSelectAnimator.animating = false;
			leaderSelectAnimator.activated = false;
			leaderSelectAnimator.alpha = 0.0f;

			// Fills leaders and assignments before the first Services draw indexes them.
			OpenLeaderSelector();
			activated = true;
		}

		/// <summary>
		/// Rebuilds the icons, the scrollbars and the trade route view only when the planet exists
		/// and has at least one city; the leader selector fade is reset in every case. It passes
		/// false to BuildScrollbar where Activate passes true.
		/// </summary>
		public void Refresh()
		{
			if (planet != null && planet.colonies.Count > 0)
			{
				BuildBuildingList();
				scrollbarStats.BuildScrollbar(false, Scrollbar.ScrollbarType.NoChange);
				scrollbarBuilding.BuildScrollbar(false, Scrollbar.ScrollbarType.NoChange);
				scrollbarServices.BuildScrollbar(false, Scrollbar.ScrollbarType.NoChange);
				tradeRouteWindow.Activate(planet.parentStar.starNumber, planet.planetNumber, planet.owner, bounds.X, modulePanelMask.bounds.Y, false, false, false, true);
			}
			leaderSelectAlpha = 0.0f;
			leaderSelectAnimator.percentageOfInitial = 0.0f;
			leaderSelectAnimator.animating = false;
			leaderSelectAnimator.activated = false;
			leaderSelectAnimator.alpha = 0.0f;
		}

		/// <summary>
		/// Recreates every icon list from the player's race data: technologies give territory and
		/// satellite icons, structure ship designs give starbase icons, road types give road icons,
		/// then fixed stat icons, one icon per blueprint, and one city shortcut and one blueprint
		/// button per city slot. Old tooltips of a list are deregistered before that list is
		/// replaced. Each new icon is parented to modulePanelMask and carries its source object in
		/// tag.
		/// </summary>
		public void BuildBuildingList()
		{
			// Nothing is built for an unowned or enemy planet, so the lists keep whatever an
			// earlier call left in them.
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			if (territoryIcon != null)
			{
				foreach (ColouredUIElement ele in territoryIcon)
				{
					MainUI.tooltips.DeRegister(ele);
				}
			}
			territoryIcon = new List<ColouredUIElement>(); // a list of buttons to change the infrastructure of the item
			orbitalIcon = new List<ColouredUIElement> (); // a list of buttons to change the orbital satellites in orbit of the planet
			stationIcon = new List<ColouredUIElement> (); // a list of buttons to change the starbase in orbit of the planet
			// TECHNOLOGY BASED INFRASTRUCTURE
			for (int i = 0; i < Level.races[Level.myRace].technology.Count; i++)
			{
				// Only technologies that grant infrastructure add icons, and each one that passes
				// is stamped with the player as its owner.
				if (Level.races[Level.myRace].technology[i].infrastructure != null)
				{
					Infrastructure infra = Level.races[Level.myRace].technology[i].infrastructure;
					infra.owner = Level.myRace;
					// Skips entries with no building, buildings marked unplaceable, and any the
					// council bans for the planet's owner.
					if (infra.building != null && !infra.building.unplaceable && !(Level.council.InfrastructureBanned(infra,planet.owner)))
					{
						ColouredUIElement element = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
						element.tag = infra;
						element.parent = modulePanelMask;
						MainUI.tooltips.Register(element, infra, TooltipWindow.TooltipType.PlanetTooltipInfrastructure);
						// Buildings with an orbital name become satellite icons only when their
						// orbital type is Satellite and are otherwise left out; buildings without
						// an orbital name become territory icons.
						if (infra.building.orbitalName != null)
						{
							if (infra.building.orbitalType == Building.OrbitalType.Satellite)
								orbitalIcon.Add(element);
							else if (infra.building.orbitalType == Building.OrbitalType.Shipyard)
							{
								// do nothing - don't show starbases that need the Shipyard tech in the research menu
							}
						}
						else
							territoryIcon.Add(element);
					}
				}
			}

			// SHIP DESIGN BASED INFRASTRUCTURE - must have shipyard tech to build
			if (Level.races[Level.myRace].enableShipyard)
			{
				// Each ship design whose first hull has the Structure class, other than an orbital
				// cannon, is turned into starbase infrastructure; the check reads hulls[0], so
				// every design needs at least one hull.
				for (int i = 0; i < Level.races[Level.myRace].shipDesigns.Count; i++)
				{
					if (Level.races[Level.myRace].shipDesigns[i].shipDesign.hulls[0].shipClass == Ship.ShipClass.Structure && !Level.races[Level.myRace].shipDesigns[i].isOrbitalCannon)
					{
						Infrastructure infra = Infrastructure.GenerateStarbaseFromShip(Level.races[Level.myRace].shipDesigns[i]);
						infra.owner = Level.myRace;
						if (infra.building != null && !infra.building.unplaceable && !(Level.council.InfrastructureBanned(infra, planet.owner)))
						{
							ColouredUIElement element = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
							element.tag = infra;
							element.parent = modulePanelMask;
							MainUI.tooltips.Register(element, infra, TooltipWindow.TooltipType.PlanetTooltipInfrastructure);
							stationIcon.Add(element);
						}
					}
				}
			}

			// buildable roads
			if (roadIcon != null)
			{
				foreach (ColouredUIElement ele in roadIcon)
				{
					MainUI.tooltips.DeRegister(ele);
				}
			}
			// One icon per road type the race has; its tooltip text comes from the static name and
			// description tables keyed by road type.
			roadIcon = new List<ColouredUIElement>();
			for (int i = 0; i < Level.races[Level.myRace].roadTypes.Count; i++)
			{
				Road road = Level.races[Level.myRace].roadTypes[i];
				ColouredUIElement element = new ColouredUIElement("PlanetScreen\\Tiny Territory Icon", 0, 0);
				element.tag = road;
				element.parent = modulePanelMask;

				MainUI.tooltips.Register(element, Road.names[road.type], Road.description[road.type] + " \n <Click to build this Road>");
				roadIcon.Add(element);

			}

			// stat icons (such as planet leader, or homeworld)
			if (statEconomyIcon != null)
			{
				foreach (ColouredUIElement ele in statEconomyIcon)
				{
					MainUI.tooltips.DeRegister(ele);
				}
			}
			// Economy stats are added in display order: Homeworld first when shown, then ByteCoin
			// mining for robotic races or citizen tax and industrial tax for the rest, then black
			// market, upkeep, export costs and net income.
			statEconomyIcon = new List<ColouredUIElement>();
			// The homeworld bonus is listed only while the planet's current owner is also its
			// original owner, so a captured homeworld shows no such icon.
			if (planet.Homeworld && planet.owner == planet.originalOwner)
			{
				statEconomyIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\homeworld", "", 0, 0));
				statEconomyIcon[statEconomyIcon.Count - 1].mouseoverOnActivated = true;
				statEconomyIcon[statEconomyIcon.Count - 1].parent = modulePanelMask;
				statEconomyIcon[statEconomyIcon.Count - 1].tag = StatType.Homeworld;
				MainUI.tooltips.Register(statEconomyIcon[statEconomyIcon.Count - 1], "Homeworld Bonus", "As long as you have control of your race's homeworld, it gets a bonus to ByteCoin generation.", true);
			}
			if (Level.races[Level.myRace].archetype == Race.Archetype.Robotic)
			{
				statEconomyIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\bytecoin", "", 0, 0));
				statEconomyIcon[statEconomyIcon.Count - 1].mouseoverOnActivated = true;
				statEconomyIcon[statEconomyIcon.Count - 1].parent = modulePanelMask;
				statEconomyIcon[statEconomyIcon.Count - 1].tag = StatType.BytecoinMining;
				MainUI.tooltips.Register(statEconomyIcon[statEconomyIcon.Count - 1], "Bytecoin Mining", "This is the total income from ByteCoin mining infrastructure and any distributed ByteCoin mining activities on the planet.", true);
			}
			else
			{
				statEconomyIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\citizentax", "", 0, 0));
				statEconomyIcon[statEconomyIcon.Count - 1].mouseoverOnActivated = true;
				statEconomyIcon[statEconomyIcon.Count - 1].parent = modulePanelMask;
				statEconomyIcon[statEconomyIcon.Count - 1].tag = StatType.CitizenTax;
				MainUI.tooltips.Register(statEconomyIcon[statEconomyIcon.Count - 1], "Citizen Tax", "How much tax your population is producing. It depends on your citizen tax rate and how many citizens the planet has.", true);
				statEconomyIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\industrytax", "", 0, 0));
				statEconomyIcon[statEconomyIcon.Count - 1].mouseoverOnActivated = true;
				statEconomyIcon[statEconomyIcon.Count - 1].parent = modulePanelMask;
				statEconomyIcon[statEconomyIcon.Count - 1].tag = StatType.IndustrialTax;
				MainUI.tooltips.Register(statEconomyIcon[statEconomyIcon.Count - 1], "Industrial Tax", "How much tax is being generated by sale of your industrial output on the open market.", true);
			}
			statEconomyIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\blackmarket", "", 0, 0));
			statEconomyIcon[statEconomyIcon.Count - 1].mouseoverOnActivated = true;
			statEconomyIcon[statEconomyIcon.Count - 1].parent = modulePanelMask;
			statEconomyIcon[statEconomyIcon.Count - 1].tag = StatType.BlackMarket;
			MainUI.tooltips.Register(statEconomyIcon[statEconomyIcon.Count - 1], "Black Market", "How much money is being generated through sale of excess resources on the black market Market buildings.", true);

			statEconomyIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\maintenanceyellow", "", 0, 0));
			statEconomyIcon[statEconomyIcon.Count - 1].mouseoverOnActivated = true;
			statEconomyIcon[statEconomyIcon.Count - 1].parent = modulePanelMask;
			statEconomyIcon[statEconomyIcon.Count - 1].tag = StatType.UpkeepCosts;
			MainUI.tooltips.Register(statEconomyIcon[statEconomyIcon.Count - 1], "Upkeep Costs", "How much money it currently costs to maintain the city and its connected infrastructure each turn.", true);


			statEconomyIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\exportcostsyellow", "", 0, 0));
			statEconomyIcon[statEconomyIcon.Count - 1].mouseoverOnActivated = true;
			statEconomyIcon[statEconomyIcon.Count - 1].parent = modulePanelMask;
			statEconomyIcon[statEconomyIcon.Count - 1].tag = StatType.ExportCosts;
			MainUI.tooltips.Register(statEconomyIcon[statEconomyIcon.Count - 1], "Export Costs", "How much money it costs to run any trade routes sent from this planet to another.", true);

			statEconomyIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\netincome", "", 0, 0));
			statEconomyIcon[statEconomyIcon.Count - 1].mouseoverOnActivated = true;
			statEconomyIcon[statEconomyIcon.Count - 1].parent = modulePanelMask;
			statEconomyIcon[statEconomyIcon.Count - 1].tag = StatType.NetIncome;
			MainUI.tooltips.Register(statEconomyIcon[statEconomyIcon.Count - 1], "Net Income", "The net income on this planet, accounting for all costs and all forms of tax and wealth generation.", true);

			// General stats are always the same seven, in this order: research, civil unrest, spy
			// defense, ground combat, morale, security, health.
			if (statGeneralIcon != null)
			{
				foreach (ColouredUIElement ele in statGeneralIcon)
				{
					MainUI.tooltips.DeRegister(ele);
				}
			}
			statGeneralIcon = new List<ColouredUIElement>();
			statGeneralIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\research", "", 0, 0));
			statGeneralIcon[statGeneralIcon.Count - 1].mouseoverOnActivated = true;
			statGeneralIcon[statGeneralIcon.Count - 1].parent = modulePanelMask;
			statGeneralIcon[statGeneralIcon.Count - 1].tag = StatType.Research;
			MainUI.tooltips.Register(statGeneralIcon[statGeneralIcon.Count - 1], "Research", "The total number of research points this planet generates each turn from Research Labs and other technologies.", true);
			statGeneralIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\civilunrest", "", 0, 0));
			statGeneralIcon[statGeneralIcon.Count - 1].mouseoverOnActivated = true;
			statGeneralIcon[statGeneralIcon.Count - 1].parent = modulePanelMask;
			statGeneralIcon[statGeneralIcon.Count - 1].tag = StatType.CivilUnrest;
			MainUI.tooltips.Register(statGeneralIcon[statGeneralIcon.Count - 1], "Civil Unrest", "The level of Civil Unrest on the planet, which increases every time the planet suffers a security breach and leads to escalating violence.", true);
			statGeneralIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\spydefense", "", 0, 0));
			statGeneralIcon[statGeneralIcon.Count - 1].mouseoverOnActivated = true;
			statGeneralIcon[statGeneralIcon.Count - 1].parent = modulePanelMask;
			statGeneralIcon[statGeneralIcon.Count - 1].tag = StatType.SpyDefense;
			MainUI.tooltips.Register(statGeneralIcon[statGeneralIcon.Count - 1], "Spy Defense", "The defensive bonus of the planet against enemy spies. Higher spy defense will increase the chance of catching enemy spies.", true);
			statGeneralIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\groundcombat", "", 0, 0));
			statGeneralIcon[statGeneralIcon.Count - 1].mouseoverOnActivated = true;
			statGeneralIcon[statGeneralIcon.Count - 1].parent = modulePanelMask;
			statGeneralIcon[statGeneralIcon.Count - 1].tag = StatType.GroundCombat;
			MainUI.tooltips.Register(statGeneralIcon[statGeneralIcon.Count - 1], "Ground Combat", "The base defensive bonus of the planet against enemy ground troops, before adding bonuses from Military Barracks in cities.", true);
			statGeneralIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\morale", "", 0, 0));
			statGeneralIcon[statGeneralIcon.Count - 1].mouseoverOnActivated = true;
			statGeneralIcon[statGeneralIcon.Count - 1].parent = modulePanelMask;
			statGeneralIcon[statGeneralIcon.Count - 1].tag = StatType.Morale;
			MainUI.tooltips.Register(statGeneralIcon[statGeneralIcon.Count - 1], "Morale Bonus", "The morale bonus on the planet, accounting for infrastructure, permanent bonuses, and other technologies.", true);
			statGeneralIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\security", "", 0, 0));
			statGeneralIcon[statGeneralIcon.Count - 1].mouseoverOnActivated = true;
			statGeneralIcon[statGeneralIcon.Count - 1].parent = modulePanelMask;
			statGeneralIcon[statGeneralIcon.Count - 1].tag = StatType.Security;
			MainUI.tooltips.Register(statGeneralIcon[statGeneralIcon.Count - 1], "Security Bonus", "The security bonus on the planet, accounting for infrastructure, permanent bonuses, and other technologies.", true);
			statGeneralIcon.Add(new ColouredUIElement("", "PlanetScreen\\PlanetStatIcons\\health", "", 0, 0));
			statGeneralIcon[statGeneralIcon.Count - 1].mouseoverOnActivated = true;
			statGeneralIcon[statGeneralIcon.Count - 1].parent = modulePanelMask;
			statGeneralIcon[statGeneralIcon.Count - 1].tag = StatType.Health;
			MainUI.tooltips.Register(statGeneralIcon[statGeneralIcon.Count - 1], "Health Bonus", "The health bonus on the planet, accounting for infrastructure, permanent bonuses, and other technologies.", true);

			if (cityIcon != null)
			{
				foreach (ColouredUIElement ele in cityIcon)
				{
					MainUI.tooltips.DeRegister(ele);
				}
			}
			// One icon per blueprint the race owns; its tag is the ColonyBlueprint that
			// HandleInfrastructureTab hands to the city being placed.
			cityIcon = new List<ColouredUIElement>(); // a list of buttons to change the city blueprint of the planet
			for (int i = 0; i < Level.races[Level.myRace].blueprintList.Count; i++)
			{
				ColouredUIElement element = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
				element.tag = Level.races[Level.myRace].blueprintList[i];
				element.parent = modulePanelMask;
				cityIcon.Add(element);
				MainUI.tooltips.Register(element, Level.races[Level.myRace].blueprintList[i], TooltipWindow.TooltipType.PlanetTooltipBlueprint);
			}
            // shortcuts to see and manage individual cities (and change their blueprint)
            if (cityShortcutIcon != null)
            {
                foreach (ColouredUIElement ele in cityShortcutIcon)
                {
                    MainUI.tooltips.DeRegister(ele);
                }
            }
			cityShortcutIcon = new List<ColouredUIElement>();
			// Slots run up to planet.maxColonies so empty slots can be drawn as No City; a tag and
			// tooltip are attached only where colonies[i] exists.
			for (int i = 0; i < planet.maxColonies; i++)
			{
				ColouredUIElement element = new ColouredUIElement("PlanetScreen\\Small Territory Icon", 0, 0);
				element.parent = modulePanelMask;
				cityShortcutIcon.Add(element);
				if (planet.colonies.Count > i)
				{
					element.tag = planet.colonies[i];
					MainUI.tooltips.Register(element, planet.colonies[i], TooltipWindow.TooltipType.PlanetTooltipCity);
				}
			}

			//shortcuts to adjust blueprint
			if (cityShortcutBlueprintIcon != null)
			{
				foreach (ColouredUIElement ele in cityShortcutBlueprintIcon)
				{
					MainUI.tooltips.DeRegister(ele);
				}
			}
			cityShortcutBlueprintIcon = new List<ColouredUIElement>();
			for (int i = 0; i < planet.maxColonies; i++)
			{
				ColouredUIElement element = new ColouredUIElement("RadialMenus\\Blueprint Button", 0, 0);
				element.parent = modulePanelMask;
				// The blueprint button is shrunk to half the Blueprint Button image size so it
				// fits in the corner of a city shortcut.
				element.bounds = new Rectangle(0, 0, element.bounds.Width / 2, element.bounds.Height / 2);
				element.originalBounds = new Rectangle(0, 0, element.bounds.Width / 2, element.bounds.Height / 2);
				element.finalBounds = new Rectangle(0, 0, element.bounds.Width / 2, element.bounds.Height / 2);
				cityShortcutBlueprintIcon.Add(element);
				// The tag holds the colony's blueprint, which may be null, and the tooltip wording
				// switches between Change and Set accordingly.
				if (planet.colonies.Count > i)
				{
					element.tag = planet.colonies[i].blueprint;
					if (planet.colonies[i].blueprint != null)
					{
						MainUI.tooltips.Register(element, "Change Blueprint", "Change this city to a different blueprint design.");
					}
					else
					{
						MainUI.tooltips.Register(element, "Set Blueprint", "Assign a blueprint for this city to follow");
					}
				}
			}
		}

		//GUI per frame
        public int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif, int scrolldif)
        {
			// Returns 0 without handling anything while the planet is missing or not the player's,
			// and while the colony window or the infrastructure stat window is mid-transition, so
			// clicks cannot reach a panel that is fading.
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return 0;
			if (PlanetScreen.instance.colonyWindow.transition > 0.0f)
				return 0;
			if (PlanetScreen.instance.infrastructureStatWindow.transition > 0.0f)
				return 0;

			// The three tab clicks are mutually exclusive: each sets its own tab active, clears
			// the other two and closes any open resource graph. With tutorials queued, the newly
			// opened tab scrolls back to its top.
			if (statsTab.Contains(x, y) && click)
			{
				statsTab.activated = true;
				infrastructureTab.activated = false;
				servicesTab.activated = false;
				PlanetScreen.instance.resourceWindow.CloseGraph();
				if (TutorialPopup.tutorials.Count > 0)
				{
					scrollbarStats.moduleListScrollOffset = 0;
				}
			}
			if (infrastructureTab.Contains(x, y) && click)
			{
				statsTab.activated = false;
				infrastructureTab.activated = true;
				servicesTab.activated = false;
				PlanetScreen.instance.resourceWindow.CloseGraph();
				if (TutorialPopup.tutorials.Count > 0)
				{
					scrollbarBuilding.moduleListScrollOffset = 0;
				}
			}
			// A grayed-out Services tab cannot be opened.
			if (servicesTab.Contains(x, y) && click && !servicesTab.grayedOut)
			{
				statsTab.activated = false;
				infrastructureTab.activated = false;
				servicesTab.activated = true;
				PlanetScreen.instance.resourceWindow.CloseGraph();
				if (TutorialPopup.tutorials.Count > 0)
				{
					scrollbarServices.moduleListScrollOffset = 0;
				}
			}

			// Tab switching above still works while a resource graph is open, but nothing inside
			// the panel reacts until the graph closes.
			if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
				return 0;


            // Tab flags are exclusive, so only the handler of the active tab does work on a given
            // call.
            if (infrastructureTab.activated)
            {
                HandleInfrastructureTab(click, x, y);
            }
			if (statsTab.activated)
            {
                HandleStatsTab(click, x, y);
            }
            if (servicesTab.activated)
            {
                // The trade route view takes input before the forge, scout and service buttons of
                // the Services tab.
                tradeRouteWindow.HandleInput();
                HandleServicesTab(click, x, y);
            }


			// Any press inside the window marks the input as used by a menu, which later checks of
			// Shared.interactedWithMenu see.
			if (bounds.Contains (x, y))
			{
				if (click || leftmousedown || rightclick || rightmousedown)
				{
					Shared.interactedWithMenu = true;
				}
			}
			// The method's return value comes from the base Window handler, after all the tab work
			// above.
			return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
        }

		/// <summary>
		/// Handles clicks on the city shortcuts of the Stats tab, and returns when the input has
		/// already been marked as used or the cursor is outside the panel. A click on a city's
		/// small blueprint button zooms to that city with the colony window on its blueprint tab; a
		/// click on the city tile zooms with the building list tab open. Both close any resource
		/// graph and are ignored while the screen is already zooming.
		/// </summary>
		void HandleStatsTab (bool click, int x, int y)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			if (Shared.interactedWithMenu)
				return;
			if (!modulePanelMask.Contains(x,y))
				return;
			
			// Blueprint buttons are tested before the city tiles they sit on.
			for (int i = 0; i < cityShortcutBlueprintIcon.Count; i++)
				if (cityShortcutBlueprintIcon[i].Contains(x, y) && click && !PlanetScreen.instance.zooming)
				{
					Shared.interactedWithMenu = true;
					PlanetScreen.instance.ZoomToColony(planet.colonies[i]);
					PlanetScreen.instance.colonyWindow.cityStatsTab.activated = false;
					PlanetScreen.instance.colonyWindow.buildingListTab.activated = false;
					PlanetScreen.instance.colonyWindow.blueprintTab.activated = true;
					PlanetScreen.instance.resourceWindow.CloseGraph();
				}

			// City tiles only respond when the slot index is below the colony count, so empty
			// slots ignore clicks.
			for (int i = 0; i < cityShortcutIcon.Count; i++)
			{
				if (cityShortcutIcon[i].Contains(x, y) && click && !PlanetScreen.instance.zooming && planet.colonies.Count > i)
				{
					Shared.interactedWithMenu = true;
					PlanetScreen.instance.ZoomToColony(planet.colonies[i]);
					PlanetScreen.instance.colonyWindow.cityStatsTab.activated = false;
					PlanetScreen.instance.colonyWindow.buildingListTab.activated = true;
					PlanetScreen.instance.colonyWindow.blueprintTab.activated = false;
					PlanetScreen.instance.resourceWindow.CloseGraph();
				}
			}
		}

		/// <summary>
		/// Applies Services-tab clicks: scout selection, the robotic forge's construction buttons
		/// and patch toggles, and the paid soil, oil and seismic services. The forge buttons use
		/// the grey state DrawServicesList set on the last draw, while the three paid services
		/// recompute their own grey state here. Each successful action marks the input as used and
		/// clears the scout selection.
		/// </summary>
		void HandleServicesTab (bool click, int x, int y)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			if (!modulePanelMask.Contains(x, y))
				return;


			bool isClimate;

			// True for Arid, Desert, Gaia, Ice, Ocean, Swamp, Terran and Tundra planets; every
			// other type, such as Barren, gives false and disables the soil and oil actions below.
			isClimate = !(planet.environmentType != Planet.EnvironmentType.Arid && planet.environmentType != Planet.EnvironmentType.Desert && planet.environmentType != Planet.EnvironmentType.Gaia && planet.environmentType != Planet.EnvironmentType.Ice && planet.environmentType != Planet.EnvironmentType.Ocean && planet.environmentType != Planet.EnvironmentType.Swamp && planet.environmentType != Planet.EnvironmentType.Terran) || (planet.environmentType == Planet.EnvironmentType.Tundra);

			// Clicking the scout under the cursor toggles it: the selected index goes back to -1,
			// any other index becomes selected. Greyed scouts cannot be picked, and a selection is
			// dropped as soon as the shared scout icon turns grey.
			if (!scoutIcon.grayedOut && mouseoverScout >= 0 && click)
			{
				if (mouseoverScout == selectedScout)
				{
					selectedScout = -1;
				}
				else
				{
					selectedScout = mouseoverScout;
				}
				Shared.interactedWithMenu = true;
			}
			if (scoutIcon.grayedOut && selectedScout >= 0)
			{
				selectedScout = -1;
			}

			if (renameButton.Contains(x, y) && click)
			{
			}
			// Forge actions are handled only when the player's race is robotic; the amounts and
			// costs are read from the planet's original owner.
			if (Level.races [Level.myRace].archetype == Race.Archetype.Robotic)
			{
				if (!forgeBuildRobotsButton.grayedOut && forgeBuildRobotsButton.Contains(x, y) && click)
				{
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					// Building adds howmanyRobotsToBuild citizens and takes metalCostOfRobots
					// metal; DrawServicesList greys the button when metal is short or population
					// storage is full.
					planet.populationStored += Level.races[planet.originalOwner].howmanyRobotsToBuild;
					planet.metalStored -= Level.races[planet.originalOwner].metalCostOfRobots;
					planet.UpdateStats();
					Sound.Play("build robots");
				}

				if (!forgeCannabalismButton.grayedOut && forgeCannabalismButton.Contains(x, y) && click)
				{
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					// Deconstructing removes the same number of citizens and refunds half the
					// metal cost with integer division, so a cost of 75 returns 37.
					planet.populationStored -= Level.races[planet.originalOwner].howmanyRobotsToBuild;
					planet.metalStored += Level.races[planet.originalOwner].metalCostOfRobots / 2;
					planet.UpdateStats();
					Sound.Play("cannabalise robots");
				}

				if (!forgeConstructSeedShipButton.grayedOut && forgeConstructSeedShipButton.Contains(x, y) && click)
				{
					Shared.interactedWithMenu = true;
					selectedScout = -1;

					// Population and metal are taken before the design search; the ship itself is
					// only built when a matching design exists.
					planet.populationStored -= Level.races[planet.originalOwner].seedshipPopulationCost;
					planet.metalStored -= Level.races[planet.originalOwner].seedshipMetalCost;
					Ship seedShipDesign = null;
					// The loop does not stop at a match, so if several designs qualify the last
					// one is used.
					for (int i = 0; i < Level.races[planet.originalOwner].shipDesigns.Count; i++)
					{
						if (Level.races[planet.originalOwner].shipDesigns[i].IsColonyShip() && !Level.races[planet.originalOwner].shipDesigns[i].IsEditable()) // the seed ship is the only non editable colony ship design
						{
							seedShipDesign = Level.races[planet.originalOwner].shipDesigns[i];
						}
					}
					if (seedShipDesign != null)
					{
						// The ship is a clone of the design, renamed Seed Ship and given an FTL
						// speed cap of 0.
						Ship ship = seedShipDesign.Clone();
						ship.name = "Seed Ship";
						ship.shipDesign.shipName = "Seed Ship";
						ship.ftlSpeedCap = 0;
						List<Ship> seedshipbuild = new List<Ship>();
						seedshipbuild.Add(ship);
						// A new fleet at the planet's star holds the single ship; its destination
						// is set to that same star and it is advanced one turn straight away.
						Fleet fleet = new Fleet(planet.originalOwner, planet.parentStar.starNumber, seedshipbuild);
						Level.fleets.Add(fleet);
						fleet.SetDestination(planet.parentStar.starNumber);
						fleet.AdvanceOneTurn();
					}
					Sound.Play("seed ship launch");
					planet.UpdateStats();
				}
				else if (forgeConstructSeedShipButton.grayedOut && forgeConstructSeedShipButton.Contains(x, y) && click)
				{
					Sound.Play("error");
				}

				// The four patches are mutually exclusive: turning one on clears the other three
				// and growth, refreshing money per turn or research points when mining or
				// computing is switched off. The grey check is skipped when the patch is already
				// active, so an active patch can always be switched off, even after energy drops
				// below its cost.
				if ((!forgeVirusScanButton.grayedOut || planet.forgeSecurityScanActive) && forgeVirusScanButton.Contains(x, y) && click)
				{
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					planet.forgeGrowthActive = false;
					if (planet.forgeMoneyActive)
					{
						planet.forgeMoneyActive = false;
						Level.RefreshMoneyPerTurn();
					}
					if (planet.forgeScienceActive)
					{
						planet.forgeScienceActive = false;
						Level.races[planet.originalOwner].CalculateResearchPoints();
						Level.races[planet.owner].CalculateResearchPoints();
					}
					planet.forgeSpyScanActive = false;
					// Flips the virus scan after the others were cleared, so a second click turns
					// it off again.
					planet.forgeSecurityScanActive = !planet.forgeSecurityScanActive;
					planet.UpdateStats();
				}
				else if (forgeVirusScanButton.grayedOut && !planet.forgeSecurityScanActive && forgeVirusScanButton.Contains(x, y) && click)
				{
					Sound.Play("error");
				}
				if ((!forgeSpyScanButton.grayedOut || planet.forgeSpyScanActive) && forgeSpyScanButton.Contains(x, y) && click)
				{
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					planet.forgeGrowthActive = false;
					if (planet.forgeMoneyActive)
					{
						planet.forgeMoneyActive = false;
						Level.RefreshMoneyPerTurn();
					}
					if (planet.forgeScienceActive)
					{
						planet.forgeScienceActive = false;
						Level.races[planet.originalOwner].CalculateResearchPoints();
						Level.races[planet.owner].CalculateResearchPoints();
					}
					planet.forgeSpyScanActive = !planet.forgeSpyScanActive;
					planet.forgeSecurityScanActive = false;
					planet.UpdateStats();
				}
				else if (forgeSpyScanButton.grayedOut && !planet.forgeSpyScanActive && forgeSpyScanButton.Contains(x, y) && click)
				{
					Sound.Play("error");
				}
				if ((!forgeScienceButton.grayedOut || planet.forgeScienceActive) && forgeScienceButton.Contains(x, y) && click)
				{
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					planet.forgeGrowthActive = false;
					if (planet.forgeMoneyActive)
					{
						planet.forgeMoneyActive = false;
						Level.RefreshMoneyPerTurn();
					}
					// Research points are recalculated for both the original owner and the current
					// owner after the flip, whether the patch turned on or off.
					planet.forgeScienceActive = !planet.forgeScienceActive;
					Level.races[planet.originalOwner].CalculateResearchPoints();
					Level.races[planet.owner].CalculateResearchPoints();
					planet.forgeSpyScanActive = false;
					planet.forgeSecurityScanActive = false;
					planet.UpdateStats();
				}
				else if (forgeScienceButton.grayedOut && !planet.forgeScienceActive && forgeScienceButton.Contains(x, y) && click)
				{
					Sound.Play("error");
				}
				if ((!forgeMoneyButton.grayedOut || planet.forgeMoneyActive) && forgeMoneyButton.Contains(x, y) && click)
				{
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					planet.forgeGrowthActive = false;
					// Money per turn is refreshed right after the flip so the new mining income,
					// or its removal, shows at once.
					planet.forgeMoneyActive = !planet.forgeMoneyActive;
					Level.RefreshMoneyPerTurn();
					if (planet.forgeScienceActive)
					{
						planet.forgeScienceActive = false;
						Level.races[planet.originalOwner].CalculateResearchPoints();
						Level.races[planet.owner].CalculateResearchPoints();
					}
					planet.forgeSpyScanActive = false;
					planet.forgeSecurityScanActive = false;
					planet.UpdateStats();
				}
				else if (forgeMoneyButton.grayedOut && !planet.forgeMoneyActive && forgeMoneyButton.Contains(x, y) && click)
				{
					Sound.Play("error");
				}
			}

			// Soil enrichment costs 2000 money, matching the 2000 BC label drawn in
			// DrawServicesList. The grey state is recomputed here from the race's money and the
			// six-point cap on foodRoll rather than taken from the last draw, so a click is
			// refused if either fails at that moment.
			if (Level.races[Level.myRace].enableSoilEnrichment && isClimate)
			{
				int ecost = 2000;
				soilEnrichmentButton.grayedOut = false;
				if (Level.races[Level.myRace].spaceMoney < ecost)
				{
					soilEnrichmentButton.grayedOut = true;
				}
				if (planet.foodRoll >= 6)
				{
					soilEnrichmentButton.grayedOut = true;
				}

				if (!soilEnrichmentButton.grayedOut && soilEnrichmentButton.Contains(x, y) && click)
				{
					planet.ExecuteEnrichSoil(false);
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					// Money is deducted after the planet action has run.
					Level.races[Level.myRace].spaceMoney -= ecost;
				}
			}
			if (Level.races[Level.myRace].enableOilDrilling && isClimate)
			{
				// Oil drilling uses the count of the planet's Coal deposits as its progress; six
				// or more caps it, matching the six slots drawn.
				int count = 0;
				for (int i = 0; i < planet.deposits.Count; i++)
				{
					if (planet.deposits[i].type == Deposit.DepositType.Coal)
					{
						count++;
					}
				}
				int ecost = 2000;
				oilDrillingButton.grayedOut = false;
				if (Level.races[Level.myRace].spaceMoney < ecost)
				{
					oilDrillingButton.grayedOut = true;
				}
				if (count >= 6)
				{
					oilDrillingButton.grayedOut = true;
				}

				if (!oilDrillingButton.grayedOut && oilDrillingButton.Contains(x, y) && click)
				{
					planet.ExecuteDrillForOil(false);
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					Level.races[Level.myRace].spaceMoney -= ecost;
				}
			}
			// Seismic excavation works only on Barren planets and caps at a mineralRoll of six.
			if (Level.races[Level.myRace].enableSeismicExcavation && planet.environmentType == Planet.EnvironmentType.Barren)
			{
				int ecost = 2000;
				metalDrillingButton.grayedOut = false;
				if (Level.races[Level.myRace].spaceMoney < ecost)
				{
					metalDrillingButton.grayedOut = true;
				}
				if (planet.mineralRoll >= 6)
				{
					metalDrillingButton.grayedOut = true;
				}

				if (!metalDrillingButton.grayedOut && metalDrillingButton.Contains(x, y) && click)
				{
					planet.ExecuteSeismicExcavation(false);
					Shared.interactedWithMenu = true;
					selectedScout = -1;
					Level.races[Level.myRace].spaceMoney -= ecost;
				}
			}
		}

		/// <summary>
		/// Updates the affordability grey state of territory and road icons on every call, even
		/// with the cursor outside the panel, then handles a click on any Build-tab icon. Nothing
		/// on this tab takes clicks while the planet is under civilian control. Selecting an icon
		/// sets what PlanetScreen will place next and clears the other placement modes.
		/// </summary>
		void HandleInfrastructureTab(bool click, int x, int y)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			for (int i = 0; i < territoryIcon.Count; i++)
			{
				Infrastructure infra = (Infrastructure)territoryIcon[i].tag;
				// An icon is grey when planet metal or the race's money falls short of its cost; a
				// building costing 300 metal with 250 metal stored is greyed.
				territoryIcon[i].grayedOut = (planet.metalStored < infra.costMetal || Level.races[Level.myRace].spaceMoney < infra.costMoney);
				if (planet.underCivilianControl)
				{
					territoryIcon[i].grayedOut = true;
				}
			}
			for (int i = 0; i < roadIcon.Count; i++)
			{
				Road road = (Road)roadIcon[i].tag;
				roadIcon[i].grayedOut = (planet.metalStored < road.costMetal || Level.races[Level.myRace].spaceMoney < road.costMoney);
				if (planet.underCivilianControl)
				{
					roadIcon[i].grayedOut = true;
				}
			}
			if (!modulePanelMask.Contains(x,y))
				return;
			// Clicks are ignored entirely while the planet is under civilian control, matching the
			// grey state forced above.
			if (click && !planet.underCivilianControl)
			{
				if (modulePanelMask.Contains(x, y))
				{
					for (int i = 0; i < territoryIcon.Count; i++)
					{
						if (territoryIcon[i].Contains(x, y))
						{
							Infrastructure infra = (Infrastructure)territoryIcon[i].tag;
							ClickInfrastructure(territoryIcon[i], infra);
						}
					}
					// Orbital and starbase icons are only clickable when not grey; their grey
					// state comes from DrawOrbitalIcon and DrawStationIcon on the last draw.
					for (int i = 0; i < orbitalIcon.Count; i++)
					{
						if (orbitalIcon[i].Contains(x, y) && !orbitalIcon[i].grayedOut)
						{
							Infrastructure infra = (Infrastructure)orbitalIcon[i].tag;
							ClickInfrastructure(orbitalIcon[i], infra);
						}
					}
					for (int i = 0; i < stationIcon.Count; i++)
					{
						if (stationIcon[i].Contains(x, y) && !stationIcon[i].grayedOut)
						{
							Infrastructure infra = (Infrastructure)stationIcon[i].tag;
							ClickInfrastructure(stationIcon[i], infra);
						}
					}
					// Road icons take clicks only when advanced roads are enabled, which is also
					// when DrawInfrastructureList shows them. Clicking the road already being
					// placed cancels it; any other road becomes the one being placed and clears
					// infrastructure and city placement.
					if (GameOptions.planetScreenAdvancedRoadsEnabled)
					{
						for (int i = 0; i < roadIcon.Count; i++)
						{
							if (roadIcon[i].Contains(x, y) && !roadIcon[i].grayedOut)
							{
								Road road = (Road)roadIcon[i].tag;
								if (road == PlanetScreen.instance.roadBeingPlaced)
								{
									PlanetScreen.instance.roadBeingPlaced = null;
								}
								else
								{
									if (!roadIcon[i].grayedOut)
									{
										PlanetScreen.instance.roadBeingPlaced = road;
										PlanetScreen.instance.infrastructureBeingPlaced = null;
										PlanetScreen.instance.placingCity = false;
									}
									else
									{
										Sound.Play("error");
									}
								}
							}
						}
					}
					for (int i = 0; i < cityIcon.Count; i++)
					{
						if (cityIcon[i].Contains(x, y))
						{
							// While a city blueprint is being placed, a click on any city icon
							// cancels placement instead of switching to that icon's blueprint.
							if (PlanetScreen.instance.cityBeingPlacedBlueprint != null)
							{
								PlanetScreen.instance.infrastructureBeingPlaced = null;
								PlanetScreen.instance.cityBeingPlacedBlueprint = null;
							}
							else
							{
								if (!cityIcon[i].grayedOut)
								{
									// The blueprint comes from the icon's tag; the grey state
									// checked just above was set by DrawCityIcon from cost,
									// civilian control and the city cap.
									ColonyBlueprint blueprint = (ColonyBlueprint)cityIcon[i].tag;
									PlanetScreen.instance.placingCity = true;
									PlanetScreen.instance.cityBeingPlacedBlueprint = blueprint;
									PlanetScreen.instance.infrastructureBeingPlaced = null;
									PlanetScreen.instance.roadBeingPlaced = null;
								} else
								{
									Sound.Play("error");
								}
							}
						}
					}
				}
			}
		}
        /// <summary>
        /// Toggles placement of one infrastructure type: clicking the type already pending clears
        /// it, otherwise the type becomes pending. A one-per-planet building that already has an
        /// infrastructure of the same name on the planet is refused with the error sound instead.
        /// The icon's grey flag is reset and rewritten from that rule alone.
        /// </summary>
        void ClickInfrastructure(ColouredUIElement icon, Infrastructure infra)
        {
            if (infra == PlanetScreen.instance.infrastructureBeingPlaced)
            {
				PlanetScreen.instance.infrastructureBeingPlaced = null;
            }
            else
            {
                icon.grayedOut = false;
                if (infra.building.onePerPlanet)
                {
                    foreach (Infrastructure infr in planet.infrastructure)
                    {
                        if (infra.name == infr.name)
                        {
                            icon.grayedOut = true;
                        }
                    }
                }
                if (!icon.grayedOut)
                {
					PlanetScreen.instance.infrastructureBeingPlaced = infra;
					PlanetScreen.instance.roadBeingPlaced = null;
					PlanetScreen.instance.placingCity = false;
					// Buildings that take bonuses from the environment and produce food per hex
					// switch on the environment overlay while they are being placed.
					if (infra.building.bonusFromEnvironment.Count > 0 && infra.building.foodPerHex > 0)
					{
						GameOptions.PRIVATEplanetScreenShowEnvironments = true;
						PlanetScreen.instance.infraenvactivate = true; //shows environments when hovering over planet if the infrastructure is already built and doesn't follow the animation of hovering over the icon
					}
				}
                else
                {
                    Sound.Play("error");
                }
            }
        }

		/// <summary>
		/// Snaps the window to the resource window's final rectangle, animates toward that same
		/// rectangle over the standard frame count and marks the window as closing.
		/// </summary>
		public override void Close(int frames)
		{
			bounds = new Rectangle(PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height);
			AnimateTo (GameOptions.timerWindowAnimationFrames, new Rectangle (PlanetScreen.instance.resourceWindow.finalBounds.X, PlanetScreen.instance.resourceWindow.finalBounds.Y, PlanetScreen.instance.resourceWindow.finalBounds.Width, PlanetScreen.instance.resourceWindow.finalBounds.Height));
			closing = true;
		}

		public override void Animate()
		{
			base.Animate ();
		}

		//GUI drawing
		public void Draw(Color white, Color uiColour, bool justStencillableParts)
		{
			// Draws the tabs, the frame and the active tab's list for an owned planet; a call with
			// justStencillableParts draws nothing. A pending refresh is applied first, then the
			// rest runs under a lock on the planet object, with the ownership check repeated
			// inside it.
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			if (justStencillableParts)
			{
				return;
			}
			// A refresh requested through scheduleRefresh runs here, before drawing, so the lists
			// used below are already rebuilt.
			if (scheduleRefresh)
			{
				Refresh();
				scheduleRefresh = false;
			}
			// The lock keeps drawing from overlapping any other code that locks the same planet
			// object.
			lock (planet)
			{
				// Checked again inside the lock in case the planet changed owner before the lock
				// was taken.
				if (planet == null || (planet != null && planet.owner != Level.myRace))
					return;
				// showing / hiding
				float alpha = 1.0f - PlanetScreen.instance.colonyWindow.transition;
				// The list fades with whichever of the colony window, the infrastructure stat
				// window or an open resource graph is furthest into its transition, and a set
				// previous graph type forces alpha to 0.
				alpha = Math.Min(alpha, 1.0f - PlanetScreen.instance.infrastructureStatWindow.transition);
				if (PlanetScreen.instance.resourceWindow.graphActivatedType != PlanetScreenResourceWindow.ResourceTypeW.None)
					alpha = Math.Min(alpha, 1.0f - PlanetScreen.instance.resourceWindow.graphAlpha);
				if (PlanetScreen.instance.resourceWindow.graphActivatedTypePrevious != PlanetScreenResourceWindow.ResourceTypeW.None)
					alpha = 0.0f;
				// starting off with a pop up
				float alphaNoTrans = 1.0f - PlanetScreen.instance.colonyWindow.transition;
				alphaNoTrans = Math.Min(alphaNoTrans, 1.0f - PlanetScreen.instance.infrastructureStatWindow.transition);
				// While the tax window opens, both alphas scale with its progress; while it
				// closes, they scale with the remaining part, so this panel fades in step with it.
				if (MainUI.taxWindow.activated)
				{
					alpha *= MainUI.taxWindow.percentageOfInitial;
					alphaNoTrans *= MainUI.taxWindow.percentageOfInitial;
				}
				if (!MainUI.taxWindow.activated && MainUI.taxWindow.animating)
				{
					alpha *= 1.0f - MainUI.taxWindow.percentageOfInitial;
					alphaNoTrans *= 1.0f - MainUI.taxWindow.percentageOfInitial;
				}

				// Remaps alpha from 0..1 to -1..1, so the list draws only past the halfway point
				// of its fade: a transition of 0.25 gives 0.75 and then 0.5, while any transition
				// of 0.5 or more gives 0 or less and stops the list drawing below.
				alpha = alpha * 2.0f - 1.0f;
				alphaNoTrans = alphaNoTrans * 2.0f - 1.0f;
				// now the actual bulk of the window
				int xStart = GameOptions.screenWidth - statsTab.bounds.Width * 3;
				line.bounds = new Rectangle(xStart, modulePanelMask.bounds.Y, line.bounds.Width, line.bounds.Height);

				statsTab.bounds = new Rectangle(xStart, line.bounds.Top - statsTab.bounds.Height, statsTab.bounds.Width, statsTab.bounds.Height);
				statsTab.Draw(alphaNoTrans, 0);
				xStart += infrastructureTab.bounds.Width;
				infrastructureTab.bounds = new Rectangle(xStart, line.bounds.Top - infrastructureTab.bounds.Height, infrastructureTab.bounds.Width, infrastructureTab.bounds.Height);
				infrastructureTab.Draw(alphaNoTrans, 0);
				xStart += statsTab.bounds.Width;
				servicesTab.bounds = new Rectangle(xStart, line.bounds.Top - servicesTab.bounds.Height, servicesTab.bounds.Width, servicesTab.bounds.Height);
				// Leaders and trade routes are always listed on the Services tab, so it stays
				// available for every race.
				servicesTab.grayedOut = false;
				servicesTab.Draw(alphaNoTrans, 0);

				//window frame
				Rectangle newMaskRect = new Rectangle(bounds.Left + 5, bounds.Top + 4, seperatingFrameGraphic.Width, seperatingFrameGraphic.Height);
				SpriteBatchXNA.Draw(seperatingFrameGraphic,newMaskRect,Color.White);
				line.Draw(alphaNoTrans, 0);
				//rendering the inside, using stencil masking
				if (alpha <= 0.0f) //if the colony window is fully active, don't draw the infrastructure window
					return;
				//updating the tab positions
				Color tabColour = new Color(white.ToVector4() * new Vector4(1,1,1,alpha));
				Color tabColourRed = new Color(white.ToVector4() * new Vector4(1, 0.5f, 0.5f, alpha));
				Color uiColourAlpha = new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, alpha));

				// Only an activated window pins the panel mask, writes the stencil and draws a
				// list, so an inactive window shows just the tabs and the frame.
				if (activated)
				{
					// The mask's bottom edge is pinned to the bottom of finalBounds on every
					// frame.
					modulePanelMask.bounds = new Rectangle(finalBounds.X, finalBounds.Bottom - modulePanelMask.bounds.Height, modulePanelMask.bounds.Width, modulePanelMask.bounds.Height);
					line.bounds = new Rectangle(xStart, modulePanelMask.bounds.Y, line.bounds.Width, line.bounds.Height);
					// Must run before any list is drawn, since the lists rely on the stencil mask
					// it writes to stay inside the panel.
					DrawPanelMask();
					leaderSelectAnimator.Animate();
					ColouredUIElement.ResetScrollbar ();
					if (statsTab.activated)
					{
						DrawStatsList(alpha, ref tabColour, ref tabColourRed, ref uiColourAlpha);
						scrollbarStats.Draw(tabColour);
					}
					if (servicesTab.activated)
					{
						DrawServicesList(alpha, ref tabColour, ref tabColourRed, ref uiColourAlpha);
						scrollbarServices.Draw (tabColour);
					}
					if (infrastructureTab.activated)
					{
						DrawInfrastructureList(alpha, ref tabColour, ref tabColourRed, ref uiColourAlpha);
						scrollbarBuilding.Draw(tabColour);
					}
				}


			}
		}

		/// <summary>
		/// Ends the current sprite batch, clears the stencil buffer, draws the panel mask image in
		/// a stencil-writing state and restarts the batch in a stencil-using alpha blend state, so
		/// everything drawn afterwards appears only inside the mask shape. The mask is read from
		/// PlanetScreen.instance.globalWindow rather than from this instance.
		/// </summary>
		void DrawPanelMask()
		{
			SpriteBatchXNA.End();
			Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0f, 0);
			SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
			SpriteBatchXNA.Draw(PlanetScreen.instance.globalWindow.modulePanelMask.whiteImage, PlanetScreen.instance.globalWindow.modulePanelMask.bounds, Color.White);
			SpriteBatchXNA.End();
			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend);
		}

		/// <summary>
		/// Lays out the Stats tab top to bottom: a cities header with four shortcuts per row, then
		/// the economy stats and the general stats, one per row. y runs down without the scroll
		/// offset, which is subtracted at each Move, so everything shifts together when
		/// scrollbarStats scrolls.
		/// </summary>
		void DrawStatsList(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			//pre-determined element width and heights, placement offsets (this should be an overall optimisation)
			int xOffset = modulePanelMask.bounds.Width / 20;
			int yOffset = modulePanelMask.bounds.Height / 30;
			int x = modulePanelMask.bounds.Left + xOffset;
			int y = modulePanelMask.bounds.Top + yOffset;

			int wid = GameOptions.screenWidth - modulePanelMask.bounds.X;
			// The row spacing is replaced by the meter height plus 2, after the panel-height based
			// value has been used for the starting y.
			yOffset = meter.bounds.Height + 2;

			int xStart = x;


			//HUD overlay UI
			// heading
			territoryHeader.Move(x, y - scrollbarStats.moduleListScrollOffset);
			// Shows built cities against the cap, for example Cities Built: (2 / 5).
			territoryHeader.text = "Cities Built: (" + planet.colonies.Count + " / " + planet.maxColonies + ")";
			territoryHeader.grayedOut = false;
			territoryHeader.alpha = 1.0f;
			territoryHeader.Draw(alphaWhite, alphaWhite, 0);
			y += territoryHeader.bounds.Height;
			//listing
			y += yOffset / 4;
			x += xOffset / 2;
			for (int i = 0; i < cityShortcutIcon.Count; i++)
			{
				DrawExistingCityIcon(alpha, xOffset, yOffset, ref x, ref y, i);
			}
			y += yOffset / 2;
			//end listing
			x = xStart;
			// DrawExistingCityIcon moves y down only after every fourth slot, so a partly filled
			// last row needs one more tile height here; with 5 slots the break after the fourth
			// happens inside the loop and this line covers the fifth.
			if (cityShortcutIcon.Count % 4 != 0)
				y += cityShortcutIcon[0].bounds.Height;

			x = xStart;
			territoryHeader.Move(x, y - scrollbarStats.moduleListScrollOffset);
			territoryHeader.text = "Economic Stats:";
			territoryHeader.grayedOut = false;
			territoryHeader.alpha = 1.0f;
			territoryHeader.Draw(alphaWhite, alphaWhite, 0);
			y += territoryHeader.bounds.Height;
			//listing
			y += yOffset / 4;
			// Economy and general stats are both drawn by DrawStatEconomyIcon, each adding one row
			// height to y.
			for (int i = 0; i < statEconomyIcon.Count; i++)
			{
				DrawStatEconomyIcon(alpha, xOffset, yOffset, ref x, ref y, i, statEconomyIcon[i]);
			}
			y += yOffset / 2;
			y += yOffset / 4;
			//end listing

			territoryHeader.Move(x, y - scrollbarStats.moduleListScrollOffset);
			territoryHeader.text = "General Stats:";
			territoryHeader.grayedOut = false;
			territoryHeader.alpha = 1.0f;
			territoryHeader.Draw(alphaWhite, alphaWhite, 0);
			y += territoryHeader.bounds.Height;
			//listing
			y += yOffset / 4;
			for (int i = 0; i < statGeneralIcon.Count; i++)
			{
				DrawStatEconomyIcon(alpha, xOffset, yOffset, ref x, ref y, i, statGeneralIcon[i]);
			}
			y += yOffset / 2;
			//end listing

		}

		/// <summary>
		/// Draws the Services tab: leader tiles with their clicks read straight from MouseHandler,
		/// the trade route view, the robotic forge's construction buttons and patches, scouts,
		/// weather control, soil enrichment, oil drilling, seismic excavation and the temporal
		/// accelerator. It also sets the grey flags of the forge and service buttons that
		/// HandleServicesTab reads. Sections are stacked by advancing y, and each optional section
		/// depends on a race flag.
		/// </summary>
		void DrawServicesList(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			int smaller = 0;
			int maxNumBarracks = 0;
			string popup = "";
			bool canBuildRobots = false;
			int xOffset = modulePanelMask.bounds.Width / 30;
			int yOffset = modulePanelMask.bounds.Height / 30;
			int x = modulePanelMask.bounds.Left + xOffset * 2;
			// xMinor is 10 pixels at UI scale and serves as the common small gap for the whole
			// tab.
			int xMinor = (int)(Shared.uiScale * 10.0f);
			int y = modulePanelMask.bounds.Top;
			int wid = GameOptions.screenWidth - (modulePanelMask.bounds.X - xMinor* 2);
			yOffset = meter.bounds.Height;
			int bwid = GameOptions.screenWidth - background.finalBounds.X;
			// xMid is the horizontal centre of the panel width up to the screen edge; sections
			// start half a header width left of it so they come out centred.
			int xMid = modulePanelMask.bounds.X + wid / 2;

			//show player leaders
			float lalpha = leaderSelectAnimator.alpha;
			leaderSelectAlpha = lalpha;
			float lalphacombined = (1.0f - lalpha) * alpha;

			int xStart = xMid - header.bounds.Width / 2;
			int xStartBox = xStart;
			int yStart = y;
			// The leader block uses y with the scroll offset already subtracted, while the
			// sections after the trade routes add it back and subtract it at each Move; both parts
			// must keep to this pairing.
			y += -scrollbarServices.moduleListScrollOffset;
			// Forced to 1 after the animator's alpha is copied, so the leader block draws whenever
			// the panel alpha is positive.
			leaderSelectAlpha = 1.0f;
			if (leaderSelectAlpha * alpha > 0.0f)
			{
				float lalpha2 = leaderSelectAlpha * alpha;
				Color dark = new Color(1,1,1, lalpha2);
				Color tinyboxColour = new Color(0.6f, 0.6f, 0.6f, lalpha2);
				Vector4 vector = Level.races[planet.owner].colour.ToVector4();
				Color raceColour = new Color(vector.X, vector.Y, vector.Z, vector.W * lalpha2);
				Color transColour = new Color(Shared.blue, lalpha2);

				y += xMinor * 2;

				xStart = xMid - header.bounds.Width / 2;
				xStartBox = xStart;
				//principal leaders in the frame
				header.Move(xStart, y);
				header.Draw(dark, dark, 0);
				Shared.DrawText(14, true, "Planet Leader:", new Vector2(header.bounds.Center.X,header.bounds.Center.Y), dark, Shared.CentreAxis.bothAxes);
				y += header.bounds.Height + xMinor;

				// Leaders are drawn three per row; after each third tile y moves down by a tile
				// plus xMinor and x returns to the left start.
				for (int i = 0; i < leaders.Count; i++)
				{
					PlanetLeader leader = leaders[i];
					bigbox.Move(xStart, y);
					SpriteBatchXNA.Draw(leader.Image(), bigbox.bounds, dark);
					bigbox.Draw(dark, dark, 0);
					if (planet.leader == leader)
						bigbox.Draw(transColour, transColour, 0);
					bigboxBottom.Move(bigbox.bounds.X, bigbox.bounds.Bottom - bigboxBottom.bounds.Height);
					bigboxBottom.Draw(dark, dark, 0);

					float factor = 0.75f * Shared.uiScale;
					// The star rating texture is chosen by leader.level - 1, so leader levels
					// start at 1 and may not exceed the number of rating textures.
					int heighthud = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[leader.level - 1].Height * factor);
					int widthhud = (int)(PlanetScreen.instance.combatQuadStarRatingsTex[leader.level - 1].Width * factor);
					Rectangle hud = new Rectangle(bigbox.bounds.Right - (int)(widthhud * 1.25f), bigbox.bounds.Center.Y, widthhud, heighthud);
					SpriteBatchXNA.Draw(PlanetScreen.instance.combatQuadStarRatingsTex[leader.level - 1], hud, dark);
					bool interacted = false;
					infoButton.Move(bigbox.bounds.X, bigbox.bounds.Y);
					infoButton.Draw(dark, dark, 0);
					deleteButton.Move(bigbox.bounds.Right - deleteButton.bounds.Width, bigbox.bounds.Y);
					deleteButton.Draw(dark, dark, 0);

					// Clicks are read from MouseHandler during drawing. The dismiss button is
					// checked before the info button, and both before the tile itself.
					if (deleteButton.bounds.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
					{
						interacted = true;
						MainUI.PopupInfo p = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.PlanetLeaderDismiss);
						string str = "Really Dismiss " + leader.name + "?!";
						p.AddTitle(str, 16.0f, true);
						p.AddPlanetLeader(leader, false, false, true);
						MainUI.AddPopupToOpenedQueue(p);
					}
					else if (infoButton.bounds.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
					{
						interacted = true;
						MainUI.PopupInfo p = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.PlanetLeaderOffer);
						string str = "Report on " + leader.name;
						p.AddTitle(str, 16.0f, true);
						p.AddPlanetLeader(leader, false, true, false);
						MainUI.AddPopupToOpenedQueue(p);
					}
					else if (bigbox.bounds.Contains(MouseHandler.x, MouseHandler.y))
					{
						// Hovering rebuilds assignments and restarts the selector animation on
						// every frame the cursor stays over the tile, so the label below reflects
						// the current placement.
						OpenLeaderSelector();
						CloseLeaderSelector();
						if (assignments[i] != null)
						{
							Shared.DrawTextInBox(10.0f, true, leader.name + " \n (on " + assignments[i].name + ")", bigbox.bounds, dark, Shared.CentreAxis.bothAxes, true);
						}
						else
							Shared.DrawTextInBox(10.0f, true, leader.name ?? "", bigbox.bounds, dark, Shared.CentreAxis.bothAxes, true);
						// A press on a free leader assigns it at once; a leader already running a
						// planet opens a reassignment popup naming that planet instead.
						if (!interacted && MouseHandler.IsButtonPressed(MouseButton.LEFT))
						{
							if (assignments[i] == null)
							{
								AssignPlanetLeader(leader);
							}
							else
							{
								MainUI.PopupInfo p = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.PlanetLeaderAssign);
								string str = "Reassign " + leader.name + "?";
								p.AddTitle(str, 16.0f, true);
								p.AddPlanetLeaderAssignment(leader, assignments[i], planet);
								MainUI.AddPopupToOpenedQueue(p);
							}
						}
					}

					// The bar fills by the xp within the current hundred: 250 xp fills half the
					// width, while the label shows the xp against (level + 1) times 100.
					float percentage = ((leader.xp % 100) / 100.0f);
					Shared.DrawTextInBox(10.0f, true, leader.xp + " / " + ((leader.level + 1) * 100) + " XP", bigboxBottom.bounds, dark, Shared.CentreAxis.bothAxes, true);
					SpriteBatchXNA.Draw(bigboxBottom.whiteImage, new Rectangle(bigboxBottom.bounds.X, bigboxBottom.bounds.Y, (int)(bigboxBottom.bounds.Width * percentage), bigboxBottom.bounds.Height), new Rectangle(0, 0, (int)(bigboxBottom.whiteImage.Width * percentage), bigboxBottom.whiteImage.Height), transColour);
					xStart += bigbox.bounds.Width + xMinor * 2;

					if (i % 3 == 2)
					{
						y += bigbox.bounds.Height + xMinor;
						xStart = xMid - header.bounds.Width / 2;
						xStartBox = xStart;
					}
				}

				// After the leaders, one extra tile clears the planet's leader on click; its label
				// reads No Leaders Hired when the race has none.
				bigbox.Move(xStart, y);
				bigbox.Draw(dark, dark, 0);
				bigbox.parent = modulePanelMask;
				if (leaders.Count == 0)
					Shared.DrawTextInBox(12.0f, true, "No Leaders Hired", bigbox.bounds, dark, Shared.CentreAxis.bothAxes, true);
				else
					Shared.DrawTextInBox(12.0f, true, "Assign No Leader", bigbox.bounds, dark, Shared.CentreAxis.bothAxes, true);


				// Clearing always updates stats and starts the selector animation, even when no
				// leader was set.
				if (bigbox.bounds.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.IsButtonPressed(MouseButton.LEFT))
				{
					if (planet.leader != null)
						planet.leader = null;
					planet.UpdateStats();
					CloseLeaderSelector();
				}
				y += bigbox.bounds.Height + xMinor;
			}
			xStart = xMid - header.bounds.Width / 2;
			Color dark2 = new Color(1, 1, 1, alpha);
			Color tinybox = new Color(dark2.ToVector4() * 0.75f);
			Color transColour2 = new Color(Shared.blue, alpha);
			Color transColour2Red = new Color(0.75f,0.25f,0.25f, alpha);

			//trade routes
			tradeRouteWindow.Draw(dark2, dark2, false, header.bounds.X - modulePanelMask.bounds.X, y - yStart, modulePanelMask.bounds);
			y += tradeRouteWindow.estimatedHeight + xMinor * 2;

			// Adds back the scroll offset subtracted before the leader block, since the sections
			// below subtract it at each Move.
			y += scrollbarServices.moduleListScrollOffset;

			// Forge sections appear only when the planet's original race is robotic.
			if (Level.races[planet.originalOwner].archetype == Race.Archetype.Robotic)
			{
				// Fractions of the construction button size place the small cost icons: a quarter
				// of its size for the main icon and a seventh for the cost icon.
				int wider = forgeConstructSeedShipButton.bounds.Width / 3;
				int higher = forgeConstructSeedShipButton.bounds.Height / 3;
				int widex = forgeConstructSeedShipButton.bounds.Width / 4;
				int highery = forgeConstructSeedShipButton.bounds.Height / 4;
				int widey = forgeConstructSeedShipButton.bounds.Width / 7;
				int highyy = forgeConstructSeedShipButton.bounds.Height / 7;
				int smallx = xMinor * 2;
				// Patch Software Forge (robotic only)
				y += yOffset / 4;
				territoryHeader.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				territoryHeader.text = "Forge Construction:";
				territoryHeader.Draw(0.75f * alpha,  0);
				y += territoryHeader.bounds.Height;
				Color dark = dark2;
				y += yOffset / 4;
				// myposx counts buttons in the current row and yadjust is the x offset within it;
				// the construction row wraps once the count passes three.
				int myposx = 1;
				int yadjust = 0;

				int robotsmade;
				int robotspricemetal;
				robotsmade = Level.races[planet.originalOwner].howmanyRobotsToBuild;
				robotspricemetal = Level.races[planet.originalOwner].metalCostOfRobots;

				forgeBuildRobotsButton.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				forgeBuildRobotsButton.grayedOut = false;
				dark = dark2;
				// Build Citizens greys when metal is below its cost or population storage is
				// already full.
				if (planet.metalStored < robotspricemetal || !(planet.populationStored < planet.populationStorage))
				{
					forgeBuildRobotsButton.grayedOut = true;
					dark = tinybox;
				}
				forgeBuildRobotsButton.Draw(dark, dark, 0);
				Shared.DrawTextInBox(11.0f, true, "Build Citizens", new Rectangle(forgeBuildRobotsButton.bounds.X + xMinor, forgeBuildRobotsButton.bounds.Y, forgeBuildRobotsButton.bounds.Width - xMinor * 2, (int)(forgeBuildRobotsButton.bounds.Height / 2.5f)), dark, Shared.CentreAxis.bothAxes, true);

				// The metal cost turns red when unaffordable; other parts use the grey tint only
				// when the button itself is greyed.
				if (planet.metalStored < robotspricemetal)
					dark = transColour2Red;
				else
				{
					dark = dark2;
					if (forgeBuildRobotsButton.grayedOut)
						dark = tinybox;
				}

				Rectangle myrect = new Rectangle(forgeBuildRobotsButton.bounds.Center.X - (widey) - xMinor, forgeBuildRobotsButton.bounds.Bottom - xMinor/2 - (widey), widey, (highyy));
				SpriteBatchXNA.Draw(metalIcon.whiteImage, myrect, dark);

				Shared.DrawText(10.0f, true, "-" + robotspricemetal, new Vector2(myrect.Right + xMinor/2, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);

				myrect = new Rectangle(forgeBuildRobotsButton.bounds.Center.X - (widex) - (xMinor*2), myrect.Top - highery - (highyy), widex, (highery));

				dark = dark2;
				if (forgeBuildRobotsButton.grayedOut)
					dark = tinybox;
				SpriteBatchXNA.Draw(popIcon.whiteImage, myrect, dark);

				Shared.DrawText(13.0f, true, "+" + robotsmade, new Vector2(myrect.Right + xMinor/2, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);

				robotsmade = Level.races[planet.originalOwner].howmanyRobotsToBuild;
				// The same citizen count is reused for deconstruction with the metal return
				// halved, so a 75 metal cost shows +37.
				robotspricemetal = (int)(Level.races[planet.originalOwner].metalCostOfRobots/2);

				myposx++;
				yadjust += forgeCannabalismButton.bounds.Width+xMinor;
				if (myposx > 3)
				{
					y += forgeCannabalismButton.bounds.Height + xMinor;
					yadjust = 0;
					myposx = 0;
				}
				forgeCannabalismButton.Move(xStart+yadjust, y - scrollbarServices.moduleListScrollOffset);
				forgeCannabalismButton.grayedOut = false;
				dark = dark2;
				// Deconstruction greys unless the planet has more citizens than one batch and the
				// canabalism patch is enabled for the race.
				if (planet.populationStored <= robotsmade || !Level.races[planet.originalOwner].enableForgePatchCanabalism)
				{
					forgeCannabalismButton.grayedOut = true;
					dark = tinybox;
				}
				forgeCannabalismButton.Draw(dark, dark, 0);

				Shared.DrawTextInBox(11.0f, true, "Deconstruct Citizens", new Rectangle(forgeCannabalismButton.bounds.X + xMinor, forgeCannabalismButton.bounds.Y, forgeCannabalismButton.bounds.Width - xMinor * 2, (int)(forgeCannabalismButton.bounds.Height / 2.5f)), dark, Shared.CentreAxis.bothAxes, true);

				// Locked services show the research panel's locked image scaled to the button
				// width while keeping its aspect: a 200-wide button and a 100x50 texture give a
				// 200x100 image.
				if (!Level.races[planet.originalOwner].enableForgePatchCanabalism)
                {
					Texture2D tex = ((ResearchPanel)MainUI.researchMenu.panels[0]).lockedTechImage;
					int dim = (int)(forgeCannabalismButton.bounds.Width);
					int height = (int)(((float)dim / (float)tex.Width) * tex.Height);
					dark = transColour2Red;
					myrect = new Rectangle(forgeCannabalismButton.bounds.Center.X - dim / 2, forgeCannabalismButton.bounds.Center.Y - height / 2 + xMinor, dim, height);
					SpriteBatchXNA.Draw(tex, myrect, tinybox);
					Shared.DrawText(10.0f, true, "(Locked)", new Vector2(forgeCannabalismButton.bounds.Center.X, myrect.Bottom + xMinor), tinybox, Shared.CentreAxis.bothAxes);
				}
				else
				{

					if (planet.populationStored <= robotsmade)
						dark = transColour2Red;
					else
					{
						dark = dark2;
						if (forgeCannabalismButton.grayedOut)
							dark = tinybox;
					}
					myrect = new Rectangle(forgeCannabalismButton.bounds.Center.X - (widey) - xMinor, forgeCannabalismButton.bounds.Bottom - xMinor / 2 - (widey), widey, (highyy));

					SpriteBatchXNA.Draw(popIcon.whiteImage, myrect, dark);
					Shared.DrawText(10.0f, true, "-" + robotsmade, new Vector2(myrect.Right + xMinor / 2, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);



					dark = dark2;
					if (forgeCannabalismButton.grayedOut)
						dark = tinybox;
					myrect = new Rectangle(forgeCannabalismButton.bounds.Center.X - (widex) - (xMinor * 2), myrect.Top - highery - (highyy), widex, (highery));
					SpriteBatchXNA.Draw(metalIcon.whiteImage, myrect, dark);

					Shared.DrawText(13.0f, true, "+" + robotspricemetal, new Vector2(myrect.Right + xMinor / 2, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);

				}
				
				// Seed ship costs replace the robot values; the button greys unless population
				// exceeds the cost, metal covers its cost and the seed ship is enabled for the
				// race.
				robotsmade = Level.races[planet.originalOwner].seedshipPopulationCost;
				robotspricemetal = Level.races[planet.originalOwner].seedshipMetalCost;

				myposx++;
				yadjust += forgeConstructSeedShipButton.bounds.Width + xMinor;
				if (myposx > 3)
				{
					y += forgeConstructSeedShipButton.bounds.Height + xMinor;
					yadjust = 0;
					myposx = 0;
				}
				forgeConstructSeedShipButton.Move(xStart+yadjust, y - scrollbarServices.moduleListScrollOffset);
				forgeConstructSeedShipButton.grayedOut = false;
				dark = dark2;
				if (!(planet.populationStored > robotsmade && planet.metalStored >= robotspricemetal) || !Level.races[planet.originalOwner].enableSeedShip)
				{
					forgeConstructSeedShipButton.grayedOut = true;
					dark = tinybox;
				}
				forgeConstructSeedShipButton.Draw(dark, dark, 0);

				Shared.DrawTextInBox(11.0f, true, "Construct Seed Ship", new Rectangle(forgeConstructSeedShipButton.bounds.X + xMinor, forgeConstructSeedShipButton.bounds.Y, forgeConstructSeedShipButton.bounds.Width - xMinor * 2, (int)(forgeConstructSeedShipButton.bounds.Height / 2.5f)), dark, Shared.CentreAxis.bothAxes, true);

				if (!Level.races[planet.originalOwner].enableSeedShip)
				{
					Texture2D tex = ((ResearchPanel)MainUI.researchMenu.panels[0]).lockedTechImage;
					int dim = (int)(forgeConstructSeedShipButton.bounds.Width);
					int height = (int)(((float)dim / (float)tex.Width) * tex.Height);
					dark = transColour2Red;
					myrect = new Rectangle(forgeConstructSeedShipButton.bounds.Center.X - dim / 2, forgeConstructSeedShipButton.bounds.Center.Y - height / 2 + xMinor, dim, height);
					SpriteBatchXNA.Draw(tex, myrect, tinybox);
					Shared.DrawText(10.0f, true, "(Locked)", new Vector2(forgeConstructSeedShipButton.bounds.Center.X, myrect.Bottom + xMinor), tinybox, Shared.CentreAxis.bothAxes);
				}
				else
				{

					if (planet.populationStored <= robotsmade)
						dark = transColour2Red;
					else
					{
						dark = dark2;
						if (forgeConstructSeedShipButton.grayedOut)
							dark = tinybox;
					}
					myrect = new Rectangle(forgeConstructSeedShipButton.bounds.Center.X - (widey) - xMinor, forgeConstructSeedShipButton.bounds.Bottom - xMinor / 2 - (widey), widey, (highyy));

					SpriteBatchXNA.Draw(popIcon.whiteImage, myrect, dark);
					Shared.DrawText(10.0f, true, "-" + robotsmade, new Vector2(myrect.Right + xMinor / 2, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);


					if (planet.metalStored < robotspricemetal)
						dark = transColour2Red;
					else
					{
						dark = dark2;
						if (forgeConstructSeedShipButton.grayedOut)
							dark = tinybox;
					}

					// The metal cost icon stacks directly above the population cost icon, and the
					// ship icon sits above both.
					myrect = new Rectangle(forgeConstructSeedShipButton.bounds.Center.X - (widey) - xMinor, myrect.Top - (highyy), widey, (highyy));
					SpriteBatchXNA.Draw(metalIcon.whiteImage, myrect, dark);

					Shared.DrawText(10.0f, true, "-" + robotspricemetal, new Vector2(myrect.Right + xMinor / 2, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);


					dark = dark2;
					if (forgeConstructSeedShipButton.grayedOut)
						dark = tinybox;
					myrect = new Rectangle(forgeConstructSeedShipButton.bounds.Center.X - (widex) / 2, myrect.Top - highery - (xMinor / 2), widex, (highery));

					SpriteBatchXNA.Draw(seedShipIcon.whiteImage, myrect, dark);
				}
				y += yOffset / 4;

				//Patches
				territoryHeader.text = "Forge Patches:";
				y += yOffset / 4;
				y += forgeBuildRobotsButton.bounds.Height;
				territoryHeader.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				territoryHeader.Draw(0.75f * alpha,  0);
				y += territoryHeader.bounds.Height;
				dark = dark2;
				y += yOffset / 4;

				// The patch row restarts from the panel's left start and keeps its own button
				// count.
				xStart = xMid - header.bounds.Width / 2;

				myposx = 1;
				yadjust = 0;


				wider = forgeVirusScanButton.bounds.Width / 3;
				higher = forgeVirusScanButton.bounds.Height / 3;
				widex = forgeVirusScanButton.bounds.Width / 4;
				highery = forgeVirusScanButton.bounds.Height / 4;
				widey = forgeVirusScanButton.bounds.Width / 7;
				highyy = forgeVirusScanButton.bounds.Height / 7;

				// yadjust starts one step negative so the first increment below puts the virus
				// scanner at xStart; patch rows wrap once the count passes four.
				yadjust -= forgeVirusScanButton.bounds.Width + xMinor;
				myposx = 0;
				// Each patch shows its gain and its energy cost; the virus scanner shows a fixed
				// +50 and the spy scanner a fixed +25.
				int myCost = Level.races[planet.originalOwner].forgeEnergyCostSecurityScan;
				int myAmount = (int)50;
				smaller = 0;
				// Costs of 100 or more shift the energy icon left by half a gap so the longer
				// number fits.
				if (myCost >= 100)
				{
					smaller = xMinor / 2;
				}

				dark = dark2;
				myposx++;
				yadjust += forgeVirusScanButton.bounds.Width + xMinor;
				if (myposx > 4)
				{
					y += forgeVirusScanButton.bounds.Height + xMinor;
					yadjust = 0;
					myposx = 0;
				}
				forgeVirusScanButton.Move(xStart + yadjust, y - scrollbarServices.moduleListScrollOffset);
				forgeVirusScanButton.grayedOut = false;
				dark = dark2;
				// Energy available is production minus use plus imports minus exports plus
				// storage: 500 - 300 + 50 - 20 + 100 = 330, enough for a patch costing 100.
				int energyAvailable = planet.energyProduced - planet.energyUsed + planet.energyImported - planet.energyExported + planet.energyStored;
				if (energyAvailable < myCost || !Level.races[planet.originalOwner].enableForgePatchAntiVirus)
				{
					forgeVirusScanButton.grayedOut = true;
					dark = tinybox;
				}
				forgeVirusScanButton.Draw(dark, dark, 0);
				// An active patch gets a second pass in the blue highlight colour over the normal
				// button.
				if (planet.forgeSecurityScanActive)
					forgeVirusScanButton.Draw(transColour2, transColour2, 0);
				Shared.DrawTextInBox(10.0f, true, "Virus Scanner", new Rectangle(forgeVirusScanButton.bounds.X + xMinor, forgeVirusScanButton.bounds.Y, forgeVirusScanButton.bounds.Width - xMinor * 2, forgeVirusScanButton.bounds.Height/2), dark, Shared.CentreAxis.bothAxes, true);

				if (!Level.races[planet.originalOwner].enableForgePatchAntiVirus)
				{
					Texture2D tex = ((ResearchPanel)MainUI.researchMenu.panels[0]).lockedTechImage;
					int dim = (int)(forgeVirusScanButton.bounds.Width*0.75f);
					int height = (int)(((float)dim / (float)tex.Width) * tex.Height);
					dark = transColour2Red;
					myrect = new Rectangle(forgeVirusScanButton.bounds.Center.X - dim / 2, forgeVirusScanButton.bounds.Center.Y - height / 2 + xMinor/2, dim, height);
					SpriteBatchXNA.Draw(tex, myrect, tinybox);
					Shared.DrawText(10.0f, true, "(Locked)", new Vector2(forgeVirusScanButton.bounds.Center.X, myrect.Bottom + xMinor), tinybox, Shared.CentreAxis.bothAxes);
				}
				else
				{

					myrect = new Rectangle(forgeVirusScanButton.bounds.Center.X - (widex), forgeVirusScanButton.bounds.Center.Y - xMinor/2, widex, (highery));

					SpriteBatchXNA.Draw(popIcon.whiteImage, myrect, dark);
					Shared.DrawText(12.0f, true, "+" + myAmount, new Vector2(myrect.Right, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);

					myrect = new Rectangle(forgeVirusScanButton.bounds.Center.X - (widey) - smaller, myrect.Bottom + xMinor, widey, (highyy));
					SpriteBatchXNA.Draw(energyIcon.whiteImage, myrect, dark);

					Shared.DrawText(10.0f, true, "-" + myCost, new Vector2(myrect.Right, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);
				}

				myCost = Level.races[planet.originalOwner].forgeEnergyCostSpyScan;
				myAmount = (int)25;
				smaller = 0;
				if (myCost >= 100)
				{
					smaller = xMinor / 2;
				}

				dark = dark2;
				myposx++;
				yadjust += forgeVirusScanButton.bounds.Width + xMinor;
				if (myposx > 4)
				{
					y += forgeVirusScanButton.bounds.Height + xMinor;
					yadjust = 0;
					myposx = 0;
				}
				forgeSpyScanButton.Move(xStart + yadjust, y - scrollbarServices.moduleListScrollOffset);
				forgeSpyScanButton.grayedOut = false;
				dark = dark2;
				energyAvailable = planet.energyProduced - planet.energyUsed + planet.energyImported - planet.energyExported + planet.energyStored;
				if (energyAvailable < myCost || !Level.races[planet.originalOwner].enableForgePatchSpyScan)
				{
					forgeSpyScanButton.grayedOut = true;
					dark = tinybox;
				}
				forgeSpyScanButton.Draw(dark, dark, 0);
				if (planet.forgeSpyScanActive)
					forgeSpyScanButton.Draw(transColour2, transColour2, 0);
				Shared.DrawTextInBox(10.0f, true, "Spy Scanner", new Rectangle(forgeSpyScanButton.bounds.X + xMinor, forgeSpyScanButton.bounds.Y, forgeSpyScanButton.bounds.Width - xMinor * 2, forgeSpyScanButton.bounds.Height / 2), dark, Shared.CentreAxis.bothAxes, true);

				if (!Level.races[planet.originalOwner].enableForgePatchSpyScan)
				{
					Texture2D tex = ((ResearchPanel)MainUI.researchMenu.panels[0]).lockedTechImage;
					int dim = (int)(forgeSpyScanButton.bounds.Width * 0.75f);
					int height = (int)(((float)dim / (float)tex.Width) * tex.Height);
					dark = transColour2Red;
					myrect = new Rectangle(forgeSpyScanButton.bounds.Center.X - dim / 2, forgeSpyScanButton.bounds.Center.Y - height / 2 + xMinor / 2, dim, height);
					SpriteBatchXNA.Draw(tex, myrect, tinybox);
					Shared.DrawText(10.0f, true, "(Locked)", new Vector2(forgeSpyScanButton.bounds.Center.X, myrect.Bottom + xMinor), tinybox, Shared.CentreAxis.bothAxes);
				}
				else
				{

					myrect = new Rectangle(forgeSpyScanButton.bounds.Center.X - (widex), forgeSpyScanButton.bounds.Center.Y - xMinor / 2, widex, (highery));

					SpriteBatchXNA.Draw(spyIcon, myrect, dark);
					Shared.DrawText(12.0f, true, "+" + myAmount, new Vector2(myrect.Right, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);

					myrect = new Rectangle(forgeSpyScanButton.bounds.Center.X - (widey) - smaller, myrect.Bottom + xMinor, widey, (highyy));
					SpriteBatchXNA.Draw(energyIcon.whiteImage, myrect, dark);

					Shared.DrawText(10.0f, true, "-" + myCost, new Vector2(myrect.Right, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);
				}

				myCost = Level.races[planet.originalOwner].forgeEnergyCostScience;
				// Distributed computing and ByteCoin mining show one point per 2000 stored
				// citizens, truncated: 9000 citizens show +4.
				myAmount = planet.populationStored / 2000;
				smaller = 0;
				if (myCost >= 100)
				{
					smaller = xMinor / 2;
				}

				dark = dark2;
				myposx++;
				yadjust += forgeVirusScanButton.bounds.Width + xMinor;
				if (myposx > 4)
				{
					y += forgeVirusScanButton.bounds.Height + xMinor;
					yadjust = 0;
					myposx = 0;
				}
				forgeScienceButton.Move(xStart + yadjust, y - scrollbarServices.moduleListScrollOffset);
				forgeScienceButton.grayedOut = false;
				dark = dark2;
				energyAvailable = planet.energyProduced - planet.energyUsed + planet.energyImported - planet.energyExported + planet.energyStored;
				if (energyAvailable < myCost || !Level.races[planet.originalOwner].enableForgePatchScience)
				{
					forgeScienceButton.grayedOut = true;
					dark = tinybox;
				}
				forgeScienceButton.Draw(dark, dark, 0);
				if (planet.forgeScienceActive)
					forgeScienceButton.Draw(transColour2, transColour2, 0);
				Shared.DrawTextInBox(10.0f, true, "Distributed Computing", new Rectangle(forgeScienceButton.bounds.X + xMinor, forgeScienceButton.bounds.Y, forgeScienceButton.bounds.Width - xMinor * 2, forgeScienceButton.bounds.Height / 2), dark, Shared.CentreAxis.bothAxes, true);

				if (!Level.races[planet.originalOwner].enableForgePatchScience)
				{
					Texture2D tex = ((ResearchPanel)MainUI.researchMenu.panels[0]).lockedTechImage;
					int dim = (int)(forgeScienceButton.bounds.Width * 0.75f);
					int height = (int)(((float)dim / (float)tex.Width) * tex.Height);
					dark = transColour2Red;
					myrect = new Rectangle(forgeScienceButton.bounds.Center.X - dim / 2, forgeScienceButton.bounds.Center.Y - height / 2 + xMinor / 2, dim, height);
					SpriteBatchXNA.Draw(tex, myrect, tinybox);
					Shared.DrawText(10.0f, true, "(Locked)", new Vector2(forgeScienceButton.bounds.Center.X, myrect.Bottom + xMinor), tinybox, Shared.CentreAxis.bothAxes);
				}
				else
				{

					myrect = new Rectangle(forgeScienceButton.bounds.Center.X - (widex), forgeScienceButton.bounds.Center.Y - xMinor / 2, widex, (highery));

					SpriteBatchXNA.Draw(researchIcon.whiteImage, myrect, dark);
					Shared.DrawText(12.0f, true, "+" + myAmount, new Vector2(myrect.Right, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);

					myrect = new Rectangle(forgeScienceButton.bounds.Center.X - (widey) - smaller, myrect.Bottom + xMinor, widey, (highyy));
					SpriteBatchXNA.Draw(energyIcon.whiteImage, myrect, dark);

					Shared.DrawText(10.0f, true, "-" + myCost, new Vector2(myrect.Right, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);
				}

				myCost = Level.races[planet.originalOwner].forgeEnergyCostMoney;
				myAmount = planet.populationStored / 2000;
				smaller = 0;
				if (myCost >= 100)
				{
					smaller = xMinor / 2;
				}

				dark = dark2;
				myposx++;
				yadjust += forgeVirusScanButton.bounds.Width + xMinor;
				if (myposx > 4)
				{
					y += forgeVirusScanButton.bounds.Height + xMinor;
					yadjust = 0;
					myposx = 0;
				}
				forgeMoneyButton.Move(xStart + yadjust, y - scrollbarServices.moduleListScrollOffset);
				forgeMoneyButton.grayedOut = false;
				dark = dark2;
				energyAvailable = planet.energyProduced - planet.energyUsed + planet.energyImported - planet.energyExported + planet.energyStored;
				if (energyAvailable < myCost || !Level.races[planet.originalOwner].enableForgePatchMoney)
				{
					forgeMoneyButton.grayedOut = true;
					dark = tinybox;
				}
				forgeMoneyButton.Draw(dark, dark, 0);
				if (planet.forgeMoneyActive)
					forgeMoneyButton.Draw(transColour2, transColour2, 0);
				Shared.DrawTextInBox(10.0f, true, "Mine ByteCoins", new Rectangle(forgeMoneyButton.bounds.X + xMinor, forgeMoneyButton.bounds.Y, forgeMoneyButton.bounds.Width - xMinor * 2, forgeMoneyButton.bounds.Height / 2), dark, Shared.CentreAxis.bothAxes, true);

				if (!Level.races[planet.originalOwner].enableForgePatchMoney)
				{
					Texture2D tex = ((ResearchPanel)MainUI.researchMenu.panels[0]).lockedTechImage;
					int dim = (int)(forgeMoneyButton.bounds.Width * 0.75f);
					int height = (int)(((float)dim / (float)tex.Width) * tex.Height);
					dark = transColour2Red;
					myrect = new Rectangle(forgeMoneyButton.bounds.Center.X - dim / 2, forgeMoneyButton.bounds.Center.Y - height / 2 + xMinor / 2, dim, height);
					SpriteBatchXNA.Draw(tex, myrect, tinybox);
					Shared.DrawText(10.0f, true, "(Locked)", new Vector2(forgeMoneyButton.bounds.Center.X, myrect.Bottom + xMinor), tinybox, Shared.CentreAxis.bothAxes);
				}
				else
				{
					
					myrect = new Rectangle(forgeMoneyButton.bounds.Center.X - (widex), forgeMoneyButton.bounds.Center.Y - xMinor / 2, widex, (highery));

					SpriteBatchXNA.Draw(moneyIcon.whiteImage, myrect, dark);
					Shared.DrawText(12.0f, true, "+" + myAmount, new Vector2(myrect.Right, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);

					myrect = new Rectangle(forgeMoneyButton.bounds.Center.X - (widey) - smaller, myrect.Bottom + xMinor, widey, (highyy));
					SpriteBatchXNA.Draw(energyIcon.whiteImage, myrect, dark);

					Shared.DrawText(10.0f, true, "-" + myCost, new Vector2(myrect.Right, myrect.Center.Y), dark, Shared.CentreAxis.yAxis);
				}
				// Moves y past the last patch row.
				y += forgeVirusScanButton.bounds.Height;
				y += yOffset / 4;
			}
			xStart = xMid - header.bounds.Width / 2;

			// Reset every frame; the scout loop below sets it again only while the cursor is over
			// a scout.
			mouseoverScout = -1;
			scoutIcon.containmentOverride = false;
			if (planet.scoutDrones.Count > 0)
			{
				// Scouts are offered only while the player's race has explored less than the whole
				// planet.
				if (planet.explorationPercentage[Level.myRace] < 1.0f)
				{
					//showing all the block variations
					y += yOffset / 4;
					territoryHeader.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
					territoryHeader.text = "Scouts Available:";
					territoryHeader.Draw(0.75f * alpha,  0);
					y += territoryHeader.bounds.Height;
					int xpos = xStart;
					int ypos = y;
					y += yOffset / 4;
					for (int i = 0; i < planet.scoutDrones.Count; i++)
					{
						DrawScoutIcon(alpha, xOffset, yOffset, ref xStart, ref y, i);
						// The shared icon's grey state depends only on the race's energy and money
						// against the scout costs, so it is the same for every scout.
						scoutIcon.grayedOut = (planet.energyStored < Level.races[Level.myRace].scoutEnergyCost || Level.races[Level.myRace].spaceMoney < Level.races[Level.myRace].scoutMoneyCost);
						// Hovering a scout records its index and marks the input as used by a
						// menu.
						if (scoutIcon.Contains(MouseHandler.x, MouseHandler.y))
						{
							scoutIcon.containmentOverride = true;
							mouseoverScout = i;
							Shared.interactedWithMenu = true;
						}
					}
					xStart = xpos;
					// y is recomputed from the scout count rather than taken from DrawScoutIcon:
					// at four per row, 5 scouts span Math.Ceiling(5 / 4) = 2 rows of icon height.
					y = ypos + (int)Math.Ceiling(((float)planet.scoutDrones.Count / 4.0f)) * scoutIcon.bounds.Height;
					y += yOffset / 2;
				}
			}


			xStart = xMid - header.bounds.Width / 2;
			bool isClimate;

			// Same climate test as in HandleServicesTab.
			isClimate = !(planet.environmentType != Planet.EnvironmentType.Arid && planet.environmentType != Planet.EnvironmentType.Desert && planet.environmentType != Planet.EnvironmentType.Gaia && planet.environmentType != Planet.EnvironmentType.Ice && planet.environmentType != Planet.EnvironmentType.Ocean && planet.environmentType != Planet.EnvironmentType.Swamp && planet.environmentType != Planet.EnvironmentType.Terran) || (planet.environmentType == Planet.EnvironmentType.Tundra);

			// weather control stuff
			if (Level.races[planet.owner].enableTerraformingSatellites && isClimate)
			{
				y += yOffset / 4;
				territoryHeader.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				territoryHeader.text = "Weather Control Satellite:";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				y += yOffset / 4;
				Color dark = dark2;
				dark = dark2;
				bool foundsearch = false;
				// Any built infrastructure with a terraforming value above zero counts as the
				// weather satellite being present.
				for (int i = 0; i < planet.infrastructure.Count; i++)
				{
					if (planet.infrastructure[i].building.terraforming > 0)
					{
						foundsearch = true;
					}
				}
				terraformingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconSpacer.grayedOut = false;
				SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)planet.environmentTypeOriginal], terraformingIconSpacer.bounds, Color.White);
				Shared.DrawTextInBox(14.0f, true, planet.environmentTypeOriginal.ToString(), terraformingIconSpacer.bounds, Color.White, Shared.CentreAxis.bothAxes, true);

				xStart += terraformingIconSpacer.bounds.Width + wid / 2;

				terraformingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconSpacer.grayedOut = false;
				Rectangle destForSpr = new Rectangle(terraformingIconSpacer.bounds.X + wid / 4, terraformingIconSpacer.bounds.Y, terraformingIconSpacer.bounds.Width * 2, terraformingIconSpacer.bounds.Height);

				bool foundsearch2 = false;
				// foundsearch2 is true when the race's first habitable environment is one of these
				// four and the planet is already fully terraformed toward it, which turns a
				// missing satellite into Satellite Not Required.
				if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Terran && planet.terraformTerran == 1.0f)
				{
					foundsearch2 = true;
				}
				if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Ocean && planet.terraformOcean == 1.0f)
				{
					foundsearch2 = true;
				}
				if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Desert && planet.terraformDesert == 1.0f)
				{
					foundsearch2 = true;
				}
				if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Ice && planet.terraformIce == 1.0f)
				{
					foundsearch2 = true;
				}

				// The arrow points toward the target environment when the satellite exists and is
				// flipped when it does not.
				if (foundsearch)
				{
					SpriteBatchXNA.Draw(arrow, destForSpr, null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
				}
				else
				{
					SpriteBatchXNA.Draw(arrow, destForSpr, null, Color.White, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);
				}
				// Shows progress toward the race's first habitable environment as a truncated
				// percentage, so 0.376 shows 37%; any other first environment leaves it at 0%.
				float terraformingPower = 0.0f;
				if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Terran)
				{
					terraformingPower = planet.terraformTerran;
				}
				if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Ocean)
				{
					terraformingPower = planet.terraformOcean;
				}
				if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Desert)
				{
					terraformingPower = planet.terraformDesert;
				}
				if (Level.races[planet.owner].environmentsCanPlaceColonyIn[0] == Planet.EnvironmentType.Ice)
				{
					terraformingPower = planet.terraformIce;
				}
				Shared.DrawTextInBox(24.0f, (int)(terraformingPower * 100) + "%", destForSpr, Color.White, Shared.CentreAxis.bothAxes, true);

				xStart += destForSpr.Width / 2 + wid / 4;

				xStart += terraformingIconSpacer.bounds.Width + wid / 2;
				terraformingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconSpacer.grayedOut = false;

				if (foundsearch)
				{
					SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)Level.races[planet.owner].environmentsCanPlaceColonyIn[0]], terraformingIconSpacer.bounds, Color.White);
					Shared.DrawTextInBox(14.0f, true, Level.races[planet.owner].environmentsCanPlaceColonyIn[0].ToString(), terraformingIconSpacer.bounds, Color.White, Shared.CentreAxis.bothAxes, true);
				}
				else
				{
					SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)Level.races[planet.owner].environmentsCanPlaceColonyIn[0]], terraformingIconSpacer.bounds, new Color(0.4f, 0.4f, 0.4f, 1f));
					if (foundsearch2)
					{
						Shared.DrawTextInBox(10.0f, true, "Satellite Not Required", terraformingIconSpacer.bounds, dark, Shared.CentreAxis.bothAxes, true);
					}
					else
					{
						Shared.DrawTextInBox(10.0f, true, "Satellite Not Built", terraformingIconSpacer.bounds, dark, Shared.CentreAxis.bothAxes, true);
					}
				}
				y += terraformingIconTerran.bounds.Height;
				y += yOffset / 4;


				y += yOffset / 4;
			}
			xStart = xMid - header.bounds.Width / 2;

			// Soil Enrichment
			if (Level.races[planet.owner].enableSoilEnrichment)
			{
				y += yOffset / 4;
				territoryHeader.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				territoryHeader.text = "Soil Enrichment:";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				y += yOffset / 4;
				Color dark = dark2;
				soilEnrichmentIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconSpacer.grayedOut = false;
				SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)planet.environmentTypeOriginal], soilEnrichmentIconSpacer.bounds, Color.White);

				xStart += soilEnrichmentIconSpacer.bounds.Width + wid / 2;

				soilEnrichmentIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				soilEnrichmentIconSpacer.grayedOut = false;
				int wider = (int)(xMinor * 4.0f);
				int higher = (int)(xMinor * 4.0f);
				// Six slots are drawn, filled with the food icon for each point of foodRoll; a
				// foodRoll of 4 fills four and leaves two empty.
				for (int i = 0; i < 6; i++)
				{
					Rectangle myrect = new Rectangle(xStart + (wider + xMinor/3) * i, y + soilEnrichmentIconSpacer.bounds.Height/2 - (higher/2) - scrollbarServices.moduleListScrollOffset, wider, higher);

					if (i < planet.foodRoll)
                    {
						SpriteBatchXNA.Draw(smallIconBox.whiteImage, myrect, dark);
						SpriteBatchXNA.Draw(foodIcon.whiteImage, myrect, dark);
					}
					else
						SpriteBatchXNA.Draw(smallIconBox.whiteImage, myrect, tinybox);
				}

				// The button is right-aligned to the section header's right edge, half a gap in.
				xStart = territoryHeader.bounds.Right - (xMinor / 2) - soilEnrichmentButton.bounds.Width;
				soilEnrichmentButton.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				soilEnrichmentButton.grayedOut = false;
				// The button state is chosen in order: wrong climate, then the six-point cap,
				// otherwise active with its price.
				if (!isClimate)
				{
					soilEnrichmentButton.grayedOut = true;
					dark = tinybox;
					soilEnrichmentButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(14.0f, true, "(No Soil To Enrich)", soilEnrichmentButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				else if (planet.foodRoll >= 6)
				{
					soilEnrichmentButton.grayedOut = true;
					dark = tinybox;
					soilEnrichmentButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(14.0f, true, "(Maximum Reached)", soilEnrichmentButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				else
				{
					soilEnrichmentButton.mouseoverOnActivated = false;
					soilEnrichmentButton.grayedOut = false;
					dark = dark2;
					soilEnrichmentButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(14.0f, true, "2000 BC \n ", soilEnrichmentButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				y += soilEnrichmentButton.bounds.Height;
				y += yOffset / 4;


				y += yOffset / 4;
			}
			xStart = xMid - header.bounds.Width / 2;

			// oil drilling
			if (Level.races[planet.owner].enableOilDrilling)
			{
				y += yOffset / 4;
				territoryHeader.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				territoryHeader.text = "Oil Drilling:";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				y += yOffset / 4;
				// Coal deposits fill the six oil slots; a count above six still fills only six.
				int count = 0;
				for (int i = 0; i < planet.deposits.Count; i++)
				{
					if (planet.deposits[i].type == Deposit.DepositType.Coal)
					{
						count++;
					}
				}
				Color dark = dark2;
				oilDrillingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconSpacer.grayedOut = false;
				SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)planet.environmentTypeOriginal], oilDrillingIconSpacer.bounds, Color.White);

				xStart += oilDrillingIconSpacer.bounds.Width + wid / 2;

				oilDrillingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				oilDrillingIconSpacer.grayedOut = false;
				int wider = (int)(xMinor * 4.0f);
				int higher = (int)(xMinor * 4.0f);
				for (int i = 0; i < 6; i++)
				{
					Rectangle myrect = new Rectangle(xStart + (wider + xMinor / 3) * i, y + oilDrillingIconSpacer.bounds.Height / 2 - (higher / 2) - scrollbarServices.moduleListScrollOffset, wider, higher);
					
					if (i < count)
					{
						SpriteBatchXNA.Draw(smallIconBox.whiteImage, myrect, dark);
						SpriteBatchXNA.Draw(coalIcon.whiteImage, myrect, dark);
					}
					else
						SpriteBatchXNA.Draw(smallIconBox.whiteImage, myrect, tinybox);
				}

				xStart = territoryHeader.bounds.Right - (xMinor / 2) - oilDrillingButton.bounds.Width;
				oilDrillingButton.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				oilDrillingButton.grayedOut = false;
				if (!isClimate)
				{
					oilDrillingButton.grayedOut = true;
					dark = tinybox;
					oilDrillingButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(14.0f, true, "(No Organics Detected)", oilDrillingButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				else if (count >= 6)
				{
					oilDrillingButton.grayedOut = true;
					dark = tinybox;
					oilDrillingButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(14.0f, true, "(Maximum Reached)", oilDrillingButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				else
				{
					oilDrillingButton.mouseoverOnActivated = false;
					oilDrillingButton.grayedOut = false;
					dark = dark2;
					oilDrillingButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(12.0f, true, "2000 BC \n ", oilDrillingButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				y += oilDrillingButton.bounds.Height;
				y += yOffset / 4;


				y += yOffset / 4;
			}
			xStart = xMid - header.bounds.Width / 2;

			// metal drilling
			if (Level.races[planet.owner].enableSeismicExcavation)
			{
				y += yOffset / 4;
				territoryHeader.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				territoryHeader.text = "Seismic Excavation:";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				y += yOffset / 4;
				Color dark = dark2;
				metalDrillingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconSpacer.grayedOut = false;
				SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)planet.environmentTypeOriginal], metalDrillingIconSpacer.bounds, Color.White);

				xStart += metalDrillingIconSpacer.bounds.Width + wid / 2;

				metalDrillingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				metalDrillingIconSpacer.grayedOut = false;
				int wider = (int)(xMinor * 4.0f);
				int higher = (int)(xMinor * 4.0f);
				for (int i = 0; i < 6; i++)
				{
					Rectangle myrect = new Rectangle(xStart + (wider + xMinor / 3) * i, y + metalDrillingIconSpacer.bounds.Height / 2 - (higher / 2) - scrollbarServices.moduleListScrollOffset, wider, higher);

					if (i < planet.mineralRoll)
					{
						SpriteBatchXNA.Draw(smallIconBox.whiteImage, myrect, dark);
						SpriteBatchXNA.Draw(mineralIcon.whiteImage, myrect, dark);
					}
					else
						SpriteBatchXNA.Draw(smallIconBox.whiteImage, myrect, tinybox);
				}

				xStart = territoryHeader.bounds.Right - (xMinor / 2) - metalDrillingButton.bounds.Width;
				metalDrillingButton.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				metalDrillingButton.grayedOut = false;
				// The button greys on any non-Barren planet before the cap is checked.
				if (planet.environmentType != Planet.EnvironmentType.Barren)
				{
					metalDrillingButton.grayedOut = true;
					dark = tinybox;
					metalDrillingButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(14.0f, true, "(Barren Only)", metalDrillingButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				else if (planet.mineralRoll >= 6)
				{
					metalDrillingButton.grayedOut = true;
					dark = tinybox;
					metalDrillingButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(14.0f, true, "(Maximum Reached)", metalDrillingButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				else
				{
					metalDrillingButton.mouseoverOnActivated = false;
					metalDrillingButton.grayedOut = false;
					dark = dark2;
					metalDrillingButton.Draw(dark, dark, 0);
					Shared.DrawTextInBox(12.0f, true, "2000 BC \n ", metalDrillingButton.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				y += metalDrillingButton.bounds.Height;
				y += yOffset / 4;


				y += yOffset / 4;
			}
			xStart = xMid - header.bounds.Width / 2;

			// time dilation
			if (Level.races[planet.owner].enableTemporalSatellite)
			{
				y += yOffset / 4;
				territoryHeader.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				territoryHeader.text = "Temporal Accelerator Satellite:";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				y += yOffset / 4;
				Color dark = dark2;
				dark = dark2;
				// Any built infrastructure flagged as a temporal accelerator counts as the
				// satellite.
				bool foundsearch = false;
				for (int i = 0; i < planet.infrastructure.Count; i++)
				{
					if (planet.infrastructure[i].building.temporalAccelerator)
					{
						foundsearch = true;
					}
				}
				terraformingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconSpacer.grayedOut = false;
				SpriteBatchXNA.Draw(MainUI.tooltips.tooltip.planetIcons[(int)planet.environmentTypeOriginal], terraformingIconSpacer.bounds, Color.White);

				xStart += terraformingIconSpacer.bounds.Width + wid / 2;

				terraformingIconSpacer.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconSpacer.grayedOut = false;
				Rectangle destForSpr = new Rectangle(terraformingIconSpacer.bounds.X + wid / 4, terraformingIconSpacer.bounds.Y, terraformingIconSpacer.bounds.Width * 2, terraformingIconSpacer.bounds.Height);

				if (!foundsearch)
				{
					Shared.DrawTextInBox(20.0f, true, "Time Normal", destForSpr, Color.White, Shared.CentreAxis.bothAxes, true);
					// This drawing pass writes the planet's temporalAcceleration: 0 without a
					// temporal accelerator and 1 with one, each time the Services tab draws this
					// section.
					planet.temporalAcceleration = 0; // reset
				}
				else
				{
					Shared.DrawTextInBox(20.0f, true, "Time Factor x2", destForSpr, Color.White, Shared.CentreAxis.bothAxes, true);
					planet.temporalAcceleration = 1;
				}

				xStart += terraformingIconSpacer.bounds.Width + wid / 2;
				
				xStart += terraformingIconSpacer.bounds.Width + wid / 2;
				terraformingIconTerran.Move(xStart, y - scrollbarServices.moduleListScrollOffset);
				terraformingIconTerran.grayedOut = false;

				if (foundsearch)
				{
					terraformingIconTerran.mouseoverOnActivated = true;
					terraformingIconTerran.activated = false;
					terraformingIconTerran.Draw(dark, dark, 0);
					terraformingIconTerran.Draw(Shared.purple, Shared.purple, 0);
					Shared.DrawTextInBox(14.0f, true, "Online", terraformingIconTerran.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				else
				{
					terraformingIconTerran.mouseoverOnActivated = false;
					terraformingIconTerran.grayedOut = true;
					dark = tinybox;
					terraformingIconTerran.Draw(dark, dark, 0);
					Shared.DrawTextInBox(12.0f, true, "Satellite Not Built", terraformingIconTerran.bounds, dark, Shared.CentreAxis.bothAxes, true);
				}
				y += terraformingIconTerran.bounds.Height;
				y += yOffset / 4;


				y += yOffset / 4;
			}
			xStart = xMid - header.bounds.Width / 2;
		}

		/// <summary>
		/// Moves the shared scout icon to x,y and draws the drone image, a blue overlay when this
		/// is the selected scout, and the energy and money costs in red when the race cannot pay
		/// them. It then advances x for the next slot, or after every fourth scout moves y down a
		/// row and x back three steps to the row start.
		/// </summary>
		void DrawScoutIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			scoutIcon.Move(x, y - scrollbarServices.moduleListScrollOffset);
			Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
			Color dark = new Color(1f, 1f, 1f, alpha);
			Color ldark = new Color(1f, 1f, 1f, alpha * 0.7f);
			Color transColour = new Color(Shared.blue, alpha);
			Color transColour2 = new Color(Shared.red, alpha);

			if (scoutIcon.grayedOut)
			{
				dark = new Color(dark.ToVector4() * 0.75f);
			}
			PlanetScout scout = (PlanetScout)scoutIcon.tag;
			Texture2D tex = PlanetScreen.instance.scouticon;

			SpriteBatchXNA.Draw(tex, new Rectangle(scoutIcon.bounds.X + scoutIcon.bounds.Width / 4, scoutIcon.bounds.Y + scoutIcon.bounds.Height / 4, scoutIcon.bounds.Width / 2, scoutIcon.bounds.Height / 2), dark);
			scoutIcon.parent = modulePanelMask;
			scoutIcon.Draw(alpha, 0);
			if (selectedScout == i)
			{
				scoutIcon.Draw(transColour, transColour, 0);
			}
			Shared.DrawTextInBox(10.0f, true, "Scout Drone", scoutIcon.bounds, dark, Shared.CentreAxis.xAxis, true);

			Color c;
			if (planet.energyStored < Level.races[Level.myRace].scoutEnergyCost)
			{
				c = red;
			}
			else
			{
				c = dark;
			}
			SpriteBatchXNA.Draw(PlanetScreen.instance.noEnergyIcon, new Rectangle(scoutIcon.bounds.X + wid / 10, scoutIcon.bounds.Bottom - scoutIcon.bounds.Height / 4, wid, wid), c);
			Shared.DrawText(10.0f, true, "" + Level.races[Level.myRace].scoutEnergyCost, new Vector2(scoutIcon.bounds.X + (scoutIcon.bounds.Width) * 0.22f, scoutIcon.bounds.Bottom - scoutIcon.bounds.Height / 4 + wid / 2), c, Shared.CentreAxis.yAxis, true);
			if (Level.races[Level.myRace].spaceMoney < Level.races[Level.myRace].scoutMoneyCost)
			{
				c = red;
			}
			else
			{
				c = dark;
			}
			SpriteBatchXNA.Draw(PlanetScreen.instance.moneyIcon, new Rectangle(scoutIcon.bounds.Center.X + wid / 4, scoutIcon.bounds.Bottom - scoutIcon.bounds.Height / 4, wid, wid), c);
			Shared.DrawText(10.0f, true, "" + Level.races[Level.myRace].scoutMoneyCost, new Vector2(scoutIcon.bounds.Center.X + wid / 2 + (scoutIcon.bounds.Width) * 0.22f, scoutIcon.bounds.Bottom - scoutIcon.bounds.Height / 4 + wid / 2), c, Shared.CentreAxis.yAxis, true);

			if ((i + 1) % 4 == 0)
			{
				y += scoutIcon.bounds.Height;
				y += hei / 3;
				x -= (scoutIcon.bounds.Width + wid / 2 + wid / 4) * 3;
			}
			else
			{
				x += (scoutIcon.bounds.Width + wid / 2 + wid / 4);
			}
		}

		/// <summary>
		/// Draws the Build tab in three passes: icon frames and positions for the road, territory,
		/// orbital, starbase and city sections; then their 3D models with the sprite batch ended;
		/// then names and costs on top. The first pass must run first because the later ones read
		/// the bounds it sets. Each section advances y by its row count times the first icon's
		/// height plus spacing.
		/// </summary>
		void DrawInfrastructureList(float alpha, ref Color alphaWhite, ref Color alphaRed, ref Color alphauiColour)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			//pre-determined element width and heights, placement offsets (this should be an overall optimisation)
			int xOffset = modulePanelMask.bounds.Width / 20;
			int yOffset = modulePanelMask.bounds.Height / 30;
			int x = modulePanelMask.bounds.Left + xOffset;
			int y = modulePanelMask.bounds.Top + yOffset;

			int wid = GameOptions.screenWidth - modulePanelMask.bounds.X;
			yOffset = meter.bounds.Height + 2;

			int xStart = x;
			int yStart = y;
			if (GameOptions.planetScreenAdvancedRoadsEnabled)
			{
				//HUD overlay UI
				// heading
				territoryHeader.Move(x, y - scrollbarBuilding.moduleListScrollOffset);
				territoryHeader.text = "Roads:";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				//listing
				y += yOffset / 4;
				xStart = x;
				yStart = y;
				for (int i = 0; i < roadIcon.Count; i++)
				{
					DrawRoadIcon(alpha, xOffset, yOffset, ref x, ref y, i);
				}
				x = xStart;
				// Four road icons per row: 6 roads take Math.Ceiling(6 / 4) = 2 rows, plus yOffset
				// / 3 for each full group of four.
				y = yStart + (int)Math.Ceiling(((float)roadIcon.Count / 4.0f)) * roadIcon[0].bounds.Height;
				y += yOffset / 3 * (int)(roadIcon.Count / 4f);
				y += yOffset / 4;
				//end listing
			}

			if (territoryIcon.Count > 0)
			{
				territoryHeader.Move(x, y - scrollbarBuilding.moduleListScrollOffset);
				// Allows six infrastructure per city: with 2 cities and 7 built the header reads
				// (7 / 12 built).
				territoryHeader.text = "Infrastructure: (" + planet.infrastructure.Count + " / " + planet.colonies.Count * 6 + " built)";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				//listing
				y += yOffset / 4;
				xStart = x;
				yStart = y;
				for (int i = 0; i < territoryIcon.Count; i++)
				{
					DrawTerritoryIcon(alpha, xOffset, yOffset, ref x, ref y, i);
				}
				x = xStart;
				// Three territory icons per row: 7 icons take 3 rows of icon height plus yOffset /
				// 3 for each of the 2 full rows.
				y = yStart + (int)Math.Ceiling(((float)territoryIcon.Count / 3.0f)) * territoryIcon[0].bounds.Height;
				y += yOffset / 3 * (int)(territoryIcon.Count / 3f);
				//end listing
			}

			if (orbitalIcon.Count > 0)
			{
				y += yOffset / 2;
				territoryHeader.Move(x, y - scrollbarBuilding.moduleListScrollOffset);
				territoryHeader.text = "Orbital Satellites:";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				//listing
				y += yOffset / 4;
				y += yOffset / 4;
				xStart = x;
				yStart = y;
				for (int i = 0; i < orbitalIcon.Count; i++)
				{
					DrawOrbitalIcon(alpha, xOffset, yOffset, ref x, ref y, i);
				}
				x = xStart;
				y = yStart + (int)Math.Ceiling(((float)orbitalIcon.Count / 3.0f)) * orbitalIcon[0].bounds.Height;
				y += yOffset / 3 * (int)(orbitalIcon.Count / 4f);
				//end listing
			}
			if (stationIcon.Count > 0)
			{
				y += yOffset / 2;
				territoryHeader.Move(x, y - scrollbarBuilding.moduleListScrollOffset);
				int numBarracks = 0;
				// The starbase header counts 1 when the planet has a starbase and 0 otherwise.
				if (planet.hasStarbase)
					numBarracks = 1;
				territoryHeader.text = "Starbases: (" + numBarracks + " / 1 built)";
				territoryHeader.Draw(0.75f * alpha, 0);
				y += territoryHeader.bounds.Height;
				//listing
				y += yOffset / 4;
				y += yOffset / 4;
				xStart = x;
				yStart = y;
				for (int i = 0; i < stationIcon.Count; i++)
				{
					DrawStationIcon(alpha, xOffset, yOffset, ref x, ref y, i);
				}
				x = xStart;
				y = yStart + (int)Math.Ceiling(((float)stationIcon.Count / 3.0f)) * stationIcon[0].bounds.Height;
				y += yOffset / 3 * (int)(stationIcon.Count / 4f);
				//end listing
			}
			// City icons are drawn only when the owning race can found land colonies.
			if (cityIcon.Count > 0 && Level.races[planet.owner].enableLandColony)
			{
				y += yOffset / 2;
				territoryHeader.Move(x, y - scrollbarBuilding.moduleListScrollOffset);
				territoryHeader.text = "Build New City: (" + planet.colonies.Count + " / " + planet.maxColonies + " built)";
				territoryHeader.Draw(0.75f * alpha,  0);
				y += territoryHeader.bounds.Height;
				//listing
				y += yOffset / 4;
				y += yOffset / 4;
				xStart = x;
				yStart = y;
				for (int i = 0; i < cityIcon.Count; i++)
				{
					DrawCityIcon(alpha, xOffset, yOffset, ref x, ref y, i);
				}
				x = xStart;
				y = yStart + (int)Math.Ceiling(((float)cityIcon.Count / 3.0f)) * cityIcon[0].bounds.Height;
				y += yOffset / 3 * (int)(cityIcon.Count / 4f);
				//end listing
			}

			//3D UI icons
			SpriteBatchXNA.End();
			// Models are drawn outside the sprite batch with the stencil-using state set, so they
			// are masked to the panel like the sprites.
			GraphicsStates.SetState(GraphicsStates.State.StencilUseAlphaBlend);
			for (int i = 0; i < territoryIcon.Count; i++)
			{
				Infrastructure infra = (Infrastructure)territoryIcon[i].tag;
				Vector2 pos = new Vector2(territoryIcon[i].bounds.Center.X, territoryIcon[i].bounds.Center.Y);
				float fac = 3.0f;
				// Single-square buildings are drawn with a scale factor of 4 instead of 3.
				if (infra.building.sizeInSquares == 1.0f)
					fac = 4.0f;
				Shared.DrawBuilding2D(PlanetScreen.instance.cameraPlanetBuffer, alpha, infra.building, pos, fac, planet, 1.0f/Shared.uiScale);
			}
			for (int i = 0; i < orbitalIcon.Count; i++)
			{
				Infrastructure infra = (Infrastructure)orbitalIcon[i].tag;
				Vector2 pos = new Vector2(orbitalIcon[i].bounds.Center.X, orbitalIcon[i].bounds.Center.Y);
				string ship = "???";
				if (infra.building.shipInFleetCombat != null && infra.building.shipInFleetCombat.Count > 0)
				{
					ship = infra.building.shipInFleetCombat[0];
				}
				// Satellite models come from the building's original owner when it has one,
				// otherwise from the planet's owner; icons whose ship design cannot be found get
				// no model.
				int otherRace = planet.owner;
				if (infra.building.originalOwner >= 0)
				{
					otherRace = infra.building.originalOwner;
				}
				Ship shipDesign = Level.races[otherRace].FindShipDesign(ship);
				if (shipDesign == null)
					continue;
				shipDesign.Draw2D(PlanetScreen.instance.cameraPlanetBuffer, pos, Vector3.Zero, 0.04f, alpha);
			}

			for (int i = 0; i < stationIcon.Count; i++)
			{
				Infrastructure infra = (Infrastructure)stationIcon[i].tag;
				Vector2 pos = new Vector2(stationIcon[i].bounds.Center.X, stationIcon[i].bounds.Center.Y);
				string ship = "???";
				if (infra.building.shipInFleetCombat != null && infra.building.shipInFleetCombat.Count > 0)
				{
					ship = infra.building.shipInFleetCombat[0];
				}
				int otherRace = planet.owner;
				if (infra.building.originalOwner >= 0)
				{
					otherRace = infra.building.originalOwner;
				}
				Ship shipDesign = Level.races[otherRace].FindShipDesign(ship);
				if (shipDesign == null)
					continue;
				// Starbase models are raised by an eighth of the icon height and drawn slightly
				// smaller than satellites.
				shipDesign.Draw2D(PlanetScreen.instance.cameraPlanetBuffer, new Vector2(pos.X, pos.Y - stationIcon[i].bounds.Height/8), Vector3.Zero, 0.035f, alpha);
			}
			if (cityIcon.Count > 0 && Level.races[planet.owner].enableLandColony)
			{
				for (int i = 0; i < cityIcon.Count; i++)
				{
					Vector2 pos = new Vector2(cityIcon[i].bounds.Center.X, cityIcon[i].bounds.Center.Y);
					if (citymodel == null)
						FindCityModel();
					Shared.DrawBuilding2D(PlanetScreen.instance.cameraPlanetBuffer, alpha, citymodel, pos, 3.0f, planet, 1.0f);
				}
			}

			//more HUD overlaying icons, this needs to be done later in order to make them draw on top of 3D models
			SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend);
			Color tempWhite = alphaWhite;
			Color tempRed = alphaRed;
			for (int i = 0; i < territoryIcon.Count; i++)
			{
				tempWhite = alphaWhite;
				tempRed = alphaRed;
				// Greyed icons get their text colours dimmed to 70 percent.
				if (territoryIcon[i].grayedOut)
				{
					tempWhite = new Color(alphaWhite.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, alpha));
					tempRed = new Color(alphaRed.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, alpha));
				}
				DrawTerritoryIconInsides(alpha, xOffset, yOffset, tempWhite, tempRed, (Infrastructure)territoryIcon[i].tag, i);
			}
			if (cityIcon.Count > 0 && Level.races[planet.owner].enableLandColony)
			{
				for (int i = 0; i < cityIcon.Count; i++)
				{
					tempWhite = alphaWhite;
					tempRed = alphaRed;
					if (cityIcon[i].grayedOut)
					{
						tempWhite = new Color(alphaWhite.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, alpha));
						tempRed = new Color(alphaRed.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, alpha));
					}
					DrawCityIconInsides(alpha, xOffset, yOffset, tempWhite, tempRed, i);
				}
			}
			for (int i = 0; i < stationIcon.Count; i++)
			{
				tempWhite = alphaWhite;
				tempRed = alphaRed;
				if (stationIcon[i].grayedOut)
				{
					tempWhite = new Color(alphaWhite.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, alpha));
					tempRed = new Color(alphaRed.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, alpha));
				}
				DrawStationIconInsides(alpha, xOffset, yOffset, tempWhite, tempRed, (Infrastructure)stationIcon[i].tag, i);
			}
			for (int i = 0; i < orbitalIcon.Count; i++)
			{
				tempWhite = alphaWhite;
				tempRed = alphaRed;
				if (orbitalIcon[i].grayedOut)
				{
					tempWhite = new Color(alphaWhite.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, alpha));
					tempRed = new Color(alphaRed.ToVector4() * new Vector4(0.7f, 0.7f, 0.7f, alpha));
				}
				DrawOrbitalIconInsides(alpha, xOffset, yOffset, alphaWhite, alphaRed, (Infrastructure)orbitalIcon[i].tag, i);
			}
		}

		/// <summary>
		/// Moves road icon i into its slot and draws that road type's texture rotated 85 degrees
		/// across the tile, the road's name, and the metal and money costs in red when
		/// unaffordable. The road currently being placed gets a blue overlay. After every fourth
		/// icon y moves down a row.
		/// </summary>
		void DrawRoadIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			roadIcon[i].Move(x, y - scrollbarBuilding.moduleListScrollOffset);
			Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
			Color dark = new Color(1f, 1f, 1f, alpha);
			Color ldark = new Color(1f, 1f, 1f, alpha * 0.7f);
			if (roadIcon[i].grayedOut)
			{
				dark = new Color(dark.ToVector4() * 0.75f);
			}
			Road road = (Road)roadIcon[i].tag;
			Texture2D tex = null;
			if (road.type == Road.RoadType.Road)
				tex = PlanetScreen.instance.roadHandler.roadTexture;
			else if (road.type == Road.RoadType.Railway)
				tex = PlanetScreen.instance.roadHandlerRailway.roadTexture;
			else if (road.type == Road.RoadType.SealedTube)
				tex = PlanetScreen.instance.roadHandlerTube.roadTexture;
			else if (road.type == Road.RoadType.UnderGround)
				tex = PlanetScreen.instance.roadHandlerUnderground.roadTexture;
			else if (road.type == Road.RoadType.Teleporter)
				tex = PlanetScreen.instance.roadHandlerTeleporter.roadTexture;
			SpriteBatchXNA.Draw(tex, new Rectangle(roadIcon[i].bounds.Center.X, roadIcon[i].bounds.Y + roadIcon[i].bounds.Height / 2, roadIcon[i].bounds.Width, roadIcon[i].bounds.Height), new Rectangle(0, 0, tex.Width, tex.Height), dark, MathHelper.ToRadians(85), new Vector2(tex.Width / 2, tex.Height / 2), SpriteEffects.FlipHorizontally, 0);

			roadIcon[i].Draw(alpha, 0);
			Shared.DrawText(10.0f, true, Road.names[road.type], new Vector2(roadIcon[i].bounds.Center.X, roadIcon[i].bounds.Y + roadIcon[i].bounds.Height / 20), dark, Shared.CentreAxis.xAxis, true);


			int posx = roadIcon[i].bounds.X + roadIcon[i].bounds.Width / 10;
			int ypos = roadIcon[i].bounds.Bottom - (int)(metalIcon.finalBounds.Height * 0.45f);
			Color c;
			if (road.costMetal > 0)
			{
				if (planet.metalStored < road.costMetal)
				{
					c = red;
				}
				else
				{
					c = dark;
				}
				SpriteBatchXNA.Draw(metalIcon.whiteImage, new Rectangle(posx, ypos, metalIcon.finalBounds.Width / 3, metalIcon.finalBounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + road.costMetal, new Vector2(posx + metalIcon.finalBounds.Width * 0.35f, ypos + metalIcon.finalBounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
			posx = roadIcon[i].bounds.Center.X + roadIcon[i].bounds.Width / 10;
			c = dark;
			if (road.costMoney > 0)
			{
				if (Level.races[Level.myRace].spaceMoney < road.costMoney)
				{
					c = red;
				}
				else
				{
					c = dark;
				}
				SpriteBatchXNA.Draw(moneyIcon.whiteImage, new Rectangle(posx, ypos, moneyIcon.bounds.Width / 3, moneyIcon.bounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + road.costMoney, new Vector2(posx + moneyIcon.bounds.Width * 0.35f, ypos + moneyIcon.bounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
			if (PlanetScreen.instance.roadBeingPlaced != null && PlanetScreen.instance.roadBeingPlaced.type == road.type)
			{
				roadIcon[i].Draw(Shared.blue, Shared.blue, 0);
			}
			if ((i + 1) % 4 == 0)
			{
				y += roadIcon[i].bounds.Height;
				y += hei / 3;
				x -= (roadIcon[i].bounds.Width + wid / 2) * 2;
			}
			else
			{
				x += (roadIcon[i].bounds.Width + wid / 2);
			}
		}

		/// <summary>
		/// Moves territory icon i into its grid slot, refreshes its building against this planet
		/// with Building.Update and draws the frame; the name and costs are drawn later by
		/// DrawTerritoryIconInsides. Three icons per row: after every third, y moves down and x
		/// goes back two steps.
		/// </summary>
		void DrawTerritoryIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			territoryIcon[i].Move(x, y - scrollbarBuilding.moduleListScrollOffset);
			Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
			Color dark = new Color(1f, 1f, 1f, alpha);
			Color ldark = new Color(1f, 1f, 1f, alpha * 0.7f);
			if (territoryIcon[i].grayedOut)
			{
				dark = new Color(dark.ToVector4() * 0.75f);
			}
			Infrastructure infra = (Infrastructure)territoryIcon[i].tag;
			Road road = null;
			for (int j = 0; j < planet.roads.Count; j++)
			{
				if (planet.roads[j].linkedInfrastructureIndex == i)
				{
					road = planet.roads[j];
				}
			}

			int vents = 0;
			for (int j = 0; j < planet.infrastructure.Count; j++)
			{
				if (planet.infrastructure[j].building.geothermal)
				{
					vents++;
				}
			}

			infra.building.Update(planet, infra.sq, null, true);
			territoryIcon[i].Draw(alpha, 0);


			if ((i + 1) % 3 == 0)
			{
				y += territoryIcon[i].bounds.Height;
				y += hei / 3;
				x -= (territoryIcon[i].bounds.Width + wid / 2 + wid / 4) * 2;
			}
			else
			{
				x += (territoryIcon[i].bounds.Width + wid / 2 + wid / 4);
			}
		}
		/// <summary>
		/// Writes the infrastructure name across the top quarter of territory icon i and its metal
		/// and money costs along the bottom, each in red when the planet's metal or the race's
		/// money is short. Costs of zero are not shown.
		/// </summary>
		public void DrawTerritoryIconInsides(float alpha, int wid, int hei, Color white, Color red, Infrastructure inf, int i)
		{
			int xpos = territoryIcon[i].bounds.Width / 20;
			int ypos = territoryIcon[i].bounds.Height / 20;
			Rectangle rect = new Rectangle(territoryIcon[i].bounds.X + xpos, territoryIcon[i].bounds.Y + ypos, territoryIcon[i].bounds.Width - xpos * 2, territoryIcon[i].bounds.Height / 4);
			Shared.DrawTextInBox(10.0f, true, inf.name, rect, white, Shared.CentreAxis.xAxis, true);

			xpos = territoryIcon[i].bounds.X + wid * 2 / 3;
			ypos = territoryIcon[i].bounds.Bottom - (int)(metalIcon.finalBounds.Height * 0.45f);
			Color c = white;
			if (inf.costMetal > 0)
			{
				if (planet.metalStored < inf.costMetal)
				{
					c = red;
				}
				else
				{
					c = white;
				}
				SpriteBatchXNA.Draw(metalIcon.whiteImage, new Rectangle(xpos, ypos, metalIcon.finalBounds.Width / 3, metalIcon.finalBounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + inf.costMetal, new Vector2(xpos + metalIcon.finalBounds.Width / 3f, ypos + metalIcon.finalBounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
			xpos = (int)(territoryIcon[i].bounds.Center.X + moneyIcon.bounds.Width / 6f);
			c = white;
			if (inf.costMoney > 0)
			{
				if (Level.races[Level.myRace].spaceMoney < inf.costMoney)
				{
					c = red;
				}
				else
				{
					c = white;
				}
				SpriteBatchXNA.Draw(moneyIcon.whiteImage, new Rectangle(xpos, ypos, moneyIcon.bounds.Width / 3, moneyIcon.bounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + inf.costMoney, new Vector2(xpos + moneyIcon.bounds.Width / 3.0f, ypos + moneyIcon.bounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
		}

		/// <summary>
		/// Places orbital icon i like DrawTerritoryIcon, and recomputes its grey state from
		/// planet.CanBuildMore, which HandleInfrastructureTab then uses to accept or ignore clicks.
		/// </summary>
		void DrawOrbitalIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			orbitalIcon[i].Move(x, y - scrollbarBuilding.moduleListScrollOffset);
			Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
			Color dark = new Color(1f, 1f, 1f, alpha);
			Color ldark = new Color(1f, 1f, 1f, alpha * 0.7f);
			Infrastructure infra = (Infrastructure)orbitalIcon[i].tag;
			Road road = null;
			for (int j = 0; j < planet.roads.Count; j++)
			{
				if (planet.roads[j].linkedInfrastructureIndex == i)
				{
					road = planet.roads[j];
				}
			}
			
			orbitalIcon[i].grayedOut = false;
			infra.building.Update(planet, infra.sq, null, true);
			if (!planet.CanBuildMore(infra))
			{
				orbitalIcon[i].grayedOut = true;
			}
			
			if (orbitalIcon[i].grayedOut)
			{
				dark = new Color(dark.ToVector4() * 0.75f);
			}
			orbitalIcon[i].Draw(alpha, 0);
			
			if ((i + 1) % 3 == 0)
			{
				y += orbitalIcon[i].bounds.Height;
				y += hei / 3;
				x -= (orbitalIcon[i].bounds.Width + wid / 2 + wid / 4) * 2;
			}
			else
			{
				x += (orbitalIcon[i].bounds.Width + wid / 2 + wid / 4);
			}
		}

		/// <summary>
		/// Same layout as DrawTerritoryIconInsides, using the bounds of orbital icon i.
		/// </summary>
		public void DrawOrbitalIconInsides(float alpha, int wid, int hei, Color white, Color red, Infrastructure inf, int i)
		{
			int xpos = orbitalIcon[i].bounds.Width / 20;
			int ypos = orbitalIcon[i].bounds.Height / 20;
			Rectangle rect = new Rectangle(orbitalIcon[i].bounds.X + xpos, orbitalIcon[i].bounds.Y + ypos, orbitalIcon[i].bounds.Width - xpos * 2, orbitalIcon[i].bounds.Height / 4);
			Shared.DrawTextInBox(10.0f, true, inf.name, rect, white, Shared.CentreAxis.xAxis, true);

			xpos = orbitalIcon[i].bounds.X + wid * 2 / 3;
			ypos = orbitalIcon[i].bounds.Bottom - (int)(metalIcon.finalBounds.Height * 0.45f);
			Color c = white;
			if (inf.costMetal > 0)
			{
				if (planet.metalStored < inf.costMetal)
				{
					c = red;
				}
				else
				{
					c = white;
				}
				SpriteBatchXNA.Draw(metalIcon.whiteImage, new Rectangle(xpos, ypos, metalIcon.finalBounds.Width / 3, metalIcon.finalBounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + inf.costMetal, new Vector2(xpos + metalIcon.finalBounds.Width / 3f, ypos + metalIcon.finalBounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
			xpos = (int)(orbitalIcon[i].bounds.Center.X + moneyIcon.bounds.Width / 6f);
			c = white;
			if (inf.costMoney > 0)
			{
				if (Level.races[Level.myRace].spaceMoney < inf.costMoney)
				{
					c = red;
				}
				else
				{
					c = white;
				}
				SpriteBatchXNA.Draw(moneyIcon.whiteImage, new Rectangle(xpos, ypos, moneyIcon.bounds.Width / 3, moneyIcon.bounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + inf.costMoney, new Vector2(xpos + moneyIcon.bounds.Width / 3.0f, ypos + moneyIcon.bounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
		}

		/// <summary>
		/// Places starbase icon i; a shipyard-type starbase greys once the planet already has a
		/// starbase, which blocks its clicks in HandleInfrastructureTab.
		/// </summary>
		void DrawStationIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			stationIcon[i].Move(x, y - scrollbarBuilding.moduleListScrollOffset);
			Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
			Color dark = new Color(1f, 1f, 1f, alpha);
			Color ldark = new Color(1f, 1f, 1f, alpha * 0.7f);
			Infrastructure infra = (Infrastructure)stationIcon[i].tag;
			Road road = null;
			for (int j = 0; j < planet.roads.Count; j++)
			{
				if (planet.roads[j].linkedInfrastructureIndex == i)
				{
					road = planet.roads[j];
				}
			}
			
			stationIcon[i].grayedOut = false;
			infra.building.Update(planet, infra.sq, null, true);
			if (infra.building.orbitalType == Building.OrbitalType.Shipyard)
			{
				if (planet.hasStarbase)
					stationIcon[i].grayedOut = true;
			}
			
			if (stationIcon[i].grayedOut)
			{
				dark = new Color(dark.ToVector4() * 0.75f);
			}
			stationIcon[i].Draw(alpha, 0);
			
			if ((i + 1) % 3 == 0)
			{
				y += stationIcon[i].bounds.Height;
				y += hei / 3;
				x -= (stationIcon[i].bounds.Width + wid / 2 + wid / 4) * 2;
			}
			else
			{
				x += (stationIcon[i].bounds.Width + wid / 2 + wid / 4);
			}
		}

		/// <summary>
		/// Same layout as the territory version, but the metal cost starts half the spacing width
		/// in and the money cost sits nearer the centre.
		/// </summary>
		public void DrawStationIconInsides(float alpha, int wid, int hei, Color white, Color red, Infrastructure inf, int i)
		{
			int xpos = stationIcon[i].bounds.Width / 20;
			int ypos = stationIcon[i].bounds.Height / 20;
			Rectangle rect = new Rectangle(stationIcon[i].bounds.X + xpos, stationIcon[i].bounds.Y + ypos, stationIcon[i].bounds.Width - xpos * 2, stationIcon[i].bounds.Height / 4);
			Shared.DrawTextInBox(10.0f, true, inf.name, rect, white, Shared.CentreAxis.xAxis, true);

			xpos = stationIcon[i].bounds.X + wid * 2 / 4;
			ypos = stationIcon[i].bounds.Bottom - (int)(metalIcon.finalBounds.Height * 0.45f);
			Color c = white;
			if (inf.costMetal > 0)
			{
				if (planet.metalStored < inf.costMetal)
				{
					c = red;
				}
				else
				{
					c = white;
				}
				SpriteBatchXNA.Draw(metalIcon.whiteImage, new Rectangle(xpos, ypos, metalIcon.finalBounds.Width / 3, metalIcon.finalBounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + inf.costMetal, new Vector2(xpos + metalIcon.finalBounds.Width / 3f, ypos + metalIcon.finalBounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
			xpos = (int)(stationIcon[i].bounds.Center.X + moneyIcon.bounds.Width / 12f);
			c = white;
			if (inf.costMoney > 0)
			{
				if (Level.races[Level.myRace].spaceMoney < inf.costMoney)
				{
					c = red;
				}
				else
				{
					c = white;
				}
				SpriteBatchXNA.Draw(moneyIcon.whiteImage, new Rectangle(xpos, ypos, moneyIcon.bounds.Width / 3, moneyIcon.bounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + inf.costMoney, new Vector2(xpos + moneyIcon.bounds.Width / 3.0f, ypos + moneyIcon.bounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
		}

		/// <summary>
		/// Places blueprint icon i and sets its grey flag: grey when money or metal is short, when
		/// the planet is under civilian control, or when all city slots are used.
		/// HandleInfrastructureTab reads the flag on the next click.
		/// </summary>
		void DrawCityIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
			Color dark = new Color(1f, 1f, 1f, alpha);
			Color ldark = new Color(1f, 1f, 1f, alpha * 0.7f);
			if (cityIcon[i].grayedOut)
			{
				dark = new Color(dark.ToVector4() * 0.75f);
			}
			ColonyBlueprint blueprint = null;
			int metalCost = 0;
			int moneyCost = 0;


			blueprint = (ColonyBlueprint)cityIcon[i].tag;
			// A city's metal price is the blueprint's build cost plus the race's base colony metal
			// cost: 300 + 200 gives 500.
			metalCost = blueprint.buildCost + Level.races[Level.myRace].colonyCostInMetal;
			moneyCost = Level.races[Level.myRace].colonyCostInMoney;

			Color c = dark;
			cityIcon[i].grayedOut = false;
			if (Level.races[Level.myRace].spaceMoney < moneyCost || planet.metalStored < metalCost)
			{
				cityIcon[i].grayedOut = true;
			}
			if (planet.underCivilianControl)
			{
				cityIcon[i].grayedOut = true;
			}
			if (!(planet.colonies.Count < planet.maxColonies))
			{
				cityIcon[i].grayedOut = true;
			}

			cityIcon[i].Move(x, y - scrollbarBuilding.moduleListScrollOffset);
			cityIcon[i].Draw(c, c, 0);

			if ((i + 1) % 3 == 0)
			{
				y += cityIcon[i].bounds.Height;
				y += hei / 3;
				x -= (cityIcon[i].bounds.Width + wid / 2 + wid / 4) * 2;
			}
			else
			{
				x += (cityIcon[i].bounds.Width + wid / 2 + wid / 4);
			}
		}
		/// <summary>
		/// Writes the blueprint name and the same combined metal and money prices as DrawCityIcon,
		/// each in red when unaffordable.
		/// </summary>
		public void DrawCityIconInsides(float alpha, int wid, int hei, Color white, Color red, int i)
		{
			ColonyBlueprint blueprint = null;
			int metalCost = 0;
			int moneyCost = 0;

			blueprint = (ColonyBlueprint)cityIcon[i].tag;
			metalCost = blueprint.buildCost + Level.races[Level.myRace].colonyCostInMetal;
			moneyCost = Level.races[Level.myRace].colonyCostInMoney;
			
			int xpos = cityIcon[i].bounds.Width / 20;
			int ypos = cityIcon[i].bounds.Height / 20;
			Rectangle rect = new Rectangle(cityIcon[i].bounds.X + xpos, cityIcon[i].bounds.Y + ypos, cityIcon[i].bounds.Width - xpos * 2, cityIcon[i].bounds.Height / 4);
			Shared.DrawTextInBox(10.0f, true, blueprint.GetBlueprintName(), rect, white, Shared.CentreAxis.xAxis, true);
			
			xpos = cityIcon[i].bounds.X + cityIcon[i].bounds.Width / 10;
			ypos = cityIcon[i].bounds.Bottom - (int)(metalIcon.finalBounds.Height * 0.45f);
			Color c = white;
			if (metalCost > 0)
			{
				if (planet.metalStored < metalCost)
				{
					c = red;
				}
				else
				{
					c = white;
				}
				SpriteBatchXNA.Draw(metalIcon.whiteImage, new Rectangle(xpos, ypos, metalIcon.finalBounds.Width / 3, metalIcon.finalBounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + metalCost, new Vector2(xpos + metalIcon.finalBounds.Width * 0.35f, ypos + metalIcon.finalBounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
			}
			xpos = cityIcon[i].bounds.Center.X + cityIcon[i].bounds.Width / 10;
			c = white;
			if (moneyCost > 0)
			{
				if (Level.races[Level.myRace].spaceMoney < moneyCost)
				{
					c = red;
				}
				else
				{
					c = white;
				}
				Shared.DrawText(10.0f, true, "" + moneyCost, new Vector2(xpos + moneyIcon.bounds.Width * 0.35f, ypos + moneyIcon.bounds.Height / 6), c, Shared.CentreAxis.yAxis, true);
				SpriteBatchXNA.Draw(moneyIcon.whiteImage, new Rectangle(xpos, ypos, moneyIcon.bounds.Width / 3, moneyIcon.bounds.Height / 3), c);
				Shared.DrawText(10.0f, true, "" + moneyCost, new Vector2(xpos + moneyIcon.bounds.Width * 0.35f, ypos + moneyIcon.bounds.Height / 6), c, Shared.CentreAxis.yAxis);
			}
		}

		/// <summary>
		/// Draws city slot i of the Stats tab. An empty slot reads No City; a filled slot shows the
		/// blueprint name or the race demonym followed by City in the colony owner's colour, the
		/// blueprint shortcut in its top-right corner and a race hex portrait. Four slots per row.
		/// </summary>
		void DrawExistingCityIcon(float alpha, int wid, int hei, ref int x, ref int y, int i)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
			Color dark = new Color(1f, 1f, 1f, alpha);
			Color ldark = new Color(1f, 1f, 1f, alpha * 0.7f);

			Colony col = null;
			ColonyBlueprint blueprint = null;
			Color c = dark;
			if (planet.colonies.Count > i)
			{
				col = planet.colonies[i];
				blueprint = col.blueprint;
				c = Level.races[planet.colonies[i].owner].colour;
			}
			int rarg = 4;
			ColouredUIElement overrider = tinyTerritoryIcon;
			float font = 10.0f;
			// Each call copies the tiny territory tile's image and size into the slot, so
			// shortcuts always match that tile whatever size they were created with.
			cityShortcutIcon[i].whiteImage = overrider.whiteImage;
			cityShortcutIcon[i].mouseoverImage = overrider.mouseoverImage;
			cityShortcutIcon[i].bounds = new Rectangle(overrider.bounds.X, overrider.bounds.Y, overrider.bounds.Width, overrider.bounds.Height);
			// Empty slots are greyed and, in HandleStatsTab, ignore clicks.
			cityShortcutIcon[i].grayedOut = (col == null);
			cityShortcutIcon[i].Move(x, y - scrollbarStats.moduleListScrollOffset);
			cityShortcutIcon[i].Draw(dark, dark, 0);
			cityShortcutBlueprintIcon[i].grayedOut = false;
			if (col != null)
			{
				cityShortcutBlueprintIcon[i].Move(cityShortcutIcon[i].bounds.Right - cityShortcutBlueprintIcon[i].bounds.Width, cityShortcutIcon[i].bounds.Top);
				cityShortcutBlueprintIcon[i].Draw(dark, dark, 0);
			}

			Rectangle rect = new Rectangle(cityShortcutIcon[i].bounds.X + cityShortcutIcon[i].bounds.Width / 16, cityShortcutIcon[i].bounds.Bottom - cityShortcutIcon[i].bounds.Height / 3, cityShortcutIcon[i].bounds.Width - cityShortcutIcon[i].bounds.Width / 8, cityShortcutIcon[i].bounds.Height / 3);
			if (col == null)
			{
				Shared.DrawTextInBox(font, true, "No City", cityShortcutIcon[i].bounds, ldark, Shared.CentreAxis.bothAxes, true);
			}
			else
			{
				if (blueprint == null)
				{
					Shared.DrawTextInBox(font, true, Level.races[planet.owner].demonym + " City", rect, c, Shared.CentreAxis.bothAxes, true);
				}
				else
				{
					Shared.DrawTextInBox(font, true, blueprint.blueprintName, rect, c, Shared.CentreAxis.bothAxes, true);
				}

				// The portrait follows the colony's buildings: any research labs pick the
				// scientist, otherwise barracks or factories pick the soldier, otherwise the
				// diplomat.
				ColouredUIElement img = Race.raceImages[Level.races[col.owner].name].smallhexDiplomat;
				if (col.numResearchLabs > 0)
				{
					img = Race.raceImages[Level.races[col.owner].name].smallhexScientist;
				} else if (col.numBarracks > 0)
				{
					img = Race.raceImages[Level.races[col.owner].name].smallhexSoldier;
				} else if (col.numFactories > 0)
				{
					img = Race.raceImages[Level.races[col.owner].name].smallhexSoldier;
				}

				img.Move(cityShortcutIcon[i].bounds.Center.X, cityShortcutIcon[i].bounds.Center.Y - cityShortcutIcon[i].bounds.Height / 8);
				img.Centre();
				img.Draw(dark, dark, 0);
			}



			// After every fourth slot y moves down a row and x returns three steps to the row
			// start.
			if ((i + 1) % rarg == 0)
			{
				y += overrider.bounds.Height;
				y += hei / 3;
				x -= (overrider.bounds.Width + wid / 4) * (rarg - 1);
			}
			else
			{
				x += (overrider.bounds.Width + wid / 4);
			}
		}

		/// <summary>
		/// Draws one stat row: the stat icon at the left, a bar from the icon's centre to near the
		/// screen edge holding the stat's name, and the shared number hex at the bar's right end
		/// holding its value. Every value is computed on each call and the icon's tag picks which
		/// to show. Advances y by one hex height.
		/// </summary>
		void DrawStatEconomyIcon(float alpha, int wid, int hei, ref int x, ref int y, int i, ColouredUIElement icon)
		{
			if (planet == null || (planet != null && planet.owner != Level.myRace))
				return;
			Color red = new Color(0.75f, 0.4f, 0.4f, alpha);
			Color dark = new Color(1f, 1f, 1f, alpha);
			Color ldark = new Color(1f, 1f, 1f, alpha * 0.7f);
			Color gray = new Color(0.5f, 0.5f, 0.5f, alpha);

			Colony col = null;
			ColonyBlueprint blueprint = null;
			Color c = dark;
			c = Level.races[planet.owner].colour;
			int rarg = 3;

			// numberhex is shared by all rows; it is first moved to place the icon, then moved to
			// the bar's right end for the value.
			ColouredUIElement overrider = numberhex;
			string text = "TEXT";
			float font = 12.0f;
			float bigfont = 12.0f;
			icon.grayedOut = false;
			icon.mouseoverOnActivated = true;
			icon.activated = false;
			overrider.grayedOut = false;
			overrider.mouseoverOnActivated = true;
			overrider.activated = false;
			//centre on header text
			overrider.Move(x + overrider.bounds.Width / 4, y - scrollbarStats.moduleListScrollOffset);
			icon.bounds = overrider.bounds;
			StatType type = (StatType)icon.tag;


			int xOff = (int)(Shared.uiScale * 10.0f);
			// The bar starts at the hex centre and stops a hex width and a quarter short of the
			// screen's right edge.
			Rectangle textRect = new Rectangle(overrider.bounds.Center.X, overrider.bounds.Y + overrider.bounds.Height/6, GameOptions.screenWidth - overrider.bounds.Center.X - overrider.bounds.Width / 2 - overrider.bounds.Width / 4, overrider.bounds.Height - overrider.bounds.Height / 3);
			SpriteBatchXNA.Draw(header.whiteImage, textRect, dark);

			icon.Draw(dark, dark, 0);
			
			overrider.Move(textRect.Right - overrider.bounds.Width/2, overrider.bounds.Y);
			
			
			overrider.grayedOut = false;
			//overide text drawing
			Color dark2 = dark;
			// Black market income sums the energy, food and metal market earnings, each truncated
			// separately.
			int BlueMarketIncome = (int)planet.moneyFromEnergyMarket + (int)planet.moneyFromFoodMarket + (int)planet.moneyFromMetalMarket;
			// Citizen tax is GDP times the race's GDP tax percentage with integer division: 5000
			// GDP at 20 gives 1000.
			int CitizenTax = planet.totalGDP * Level.races[planet.owner].taxFromGDP / 100;
			// ByteCoin income is what remains of planet.tax after citizen tax: a tax of 1300 with
			// 1000 citizen tax shows 300.
			int BytecoinMiningIncome = (int)(planet.tax - CitizenTax);
			// Civil unrest is shown in tenths: a level of 45 shows 4.
			int CivilUnrestLevel = planet.civilUnrestLevel / 10;
			// Export and upkeep costs are negated so they display as negative numbers.
			int ExportCosts = -(int)planet.tradeRouteCost;
			int HomeworldBonus = Level.races[planet.owner].baseTaxRate;
			int IndustrialTax = planet.CalculateMoneyFromIndustryTax();
			int UpkeepCosts = -planet.upkeep;
			int NetIncome = planet.CalculateSpaceMoneyPerTurn();
			int PlanetMorale = planet.moraleIncrease + planet.permanentBonusMorale;
			int PlanetPopulation = planet.populationStored;
			int PlanetResearch = (int)planet.researchPerTurn;
			int PlanetSpyDefense = planet.spyDefense;
			int PlanetSecurity = planet.securityIncrease + planet.permanentBonusSecurity;
			int PlanetHealth = (int)planet.hospitalIncrease + planet.permanentBonusHealth;
			int PlanetGroundCombat = Level.races[planet.owner].groundCombatBonusRace + Level.races[planet.owner].groundCombatBonusTech;

			// Only net income changes colour: its hex is red at zero or below and white above;
			// every other stat uses grey.
			if (type == StatType.NetIncome)
			{
				if (NetIncome > 0)
				{
					overrider.Draw(dark, dark, 0);
				}
				else
				{
					overrider.Draw(red, red, 0);
				}
			}
			else
			{
				overrider.Draw(gray, gray, 0);
			}
			// Population above 999 is shortened to thousands with one truncated decimal: 12345
			// gives 12.3k.
			text = "" + PlanetPopulation;
			if (PlanetPopulation > 999)
				text = "" + (int)(PlanetPopulation/1000) + "." + (int)(((float)PlanetPopulation /1000f)%1 * 10) + "k";
			Rectangle mainRect = textRect;
			if (type == StatType.BlackMarket)
			{
				Shared.DrawTextInBox(font, true, "Black Market", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.BytecoinMining)
			{
				Shared.DrawTextInBox(font, true, "ByteCoin Mining", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.CitizenTax)
			{
				Shared.DrawTextInBox(font, true, "Citizen Tax", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.CivilUnrest)
			{
				Shared.DrawTextInBox(font, true, "Civil Unrest", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.ExportCosts)
			{
				Shared.DrawTextInBox(font, true, "Export Costs", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Homeworld)
			{
				Shared.DrawTextInBox(font, true, "Homeworld Bonus", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.IndustrialTax)
			{
				Shared.DrawTextInBox(font, true, "Industry Tax", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Morale)
			{
				Shared.DrawTextInBox(font, true, "Morale Bonus", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.NetIncome)
			{
				Shared.DrawTextInBox(font, true, "Net Income", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Population)
			{
				Shared.DrawTextInBox(font, true, "Total Population", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Research)
			{
				Shared.DrawTextInBox(font, true, "Research Points", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.SpyDefense)
			{
				Shared.DrawTextInBox(font, true, "Spy Defense", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.UpkeepCosts)
			{
				Shared.DrawTextInBox(font, true, "Upkeep Costs", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Security)
			{
				Shared.DrawTextInBox(font, true, "Security Bonus", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Health)
			{
				Shared.DrawTextInBox(font, true, "Health Bonus", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.GroundCombat)
			{
				Shared.DrawTextInBox(font, true, "Ground Combat", mainRect, dark2, Shared.CentreAxis.bothAxes, true);
			}
			
			Rectangle mainRectText = overrider.bounds;
			if (type == StatType.BlackMarket)
			{
				Shared.DrawTextInBox(bigfont, true, "" + BlueMarketIncome, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.BytecoinMining)
			{
				Shared.DrawTextInBox(bigfont, true, "" + BytecoinMiningIncome, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.CitizenTax)
			{
				Shared.DrawTextInBox(bigfont, true, "" + CitizenTax, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.ExportCosts)
			{
				Shared.DrawTextInBox(bigfont, true, "" + ExportCosts, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Homeworld)
			{
				Shared.DrawTextInBox(bigfont, true, "" + HomeworldBonus, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.IndustrialTax)
			{
				Shared.DrawTextInBox(bigfont, true, "" + IndustrialTax , mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.UpkeepCosts)
			{
				Shared.DrawTextInBox(bigfont, true, "" + UpkeepCosts, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.NetIncome)
			{
				Shared.DrawTextInBox(bigfont, true, "" + NetIncome, mainRectText , dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.CivilUnrest)
			{
				Shared.DrawTextInBox(bigfont, true, "" + CivilUnrestLevel, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Morale)
			{
				Shared.DrawTextInBox(bigfont, true, "" + PlanetMorale, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Population)
			{
				Shared.DrawTextInBox(bigfont, true, "" + text, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Research)
			{
				Shared.DrawTextInBox(bigfont, true, "" + PlanetResearch, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.SpyDefense)
			{
				Shared.DrawTextInBox(bigfont, true, "" + PlanetSpyDefense, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Security)
			{
				Shared.DrawTextInBox(bigfont, true, "" + PlanetSecurity, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.Health)
			{
				Shared.DrawTextInBox(bigfont, true, "" + PlanetHealth, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}
			if (type == StatType.GroundCombat)
			{
				Shared.DrawTextInBox(bigfont, true, "" + PlanetGroundCombat, mainRectText, dark, Shared.CentreAxis.bothAxes, true);
			}

			// Each stat row takes exactly one hex height with no extra spacing.
			y += overrider.bounds.Height;
		}

		internal void SmoothScroll(int scroll)
		{
			smoothScroll = true;
			smoothScrollingTo = scroll;
		}
	}

}
