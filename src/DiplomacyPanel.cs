/*
 * Draws the galaxy-wide diplomacy panel: a ring of race hexes joined by lines that show favour and
 * treaties, a colour key, and a list of the other races with favour bars and contact buttons.
 * Update copies the peace, war and alliance matrices from Level into the panel, and HandleInput
 * calls Update again once a diplomacy screen it opened has closed. Draw also records which hex and
 * which contact button sit under the mouse. HandleInput reads those values on its next call, so a
 * click acts on what the last frame drew.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Predestination
{
    // Shows the relations between races and lets the player contact the races they have met
    public class DiplomacyPanel : Panel
    {
        ColouredUIElement header;
        ColouredUIElement favourBar;
        ColouredUIElement favourBarNotch;
        ColouredUIElement contactButton;
        Texture2D blankTechImage;
        Texture2D unmethex;
        Texture2D unmethexsmall;
        Texture2D eliminatedHexSmall;
        Texture2D eliminatedHexBig;
        BasicEffect basicEffect;
        /// <summary>
        /// Indexed first by a race count and then by race ID; entry n holds the ring positions for
        /// n races, and entries 0 to 7 are built in the constructor.
        /// </summary>
        List<List<Vector2>> racePositions;
        /// <summary>
        /// Race ID of the ring hex under the mouse, or -1; written in Draw and read in HandleInput.
        /// </summary>
        int mouseoveredDiplomatHex;
        /// <summary>
        /// Race ID whose links alone are shown on the ring, or -1 to show every link; clicking the
        /// same hex again clears it.
        /// </summary>
        int selectedHex;
        /// <summary>
        /// Race ID whose enabled contact button was under the mouse during the last Draw, or -1.
        /// </summary>
        int contactbuttonOver;
        public Vector2 keyLocation;
        /// <summary>
        /// Set once a diplomacy screen has been opened from here, so relations are refreshed when
        /// it closes.
        /// </summary>
        bool openedDip;
        /// <summary>
        /// The three matrices are filled in Update for race IDs 0 to races.Count - 2 in each
        /// dimension, and Draw indexes them over the same range.
        /// </summary>
        List<List<bool>> peace;
        List<List<bool>> war;
        List<List<bool>> alliance;
        public DiplomacyPanel(Rectangle area)
            : base(area)
        {
            // Reset runs before any asset or field below is set.
            Reset();
            basicEffect = new BasicEffect(Shared.Device);
            blankTechImage = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\Technology\background.png");
            header = new ColouredUIElement("", @"\Technology\header", "", 0, 0);
            unmethex = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\DiplomacyScreen\Blank Hex.png");
            unmethexsmall = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\RadialMenus\Planet Info Button White.png");
            eliminatedHexSmall = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\RadialMenus\Demolish Button White.png");
            eliminatedHexBig = Shared.Content.Load<Texture2D>(@"UIimages\" + GameOptions.UIName + @"\DiplomacyScreen\eliminated.png");
            favourBar = new ColouredUIElement(@"\DiplomacyScreen\Favour Bar", 0, 0);
            favourBar.mouseoverOnActivated = true;
            favourBarNotch = new ColouredUIElement(@"\DiplomacyScreen\Favour Notch", 0, 0);
            contactButton = new ColouredUIElement(@"\DiplomacyScreen\Button", 0, 0);
            contactButton.AddText(10, true, "Contact", Color.White, Color.White);

            racePositions = new List<List<Vector2>>();
            // The ring centre sits left of the panel's centre and a quarter of its height lower,
            // and the key sits above and to its right.
            Vector2 center = new Vector2(bounds.Center.X - 125 * Shared.uiScale, bounds.Center.Y + bounds.Height / 4 - 50 * Shared.uiScale);
            keyLocation = new Vector2(center.X + 225 * Shared.uiScale, center.Y - 125 * Shared.uiScale);
            // Only counts from 0 to 7 get positions, so Draw's lookup at races.Count - 1 needs
            // that value to be below 8.
            for (int totalRaces = 0; totalRaces < 8; totalRaces++)
            {
                List<Vector2> currentRacePositions = new List<Vector2>();
                // For a count of 0 this loop adds nothing, so RaceImageOffset is never called with
                // a zero divisor.
                for (int raceID = 0; raceID < totalRaces; raceID++)
                {
                    currentRacePositions.Add(center + RaceImageOffset(raceID, totalRaces));
                }
                racePositions.Add(currentRacePositions);
            }
        }
        /// <summary>
        /// Places race raceID on a circle of radius 200 * uiScale, spaced evenly and starting at 30
        /// degrees. For example, with totalRaces 4, raceID 1 and uiScale 1 the angle is 30 + 90 =
        /// 120 degrees, which gives (-100, about 173.2). Positive Y points down the screen.
        /// </summary>
        public Vector2 RaceImageOffset(int raceID, int totalRaces)
        {
            float offsetTotalX = 200 * Shared.uiScale;
            float angle = MathHelper.ToRadians(30f + 360 * ((float)raceID / totalRaces));
            float newX = (float)(offsetTotalX * Math.Cos(angle));
            float newY = (float)(offsetTotalX * Math.Sin(angle));
            return new Vector2(newX, newY);
        }
        public override void Update()
        {
            // Clearing these also drops the current ring selection, so every call to Update leaves
            // no hex selected.
            mouseoveredDiplomatHex = -1;
            selectedHex = -1;
            contactbuttonOver = -1;
            peace = new List<List<bool>>();
            war = new List<List<bool>>();
            alliance = new List<List<bool>>();
            // The matrices are rebuilt from scratch each call and hold a snapshot; Draw shows them
            // until Update runs again.
            for (int raceNum = 0; raceNum < Level.races.Count - 1; raceNum++)
            {
                List<bool> newList = new List<bool>();
                List<bool> newList2 = new List<bool>();
                List<bool> newList3 = new List<bool>();
                for (int raceNum2 = 0; raceNum2 < Level.races.Count - 1; raceNum2++)
                {
                    newList.Add(Level.RacesHavePeace(raceNum, raceNum2));
                    newList2.Add(Level.RacesAtWar(raceNum, raceNum2));
                    newList3.Add(Level.RacesHaveAlliance(raceNum, raceNum2));
                }
                peace.Add(newList);
                war.Add(newList2);
                alliance.Add(newList3);
            }
        }
        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string tooltip = base.HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);
            // mouseoveredDiplomatHex comes from the previous Draw. A click on the selected hex
            // toggles the selection off, and a click on any other hex selects that one.
            if (mouseoveredDiplomatHex >= 0 & click)
            {
                if (selectedHex == mouseoveredDiplomatHex)
                {
                    selectedHex = -1;
                }
                else
                {
                    selectedHex = mouseoveredDiplomatHex;
                }
            }
            // Once the diplomacy screen opened below has closed, the matrices are rebuilt, because
            // relations may have changed there.
            if (openedDip && !DiplomacyScreen.instance.IsActive)
            {
                openedDip = false;
                Update();
            }
            // Because & binds tighter than &&, metRaces is indexed only when a button was hovered
            // and the mouse was clicked.
            if (contactbuttonOver >= 0 & click && Level.races[Level.myRace].metRaces[contactbuttonOver])
            {
                Shared.OpenDiplomacy(contactbuttonOver);
                openedDip = true;
            }
            return tooltip;
        }
        public override void Draw(Color white, Color uiColour, float alpha)
        {
            Color a = new Color(white, alpha);
            Color u = new Color(uiColour, alpha);
            // The background texture is drawn into the stencil, and the batch is then reopened in
            // a state that uses that stencil. The second batch is not ended here, so the caller
            // owns it.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Immediate, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height), white);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Immediate);
            base.Draw(white, uiColour, alpha);
            for (int raceID = 0; raceID < Level.races.Count - 1; raceID++)
            {
                for (int raceID2 = 0; raceID2 < Level.races.Count - 1; raceID2++)
                {
                    // With a hex selected, pairs that don't include it are skipped. The second
                    // branch draws each unordered pair once, with the lower ID first.
                    if ((selectedHex != raceID & selectedHex != -1) && selectedHex != raceID2)
                    {
                    }
                    else if (raceID != raceID2 && raceID < raceID2)
                    {
                        int wid = 0;
                        if (alliance[raceID][raceID2]) wid++;
                        if (peace[raceID][raceID2]) wid++;
                        if (war[raceID][raceID2]) wid++;
                        Color favourColour = Colours.diplomacyNotMet.Get(Shared.frame, alpha);
                        if (Level.races[raceID].metRaces[raceID2])
                        {
                            // The colour uses the lower of the two races' favour towards each
                            // other. When raceID is the player's own race, it uses the other
                            // race's favour towards the player instead.
                            float favour = Math.Min(Level.races[raceID].favour[raceID2], Level.races[raceID2].favour[raceID]);
                            if (raceID == Level.myRace) favour = Level.races[raceID2].favour[raceID];
                            // The bands are above 75 for friendly, 26 to 75 for neutral and 25 or
                            // less for hostile. For example, a favour of exactly 75 is neutral and
                            // exactly 25 is hostile.
                            if (favour > 75)
                            {
                                favourColour = Colours.diplomacyFriendly.Get(Shared.frame, alpha);
                            }
                            else if (favour > 25)
                            {
                                favourColour = Colours.diplomacyNeutral.Get(Shared.frame, alpha);
                            }
                            else
                            {
                                favourColour = Colours.diplomacyEnemy.Get(Shared.frame, alpha);
                            }
                        }
                        DrawLine(favourColour, 3, 0, false, racePositions[Level.races.Count - 1][raceID], racePositions[Level.races.Count - 1][raceID2]);
                        if (alliance[raceID][raceID2])
                        {
                            DrawLine(Colours.diplomacyAlliance.Get(Shared.frame, alpha), 5, -5, true, racePositions[Level.races.Count - 1][raceID], racePositions[Level.races.Count - 1][raceID2]);
                        }
                        if (peace[raceID][raceID2])
                        {
                            DrawLine(Colours.diplomacyPeace.Get(Shared.frame, alpha), 5, 5, true, racePositions[Level.races.Count - 1][raceID], racePositions[Level.races.Count - 1][raceID2]);
                        }
                        if (war[raceID][raceID2])
                        {
                            DrawLine(Colours.diplomacyWar.Get(Shared.frame, alpha), 5, -5, true, racePositions[Level.races.Count - 1][raceID], racePositions[Level.races.Count - 1][raceID2]);
                        }
                        if (GameOptions.CHEAT_DEBUG_MODE_ENABLED)
                        {
                            if (Level.races[raceID].predefinedEnemiesWith == raceID2)
                            {
                                // Debug-only links for predefined enemies and friends sit 10
                                // pixels out, with Shared.pulse as their alpha.
                                DrawLine(new Color(1f, 0, 1f, Shared.pulse), 5, -10, true, racePositions[Level.races.Count - 1][raceID], racePositions[Level.races.Count - 1][raceID2]);
                            }
                            if (Level.races[raceID].predefinedFriendsWith == raceID2)
                            {
                                DrawLine(new Color(0f, 1f, 1f, Shared.pulse), 5, -10, true, racePositions[Level.races.Count - 1][raceID], racePositions[Level.races.Count - 1][raceID2]);
                            }
                        }
                    }
                }
            }
            // The hover hit-test runs here, during drawing, using the same rectangles the hexes
            // are drawn in.
            mouseoveredDiplomatHex = -1;
            for (int raceID = 0; raceID < Level.races.Count - 1; raceID++)
            {
                Texture2D t = Race.raceImages[Level.races[raceID].name].diplomacyHex;
                // Each hex is drawn at half its texture size and centred on its ring position. For
                // example, a 200x200 texture at uiScale 1 becomes a 100x100 rectangle whose corner
                // is 50 pixels up and left of the position.
                Vector2 pos = racePositions[Level.races.Count - 1][raceID] - new Vector2((int)(t.Width * 0.25f * Shared.uiScale), (int)(t.Height * 0.25f * Shared.uiScale));
                Rectangle b = new Rectangle((int)pos.X, (int)pos.Y, (int)(t.Width * 0.5f * Shared.uiScale), (int)(t.Height * 0.5f * Shared.uiScale));
                if (b.Contains(MouseHandler.x, MouseHandler.y))
                {
                    mouseoveredDiplomatHex = raceID;
                }
                // The player's own race and the races it has met show their real hex, and all
                // others show a blank hex.
                if (Level.races[Level.myRace].metRaces[raceID] | raceID == Level.myRace)
                {
                    SpriteBatchXNA.Draw(t, b, white);
                }
                else
                {
                    SpriteBatchXNA.Draw(unmethex, b, white);
                }
                // A hovered or selected hex is overlaid with its race colour at half alpha, but
                // only when its real image is shown.
                if (b.Contains(MouseHandler.x, MouseHandler.y) | selectedHex == raceID)
                {
                    Vector3 raceColour = Level.races[raceID].colour.ToVector3();
                    if (Level.races[Level.myRace].metRaces[raceID] | raceID == Level.myRace)
                    {
                        SpriteBatchXNA.Draw(t, b, new Color(raceColour.X, raceColour.Y, raceColour.Z, 0.5f));
                    }
                }
                if (Level.races[raceID].eliminated)
                {
                    SpriteBatchXNA.Draw(eliminatedHexBig, b, white);
                }
            }

            // key is the unit for all key and list spacing. Every key label is laid out with the
            // width of "Friendly:", so all sample lines start at the same X and end at 5.5 key.
            int key = (int)(32 * Shared.uiScale);
            Vector2 keyText = Shared.MeasureString(12, true, "Friendly:");
            Vector2 keyOffset = keyLocation + new Vector2(key * 2, key);
            Shared.DrawText(12, true, "Not Met:", keyOffset, white);
            SpriteBatchXNA.DrawLine(keyOffset + new Vector2(key * 0.5f + keyText.X, keyText.Y / 2), keyOffset + new Vector2(key * 5.5f, keyText.Y / 2), Colours.diplomacyNotMet.Get(Shared.frame, alpha), 2);
            keyOffset += new Vector2(0, keyText.Y + key / 3f);
            Shared.DrawText(12, true, "Friendly:", keyOffset, white);
            SpriteBatchXNA.DrawLine(keyOffset + new Vector2(key * 0.5f + keyText.X, keyText.Y / 2), keyOffset + new Vector2(key * 5.5f, keyText.Y / 2), Colours.diplomacyFriendly.Get(Shared.frame, alpha), 2);
            keyOffset += new Vector2(0, keyText.Y + key / 3f);
            Shared.DrawText(12, true, "Neutral:", keyOffset, white);
            SpriteBatchXNA.DrawLine(keyOffset + new Vector2(key * 0.5f + keyText.X, keyText.Y / 2), keyOffset + new Vector2(key * 5.5f, keyText.Y / 2), Colours.diplomacyNeutral.Get(Shared.frame, alpha), 2);
            keyOffset += new Vector2(0, keyText.Y + key / 3f);
            Shared.DrawText(12, true, "Hostile:", keyOffset, white);
            SpriteBatchXNA.DrawLine(keyOffset + new Vector2(key * 0.5f + keyText.X, keyText.Y / 2), keyOffset + new Vector2(key * 5.5f, keyText.Y / 2), Colours.diplomacyEnemy.Get(Shared.frame, alpha), 2);
            // Rows are key / 3 apart, with a full key gap between the favour rows and the treaty
            // rows.
            keyOffset += new Vector2(0, keyText.Y + key);
            Shared.DrawText(12, true, "Peace:", keyOffset, white);
            SpriteBatchXNA.DrawDottedLine(keyOffset + new Vector2(key * 0.5f + keyText.X, keyText.Y / 2), keyOffset + new Vector2(key * 5.5f, keyText.Y / 2), Colours.diplomacyPeace.Get(Shared.frame, alpha), 5, 10, true);
            keyOffset += new Vector2(0, keyText.Y + key / 3f);
            Shared.DrawText(12, true, "Alliance:", keyOffset, white);
            SpriteBatchXNA.DrawDottedLine(keyOffset + new Vector2(key * 0.5f + keyText.X, keyText.Y / 2), keyOffset + new Vector2(key * 5.5f, keyText.Y / 2), Colours.diplomacyAlliance.Get(Shared.frame, alpha), 5, 10, true);
            keyOffset += new Vector2(0, keyText.Y + key / 3f);
            Shared.DrawText(12, true, "War:", keyOffset, white);
            SpriteBatchXNA.DrawDottedLine(keyOffset + new Vector2(key * 0.5f + keyText.X, keyText.Y / 2), keyOffset + new Vector2(key * 5.5f, keyText.Y / 2), Colours.diplomacyWar.Get(Shared.frame, alpha), 5, 10, true);
            keyOffset += new Vector2(0, keyText.Y + key / 3f);

            contactbuttonOver = -1;
            // The race list starts 1/40 of the panel's size in from the top-left corner and leaves
            // out the player's own race.
            int drawFromY = (int)(bounds.Y + bounds.Height / 40f);
            int drawFromX = (int)(bounds.X + bounds.Width / 40f);
            for (int x = 0; x < (Level.races.Count) - 1; x++)
            {
                if (x == Level.myRace) continue;

                // Each row is laid out left to right: the small hex, then the header centred on it
                // vertically, then the contact button level with the header.
                Race.raceImages[Level.races[x].name].smallhexDiplomat.Move(drawFromX, drawFromY);
                header.Move(
                    Race.raceImages[Level.races[x].name].smallhexDiplomat.bounds.Right + key / 4,
                    Race.raceImages[Level.races[x].name].smallhexDiplomat.bounds.Center.Y - header.bounds.Height / 2
                    );
                contactButton.Move(header.bounds.Right + key / 4, header.bounds.Y);

                if (Level.races[Level.myRace].metRaces[x])
                {
                    Race.raceImages[Level.races[x].name].smallhexDiplomat.Draw(a, a, 0);
                    if (Level.races[x].eliminated)
                    {
                        SpriteBatchXNA.Draw(eliminatedHexSmall, Race.raceImages[Level.races[x].name].smallhexDiplomat.bounds, white);
                    }

                    // The favour bar takes the header's rectangle, so it replaces the header for
                    // met races.
                    favourBar.bounds = header.bounds;
                    float percent = Level.races[x].favour[Level.myRace] / 100f;
                    // The notch's width is taken off so the notch stays inside the bar at 100%.
                    // For example, a 300-wide bar with a 20-wide notch gives 280, and favour 50
                    // places the notch at X + 140.
                    float barlength = favourBar.bounds.Width - favourBarNotch.bounds.Width;
                    favourBar.grayedOut = false;
                    favourBarNotch.grayedOut = false;
                    if (Level.races[x].eliminated)
                    {
                        favourBar.grayedOut = true;
                    }
                    if (Level.races[x].eliminated)
                    {
                        favourBarNotch.grayedOut = true;
                    }
                    favourBar.Draw(a, a, 0);
                    favourBarNotch.Move((int)(favourBar.bounds.X + (barlength * percent)), favourBar.bounds.Y);
                    // The war rows only cover IDs up to races.Count - 2, so the player's index is
                    // bounds-checked first. War in either direction shows WAR instead of the
                    // percentage.
                    if (Level.myRace < war[x].Count && (war[x][Level.myRace] || war[Level.myRace][x]))
                    {
                        favourBarNotch.AddText(10, true, "WAR", Color.Transparent, Color.Red);
                    }
                    else
                    {
                        // The cast truncates the favour, so 67.9 shows as "67%".
                        favourBarNotch.AddText(10, true, (int)Level.races[x].favour[Level.myRace] + "%", Color.Transparent, white);
                    }

                    favourBarNotch.Draw(a, a, 0);

                    contactButton.grayedOut = false;
                    contactButton.text = "Contact " + Level.races[x].properName;
                    if (Level.races[x].eliminated)
                    {
                        contactButton.text = "ELIMINATED";
                        contactButton.grayedOut = true;
                    }
                    contactButton.textColour = a;


                    // While tutorials remain, race 1's favour bar and contact button are mirrored
                    // into the tutorial's highlight elements. These are created on first use and
                    // moved every frame afterwards.
                    if (x == 1 && TutorialPopup.tutorials.Count > 0)
                    {
                        if (GalaxyScreen.instance.tutorial.diplomacyBar == null)
                        {
                            GalaxyScreen.instance.tutorial.diplomacyBar = new ColouredUIElement(favourBar.whiteImage, favourBar.bounds);
                        }
                        else
                        {
                            GalaxyScreen.instance.tutorial.diplomacyBar.bounds = favourBar.bounds;
                        }
                        if (GalaxyScreen.instance.tutorial.diplomacyContactButton == null)
                        {
                            GalaxyScreen.instance.tutorial.diplomacyContactButton = new ColouredUIElement(contactButton.whiteImage, contactButton.bounds);
                        }
                        else
                        {
                            GalaxyScreen.instance.tutorial.diplomacyContactButton.bounds = contactButton.bounds;
                        }
                    }
                }
                else
                {
                    SpriteBatchXNA.Draw(unmethexsmall, Race.raceImages[Level.races[x].name].smallhexDiplomat.bounds, white);
                    // For unmet races the header stays visible, greyed, in place of the favour
                    // bar, and the contact button is disabled.
                    header.AddText(12, true, "Race not yet met", new Color(0.75f, 0.75f, 0.75f, 0.75f * alpha), new Color(0.75f, 0.75f, 0.75f, 0.75f * alpha));
                    header.grayedOut = true;
                    header.Draw(a, a, 0);
                    contactButton.grayedOut = true;
                    contactButton.text = "Contact";
                    contactButton.textColour = a;
                }
                // The next row starts one small-hex height plus key / 4 lower.
                drawFromY += Race.raceImages[Level.races[x].name].smallhexDiplomat.bounds.Height + key / 4;
                contactButton.Draw(a, a, 0);
                // Only enabled buttons are recorded, so eliminated or unmet races can't be
                // contacted.
                if (contactButton.Contains(MouseHandler.x, MouseHandler.y) && !contactButton.grayedOut)
                {
                    contactbuttonOver = x;
                }
            }
        }

        private static void DrawLine(Color col, int wid, float offsetFactor, bool dottedLine, Vector2 newStart, Vector2 newEnd)
        {
            if (offsetFactor != 0)
            {
                Vector2 perpendicular = newEnd - newStart;
                perpendicular = new Vector2(-perpendicular.Y, perpendicular.X);
                perpendicular.Normalize();
                newStart = newStart + (perpendicular * offsetFactor);
                newEnd = newEnd + (perpendicular * offsetFactor);
            }
            if (dottedLine)
            {
                SpriteBatchXNA.DrawDottedLine(newStart, newEnd, col, wid, 16, true);
            }
            else
            {
                SpriteBatchXNA.DrawLine(newStart, newEnd, col, wid);
            }
        }
    }
}
