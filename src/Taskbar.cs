/*
 * Shows a row of notification icons, each paired with a PopupInfo that is opened or discarded when
 * the player clicks it. Each Add method builds a PopupInfo for one kind of event and hands it to
 * AddPopup, which places an icon in the next free slot, animates it in from the left or from
 * above, and starts a turn countdown. The lists buttons, popups, startAreas and turnsLeft are kept
 * in lockstep, so index i in each refers to the same notification. DismissButton removes an entry
 * from all four lists and slides later icons one slot left. Initialise must run before any icon is
 * added, because AddPopup reads the static icons table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using static Predestination.MainUI;

namespace Predestination
{
    public class TaskBar
    {
        /// <summary>
        /// Screen area of the whole taskbar; icons are laid out from its top-left corner, and the
        /// Intersects overloads test against it rather than against single icons.
        /// </summary>
        public Rectangle bounds;
        /// <summary>
        /// Icons in slot order, left to right; must stay the same length as popups, startAreas and
        /// turnsLeft.
        /// </summary>
        public List<ColouredUIElement> buttons;
        private List<PopupInfo> popups;
        /// <summary>
        /// Resting rectangle of each icon, shifted left together with its icon whenever an earlier
        /// one is dismissed.
        /// </summary>
        private List<Rectangle> startAreas;
        /// <summary>
        /// Turns remaining before each icon dismisses itself; NextTurn counts these down.
        /// </summary>
        private List<int> turnsLeft;
        private double startTime;
        private double timeCalc;
        private double animTime;
        public float transition;
        public bool dropInFromLeft;
        public bool animating;
        private int resizex;
        private int resizey;
        public int iconWidth;
        public int iconHeight;
        /// <summary>
        /// The icon most recently removed by DismissButton, whether by click, right-click, expiry
        /// or Clear.
        /// </summary>
        public ColouredUIElement lastDismissed;
        /// <summary>
        /// Shared by every taskbar and filled by Initialise with one texture per TaskbarType value.
        /// </summary>
        public static Dictionary<TaskbarType, Texture2D> icons;

        public TaskBar(Rectangle area, bool left)
        {
            // Copies the given area; the left flag is only stored.
            bounds = new Rectangle(area.X, area.Y, area.Width, area.Height);
            buttons = new List<ColouredUIElement>();
            startAreas = new List<Rectangle>();
            turnsLeft = new List<int>();
            dropInFromLeft = left;
            popups = new List<PopupInfo>();
        }

        /// <summary>
        /// Loads a texture for every TaskbarType value from the current UI theme's TaskbarIcons
        /// folder, using the enum name plus ".png" as the file name, so each enum value needs a
        /// matching image.
        /// </summary>
        public static void Initialise()
        {
            icons = new Dictionary<TaskbarType, Texture2D>();
            foreach (TaskbarType type in Enum.GetValues(typeof(TaskbarType)))
            {
                Texture2D colonyEstablished = Shared.Content.Load<Texture2D>("UIimages\\" + GameOptions.UIName + "\\TaskbarIcons\\" + type.ToString() + ".png");
                icons.Add(type, colonyEstablished);
            }
        }

        public void AddArrivedAtSystem(Star star, bool dropdown = false)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.OpenStar);
            info.AddArriveAtStar(star);
            AddPopup(TaskbarType.Scout, info, dropdown);
            // AddPopup has just appended this icon, so the last startAreas entry is its resting
            // rectangle; it is recorded in the popup info.
            info.arriveAtStarStartRect = startAreas[startAreas.Count - 1];
            Sound.Play("sonar2");
        }

        public void AddFleet(Fleet fleet, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.OpenFleet);
            info.AddFleet(fleet);
            AddPopup(TaskbarType.Fleet, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddBlockadeWarning(Star star, string blockadeRaceName, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddStarBlockaded(star, blockadeRaceName);
            info.AddJingle("Jingle War Negative",0.5f);
            AddPopup(TaskbarType.Warning, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddFoundAnomaly(Planet planet, Planet.Anomaly anomaly, bool dropdown, Technology technology)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddFoundAnomaly(anomaly, planet, technology);
            AddPopup(TaskbarType.FoundSomething, info, dropdown);
            Sound.Play("sonar2");
        }


        public void AddFoundArtifact(Planet planet, Infrastructure infrastructureArtifact, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddFoundArtifact(infrastructureArtifact, planet);
            info.AddJingle("Jingle Discovery",0.5f);
            AddPopup(TaskbarType.ResearchComplete, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddFoundArtifact(Planet planet, Technology shipArtifact, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddFoundArtifact(shipArtifact, planet);
            info.AddJingle("Jingle Discovery", 0.5f);
            AddPopup(TaskbarType.ResearchComplete, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddFoundNoArtifact(Planet planet, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddFoundNoArtifact(planet);
            AddPopup(TaskbarType.ResearchComplete, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddFoundRareDeposit(Planet planet, Deposit deposit, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddFoundDeposit(deposit, planet);
            AddPopup(TaskbarType.FoundSomething, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddConquerMessage(Planet planet, string conquerTitle, string conquerMessage, bool dropdown = false)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddPlanetConquer(planet, conquerTitle, conquerMessage);
            AddPopup(TaskbarType.ColonyEstablished, info, dropdown);
            Sound.Play("sonar2");
        }


        public void AddPowerCut(Planet planet, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddPowerCut(planet);
            AddPopup(TaskbarType.Warning, info, dropdown);
            Sound.Play("sonar2");
        }


        public void AddResourceWarning(Planet planet, string resourceWarningTitle, string resourceWarningMessage, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddResourceWarning(planet, resourceWarningTitle, resourceWarningMessage);
            AddPopup(TaskbarType.Warning, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddStrikeIndustrial(Planet planet, bool strikeHasEnded, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            // The industrial, scientific and administrative strike methods differ only in the code
            // 1, 2 or 3 they pass to AddStrikeAction.
            info.AddStrikeAction(planet, strikeHasEnded, 1);
            AddPopup(TaskbarType.Warning, info, dropdown);
            Sound.Play("sonar2");
        }
        public void AddStrikeScientific(Planet planet, bool strikeHasEnded, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddStrikeAction(planet, strikeHasEnded, 2);
            AddPopup(TaskbarType.Warning, info, dropdown);
            Sound.Play("sonar2");
        }
        public void AddStrikeAdministrative(Planet planet, bool strikeHasEnded, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddStrikeAction(planet, strikeHasEnded, 3);
            AddPopup(TaskbarType.Warning, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddSplinterColony(Planet planet, bool splinterColonyHasDied, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddSplinterColony(planet, splinterColonyHasDied);
            AddPopup(TaskbarType.ColonyEstablished, info, dropdown);
            info.AddJingle("Jingle Discovery", 0.5f);
            Sound.Play("sonar2");
        }


        public void AddPlanetSurvey(Planet planet, string surveyReport, bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddSurveyReport(planet, surveyReport);
            AddPopup(TaskbarType.Planet, info, dropdown);
            Sound.Play("sonar2");
        }

        public void AddResearchComplete(Technology technology, bool dropdown = false)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddResearchComplete(technology);
            AddPopup(TaskbarType.ResearchComplete, info, dropdown);
            // Plays the research jingle right away instead of the sonar sound, unlike the methods
            // that attach a jingle to the popup through AddJingle.
            Music.PlayJingle("Jingle Research Complete",0.5f);
        }

        internal void AddTaxOpen(bool dropdown)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddTaxOpen();
            info.AddJingle("Jingle War Negative", 0.5f);
            AddPopup(TaskbarType.Warning, info, dropdown);
            Sound.Play("sonar2");
        }

        internal void AddTemporalRift(TemporalRift rift, bool dropdown = false)
        {
            PopupInfo info = new PopupInfo(PopupInfo.PopupType.Basic);
            info.AddTemporalRift(rift);
            AddPopup(TaskbarType.FoundSomething, info, dropdown);
            Sound.Play("sonar2");
        }



        /// <summary>
        /// Creates the icon at the next free slot, sized from its texture times the UI scale, and
        /// adds the popup, start area and countdown at the same index so the lists stay in step.
        /// </summary>
        public void AddPopup(TaskbarType type, PopupInfo popupInfo, bool dropdown = false)
        {
            ColouredUIElement newIcon = new ColouredUIElement(icons[type], new Rectangle((int)NextButtonLocation().X, (int)NextButtonLocation().Y, (int)(icons[type].Width * Shared.uiScale), (int)(icons[type].Height * Shared.uiScale)));
            // Slide-in icons use half the window animation frame count; drop-down icons override
            // this with 1000 below.
            newIcon.framesCalc = GameOptions.timerWindowAnimationFrames / 2;
            buttons.Add(newIcon);
            // iconWidth and iconHeight always describe the most recently added icon.
            iconWidth = buttons[buttons.Count-1].bounds.Width;
            iconHeight = buttons[buttons.Count-1].bounds.Height;
            popups.Add(popupInfo);
            int index = buttons.Count - 1;
            // A slide-in icon starts just off the left edge (X equal to minus its width) at its
            // slot's height; a drop-down icon starts just above the top (Y equal to minus its
            // height) at its slot's X.
            if (!dropdown)
            {
                buttons[index].originalBounds = new Rectangle(-buttons[index].bounds.Width, buttons[index].bounds.Y, buttons[index].bounds.Width, buttons[index].bounds.Height);
            }
            else
            {
                buttons[index].originalBounds = new Rectangle(buttons[index].bounds.X, -buttons[index].bounds.Height, buttons[index].bounds.Width, buttons[index].bounds.Height);
                newIcon.framesCalc = 1000;
            }
            // finalBounds keeps the slot position, while bounds is moved to the off-screen start
            // before the animation begins.
            buttons[index].finalBounds = new Rectangle(buttons[index].bounds.X, buttons[index].bounds.Y, buttons[index].bounds.Width, buttons[index].bounds.Height);
            buttons[index].bounds = new Rectangle(buttons[index].originalBounds.X, buttons[index].originalBounds.Y, buttons[index].originalBounds.Width, buttons[index].originalBounds.Height);
            buttons[index].StartAnimating();
            startAreas.Add(buttons[index].finalBounds);
            turnsLeft.Add(GameOptions.popupNumTurnsTaskbarIconsLast);
            // Any new notification switches off automatic turn ending.
            GameOptions.PRIVATEendingTurnsAutomatically = false;
        }

        public void NextTurn()
        {
            // Counts every icon down by one turn; with a lifetime of 3, an icon is dismissed on
            // the third NextTurn after it was added.
            for (int i = 0; i < buttons.Count; i++)
            {
                turnsLeft[i]--;
                if (turnsLeft[i] <= 0)
                {
                    DismissButton(i);
                    // DismissButton removed entry i and shifted the later entries down, so i is
                    // stepped back to visit the entry that now sits at i.
                    i--;
                }
            }
        }

        /// <summary>
        /// Returns the slot after the last icon: bounds.X plus one fixed step of 52 scaled pixels
        /// per existing icon, whatever the icons' real widths. With uiScale 1.5 each step is
        /// truncated to 78, so with three icons X is bounds.X + 234.
        /// </summary>
        public Vector2 NextButtonLocation()
        {
            Vector2 nextLocation = new Vector2(bounds.X, bounds.Y); ;
            for (int i = 0; i < buttons.Count; i++)
            {
                nextLocation.X += (int)(52f * Shared.uiScale);
            }
            return nextLocation;
        }

        public void Draw(Color white, Color uiColour)
        {
            // Immediate sort mode draws the icons in list order with alpha blending.
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].Draw(white, uiColour,0);
            }
            SpriteBatchXNA.End();
        }

        public void MouseDown(int x, int y)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                // Only the first icon under the cursor is handled: its popup is added to the
                // shared popupQueue, the icon is removed, and the loop stops because the indices
                // have shifted.
                if (buttons[i].bounds.Contains(x, y))
                {
                    popupQueue.Add(popups[i]);
                    DismissButton(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes one notification from all four parallel lists and slides each later icon one
        /// slot to the left.
        /// </summary>
        private void DismissButton(int remove)
        {
            lastDismissed = buttons[remove];
            popups.RemoveAt(remove);
            startAreas.RemoveAt(remove);
            buttons.RemoveAt(remove);
            turnsLeft.RemoveAt(remove);
            // Each later icon restarts its animation from wherever it is now, even mid-slide,
            // toward a target one step further left. At uiScale 1, dismissing index 1 of four
            // icons retargets the icons at X 104 and 156 to 52 and 104.
            for (int i = remove; i < buttons.Count; i++)
            {
                buttons[i].activated = false;
                buttons[i].originalBounds = new Rectangle(buttons[i].bounds.X, buttons[i].bounds.Y, buttons[i].bounds.Width, buttons[i].bounds.Height);
                buttons[i].finalBounds.X -= (int)(52f * Shared.uiScale);
                buttons[i].framesCalc = 200;
                buttons[i].StartAnimating();
                // Start areas move with their icons so they keep matching finalBounds.
                startAreas[i] = new Rectangle(startAreas[i].X - (int)(52f * Shared.uiScale), startAreas[i].Y, startAreas[i].Width, startAreas[i].Height);

            }
        }

        public void RightClick(int x, int y)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].bounds.Contains(x, y))
                {
                    // Right-click removes the icon without queuing its popup; setting i to a large
                    // value ends the loop after the first hit.
                    DismissButton(i);
                    i = 1000000;
                }
            }
        }

        public void Animate()
        {
            // Reports true when at least one icon was still animating at the start of this frame.
            animating = false;
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].animating == true)
                {

                    buttons[i].Animate();
                    animating = true;
                }
            }
        }

        public void MouseMoved(int x, int y, int xdif, int ydif)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                
            }
        }

        /// <summary>
        /// Like the other two overloads, this tests the taskbar's whole area, not individual icons.
        /// </summary>
        public bool Intersects(Rectangle rectangle)
        {
            return bounds.Intersects(rectangle);
        }

        public bool Intersects(int x, int y)
        {
            return (bounds.Contains(x, y));
        }

        public bool Intersects(Window window)
        {
            return bounds.Intersects(window.bounds);
        }

        internal void Clear()
        {
            // Dismisses from the front until nothing is left; no popups are queued.
            while (buttons.Count>0)
            {
                DismissButton(0);
            }
        }

        /// <summary>
        /// Each value also names the texture file that Initialise loads for it.
        /// </summary>
        public enum TaskbarType
        {
            ColonyEstablished,
            Fleet,
            FoundSomething,
            Planet,
            ResearchComplete,
            Scout,
            Ship,
            Star,
            Warning,
            TemporalRift,
            GalacticCouncil,
            SpyMissionSuccess,
            SpyKilled,
            WarDeclared
        }
    }
}
