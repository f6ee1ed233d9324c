/*
 * Runs the dialog shown before a fleet battle, where the player chooses how their fleet meets an
 * enemy fleet. AddFleets stores both fleets, scans the friendly fleet's start star for planets
 * owned by either side, fixes the enemy's choice at once and opens the window. MouseDown marks the
 * button under the cursor and MouseUp turns it into the player's decision; choosing attack swaps
 * the decision row for a row of planet buttons plus a back button. Once both decisions are set,
 * Animate calls StartCombat each frame, which closes the window and starts a fleet battle only for
 * some pairings. Draw renders whichever button row is active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{
	public class CombatWindow : Window
	{
        public ColouredUIElement background;
		/// <summary>
		/// The four decision buttons share one row at bounds.Bottom - 100, 140 pixels apart from
		/// Left + 240 (so at 240, 380, 520 and 660). MouseUp replaces all four with new instances
		/// when the player backs out of planet picking.
		/// </summary>
		private ColouredUIElement attackButton, defendButton, interceptButton, retreatButton;
        /// <summary>
        /// Each button is (int)(50 * 1.2f) = 60 pixels apart, at Left + 240, 300, ... 540, on the
        /// same row as the decision buttons. Button n picks planets[n - 1] of the friendly fleet's
        /// start star. Only one row is active at a time, chosen by friendlyDecision and
        /// planetToAttack.
        /// </summary>
        private ColouredUIElement planet1Button, planet2Button, planet3Button, planet4Button, planet5Button, planet6Button;
        /// <summary>
        /// Sits at Left + 240 + 6 * 60 = Left + 600, just after the sixth planet button. Pressing
        /// it leaves planet picking.
        /// </summary>
        private ColouredUIElement goBackButton;

        /// <summary>
        /// None means no choice has been made yet. Animate does nothing until both sides have left
        /// None.
        /// </summary>
        private enum CombatDecision { AttackPlanet, Defend, Intercept, Retreat, None} 

		private Texture2D imgBorder, imgOverlay, imgBackground, friendlyPicture, enemyPicture;
		private Fleet friendlyFleet, enemyFleet;
		/// <summary>
		/// enemyDecision is set once in each AddFleets call by WorkOutEnemyAIResponse.
		/// friendlyDecision changes only in MouseUp.
		/// </summary>
		private CombatDecision friendlyDecision, enemyDecision;
		private int planetOvered;
        private Star star;
        public int starNumber;
        string title, text;
        /// <summary>
        /// True when the friendly fleet's start star has at least one planet owned by the friendly
        /// or the enemy owner respectively. They grey the defend and attack buttons in Draw and
        /// steer the enemy's choice.
        /// </summary>
        bool canDefendPlanet, canAttackPlanet;
        /// <summary>
        /// planetToAttack holds 0 to 5 once a planet is picked, or -99 while attack is chosen but
        /// no planet is picked yet. As an int field it starts at 0. planetToAttackEnemy is set only
        /// when the enemy picks AttackPlanet.
        /// </summary>
        int planetToAttack, planetToAttackEnemy;
        /// <summary>
        /// Set by WorkOutChanceOfVictory and drawn as a whole percentage, truncated by the int
        /// cast.
        /// </summary>
        float winChance;

		/// <summary>
		/// The base constructor runs first, so bounds is already set when the buttons are placed
		/// relative to it. Only the decision buttons and the back button go into elements here; the
		/// planet buttons join elements only after attack is chosen.
		/// </summary>
		public CombatWindow(string windowName, int topLeftX, int topLeftY, int width, int height): base(windowName, topLeftX, topLeftY, width, height)
		{
            imgBorder = Shared.Content.Load<Texture2D>("UIimages\\Windows\\systemwindowborder");
            imgOverlay = Shared.Content.Load<Texture2D>("UIimages\\Windows\\systemwindowoverlay");
            imgBackground = Shared.Content.Load<Texture2D>("UIimages\\Windows\\systemwindowbackground");

            attackButton = new ColouredUIElement("", "Buttons\\attackPlanet", "Buttons\\attackPlanetClicked", bounds.Left + 240, bounds.Bottom - 100);
            defendButton = new ColouredUIElement("", "Buttons\\defendPlanet", "Buttons\\defendPlanetClicked", bounds.Left + 240 + 140, bounds.Bottom - 100);
            interceptButton = new ColouredUIElement("", "Buttons\\intercept", "Buttons\\interceptClicked", bounds.Left + 240 + 280, bounds.Bottom - 100);
            retreatButton = new ColouredUIElement("", "Buttons\\retreat", "Buttons\\retreatClicked", bounds.Left + 240 + 420, bounds.Bottom - 100);

            planet1Button = new ColouredUIElement("", "planeticonOff", "planeticonOn", bounds.Left + 240, bounds.Bottom - 100);
            planet2Button = new ColouredUIElement("", "planeticonOff", "planeticonOn", bounds.Left + 240 + (int)(50 * 1.2f), bounds.Bottom - 100);
            planet3Button = new ColouredUIElement("", "planeticonOff", "planeticonOn", bounds.Left + 240 + 2 * (int)(50 * 1.2f), bounds.Bottom - 100);
            planet4Button = new ColouredUIElement("", "planeticonOff", "planeticonOn", bounds.Left + 240 + 3 * (int)(50 * 1.2f), bounds.Bottom - 100);
            planet5Button = new ColouredUIElement("", "planeticonOff", "planeticonOn", bounds.Left + 240 + 4 * (int)(50 * 1.2f), bounds.Bottom - 100);
            planet6Button = new ColouredUIElement("", "planeticonOff", "planeticonOn", bounds.Left + 240 + 5 * (int)(50 * 1.2f), bounds.Bottom - 100);
            goBackButton = new ColouredUIElement("", "stariconOff", "stariconOn", bounds.Left + 240 + 6 * (int)(50 * 1.2f), bounds.Bottom - 100);

            elements.Add(attackButton);
            elements.Add(defendButton);
            elements.Add(interceptButton);
            elements.Add(retreatButton);
            elements.Add(goBackButton);

            friendlyDecision = CombatDecision.None;
            enemyDecision = CombatDecision.None;
            planetOvered = -1;
		}

		/// <summary>
		/// Must be called before Animate or Draw, since both read the fleets and the planet flags.
		/// friendlyDecision and planetToAttack are not reset here, so they keep the constructor's
		/// values or whatever an earlier use of the window left.
		/// </summary>
		public void AddFleets(Fleet friendlyFleeto, Fleet enemyFleeto)
		{
			friendlyFleet = friendlyFleeto;
			enemyFleet = enemyFleeto;

            canDefendPlanet = false;
            canAttackPlanet = false;

            // Both flags start false and can only turn true. A star whose planets are all owned by
            // neither fleet leaves both false.
            foreach (Planet p in Level.galaxy.stars[friendlyFleet.startStar].planets)
            {
                if (p.owner == friendlyFleet.owner)
                {
                    canDefendPlanet = true;
                }

                if (p.owner == enemyFleet.owner)
                {
                    canAttackPlanet = true;
                }
            }

            // The title and text name the destination star, while the planet scan above and the
            // planet buttons use the start star.
            title = "Combat at " + Level.galaxy.stars[friendlyFleet.destinationStar].name;
            text = "Our fleet has intercepted a " + Level.races[enemyFleet.owner] + " fleet at the " + Level.galaxy.stars[friendlyFleet.destinationStar].name + " system. How should we proceed?";

            // These run after the flags are set because WorkOutEnemyAIResponse reads
            // canDefendPlanet and canAttackPlanet.
            WorkOutChanceOfVictory();
            WorkOutEnemyAIResponse();
			
            friendlyPicture = Level.races[friendlyFleet.owner].images.soldier;
			enemyPicture = Level.races[enemyFleet.owner].images.soldier;
			// Draw renders the dialog only while activated is true; StartCombat clears it again.
			activated = true;
		}

        /// <summary>
        /// The enemy's answer depends only on the planet flags, in this order. If the friendly side
        /// owns a planet here, the enemy attacks it. Otherwise, if the enemy owns one, it defends.
        /// If neither owns one, it intercepts.
        /// </summary>
        private void WorkOutEnemyAIResponse()
        {
            if (canDefendPlanet)
            {
                enemyDecision = CombatDecision.AttackPlanet;

                List<int> defendablePlanets = new List<int>();

                for (int i = 0; i < Level.galaxy.stars[friendlyFleet.startStar].planets.Count; i++) 
			    {
		            if (Level.galaxy.stars[friendlyFleet.startStar].planets[i].owner == friendlyFleet.owner)
                    {
                        defendablePlanets.Add(i);
                    }
			    }

                // Never empty here: canDefendPlanet was true only because AddFleets found a
                // friendly-owned planet in this same list. The lowest index wins, so friendly
                // planets at indices 2 and 4 give 2.
                planetToAttackEnemy = defendablePlanets[0];
            }
            else if (canAttackPlanet)
            {
                enemyDecision = CombatDecision.Defend;
            }
            else
            {
                enemyDecision = CombatDecision.Intercept;
            }
        }

        /// <summary>
        /// Returns a fixed value regardless of the fleets.
        /// </summary>
        private void WorkOutChanceOfVictory()
        {
            winChance = 0.76f;
        }

        /// <summary>
        /// Runs each frame. Once the enemy's choice exists after AddFleets, only the player's
        /// choice gates this block.
        /// </summary>
        public override void Animate()
        {
            if (friendlyDecision != CombatDecision.None && enemyDecision != CombatDecision.None)
            {
				// Leaves resolvingCombat set while the player is still picking a planet after
				// choosing attack. Any finished choice clears it.
				if (friendlyDecision != CombatDecision.AttackPlanet || planetToAttack != -99)
				{
					GalaxyScreen.instance.resolvingCombat = false;
				}

                // Every pairing calls StartCombat, which closes the window. Only friendly
                // Intercept against enemy AttackPlanet passes combat = true, and that still passes
                // -99, so the battle starts without a planet.
                if (friendlyDecision == CombatDecision.Defend)
                {
                    if (enemyDecision == CombatDecision.Defend)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.Intercept)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.Retreat)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.AttackPlanet)
                    {
                        // When enemyDecision is AttackPlanet, WorkOutEnemyAIResponse has just
                        // stored a real index, so this -99 test passes.
                        if (planetToAttackEnemy != -99)
                        {
                            StartCombat(false, -99, false, false);
                        }
                    }
                }
                else if (friendlyDecision == CombatDecision.Intercept)
                {
                    if (enemyDecision == CombatDecision.Defend)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.Intercept)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.Retreat)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.AttackPlanet)
                    {
                        if (planetToAttackEnemy != -99)
                        {
                            // Starts an actual fleet battle with no planet and neither side given
                            // an advantage.
                            StartCombat(true, -99, false, false);
                        }
                    }
                }
                else if (friendlyDecision == CombatDecision.Retreat)
                {
                    if (enemyDecision == CombatDecision.Defend)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.Intercept)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.Retreat)
                    {
                        StartCombat(false, -99, false, false);
                    }
                    if (enemyDecision == CombatDecision.AttackPlanet)
                    {
                        if (planetToAttackEnemy != -99)
                        {
                            StartCombat(false, -99, false, false);
                        }
                    }
                }
                else if (friendlyDecision == CombatDecision.AttackPlanet)
                {
                    // While planetToAttack is still -99 the player is picking a planet, and no
                    // call is made.
                    if (planetToAttack != -99)
                    {
                        if (enemyDecision == CombatDecision.Defend)
                        {
                            StartCombat(false, -99, false, false);
                        }
                        if (enemyDecision == CombatDecision.Intercept)
                        {
                            StartCombat(false, -99, false, false);
                        }
                        if (enemyDecision == CombatDecision.Retreat)
                        {
                            StartCombat(false, -99, false, false);
                        }
                        if (enemyDecision == CombatDecision.AttackPlanet)
                        {
                            if (planetToAttackEnemy != -99)
                            {
                                StartCombat(false, -99, false, false);
                            }
                        }
                    }
                }
            }

            base.Animate();
        }

        /// <summary>
        /// Only marks buttons; MouseUp acts on the marks. Each button's activated ends up true if
        /// the press landed inside its bounds and false otherwise.
        /// </summary>
        public override void MouseDown(int x, int y)
        {
            // The base handler runs before the button checks.
            base.MouseDown(x, y);

            // Picking mode: only the planet buttons and the back button are tested. The decision
            // buttons keep their earlier flags, which MouseUp cleared when it acted on them.
            if (friendlyDecision == CombatDecision.AttackPlanet && planetToAttack == -99)
            {
                if (planet1Button.bounds.Contains(x, y))
                {
                    planet1Button.activated = true;
                }
                else
                {
                    planet1Button.activated = false;
                }

                if (planet2Button.bounds.Contains(x, y))
                {
                    planet2Button.activated = true;
                }
                else
                {
                    planet2Button.activated = false;
                }

                if (planet3Button.bounds.Contains(x, y))
                {
                    planet3Button.activated = true;
                }
                else
                {
                    planet3Button.activated = false;
                }

                if (planet4Button.bounds.Contains(x, y))
                {
                    planet4Button.activated = true;
                }
                else
                {
                    planet4Button.activated = false;
                }

                if (planet5Button.bounds.Contains(x, y))
                {
                    planet5Button.activated = true;
                }
                else
                {
                    planet5Button.activated = false;
                }

                if (planet6Button.bounds.Contains(x, y))
                {
                    planet6Button.activated = true;
                }
                else
                {
                    planet6Button.activated = false;
                }

                if (goBackButton.bounds.Contains(x, y))
                {
                    goBackButton.activated = true;
                }
                else
                {
                    goBackButton.activated = false;
                }
            }
            else
            {
                // Greyed attack or defend buttons are still tested here, so they can be pressed
                // even when the planet flags are false.
                if (attackButton.bounds.Contains(x, y))
                {
                    attackButton.activated = true;
                }
                else
                {
                    attackButton.activated = false;
                }

                if (defendButton.bounds.Contains(x, y))
                {
                    defendButton.activated = true;
                }
                else
                {
                    defendButton.activated = false;
                }

                if (interceptButton.bounds.Contains(x, y))
                {
                    interceptButton.activated = true;
                }
                else
                {
                    interceptButton.activated = false;
                }

                if (retreatButton.bounds.Contains(x, y))
                {
                    retreatButton.activated = true;
                }
                else
                {
                    retreatButton.activated = false;
                }
            }
        }

        /// <summary>
        /// Checks the flags in a fixed priority: planet buttons 1 to 6, back, then attack, defend,
        /// intercept and retreat. The first set flag wins and the rest are ignored.
        /// </summary>
        public override int MouseUp()
        {
            if (planet1Button.activated == true)
            {
                // The pick is stored as is. Draw's greying of planets that don't exist or aren't
                // enemy-owned does not stop them from being chosen.
                planetToAttack = 0;
            }
            else if (planet2Button.activated == true)
            {
                planetToAttack = 1;
            }
            else if (planet3Button.activated == true)
            {
                planetToAttack = 2;
            }
            else if (planet4Button.activated == true)
            {
                planetToAttack = 3;
            }
            else if (planet5Button.activated == true)
            {
                planetToAttack = 4;
            }
            else if (planet6Button.activated == true)
            {
                planetToAttack = 5;
            }
            else if (goBackButton.activated == true)
            {
                // Backing out: clears the pick, rebuilds the four decision buttons with fresh
                // state, and swaps the planet row out of elements for them. Resetting
                // friendlyDecision to None makes Animate wait for a new choice.
                planetToAttack = -99;
                attackButton = new ColouredUIElement("blank", "Buttons\\attackPlanet", "Buttons\\attackPlanetClicked", bounds.Left + 240, bounds.Bottom - 100);
                defendButton = new ColouredUIElement("blank", "Buttons\\defendPlanet", "Buttons\\defendPlanetClicked", bounds.Left + 240 + 140, bounds.Bottom - 100);
                interceptButton = new ColouredUIElement("blank", "Buttons\\intercept", "Buttons\\interceptClicked", bounds.Left + 240 + 280, bounds.Bottom - 100);
                retreatButton = new ColouredUIElement("blank", "Buttons\\retreat", "Buttons\\retreatClicked", bounds.Left + 240 + 420, bounds.Bottom - 100);
                friendlyDecision = CombatDecision.None;
                goBackButton.activated = false;

                elements.Remove(planet1Button);
                elements.Remove(planet2Button);
                elements.Remove(planet3Button);
                elements.Remove(planet4Button);
                elements.Remove(planet5Button);
                elements.Remove(planet6Button);

                elements.Add(attackButton);
                elements.Add(defendButton);
                elements.Add(interceptButton);
                elements.Add(retreatButton);
            }
            else if (attackButton.activated == true)
            {
                // Setting planetToAttack to -99 here puts MouseDown, Draw and Animate into picking
                // mode on the next event. The attack flag is cleared so it can't fire again on a
                // later release.
                friendlyDecision = CombatDecision.AttackPlanet;
                planetToAttack = -99;
                attackButton.activated = false;

                elements.Remove(attackButton);
                elements.Remove(defendButton);
                elements.Remove(interceptButton);
                elements.Remove(retreatButton);

                elements.Add(planet1Button);
                elements.Add(planet2Button);
                elements.Add(planet3Button);
                elements.Add(planet4Button);
                elements.Add(planet5Button);
                elements.Add(planet6Button);

                // The back button leaves elements here, but MouseDown tests its bounds and Draw
                // paints it directly from the field, so it still works in picking mode.
                elements.Remove(goBackButton);
            }
            else if (defendButton.activated == true)
            {
                // Like intercept and retreat below, this records the choice and clears the flag.
                // Animate acts on it on its next frame.
                friendlyDecision = CombatDecision.Defend;
                defendButton.activated = false;
            }
            else if (interceptButton.activated == true)
            {
                friendlyDecision = CombatDecision.Intercept;
                interceptButton.activated = false;
            }
            else if (retreatButton.activated == true)
            {
                friendlyDecision = CombatDecision.Retreat;
                retreatButton.activated = false;
            }

            // The base result is passed through unchanged.
            return base.MouseUp();
        }

        /// <summary>
        /// The window closes whatever the arguments are. A battle starts only when combat is true;
        /// a planetForCombat of -99 means no planet, and any other value indexes the friendly
        /// fleet's start star.
        /// </summary>
        public void StartCombat(bool combat, int planetForCombat, bool friendlyAdvantage, bool enemyAdvantage)
        {
            activated = false;

            if (combat == true)
            {
                if (planetForCombat != -99)
                {
                    FleetCombat.instance.Start(friendlyFleet, enemyFleet, Level.galaxy.stars[friendlyFleet.startStar].planets[planetForCombat]);
                }
                else
                {
                    FleetCombat.instance.Start(friendlyFleet, enemyFleet, null);
                }

                // The advantage flags are written after Start returns, onto the same FleetCombat
                // instance.
                FleetCombat.instance.friendlyAdvantage = friendlyAdvantage;
                FleetCombat.instance.enemyAdvantage = enemyAdvantage;
            }
        }
		
        /// <summary>
        /// Nothing of this class is drawn while the window is inactive. The base draw runs first,
        /// so these images are painted over it.
        /// </summary>
        public override void Draw(Color white, Color uiColor)
		{
            base.Draw(white, uiColor);

			if (activated)
			{
                Color buttonShadow = new Color(new Vector4(0, 0, 0, Math.Max(transition - 0.75f, 0) * 2));
                Color menuShadow = new Color(new Vector4(0, 0, 0, Math.Max(transition - 0.5f, 0)));
                // Greyed buttons use mid-grey whose alpha rises with transition: max(transition -
                // 0.5, 0) * 2. At 0.75 this gives 0.5, at 1.0 it gives 1, and at 0.5 or below it
                // gives 0.
                Color vpsShadow = new Color(new Vector4(0.5f, 0.5f, 0.5f, Math.Max(transition - 0.5f, 0) * 2));

                // Centred by shifting half the measured text width left of bounds.Center.X.
                Shared.DrawText(10, title, new Vector2(bounds.Center.X - Shared.MeasureString(10, title).X / 2, bounds.Top + 5), white);

                // Scales the portrait to fill bounds.Height - 80 in height while keeping its
                // aspect ratio. With a height of 400 and a 200×100 picture, width = (320 / 200) *
                // 100 = 160. The float cast keeps the ratio from being truncated to an integer.
                int width = (int)(((bounds.Height - 80) / (float)friendlyPicture.Height) * friendlyPicture.Width);

                SpriteBatchXNA.Draw(friendlyPicture, new Rectangle(bounds.Left + 10, bounds.Top + 40, width, bounds.Height - 80), white);

                width = (int)(((bounds.Height - 80) / (float)enemyPicture.Height) * enemyPicture.Width);

                // Placed using the enemy picture's own width so its right edge sits 10 pixels
                // inside the window's right side.
                SpriteBatchXNA.Draw(enemyPicture, new Rectangle(bounds.Right - 10 - width, bounds.Top + 40, width, bounds.Height - 80), white);

                // The label is built twice, once to draw it and once to measure it for centring.
                Shared.DrawText(10, "Chance of Victory " + (int)(winChance * 100) + "%", new Vector2(bounds.Center.X - Shared.MeasureString(10, "Chance of Victory " + (int)(winChance * 100) + "%").X / 2, bounds.Bottom - 25), white);
                
                // Planets 0 to 5 are read directly, so the friendly fleet's start star must have at
                // least six entries in its planet list. A planet is shown bright only if it exists
                // and is enemy-owned, and greyed otherwise.
                if (friendlyDecision == CombatDecision.AttackPlanet && planetToAttack == -99)
                {
                    if (Level.galaxy.stars[friendlyFleet.startStar].planets[0].exists && Level.galaxy.stars[friendlyFleet.startStar].planets[0].owner == enemyFleet.owner)
                    {
                        SpriteBatchXNA.Draw(planet1Button.whiteImage, planet1Button.bounds, white);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(planet1Button.whiteImage, planet1Button.bounds, vpsShadow);
                    }

                    if (Level.galaxy.stars[friendlyFleet.startStar].planets[1].exists && Level.galaxy.stars[friendlyFleet.startStar].planets[1].owner == enemyFleet.owner)
                    {
                        SpriteBatchXNA.Draw(planet2Button.whiteImage, planet2Button.bounds, white);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(planet2Button.whiteImage, planet2Button.bounds, vpsShadow);
                    }

                    if (Level.galaxy.stars[friendlyFleet.startStar].planets[2].exists && Level.galaxy.stars[friendlyFleet.startStar].planets[2].owner == enemyFleet.owner)
                    {
                        SpriteBatchXNA.Draw(planet3Button.whiteImage, planet3Button.bounds, white);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(planet3Button.whiteImage, planet3Button.bounds, vpsShadow);
                    }

                    if (Level.galaxy.stars[friendlyFleet.startStar].planets[3].exists && Level.galaxy.stars[friendlyFleet.startStar].planets[3].owner == enemyFleet.owner)
                    {
                        SpriteBatchXNA.Draw(planet4Button.whiteImage, planet4Button.bounds, white);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(planet4Button.whiteImage, planet4Button.bounds, vpsShadow);
                    }

                    if (Level.galaxy.stars[friendlyFleet.startStar].planets[4].exists && Level.galaxy.stars[friendlyFleet.startStar].planets[4].owner == enemyFleet.owner)
                    {
                        SpriteBatchXNA.Draw(planet5Button.whiteImage, planet5Button.bounds, white);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(planet5Button.whiteImage, planet5Button.bounds, vpsShadow);
                    }

                    if (Level.galaxy.stars[friendlyFleet.startStar].planets[5].exists && Level.galaxy.stars[friendlyFleet.startStar].planets[5].owner == enemyFleet.owner)
                    {
                        SpriteBatchXNA.Draw(planet6Button.whiteImage, planet6Button.bounds, white);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(planet6Button.whiteImage, planet6Button.bounds, vpsShadow);
                    }

                    SpriteBatchXNA.Draw(goBackButton.whiteImage, goBackButton.bounds, white);
                }
                else
                {
                    // Attack and defend are greyed by the planet flags computed in AddFleets;
                    // intercept and retreat are always drawn bright.
                    if (canAttackPlanet == true)
                    {
                        SpriteBatchXNA.Draw(attackButton.whiteImage, attackButton.bounds, white);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(attackButton.whiteImage, attackButton.bounds, vpsShadow);
                    }
                    if (canDefendPlanet == true)
                    {
                        SpriteBatchXNA.Draw(defendButton.whiteImage, defendButton.bounds, white);
                    }
                    else
                    {
                        SpriteBatchXNA.Draw(defendButton.whiteImage, defendButton.bounds, vpsShadow);
                    }
                    SpriteBatchXNA.Draw(interceptButton.whiteImage, interceptButton.bounds, white);
                    SpriteBatchXNA.Draw(retreatButton.whiteImage, retreatButton.bounds, white);
                }
			}
		}

        /// <summary>
        /// With new, these hide the base methods only for calls made through a CombatWindow
        /// reference. Calls through a Window reference go straight to the base, and both paths give
        /// the same result.
        /// </summary>
        public new bool Intersects(Rectangle rectangle)
        {
            return base.Intersects(rectangle);
        }

        public new bool Intersects(int x, int y)
        {
            return base.Intersects(x, y);
        }

        public new bool Intersects(Window windowIn)
        {
            return base.Intersects(windowIn);
        }
	}
}
