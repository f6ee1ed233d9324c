/*
 * Implements a slide-down side menu: a button toggles a strip that grows from a header line to the
 * bottom of the screen, with a column of vertical tabs beside it and panels shown for the selected
 * tab. The owner must call Generate, after the button's bounds are set, before Draw or
 * CalculateHeight, since both read the tab list and the button's right edge. Each frame it is
 * expected to call AnimateOpenClose, HandleInput, Draw and DrawMenuContents. The open state lives
 * in openingMenu, menuOpen and counter, which these methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SlimDX;
using xna = Microsoft.Xna.Framework.Graphics;
namespace Predestination
{
    /// <summary>
    /// The non-NoBlur elements are the ones drawn; each has a NoBlur twin holding the other
    /// texture, swapped in by SwitchBlur.
    /// </summary>
    public class MenuDropdown
    {
        public ColouredUIElement button, buttonNoBlur;
        ColouredUIElement middle, tabtop, tabmiddle, tabbottom, tabtopCut, tabbottomCut, line;
        ColouredUIElement middleNoBlur, tabtopNoBlur, tabmiddleNoBlur, tabbottomNoBlur, tabtopCutNoBlur, tabbottomCutNoBlur, lineNoBlur;

        /// <summary>
        /// Parallel to panelWhichTab: index i of both lists describes one panel and the tab it
        /// belongs to, kept in step only through AddPanel.
        /// </summary>
        public List<Panel> panels;
        List<int> panelWhichTab;
        public Rectangle bounds;
        public int tabWidth;

        public List<string> tabs;
        public int selectedTab = 0;
        /// <summary>
        /// -99 means no tab is hovered; Draw recomputes it every frame and HandleInput reads the
        /// last value.
        /// </summary>
        public int mousedOverTab = -99;
        
        public bool openingMenu = false;
        public bool menuOpen = false;
        /// <summary>
        /// Current revealed height of the strip in pixels, from 0 (closed) to totalTabHeight
        /// (open); copied into middle.bounds.Height.
        /// </summary>
        float counter = 0;

        public float totalTabHeight;
        public float tabHeight;
        public float pixelsPerFrame;
        public int startTabsAtY;
        int animationSpeed;

        /// <summary>
        /// startTabsFromY is kept only until Generate or CalculateHeight overwrites startTabsAtY
        /// with the line height.
        /// </summary>
        public MenuDropdown(string menuName, int animSpeed, int startTabsFromY)
        {
            startTabsAtY = startTabsFromY;
            button = new ColouredUIElement("\\Menus\\" + menuName + "\\Button", 0, 0, 0, 0);
            middle = new ColouredUIElement("\\Menus\\Sub Button Tab", 0, 0, 0, 0);
            buttonNoBlur = new ColouredUIElement("\\Menus\\" + menuName + "\\Button noblur", 0, 0, 0, 0);
            middleNoBlur = new ColouredUIElement("\\Menus\\Sub Button Tab noblur", 0, 0, 0, 0);
            tabtop = new ColouredUIElement("\\Menus\\Sub Button Tab Top", 0, 0, 0, 0);
            tabmiddle = new ColouredUIElement("\\Menus\\Sub Button Tab Middle", 0, 0, 0, 0);
            tabbottom = new ColouredUIElement("\\Menus\\Sub Button Tab Bottom", 0, 0, 0, 0);
            tabtopCut = new ColouredUIElement("\\Menus\\Sub Button Tab Top Cut", 0, 0, 0, 0);
            tabbottomCut = new ColouredUIElement("\\Menus\\Sub Button Tab Bottom Cut", 0, 0, 0, 0);
            line = new ColouredUIElement("\\Menus\\Sub Button Edge", 0, 0, 0, 0);
            tabtopNoBlur = new ColouredUIElement("\\Menus\\Sub Button Tab Top noblur", 0, 0, 0, 0);
            tabmiddleNoBlur = new ColouredUIElement("\\Menus\\Sub Button Tab Middle noblur", 0, 0, 0, 0);
            tabbottomNoBlur = new ColouredUIElement("\\Menus\\Sub Button Tab Bottom noblur", 0, 0, 0, 0);
            tabtopCutNoBlur = new ColouredUIElement("\\Menus\\Sub Button Tab Top Cut noblur", 0, 0, 0, 0);
            tabbottomCutNoBlur = new ColouredUIElement("\\Menus\\Sub Button Tab Bottom Cut noblur", 0, 0, 0, 0);
            lineNoBlur = new ColouredUIElement("\\Menus\\Sub Button Edge noblur", 0, 0, 0, 0);

            // These elements can be lit by code via forceMouseOver, which Draw uses to highlight a
            // whole tab when any of its pieces is hovered.
            tabtop.forceableMouseOver = true;
            tabmiddle.forceableMouseOver = true;
            tabbottom.forceableMouseOver = true;
            tabtopCut.forceableMouseOver = true;
            tabbottomCut.forceableMouseOver = true;
            button.forceableMouseOver = true;

            panels = new List<Panel>();
            panelWhichTab = new List<int>();
            animationSpeed = animSpeed;
        }
        public void AddPanel(Panel panel, int whichTab)
        {
            panels.Add(panel);
            panelWhichTab.Add(whichTab);
        }

        /// <summary>
        /// Moves counter by at least one pixel per call while animating, growing when the menu is
        /// closed and shrinking when it is open. For example, totalTabHeight 680 and pixelsPerFrame
        /// 34 with animMult 1 give a step of 35, so opening reaches 700 on the 20th call, is
        /// clamped to 680 and menuOpen becomes true.
        /// </summary>
        public void AnimateOpenClose()
        {
            if (openingMenu)
            {
                if (menuOpen) { counter -= (int)((pixelsPerFrame) * Shared.animMult) + 1; }
                else { counter += (int)((pixelsPerFrame) * Shared.animMult) + 1; }
                if (counter >= totalTabHeight) { counter = totalTabHeight; openingMenu = false; menuOpen = true; }
                if (counter <= 0) { counter = 0; openingMenu = false; menuOpen = false; }
                middle.bounds.Height = (int)counter;
            }
            
        }
        public string HandleInput(int x, int y, bool click, int scrolldif, bool doubleclick, bool leftMouseDown)
        {
            string output = "";
            // A click on the button always starts an animation; its direction comes from menuOpen,
            // which AnimateOpenClose reads.
            if (button.Contains(x, y) & click)
            {
                openingMenu = true;
                // Panels are refreshed before each opening, not on close.
                if (!menuOpen)
                {
                    for (int i = 0; i < panels.Count; i++)
                    {
                        panels[i].Update();
                    }
                }
                // Only mid-animation is menuOpen flipped, which reverses direction; at rest the
                // existing state already gives the right direction.
                if(counter > 0 && counter < totalTabHeight)
                {
                    menuOpen = !menuOpen;
                }
                output = "Open Menu";

                Sound.Play("Menu Up");
            }
            // Uses the hover found by the previous Draw, so a tab click works even though Draw
            // runs later in the frame.
            if (click && mousedOverTab != -99) { selectedTab = mousedOverTab; }
            if (menuOpen)
            {
                string panelsOutput = "";
                // Only panels of the selected tab get input; the last one whose result is not
                // "None" wins, and an empty result leaves "Open Menu" or "" in place.
                for (int i = 0; i < panels.Count; i++)
                {
                    if (panelWhichTab[i] == selectedTab)
                    {
                        string k = panels[i].HandleInput(x, y, click, scrolldif, doubleclick, leftMouseDown);
                        if (k != "None") { panelsOutput = k; }
                    }
                }
                if (panelsOutput.Length > 0) { output = panelsOutput; }
            }

            // Flags the input as consumed by the menu when it lands on the button (with a click,
            // upward scroll or double-click), on the open strip, or in the tab column to its
            // right.
            if (button.Contains(x, y))
            {
                if (click || scrolldif > 0 || doubleclick) Shared.interactedWithMenu = true;
            }
            else if (menuOpen && middle.bounds.Contains(x, y))
            {
                Shared.interactedWithMenu = true;
            }
            else if (menuOpen && new Rectangle(middle.bounds.Right, middle.bounds.Top, (int)(tabmiddle.whiteImage.Width * Shared.uiScale), GameOptions.screenHeight).Contains(x,y))
            {
                Shared.interactedWithMenu = true;
            }
            return output;
        }
        /// <summary>
        /// Swaps textures between each element and its NoBlur twin, so a second call restores the
        /// first set.
        /// </summary>
        public void SwitchBlur()
        {
            Texture2D temp;
            temp = button.whiteImage;
            button.whiteImage = buttonNoBlur.whiteImage;
            buttonNoBlur.whiteImage = temp;
            temp = middle.whiteImage;
            middle.whiteImage = middleNoBlur.whiteImage;
            middleNoBlur.whiteImage = temp;
            temp = tabtop.whiteImage;
            tabtop.whiteImage = tabtopNoBlur.whiteImage;
            tabtopNoBlur.whiteImage = temp;
            temp = tabmiddle.whiteImage;
            tabmiddle.whiteImage = tabmiddleNoBlur.whiteImage;
            tabmiddleNoBlur.whiteImage = temp;
            temp = tabbottom.whiteImage;
            tabbottom.whiteImage = tabbottomNoBlur.whiteImage;
            tabbottomNoBlur.whiteImage = temp;
            temp = tabbottomCut.whiteImage;
            tabbottomCut.whiteImage = tabbottomCutNoBlur.whiteImage;
            tabbottomCutNoBlur.whiteImage = temp;
            temp = tabtopCut.whiteImage;
            tabtopCut.whiteImage = tabtopCutNoBlur.whiteImage;
            tabtopCutNoBlur.whiteImage = temp;
            temp = line.whiteImage;
            line.whiteImage = lineNoBlur.whiteImage;
            lineNoBlur.whiteImage = temp;
        }
        public void Draw(Color white, Color uiColour)
        {
            // The button stays lit while the menu is open or moving, or while hovered.
            button.forceMouseOver = menuOpen || openingMenu;
            if (button.Contains(MouseHandler.x, MouseHandler.y)) button.forceMouseOver = true;
            button.Draw(white, uiColour, 0);

            middle.Draw(white, uiColour, 0);
            

            // Draws an edge along the strip's bottom, one pixel up so it overlaps the strip.
            line.DrawAt(white, uiColour, new Rectangle(0, middle.bounds.Bottom - 1, middle.bounds.Width, (int)(line.whiteImage.Height * Shared.uiScale)));
            Rectangle hoverRect = new Rectangle(0, 0, 0, 0);
            mousedOverTab = -99;
            // The five tab elements are shared by all tabs, so hover and visibility are reset for
            // each tab and the elements are drawn inside the loop.
            for (int i = 0; i < tabs.Count; i++)
            {
                tabtop.forceMouseOver = false;
                tabmiddle.forceMouseOver = false;
                tabbottom.forceMouseOver = false;
                tabtopCut.forceMouseOver = false;
                tabbottomCut.forceMouseOver = false;

                tabtop.visible = false;
                tabmiddle.visible = false;
                tabbottom.visible = false;
                tabtopCut.visible = false;
                tabbottomCut.visible = false;

                tabHeight = (int)tabHeight;
                int capHeight = (int)(tabtop.whiteImage.Height * Shared.uiScale);
                int bottomCapHeight = (int)(tabbottom.whiteImage.Height * Shared.uiScale);
                float widthMultiplier = 1;
                if (i != selectedTab) widthMultiplier = 0.75f;
                // Every tab but the first starts one cap height higher than its slot, overlapping
                // the previous tab's bottom cap.
                int spacing = (int)(tabtop.whiteImage.Height * Shared.uiScale);
                if (i == 0) spacing = 0;
                bool haveMouseOver = false;
                //Top Bit
                hoverRect = new Rectangle(middle.bounds.Right, (int)(startTabsAtY - spacing + tabHeight * i), (int)(tabtop.whiteImage.Width * Shared.uiScale * widthMultiplier), (int)Math.Min(Math.Max(middle.bounds.Bottom - (startTabsAtY + tabHeight * i), 0), capHeight));
                // Tabs after the selected one use the cut top image; the selected and earlier tabs
                // use the full top.
                if (i > selectedTab) { tabtopCut.bounds = hoverRect; tabtopCut.visible = true; }
                else
                {
                    // The selected tab is never tested for hover, so it can never become
                    // mousedOverTab.
                    if (i != selectedTab) { if (hoverRect.Contains(MouseHandler.x, MouseHandler.y)) { haveMouseOver = true; } }
                    if (haveMouseOver) { tabtop.forceMouseOver = true; tabmiddle.forceMouseOver = true; tabbottom.forceMouseOver = true; tabtopCut.forceMouseOver = true; tabbottomCut.forceMouseOver = true; }
                    tabtop.bounds = hoverRect;
                    tabtop.visible = true;

                    if (i != selectedTab)
                        line.DrawAt(white, uiColour, new Rectangle(hoverRect.X, hoverRect.Y, (int)(line.whiteImage.Width * Shared.uiScale * 1.5f), hoverRect.Height));
                }
                
                //MidBit
                hoverRect = new Rectangle(hoverRect.Left, hoverRect.Bottom, hoverRect.Width, (int)Math.Min(Math.Max(middle.bounds.Bottom - hoverRect.Bottom + spacing, 0), tabHeight - capHeight * 2 + spacing));
                if (i != selectedTab) { if (hoverRect.Contains(MouseHandler.x, MouseHandler.y)) { haveMouseOver = true; } }
                if (haveMouseOver) { tabtop.forceMouseOver = true; tabmiddle.forceMouseOver = true; tabbottom.forceMouseOver = true; tabtopCut.forceMouseOver = true; tabbottomCut.forceMouseOver = true; }
                tabmiddle.bounds = hoverRect;
                tabmiddle.visible = true;
                // Ends up holding the width of the last tab's middle piece.
                tabWidth = hoverRect.Width;

                if (i != selectedTab)
                    line.DrawAt(white, uiColour, new Rectangle(hoverRect.X, hoverRect.Y, (int)(line.whiteImage.Width * Shared.uiScale * 1.5f), hoverRect.Height));
                //Text goes here
                Vector2 tabTextSize = Shared.MeasureString(16, tabs[i]);
                // The text is drawn rotated a quarter turn, so its height is compared with the
                // piece's width and its length with the piece's height.
                float heightMultiplier = hoverRect.Width / tabTextSize.Y;
                float widthMultiplier2 = hoverRect.Height / tabTextSize.X;

                // The result is used only as the text's alpha, so text fades in as the middle
                // piece is revealed and is invisible while that piece has zero height.
                float textSizeMult = (float)Math.Min(heightMultiplier, widthMultiplier2) * 0.9f;

                Color textBase = new Color(1f, 1f, 1f, 1f);
                // Local copy of the middle piece's rectangle, used later to centre the text; it
                // hides the bounds field.
                Rectangle bounds = new Rectangle(hoverRect.X, hoverRect.Y, hoverRect.Width, hoverRect.Height);

                //Bottom Bit
                hoverRect = new Rectangle(hoverRect.Left, hoverRect.Bottom, hoverRect.Width, Math.Min(Math.Max(middle.bounds.Bottom - hoverRect.Bottom, 0), capHeight));
                if (i != selectedTab) { if (hoverRect.Contains(MouseHandler.x, MouseHandler.y)) { haveMouseOver = true; } }
                if (haveMouseOver) { tabtop.forceMouseOver = true; tabmiddle.forceMouseOver = true; tabbottom.forceMouseOver = true; tabtopCut.forceMouseOver = true; tabbottomCut.forceMouseOver = true; }
                // Tabs before the selected one use the cut bottom image; the selected and later
                // tabs use the full bottom.
                if (i < selectedTab)
                {
                    tabbottomCut.bounds = hoverRect;
                    tabbottomCut.visible = true;
                }
                else
                {
                    if (i != selectedTab)
                        line.DrawAt(white, uiColour, new Rectangle(hoverRect.X, hoverRect.Y, (int)(line.whiteImage.Width * Shared.uiScale * 1.5f), hoverRect.Height));

                    tabbottom.bounds = hoverRect;
                    tabbottom.visible = true;
                }
                tabtop.Draw(white, uiColour, 0);
                tabmiddle.Draw(white, uiColour, 0);
                tabbottom.Draw(white, uiColour, 0);


                tabtopCut.Draw(white, uiColour, 0);
                tabbottomCut.Draw(white, uiColour, 0);

                Color textColour = new Color(textBase.ToVector4() * new Vector4(1, 1, 1, textSizeMult));

                // With a quarter-turn rotation the text runs down from pos and extends left by its
                // height, so these offsets centre it on the middle piece.
                Vector2 pos = new Vector2((int)(bounds.Center.X + tabTextSize.Y / 2f), (int)(bounds.Center.Y - tabTextSize.X / 2f));
                Shared.DrawText(14, true, tabs[i], pos, textColour, Shared.CentreAxis.none, true, (float)(Math.PI / 2));
                if (haveMouseOver) { mousedOverTab = i; }
            }
        }
        /// <summary>
        /// Draws only the selected tab's panels, and only while open or animating.
        /// </summary>
        public void DrawMenuContents(Color white, Color uiColour)
        {
            if (openingMenu || menuOpen)
            {
                float multiplier = 1;
                // While animating, alpha follows the square of the revealed fraction, e.g. half
                // open gives 0.25.
                if (openingMenu) { multiplier = middle.bounds.Height / totalTabHeight; multiplier *= multiplier; }
                for (int i = 0; i < panels.Count; i++)
                {
                    if (panelWhichTab[i] == selectedTab)
                    {
                        panels[i].Draw(new Color(white.ToVector4() * new Vector4(1, 1, 1, multiplier)), new Color(uiColour.ToVector4() * new Vector4(1, 1, 1, multiplier)), multiplier);
                    }
                }
            }
        }
        
        /// <summary>
        /// Starts the closing animation only from the fully open or reversed-to-close state; while
        /// opening from closed menuOpen is false and nothing happens.
        /// </summary>
        public void Close()
        {
            if (menuOpen)
            {
                openingMenu = true;
                for (int i = 0; i < panels.Count; i++)
                {
                    panels[i].ResetAnimation();
                }

                Sound.Play("Menu Up");
            }
        }

        /// <summary>
        /// Sets counter to 0 without sound; the next AnimateOpenClose subtracts a step, hits the
        /// lower clamp and marks the menu closed, updating the strip height then.
        /// </summary>
        internal void CloseInstantly()
        {
            if (menuOpen)
            {
                openingMenu = true;
                for (int i = 0; i < panels.Count; i++)
                {
                    panels[i].ResetAnimation();
                }
                counter = 0;
            }
        }

        internal void Generate(string[] tabnames, int lineheight)
        {
            // The strip starts at the header line, as wide as the button's right edge, with zero
            // height (closed).
            middle.bounds = new Rectangle(0, lineheight, button.bounds.Right, 0);
            middle.forceableMouseOver = true;
            tabs = new List<string>(tabnames);
            CalculateHeight(lineheight);
        }

        /// <summary>
        /// Recomputes layout for the current screen height. For example, screenHeight 720 and
        /// lineheight 39 give totalTabHeight 680; with 4 tabs each is 170 high, and animationSpeed
        /// 20 gives 34 pixels per frame.
        /// </summary>
        public void CalculateHeight(int lineheight)
        {
            startTabsAtY = lineheight;
            totalTabHeight = GameOptions.screenHeight - (lineheight + 1);
            tabHeight = totalTabHeight / tabs.Count;
            pixelsPerFrame = totalTabHeight / animationSpeed;
            // Covers the whole area the strip can occupy when fully open, not its current animated
            // height.
            bounds = new Rectangle(0, lineheight, button.bounds.Right, (int)totalTabHeight);
        }
    }

    /// <summary>
    /// Where a panel sits in its menu's panels list, in the order MainUI adds them.
    /// </summary>
    public static class MenuPanel
    {
        public enum Panels { ResearchPanel = 0, CouncilPanel = 1 }
    }
}
