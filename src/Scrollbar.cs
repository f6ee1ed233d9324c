/*
 * Positions and drives a vertical scrollbar (up button, down button, track and draggable notch)
 * beside a panel mask. It turns clicks, wheel movement, notch drags and queued smooth scrolls into
 * the public moduleListScrollOffset, the number of pixels the list is scrolled down. The
 * constructor reads pixel insets from the UI details file and creates the four elements.
 * RebuildScrollbarHeight lays them out from the list height and scroll type. Each Draw call
 * applies input against the existing layout, rebuilds from ColouredUIElement's static highest and
 * lowest item values, then draws.
 */
using Microsoft.Xna.Framework;
using System;

namespace Predestination
{
    public class Scrollbar
    {
        ColouredUIElement scrollup, scrolldown, scrollbar, scrollnotch;
        public ColouredUIElement modulePanelMask;
        /// <summary>
        /// Largest allowed scroll offset: list height minus the active area. It is zero or negative
        /// when the list fits, and that turns off wheel and drag scrolling.
        /// </summary>
        int moduleWindowScrollDownMax;
        int moduleListScrollIncrement;
        int scrollbarHardOffsetX, scrollbarHardOffsetY;
        /// <summary>
        /// Ratio of notch travel to list pixels. It places the notch from the offset and turns
        /// notch drags into list movement.
        /// </summary>
        float moduleListScrollFactorForNotch;
        public int moduleListScrollOffset;
        /// <summary>
        /// True from a click on the notch until the mouse button is released; while it is set, the
        /// up and down buttons ignore clicks.
        /// </summary>
        public bool scrollingpanel;
        ScrollbarType scrollbarType;
        bool smoothScroll = false;
        /// <summary>
        /// Distance still left in a queued smooth scroll, spent in shrinking steps by HandleInput;
        /// positive values move toward the top.
        /// </summary>
        int smoothScrollingTo = 0;

        /// <summary>
        /// Last list height laid out, compared on each rebuild so an unchanged layout is skipped.
        /// </summary>
        int listHeight;

        public enum ScrollbarType
        {
            LeftWithAngle, LeftBlock, RightBlock, RightWithAngle, FarLeftWithAngle, FarLeftBlock, FarRightBlock, LeftWithTopAndBottomAngle, NoChange
        }

