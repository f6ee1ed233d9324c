/*
 * Runs the ship designer's toolbox panel for one selected part. SetActivePart picks the part and
 * matches the flip, mirror and copy buttons to it. HandleInput turns left clicks into changes on
 * that part or on the shared ShipYardScreen.instance state, and Draw lays out and paints the
 * controls each frame. Most effects go through that screen object: the chosen tool, the picked-up
 * part, the placing flag, the dirty render target flag and the recolour calls. Draw moves each
 * button before painting it, and HandleInput hit-tests those bounds, so the layout from the
 * previous Draw decides what a click lands on.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Predestination
{
    public class ShipDesignerTransformPanel
    {

        /// <summary>
        /// Option checkboxes. HandleInput hit-tests and toggles all four, but Draw positions and
        /// paints only snapMoveCheckbox and snapRotationCheckbox; the height of clampCheckbox is
        /// used for vertical spacing.
        /// </summary>
        public Panel.CheckBox clampCheckbox;
        public Panel.CheckBox snapRotationCheckbox;
        public Panel.CheckBox showGrabbyCheckbox;
        public Panel.CheckBox snapMoveCheckbox;

        /// <summary>
        /// Written only by MoveTo. Draw computes its layout from the part window and header bounds
        /// instead of these values.
        /// </summary>
        int xPosition;
        int yPosition;

        /// <summary>
        /// Fade level of the panel, read here but never written in this class. HandleInput does
        /// nothing until it reaches 1.
        /// </summary>
        public float alpha;
        /// <summary>
        /// Base tint for everything Draw paints. colourBlue and alphaGray are derived from it each
        /// frame, so they fade along with it.
        /// </summary>
        public Color alphaWhite;
        public Color alphaGray;
        public Color alphaUIColour;

        /// <summary>
        /// Hull that the active part belongs to. Together with activePart.partID it locates the
        /// part when it is deleted. SetActivePart sets it only when given a non-null part, and
        /// Delete Group resets it to -1.
        /// </summary>
        public int activePartHullID;
        /// <summary>
        /// The part that the panel edits. Null means nothing is selected, and HandleInput then
        /// returns at once.
        /// </summary>
        public ModularShipPart activePart;

        /// <summary>
        /// The three tool buttons share one sprite and form one row. At most one of them is
        /// activated, and that one matches ShipYardScreen.instance.toolActivated.
        /// </summary>
        public ColouredUIElement moveToolButton;
        public ColouredUIElement scaleToolButton;
        public ColouredUIElement rotateToolButton;
        public ColouredUIElement copyGroupButton;
        public ColouredUIElement deleteGroupButton;
        public ColouredUIElement mirrorPartButton;
        public ColouredUIElement flipPartButton;

        public ColouredUIElement moveToolIcon;
        public ColouredUIElement scaleToolIcon;
        public ColouredUIElement rotateToolIcon;
        public ColouredUIElement copyGroupIcon;
        public ColouredUIElement deleteGroupIcon;
        public ColouredUIElement mirrorPartIcon;
        public ColouredUIElement flipPartIcon;

        /// <summary>
        /// Chevron drawn at the left edge of the part window. Clicking it clears the selection
        /// through SetActivePart(-1, null).
        /// </summary>
        public ColouredUIElement closeCaret;

        public ShipDesignerTransformPanel()
        {
            // Every element is created at 0,0 because Draw moves each one to its real place before
            // drawing it on every frame.
            moveToolButton = new ColouredUIElement("ShipDesignHalfButton", 0, 0);
            scaleToolButton = new ColouredUIElement("ShipDesignHalfButton", 0, 0);
            rotateToolButton = new ColouredUIElement("ShipDesignHalfButton", 0, 0);

            copyGroupButton = new ColouredUIElement("ShipDesignToolboxButton", 0, 0);
            deleteGroupButton = new ColouredUIElement("ShipDesignToolboxButton", 0, 0);
            mirrorPartButton = new ColouredUIElement("ShipDesignToolboxButton", 0, 0);
            flipPartButton = new ColouredUIElement("ShipDesignToolboxButton", 0, 0);

            moveToolIcon = new ColouredUIElement("ShipDesignToolboxIconMoveTool", 0, 0);
            scaleToolIcon = new ColouredUIElement("ShipDesignToolboxIconScaleTool", 0, 0);
            rotateToolIcon = new ColouredUIElement("ShipDesignToolboxIconRotateTool", 0, 0);

            copyGroupIcon = new ColouredUIElement("ShipDesignToolboxIconCopyTool", 0, 0);
            deleteGroupIcon = new ColouredUIElement("ShipDesignToolboxIconDeleteTool", 0, 0);
            mirrorPartIcon = new ColouredUIElement("ShipDesignToolboxIconMirrorTool", 0, 0);
            flipPartIcon = new ColouredUIElement("ShipDesignToolboxIconFlipTool", 0, 0);

            closeCaret = new ColouredUIElement(@"Windows\closeChevron", 0, 0);

            // Set on the move, scale, rotate, mirror and flip buttons, which keep an on/off state.
            // It is not set on copy and delete, which act once per click.
            moveToolButton.mouseoverOnActivatedAndMouseover = true;
            scaleToolButton.mouseoverOnActivatedAndMouseover = true;
            rotateToolButton.mouseoverOnActivatedAndMouseover = true;
            mirrorPartButton.mouseoverOnActivatedAndMouseover = true;
            flipPartButton.mouseoverOnActivatedAndMouseover = true;

            // The starting position is off the left edge of the screen, at a negative X of 10% of
            // the width; Draw moves the two drawn checkboxes later. The last two arguments look
            // like a settings key and an initial unchecked state.
            clampCheckbox = new Panel.CheckBox(-(int)(GameOptions.screenWidth * 0.1f), (int)(GameOptions.screenHeight * 0.9f), "shipDesignerClamp", false);
            snapRotationCheckbox = new Panel.CheckBox(-(int)(GameOptions.screenWidth * 0.1f), (int)(GameOptions.screenHeight * 0.9f), "shipDesignerSnapRotation", false);
            showGrabbyCheckbox = new Panel.CheckBox(-(int)(GameOptions.screenWidth * 0.1f), (int)(GameOptions.screenHeight * 0.9f), "shipDesignerShowAnchors", false);
            snapMoveCheckbox = new Panel.CheckBox(-(int)(GameOptions.screenWidth * 0.1f), (int)(GameOptions.screenHeight * 0.9f), "shipDesignerScaleAllAxes", false);
        }

        /// <summary>
        /// Stores the panel origin. Nothing else in this class reads it.
        /// </summary>
        public void MoveTo(int xPosition, int yPosition)
        {
            this.xPosition = xPosition;
            this.yPosition = yPosition;
        }

        /// <summary>
        /// Handles one frame of input. Every action needs a left-button press (lmb) whose position
        /// falls inside a control's bounds as they were laid out by the last Draw. The held,
        /// release, right-button, delta and scroll values are read but do not affect any branch.
        /// </summary>
        public void HandleInput()
        {
            if (activePart == null)
                return;     //Nothing to transform!

            // While a copied part is being placed, the panel ignores clicks. CopyActivePart sets
            // this flag, so a copy also blocks this panel until placement ends.
            if (ShipYardScreen.instance.placingPart)
                return;     //Already in the middle of a move?

            //Mouse-handling stuff
            bool lmb = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool lmbHeld = MouseHandler.IsButtonHeld(MouseButton.LEFT);
            bool lmbUp = MouseHandler.IsButtonReleased(MouseButton.LEFT);

            bool rmb = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            bool rmbHeld = MouseHandler.IsButtonHeld(MouseButton.RIGHT);

            int mouseX = MouseHandler.GetMouseX();
            int mouseDeltaX = MouseHandler.GetMouseXDelta();
            int mouseY = MouseHandler.GetMouseY();
            int mouseDeltaY = MouseHandler.GetMouseYDelta();
            int mouseDeltaScroll = MouseHandler.GetMouseScrollDelta();

            // The mouse state is sampled before this check, but nothing acts on it while the panel
            // is still fading in.
            if (alpha < 1.0f)
                return;     //Don't handle the user input until the window is fully drawn in.

            //
            //Checkboxes
            //
            if (clampCheckbox.checkbox.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    clampCheckbox.Toggle();
                }
            }

            if (snapRotationCheckbox.checkbox.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    snapRotationCheckbox.Toggle();
                }
            }

            if (showGrabbyCheckbox.checkbox.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    showGrabbyCheckbox.Toggle();
                }
            }

            if (snapMoveCheckbox.checkbox.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    snapMoveCheckbox.Toggle();
                }
            }


            // The flip check is also a standalone if, so the mirror, tool, copy, delete and close
            // chain below still runs after it. Only non-overlapping bounds keep one click from
            // firing two actions.
            if (flipPartButton.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    if (flipPartButton.Contains(mouseX, mouseY) && activePart != null)
                    {
                        // Flip and mirror are mutually exclusive. The part's axis is first reset
                        // to None and the mirror button is cleared, and then flip toggles. For
                        // example, if the part has LocalXAxis and the user clicks flip, the axis
                        // becomes GlobalXAxis and only flip is lit. A second click sets the axis
                        // to None.
                        ToggleMirror(ModularShipPart.MirrorAxis.None);
                        mirrorPartButton.activated = false;

                        flipPartButton.activated = !flipPartButton.activated;

                        if (flipPartButton.activated)
                        {
                            ToggleMirror(ModularShipPart.MirrorAxis.GlobalXAxis);
                        }
                        else
                        {
                            ToggleMirror(ModularShipPart.MirrorAxis.None);
                        }
                        // Marks the click as consumed by the menu, so other handlers that read
                        // this shared flag can tell the click was used.
                        Shared.interactedWithMenu = true;
                    }
                }
            }

            if (mirrorPartButton.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    if (mirrorPartButton.Contains(mouseX, mouseY) && activePart != null)
                    {
                        // This mirrors the flip logic with LocalXAxis. The reset to None and the
                        // clearing of flip come first, so the part never keeps the other button's
                        // axis.
                        ToggleMirror(ModularShipPart.MirrorAxis.None);
                        flipPartButton.activated = false;

                        mirrorPartButton.activated = !mirrorPartButton.activated;

                        if (mirrorPartButton.activated)
                        {
                            ToggleMirror(ModularShipPart.MirrorAxis.LocalXAxis);
                        }
                        else
                        {
                            ToggleMirror(ModularShipPart.MirrorAxis.None);
                        }
                        Shared.interactedWithMenu = true;
                    }
                }

            }
            else if (moveToolButton.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    if (moveToolButton.Contains(mouseX, mouseY) && activePart != null)
                    {
                        // The tool buttons behave like radio buttons that can also be switched
                        // off. Clicking the active tool deactivates it and sets the screen tool to
                        // None. Clicking another tool activates it and clears the other two.
                        moveToolButton.activated = !moveToolButton.activated;
                        scaleToolButton.activated = false;
                        rotateToolButton.activated = false;

                        if (moveToolButton.activated)
                        {
                            ShipYardScreen.instance.toolActivated = ShipYardScreen.ShipYardTool.Move;
                        }
                        else
                        {
                            ShipYardScreen.instance.toolActivated = ShipYardScreen.ShipYardTool.None;
                        }
                    }
                }
            }
            else if (scaleToolButton.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    if (scaleToolButton.Contains(mouseX, mouseY) && activePart != null)
                    {
                        scaleToolButton.activated = !scaleToolButton.activated;
                        rotateToolButton.activated = false;
                        moveToolButton.activated = false;

                        if (scaleToolButton.activated)
                        {
                            ShipYardScreen.instance.toolActivated = ShipYardScreen.ShipYardTool.Scale;
                        }
                        else
                        {
                            ShipYardScreen.instance.toolActivated = ShipYardScreen.ShipYardTool.None;
                        }
                    }
                }
            }
            else if (rotateToolButton.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    if (rotateToolButton.Contains(mouseX, mouseY) && activePart != null)
                    {
                        rotateToolButton.activated = !rotateToolButton.activated;
                        scaleToolButton.activated = false;
                        moveToolButton.activated = false;

                        if (rotateToolButton.activated)
                        {
                            ShipYardScreen.instance.toolActivated = ShipYardScreen.ShipYardTool.Rotate;
                        }
                        else
                        {
                            ShipYardScreen.instance.toolActivated = ShipYardScreen.ShipYardTool.None;
                        }
                    }
                }
            }
            else if (copyGroupButton.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    // The copy button is inert while grayedOut, which SetActivePart sets when the
                    // part's module is limited to one per ship.
                    if (copyGroupButton.Contains(mouseX, mouseY) && activePart != null && copyGroupButton.grayedOut == false)
                    {

                        CopyActivePart();

                        // The part render target is marked dirty again after the copy, although
                        // CopyActivePart already sets the same flag.
                        ShipYardScreen.instance.isPartRenderTargetDirty = true;
                        Shared.interactedWithMenu = true;
                    }
                }
            }
            else if (deleteGroupButton.Contains(mouseX, mouseY))
            {
                if (lmb)
                {
                    if (deleteGroupButton.Contains(mouseX, mouseY) && activePart != null)
                    {

                        // PickUpPartByID locates the part in the edited ship by hull and part ID,
                        // and the returned part is then deleted. The method returns straight after
                        // the cleanup, so no later handling in this frame runs with the stale
                        // part.
                        ModularShipPart partToDelete = ShipYardScreen.instance.editingShip.PickUpPartByID(activePartHullID, activePart.partID);
                        partToDelete.Delete();
                        ShipYardScreen.instance.pickedUpPart = null;

                        // Clears the selection and the highlight so that neither this panel nor
                        // the screen keeps a reference to the removed part.
                        activePart = null;
                        activePartHullID = -1;
                        ShipYardScreen.instance.highlightPartID = -1;
                        ShipYardScreen.instance.isPartRenderTargetDirty = true;

                        Shared.interactedWithMenu = true;

                        // The ship's stats and hex colouring are rebuilt, and the equipped-parts
                        // list is refreshed, because the ship's contents changed. changesMade
                        // flags the design as modified.
                        ShipYardScreen.instance.editingShip.UpdateStats(Level.myRace);
                        ShipYardScreen.instance.ResetHexGridColours();
                        ShipYardScreen.instance.RecolourThreatenedSquares();
                        ShipYardScreen.instance.changesMade = true;
                        ShipYardScreen.instance.RecolourShipHexes();
                        ShipYardScreen.instance.partWindow.UpdateEquippedParts();

                        return;
                    }
                }
            }
            else if (closeCaret.Contains(mouseX, mouseY))
            {
                if(lmb)
                {
                    if (closeCaret.Contains(mouseX, mouseY) && activePart != null)
                    {
                        // Passing null clears activePart and re-enables the copy button.
                        // activePartHullID keeps its old value because SetActivePart only assigns
                        // it for a non-null part.
                        SetActivePart(-1, null);
                    }
                }
            }
        }

        /// <summary>
        /// Starts placement of a duplicate. The active part is deep-cloned, and the clone gets
        /// fresh IDs under the same hull so it does not collide with the original. The clone's flip
        /// and mirror axes are loaded into the screen's placing state. The screen's current
        /// mirrorAxis is saved in mirrorAxisCopyOverride before it is replaced by the clone's axis.
        /// </summary>
        private void CopyActivePart()
        {
            ShipYardScreen.instance.pickedUpPart = activePart.DeepClone();
            ShipYardScreen.instance.pickedUpPart.SetIDsRecursively(ShipYardScreen.instance.editingShip, activePartHullID, null);
            ShipYardScreen.instance.placingFlipAxis = ShipYardScreen.instance.pickedUpPart.flipAxis;

            ShipYardScreen.instance.mirrorAxisCopyOverride = ShipYardScreen.instance.mirrorAxis;
            ShipYardScreen.instance.mirrorAxis = ShipYardScreen.instance.pickedUpPart.mirrorAxis;

            // Once placingPart is true, HandleInput returns early on later frames until the screen
            // clears it.
            ShipYardScreen.instance.placingPart = true;
            ShipYardScreen.instance.leftButtonOverride = true;      //We stopped dragging, but we're editing groups, not picking up a new part. Really!
            ShipYardScreen.instance.isPartRenderTargetDirty = true;
        }

        /// <summary>
        /// Selects a part, or clears the selection when part is null. The flip and mirror buttons
        /// are set from the part's mirrorAxis: GlobalXAxis lights flip, LocalXAxis lights mirror,
        /// and any other value leaves both off. With a null part the buttons keep their previous
        /// states.
        /// </summary>
        public void SetActivePart(int activePartHull, ModularShipPart part)
        {
            if (part != null)
            {
                activePartHullID = activePartHull;

                flipPartButton.activated = false;
                mirrorPartButton.activated = false;

                if (part.mirrorAxis == ModularShipPart.MirrorAxis.GlobalXAxis)
                {
                    flipPartButton.activated = true;
                }
                if (part.mirrorAxis == ModularShipPart.MirrorAxis.LocalXAxis)
                {
                    mirrorPartButton.activated = true;
                }
            }
            activePart = part;

            // The copy button is re-enabled first and then grayed out again only when the part
            // names a module that Module.Fetch reports as onePership. A null or empty module name
            // leaves copy enabled.
            copyGroupButton.grayedOut = false;
            if (activePart != null && activePart.module != null && activePart.module.Length > 0)
            {
                Module thisModule = Module.Fetch(activePart.module);
                if (thisModule.onePership)
                {
                    copyGroupButton.grayedOut = true;
                }
            }
        }

        /// <summary>
        /// Writes the axis straight onto the active part, which must not be null, and marks the
        /// part render target dirty so the change is redrawn.
        /// </summary>
        void ToggleMirror(ModularShipPart.MirrorAxis mirrorAxis)
        {
            //This is used for toggling the mirror on an existing part
            activePart.mirrorAxis = mirrorAxis;
            ShipYardScreen.instance.isPartRenderTargetDirty = true;
        }

        /// <summary>
        /// Same pattern as ToggleMirror, but for flipAxis.
        /// </summary>
        void ToggleFlip(ModularShipPart.MirrorAxis mirrorAxis)
        {
            activePart.flipAxis = mirrorAxis;
            ShipYardScreen.instance.isPartRenderTargetDirty = true;
        }

        /// <summary>
        /// Paints the panel in one sprite batch. Everything is tinted by alphaWhite, so the whole
        /// panel fades together. The header element belongs to the screen and is reused: it is
        /// moved and drawn once for the toolbox title and again for the options heading.
        /// </summary>
        public void Draw()
        {
            SpriteBatchXNA.Begin();

            Color passNoColour = new Color(alphaWhite.ToVector4() * new Vector4(1f, 1f, 1f, 0.5f));
            // Spacing unit that scales with the UI. At a uiScale of 1 it is 10 pixels, and the
            // gaps below are multiples of it.
            int buttonMargin = (int)(Shared.uiScale * 10f);
            // Active buttons are drawn a second time with this colour on top of the normal pass.
            // It is alphaWhite multiplied component by component with Shared.blue, so the
            // highlight fades with the panel.
            Color colourBlue = new Color(alphaWhite.ToVector4() * Shared.blue.ToVector4());

            // Colour for the disabled copy label. Every component of alphaWhite, alpha included,
            // is scaled to 70%.
            alphaGray = new Color(alphaWhite.ToVector4() * 0.7f);


            //Header
            ShipYardScreen.instance.header.Move(ShipYardScreen.instance.partWindow.modulePanelMask.bounds.X + (int)(buttonMargin * 3),
                ShipYardScreen.instance.partWindow.modulePanelMask.bounds.Y + (int)(buttonMargin));
            ShipYardScreen.instance.header.AddText(14, true, "Toolbox:", alphaWhite, alphaWhite, true);
            ShipYardScreen.instance.header.Draw(alphaWhite, alphaUIColour,0);


            //Buttons
            int startX = ShipYardScreen.instance.header.bounds.X;
            // The first button row starts two margins below the toolbox title.
            int startY = ShipYardScreen.instance.header.bounds.Bottom + (int)(buttonMargin * 2);

            moveToolButton.Move(startX, startY);
            // Each icon is centred horizontally on its button. It is pushed down by a twentieth of
            // the rotate icon's height on this row, or a tenth on the second row, so all icons
            // share one offset.
            moveToolIcon.Move(moveToolButton.bounds.Center.X - moveToolIcon.bounds.Width / 2,
                moveToolButton.bounds.Y + rotateToolIcon.bounds.Height / 20);
            moveToolButton.Draw(alphaWhite, alphaWhite, 0);
            moveToolIcon.Draw(alphaWhite, alphaWhite, 0);

            if (moveToolButton.activated)
            {
                moveToolButton.Draw(colourBlue, colourBlue, 0);
            }

            Shared.DrawText(12, true, "Move Tool", new Vector2(moveToolButton.bounds.Center.X, moveToolButton.bounds.Bottom - moveToolButton.bounds.Height / 4),
                alphaWhite, Shared.CentreAxis.bothAxes, true);

            // Tool buttons are spaced two margins apart. With a margin of 10 and a button width of
            // W, the buttons start at startX, startX+20+W and startX+40+2W.
            scaleToolButton.Move(startX + (int)(buttonMargin * 2) + moveToolButton.bounds.Width, startY);
            scaleToolIcon.Move(scaleToolButton.bounds.Center.X - scaleToolIcon.bounds.Width / 2,
                scaleToolButton.bounds.Y + rotateToolIcon.bounds.Height / 20);
            scaleToolButton.Draw(alphaWhite, alphaWhite, 0);
            scaleToolIcon.Draw(alphaWhite, alphaWhite, 0);

            if (scaleToolButton.activated)
            {
                scaleToolButton.Draw(colourBlue, colourBlue, 0);
            }

            Shared.DrawText(12, true, "Scale Tool", new Vector2(scaleToolButton.bounds.Center.X, scaleToolButton.bounds.Bottom - scaleToolButton.bounds.Height / 4),
                alphaWhite, Shared.CentreAxis.bothAxes, true);

            rotateToolButton.Move(startX + (int)(buttonMargin * 4) + moveToolButton.bounds.Width *2, startY);
            rotateToolIcon.Move(rotateToolButton.bounds.Center.X - rotateToolIcon.bounds.Width / 2,
                rotateToolButton.bounds.Y + rotateToolIcon.bounds.Height / 20);
            rotateToolButton.Draw(alphaWhite, alphaWhite, 0);
            rotateToolIcon.Draw(alphaWhite, alphaWhite, 0);

            if (rotateToolButton.activated)
            {
                rotateToolButton.Draw(colourBlue, colourBlue, 0);
            }

            Shared.DrawText(12, true, "Rotate Tool", new Vector2(rotateToolButton.bounds.Center.X, rotateToolButton.bounds.Bottom - rotateToolButton.bounds.Height / 4), 
                alphaWhite, Shared.CentreAxis.bothAxes, true);

            // The second row starts one button height plus two margins below the first row.
            startY += moveToolButton.bounds.Height + (int)(buttonMargin * 2);
            // Second-row buttons are spaced one margin apart, starting half a margin in. With a
            // margin of 10 and a width of Wc, they start at startX+5, startX+Wc+15,
            // startX+2(Wc+10)+5 and startX+3(Wc+10)+5.
            copyGroupButton.Move(startX + (int)(buttonMargin / 2), startY);
            copyGroupIcon.Move(copyGroupButton.bounds.Center.X - copyGroupIcon.bounds.Width / 2,
                copyGroupButton.bounds.Y + rotateToolIcon.bounds.Height / 10);

            copyGroupButton.Draw(alphaWhite, alphaWhite, 0);
            copyGroupIcon.Draw(alphaWhite, alphaWhite, 0);
            if (copyGroupButton.activated)
            {
                copyGroupButton.Draw(colourBlue, colourBlue, 0);
            }

            // Only the label changes colour when copy is disabled. The button and icon are still
            // drawn at full tint.
            if (copyGroupButton.grayedOut == true)
            {
                Shared.DrawText(12, true, "Copy\nGroup", new Vector2(copyGroupButton.bounds.Center.X, copyGroupButton.bounds.Bottom - copyGroupButton.bounds.Height / 3), 
                    alphaGray, Shared.CentreAxis.bothAxes, true);
            }
            else
            {
                Shared.DrawText(12, true, "Copy\nGroup", new Vector2(copyGroupButton.bounds.Center.X, copyGroupButton.bounds.Bottom - copyGroupButton.bounds.Height / 3), 
                    alphaWhite, Shared.CentreAxis.bothAxes, true);
            }

            deleteGroupButton.Move(startX + copyGroupButton.bounds.Width + buttonMargin + (int)(buttonMargin / 2), startY);
            deleteGroupIcon.Move(deleteGroupButton.bounds.Center.X - deleteGroupIcon.bounds.Width / 2,
                deleteGroupButton.bounds.Y + rotateToolIcon.bounds.Height / 10);
            deleteGroupButton.Draw(alphaWhite, alphaWhite, 0);
            deleteGroupIcon.Draw(alphaWhite, alphaWhite, 0);
            if (deleteGroupButton.activated)
            {
                deleteGroupButton.Draw(colourBlue, colourBlue, 0);
            }

            Shared.DrawText(12, true, "Delete\nGroup", new Vector2(deleteGroupButton.bounds.Center.X, deleteGroupButton.bounds.Bottom - deleteGroupButton.bounds.Height / 3), 
                alphaWhite, Shared.CentreAxis.bothAxes, true);

            mirrorPartButton.Move(startX + (copyGroupButton.bounds.Width + buttonMargin) * 2 + (int)(buttonMargin / 2), startY);
            mirrorPartIcon.Move(mirrorPartButton.bounds.Center.X - mirrorPartIcon.bounds.Width / 2,
                mirrorPartButton.bounds.Y + rotateToolIcon.bounds.Height / 10);
            mirrorPartButton.Draw(alphaWhite, alphaWhite, 0);
            mirrorPartIcon.Draw(alphaWhite, alphaWhite, 0);
            if (mirrorPartButton.activated)
            {
                mirrorPartButton.Draw(colourBlue, colourBlue, 0);
            }

            Shared.DrawText(12, true, "Mirror\nPart", new Vector2(mirrorPartButton.bounds.Center.X, mirrorPartButton.bounds.Bottom - mirrorPartButton.bounds.Height / 3),
                alphaWhite, Shared.CentreAxis.bothAxes, true);

            flipPartButton.Move(startX + (copyGroupButton.bounds.Width + buttonMargin) * 3 + (int)(buttonMargin / 2), startY);
            flipPartIcon.Move(flipPartButton.bounds.Center.X - flipPartIcon.bounds.Width / 2,
                flipPartButton.bounds.Y + rotateToolIcon.bounds.Height / 10);
            flipPartButton.Draw(alphaWhite, alphaWhite, 0);
            flipPartIcon.Draw(alphaWhite, alphaWhite, 0);
            if (flipPartButton.activated)
            {
                flipPartButton.Draw(colourBlue, colourBlue, 0);
            }

            Shared.DrawText(12, true, "Global\nMirror", new Vector2(flipPartButton.bounds.Center.X, flipPartButton.bounds.Bottom - flipPartButton.bounds.Height / 3),
                alphaWhite, Shared.CentreAxis.bothAxes, true);

            //Tool checkboxes
            startX = ShipYardScreen.instance.partWindow.bounds.X + (int)(buttonMargin * 5f);
            // The checkboxes are stacked upward from the bottom of the part window. The base point
            // is three clamp-checkbox heights above that bottom, and each checkbox is placed one
            // of its own heights plus half a margin higher than the last.
            startY = ShipYardScreen.instance.partWindow.bounds.Bottom - clampCheckbox.checkbox.bounds.Height * 3;

            startY -= (snapMoveCheckbox.checkbox.bounds.Height + (int)(buttonMargin / 2));
            snapMoveCheckbox.Move(startX, startY);
            // The checked state is overwritten from GameOptions on every frame, so the drawn tick
            // always follows the stored option rather than the checkbox's own field.
            snapMoveCheckbox.activated = GameOptions.shipDesignerScaleAllAxes;
            snapMoveCheckbox.Draw(alphaWhite, alphaWhite, 1f);
            Shared.DrawText(12, true, "Scale all axes simultaneously", new Vector2(snapMoveCheckbox.checkbox.bounds.Right + buttonMargin, snapMoveCheckbox.checkbox.bounds.Center.Y),
                alphaWhite, Shared.CentreAxis.yAxis, true);

            startY -= (snapRotationCheckbox.checkbox.bounds.Height + (int)(buttonMargin / 2));
            snapRotationCheckbox.Move(startX, startY);
            snapRotationCheckbox.activated = GameOptions.shipDesignerSnapRotation;
            snapRotationCheckbox.Draw(alphaWhite, alphaWhite, 1f);
            Shared.DrawText(12, true, "Snap rotation tool to nearest 15 degrees", new Vector2(snapRotationCheckbox.checkbox.bounds.Right + buttonMargin, snapRotationCheckbox.checkbox.bounds.Center.Y),
                alphaWhite, Shared.CentreAxis.yAxis, true);
            
            // The options heading goes above the rotation checkbox by one clamp-checkbox height
            // plus two margins, and two margins further left than the checkboxes.
            startY -= clampCheckbox.checkbox.bounds.Height + (int)(buttonMargin * 2);
            ShipYardScreen.instance.header.Move(startX - (int)(buttonMargin * 2), startY);
            ShipYardScreen.instance.header.text = "高级的Options:";
            ShipYardScreen.instance.header.Draw(alphaWhite, alphaWhite, 0);

            // The heading's visible label is drawn centred inside the header's bounds, using the
            // header's font size.
            Shared.DrawTextInBox(ShipYardScreen.instance.header.fontSize, "Advanced Options:",
                ShipYardScreen.instance.header.bounds, alphaWhite, Shared.CentreAxis.bothAxes, true);


            // The chevron sits just outside the left edge of the part window and is centred
            // vertically on it. HandleInput hit-tests the chevron at this position.
            closeCaret.Move(ShipYardScreen.instance.partWindow.bounds.X - closeCaret.bounds.Width,
                ShipYardScreen.instance.partWindow.bounds.Center.Y - closeCaret.bounds.Height / 2);
            closeCaret.Draw(alphaWhite, alphaWhite, 0);

            SpriteBatchXNA.End();
        }
    }
}
