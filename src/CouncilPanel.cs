/*
 * Draws and drives the Galactic Council screen. It shows a row of race hexes with each race's tax
 * and vote-point status, then the tabled resolution beside the bank total and the turns until the
 * vote. Below that is a scrolled, stencil-clipped list of resolutions the player's race can
 * propose. Draw renders everything and also records hover state: the info button row, the proposal
 * under the cursor and the join button. HandleInput acts on that recorded state when a click
 * arrives, so every hit test reflects the most recently drawn frame. UpdatePossibleProposals must
 * run before the proposal list can show rows; it fills the per-race resolution lists and the count
 * that triggers a scrollbar rebuild in Draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Predestination;

namespace Predestination
{
    public class CouncilPanel : Panel
    {
        int listHeight = 1000;

        public ColouredUIElement treatyTypeBox;
        public ColouredUIElement treatyTypeBoxheader;
        ColouredUIElement header;
        ColouredUIElement footer;
        ColouredUIElement button;
        ColouredUIElement fatbutton;
        ColouredUIElement smallbutton;
        ColouredUIElement costButton;
        ColouredUIElement voteButton;
        ColouredUIElement infoButton;
        ColouredUIElement titleButton;
        public ColouredUIElement treatyBox;
        Texture2D blankTechImage;
        Texture2D unmethex;
        Texture2D unmethexsmall;
        Texture2D eliminatedHexSmall;
        Texture2D eliminatedHexBig;
        BasicEffect basicEffect;
        /// <summary>
        /// Row index into possibleResolutions[Level.myRace] whose info button is under the cursor,
        /// or -1; written by Draw and read on click by HandleInput.
        /// </summary>
        int infoButtonOver;

        /// <summary>
        /// One list of viable resolutions per race index, built by UpdatePossibleProposals; it
        /// stays null until that runs, and only the entry at Level.myRace is displayed.
        /// </summary>
        List<List<GalacticCouncil.CouncilResolution>> possibleResolutions;
        List<List<GalacticCouncil.CouncilResolution>> passedResolutions;
        /// <summary>
        /// Per-race flag inside the hex loop of Draw: 1 marks the player's own vote button as a
        /// clickable Join Council button, -1 otherwise.
        /// </summary>
        int mouseoveredVoteButton;
        int selectedHex;
        int contactbuttonOver;
        /// <summary>
        /// Set when a contact click opens diplomacy, so HandleInput can notice the diplomacy screen
        /// closing and refresh once.
        /// </summary>
        bool openedDip;
        bool joinCouncilButtonMouseover;
        /// <summary>
        /// Proposal whose Propose Vote button was hovered in the last Draw, or null; HandleInput
        /// tables it on click.
        /// </summary>
        GalacticCouncil.CouncilResolution resolutionMouseOver;
        /// <summary>
        /// Together with hownumbered this gates the scrollbar rebuild at the end of Draw:
        /// hownumbered is the proposal count from UpdatePossibleProposals, lastnumbered the count
        /// the scrollbar was last built for, and both start at 0.
        /// </summary>
        int lastnumbered;
        int hownumbered;
        /// <summary>
        /// Element whose bounds are the scrolled proposal area; it is both the stencil shape that
        /// clips the list and the area the scrollbar is attached to.
        /// </summary>
        ColouredUIElement modulePanelMask;
        public Scrollbar scrollbar;
        public CouncilPanel(Rectangle area)
            : base(area)
        {
            Reset();

            basicEffect = new BasicEffect(Shared.Device);
            blankTechImage = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\Technology\\background.png");
            unmethex = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\DiplomacyScreen\\Blank Hex.png");
            unmethexsmall = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\RadialMenus\\Planet Info Button White.png");
            eliminatedHexSmall = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\RadialMenus\\Demolish Button White.png");
            eliminatedHexBig = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\DiplomacyScreen\\eliminated.png");
            resolutionMouseOver = null;

            // The mask gets its real bounds every frame in Draw, so an empty rectangle is enough
            // here.
            modulePanelMask = new ColouredUIElement(blankTechImage, Rectangle.Empty);
            scrollbar = new Scrollbar(modulePanelMask, 0, Scrollbar.ScrollbarType.RightBlock);
            header = new ColouredUIElement("DiplomacyScreen\\Tech Button");
            footer = new ColouredUIElement("DiplomacyScreen\\Info Footer");
            button = new ColouredUIElement("DiplomacyScreen\\Button");
            fatbutton = new ColouredUIElement("DiplomacyScreen\\Fatbutton");
            smallbutton = new ColouredUIElement("DiplomacyScreen\\SmallButton");
            treatyTypeBox = new ColouredUIElement("", "Tax Numberbox", "");
            treatyTypeBoxheader = new ColouredUIElement("", "Tax Number Header", "");
            treatyBox = new ColouredUIElement("", "\\ShipDesign Background");
            costButton = new ColouredUIElement("", "\\Council Proposal Cost Button", "\\Council Proposal Cost Button");
            voteButton = new ColouredUIElement("", "\\Council Proposal Vote Button", "\\Council Proposal Vote Button");
            infoButton = new ColouredUIElement("", "\\Council Proposal Info Button", "\\Council Proposal Info Button");
            titleButton = new ColouredUIElement("", "\\Council Proposal Title Button", "\\Council Proposal Title Button");

            // Starting at -1 keeps the first click from indexing possibleResolutions before Draw
            // has found any info button.
            infoButtonOver = -1;
            joinCouncilButtonMouseover = false;
        }
        public override void Update()
        {
        }
        public override string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            // Base input handling runs first and its result is what this method returns; the
            // council actions below only have side effects.
            string temp = base.HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);

            // infoButtonOver only becomes non-negative after Draw has walked the proposal list,
            // which needs possibleResolutions built, so the lookup has data. %race% is filled with
            // a second-person phrase because the list is the player's own.
            if (infoButtonOver >= 0 & click)
            {
                string desc = possibleResolutions[Level.myRace][infoButtonOver].description;
                desc = desc.Replace("%race%","your empire");
                string title = possibleResolutions[Level.myRace][infoButtonOver].name;
                title = title.Replace("%race%", "your empire");

                MainUI.tooltips.ForceTooltipOpen(MouseHandler.x, MouseHandler.y,TooltipWindow.TooltipType.TextIcon, title, desc,"",infoButton.whiteImage,new Rectangle(MouseHandler.x-10,MouseHandler.y-10,20,20));
            }

            // Any position inside the panel that is not over an info button closes the forced
            // tooltip, so it stays open only while the cursor rests on the button that opened it.
            if (bounds.Contains(x, y) && infoButtonOver == -1)
            {
                MainUI.tooltips.ForceClose();
            }

            if (joinCouncilButtonMouseover & click)
            {
                Level.council.JoinCouncil(Level.myRace);
            }
            // Only one resolution can be tabled at a time; while one awaits its vote, clicks on
            // Propose Vote do nothing.
            if (resolutionMouseOver != null & click)
            {
                if (Level.council.resolutionTabled == null)
                {
                    Level.council.TableResolution(resolutionMouseOver,Level.myRace);
                }
            }
            // Runs once after the diplomacy screen closes: the flag is cleared and Update is
            // called, which is empty in this class.
            if (openedDip && !DiplomacyScreen.instance.IsActive)
            {
                openedDip = false;
                Update();
            }
            // Precedence groups this as (contactbuttonOver >= 0 & click) && metRaces[...], so
            // metRaces is only indexed with a non-negative value. Draw resets contactbuttonOver to
            // -1 every frame.
            if (contactbuttonOver >= 0 & click && Level.races[Level.myRace].metRaces[contactbuttonOver])
            {
                Shared.OpenDiplomacy(contactbuttonOver);
                openedDip = true;
            }

            return temp;
        }
        public override void Draw(Color white, Color uiColour, float alpha)
        {
            // Both tints carry the panel alpha so the whole screen fades together.
            Color col = new Color(white, alpha);
            Color colColour = new Color(uiColour, alpha);
            mouseoveredVoteButton = -1;
            // The panel rectangle is first written into the stencil buffer with alpha testing,
            // then everything after is drawn with the stencil test so it stays inside that shape.
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Deferred, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(blankTechImage, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height), col);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Deferred);
            base.Draw(white, uiColour, alpha);
            int border = (int)(10f * Shared.uiScale);
            int scrollbarWidth = (int)(16 * Shared.uiScale);
            // Header width is the panel width less the scrollbar and a border on each side; at
            // uiScale 1 a 600-wide panel gives 600 - (16 + 20) = 564, centred horizontally.
            header.bounds = new Rectangle(0, 0, bounds.Width - (scrollbarWidth + border * 2), header.bounds.Height);
            header.Move(bounds.Center.X - header.bounds.Width / 2, bounds.Y + border);
            header.AddText(12, true, "Galactic Council Members", col, col, true);
            header.Draw(col, col, 0);
            mouseoveredVoteButton = -1;

            int resolutionsBoxYPos = 0;
            Rectangle currentFlagBounds = new Rectangle(0,0,0,0);
            joinCouncilButtonMouseover = false;
            // Runs over Level.races.Count - 1 entries, so the last race index gets no hex; the
            // body only runs with at least two races, which keeps the spacing divisor at 1 or
            // more.
            for (int i = 0; i < Level.races.Count-1; i++)
            {
                Texture2D race;
                race = Race.raceImages[Level.races[i].name].diplomacyHex;
                // Hex images are drawn at half their texture size, then scaled by uiScale.
                int hexWidth = (int)(race.Width * Shared.uiScale * 0.5f);
                int hexHeight = (int)(race.Height * Shared.uiScale * 0.5f);
                int x = bounds.X + hexWidth / 16;
                int y = header.bounds.Bottom + border;

                
                // Splits the panel width, less an eighth of a hex, into Count - 1 columns: width
                // 1200, hexWidth 160 and 5 races give (1200 - 20) / 4 = 295 pixels per column.
                // With an even race count the row shifts right by half a hex.
                int offset = (bounds.Width - hexWidth/8) / (Level.races.Count-1);
                int adjustment = 0;
                 if(Level.races.Count % 2 == 0) { adjustment = hexWidth / 2; }

                currentFlagBounds = new Rectangle(x + offset * i + adjustment, y, hexWidth, hexHeight);
                // Unmet races show the blank hex instead of their image, while the player's own
                // race is always shown; the eliminated overlay goes on top in either case.
                if (Level.races[Level.myRace].metRaces[i] || i == Level.myRace)
                {
                    SpriteBatchXNA.Draw(race, currentFlagBounds, col);
                }
                else
                {
                    SpriteBatchXNA.Draw(unmethex, currentFlagBounds, col);
                }
                if (Level.races[i].eliminated)
                {                  
                    SpriteBatchXNA.Draw(eliminatedHexBig,currentFlagBounds,col); 
                }

                // Position of race i in council.members, which is also its index into
                // memberPoints; -1 when not a member, and with duplicates the last match wins.
                int councilMemberID = -1;
                if (Level.council.members.Contains(i))
                {
                    for (int j = 0; j < Level.council.members.Count; j++)
                    {
                        if (Level.council.members[j] == i)
                        {
                            councilMemberID = j;
                        }
                    }
                }
                mouseoveredVoteButton = 1;
                string voteButtonText = "";
                string taxButtonText = "";
                button.grayedOut = true;
                if (!(councilMemberID < 0))
                {
                    voteButtonText = Level.council.memberPoints[councilMemberID] + " Points";
                    // Shown tax is per-turn income times taxRate percent, truncated, with a floor
                    // of 1. Income 250 at 10% gives 25; income 5 at 10% gives 0.5, which truncates
                    // to 0 and is shown as 1 BC.
                    int amountTaxed = (int)(Level.races[i].spaceMoneyPerTurn * (Level.council.taxRate / 100f));
                    if (amountTaxed < 1) { amountTaxed = 1; }
                    taxButtonText = "Tax: " + amountTaxed + " BC";
                    button.grayedOut = false;
                    mouseoveredVoteButton = -1;
                }
                else
                {
                    voteButtonText = "Not In Council";
                    taxButtonText = "";
                    button.grayedOut = true;
                    mouseoveredVoteButton = -1;
                    // Only the player's own slot can read Banned or Join Council, and Join Council
                    // needs an existing council. Eliminated then overrides the text for any
                    // non-member.
                    if (i == Level.myRace && Level.races[i].kickedOutOfCouncil)
                    {
                        voteButtonText = "Banned";
                    }
                    else  if (i == Level.myRace && Level.council.members.Count>0)
                    {
                        voteButtonText = "Join Council";
                        mouseoveredVoteButton = 1;
                    }
                    if (Level.races[i].eliminated)
                    {
                        voteButtonText = "Eliminated";
                    }
                    
                }              
                // The tax button sits a tenth of a hex height below the hex, and the vote button a
                // third of a hex height below that; each is a quarter hex tall.
                y += hexHeight;
                y += hexHeight / 10;
                currentFlagBounds = new Rectangle(currentFlagBounds.X, y, hexWidth, (hexHeight / 4));
                // One shared button element draws both the tax and the vote button, so its text
                // and grayedOut are rewritten before each draw.
                button.AddText(10, true, taxButtonText, col, col, true);
                button.DrawAt(col, col, currentFlagBounds);
                // For a joinable slot the element is un-grayed between the two draws, so only the
                // vote button appears active while the empty tax button stays gray.
                if (mouseoveredVoteButton == 1)
                {
                    button.grayedOut = false;
                }
                y += hexHeight / 3;
                currentFlagBounds = new Rectangle(currentFlagBounds.X, y, hexWidth, (hexHeight / 4));
                button.AddText(10, true, voteButtonText, col, col, true);
                button.DrawAt(col, col, currentFlagBounds);

                // Hover is tested against the vote button's bounds as just drawn and kept for
                // HandleInput.
                if (mouseoveredVoteButton == 1 && button.Contains(MouseHandler.x,MouseHandler.y))
                {
                    joinCouncilButtonMouseover = true;
                }
                button.grayedOut = false;


                // Every hex shares the same y, so the last iteration's value places the resolution
                // box; with no iterations it stays 0.
                resolutionsBoxYPos = button.bounds.Bottom + border * 3;
            }
            contactbuttonOver = -1;

            // Box width is the panel width less twenty borders and the scrollbar, leaving room for
            // the Bank and Next Vote column on its right: at uiScale 1 that is bounds.Width - 216,
            // and 200 pixels tall.
            currentFlagBounds = new Rectangle(bounds.X + border, resolutionsBoxYPos, bounds.Width - border * 3 - border * 2 - border * 11 - border * 4 - scrollbarWidth, border * 20);
            SpriteBatchXNA.Draw(blankTechImage, currentFlagBounds, col);

            Rectangle rightTextArea = new Rectangle(currentFlagBounds.Right + border, currentFlagBounds.Y, border * 10, border * 16);
            // Each header-and-box pair gets half of the box height left after two header heights
            // and one border: a 200-pixel box with 30-pixel headers gives (200 - 70) / 2 = 65.
            int height = (currentFlagBounds.Height - (treatyTypeBoxheader.bounds.Height * 2 + border)) / 2;
            // The same header and box elements are moved and drawn twice, once for the bank total
            // and once for the vote countdown.
            treatyTypeBoxheader.Move(currentFlagBounds.Right + border, currentFlagBounds.Y);
            treatyTypeBoxheader.AddText(14, true, "Bank:", col, col);
            treatyTypeBoxheader.Draw(col, col, 0);
            treatyTypeBox.bounds = new Rectangle(treatyTypeBoxheader.bounds.Left, treatyTypeBoxheader.bounds.Bottom, treatyTypeBoxheader.bounds.Width, height);
            treatyTypeBox.AddText(12, true, Level.council.taxPool +" BC", col, col);
            treatyTypeBox.Draw(col, col, 0);

            treatyTypeBoxheader.Move(currentFlagBounds.Right + border, treatyTypeBox.bounds.Bottom + border);
            treatyTypeBoxheader.AddText(14, true, "Next Vote:", col, col);
            treatyTypeBoxheader.Draw(col, col, 0);
            treatyTypeBox.bounds = new Rectangle(treatyTypeBoxheader.bounds.Left, treatyTypeBoxheader.bounds.Bottom, treatyTypeBoxheader.bounds.Width, height);
            if (Level.council.resolutionTabled == null)
            {
                treatyTypeBox.AddText(12, true, "---", col, col);
            }
            else
            {
                treatyTypeBox.AddText(12, true, Level.council.turnsLeftBeforeVote + " Turns", col, col);
            }
            treatyTypeBox.Draw(col, col, 0);

            Rectangle textArea = new Rectangle(currentFlagBounds.X + border, currentFlagBounds.Y + border, currentFlagBounds.Width - border * 2, currentFlagBounds.Height - border * 2);

            if (Level.council.resolutionTabled == null)
            {
                Shared.DrawTextInBox(12, true, "No Resolution Proposed", textArea, col, Shared.CentreAxis.bothAxes, true);
            }
            else
            {
                // Placeholders are filled with the proper name of the race that tabled the
                // resolution, not the viewing race.
                int forRace = Level.council.resolutionTabled.tabledBy;
                string desc = Level.council.resolutionTabled.description;
                desc = desc.Replace("%race%", Level.races[forRace].properName);
                string title = Level.council.resolutionTabled.name+":";
                title = title.Replace("%race%", Level.races[forRace].properName);
                Shared.DrawTextInBox(16, true, "Next Vote: " + title, textArea, col, Shared.CentreAxis.xAxis, true);
                textArea.Y += border * 4;
                Shared.DrawTextInBox(12, true, desc??"", textArea, col, Shared.CentreAxis.none, true);
            }

            header.bounds = new Rectangle(0, 0, bounds.Width - (scrollbarWidth + border * 2), header.bounds.Height);
            header.Move(bounds.Center.X - header.bounds.Width / 2, currentFlagBounds.Bottom + border * 3);
            header.AddText(12, true, "Propose a New Resolution", col, col, true);
            header.Draw(col, col, 0);

            // The proposal area starts a border below the second header and spans from the box's
            // left edge to the panel's right edge. Its height is the screen height less the header
            // bottom.
            modulePanelMask.bounds = new Rectangle(currentFlagBounds.X, header.bounds.Bottom + border, bounds.Right - currentFlagBounds.Left, GameOptions.screenHeight - header.bounds.Bottom);
            SpriteBatchXNA.End();
            //StencilMask
            Shared.Device.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilMaskDraw, SpriteSortMode.Deferred, SpriteBatchXNA.alphaTestEffect);
            SpriteBatchXNA.Draw(modulePanelMask.whiteImage, modulePanelMask.bounds, Color.White);
            SpriteBatchXNA.End();
            SpriteBatchXNA.Begin(GraphicsStates.State.StencilUseAlphaBlend, SpriteSortMode.Deferred);

            int tempx = currentFlagBounds.X;
            int tempy = modulePanelMask.bounds.Y + border;
            // Rows start a border below the mask top and move up by the scrollbar offset.
            tempy -= scrollbar.moduleListScrollOffset;
            currentFlagBounds.Width -= scrollbarWidth;
            resolutionMouseOver = null;
            // Each proposal row advances scrollSize plus a border, 110 pixels at uiScale 1.
            int scrollSize = (int)(100f * Shared.uiScale);
            if (possibleResolutions != null && possibleResolutions.Count > 0)
            {
                List<GalacticCouncil.CouncilResolution> res = possibleResolutions[Level.myRace];
                // The messages are checked in order (no council, not a member, no proposals), and
                // rows are drawn only when none applies.
                if (Level.council.members.Count == 0)
                {
                    Shared.DrawTextInBox(14, "Galactic Council Not Formed", modulePanelMask.bounds, col, Shared.CentreAxis.bothAxes, true);
                }
                else if(!Level.council.members.Contains(Level.myRace))
                {
                    Shared.DrawTextInBox(14, "Not a Member of Galactic Council", modulePanelMask.bounds, col, Shared.CentreAxis.bothAxes, true);
                }
                else if(res.Count == 0)
                {
                    Shared.DrawTextInBox(14, "No Proposals Available", modulePanelMask.bounds, col, Shared.CentreAxis.bothAxes, true);
                }
                else
                {
                    ColouredUIElement.ResetScrollbar();
                    infoButtonOver = -1;
                    // Halving green and blue gives a reddish tint for proposals the player cannot
                    // afford.
                    Color grayCol = new Color((col.ToVector4() * new Vector4(1, 0.5f, 0.5f, 1)));
                    for (int i = 0; i < res.Count; i++)
                    {
                        bool canAfford = true;
                        int sponsorMemberIndex = -1;
                        // The player's slot in council.members is looked up again for each row,
                        // and its memberPoints decide affordability.
                        if(Level.council.members.Contains(Level.myRace))
                        {
                            for(int j=0;j<Level.council.members.Count;j++)
                            {
                                if(Level.council.members[j] == Level.myRace)
                                {
                                    sponsorMemberIndex = j;
                                }
                            }
                        }
                        if(!(sponsorMemberIndex < 0))
                        {
                                // A cost of 5 against 3 points grays the row; a cost of 3 against
                                // 3 points stays affordable.
                                if(res[i].pointCostToTable > Level.council.memberPoints[sponsorMemberIndex])
                                {
                                    canAfford = false;
                                }
                        }
                        Color toCol = col;
                        if (!canAfford) { toCol = grayCol; }

                        // The title uses the full colour even when unaffordable; only the two
                        // buttons below it take the gray tint.
                        titleButton.Move(bounds.Center.X - titleButton.bounds.Width / 2 - border / 2, tempy + border/2);
                        titleButton.AddText(14, true, possibleResolutions[Level.myRace][i].name, col, col);
                        titleButton.Draw(col, col, 0);
                        titleButton.mouseoverOnActivated = true;
                        titleButton.activated = false;

                        infoButton.Move(titleButton.bounds.Right - infoButton.bounds.Width, titleButton.bounds.Y);
                        infoButton.mouseoverOnActivatedAndMouseover = true;

                        // costButton carries the Propose Vote label and is the clickable part;
                        // voteButton beside it shows the point cost.
                        costButton.Move(titleButton.bounds.X, titleButton.bounds.Bottom);
                        costButton.AddText(12, true, "Propose Vote", toCol, toCol);
                        costButton.grayedOut = !canAfford;
                        voteButton.grayedOut = !canAfford;
                        voteButton.Move(costButton.bounds.Right,costButton.bounds.Y);
                        voteButton.AddText(12, true, "Cost: " + possibleResolutions[Level.myRace][i].pointCostToTable + " points", toCol, toCol);
                        voteButton.mouseoverOnActivated = true;
                        costButton.activated = false;

                        // Hover also needs the cursor inside the clipping mask, so rows scrolled
                        // out of view cannot be hovered, and grayed rows are never recorded.
                        if (modulePanelMask.Contains(MouseHandler.x, MouseHandler.y) && costButton.Contains(MouseHandler.x, MouseHandler.y) && !costButton.grayedOut)
                        {
                            costButton.activated = true;
                            resolutionMouseOver = possibleResolutions[Level.myRace][i];
                        }
                        infoButton.activated = false;
                        if (modulePanelMask.Contains(MouseHandler.x, MouseHandler.y) && infoButton.Contains(MouseHandler.x, MouseHandler.y) && !infoButton.grayedOut)
                        {
                            infoButton.activated = true;
                            infoButtonOver = i;
                        }

                        voteButton.Draw(col, col, 0);
                        infoButton.Draw(col, col, 0);
                        costButton.Draw(col, col, 0);
                        // Hovered buttons get a second pass in purple at quarter alpha as a
                        // highlight.
                        Color selectCol = new Color((Shared.purple.ToVector4() * new Vector4(1, 1, 1, 0.25f)));
                        if (costButton.activated) { costButton.Draw(selectCol, selectCol, 0); }
                        if (infoButton.activated) { infoButton.Draw(selectCol, selectCol, 0); }
                        
                        tempy += scrollSize + border;

                    }
                    scrollbar.Draw(col);
                }

            }
            {
                // Rebuilds the scrollbar only when the count recorded by UpdatePossibleProposals
                // differs from the one it was last built for; before that method runs both are 0,
                // so nothing is rebuilt.
                if (hownumbered != lastnumbered)
                {
                    int resolutionCount = 0;
                    if (possibleResolutions != null)
                    {
                        resolutionCount = possibleResolutions[Level.myRace].Count;
                    }
                    scrollbar.BuildScrollbar(true, Scrollbar.ScrollbarType.RightBlock);
                    lastnumbered = resolutionCount;
                }
            }
            SpriteBatchXNA.End();
        }

        public void UpdatePossibleProposals()
        {
            // Rebuilt from scratch with one entry per race index, so possibleResolutions[i] lines
            // up with Level.races[i].
            possibleResolutions = new List<List<GalacticCouncil.CouncilResolution>>();
            for (int i = 0; i < Level.races.Count; i++)
            {
                 List<GalacticCouncil.CouncilResolution> possibleResolutionsForRace = Level.council.GetViableResolutions(i);
                possibleResolutions.Add(possibleResolutionsForRace);
            }
            // Stored for the scrollbar check in Draw; the hovered info row is cleared because row
            // indexes may not match the new list.
            hownumbered = possibleResolutions[Level.myRace].Count;
            infoButtonOver = -1;
        }
    }
}