        public Scrollbar(ColouredUIElement modulePanelMask, int increment=0, ScrollbarType scrollbarType = ScrollbarType.LeftWithAngle)
        {
            this.scrollbarType = scrollbarType;

            string path = "Content/UIimages/" + GameOptions.UIName + "/" + "UIDetails.txt";
            string readText = System.IO.File.ReadAllText(path);
            // Entries 2 and 3 of the comma-separated details file hold the horizontal and vertical
            // button insets. A failed parse leaves the inset at 0, and a file with fewer than four
            // entries throws.
            string[] readTextarray = readText.Split(',');

            int.TryParse(readTextarray[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out scrollbarHardOffsetX);
            // Negated so that Left - offsetX on the left side and Right + offsetX on the right
            // side both move the buttons inward by the file value.
            scrollbarHardOffsetX = -scrollbarHardOffsetX;
            int.TryParse(readTextarray[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out scrollbarHardOffsetY);


            scrollbarHardOffsetX = (int)(scrollbarHardOffsetX * Shared.uiScale);
            scrollbarHardOffsetY = (int)(scrollbarHardOffsetY * Shared.uiScale);

            this.modulePanelMask = modulePanelMask;
            moduleListScrollOffset = 0;
            moduleWindowScrollDownMax = 0;
            moduleListScrollIncrement = increment;
            // A zero increment selects the default step of 50 pixels scaled by uiScale, so 0
            // cannot be used as a real step.
            if (increment == 0)
            {
                moduleListScrollIncrement = (int)(Shared.uiScale * 50);
            }

            moduleListScrollFactorForNotch = 0f;
            scrollingpanel = false;
            // These starting positions sit at the mask's corner and are moved by
            // RebuildScrollbarHeight; the scaled 16-pixel button sizes carry over into that
            // layout.
            scrollup = new ColouredUIElement("FleetCombat\\scrollup", modulePanelMask.bounds.Left, modulePanelMask.bounds.Top, (int)(16 * Shared.uiScale), (int)(16 * Shared.uiScale));
            scrolldown = new ColouredUIElement("FleetCombat\\scrolldown", modulePanelMask.bounds.Left, modulePanelMask.bounds.Bottom, (int)(16 * Shared.uiScale), (int)(16 * Shared.uiScale));
            scrollbar = new ColouredUIElement("FleetCombat\\scrollbar", modulePanelMask.bounds.Left, modulePanelMask.bounds.Top, scrollup.bounds.Width, modulePanelMask.bounds.Height);
            scrollnotch = new ColouredUIElement("FleetCombat\\scrollnotch", modulePanelMask.bounds.Left, modulePanelMask.bounds.Top + scrollup.bounds.Height, scrollup.bounds.Width, modulePanelMask.bounds.Height - scrollup.bounds.Height - scrolldown.bounds.Height);
        }

        /// <summary>
        /// Reuses the last list height; any type other than NoChange forces the rebuild, even at
        /// the same height.
        /// </summary>
        public void BuildScrollbar(bool resetPositionToZero, ScrollbarType changeType = ScrollbarType.NoChange)
        {
            if (resetPositionToZero)
            {
                moduleListScrollOffset = 0;
            }

            if (changeType != ScrollbarType.NoChange)
            {
                scrollbarType = changeType;
                RebuildScrollbarHeight(listHeight, true);
            }
            else
            {
                RebuildScrollbarHeight(listHeight);
            }
        }

        /// <summary>
        /// Queues a scroll of this many pixels and replaces any unfinished one. HandleInput spends
        /// it over later frames, and positive values move toward the top.
        /// </summary>
        internal void SmoothScroll(int scroll)
        {
            smoothScroll = true;
            smoothScrollingTo = scroll;
        }

        public void RebuildScrollbarHeight(int y, bool forceReset = false)
        {
            int newListHeight = y;
            // Layout is only recomputed when forced, when the height changes, or on each debug D4
            // press so layout edits can be seen live.
            if (forceReset || listHeight != newListHeight || ((GameOptions.CHEAT_DEBUG_MODE_ENABLED && KeyboardHandler.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.D4))))
            {
                listHeight = newListHeight;

                // Types that none of the branches below match keep this value of 1.
                int activeAreaHeight = 1;
                float moduleListScrollFactor = 1f;

                if (this.scrollbarType == ScrollbarType.LeftBlock)
                {
                    // Block types give up one button height for the down button at the bottom.
                    activeAreaHeight = this.modulePanelMask.bounds.Height - scrollup.bounds.Height;
                }
                if (this.scrollbarType == ScrollbarType.RightBlock)
                {
                    activeAreaHeight = this.modulePanelMask.bounds.Height - scrollup.bounds.Height;
                }
                if (this.scrollbarType == ScrollbarType.FarRightBlock)
                {
                    activeAreaHeight = this.modulePanelMask.bounds.Height - scrollup.bounds.Height;
                }
                if (this.scrollbarType == ScrollbarType.LeftWithAngle)
                {
                    // Angled types also give up the vertical inset read from the details file.
                    activeAreaHeight = this.modulePanelMask.bounds.Height - (scrollbarHardOffsetY + scrollup.bounds.Height);
                }
                if (this.scrollbarType == ScrollbarType.RightWithAngle)
                {
                    activeAreaHeight = this.modulePanelMask.bounds.Height - (scrollbarHardOffsetY + scrollup.bounds.Height);
                }
                if (this.scrollbarType == ScrollbarType.LeftWithTopAndBottomAngle)
                {
                    // Two button heights are taken because the up button sits one height below the
                    // top.
                    activeAreaHeight = this.modulePanelMask.bounds.Height - (scrollup.bounds.Height + scrollup.bounds.Height);
                }


                // Full notch height before scaling: the active area minus the up button.
                int notchHeight = activeAreaHeight - scrollup.bounds.Height;

                // Simplifies to (activeAreaHeight - button height) / listHeight. Example: a
                // 400-pixel LeftBlock mask with 16-pixel buttons gives activeAreaHeight 384. A
                // 768-pixel list then gives factor 368 / 768 ≈ 0.479, notch height 368 × 0.479 ≈
                // 176 and a scroll maximum of 384. The division is floating point, so a zero
                // listHeight does not throw.
                moduleListScrollFactor = 1f - (((float)listHeight - (float)activeAreaHeight + scrollup.bounds.Height) / listHeight);
                // A list that fits the active area keeps the unscaled notch height.
                if (listHeight > activeAreaHeight)
                {
                    notchHeight = (int)((float)(notchHeight) * (float)moduleListScrollFactor);
                }
                moduleWindowScrollDownMax = (int)(listHeight - activeAreaHeight);
                moduleListScrollFactorForNotch = moduleListScrollFactor;

                // Right-side buttons are anchored to the mask's right edge, clamped to the screen
                // width.
                int rightWidth = Math.Min(modulePanelMask.bounds.Right, GameOptions.screenWidth);

                if (this.scrollbarType == ScrollbarType.LeftBlock)
                {
                    scrollup.bounds = new Rectangle(modulePanelMask.bounds.Left - scrollbarHardOffsetX, modulePanelMask.bounds.Top, scrollup.bounds.Width, scrollup.bounds.Height);
                    scrolldown.bounds = new Rectangle(modulePanelMask.bounds.Left - scrollbarHardOffsetX, modulePanelMask.bounds.Top + activeAreaHeight, scrolldown.bounds.Width, scrolldown.bounds.Height);
                }
                if (this.scrollbarType == ScrollbarType.RightBlock)
                {
                    scrollup.bounds = new Rectangle((rightWidth) - scrollup.bounds.Width, modulePanelMask.bounds.Top, scrollup.bounds.Width, scrollup.bounds.Height);
                    scrolldown.bounds = new Rectangle((rightWidth) - scrollup.bounds.Width, modulePanelMask.bounds.Top + activeAreaHeight, scrolldown.bounds.Width, scrolldown.bounds.Height);
                }
                if (this.scrollbarType == ScrollbarType.FarRightBlock)
                {
                    // FarRightBlock starts the buttons at that edge, outside the mask rather than
                    // inside it.
                    scrollup.bounds = new Rectangle((rightWidth), modulePanelMask.bounds.Top, scrollup.bounds.Width, scrollup.bounds.Height);
                    scrolldown.bounds = new Rectangle((rightWidth), modulePanelMask.bounds.Top + activeAreaHeight, scrolldown.bounds.Width, scrolldown.bounds.Height);
                }

                if (this.scrollbarType == ScrollbarType.LeftWithAngle)
                {
                    scrollup.bounds = new Rectangle(modulePanelMask.bounds.Left - scrollbarHardOffsetX, modulePanelMask.bounds.Top, scrollup.bounds.Width, scrollup.bounds.Height);
                    scrolldown.bounds = new Rectangle(modulePanelMask.bounds.Left - scrollbarHardOffsetX, modulePanelMask.bounds.Top + activeAreaHeight, scrolldown.bounds.Width, scrolldown.bounds.Height);
                }
                if (this.scrollbarType == ScrollbarType.RightWithAngle)
                {
                    scrollup.bounds = new Rectangle((rightWidth) - scrollup.bounds.Width + scrollbarHardOffsetX, modulePanelMask.bounds.Top, scrollup.bounds.Width, scrollup.bounds.Height);
                    scrolldown.bounds = new Rectangle((rightWidth) - scrollup.bounds.Width + scrollbarHardOffsetX, modulePanelMask.bounds.Top + activeAreaHeight, scrolldown.bounds.Width, scrolldown.bounds.Height);
                }

                //scrollup is altered to account for the hideaway angle
                if (this.scrollbarType == ScrollbarType.LeftWithTopAndBottomAngle)
                {
                    scrollup.bounds = new Rectangle(modulePanelMask.bounds.Left - scrollbarHardOffsetX, modulePanelMask.bounds.Top + scrollup.bounds.Height, scrollup.bounds.Width, scrollup.bounds.Height);
                    scrolldown.bounds = new Rectangle(modulePanelMask.bounds.Left - scrollbarHardOffsetX, modulePanelMask.bounds.Top + activeAreaHeight, scrolldown.bounds.Width, scrolldown.bounds.Height); 
                }


                // The track fills the gap between the bottom of the up button and the top of the
                // down button.
                scrollbar.bounds = new Rectangle(scrollup.bounds.X, scrollup.bounds.Bottom, scrollup.bounds.Width, scrolldown.bounds.Top - scrollup.bounds.Bottom);

                scrollnotch.bounds = new Rectangle(scrollup.bounds.X, scrollup.bounds.Bottom, scrollup.bounds.Width, notchHeight);
                // originalBounds keeps the notch position at zero offset; HandleInput places the
                // notch relative to it.
                scrollnotch.originalBounds = new Rectangle(scrollup.bounds.X, scrollup.bounds.Bottom, scrollup.bounds.Width, notchHeight);

                scrollup.visible = true;
                scrolldown.visible = true;
                scrollnotch.visible = true;
                scrollbar.visible = true;
            }

            // These flags and parents are set on every call, even when the layout was not
            // recomputed.
            scrollbar.mouseoverOnActivated = true;
            scrollbar.activated = false;
            scrollnotch.mouseoverOnActivatedAndMouseover = true;

            // FarRightBlock, whose buttons lie outside the mask, detaches the elements from it;
            // every other type parents them to the mask.
            if (scrollbarType == ScrollbarType.FarRightBlock)
            {
                scrollup.parent = null;
                scrolldown.parent = null;
                scrollnotch.parent = null;
                scrollbar.parent = null;
            }
            else
            {
               scrollup.parent = modulePanelMask;
                scrolldown.parent = modulePanelMask;
                scrollnotch.parent = modulePanelMask;
                scrollbar.parent = modulePanelMask;
            }          

        }

        public void Draw(Color col)
        {
            // The shadow colour keeps col's RGB. Its alpha becomes 0 unless col is fully opaque (A
            // = 255), in which case col is used unchanged.
            float a = col.A / 255f;
            if (a < 1f)
                a = 0f;
            Color shadowColour = new Color(col.ToVector4() * new Vector4(1f, 1f, 1f, a));

            // Input runs before the rebuild, so it works against the layout from the previous
            // call's heights.
            HandleInput();
            int height = ColouredUIElement.highestItemForScrollbar - ColouredUIElement.lowestItemForScrollbar;
            RebuildScrollbarHeight(height);
            // The notch is drawn last, on top of the track.
            scrollbar.Draw(shadowColour,shadowColour);
            scrolldown.Draw(shadowColour, shadowColour);
            scrollup.Draw(shadowColour, shadowColour);
            scrollnotch.Draw(shadowColour, shadowColour);
        }



        private void HandleInput()
        {
            int change = 0;
           // A click on the notch starts a drag, and the up and down buttons stay blocked until
           // the mouse button is released.
           if ((MouseHandler.click && scrollnotch.bounds.Contains(MouseHandler.x, MouseHandler.y)))
                scrollingpanel = true;

            bool useScrollButtons = true;
            if (scrollingpanel)
                useScrollButtons = false;

            if (useScrollButtons)
            {
                if (MouseHandler.click && scrollup.bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                    // A positive change scrolls toward the top because it is subtracted from the
                    // offset.
                    change += moduleListScrollIncrement;
                }
                if (MouseHandler.click && scrolldown.bounds.Contains(MouseHandler.x, MouseHandler.y))
                {
                    change -= moduleListScrollIncrement;
                }
            }
            // Release is checked before the drag movement below, so the frame of release applies
            // no drag movement.
            if (scrollingpanel && MouseHandler.clickRelease)
                scrollingpanel = false;

            scrollnotch.activated = scrollingpanel;

            bool mouseWheel = false;
            // The wheel counts only while the pointer is over the mask.
            if (modulePanelMask.Contains(MouseHandler.x, MouseHandler.y) && MouseHandler.scrolldif != 0)
            {
                mouseWheel = true;
            }

            // A smooth scroll replaces any button change this frame with a sixth of the remaining
            // distance, and never less than one pixel. Example: 60 remaining gives steps 10, 8, 7,
            // 5, and so on down to single pixels. Integer division truncates toward zero, so a
            // step never exceeds what remains and the distance reaches exactly 0.
            if (smoothScroll)
            {
                if (smoothScrollingTo < 0)
                {
                    change = Math.Min(smoothScrollingTo / 6, -1);
                }
                else
                {
                    change = Math.Max(smoothScrollingTo / 6, 1);
                }

                smoothScrollingTo -= change;

                if (smoothScrollingTo == 0)
                {
                    smoothScrollingTo = 0;
                    smoothScroll = false;
                }
            }
         

            // Wheel and notch drag are exclusive, and both need a positive scroll maximum.
            if (mouseWheel == true)
            {
                if (MouseHandler.scrolldif != 0 && moduleWindowScrollDownMax > 0)
                {
                    // Each wheel event moves by one increment, however far the wheel turned; a
                    // negative scrolldif moves the offset down.
                    if (MouseHandler.scrolldif < 0)
                    {
                        change -= moduleListScrollIncrement;
                    }
                    else if (MouseHandler.scrolldif > 0)
                    {
                        change += moduleListScrollIncrement;
                    }
                }
            }
            else if (scrollingpanel && MouseHandler.ydif != 0 && moduleWindowScrollDownMax > 0)
            {
                // Dividing by the notch factor turns notch movement into list movement. With
                // factor 0.479, a 10-pixel drag down adds 20 to the offset after truncation.
                change -= (int)(MouseHandler.ydif / moduleListScrollFactorForNotch);
            }

            if (change != 0)
            {
                moduleListScrollOffset -= change;
                // The offset is clamped to [0, moduleWindowScrollDownMax]. The lower bound is
                // checked last, so a negative maximum still leaves the offset at 0.
                if (moduleListScrollOffset > moduleWindowScrollDownMax)
                {
                    change -= moduleWindowScrollDownMax - moduleListScrollOffset;
                    moduleListScrollOffset = moduleWindowScrollDownMax;
                }
                if (moduleListScrollOffset < 0)
                {
                    change += moduleListScrollOffset;
                    moduleListScrollOffset = 0;
                }
                // The notch moves from its zero-offset position by offset × factor. With factor
                // 0.479 and the maximum offset of 384, it sits about 184 pixels down.
                scrollnotch.bounds = new Rectangle(scrollnotch.bounds.X, scrollnotch.originalBounds.Y + (int)(moduleListScrollOffset * moduleListScrollFactorForNotch), scrollnotch.bounds.Width, scrollnotch.bounds.Height);
            }
        }
    }
}
