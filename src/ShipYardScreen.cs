/*
 * Runs the ship designer screen. In menu mode it shows a star system's shipyard designs and build
 * queue. In edit mode the player places, selects, moves, scales and rotates modular parts on a
 * copy of a design laid over a hex grid. When isPartRenderTargetDirty is set, HandleInput_Edit
 * renders the ship into three off-screen targets holding part and hull IDs, surface position and
 * surface normal, then reads the pixel under the mouse to pick parts and attachment points. Hex
 * colours live in the grids and gridsBorder vertex arrays and are rebuilt after any ship change by
 * ResetHexGridColours, RecolourThreatenedSquares and RecolourShipHexes, in that order. StoreState
 * snapshots the design before an edit so Undo can restore it. Activate must run before input or
 * drawing, because it sets the shipyard, star and editingShip that the rest reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrashReporterDotNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static Predestination.Sound;

namespace Predestination
{
    /// <summary>
    /// Overrides GameScreen's Update, HandleInput and draw hooks, and keeps its whole editor state
    /// in fields so that input handling and drawing can share it between frames.
    /// </summary>
    public class ShipYardScreen : GameScreen
    {
        /// <summary>
        /// The constructor sets this to the newly built screen. StoreState, Undo-related
        /// recolouring, ClosePartWindow, SetActivePart and the drag code reach the screen through
        /// this static instead of this, so it must point at the screen that is showing.
        /// </summary>
        static public ShipYardScreen instance;
        #region Fields

        /// <summary>
        /// Billboard set of every galaxy star. BuildStarField fills it, sizing each star by a fixed
        /// factor.
        /// </summary>
        private GalaxyBillboardHandler playableStarField;
        public Planet previousPlanet;
        /// <summary>
        /// Mirror mode for the part being placed. PickUpPartFromList and Activate reset it to None.
        /// During hover previews it takes the value of placingFlipAxis. After a placement made with
        /// leftButtonOverride it is restored from mirrorAxisCopyOverride.
        /// </summary>
        public ModularShipPart.MirrorAxis mirrorAxis = ModularShipPart.MirrorAxis.None;
        /// <summary>
        /// Recomputed on every placement pass from the green channel of the data pick target: 0.7
        /// and above means FlipXAxis, 0.4 and above GlobalXAxis, 0.2 and above LocalXAxis, and
        /// anything lower None.
        /// </summary>
        public ModularShipPart.MirrorAxis placingFlipAxis = ModularShipPart.MirrorAxis.None;
        /// <summary>
        /// Value copied into mirrorAxis after an attach made while leftButtonOverride is on.
        /// HandleInput_EditGrabPart resets it to None.
        /// </summary>
        public ModularShipPart.MirrorAxis mirrorAxisCopyOverride;
        private ColouredUIElement closeEditorButton;

        /// <summary>
        /// Picks which gizmo set DrawUnderUI draws and which Process method HandleInput_Edit runs
        /// each frame. SetActivePart sets it back to None whenever the selection changes.
        /// </summary>
        public ShipYardTool toolActivated = ShipYardTool.None;

        public Tutorial tutorial;

        private bool screenJustOpened;
        /// <summary>
        /// Fallback value for zoomLevel. The constructor and Activate replace it with 0.6 before
        /// any frame uses it.
        /// </summary>
        private const float defaultZoomLevel = 1.4f;
        /// <summary>
        /// Multiplies the camera pull-back distance (180 times zoomLevel) and the pan and drag
        /// sensitivities. Mouse-wheel zoom keeps it between 0.1 and 2.4.
        /// </summary>
        private float zoomLevel = defaultZoomLevel;
        /// <summary>
        /// Copied from MainUI.taskbarAlpha on every input pass. It scales the alpha of the text and
        /// icons drawn by DrawUI and DrawResourceUsage, so they fade with the taskbar.
        /// </summary>
        private float screenAlpha = 0f;
        /// <summary>
        /// Flat textured quad that DrawUnderUI draws flat on the grid next to the centre hex in
        /// display and edit modes.
        /// </summary>
        private Quad arrowIcon;
        public ShipDesignWindow designWindow;
        public ShipQueueWindow queueWindow;
        public ShipDesignerNewWindow newHullWindow;
        public ShipDesignerPartWindow partWindow;

        #endregion

        #region Variables

        /// <summary>
        /// Fill vertices: six per hex, where hex i uses entries i*6 to i*6+5, going clockwise from
        /// the front-left corner. The colour of entry i*6 is also the test ResetHexGridColours uses
        /// to see whether a hex is part of the visible field.
        /// </summary>
        public VertexPositionColor[] grids;
        /// <summary>
        /// Border vertices: twelve per hex, where each of the six edges is stored as its own pair
        /// of endpoints. This lets every edge be coloured on its own, as MergeHexBorderColour(List)
        /// does for outlines.
        /// </summary>
        public VertexPositionColor[] gridsBorder;
        /// <summary>
        /// One point per hex, at the middle of its bounding box. DrawUnderUI uses it to place the
        /// arrow icon.
        /// </summary>
        public VertexPositionColor[] centres;
        /// <summary>
        /// Line-list indices into gridsBorder, 24 per hex. Each consecutive pair of entries is one
        /// line segment.
        /// </summary>
        private int[] gridindices;
        /// <summary>
        /// Triangle-list indices into grids, twelve per hex, giving four triangles that fill the
        /// hexagon.
        /// </summary>
        private int[] galaxyPlaneIndices;
        /// <summary>
        /// Draws the hex grid with per-vertex colours. SetUpSectorGrid sets its projection and
        /// world, and DrawStarChartPlane sets its view each frame.
        /// </summary>
        private BasicEffect basicEffect;
        /// <summary>
        /// normalEffect, xyzEffect and dataEffect are the shaders DrawShipToRenderTargets uses to
        /// fill the normal, position and ID pick targets.
        /// </summary>
        public Effect normalEffect;
        public Effect xyzEffect;
        public Effect dataEffect;
        public Effect scaleErrorEffect;
        private double lastClickedTime = 0.0;
        
        /// <summary>
        /// Queues a yes/cancel popup of type SaveShip. The choice comes back as
        /// DialogResult.CONFIRM or CANCEL, tagged with that popup type; this method saves nothing
        /// itself.
        /// </summary>
        public void OpenSaveDialog()
        {
            MainUI.PopupInfo newPopup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.SaveShip);
            newPopup.AddTitle("Save Ship Design?", 16f, true);
            newPopup.AddText("Save your current ship design?", 12f, true, 0.2f, 0.6f);
            newPopup.AddLeftButton("Yes", DialogResult.CONFIRM);
            newPopup.AddRightButton("Cancel", DialogResult.CANCEL);
            MainUI.AddPopupToOpenedQueue(newPopup);
        }

        /// <summary>
        /// Same pattern as OpenSaveDialog, but with a typing area for the new design's name and the
        /// SaveShipAs popup type.
        /// </summary>
        public void OpenSaveAsNewFileDialog()
        {
            MainUI.PopupInfo newPopup = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.SaveShipAs);
            newPopup.AddTitle("Name Ship Design", 16f, true);
            newPopup.AddText("Enter a name for your ship design:", 12f, true, 0.2f, 0.4f);
            newPopup.AddTypingArea(0.5f, 0.8f);
            newPopup.AddLeftButton("Yes", DialogResult.CONFIRM);
            newPopup.AddRightButton("Cancel", DialogResult.CANCEL);
            MainUI.AddPopupToOpenedQueue(newPopup);
        }

        /// <summary>
        /// Overwrites the selected design in the owner's design list with a new Ship built from
        /// editingShip. It refreshes the design window and clears changesMade. The selected design
        /// must be present in the race's list: IndexOf otherwise gives -1 and the indexed
        /// assignment throws.
        /// </summary>
        public void SaveCurrentShip()
        {
            // Designs saved from the editor are marked buildable, editable and shown in the
            // starbase list, whatever flags the loaded design had.
            editingShip.buildable = true;
            editingShip.editable = true;
            editingShip.hideFromStarbase = false;

            int shipIndex = Level.races[shipyard.owner].shipDesigns.IndexOf(designWindow.Ships[designWindow.SelectedShip]); 
            Level.races[shipyard.owner].shipDesigns[shipIndex] = new Ship(editingShip, shipyard.owner);

            designWindow.SetShipList(Level.races[shipyard.owner].shipDesigns);
            changesMade = false;

            // Replaces editingShip with a clone so that further edits do not reach the object just
            // stored through the new Ship.
            editingShip = editingShip.Clone(Level.myRace);
        }

        /// <summary>
        /// Appends editingShip under a new name as an extra design, then selects it in the design
        /// window. Existing designs are left untouched.
        /// </summary>
        public void SaveCurrentShipAsNewFile(string shipName)
        {
            editingShip.shipName = shipName;
            editingShip.buildable = true;
            editingShip.editable = true;
            editingShip.hideFromStarbase = false;

            // The stored Ship is built from a clone, and editingShip is cloned again below, so the
            // saved design and the design still being edited are separate objects.
            Level.races[shipyard.owner].shipDesigns.Add(new Ship(editingShip.Clone(Level.myRace), shipyard.owner));
            designWindow.SetShipList(Level.races[shipyard.owner].shipDesigns);

            // The new design was appended last, so its index is Count - 1 once SetShipList has
            // refreshed the window's list.
            designWindow.SelectedShip = designWindow.Ships.Count - 1;
            changesMade = false;

            editingShip = editingShip.Clone(Level.myRace);
        }

        /// <summary>
        /// Set from the first hull's class in RecolourShipHexes. It chooses the footprint
        /// GetShipHexes returns.
        /// </summary>
        public Ship.ShipClass currentShipClass = Ship.ShipClass.Cruiser;
        private const int defaultGridWidth = 20;
        private const int defaultGridHeight = 20;
        /// <summary>
        /// Grid size in hexes. SetUpSectorGrid resets both values to 20, giving 400 hexes indexed
        /// row by row as row * width + column.
        /// </summary>
        private int hexGridWidth = defaultGridWidth;
        private int hexGridHeight = defaultGridHeight;

        /// <summary>
        /// The design currently shown or edited. SwitchToEditMode puts a clone of the stored design
        /// here, so edits stay local until a save writes them back.
        /// </summary>
        public ModularShip editingShip = null;
        /// <summary>
        /// Pivot point of the shipyard camera on the XZ plane. Right-drag panning moves it and
        /// clamps X and Z to the range -100 to 100.
        /// </summary>
        private Vector3 mapPosition;
        private bool movedYet;
        /// <summary>
        /// Set while the camera is being rotated by keys or a left drag. HandleInput_Edit runs
        /// before the camera code in HandleInput, so it sees the previous frame's value and skips
        /// part placement while the view is turning.
        /// </summary>
        private bool isScrolling = false;
        /// <summary>
        /// clickX, clickY, clickedPartID and clickedPartHullID are recorded by
        /// HandleInput_EditSelectPart. HandleInput_EditGrabPart reads clickedPartID to know which
        /// part to lift off the ship.
        /// </summary>
        private int clickX = 0;
        private int clickY = 0;
        private int clickedPartID = -1;
        private int clickedPartHullID = -1;
        /// <summary>
        /// True while a part is attached to the cursor. It disables camera drags, turns on the
        /// preview and hands left clicks to AttachShipPart. It is cleared when pickedUpPart becomes
        /// null.
        /// </summary>
        public bool placingPart = false;
        /// <summary>
        /// The part attached to the cursor. It comes either as a clone from the part list or as a
        /// part detached from the ship by HandleInput_EditGrabPart.
        /// </summary>
        public ModularShipPart pickedUpPart = null;
        /// <summary>
        /// SetUpSectorGrid overwrites this initial value with width * height / 2 + width / 2, which
        /// is 210 on the 20 by 20 grid (row 10, column 10). Ship footprints and weapon ranges are
        /// all measured from it.
        /// </summary>
        public int centerShipHex = 12 * 20 + 10;
        private int[] weaponRange = null;

        /// <summary>
        /// When set, HandleInput_Edit treats the left button as held even if it is not. It is
        /// cleared after the next left click, and on an attach it makes mirrorAxis take
        /// mirrorAxisCopyOverride.
        /// </summary>
        public bool leftButtonOverride = false;
        public int placingPartPreviousHullID = -1;
        /// <summary>
        /// Selected part and hull; -1 means nothing is selected. The selected part gets the gizmo
        /// arrows and is passed to editingShip.Draw for highlighting.
        /// </summary>
        public int highlightPartID = -1;
        public int highlightHullID = -1;

        /// <summary>
        /// Shipyard set by Activate. Its owner selects the race whose designs are listed and
        /// edited, and its buildRate decides how ClosePartWindow leaves the editor.
        /// </summary>
        public Shipyard shipyard;

        /// <summary>
        /// Tests whether a world XZ point lies over any hex of the current ship footprint.
        /// DrawUnderUI uses it to decide how to draw the preview of a part held over empty space.
        /// </summary>
        public bool WithinHexes(float X, float Z)
        {
            List<int> Hexes = GetShipHexes();
            foreach(int h in Hexes)
            {
                Vector3 Center = Vector3.Zero;
                for(int i = 0; i < 6; i++)
                {
                    Center += grids[h * 6 + i].Position;
                }
                // The mean of the six fill corners is the hex centre, because the corners are
                // symmetric about it. This holds after SetUpSectorGrid's scale and shift, since
                // both are applied to every corner alike.
                Center /= 6f;
                if(WithinHex(X, Z, Center))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Approximates the hex by a circle of radius 18 on the XZ plane. After the 1.9 scale a hex
        /// spans 20 * 1.9 = 38 corner to corner (circumradius 19) and about 32.9 flat to flat
        /// (apothem about 16.45), so 18 falls between the two. Example: with the centre at (0,0)
        /// and the point at (10,10), the squared distance is 200, which is at most 324, so the
        /// point counts as inside.
        /// </summary>
        private bool WithinHex(float X, float Z, Vector3 hexCenter)
        {
            const float hexsize = 18f;
            // Height is ignored, so a point above or below the grid plane still counts as over the
            // hex.
            hexCenter.Y = 0;
            Vector3 wrldpos = new Vector3(X, 0, Z);
            float dist = Vector3.DistanceSquared(hexCenter, wrldpos);
            if (dist > hexsize * hexsize)
                return false;
            return true;
        }

        /// <summary>
        /// Returns the z component of the 3D cross product of V and W. It is positive when W turns
        /// counter-clockwise from V; for example (1,0) with (0,1) gives 1, and swapping them gives
        /// -1.
        /// </summary>
        private float Vector2Cross(Vector2 V, Vector2 W)
        {
            return V.X * W.Y - V.Y * W.X;
        }

        /// <summary>
        /// drawPartPreview turns the ghost drawing of pickedUpPart on and off. previewDrawPartID is
        /// -1 when the cursor is over empty grid and the preview is drawn on the plane; otherwise
        /// it holds the part the ghost is hovering on.
        /// </summary>
        public bool drawPartPreview = false;
        public Vector3 previewDrawPosition;
        public Quaternion previewDrawRotation;
        public int previewDrawPartID;
        public int previewDrawHullID;
        
        /// <summary>
        /// Three screen-sized pick targets, filled by DrawShipToRenderTargets and sampled one pixel
        /// at a time by GetPixelOverOnPickBuffer. Data holds part ID in red, hull ID in blue and
        /// mirror info in green; XYZ holds surface position; Normal holds surface direction.
        /// </summary>
        public RenderTarget2D shipPartRenderTargetData;
        public RenderTarget2D shipPartRenderTargetXYZ;
        public RenderTarget2D shipPartRenderTargetNormal;
        /// <summary>
        /// The small icons are moved and redrawn once per simple-editor button. The Big ones label
        /// the design totals and the system metal totals.
        /// </summary>
        private ColouredUIElement metalIcon;
        private ColouredUIElement moneyIcon;
        private ColouredUIElement powerIcon;
        private ColouredUIElement metalIconBig;
        private ColouredUIElement moneyIconBig;
        private ColouredUIElement powerIconBig;
        private ColouredUIElement metalBackground;
        private ColouredUIElement exitButton;
        public ColouredUIElement header;
        
        /// <summary>
        /// Starts placing a part chosen from the part list. The part is cloned, so the list entry
        /// is not moved or scaled by placement, and its scale starts from the model's own uniform
        /// scale.
        /// </summary>
        public void PickUpPartFromList(ModularShipPart pickedPart)
        {
            placingPart = true;
            pickedUpPart = pickedPart.Clone();
            placingPartPreviousHullID = -1;
            pickedUpPart.partScale = new Vector3(pickedUpPart.modelScale);
            mirrorAxis = ModularShipPart.MirrorAxis.None;
        }

        #endregion

        #region properties

        /// <summary>
        /// Set by every edit path (attach, delete, drag release, undo) and cleared by saves and by
        /// entering edit mode.
        /// </summary>
        public bool changesMade = false;
        /// <summary>
        /// Undo stack of whole-ship clones. StoreState pushes one before each edit and caps the
        /// stack; Undo pops the newest.
        /// </summary>
        public List<ModularShip> changeHistory = new List<ModularShip>();
        private Star star;

        /// <summary>
        /// Panel showing the selected part and the move, scale and rotate tool buttons. DrawUI
        /// cross-fades it against the part list using partWindow.partListAlpha.
        /// </summary>
        public ShipDesignerTransformPanel transformPanel;

        /// <summary>
        /// When not empty, DrawUI shows this name in a warning that it cannot be used with Shield
        /// Emitters.
        /// </summary>
        public string shieldCompatibilityWarning = "";

        #endregion
        
        #region drag arrows

        /// <summary>
        /// Gizmo models, one ModularShipModel per axis for each tool. The three models of a tool
        /// share one loaded model and texture pair, and are told apart only by the world matrix and
        /// tint they are drawn with.
        /// </summary>
        public ModularShipModel xDragArrowMove;
        public ModularShipModel yDragArrowMove;
        public ModularShipModel zDragArrowMove;
        public ModularShipModel xDragArrowRotate;
        public ModularShipModel yDragArrowRotate;
        public ModularShipModel zDragArrowRotate;
        public ModularShipModel xDragArrowScale;
        public ModularShipModel yDragArrowScale;
        public ModularShipModel zDragArrowScale;

        /// <summary>
        /// Hover flags for the gizmo arrows. DrawUnderUI clears them each frame, and the
        /// DrawDraggyArrows methods set them from a ray-sphere test against the mouse ray.
        /// HandleInput_Edit reads them on the next input pass to start a drag.
        /// </summary>
        public bool xDragOver = false;
        public bool yDragOver = false;
        public bool zDragOver = false;
        /// <summary>
        /// True from the click that grabs an arrow until the left button is released. While set,
        /// that arrow's solid draw is skipped and its Process method changes the part.
        /// </summary>
        public bool xDragOverDragging = false;
        public bool yDragOverDragging = false;
        public bool zDragOverDragging = false;
        /// <summary>
        /// The xDragOver, yDragOver and zDragOver part, tip position, origin and rotation fields
        /// are written each frame by the draw methods. The Process methods then read them to turn
        /// mouse motion into a change of position, scale or rotation.
        /// </summary>
        public ModularShipPart xDragOverShipPart;
        public ModularShipPart yDragOverShipPart;
        public ModularShipPart zDragOverShipPart;
        public Vector3 xDragOverPosition;
        public Vector3 yDragOverPosition;
        public Vector3 zDragOverPosition;
        public Vector3 xDragOverPositionModel;
        public Vector3 yDragOverPositionModel;
        public Vector3 zDragOverPositionModel;
        public Quaternion xDragOverRotation;
        public Quaternion yDragOverRotation;
        public Quaternion zDragOverRotation;
        public Quaternion xDragOverPreviousRotation;
        public Quaternion yDragOverPreviousRotation;
        public Quaternion zDragOverPreviousRotation;
        public Matrix xDragOverMatrix;

        #endregion

        /// <summary>
        /// Undo button drawn beside the exit-editor button. A click on it, or the control-command
        /// plus Z shortcut, calls Undo.
        /// </summary>
        public ColouredUIElement undoButton;
        /// <summary>
        /// Number of the player's starbases built from the design being edited. It is filled by
        /// SwitchToEditMode for Structure hulls and shown as a note in DrawUI.
        /// </summary>
        public int planetsUsingThisDesign = 0;

        #region Constructor/LoadContent

        /// <summary>
        /// Builds the windows, buttons, pick targets, hex grid, gizmo models and shaders once, and
        /// puts the shipyard camera in its starting pose. Per-visit state such as the shipyard and
        /// the design being edited comes later, from Activate.
        /// </summary>
        public ShipYardScreen()
        {
            base.TransitionOnTime = TimeSpan.FromSeconds(1.5);
            base.TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Set early, so that code reaching the screen through the static during the rest of
            // construction already finds it.
            instance = this;

            basicEffect = new BasicEffect(Shared.Device);

            Game1.reference.IsMouseVisible = true;
            BuildStarField();

            header = new ColouredUIElement("", "shipDesignHeader", "",0,0);

            partWindow = new ShipDesignerPartWindow("Ship Designer", 0, 0, 0, 0);
            queueWindow = new ShipQueueWindow("", 0, 0, 0, 0);
            designWindow = new ShipDesignWindow("", 0, 0, 0, 0);
            newHullWindow = new ShipDesignerNewWindow("", 0, 0, 0, 0);
            changeHistory = new List<ModularShip>();
            transformPanel = new ShipDesignerTransformPanel();
            transformPanel.MoveTo(200, 200);
            exitButton = new ColouredUIElement("PlanetScreen\\Resource Window Button", 200, 200);
            exitButton.AddText(10f, false, "EXIT", Color.LightGray, Color.White);

            // Pick targets must match the back buffer's size and format so that a mouse pixel maps
            // one-to-one onto a target pixel.
            SetUpStencilBufferAndTarget();

            // The dial artwork path includes the current UI theme name, so each theme supplies its
            // own WheelBase image.
            dialTexture = FromFile.Tex2D("Content/UIimages/" + GameOptions.UIName + "/Dial/WheelBase.png");
            string buttonImage = "ShipDesignHalfButton";
            closeEditorButton = new ColouredUIElement(buttonImage, 0,0);
            closeEditorButton.AddText(10f, true, "Exit Editor", Color.White, Color.White);
            closeEditorButton.forceableMouseOver = true;

            undoButton = new ColouredUIElement("ShipDesignHalfButton", 0, 0);
            simpleEditorButtons = new List<ColouredUIElement>();
            simpleEditorButtonsDelete = new List<ColouredUIElement>();
            // 256 button pairs are made up front. DrawUI shows five starting at
            // simpleEditorScrollOffset and greys out right-scrolling from offset 249, which keeps
            // offset + 4 within the list.
            for (int i = 0; i < 256; i++)
            {
                simpleEditorButtons.Add(new ColouredUIElement("ShipDesignButton", 0, 0));
                simpleEditorButtonsDelete.Add(new ColouredUIElement("ShipQueueDeleteButton", 0, 0));
            }
            simpleEditorLeftScroll = new ColouredUIElement("", "Ship Design Simple Left", "", 0, 0);
            simpleEditorRightScroll = new ColouredUIElement("", "Ship Design Simple Right", "", 0, 0);

            arrowIcon = new Quad(Vector3.Zero, Vector3.Backward, Vector3.Up, 14f, 14f,
                Shared.Content.Load<Texture2D>("UIimages\\arrowIcon"), 0.2f);

            // Runs after basicEffect exists, because SetUpSectorGrid ends by setting the effect's
            // vertex colouring, world and projection.
            SetUpSectorGrid(0.0f);

            string raceName = "Renegades";
            string root = "Races\\" + raceName + "\\Ship Part Models\\DraggyArrowMove\\";
            string model = root + "model";

            Model xDragArrowModel = Shared.Content.Load<Model>(model);
            Texture2D xDragArrowModelTexture = Shared.Content.Load<Texture2D>(root + "\\256\\DefaultMaterial_Base_Color");
            Texture2D xDragArrowModelTextureNormal = Shared.Content.Load<Texture2D>(root + "\\256\\DefaultMaterial_Normal_DirectX");
            // Move, rotate and scale gizmos are loaded the same way from three model folders, each
            // with its base-colour and normal textures.
            xDragArrowMove = new ModularShipModel(ref xDragArrowModel, ref xDragArrowModelTexture, ref xDragArrowModelTextureNormal, raceName, "DraggyArrowMove");
            yDragArrowMove = new ModularShipModel(ref xDragArrowModel, ref xDragArrowModelTexture, ref xDragArrowModelTextureNormal, raceName, "DraggyArrowMove");
            zDragArrowMove = new ModularShipModel(ref xDragArrowModel, ref xDragArrowModelTexture, ref xDragArrowModelTextureNormal, raceName, "DraggyArrowMove");

            string raceName2 = "Renegades";
            string root2 = "Races\\" + raceName2 + "\\Ship Part Models\\DraggyArrowRotate\\";
            string model2 = root2 + "model";
            Model xDragArrowModel2 = Shared.Content.Load<Model>(model2);
            Texture2D xDragArrowModelTexture2 = Shared.Content.Load<Texture2D>(root2 + "\\256\\DefaultMaterial_Base_Color");
            Texture2D xDragArrowModelTextureNormal2 = Shared.Content.Load<Texture2D>(root2 + "\\256\\DefaultMaterial_Normal_DirectX");
            xDragArrowRotate = new ModularShipModel(ref xDragArrowModel2, ref xDragArrowModelTexture2, ref xDragArrowModelTextureNormal2, raceName2, "DraggyArrowRotate");
            yDragArrowRotate = new ModularShipModel(ref xDragArrowModel2, ref xDragArrowModelTexture2, ref xDragArrowModelTextureNormal2, raceName2, "DraggyArrowRotate");
            zDragArrowRotate = new ModularShipModel(ref xDragArrowModel2, ref xDragArrowModelTexture2, ref xDragArrowModelTextureNormal2, raceName2, "DraggyArrowRotate");

            string raceName3 = "Renegades";
            string root3 = "Races\\" + raceName3 + "\\Ship Part Models\\DraggyArrowScale\\";
            string model3 = root3 + "model";
            Model xDragArrowModel3 = Shared.Content.Load<Model>(model3);
            Texture2D xDragArrowModelTexture3 = Shared.Content.Load<Texture2D>(root3 + "\\256\\DefaultMaterial_Base_Color");
            Texture2D xDragArrowModelTextureNormal3 = Shared.Content.Load<Texture2D>(root3 + "\\256\\DefaultMaterial_Normal_DirectX");
            xDragArrowScale = new ModularShipModel(ref xDragArrowModel3, ref xDragArrowModelTexture3, ref xDragArrowModelTextureNormal3, raceName3, "DraggyArrowScale");
            yDragArrowScale = new ModularShipModel(ref xDragArrowModel3, ref xDragArrowModelTexture3, ref xDragArrowModelTextureNormal3, raceName3, "DraggyArrowScale");
            zDragArrowScale = new ModularShipModel(ref xDragArrowModel3, ref xDragArrowModelTexture3, ref xDragArrowModelTextureNormal3, raceName3, "DraggyArrowScale");

            xyzEffect = Shared.Content.Load<Effect>("Shaders\\ShipPartXYZ");
            normalEffect = Shared.Content.Load<Effect>("Shaders\\ShipPartNormal");
            dataEffect = Shared.Content.Load<Effect>("Shaders\\ShipPartData");
            scaleErrorEffect = Shared.Content.Load<Effect>("Shaders\\ShipPartScaleError");

            // These screen positions are temporary. DrawUI and DrawResourceUsage set the bounds
            // again each frame before drawing.
            metalIconBig = new ColouredUIElement("", "metalicon", "", (int)(Shared.uiScale * 45), (int)(Shared.uiScale * 190));
            moneyIconBig = new ColouredUIElement("", "moneyicon", "", (int)(Shared.uiScale * 45), (int)(Shared.uiScale * 190));
            powerIconBig = new ColouredUIElement("", "powericonon", "", (int)(Shared.uiScale * 45), (int)(Shared.uiScale * 190));
            metalBackground = new ColouredUIElement("", "metalicon", "", (int)(Shared.uiScale * 25), (int)(Shared.uiScale * 190));

            metalIcon = new ColouredUIElement("", "metalicon", "", 0, 0);
            moneyIcon = new ColouredUIElement("", "moneyicon", "", 0, 0);
            powerIcon = new ColouredUIElement("", "powericonon", "", 0, 0);

            // Same starting camera pose that Activate applies. Update(false) rebuilds the camera
            // matrices from the new angles.
            Shared.cameraShipyard.cameraPosition = new Vector3(4f, 0f, 0f);
            Shared.cameraShipyard.zRot = 0;
            Shared.cameraShipyard.leftrightRot = -1.3590001f;
            Shared.cameraShipyard.updownRot = -0.5629998f;
            mapPosition = new Vector3(30, 0, 30);
            zoomLevel = 0.6f;
            Shared.cameraShipyard.Update(false);
        }
        #endregion

        #region public funcs

        /// <summary>
        /// Prepares the screen for one shipyard. It stores the shipyard and its star, resets camera
        /// and mirror state, opens the design and queue windows, loads the owner's first design
        /// into editingShip and recolours the grid for it.
        /// </summary>
        public void Activate(Shipyard shipyard, Planet previousPlanetOptional)
        {
            // Holds the screen's lock and the shipyard's build queue lock while it swaps in the
            // new shipyard and design, so code taking the same locks does not see a half-set
            // screen.
            lock (instance)
            {
                lock (shipyard.buildQueue)
                {
                    this.shipyard = shipyard;
                    star = Level.galaxy.stars[shipyard.starNumber];

                    isPartRenderTargetDirty = true;
                    mirrorAxis = ModularShipPart.MirrorAxis.None;
                    leftButtonOverride = false;

                    mode = ShipYardScreenMode.MainMenu;

                    Shared.cameraShipyard.cameraPosition = new Vector3(4f, 0f, 0f);
                    Shared.cameraShipyard.zRot = 0;
                    Shared.cameraShipyard.leftrightRot = -1.3590001f;
                    Shared.cameraShipyard.updownRot = -0.5629998f;
                    mapPosition = new Vector3(30, 0, 30);
                    zoomLevel = 0.6f;
                    Shared.cameraShipyard.Update(false);
                    screenJustOpened = true;
                    // SwitchMode changes mode to DisplayShip. SwitchToShipDisplayMode only loads a
                    // design when the screen is active and a design is selected, so the
                    // editingShip set below is what shows on first entry.
                    SwitchMode(ShipYardScreenMode.DisplayShip, true);
                    designWindow.Activate();
                    queueWindow.Activate();

                    designWindow.SetShipList(Level.races[shipyard.owner].shipDesigns);
                    // Expects the owner to have at least one design; index 0 of an empty list
                    // throws.
                    editingShip = designWindow.ShipList[0].shipDesign;
                    previousPlanet = previousPlanetOptional;
                    editingShip.UpdateStats(Level.myRace);
                    // The order matters: colour blends build on whatever colour a hex already has,
                    // so the reset must come first. Weapon ranges and the ship footprint are then
                    // blended onto fresh grey.
                    ResetHexGridColours();
                    RecolourThreatenedSquares();
                    RecolourShipHexes();
                }
            }
        }

        /// <summary>
        /// ResetElapsedTime stops the time spent loading from showing up as one large frame step.
        /// TransitionPosition 1 starts the screen's transition from its fully-off end.
        /// </summary>
        public override void LoadContent()
        {
            screenJustOpened = true;
            ScreenManager.Game.ResetElapsedTime();
            TransitionPosition = 1;
        }
        #endregion
        /// <summary>
        /// Builds the field of background stars from the galaxy's stars.
        /// </summary>
        public void BuildStarField()
        {
            this.playableStarField = new GalaxyBillboardHandler(ref Game1.galaxyScreen.starBillboard, 0.9f, new System.Random(Shared.seed.GetHashCode() * 1534-1245), 80000);

            // Every star's billboard size is its galaxy size multiplied by 0.024.
            float f = 0.024f;
            for (int i = 0; i < Level.galaxy.stars.Count; i++)
            {
                float zPos = f;
                this.playableStarField.Add(Level.galaxy.stars[i].StarPosition, Level.galaxy.stars[i].starColour, Level.galaxy.stars[i].size * zPos);
            }
            this.playableStarField.Build(false, false);
        }
        
        /// <summary>
        /// Creates the three pick targets. PreserveContents keeps a target's pixels when the device
        /// switches to another target, so the data, normal and XYZ images all survive until
        /// GetPixelOverOnPickBuffer reads them.
        /// </summary>
        public void SetUpStencilBufferAndTarget()
        {
            int width = Shared.Device.PresentationParameters.BackBufferWidth;
            int height = Shared.Device.PresentationParameters.BackBufferHeight;
            int multiSampleCount = Shared.Device.PresentationParameters.MultiSampleCount;
            SurfaceFormat renderTargetFormat = Shared.Device.PresentationParameters.BackBufferFormat;
            DepthFormat depthFormat = Shared.Device.PresentationParameters.DepthStencilFormat;

            shipPartRenderTargetData = new RenderTarget2D(Shared.Device, width, height, false, renderTargetFormat, depthFormat, multiSampleCount, RenderTargetUsage.PreserveContents);
            shipPartRenderTargetXYZ = new RenderTarget2D(Shared.Device, width, height, false, renderTargetFormat, depthFormat, multiSampleCount, RenderTargetUsage.PreserveContents);
            shipPartRenderTargetNormal = new RenderTarget2D(Shared.Device, width, height, false, renderTargetFormat, depthFormat, multiSampleCount, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Recursively marks hexes within depth steps of center in gridstocolour, walking all six
        /// neighbours at each step. Column indices wrap across the grid edge. A hex already marked
        /// stops the walk only when just one step of depth is left.
        /// </summary>
        private void MarkExplorable(int center, int depth, bool[] gridstocolour)
        {
            if (depth <= 0) return;

            int gridIndex = center;
            // currHex is the column and currRow the row. On even rows the hexes are not shifted,
            // and on odd rows they sit half a hex to the right, which is why the neighbour
            // formulas below depend on row parity.
            int currHex = center % this.hexGridWidth;
            int currRow = center / this.hexGridWidth;
            int visibIndex = gridIndex;
            if (gridstocolour[visibIndex] && depth == 1) return;

            gridstocolour[gridIndex] = true;

            // Worked example on the 20-wide grid at hex 210 (row 10, even, column 10): the six
            // neighbours come out as 209, 189, 190, 211, 230 and 229. Row parity subtracts 1 from
            // the row-above and row-below indices on even rows only.
            int if0 = gridIndex - 1;
            // At column 0 the left neighbour would fall into the previous row, so adding the width
            // wraps it to the last column of the same row.
            if (currHex == 0)
                if0 += hexGridWidth;
            int if1 = gridIndex - hexGridWidth;
            if (currHex == 0)
                if1 += hexGridWidth;
            if1 -= ((currRow % 2) ^ 1);

            int if2 = gridIndex - hexGridWidth;
            // On the last column, odd rows pull the upper-right neighbour back one width, wrapping
            // it to column 0 of the row above.
            if (currHex == hexGridWidth - 1)
                if2 -= hexGridWidth * (currRow & 1);
            if2 -= ((currRow % 2) ^ 1);
            if2++;

            int if3 = gridIndex + 1;
            if (currHex == hexGridWidth - 1)
                if3 -= hexGridWidth;
            int if4 = gridIndex + hexGridWidth;
            if (currHex == hexGridWidth - 1)
                if4 -= hexGridWidth * (currRow % 2);
            if4 -= ((currRow % 2) ^ 1);
            if4++;

            // At column 0, even rows push the lower-left neighbour one width forward, wrapping it
            // to the last column of the row below.
            int if5 = gridIndex + hexGridWidth;
            if (currHex == 0)
                if5 += hexGridWidth * ((currRow + 1) % 2);
            if5 -= ((currRow % 2) ^ 1);

            int[] frontalIndexs = new int[6];
            frontalIndexs[0] = if0;
            frontalIndexs[1] = if1;
            frontalIndexs[2] = if2;
            frontalIndexs[3] = if3;
            frontalIndexs[4] = if4;
            frontalIndexs[5] = if5;

            // Each neighbour is explored with one less step of depth, so depth 1 marks only center
            // and depth 2 adds its ring.
            for (int i = 0; i < 6; i++)
            {
                MarkExplorable(frontalIndexs[i], depth - 1, gridstocolour);
            }
        }

        /// <summary>
        /// Builds the 20 by 20 hex grid at height y. It fills the fill vertices, border vertices
        /// and centres, greys out the visible area, scales and shifts everything by 1.9 and (2.5,
        /// 0, 3.65), and then builds the line and triangle index lists.
        /// </summary>
        public void SetUpSectorGrid(float y)
        {
            hexGridWidth = defaultGridWidth;
            hexGridHeight = defaultGridHeight;
            // 20 * 20 / 2 + 20 / 2 = 210, which is column 10 of row 10.
            centerShipHex = hexGridWidth * hexGridHeight / 2 + hexGridWidth / 2;
            var width = 10f;
            // With a side of 10, eval = sin 30 * 10 = 5 and hval = cos 30 * 10, about 8.66. A
            // pointy-top hex is therefore 2 * hval, about 17.32, wide and 10 + 2 * 5 = 20 tall.
            var eval = (float)Math.Sin(MathHelper.ToRadians(30f)) * width;
            var hval = (float)Math.Cos(MathHelper.ToRadians(30f)) * width;
            var height = width + 2f * eval;
            this.grids = new VertexPositionColor[(hexGridWidth * hexGridHeight) * 6];
            this.gridsBorder = new VertexPositionColor[(hexGridWidth * hexGridHeight) * 12];
            this.centres = new VertexPositionColor[(hexGridWidth * hexGridHeight)];
            for (int i = 0; i < (hexGridWidth * hexGridHeight); i++)
            {
                // Odd rows shift right by hval so they interlock with the rows above and below,
                // and rows step 20 - 5 = 15 apart in Z. Example for hex 210 (column 10, row 10):
                // corner_x = -10 + 10 * 17.32 - 173.2 = -10, and corner_z = 38 + 200 - 50 - 200 =
                // -12, before the later 1.9 scale.
                var corner_x = -10f + (i % hexGridWidth) * hval * 2f + (i / hexGridWidth % 2) * hval;
                var corner_z = 38f + (i / hexGridWidth) * (width + 2f * eval)
                             - (i / hexGridWidth) * eval;
                // Subtracts half the total grid size so the grid sits roughly around the origin;
                // the constant -10 and 38 then set the final placement.
                corner_x -= hexGridWidth * hval * 2 * .5f;
                corner_z -= hexGridHeight * (width + 2f * eval) * .5f;
                //go clockwise, from FL (`F`ront`L`eft) corner
                var v0 = new Vector3(corner_x, y, eval + corner_z);
                var v1 = new Vector3(hval + corner_x, y, corner_z);
                var v2 = new Vector3(hval * 2 + corner_x, y, eval + corner_z);
                var v3 = new Vector3(hval * 2 + corner_x, y, height - eval + corner_z);
                var v4 = new Vector3(hval + corner_x, y, height + corner_z);
                var v5 = new Vector3(corner_x, y, height - eval + corner_z);
                var color = Microsoft.Xna.Framework.Color.White;
                this.grids[i * 6 + 0] = new VertexPositionColor(v0, color);
                this.grids[i * 6 + 1] = new VertexPositionColor(v1, color);
                this.grids[i * 6 + 2] = new VertexPositionColor(v2, color);
                this.grids[i * 6 + 3] = new VertexPositionColor(v3, color);
                this.grids[i * 6 + 4] = new VertexPositionColor(v4, color);
                this.grids[i * 6 + 5] = new VertexPositionColor(v5, color);

                // Halfway between the top and bottom corners and between the left and right sides,
                // giving the hex centre.
                var centre = new Vector3(hval + corner_x, y, height / 2f + corner_z);
                centres[i] = new VertexPositionColor(centre, Microsoft.Xna.Framework.Color.Red);

                //the same corners again, paired up for the border lines
                var b0 = new Vector3(0 + corner_x, y, eval + corner_z);
                var b1 = new Vector3(hval + corner_x, y, 0 + corner_z);
                var b2 = new Vector3(hval + corner_x, y, 0 + corner_z);
                var b3 = new Vector3(hval * 2 + corner_x, y, eval + corner_z);
                var b4 = new Vector3(hval * 2 + corner_x, y, eval + corner_z);
                var b5 = new Vector3(hval * 2 + corner_x, y, height - eval + corner_z);
                var b6 = new Vector3(hval * 2 + corner_x, y, height - eval + corner_z);
                var b7 = new Vector3(hval + corner_x, y, height + corner_z);
                var b8 = new Vector3(hval + corner_x, y, height + corner_z);
                var b9 = new Vector3(0 + corner_x, y, height - eval + corner_z);
                var b10 = new Vector3(0 + corner_x, y, height - eval + corner_z);
                var b11 = new Vector3(0 + corner_x, y, eval + corner_z);

                // Entries 2k and 2k + 1 are the two ends of edge k, and edge k runs from corner k
                // to corner k + 1 of the fill order. MergeHexBorderColour(List) relies on this to
                // colour one edge at a time.
                this.gridsBorder[i * (6 * 2)] = new VertexPositionColor(b0, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 1] = new VertexPositionColor(b1, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 2] = new VertexPositionColor(b2, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 3] = new VertexPositionColor(b3, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 4] = new VertexPositionColor(b4, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 5] = new VertexPositionColor(b5, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 6] = new VertexPositionColor(b6, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 7] = new VertexPositionColor(b7, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 8] = new VertexPositionColor(b8, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 9] = new VertexPositionColor(b9, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 10] = new VertexPositionColor(b10, Microsoft.Xna.Framework.Color.White);
                this.gridsBorder[i * (6 * 2) + 11] = new VertexPositionColor(b11, Microsoft.Xna.Framework.Color.White);

                // Every hex starts transparent. Only the hexes greyed out just below become
                // visible, and ResetHexGridColours later only resets hexes that are not
                // transparent.
                SetHexColour(i, Microsoft.Xna.Framework.Color.Transparent);
            }

            // Three Extended-arc lists of radius 9 from the centre, at facings 0, 2 and 4, are
            // merged. Their union is the set of hexes that get the grey base colour and so form
            // the visible field.
            List<int> gridstocolour = Shared.RecursiveHexList(centerShipHex, hexGridWidth, hexGridHeight, (hexGridWidth / 2) - 1, Weapon.WeaponArc.Extended, 0, false);
            List<int> gridstocolour2 = Shared.RecursiveHexList(centerShipHex, hexGridWidth, hexGridHeight, (hexGridWidth / 2) - 1, Weapon.WeaponArc.Extended, 2, false);
            List<int> gridstocolour3 = Shared.RecursiveHexList(centerShipHex, hexGridWidth, hexGridHeight, (hexGridWidth / 2) - 1, Weapon.WeaponArc.Extended, 4, false);
            gridstocolour.AddRange(gridstocolour2);
            gridstocolour.AddRange(gridstocolour3);

            // SortAndRemoveDuplicates removes the overlap between the three lists, so no hex is
            // reset twice; Remove(0) then drops hex index 0 from the set.
            Shared.SortAndRemoveDuplicates(gridstocolour);
            gridstocolour.Remove(0);
            for (int i = 0; i < gridstocolour.Count; i++)
            {
                ResetHexColour(gridstocolour[i]);
            }

            // Scales every fill and border corner by 1.9 about the origin, then shifts by (2.5, 0,
            // 3.65). The centres array is not moved, so it keeps the unscaled positions.
            for (int i = 0; i < (hexGridWidth * hexGridHeight); i++)
            {
                Vector3 newPos = new Vector3(2.5f, 0f, 3.65f);
                
                for (int j = 0; j < 6; j++)
                {
                    this.grids[i * (6 * 1) + j].Position *= 1.9f;
                    this.grids[i * (6 * 1) + j].Position += newPos;
                }
                for (int j = 0; j < 12; j++)
                {
                    this.gridsBorder[i * (6 * 2) + j].Position *= 1.9f;
                    this.gridsBorder[i * (6 * 2) + j].Position += newPos;
                }
            }

            // For each hex, index pairs (0,1), (1,2), and so on up to (11,0) over its twelve
            // border vertices. Twelve two-index lines per hex gives 24 entries.
            this.gridindices = new int[(hexGridWidth * hexGridHeight) * (6 * 4)]; //create the index buffer
            for (int i = 0; i < (hexGridWidth * hexGridHeight); i++)
            {
                this.gridindices[i * 4 * 6 + 0] = (i * 12) + 0;
                this.gridindices[i * 4 * 6 + 1] = (i * 12) + 1;

                this.gridindices[i * 4 * 6 + 2] = (i * 12) + 1;
                this.gridindices[i * 4 * 6 + 3] = (i * 12) + 2;

                this.gridindices[i * 4 * 6 + 4] = (i * 12) + 2;
                this.gridindices[i * 4 * 6 + 5] = (i * 12) + 3;

                this.gridindices[i * 4 * 6 + 6] = (i * 12) + 3;
                this.gridindices[i * 4 * 6 + 7] = (i * 12) + 4;

                this.gridindices[i * 4 * 6 + 8] = (i * 12) + 4;
                this.gridindices[i * 4 * 6 + 9] = (i * 12) + 5;

                this.gridindices[i * 4 * 6 + 10] = (i * 12) + 5;
                this.gridindices[i * 4 * 6 + 11] = (i * 12) + 6;

                this.gridindices[i * 4 * 6 + 12] = (i * 12) + 6;
                this.gridindices[i * 4 * 6 + 13] = (i * 12) + 7;

                this.gridindices[i * 4 * 6 + 14] = (i * 12) + 7;
                this.gridindices[i * 4 * 6 + 15] = (i * 12) + 8;

                this.gridindices[i * 4 * 6 + 16] = (i * 12) + 8;
                this.gridindices[i * 4 * 6 + 17] = (i * 12) + 9;

                this.gridindices[i * 4 * 6 + 18] = (i * 12) + 9;
                this.gridindices[i * 4 * 6 + 19] = (i * 12) + 10;

                this.gridindices[i * 4 * 6 + 20] = (i * 12) + 10;
                this.gridindices[i * 4 * 6 + 21] = (i * 12) + 11;

                this.gridindices[i * 4 * 6 + 22] = (i * 12) + 11;
                this.gridindices[i * 4 * 6 + 23] = (i * 12) + 0;
            }

            // Four triangles per hex over fill corners: (0,1,2), (0,2,3), (0,3,5) and (5,3,4).
            // Together they cover the hexagon.
            this.galaxyPlaneIndices = new int[(hexGridWidth * hexGridHeight) * (6 * 2)];
            for (int i = 0; i < (hexGridWidth * hexGridHeight); i++)
            {
                this.galaxyPlaneIndices[i * 12 + 0] =  (short)((i * 6) + 0);
                this.galaxyPlaneIndices[i * 12 + 1] =  (short)((i * 6) + 1); 
                this.galaxyPlaneIndices[i * 12 + 2] =  (short)((i * 6) + 2); 
                this.galaxyPlaneIndices[i * 12 + 3] =  (short)((i * 6) + 0); 
                this.galaxyPlaneIndices[i * 12 + 4] =  (short)((i * 6) + 2);
                this.galaxyPlaneIndices[i * 12 + 5] =  (short)((i * 6) + 3); 
                this.galaxyPlaneIndices[i * 12 + 6] =  (short)((i * 6) + 0); 
                this.galaxyPlaneIndices[i * 12 + 7] =  (short)((i * 6) + 3); 
                this.galaxyPlaneIndices[i * 12 + 8] =  (short)((i * 6) + 5); 
                this.galaxyPlaneIndices[i * 12 + 9] =  (short)((i * 6) + 5); 
                this.galaxyPlaneIndices[i * 12 + 10] =  (short)((i * 6) + 3); 
                this.galaxyPlaneIndices[i * 12 + 11] = (short)((i * 6) + 4);
            }
            
            // The world matrix stays identity because the vertices are already in world space.
            // Projection comes from the galaxy camera, while DrawStarChartPlane sets the view from
            // the shipyard camera.
            basicEffect.VertexColorEnabled = true; //enable colour shader
            this.basicEffect.World = Matrix.Identity;
            this.basicEffect.Projection = Shared.cameraGalaxy.projection;
        }

        /// <summary>
        /// Returns the sorted, duplicate-free hex indices covered by the current ship class.
        /// Example with centre 210 on the 20-wide grid: Cruiser gives 190, 210, 211 and 230;
        /// Battleship adds 189 and 229; Structure also adds 209. Classes not handled below occupy
        /// only the centre hex.
        /// </summary>
        public List<int> GetShipHexes()
        {
            List<int> validHexes = new List<int>();
            validHexes.Add(centerShipHex);

            if (currentShipClass == Ship.ShipClass.Cruiser)
            {
                validHexes.Add(centerShipHex - hexGridWidth);
                validHexes.Add(centerShipHex + hexGridWidth);
                validHexes.Add(centerShipHex + 1);
            }
            if (currentShipClass == Ship.ShipClass.Battleship)
            {
                validHexes.Add(centerShipHex - hexGridWidth);
                validHexes.Add(centerShipHex + hexGridWidth);
                validHexes.Add(centerShipHex - hexGridWidth - 1);
                validHexes.Add(centerShipHex + hexGridWidth - 1);
                validHexes.Add(centerShipHex + 1);
            }
            if (currentShipClass == Ship.ShipClass.Structure)
            {
                validHexes.Add(centerShipHex - hexGridWidth);
                validHexes.Add(centerShipHex + hexGridWidth);
                validHexes.Add(centerShipHex - hexGridWidth - 1);
                validHexes.Add(centerShipHex + hexGridWidth - 1);
                validHexes.Add(centerShipHex - 1);
                validHexes.Add(centerShipHex + 1);
            }
            if (currentShipClass == Ship.ShipClass.Titan)
            {
                // Titan and DoomStar pass hexGridHeight as the width; both are 20 here, so the
                // result matches passing the width.
                List<int> frontHexes = Shared.RecursiveHexList(centerShipHex, hexGridHeight, hexGridHeight, 2, Weapon.WeaponArc.Forward, 0);
                List<int> backHexes = Shared.RecursiveHexList(centerShipHex + 1, hexGridHeight, hexGridHeight, 2, Weapon.WeaponArc.Extended, 0);
                validHexes.AddRange(frontHexes);
                validHexes.AddRange(backHexes);
            }
            if (currentShipClass == Ship.ShipClass.DoomStar)
            {
                List<int> circleHexes = Shared.RecursiveHexList(centerShipHex, hexGridHeight, hexGridHeight, 2, Weapon.WeaponArc.Circle, 0);
                validHexes.AddRange(circleHexes);
            }

            // The class lists can overlap the centre or each other, so duplicates are removed
            // before callers colour or test the hexes.
            Shared.SortAndRemoveDuplicates(validHexes);
            return validHexes;
        }

        /// <summary>
        /// Turns a part's rotation into a hex side index 0 to 5, which is used as the facing of its
        /// weapon arc. The part's right vector is flattened onto the grid plane, then turned in
        /// 60-degree steps until it lies within 30 degrees of -X. The number of steps is the
        /// facing, which is then remapped for mirrored parts.
        /// </summary>
        public int FindHexFacing(Quaternion forwardDirection, ModularShipPart.MirrorAxis mirrorAxis)
        {
            // Tilts the rotation by 4 degrees about Z before measuring, so a direction lying
            // exactly on a 30-degree sector boundary falls into one sector.
            var noclipFix = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(4f));
            forwardDirection = forwardDirection * noclipFix;

            // The reference direction is -X. Facing 0 means the part's measured direction already
            // points along -X on the grid.
            Vector3 vectorRight = Vector3.UnitX * -1f;
            Vector3 localUp = Vector3.Transform(Vector3.Up, forwardDirection);
            Vector3 projection = Vector3.Transform(vectorRight, forwardDirection);

            //Determine if to flip upsidedown
            if (localUp.Y > 0)
                projection = Vector3.Transform(vectorRight * -1, forwardDirection);

            //flatten the projection
            projection.Y = 0;
            // For a part that is upright, with local up above the plane, the opposite of the
            // transformed -X is used instead, so upright and upside-down parts measure from
            // opposite sides. Y is then zeroed so only the heading on the grid counts.
            projection.Normalize();

            //Reference
            var RotationCalc = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(60f));

            //60 degree calcs
            var threshold = (float)Math.Cos(MathHelper.ToRadians(30f));
            // Each pass compares the direction with -X against cos 30, about 0.866, meaning within
            // 30 degrees, and otherwise turns it another 60 degrees. Six windows of plus or minus
            // 30 degrees cover the full circle, so -1 is returned only when the flattened
            // direction has no usable length.
            for (var i = 0; i < 6; ++i)
            {
                float dotout = Vector3.Dot(vectorRight, projection);
                if (dotout >= threshold)
                {
                    // Mirrored parts face the reflected side. For example, i = 1 becomes (6 - 1 +
                    // 3) % 6 = 2 under FlipXAxis, and (6 - 1) % 6 = 5 under LocalXAxis; i = 0
                    // becomes 3 and 0.
                    if (mirrorAxis == ModularShipPart.MirrorAxis.FlipXAxis)
                        return (6 - i + 3) % 6;
                    if (mirrorAxis == ModularShipPart.MirrorAxis.LocalXAxis)
                        return (6 - i) % 6;
                    return i;
                }

                //next 
                projection = Vector3.Transform(projection, RotationCalc);
            }

            //Error
            return -1;
        }

        /// <summary>
        /// Puts every visible hex (first fill vertex not transparent) back to the plain grey base
        /// on fill and border. This erases the ship and weapon colouring without touching hidden
        /// hexes.
        /// </summary>
        public void ResetHexGridColours()
        {
            for (int i = 0; i < grids.Length; i += 6)
            {
                if (grids[i].Color != Microsoft.Xna.Framework.Color.Transparent)
                    ResetHexColour(i / 6);
            }
        }

        /// <summary>
        /// Shows the ship footprint: it clears those hexes' borders, blends an 85% light-grey fill,
        /// and draws an outline only on the footprint's outer edges. It also refreshes
        /// currentShipClass from the first hull, which GetShipHexes depends on.
        /// </summary>
        public void RecolourShipHexes()
        {
            currentShipClass = editingShip.hulls[0].shipClass;
            List<int> validHexes = GetShipHexes();

            foreach (int i in validHexes)
                SetHexColourBorder(i, Microsoft.Xna.Framework.Color.Transparent); //clear the border
            // Blending 85% of the new colour over the existing fill keeps a faint trace of any
            // weapon colouring RecolourThreatenedSquares left underneath.
            MergeHexColour(validHexes, new Colour(0.8f, 0.8f, 0.8f, 0.6f), 0.85f);
            MergeHexBorderColour(validHexes, Colours.validMoveHex, 0.85f);
        }

        /// <summary>
        /// Colours the hexes covered by each attached weapon, pairing editingShip.weaponsAttached
        /// names with weaponsAttachedParts by index. Both lists must be the same length and in the
        /// same order.
        /// </summary>
        public void RecolourThreatenedSquares()
        {
            List<string> weaponsAttached = editingShip.weaponsAttached;
            List<ModularShipPart> weaponsAttachedParts = editingShip.weaponsAttachedParts;
            for (int q = 0; q < weaponsAttached.Count; q++)
            {
                // The weapon is cloned from the shared pool, so the arc change below only affects
                // this colouring pass.
                Weapon weaponAttached = Weapon.pool[weaponsAttached[q]].Clone();
                // On Structure hulls, beam, area beam and projectile weapons are drawn with a full
                // Circle arc, whatever arc the weapon defines.
                if (editingShip.hulls[0].shipClass == Ship.ShipClass.Structure)
                {
                    if (weaponAttached.type == Weapon.WeaponType.Beam ||
                        weaponAttached.type == Weapon.WeaponType.AreaBeam ||
                        weaponAttached.type == Weapon.WeaponType.Projectile)
                        weaponAttached.arc = Weapon.WeaponArc.Circle;
                }
                // Each weapon's range hexes first get their borders cleared and then get the fill
                // and border blends, so the border merge starts from a transparent edge.
                BlankWeaponRange(weaponsAttachedParts[q], weaponAttached, weaponsAttachedParts[q].GetRotation(), weaponsAttachedParts[q].flipAxis);

                ColourWeaponRange(weaponsAttachedParts[q], weaponAttached, weaponsAttachedParts[q].GetRotation(), weaponsAttachedParts[q].flipAxis);
            }
        }

        /// <summary>
        /// Base colour of a visible hex: grey 176 at alpha 64 of 255, about 25% opacity, on both
        /// fill and border.
        /// </summary>
        private void ResetHexColour(int hexIndex)
        {
            SetHexColour(hexIndex, new Microsoft.Xna.Framework.Color(176, 176, 176, 64));
        }

        /// <summary>
        /// Sets all six fill vertices and all twelve border vertices of one hex to the same colour.
        /// </summary>
        private void SetHexColour(int hexIndex, Microsoft.Xna.Framework.Color color)
        {
            for (int i = 0; i < 6; i++)
            {
                this.grids[hexIndex * 6 + i].Color = color;
            }
            for (int i = 0; i < 12; i++)
            {
                this.gridsBorder[hexIndex * 12 + i].Color = color;
            }
        }

        /// <summary>
        /// Changes only the twelve border vertices and leaves the fill alone.
        /// </summary>
        private void SetHexColourBorder(int hexIndex, Microsoft.Xna.Framework.Color color)
        {
            for (int i = 0; i < 12; i++)
            {
                this.gridsBorder[hexIndex * 12 + i].Color = color;
            }
        }

        /// <summary>
        /// Blends the two ends of each border segment towards newColour with the given weight, as
        /// new * p + old * (1 - p).
        /// </summary>
        private void MergeHexBorderColour(int hexID, Colour newColour, float newColourPercentage)
        {
            int offset = hexID * 6;
            for (int i = 0; i < 12; i += 2)
            {
                gridsBorder[offset + i].Color =
                    new Microsoft.Xna.Framework.Color(newColour.Get(i).ToVector4() * newColourPercentage +
                                           gridsBorder[offset + i].Color.ToVector4() * (1 - newColourPercentage));
                gridsBorder[offset + i + 1].Color =
                    new Microsoft.Xna.Framework.Color(newColour.Get(i).ToVector4() * newColourPercentage +
                                           gridsBorder[offset + i + 1].Color.ToVector4() * (1 - newColourPercentage));
            }
        }

        /// <summary>
        /// Blends the six fill corners of one hex towards newColour, using newColour.Get(i) as the
        /// per-corner colour.
        /// </summary>
        private void MergeHexColour(int square, Colour newColour, float percentageOfNewColour)
        {
            for (int i = 0; i < 6; i++)
            {
                grids[square * 6 + i].Color =
                    new Microsoft.Xna.Framework.Color(
                        newColour.Get(i).ToVector4() * percentageOfNewColour +
                        grids[square * 6 + i].Color.ToVector4() * (1 - percentageOfNewColour));
            }
        }

        /// <summary>
        /// Outlines a group of hexes. For each hex and each side j, the border is coloured only
        /// when Shared.HexList's neighbour at (j + 1) % 6 is outside the group, so shared inner
        /// edges stay uncoloured and only the outline appears.
        /// </summary>
        private void MergeHexBorderColour(List<int> squares, Colour newColour, float percentageOfNewColour)
        {
            for (int i = 0; i < squares.Count; i++)
            {
                int[] hexList = Shared.HexList(squares[i], hexGridWidth, hexGridHeight, false);
                for (int j = 0; j < 6; j++)
                {
                    Microsoft.Xna.Framework.Color newColor2 =
                        new Microsoft.Xna.Framework.Color(
                            newColour.border.Get(j).ToVector4() * percentageOfNewColour +
                            gridsBorder[squares[i] * 12 + j * 2].Color.ToVector4() * (1 - percentageOfNewColour));

                    if (!squares.Contains(hexList[(j + 1) % 6]))
                    {
                        gridsBorder[squares[i] * 12 + j * 2].Color = newColor2;
                        gridsBorder[squares[i] * 12 + j * 2 + 1].Color = newColor2;
                    }
                }
            }
        }

        /// <summary>
        /// Blends each corner as new * p + old * (1 - p). Example: an old channel of 176/255, about
        /// 0.69, under a new channel of 1.0 at p = 0.5 gives about 0.845. Repeated calls keep
        /// blending, which is why callers reset the grid first.
        /// </summary>
        private void MergeHexColour(List<int> squares, Colour newColour, float percentageOfNewColour)
        {
            if (squares == null || squares.Count == 0)
                return;

            for (int i = 0; i < squares.Count; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    Microsoft.Xna.Framework.Color newColor2 = new Microsoft.Xna.Framework.Color(
                            newColour.Get(j).ToVector4() * percentageOfNewColour +
                            grids[squares[i] * 6 + j].Color.ToVector4() * (1 - percentageOfNewColour));
                    grids[squares[i] * 6 + j].Color = newColor2;
                }
            }
        }

        /// <summary>
        /// Highlights one weapon's range: it works out the facing, gets the hexes within range and
        /// arc around the ship centre, and blends a 50% friendly-fire fill and a 60% white border
        /// over them.
        /// </summary>
        private void ColourWeaponRange(ModularShipPart part, Weapon weaponToHighlight,
            Quaternion direction, ModularShipPart.MirrorAxis mirrorAxis)
        {
            if (weaponToHighlight == null)
                return;

            int facing = 0;
            // Base-hex and invisible parts keep facing 0; every other part takes the facing of its
            // rotation and mirror axis.
            if (part.baseHex == false && part.invisible == false)
                facing = FindHexFacing(direction, mirrorAxis);

            weaponRange = new int[this.hexGridWidth * this.hexGridHeight];

            // Weapons listed in editingShip.weaponsAttachedExtra are always drawn at facing 0,
            // whatever facing was computed above.
            if (editingShip.weaponsAttachedExtra.Contains(weaponToHighlight.name))
                facing = 0;

            List<int> frontLine2 = Shared.RecursiveHexList(centerShipHex, hexGridWidth, hexGridHeight, weaponToHighlight.range, weaponToHighlight.arc,
                facing, false);

            // Unless the weapon hits its own hex, the centre hex is left out of the highlighted
            // area.
            if (!weaponToHighlight.hitsOwnHex)
                frontLine2.Remove(centerShipHex);

            MergeHexColour(frontLine2, Colours.firingAreaFriendly, 0.5f);
            MergeHexBorderColour(frontLine2, Colours.White, 0.6f);
        }

        /// <summary>
        /// Clears the border colour of every hex the weapon would cover, using the same facing
        /// rules as ColourWeaponRange. This runs just before that method for each weapon.
        /// </summary>
        private void BlankWeaponRange(ModularShipPart part, Weapon weaponToHighlight,
            Quaternion direction, ModularShipPart.MirrorAxis mirrorAxis)
        {
            if (weaponToHighlight == null)
                return;

            int facing = 0;
            if (part.baseHex == false && part.invisible == false)
                facing = FindHexFacing(direction, mirrorAxis);

            weaponRange = new int[this.hexGridWidth * this.hexGridHeight];

            if (editingShip.weaponsAttachedExtra.Contains(weaponToHighlight.name)) //ships with backwards facing weapons attached need to have their hex faced forwards.
                facing = 0;

            List<int> hexesToSetA = Shared.RecursiveHexList(centerShipHex, hexGridWidth, hexGridHeight, weaponToHighlight.range, weaponToHighlight.arc, facing, false);

            foreach (int hex in hexesToSetA)
            {
                SetHexColourBorder(hex, Colours.Transparent.border.Get(0, 0));
            }
        }
        #region Update

        /// <summary>
        /// Steps the open and close animations of the four windows only while the screen is active,
        /// then lets the base class advance the screen transition.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (IsActive)
            {
                if (newHullWindow.animating)
                    newHullWindow.Animate();

                if (partWindow.animating)
                    partWindow.Animate();

                if (queueWindow.animating)
                    queueWindow.Animate();

                if (designWindow.animating)
                    designWindow.Animate();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        #endregion

        #region Handle input

        /// <summary>
        /// Runs once per frame. It syncs the music and main UI state, sends input to the edit or
        /// menu handler, and then drives the shipyard camera from keys, the mouse wheel and mouse
        /// drags. It ends by placing the camera 180 * zoomLevel units back from mapPosition.
        /// </summary>
        public override void HandleInput(ref GameTime gameTime, ref int x, ref int y,
            ref int xdif, ref int ydif, ref int scrolldif, ref bool click, ref bool clickRelease, ref bool rightClick,
            ref bool rightClickRelease, ref bool leftmousedown, ref bool rightmousedown, ref bool doubleClick)
        {
            // Music volume follows the screen transition: 1 - transitionPosition is 0 while the
            // screen is fully off and 1 once it is fully on.
            float musicTransition = 1f - base.transitionPosition;
            Music.SetVolume("Ship Designer", musicTransition, true, 1.0f);

            Shared.interactedWithMenu = false;
            Debug_Mode.HandleDebugKeys(this);

            // While editing, the galaxy button, taskbar and menus are locked; every other mode
            // frees them again.
            if (mode == ShipYardScreenMode.EditShip)
            {
                MainUI.galaxyButton.grayedOut = true;
                MainUI.taskbarDisabled = true;
                MainUI.menusDisabled = true;
            }
            else
            {
                MainUI.galaxyButton.grayedOut = false;
                MainUI.taskbarDisabled = false;
                MainUI.menusDisabled = false;
            }

            MainUI.HandleInput(this, ref gameTime, ref x, ref y, ref xdif, ref ydif, ref scrolldif, ref click,
                ref clickRelease, ref rightClick, ref rightClickRelease, ref leftmousedown, ref rightmousedown,
                ref doubleClick);

            // While the end-turn method is running, MainUI has had its input but the designer and
            // camera ignore this frame.
            if (Shared.executingEndTurnMethod)
                return;

            this.screenAlpha = MainUI.taskbarAlpha;

            if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
            {
                GalaxyScreen.instance.shipInfoWindow.HandleInput(click, clickRelease, rightClick,
                    rightmousedown, leftmousedown, x, y, xdif, ydif, scrolldif);
            }

            // Designer input runs before the camera code, so a click the designer uses sets
            // Shared.interactedWithMenu, and the camera block further down skips it.
            if (mode == ShipYardScreenMode.EditShip)
            {
                HandleInput_Edit(xdif, ydif);
            }
            else
            {
                HandleInput_Menu();
            }

            // When the mouse is over the ship info window or its scrollbar is being dragged, the
            // method returns before any camera movement.
            if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
            {
                if (GalaxyScreen.instance.shipInfoWindow.background.bounds.Contains(x, y))
                    return;
                if (GalaxyScreen.instance.shipInfoWindow.scrollbar.scrollingpanel)
                    return;
            }

            // Each held key rotates the camera by 0.5 * Shared.deltaTime about the matching axis
            // and marks the pick targets dirty, because the ship's screen image changes.
            if (KeyboardHandler.IsKeyHeld(Keys.W) || KeyboardHandler.IsKeyHeld(Keys.Up))
            {
                Shared.cameraShipyard.cameraPosition = mapPosition;
                Shared.cameraShipyard.updownRot -= Shared.deltaTime * 0.5f;
                this.movedYet = false;
                isScrolling = true;
                Shared.cameraShipyard.Update(allowClipping: true);
                isPartRenderTargetDirty = true;
            }

            if (KeyboardHandler.IsKeyHeld(Keys.A) || KeyboardHandler.IsKeyHeld(Keys.Left))
            {
                Shared.cameraShipyard.cameraPosition = mapPosition;
                Shared.cameraShipyard.leftrightRot -= Shared.deltaTime * 0.5f;
                this.movedYet = false;
                isScrolling = true;
                Shared.cameraShipyard.Update(allowClipping: true);
                isPartRenderTargetDirty = true;
            } 
            
            if (KeyboardHandler.IsKeyHeld(Keys.S) || KeyboardHandler.IsKeyHeld(Keys.Down))
            {
                Shared.cameraShipyard.cameraPosition = mapPosition;
                Shared.cameraShipyard.updownRot += Shared.deltaTime * 0.5f;
                this.movedYet = false;
                isScrolling = true;
                Shared.cameraShipyard.Update(allowClipping: true);
                isPartRenderTargetDirty = true;
            }

            if (KeyboardHandler.IsKeyHeld(Keys.D) || KeyboardHandler.IsKeyHeld(Keys.Right))
            {
                Shared.cameraShipyard.cameraPosition = mapPosition;
                Shared.cameraShipyard.leftrightRot += Shared.deltaTime * 0.5f;
                this.movedYet = false;
                isScrolling = true;
                Shared.cameraShipyard.Update(allowClipping: true);
                isPartRenderTargetDirty = true;
            }

            // While any gizmo arrow is being dragged, the whole mouse camera block is skipped,
            // including the isScrolling reset and panning.
            if (xDragOverDragging || yDragOverDragging || zDragOverDragging)
            {
                //no mouse zoom, if dragging, too much clipping occurs
            }
            else if (!Shared.interactedWithMenu)
            {
                // Cleared on every frame that reaches the mouse block. Only a left drag in the
                // same frame sets it again.
                this.isScrolling = false;
                if (scrolldif != 0)
                {
                    Shared.cameraShipyard.cameraPosition = mapPosition;
                    // The zoom step is proportional to the current zoom, so each wheel notch
                    // changes it by the same fraction. Example: zoomLevel 1.0 and scrolldif 120
                    // give an increment of 0.001 and a new zoom of 1.0 - 0.12 = 0.88. Holding
                    // shift makes the step ten times smaller.
                    var increment = 1f / 1000f * zoomLevel;

                    if (KeyboardHandler.IsKeyHeld(Keys.LeftShift) || KeyboardHandler.IsKeyHeld(Keys.RightShift))
                    {
                        increment = increment / 10f;
                    }

                    // Zoom is clamped to the range 0.1 to 2.4 after every wheel step.
                    this.zoomLevel -= (scrolldif * (increment));
                    if (this.zoomLevel < 0.10f)
                    {
                        this.zoomLevel = 0.10f;
                    }
                    else if (this.zoomLevel > 2.4f)
                    {
                        this.zoomLevel = 2.4f;
                    }

                    this.movedYet = false;
                    isPartRenderTargetDirty = true;
                }
                else if (leftmousedown && !placingPart)
                {
                    Shared.cameraShipyard.cameraPosition = mapPosition;

                    // A left drag without a held part orbits the camera by 0.003 radians per
                    // pixel. The pick targets are not redrawn until the button is released.
                    Shared.cameraShipyard.leftrightRot -= xdif * 0.003f;
                    Shared.cameraShipyard.updownRot -= ydif * 0.003f;

                    this.movedYet = false;
                    isScrolling = true;
                    Shared.cameraShipyard.Update(allowClipping: true);
                }
                else if (rightmousedown && !placingPart)
                {
                    // The pan speed grows with zoom and with the game's maximum jump distance
                    // option. Mouse X moves along the camera's left axis, and mouse Y along both
                    // its up and forward axes, with only their X and Z parts used so the pivot
                    // stays on the plane.
                    var distFactor = zoomLevel * ((float)GameOptions.PRIVATEmaxStarSystemJumpDistance / 1000f);

                    mapPosition.X += (xdif * distFactor * Shared.cameraShipyard.cameraMatrix.Left).X;
                    mapPosition.Z += (xdif * distFactor * Shared.cameraShipyard.cameraMatrix.Left).Z;
                    mapPosition.X += (ydif * distFactor * Shared.cameraShipyard.cameraMatrix.Up).X;
                    mapPosition.Z += (ydif * distFactor * Shared.cameraShipyard.cameraMatrix.Up).Z;
                    mapPosition.X += (ydif * distFactor * Shared.cameraShipyard.cameraMatrix.Forward).X;
                    mapPosition.Z += (ydif * distFactor * Shared.cameraShipyard.cameraMatrix.Forward).Z;

                    // Panning keeps the pivot inside the square -100 to 100 on X and Z.
                    if (mapPosition.X > 100)
                        mapPosition.X = 100;
                    if (mapPosition.X < -100)
                        mapPosition.X = -100;
                    if (mapPosition.Z > 100)
                        mapPosition.Z = 100;
                    if (mapPosition.Z < -100)
                        mapPosition.Z = -100;
                }
                else if (clickRelease || rightClickRelease)
                {
                    // Releasing either button redraws the pick targets once, after a drag that did
                    // not redraw them while it lasted.
                    isPartRenderTargetDirty = true;
                }
            }

            // Two passes are needed. The first update builds the camera matrix at the pivot, and
            // the second, after the camera is moved back along that matrix's forward axis, builds
            // the final view.
            Shared.cameraShipyard.cameraPosition = mapPosition;
            Shared.cameraShipyard.Update(allowClipping: true);

            // The orbit distance is 180 * zoomLevel; for example, the starting zoom of 0.6 puts
            // the camera 108 units from mapPosition.
            Shared.cameraShipyard.cameraPosition -= Shared.cameraShipyard.cameraMatrix.Forward * new Microsoft.Xna.Framework.Vector3(180f * zoomLevel);
            Shared.cameraShipyard.Update(allowClipping: true);
        }

        /// <summary>
        /// Edit-mode input for one frame. It handles simple-editor buttons, starting and ending
        /// gizmo drags, applying the active tool, picking the part under the mouse from the data
        /// target, undo, and placing or previewing pickedUpPart from the XYZ and normal targets.
        /// </summary>
        private void HandleInput_Edit(int xdif, int ydif)
        {
            bool mouseLeftClick = MouseHandler.IsButtonPressed(MouseButton.LEFT);
            bool mouseLeftDown = MouseHandler.IsButtonHeld(MouseButton.LEFT);
            bool leftButtonOverrideOff = false;
            // The override makes the left button count as held this frame. leftButtonOverrideOff
            // remembers that the override was active at the start, so the override can be switched
            // off after a click at the end of the method.
            if (leftButtonOverride)
            {
                mouseLeftDown = true;
                leftButtonOverrideOff = true;
            }

            bool mouseRight = MouseHandler.IsButtonPressed(MouseButton.RIGHT);
            int mouseX = MouseHandler.GetMouseX();
            int mouseY = MouseHandler.GetMouseY();

            var mouseOverHullID = 0;
            var mouseOverPartID = 0;

            // Simple mode lists equipped parts as buttons along the bottom. Each delete button's
            // tag is the part it stands for, set by DrawUI each frame.
            if (!GameOptions.shipDesignerAdvancedEditorMode)
            {
                for (int i = 0; i < simpleEditorButtonsDelete.Count; i++)
                {
                    if (simpleEditorButtonsDelete[i].Contains(mouseX, mouseY))
                    {
                        if (mouseLeftClick && !simpleEditorButtonsDelete[i].grayedOut)
                        {
                            if (simpleEditorButtonsDelete[i].tag != null)
                            {
                                ModularShipPart remoteShipPart = ((ModularShipPart)simpleEditorButtonsDelete[i].tag);
                                // Lifts the part with that ID off hull 0 of editingShip before the
                                // tagged part is deleted. The stats, equipped list and grid
                                // colouring are then rebuilt for the smaller ship.
                                ModularShipPart partToDelete = this.editingShip.PickUpPartByID(0, remoteShipPart.partID);
                                remoteShipPart.Delete();
                                partWindow.UpdateEquippedParts();
                                this.editingShip.UpdateStats(Level.myRace);
                                ResetHexGridColours();
                                RecolourThreatenedSquares();
                                changesMade = true;

                                RecolourShipHexes();
                            }
                        }
                    }
                }

                // Scrolling left stops at offset 0. Scrolling right is limited only by DrawUI
                // greying out the right button at the last part or at offset 249.
                if (mouseLeftClick && !simpleEditorLeftScroll.grayedOut)
                {
                    if (simpleEditorLeftScroll.Contains(mouseX, mouseY))
                    {
                        simpleEditorScrollOffset--;
                        if (simpleEditorScrollOffset <= 0)
                        {
                            simpleEditorScrollOffset = 0;
                        }
                    }
                }

                if (mouseLeftClick && !simpleEditorRightScroll.grayedOut)
                {
                    if (simpleEditorRightScroll.Contains(mouseX, mouseY))
                    {
                        simpleEditorScrollOffset++;
                    }
                }
            }

            #region drag arrow clicks

            // Pressing the left button on a hovered arrow starts that axis's drag. The ship is
            // snapshotted for undo first, and the part's current extra rotation is kept.
            if (highlightPartID >= 0)
            {
                ModularShipPart selectedPart = editingShip.FindPartByID(highlightHullID, highlightPartID);
                if (xDragOver == true && mouseLeftClick == true && xDragOverDragging == false)
                {
                    xDragOverDragging = true;
                    StoreState();
                    xDragOverPreviousRotation = selectedPart.extraRotation;
                }
                if (yDragOver == true && mouseLeftClick == true && yDragOverDragging == false)
                {
                    yDragOverDragging = true;
                    StoreState();
                    yDragOverPreviousRotation = selectedPart.extraRotation;
                }
                if (zDragOver == true && mouseLeftClick == true && zDragOverDragging == false)
                {
                    zDragOverDragging = true;
                    StoreState();
                    zDragOverPreviousRotation = selectedPart.extraRotation;
                }
            }
            #endregion

            // When the left button is fully up, any drag that was running ends. The grid is
            // recoloured, because the part's weapon facing may have changed, and the pick targets
            // are marked for redraw.
            if (!mouseLeftDown && !mouseLeftClick)
            {
                if (xDragOverDragging == true || yDragOverDragging == true || zDragOverDragging == true)
                {
                    instance.ResetHexGridColours();
                    instance.RecolourShipHexes();
                    instance.RecolourThreatenedSquares();
                    instance.isPartRenderTargetDirty = true;
                    this.changesMade = true;
                }
                xDragOverDragging = false;
                yDragOverDragging = false;
                zDragOverDragging = false;
            }
            // Drag sensitivity follows zoom: max(zoom - 0.2, 0.02) * 0.05. Zoom 0.6 gives 0.02,
            // and any zoom at or below 0.22 gives the floor of 0.001. Shift divides it by ten.
            float regX = Math.Max((zoomLevel) - 0.2f, 0.02f) * 0.05f;
            if (KeyboardHandler.IsKeyHeld(Keys.LeftShift) || KeyboardHandler.IsKeyHeld(Keys.RightShift))
            {
                regX = regX / 10f;
            }

            if (toolActivated == ShipYardTool.Move)
            {
                this.ProcessDraggyArrowMove(xdif, ydif, regX);
            }
            if (toolActivated == ShipYardTool.Rotate)
            {
                this.ProcessDraggyArrowRotate(xdif, ydif, regX);
            }
            if (toolActivated == ShipYardTool.Scale)
            {
                this.ProcessDraggyArrowScale(xdif, ydif, regX);
            }

            // The windows handle input before picking, so a click they use sets
            // Shared.interactedWithMenu and is not also treated as a ship click.
            newHullWindow.HandleInput();
            partWindow.HandleInput();
            transformPanel.HandleInput();

            // The pick targets must match the current camera and ship before the pixel under the
            // mouse is read below.
            if (isPartRenderTargetDirty)
            {
                DrawShipToRenderTargets();
                isPartRenderTargetDirty = false;
            }

            // A null held part cannot be placed, so this also ends a grab whose pick-up found
            // nothing.
            if (pickedUpPart == null)
                placingPart = false;

            // The data target stores part ID in red and hull ID in blue as 0 to 255 bytes. Cleared
            // background reads 0 for both, so IDs above 255 cannot be told apart here.
            Microsoft.Xna.Framework.Color color = GetPixelOverOnPickBuffer(this.shipPartRenderTargetData, mouseX, mouseY);
            mouseOverPartID = color.R;
            mouseOverHullID = color.B;

            // While the part window is still animating in, nothing can be hovered or selected, and
            // any selection shown in the transform panel is cleared.
            if (partWindow.transition < 1f)
            {
                mouseOverPartID = -1;
                mouseOverHullID = -1;

                highlightPartID = -1;
                highlightHullID = -1;

                if (transformPanel.alpha > 0f)
                {
                    transformPanel.SetActivePart(0, null);
                }
            }

            // Hovering or dragging a gizmo arrow takes priority over selecting a part, so a click
            // on an arrow does not also change the selection.
            if (xDragOver == true || yDragOver == true || zDragOver == true || xDragOverDragging == true || yDragOverDragging == true || zDragOverDragging == true)
            {
                //do nothing
            }
            else if (!Shared.interactedWithMenu && !placingPart && !partWindow.bounds.Contains(mouseX, mouseY))
            {
                // A left click on any part with ID above 0 selects it, and a right click on
                // background (ID 0) clears the selection. Both are skipped while a part is held or
                // the mouse is over the part window.
                if (mouseLeftClick && mouseOverPartID >= 0 && !leftButtonOverride && mouseOverPartID > 0)
                {
                    HandleInput_EditSelectPart(mouseX, mouseY, mouseOverPartID, mouseOverHullID);
                }
                else if (mouseRight && mouseOverPartID >= 0 && !leftButtonOverride && mouseOverPartID <= 0)
                {
                    HandleInput_EditSelectPart(mouseX, mouseY, mouseOverPartID, mouseOverHullID);
                }
            }

            // The preview only stays on while the left button is held; the placement code below
            // turns it on again each frame.
            if (!mouseLeftDown || Shared.interactedWithMenu)
                drawPartPreview = false;

            // Catches any dirty flag set by the selection steps above, so the buffers are current
            // before the placement code reads them again.
            if (isPartRenderTargetDirty)
            {
                DrawShipToRenderTargets();
                isPartRenderTargetDirty = false;
            }

            if (mouseLeftClick && closeEditorButton.Contains(mouseX, mouseY))
            {
                instance.ClosePartWindow();
            }

            // Undo runs from either the button or the control-command plus Z shortcut. Undo itself
            // returns at once when there is no history.
            if ((mouseLeftClick && undoButton.Contains(mouseX, mouseY)) || (KeyboardHandler.ShouldInputControlCommand() && KeyboardHandler.IsKeyPressed(Keys.Z)))
            {
                Undo();
            }

            // Placement runs only while a part is held and the camera was not turning in the
            // previous frame.
            if (!isScrolling && placingPart)
            {
                int simpleEditorIndex = -1;
                if (!GameOptions.shipDesignerAdvancedEditorMode)
                {
                    // Only the five buttons shown from the scroll offset are checked, matching the
                    // buttons DrawUI lays out.
                    for (int i = simpleEditorScrollOffset; i < simpleEditorScrollOffset + 5; i++)
                    {
                        if (simpleEditorButtons[i].Contains(mouseX, mouseY))
                        {
                            simpleEditorIndex = i;
                        }
                    }
                }
                // Clicking a simple-editor slot while holding a part adds it as an invisible part
                // at part 0 of hull 0, with mirroring disabled.
                if (simpleEditorIndex >= 0 && mouseLeftClick)
                {
                    pickedUpPart.invisible = true;
                    this.AttachShipPart(0, 0, Vector3.Zero, Vector3.Zero, ModularShipPart.MirrorAxis.DISABLE, ModularShipPart.MirrorAxis.DISABLE);
                    partWindow.UpdateEquippedParts();
                    this.changesMade = true;
                }
                else
                {
                    drawPartPreview = true;

                    // The XYZ target gives the surface point under the mouse and the normal target
                    // the surface direction, each as colour channels in the range 0 to 1.
                    Microsoft.Xna.Framework.Color centerColor = GetPixelOverOnPickBuffer(this.shipPartRenderTargetXYZ, mouseX, mouseY);
                    Vector3 center = centerColor.ToVector3();
                    Microsoft.Xna.Framework.Color colorColor = GetPixelOverOnPickBuffer(this.shipPartRenderTargetNormal, mouseX, mouseY);
                    Vector3 forwards = colorColor.ToVector3();

                    // mirrorInfo reuses the data-target colour read earlier; its green channel
                    // holds the mirror type of the surface under the mouse. Example: green 128
                    // reads as about 0.502, which is at least 0.4 but under 0.7, so GlobalXAxis.
                    Vector3 mirrorInfo = color.ToVector3();

                    placingFlipAxis = ModularShipPart.MirrorAxis.None;
                    if (mirrorInfo.Y >= 0.7)
                        placingFlipAxis = ModularShipPart.MirrorAxis.FlipXAxis;
                    else if (mirrorInfo.Y >= 0.4)
                        placingFlipAxis = ModularShipPart.MirrorAxis.GlobalXAxis;
                    else if (mirrorInfo.Y >= 0.2)
                        placingFlipAxis = ModularShipPart.MirrorAxis.LocalXAxis;

                    // -1 means the preview is drawn on the grid plane rather than on a part. The
                    // hover branch below replaces it when a part is found.
                    previewDrawPartID = -1;
                    if (pickedUpPart == null)
                    {
                        return;
                    }

                    // The held part is detached from any parent and reset to a plain pose, so
                    // preview and attach start from clean offsets.
                    pickedUpPart.ResetPosition();
                    pickedUpPart.parentID = -1;
                    pickedUpPart.parent = null;
                    pickedUpPart.offsetPositionFromParent = Vector3.Zero;
                    pickedUpPart.defaultRotation = Quaternion.Identity;

                    // Over empty space, the mouse ray is cut with the grid plane so the ghost can
                    // be drawn where the cursor points on the grid.
                    if (mouseOverPartID == 0)
                    {
                        Vector3 nearWorldPoint = Shared.cameraShipyard.cameraPosition;

                        Vector3 from = new Vector3(mouseX, mouseY, 1.0f);
                        Vector3 to = new Vector3(mouseX, mouseY, Shared.cameraGalaxy.Viewport.MaxDepth / 10);
                        // Unprojecting the same pixel at two depths gives two points on the line
                        // under the cursor.
                        from = Shared.cameraGalaxy.Viewport.Unproject(from, Shared.cameraGalaxy.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
                        to = Shared.cameraGalaxy.Viewport.Unproject(to, Shared.cameraGalaxy.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
                        Ray ray = new Ray(from, to - from);
                        Plane hmm = new Plane(Vector3.UnitY, 0);
                        // Ray.Intersects returns t along the unnormalised to - from direction, so
                        // from + (to - from) * t is the point at Y = 0. A null result leaves the
                        // previous preview position in place.
                        float? answ = ray.Intersects(hmm);
                        if (answ.HasValue)
                        {
                            Vector3 dir = (to - from) * answ.Value;

                            Vector3 resultPoint = from + dir;

                            this.previewDrawPosition = resultPoint;
                            this.previewDrawRotation = Quaternion.Identity;
                        }
                    }
                    else if (!partWindow.bounds.Contains(mouseX, mouseY))
                    {
                        // Turns the encoded position back into model space: (channel - 0.5) * 2 /
                        // 0.075. Example: a channel of 0.6 gives 0.1 * 2 / 0.075, about 2.67; the
                        // full 0 to 1 range covers about -13.3 to 13.3.
                        Vector3 relativePosition = (center - new Vector3(0.5f)) * 2 / 0.075f;

                        if (mouseOverHullID >= 0 && mouseOverPartID >= 0)
                        {
                            ModularShipPart part = editingShip.FindPartByID(mouseOverHullID, mouseOverPartID);

                            if (part != null)
                            {
                                previewDrawPosition = relativePosition;

                                Matrix partOffset = Matrix.Identity;
                                // A model's Tag may carry an offset matrix. Its translation is
                                // used as a per-axis multiplier on the decoded position.
                                if (part.shipModel.shipPartModel.Tag != null)
                                {
                                    partOffset = (Matrix)part.shipModel.shipPartModel.Tag;
                                }

                                Quaternion q = Quaternion.Identity;
                                Vector3 originalPos = Vector3.Zero;
                                Vector3 newScale = Vector3.Zero;
                                partOffset.Decompose(out originalPos, out q, out newScale);

                                // An identity matrix has zero translation, which would collapse
                                // the position to the origin, so the multiplier is set to one on
                                // each axis.
                                if (partOffset == Matrix.Identity)
                                {
                                    originalPos = Vector3.One;
                                }

                                relativePosition *= originalPos;
                            }
                        }

                        // The normal is decoded from the 0 to 1 range into -1 to 1.
                        Vector3 relativeDirection = (forwards - new Vector3(0.5f)) * 2;

                        // On flipped surfaces the Y of the attach point is mirrored.
                        if (placingFlipAxis == ModularShipPart.MirrorAxis.FlipXAxis)
                        {
                            relativePosition.Y *= -1;
                        }

                        // 8-bit channels cannot hold exactly 0.5: 128/255 decodes to about 0.0039.
                        // Components under 0.01 are therefore snapped to zero so flat surfaces
                        // give clean axis directions.
                        if (System.Math.Abs(relativeDirection.X) < 0.01f)
                            relativeDirection.X = 0.00f;
                        if (System.Math.Abs(relativeDirection.Y) < 0.01f)
                            relativeDirection.Y = 0.00f;
                        if (System.Math.Abs(relativeDirection.Z) < 0.01f)
                            relativeDirection.Z = 0.00f;

                        // A left click attaches the held part at the decoded position and
                        // direction. In advanced mode it goes onto the hovered part; in simple
                        // mode it is added invisibly through hull 0, part 0.
                        if (mouseLeftClick)
                        {
                            if (GameOptions.shipDesignerAdvancedEditorMode)
                            {
                                if (placingFlipAxis == ModularShipPart.MirrorAxis.LocalXAxis)
                                {
                                    this.AttachShipPart(mouseOverHullID, mouseOverPartID, relativePosition, relativeDirection, placingFlipAxis, ModularShipPart.MirrorAxis.None);
                                }
                                else if (placingFlipAxis == ModularShipPart.MirrorAxis.GlobalXAxis)
                                {
                                    this.AttachShipPart(mouseOverHullID, mouseOverPartID, relativePosition, relativeDirection, placingFlipAxis, ModularShipPart.MirrorAxis.None);
                                }
                                else if (placingFlipAxis == ModularShipPart.MirrorAxis.FlipXAxis)
                                {
                                    // FlipXAxis surfaces attach with the direction negated, to
                                    // match the Y position mirrored above.
                                    this.AttachShipPart(mouseOverHullID, mouseOverPartID, relativePosition, -relativeDirection, placingFlipAxis, ModularShipPart.MirrorAxis.None);
                                }
                                else
                                {
                                    this.AttachShipPart(mouseOverHullID, mouseOverPartID, relativePosition, relativeDirection, placingFlipAxis, ModularShipPart.MirrorAxis.None);
                                }

                                if (leftButtonOverride)
                                {
                                    mirrorAxis = mirrorAxisCopyOverride;
                                }

                                partWindow.UpdateEquippedParts();
                                this.changesMade = true;
                                // Redraws the pick targets straight away, so the next frame's
                                // picking already includes the new part.
                                DrawShipToRenderTargets();
                            }
                            else
                            {
                                pickedUpPart.invisible = true;
                                this.AttachShipPart(0, 0, Vector3.Zero, Vector3.Zero, ModularShipPart.MirrorAxis.DISABLE, ModularShipPart.MirrorAxis.DISABLE);
                                partWindow.UpdateEquippedParts();
                                this.changesMade = true;
                            }
                        }
                        else if (pickedUpPart != null)
                        {
                            //Viewing only
                            ModularShipPart part = editingShip.FindPartByID(mouseOverHullID, mouseOverPartID);

                            // Hover without a click only moves the ghost onto the hovered part and
                            // sets its rotation; the ship itself is not changed.
                            if (part != null)
                            {
                                previewDrawPosition = relativePosition;

                                Matrix partOffset = Matrix.Identity;
                                if (part.shipModel.shipPartModel.Tag != null)
                                {
                                    partOffset = (Matrix)part.shipModel.shipPartModel.Tag;
                                }

                                Quaternion q = Quaternion.Identity; Vector3 originalPos = Vector3.Zero; Vector3 newScale = Vector3.Zero;
                                partOffset.Decompose(out originalPos, out q, out newScale);

                                if (partOffset == Matrix.Identity)
                                {
                                    originalPos = Vector3.One;
                                }

                                relativePosition *= originalPos;

                                // With the clamp option on, the ghost's up axis is turned to the
                                // surface normal (negated on flipped surfaces); with it off, the
                                // ghost keeps identity rotation.
                                if (GameOptions.shipDesignerClamp)
                                {
                                    if (placingFlipAxis == ModularShipPart.MirrorAxis.LocalXAxis)
                                    {
                                        previewDrawRotation = Shared.GetQuaternionBetweenNormalAndDirectionVector(
                                            Vector3.Up, relativeDirection);
                                        previewDrawRotation = Quaternion.Identity* previewDrawRotation;
                                    }
                                    else if (placingFlipAxis == ModularShipPart.MirrorAxis.GlobalXAxis)
                                    {
                                        previewDrawRotation = Shared.GetQuaternionBetweenNormalAndDirectionVector(
                                            Vector3.Up, relativeDirection);
                                        previewDrawRotation = Quaternion.Identity* previewDrawRotation;
                                    }
                                    else if (placingFlipAxis == ModularShipPart.MirrorAxis.FlipXAxis)
                                    {
                                        previewDrawRotation = Shared.GetQuaternionBetweenNormalAndDirectionVector(
                                            Vector3.Up, -relativeDirection);
                                        previewDrawRotation = Quaternion.Identity * previewDrawRotation;
                                    }
                                    else
                                    {
                                        previewDrawRotation = Shared.GetQuaternionBetweenNormalAndDirectionVector(
                                            Vector3.Up, relativeDirection);
                                    }
                                }
                                else
                                {
                                    previewDrawRotation = Quaternion.Identity;
                                }

                                // Storing the hovered part and hull makes previewDrawPartID
                                // non-negative, so DrawUnderUI's empty-space preview path is
                                // skipped.
                                previewDrawPartID = mouseOverPartID;
                                previewDrawHullID = mouseOverHullID;
                                mirrorAxis = placingFlipAxis;
                            }
                        }
                    }

                    // A right click drops the held part. Over background the part is deleted and
                    // the ship's stats, grid and equipped list are rebuilt; over a part it is only
                    // released.
                    if (mouseRight)
                    {
                        placingPart = false;
                        if (mouseOverPartID == 0)
                        {
                            pickedUpPart.Delete();
                            editingShip.UpdateStats(Level.myRace);
                            ResetHexGridColours();
                            RecolourThreatenedSquares();
                            partWindow.UpdateEquippedParts();
                            RecolourShipHexes();
                            partWindow.UpdateEquippedParts();
                        }
                    }
                }
            }

            // A click consumes a left-button override that was active when this pass began.
            if (leftButtonOverride && mouseLeftClick && leftButtonOverrideOff)
            {
                leftButtonOverride = false;
            }
        }

        /// <summary>
        /// Restores the newest snapshot as editingShip and removes it from the history. Selection,
        /// held part and preview are cleared, and stats, grid colours and equipped list are
        /// rebuilt. Does nothing when the history is empty.
        /// </summary>
        private void Undo()
        {
            if (changeHistory.Count <= 0)
                return;

            editingShip = changeHistory[changeHistory.Count - 1].Clone(Level.myRace);
            transformPanel.SetActivePart(-1, null);
            isPartRenderTargetDirty = true;
            highlightPartID = -1;
            highlightHullID = -1;

            placingPart = false;
            previewDrawPartID = -1;
            pickedUpPart = null;

            changeHistory.RemoveAt(changeHistory.Count - 1);
            editingShip.UpdateStats(Level.myRace);
            ResetHexGridColours();
            RecolourThreatenedSquares();
            RecolourShipHexes();
            partWindow.UpdateEquippedParts();
            changesMade = true;
        }

        /// <summary>
        /// Pushes a clone of the current design. At 50 entries the oldest is dropped, so the
        /// history holds at most 49; for example the 50th push removes entry 0 and leaves 49.
        /// </summary>
        public void StoreState()
        {
            changeHistory.Add(instance.editingShip.Clone(Level.myRace));

            if (changeHistory.Count >= 50)
            {
                changeHistory.RemoveAt(0); //keep the undo history bounded
            }
        }

        /// <summary>
        /// Moves the dragged part along one local axis by the mouse motion projected onto that
        /// arrow's direction on screen. The x arrow moves along local Z, y along Y, and z along X,
        /// matching where DrawDraggyArrowsMove places each arrow.
        /// </summary>
        private void ProcessDraggyArrowMove(int xdif, int ydif, float zoomamt)
        {
            if (xDragOverDragging == true && (xdif != 0 || ydif != 0))
            {
                //x
                Quaternion q = xDragOverShipPart.defaultRotation;
                Quaternion q2 = xDragOverShipPart.extraRotation;
                Quaternion combined = q2 * q;

                // Projecting the arrow tip and the part origin to screen gives the arrow's
                // on-screen direction and length, so mouse motion along the arrow moves the part
                // forwards and motion against it moves it back.
                Vector3 top = Shared.cameraShipyard.Viewport.Project(xDragOverPosition,
                   Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                Vector3 bottom = Shared.cameraShipyard.Viewport.Project(xDragOverPositionModel,
                    Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix,  Matrix.Identity);

                // Example: a tip 50 pixels to the right of the origin with zoomamt 0.02 gives dist
                // 1.0, so xdif 10 moves 10 * 0.01 * 1.0 = 0.1 units. Vertical motion is added the
                // same way using the Y difference.
                float dist = (top.X-bottom.X)* zoomamt;
                var origdist = xdif * 0.01f* (dist);

                //y
                float dist3 = (top.Y - bottom.Y) * zoomamt;
                var origdist2 = ydif * 0.01f * (dist3);

                var origdist3 = origdist2 + origdist;

                var trans2 = xDragOverShipPart.offsetPositionFromParent;

                var deviation = new Vector3(0, 0, origdist3);
                // The offset is turned into the parent's frame by the part's default and extra
                // rotations before it is added, so the part moves along its own rotated axis.
                deviation = Vector3.Transform(deviation, q * q2);

                trans2 += deviation;

                xDragOverShipPart.offsetPositionFromParent = trans2;
            }
            else if (yDragOverDragging == true && (xdif != 0 || ydif != 0))
            {
                //y
                Quaternion q = yDragOverShipPart.defaultRotation;
                Quaternion q2 = yDragOverShipPart.extraRotation;

                Quaternion combined = q2 * q;

                Vector3 top = Shared.cameraShipyard.Viewport.Project(yDragOverPosition,
                   Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                Vector3 bottom = Shared.cameraShipyard.Viewport.Project(yDragOverPositionModel,
                    Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                float dist = (top.X - bottom.X) * zoomamt;
                var origdist = xdif * 0.01f * (dist); //sensitive

                var trans2 = yDragOverShipPart.offsetPositionFromParent;

                //y
                float dist3 = (top.Y - bottom.Y)* zoomamt;
                var origdist2 = ydif * 0.01f *(dist3);

                var origdist3 = origdist2 + origdist;

                var deviation = new Vector3(0, origdist3, 0);
                deviation = Vector3.Transform(deviation, q * q2);

                trans2 += deviation;

                yDragOverShipPart.offsetPositionFromParent = trans2;
            }
            else if (zDragOverDragging == true && (xdif != 0 || ydif != 0))
            {
                //z
                Quaternion q = zDragOverShipPart.defaultRotation;
                Quaternion q2 = zDragOverShipPart.extraRotation;
                Quaternion combined = q2 * q;

                Vector3 top = Shared.cameraShipyard.Viewport.Project(zDragOverPosition,
                   Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                Vector3 bottom = Shared.cameraShipyard.Viewport.Project(zDragOverPositionModel,
                    Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                float dist = (top.X - bottom.X) * zoomamt;
                var origdist = xdif * 0.01f * (dist);
                //y
                float dist3 = (top.Y - bottom.Y) * zoomamt;
                var origdist2 = ydif * 0.01f * (dist3);

                var origdist3 = origdist2 + origdist;

                var trans2 = zDragOverShipPart.offsetPositionFromParent;

                var deviation = new Vector3(origdist3, 0,  0);
                deviation = Vector3.Transform(deviation, q * q2);

                trans2 += deviation;

                zDragOverShipPart.offsetPositionFromParent = trans2;
            }
        }
        /// <summary>
        /// Same screen-projection scheme as ProcessDraggyArrowMove, at a fifth of the rate, and the
        /// result is added to partScale. The x arrow scales Z, y scales Y and z scales X, or all
        /// three together when the scale-all-axes option is on.
        /// </summary>
        private void ProcessDraggyArrowScale(int xdif, int ydif, float zoomamt)
        {
            if (xDragOverDragging == true && (xdif != 0 || ydif != 0))
            {
                //x
                Quaternion q = xDragOverShipPart.defaultRotation;
                Quaternion q2 = xDragOverShipPart.extraRotation;
                Quaternion combined = q2 * q;

                Vector3 top = Shared.cameraShipyard.Viewport.Project(xDragOverPosition,
                   Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                Vector3 bottom = Shared.cameraShipyard.Viewport.Project(xDragOverPositionModel,
                    Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                float dist = (top.X - bottom.X) * zoomamt;
                // Example: dist 1.0 and xdif 10 add 10 * 0.002 * 1.0 = 0.02 to the scale.
                var origdist = xdif * 0.002f * (dist);
                
                //y
                float dist3 = (top.Y - bottom.Y) * zoomamt;
                var origdist2 = ydif * 0.002f * (dist3);

                var origdist3 = origdist2 + origdist;

                var scale = new Vector3(0, 0, origdist3);
                if (GameOptions.shipDesignerScaleAllAxes)
                    scale = new Vector3(origdist3, origdist3, origdist3);

                xDragOverShipPart.partScale += scale;
            }
            else if (yDragOverDragging == true && (xdif != 0 || ydif != 0))
            {
                //y
                Quaternion q = yDragOverShipPart.defaultRotation;
                Quaternion q2 = yDragOverShipPart.extraRotation;

                Quaternion combined = q2 * q;

                Vector3 top = Shared.cameraShipyard.Viewport.Project(yDragOverPosition,
                   Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                Vector3 bottom = Shared.cameraShipyard.Viewport.Project(yDragOverPositionModel,
                    Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                float dist = (top.X - bottom.X) * zoomamt;
                var origdist = xdif * 0.002f * (dist); //sensitive

                //y
                float dist3 = (top.Y - bottom.Y) * zoomamt;
                var origdist2 = ydif * 0.002f * (dist3);

                var origdist3 = origdist2 + origdist;

                var scale = new Vector3(0, origdist3, 0);
                if (GameOptions.shipDesignerScaleAllAxes)
                    scale = new Vector3(origdist3, origdist3, origdist3);

                yDragOverShipPart.partScale += scale;
            }
            else if (zDragOverDragging == true && (xdif != 0 || ydif != 0))
            {
                //z
                Quaternion q = zDragOverShipPart.defaultRotation;
                Quaternion q2 = zDragOverShipPart.extraRotation;
                Quaternion combined = q2 * q;

                Vector3 top = Shared.cameraShipyard.Viewport.Project(zDragOverPosition,
                   Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                Vector3 bottom = Shared.cameraShipyard.Viewport.Project(zDragOverPositionModel,
                    Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);

                float dist = (top.X - bottom.X) * zoomamt;
                var origdist = xdif * 0.002f * (dist);
                //y
                float dist3 = (top.Y - bottom.Y) * zoomamt;
                var origdist2 = ydif * 0.002f * (dist3);

                var origdist3 = origdist2 + origdist;

                var scale = new Vector3(origdist3, 0f, 0f);
                if (GameOptions.shipDesignerScaleAllAxes)
                    scale = new Vector3(origdist3, origdist3, origdist3);

                zDragOverShipPart.partScale += scale;
            }
        }

        /// <summary>
        /// Rotate-tool drags change extraRotation inside DrawDraggyArrowsRotate instead, so there
        /// is nothing to do here.
        /// </summary>
        private void ProcessDraggyArrowRotate(int xdif, int ydif, float zoomamt)
        {
        }

        /// <summary>
        /// Records the click and updates the selection. Part IDs above 1 select that part and hull;
        /// 0 and 1 clear the selection.
        /// </summary>
        private void HandleInput_EditSelectPart(int x, int y, int mouseOverPartID, int mouseOverHullID)
        {
            clickX = x;
            clickY = y;
            clickedPartID = mouseOverPartID;
            clickedPartHullID = mouseOverHullID;

            if (!Shared.interactedWithMenu)
            {
                if (clickedPartID > 1)
                {
                    SetActivePart(clickedPartHullID, clickedPartID); //also used for transform panel
                }
                else
                {
                    SetActivePart(0, -1); //also used for transform panel
                }
            }
        }

        /// <summary>
        /// Lifts the clicked part off the ship and makes it the held part. Its IDs are renumbered
        /// against the ship, and its mirror axis becomes the placing mirror axis. The pick targets
        /// are marked for redraw.
        /// </summary>
        public void HandleInput_EditGrabPart(int mouseOverHullID)
        {
            SetActivePart(clickedPartHullID, -1); //also used for transform panel

            placingPart = true;
            pickedUpPart = editingShip.PickUpPartByID(mouseOverHullID, clickedPartID);
            // If nothing was picked up, placingPart is left true; HandleInput_Edit clears it on
            // its next pass because pickedUpPart is null.
            if (pickedUpPart == null)
                return;

            pickedUpPart.ResetIDRecursive(editingShip, mouseOverHullID);

            mirrorAxisCopyOverride = ModularShipPart.MirrorAxis.None;

            mirrorAxis = pickedUpPart.mirrorAxis;
            if (pickedUpPart != null)
            {
                this.isPartRenderTargetDirty = true;
                drawPartPreview = true;
                changesMade = true;
                partWindow.UpdateEquippedParts();
            }
            else
            {
                placingPart = false;
                drawPartPreview = false;
            }
            isPartRenderTargetDirty = true;
        }
        #endregion

        #region Handle input menu

        /// <summary>
        /// Menu-mode input. Escape or the exit button leave the screen after re-enabling menus and
        /// taskbar, and the open design and queue windows get their own input.
        /// </summary>
        private void HandleInput_Menu()
        {
            if (KeyboardHandler.IsKeyPressed(Keys.Escape))
            {
                MainUI.menusDisabled = false;
                MainUI.taskbarDisabled = false;
                ExitScreen();
            }

            if (MouseHandler.IsButtonPressed(MouseButton.LEFT))
            {
                if (exitButton.visible && !exitButton.grayedOut && exitButton.Contains(MouseHandler.GetMouseX(), MouseHandler.GetMouseY()))
                {
                    // The exit click counts only if the button was drawn within the last 0.1
                    // seconds, so a button that is not currently on screen cannot be clicked.
                    bool hasBeenDrawnThisSecond = Math.Abs(exitButton.lastdrawn - Shared.time.TotalGameTime.TotalSeconds) < 0.1f;
                    if (hasBeenDrawnThisSecond)
                    {
                        MainUI.menusDisabled = false;
                        MainUI.taskbarDisabled = false;
                        ExitScreen();
                    }
                }
            }
            if (designWindow.activated)
            {
                designWindow.HandleInput(false);
            }

            if (queueWindow.activated)
            {
                queueWindow.HandleInput();
            }
        }

        #endregion

        #region Get picked colour from render target

        /// <summary>
        /// Reads one pixel from a pick target. Coordinates off the left or top of the screen, or
        /// past the width or height, return black, which callers read as background.
        /// </summary>
        private Microsoft.Xna.Framework.Color GetPixelOverOnPickBuffer(RenderTarget2D renderTarget, int xPos, int yPos)
        {
            if (xPos < 0 || yPos < 0)
            {
                return Microsoft.Xna.Framework.Color.Black;
            }
            if (xPos > GameOptions.screenWidth || yPos > GameOptions.screenHeight)
            {
                return Microsoft.Xna.Framework.Color.Black;
            }

            // GetData with a 1 by 1 rectangle copies just the pixel under the mouse.
            Microsoft.Xna.Framework.Color[] pixel = new Microsoft.Xna.Framework.Color[1];
            Microsoft.Xna.Framework.Rectangle rectToGet = new Microsoft.Xna.Framework.Rectangle(xPos, yPos, 1, 1);
            try
            {
                renderTarget.GetData<Microsoft.Xna.Framework.Color>(0, rectToGet, pixel, 0, 1);
            }
            catch (Exception)
            {
                //ignore, the pixel stays black
            }
            return pixel[0];
        }

        /// <summary>
        /// Renders editingShip three times, with the data, normal and XYZ shaders, into the
        /// matching pick targets. The device is left on the global render target afterwards.
        /// </summary>
        private void DrawShipToRenderTargets()
        {
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);

            Shared.Device.SetRenderTarget(shipPartRenderTargetData);
            // Clearing to black gives background pixels part and hull ID 0, which the picking code
            // treats as empty space.
            Shared.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Black, 1f, 0);
            editingShip.DrawWithShader(Shared.cameraShipyard, dataEffect, Quaternion.Identity, Vector3.Zero, 1f, 1f, 1f);

            Shared.Device.SetRenderTarget(shipPartRenderTargetNormal);
            Shared.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Black, 1f, 0);
            editingShip.DrawWithShader(Shared.cameraShipyard, normalEffect, Quaternion.Identity, Vector3.Zero, 1f, 1f, 1f);

            Shared.Device.SetRenderTarget(shipPartRenderTargetXYZ);
            Shared.Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Black, 1f, 0);
            editingShip.DrawWithShader(Shared.cameraShipyard, xyzEffect, Quaternion.Identity, Vector3.Zero, 1f, 1f, 1f);

            // Switches back to the screen manager's shared target so later drawing in the frame
            // does not go into a pick target.
            Shared.Device.SetRenderTarget(Predestination.ScreenManager.renderTargetGlobal);
        }

        /// <summary>
        /// Snapshots the ship, then asks editingShip.AttachPart to add the held part. On success it
        /// recolours the grid, refreshes the equipped list and ends placement; on failure the part
        /// stays held and the snapshot stays in the history.
        /// </summary>
        private void AttachShipPart(int hullID, int ID, Vector3 location, Vector3 rotation, ModularShipPart.MirrorAxis flipAxisOverride, ModularShipPart.MirrorAxis mirrorAxisOverride)
        {
            StoreState();
            bool attached = editingShip.AttachPart(hullID, ID, location, rotation, pickedUpPart, flipAxisOverride, mirrorAxisOverride, Level.myRace);
            if (attached)
            {
                ResetHexGridColours();
                RecolourThreatenedSquares();
                RecolourShipHexes();
                partWindow.UpdateEquippedParts();
                placingPart = false;
                changesMade = true;
            }
        }
        #endregion
        #region Draw background

        /// <summary>
        /// Draws the skybox around the shipyard camera.
        /// </summary>
        private void DrawBackground(GameTime gameTime)
        {
            Skybox.Draw(Shared.cameraShipyard, gameTime);
        }

        /// <summary>
        /// Draws the hex grid: the border lines first, then the filled hexes, both with vertex
        /// colours under the shipyard camera's view.
        /// </summary>
        private void DrawStarChartPlane(float planealpha)
        {
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOn);

            // Doubles as a brightness boost: the alpha of 0.5 that DrawUnderUI passes becomes
            // 0.75.
            planealpha *= 1.5f;

            this.basicEffect.View = Shared.cameraShipyard.viewMatrix;
            this.basicEffect.TextureEnabled = false;
            this.basicEffect.Alpha = planealpha;
            this.basicEffect.CurrentTechnique.Passes[0].Apply();
            // A line list draws two indices per line, so the count is the index length / 2.
            Shared.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, this.gridsBorder, 0, this.gridsBorder.Length, this.gridindices, 0, this.gridindices.Length / 2);
            // A triangle list draws three indices per triangle, so the count is the index length /
            // 3.
            Shared.Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, this.grids, 0, this.grids.Length, this.galaxyPlaneIndices, 0, this.galaxyPlaneIndices.Length / 3);

            SpriteBatchXNA.End();
        }
        #endregion
        #region Draw

        /// <summary>
        /// Draws the 3D part of the screen: skybox, grid, centre arrow icon and ship. In edit mode
        /// it also draws the held-part ghost and the gizmo for the selected part. It also steps the
        /// part-list fade that DrawUI uses to cross-fade the transform panel.
        /// </summary>
        public override void DrawUnderUI(ref GameTime gameTime)
        {
            float musicTransition = 1f - base.transitionPosition;
            Music.SetVolume("Ship Designer", musicTransition, false, 1.0f);

            Skybox.Draw(Shared.cameraShipyard, gameTime);

            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);

            float alpha = 0.5f;

            // With a part selected, the list fades out by subtracting 0.02 and then multiplying by
            // 0.9 each frame: 1 becomes 0.882, then 0.776. Without a selection it fades in by
            // adding 0.02 and then multiplying by 1.1: 0 becomes 0.022, then 0.046. Both are
            // clamped to the range 0 to 1.
            if (transformPanel.activePart != null)
            {
                if (partWindow.partListAlpha > 0f)
                {
                    partWindow.partListAlpha -= 0.02f;
                    partWindow.partListAlpha *= 0.9f;
                }
                if (partWindow.partListAlpha < 0f)
                {
                    partWindow.partListAlpha = 0f;
                }
            }
            else
            {
                if (partWindow.partListAlpha < 1f)
                {
                    partWindow.partListAlpha += 0.02f;
                    partWindow.partListAlpha *= 1.1f;
                }
                if (partWindow.partListAlpha > 1f)
                {
                    partWindow.partListAlpha = 1f;
                }
            }

            DrawStarChartPlane(alpha);

            if (mode == ShipYardScreenMode.DisplayShip || mode == ShipYardScreenMode.EditShip)
            {
                // Model scale 2, laid flat by the three rotations and placed at the centre of the
                // hex just left of the ship centre (209 when the centre is 210).
                Matrix matis = Matrix.CreateScale(2) * //scale of model 
                                Matrix.CreateRotationX(MathHelper.ToRadians(90)) *
                                Matrix.CreateRotationY(MathHelper.ToRadians(90)) *
                                Matrix.CreateRotationZ(-MathHelper.ToRadians(360 * 0.5f))
                                * Matrix.CreateTranslation(centres[centerShipHex - 1].Position); //world position of axess

                arrowIcon.Draw(matis, Shared.cameraShipyard.viewMatrix, Shared.cameraShipyard.projection);
            }

            if (mode == ShipYardScreenMode.DisplayShip || mode == ShipYardScreenMode.MainMenu)
            {
                DrawShip();
            }
            else if (mode == ShipYardScreenMode.DisplayGalaxy)
            {
                return;
            }
            else if (mode == ShipYardScreenMode.EditShip)
            {
                DrawShip();

                // The ghost can only be drawn while a held part exists.
                if (drawPartPreview && pickedUpPart == null)
                    drawPartPreview = false;

                // Handles the ghost over empty grid. Inside the ship footprint it is drawn at the
                // preview point; outside it is drawn with a last argument that depends on whether
                // the cursor is over a simple-editor slot.
                if (drawPartPreview && previewDrawPartID == -1)
                {
                    if (WithinHexes(this.previewDrawPosition.X, this.previewDrawPosition.Z))
                    {
                        GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                        this.pickedUpPart.mirrorAxis = ModularShipPart.MirrorAxis.None;
                        this.pickedUpPart.flipAxis = ModularShipPart.MirrorAxis.None;
                        this.pickedUpPart.DrawFleetCombat(Shared.cameraShipyard, previewDrawPosition,
                            editingShip.GetPosition(),
                            Quaternion.Identity, previewDrawRotation, Ship.ShipState.Alive, 1.0f, 0.5f, -1);
                    }
                    else
                    {
                        GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
                        this.pickedUpPart.mirrorAxis = ModularShipPart.MirrorAxis.None;
                        this.pickedUpPart.flipAxis = ModularShipPart.MirrorAxis.None;
                        bool showingOnShipSelectScrolling = false;

                        for (int i = simpleEditorScrollOffset; i < simpleEditorScrollOffset + 5; i++)
                        {
                            if (simpleEditorButtons[i].Contains(MouseHandler.x, MouseHandler.y))
                            {
                                showingOnShipSelectScrolling = true;
                            }
                        }
                        if (showingOnShipSelectScrolling)
                        {
                            this.pickedUpPart.DrawFleetCombat(Shared.cameraShipyard, previewDrawPosition,
                                editingShip.GetPosition(),
                                Quaternion.Identity, previewDrawRotation, Ship.ShipState.Alive, 1.0f, 0.5f, -333);
                        }
                        else
                        {
                            this.pickedUpPart.DrawFleetCombat(Shared.cameraShipyard, previewDrawPosition,
                                editingShip.GetPosition(),
                                Quaternion.Identity, previewDrawRotation, Ship.ShipState.Alive, 1.0f, 0.5f, -555);
                        }
                    }
                }

                // Hover flags start false each frame and are set again only if the gizmo draw
                // below finds the mouse ray over an arrow.
                xDragOver = false;
                yDragOver = false;
                zDragOver = false;

                if (highlightPartID >= 0)
                {
                    ModularShipPart part = editingShip.FindPartByID(highlightHullID, highlightPartID);
                    if (part != null)
                    {
                        Vector3 origPos = part.GetPosition();
                        // The first hull's scale is reset to one before the gizmo is placed from
                        // the part's position and rotation.
                        this.editingShip.hulls[0].partScale = Vector3.One;
                        Quaternion origRot = part.GetRotation();

                        ModularShipModel xDragArrow = xDragArrowMove;
                        ModularShipModel yDragArrow = yDragArrowMove;
                        ModularShipModel zDragArrow = zDragArrowMove;

                        if (toolActivated == ShipYardTool.Move)
                        {
                            xDragArrow = xDragArrowMove;
                            yDragArrow = yDragArrowMove;
                            zDragArrow = zDragArrowMove;
                        }
                        else if (toolActivated == ShipYardTool.Rotate)
                        {
                            xDragArrow = xDragArrowRotate;
                            yDragArrow = yDragArrowRotate;
                            zDragArrow = zDragArrowRotate;
                        }
                        else if (toolActivated == ShipYardTool.Scale)
                        {
                            xDragArrow = xDragArrowScale;
                            yDragArrow = yDragArrowScale;
                            zDragArrow = zDragArrowScale;
                        }
                        GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
                        GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);
                        // Move and Scale share the straight-arrow layout; only the models passed
                        // in differ.
                        if (toolActivated == ShipYardTool.Move)
                        {
                            DrawDraggyArrowsMove(part, ref origPos, ref origRot, xDragArrow, yDragArrow, zDragArrow);
                        }
                        if (toolActivated == ShipYardTool.Scale)
                        {
                            DrawDraggyArrowsMove(part, ref origPos, ref origRot, xDragArrow, yDragArrow, zDragArrow);
                        }
                        if (toolActivated == ShipYardTool.Rotate)
                        {
                            DrawDraggyArrowsRotate(part, ref origPos, ref origRot, xDragArrow, yDragArrow, zDragArrow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stencil pass: draws MainUI and only the stencillable parts of the windows.
        /// </summary>
        public override void DrawUIMasks(ref GameTime gameTime)
        {
            MainUI.Draw(Shared.time, GameOptions.uiColour);
            DrawUI(true);
        }

        /// <summary>
        /// Full UI pass: the MainUI cluster, the main UI, all windows and text, then in edit mode
        /// the transform panel under the part window's module panel.
        /// </summary>
        public override void DrawUI(ref GameTime gameTime)
        {
            SpriteBatchXNA.Begin(GraphicsStates.State.DrawAlphaBlend, SpriteSortMode.Immediate);
            
            MainUI.cluster.Draw(1);
            SpriteBatchXNA.End();
            MainUI.Draw(gameTime, GameOptions.uiColour);
            MainUI.DrawUIContents(gameTime, GameOptions.uiColour);

            DrawUI(false);
            if (mode == ShipYardScreenMode.EditShip)
            {
                transformPanel.MoveTo(partWindow.modulePanelMask.bounds.X, partWindow.modulePanelMask.bounds.Top + header.bounds.Height);
                // The transform panel's alpha is the complement of the part list's, so one fades
                // in as the other fades out.
                transformPanel.alpha = 1f - partWindow.partListAlpha;
                transformPanel.alphaWhite = new Microsoft.Xna.Framework.Color(1f,1f,1f,transformPanel.alpha);
                transformPanel.alphaUIColour = transformPanel.alphaWhite;
                transformPanel.Draw();
            }
            
            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Draws the three straight gizmo arrows for the selected part and records each arrow's tip
        /// and the part's origin for the drag code. It then marks at most one hovered arrow per
        /// frame using ray-sphere tests against the mouse.
        /// </summary>
        private void DrawDraggyArrowsMove(ModularShipPart selectedPart, ref Vector3 origPos, ref Quaternion origRot,
            ModularShipModel xDragArrow, ModularShipModel yDragArrow, ModularShipModel zDragArrow)
        {
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

            // The part's position and rotation are put through ModularShipPart.correctionQuat, the
            // same correction that turns model space into drawn space.
            Vector3 translationOverall = origPos;
            Quaternion rotationOverall = origRot;
            rotationOverall.Normalize();
            translationOverall = Vector3.Transform(translationOverall, ModularShipPart.correctionQuat);
            rotationOverall = Quaternion.Concatenate(rotationOverall, ModularShipPart.correctionQuat);

            Quaternion correction = ModularShipPart.correctionQuat;

            Matrix correctedMatrix = Matrix.CreateFromQuaternion(correction);
            Matrix partMatrix = Matrix.CreateFromQuaternion(rotationOverall);

            // Matrix order, applied left to right: model scale 2, axis correction, a 15-unit
            // offset along the arrow's axis, the part's rotation, the part's position, then the
            // owning hull's offset.
            Matrix finalX = Matrix.CreateScale(2) //scale of model 
                             * correctedMatrix;
            finalX *= Matrix.CreateTranslation(new Vector3(0, 0, 15));
            finalX *= partMatrix; //translate the arrow into position.
            finalX *= Matrix.CreateTranslation(translationOverall);
            finalX *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);

            // An arrow being dragged is not drawn solid; the additive passes further down skip it
            // as well.
            if (xDragOverDragging == false)
            {
                xDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f, finalX,
                    Ship.ShipState.Alive, new Color(1.0f, 0.5f, 0.5f), null, ModularShipPart.MirrorAxis.None, 0);
            }

            // Position of the part origin in the same space, without the hull offset. The drag
            // code projects it with the tip to get the arrow's direction on screen.
            Matrix matis = Matrix.CreateScale(1);
            matis *= partMatrix;
            matis *= Matrix.CreateTranslation(translationOverall);
            xDragOverPositionModel = matis.Translation;

            // The mouse pixel is unprojected at negative and positive maximum depth to build a
            // pick ray.
            Vector3 from = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, -Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 to = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 direction = Vector3.Normalize(to - from);
            // Each arrow counts as hovered when the ray passes within 4 units of its tip.
            BoundingSphere bs = new BoundingSphere(finalX.Translation, 4f);
            Ray bsr = new Ray(from, direction);
            float? val = bsr.Intersects(bs);

            this.xDragOverShipPart = selectedPart;
            this.xDragOverPosition = finalX.Translation;

            Vector3 translationOverall1 = origPos;
            Quaternion rotationOverall1 = origRot;
            rotationOverall1.Normalize();
            translationOverall1 = Vector3.Transform(translationOverall1, ModularShipPart.correctionQuat);
            rotationOverall1 = Quaternion.Concatenate(rotationOverall1, ModularShipPart.correctionQuat);

            Quaternion correction1 = ModularShipPart.correctionQuat;
            // The y arrow gets a 90-degree turn about Left so that it points along local Y.
            correction1 = Quaternion.Concatenate(correction1, Quaternion.CreateFromAxisAngle(Vector3.Left, MathHelper.ToRadians(90)));
            Matrix correctedMatrix1 = Matrix.CreateFromQuaternion(correction1);
            Matrix partMatrix1 = Matrix.CreateFromQuaternion(rotationOverall1);

            Matrix finalY = Matrix.CreateScale(2) * //scale of model 
                             correctedMatrix1;
            finalY *= Matrix.CreateTranslation(new Vector3(0, 15, 0));
            finalY *= partMatrix1; //translate the arrow into position.
            finalY *= Matrix.CreateTranslation(translationOverall1);
            finalY *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);

            if (yDragOverDragging == false)
            {
                yDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f,
                    finalY,
                    Ship.ShipState.Alive, new Color(0.5f, 1.0f, 0.5f), null, ModularShipPart.MirrorAxis.None, 0);
            }

            Matrix matis1 = Matrix.CreateScale(1);
            matis1 *= partMatrix1;
            matis1 *= Matrix.CreateTranslation(translationOverall1);
            yDragOverPositionModel = matis1.Translation;

            Vector3 from1 = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, -Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 to1 = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 direction1 = Vector3.Normalize(to1 - from1);
            BoundingSphere bs1 = new BoundingSphere(finalY.Translation, 4f);
            Ray bsr1 = new Ray(from1, direction1);
            float? val1 = bsr1.Intersects(bs1);

            this.yDragOverShipPart = selectedPart;
            this.yDragOverPosition = finalY.Translation;

            Vector3 translationOverall2 = origPos;
            Quaternion rotationOverall2 = origRot;
            rotationOverall2.Normalize();
            translationOverall2 = Vector3.Transform(translationOverall2, ModularShipPart.correctionQuat);
            rotationOverall2 = Quaternion.Concatenate(rotationOverall2, ModularShipPart.correctionQuat);

            Quaternion correction2 = ModularShipPart.correctionQuat;
            // The z arrow gets a 90-degree turn about Up so that it points along local X.
            correction2 = Quaternion.Concatenate(correction2, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(90)));
            Matrix correctedMatrix2 = Matrix.CreateFromQuaternion(correction2);
            Matrix partMatrix2 = Matrix.CreateFromQuaternion(rotationOverall2);

            Matrix finalZ = Matrix.CreateScale(2) * //scale of model 
                             correctedMatrix2;
            finalZ *= Matrix.CreateTranslation(new Vector3(15, 0, 0));
            finalZ *= partMatrix2; //translate the arrow into position.
            finalZ *= Matrix.CreateTranslation(translationOverall2);
            finalZ *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);

            if (zDragOverDragging == false)
            {
                zDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f,
                    finalZ,
                    Ship.ShipState.Alive, new Color(0.5f, 0.5f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
            }

            Matrix matis2 = Matrix.CreateScale(1);
            matis2 *= partMatrix2;
            matis2 *= Matrix.CreateTranslation(translationOverall2);
            zDragOverPositionModel = matis2.Translation;

            Vector3 from2 = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, -Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 to2 = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 direction2 = Vector3.Normalize(to2 - from2);
            BoundingSphere bs2 = new BoundingSphere(finalZ.Translation, 4f);
            Ray bsr2 = new Ray(from2, direction2);
            float? val2 = bsr2.Intersects(bs2);

            this.zDragOverShipPart = selectedPart;
            this.zDragOverPosition = finalZ.Translation;

            // A faint additive white pass over each arrow that is not being dragged gives a glow;
            // a hovered arrow is drawn again brighter below.
            GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

            if (xDragOverDragging == false)
                xDragArrow.DrawShipModel(Shared.cameraShipyard, 0.3f, finalX,
                    Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
            if (yDragOverDragging == false)
                yDragArrow.DrawShipModel(Shared.cameraShipyard, 0.3f, finalY,
                    Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
            if (zDragOverDragging == false)
                zDragArrow.DrawShipModel(Shared.cameraShipyard, 0.3f, finalZ,
                    Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);

            // Hover is decided in x, y, z order. y is taken only if x was not, and z only if
            // neither x nor y was, since DrawUnderUI cleared all three before this call.
            if (val.HasValue && val != null && !float.IsNaN(val.Value))
            {
                if (xDragOverDragging == false)
                {
                    xDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f, finalX,
                        Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
                }
                xDragOver = true;
            }

            if (val1.HasValue && xDragOver == false && zDragOver == false && val1 != null && !float.IsNaN(val1.Value))
            {
                if (yDragOverDragging == false)
                {
                    yDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f, finalY,
                        Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
                }

                yDragOver = true;
            }
            if (val2.HasValue && yDragOver == false && xDragOver == false && val2 != null && !float.IsNaN(val2.Value))
            {
                if (zDragOverDragging == false)
                {
                    zDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f, finalZ,
                        Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
                }

                zDragOver = true;
            }
        }

        /// <summary>
        /// Scale-tool arrows are drawn through DrawDraggyArrowsMove with the scale models, so this
        /// method has no body.
        /// </summary>
        private void DrawDraggyArrowsScale(ModularShipPart selectedPart, ref Vector3 origPos, ref Quaternion origRot,
            ModularShipModel xDragArrow, ModularShipModel yDragArrow, ModularShipModel zDragArrow)
        {
        }

        /// <summary>
        /// Dial quads for the rotate tool. They are rebuilt every frame in DrawDraggyArrowsRotate
        /// and drawn only for the axis being dragged.
        /// </summary>
        private Quad rotationCircleX;
        private Quad rotationCircleY;
        private Quad rotationCircleZ;
        private Texture2D dialTexture = null;

        /// <summary>
        /// Draws the rotate gizmo like DrawDraggyArrowsMove, and while an axis is dragged applies
        /// the rotation too. The cursor is cut with that axis's dial plane, the angle around the
        /// dial is measured, and extraRotation is rebuilt with that angle about the dial axis.
        /// </summary>
        private void DrawDraggyArrowsRotate(ModularShipPart selectedPart, ref Vector3 origPos, ref Quaternion origRot,
            ModularShipModel xDragArrow, ModularShipModel yDragArrow, ModularShipModel zDragArrow)
        {
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

            Vector3 translationOverall = origPos;
            Quaternion rotationOverall = origRot;
            rotationOverall.Normalize();
            translationOverall = Vector3.Transform(translationOverall, ModularShipPart.correctionQuat);
            rotationOverall = Quaternion.Concatenate(rotationOverall, ModularShipPart.correctionQuat);

            Quaternion correction = ModularShipPart.correctionQuat;

            Matrix correctedMatrix = Matrix.CreateFromQuaternion(correction);
            Matrix partMatrix = Matrix.CreateFromQuaternion(rotationOverall);

            Matrix finalX = Matrix.CreateScale(2) //scale of model 
                             * correctedMatrix;
            finalX *= Matrix.CreateTranslation(new Vector3(0, 0, 15));
            finalX *= partMatrix; //translate the arrow into position.
            finalX *= Matrix.CreateTranslation(translationOverall);
            finalX *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);

            if (xDragOverDragging == false)
                xDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f, finalX,
                    Ship.ShipState.Alive, new Color(1.0f, 0.5f, 0.5f), null, ModularShipPart.MirrorAxis.None, 0);

            // Unlike the move gizmo, the recorded origin here includes the hull offset, because it
            // is also the centre of the dial.
            Matrix matis = Matrix.CreateScale(1);
            matis *= partMatrix;
            matis *= Matrix.CreateTranslation(translationOverall);
            matis *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);
            xDragOverPositionModel = matis.Translation;

            Vector3 from = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, -Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 to = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 direction = Vector3.Normalize(to - from);
            BoundingSphere bs = new BoundingSphere(finalX.Translation, 4f);
            Ray bsr = new Ray(from, direction);
            float? val = bsr.Intersects(bs);

            this.xDragOverShipPart = selectedPart;
            this.xDragOverPosition = finalX.Translation;

            // New dial quads are built every frame.
            rotationCircleX = new Quad(40, 40, dialTexture, 0.5f);
            rotationCircleY = new Quad(40, 40, dialTexture, 0.5f);
            rotationCircleZ = new Quad(40, 40, dialTexture, 0.5f);

            // Identity means no dial for that axis; only the axis being dragged gets its matrix
            // set below.
            Matrix circlePosX = Matrix.Identity;
            Matrix circlePosY = Matrix.Identity;
            Matrix circlePosZ = Matrix.Identity;

            // Splits extraRotation into a twist about the dial axis and the rest, using the
            // swing-twist method. The vector part is projected onto the axis and renormalised with
            // the original W to give the twist, and extraRotation times the twist's conjugate
            // gives the remainder.
            if (xDragOverDragging == true)
            {
                //x
                Quaternion xPartOriginal = Quaternion.Identity;
                Quaternion xPartUp = Quaternion.Identity;
                Vector3 xPartV3 = new Vector3(selectedPart.extraRotation.X, selectedPart.extraRotation.Y, selectedPart.extraRotation.Z);

                Vector3 projectionV3 = Shared.ProjectVectorOnAnotherVector(xPartV3, correctedMatrix.Up);
                xPartUp = new Quaternion(projectionV3.X, projectionV3.Y, projectionV3.Z, selectedPart.extraRotation.W);
                xPartUp.Normalize();
                //continue
                Quaternion newRotW2 = new Quaternion(xPartUp.X, xPartUp.Y, xPartUp.Z, xPartUp.W);
                newRotW2.Conjugate();
                xPartOriginal = selectedPart.extraRotation * newRotW2;

                // mpos places the dial plane at the part. res adds a -90-degree turn about the
                // axis so the dial quad lies in that plane.
                Matrix mpos = correctedMatrix * matis;
                Matrix xrot = Matrix.CreateFromAxisAngle(correctedMatrix.Up, MathHelper.ToRadians(-90f));
                Matrix res = correctedMatrix * xrot * matis;

                circlePosX = res;
                //bounds calculations
                Microsoft.Xna.Framework.Plane plane1 = new Microsoft.Xna.Framework.Plane(mpos.Translation, mpos.Translation + mpos.Left, mpos.Translation + mpos.Forward);
                // The cursor position on the dial plane is measured from the plane's origin at the
                // part.
                Vector3 intersectPoint = Shared.GetRayPlaneIntersectionPoint(bsr, plane1);
                Vector3 pointPos = (intersectPoint - mpos.Translation);
                // The cursor angle on the dial plane is measured from its components along two
                // in-plane axes. Atan2 of the signed components covers the full circle, and the
                // +90 matches the dial texture's zero.
                double deg2 = Math.Atan2(Vector3.Dot(pointPos, mpos.Forward), Vector3.Dot(pointPos, mpos.Left));
                // Example: atan2 gives -120 degrees, plus 90 is -30, and the wrap below makes it
                // 330. Atan2 returns -180 to 180, so the sum lies between -90 and 270 before
                // wrapping.
                float degrees2 = MathHelper.ToDegrees((float)deg2) + 90; //add 90. This is just the way the circle is made.
                
                if (degrees2 < 0)
                {
                    degrees2 = degrees2 + 360;
                }
                else if (degrees2 >= 360)
                {
                    degrees2 = degrees2 - 360;
                }

                // Snaps to the nearest 15 degrees, rounding up past 7.5. Example: 37 gives
                // remainder 7 and stays 30; 53 gives remainder 8 and becomes 45 + 15 = 60.
                if (GameOptions.shipDesignerSnapRotation)
                {
                    var degreesLeft = degrees2 % 15;
                    var degreesnew = ((int)(degrees2 / 15)) * 15;

                    if (degreesLeft > 7.5f)
                    {
                        degreesnew = degreesnew + 15;
                    }
                    degrees2 = degreesnew;
                }

                // Rebuilds the rotation from the remainder, the kept twist, and a new turn of the
                // measured angle about the dial axis.
                selectedPart.extraRotation = xPartOriginal * (xPartUp * Quaternion.CreateFromAxisAngle(correctedMatrix.Up, MathHelper.ToRadians(degrees2)));
            }

            Vector3 translationOverall1 = origPos;
            Quaternion rotationOverall1 = origRot;
            rotationOverall1.Normalize();
            translationOverall1 = Vector3.Transform(translationOverall1, ModularShipPart.correctionQuat);
            rotationOverall1 = Quaternion.Concatenate(rotationOverall1, ModularShipPart.correctionQuat);

            Quaternion correction1 = ModularShipPart.correctionQuat;
            // The y dial axis is the correction turned 90 degrees about Left, the same turn the y
            // move arrow uses.
            correction1 = Quaternion.Concatenate(correction1, Quaternion.CreateFromAxisAngle(Vector3.Left, MathHelper.ToRadians(90)));
            Matrix correctedMatrix1 = Matrix.CreateFromQuaternion(correction1);
            Matrix partMatrix1 = Matrix.CreateFromQuaternion(rotationOverall1);

            Matrix finalY = Matrix.CreateScale(2) * //scale of model 
                             correctedMatrix1;
            finalY *= Matrix.CreateTranslation(new Vector3(0, 15, 0));
            finalY *= partMatrix1; //translate the arrow into position.
            finalY *= Matrix.CreateTranslation(translationOverall1);
            finalY *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);

            if (yDragOverDragging == false)
            {
                yDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f,
                    finalY,
                    Ship.ShipState.Alive, new Color(0.5f, 1.0f, 0.5f), null, ModularShipPart.MirrorAxis.None, 0);
            }

            Matrix matis1 = Matrix.CreateScale(1);
            matis1 *= partMatrix1;
            matis1 *= Matrix.CreateTranslation(translationOverall1);
            matis1 *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);
            yDragOverPositionModel = matis1.Translation;

            Vector3 from1 = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, -Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 to1 = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 direction1 = Vector3.Normalize(to1 - from1);
            BoundingSphere bs1 = new BoundingSphere(finalY.Translation, 4f);
            Ray bsr1 = new Ray(from1, direction1);
            float? val1 = bsr1.Intersects(bs1);

            this.yDragOverShipPart = selectedPart;
            this.yDragOverPosition = finalY.Translation;

            // Replaces the y quad made a few lines above with another new one.
            rotationCircleY = new Quad(40, 40, dialTexture, 0.5f);

            if (yDragOverDragging == true)
            {
                //y
                Quaternion yPartOriginal = Quaternion.Identity;
                Quaternion yPartUp = Quaternion.Identity;
                Vector3 yPartV3 = new Vector3(selectedPart.extraRotation.X, selectedPart.extraRotation.Y, selectedPart.extraRotation.Z);

                Vector3 projectionV3 = Shared.ProjectVectorOnAnotherVector(yPartV3, correctedMatrix1.Up);
                yPartUp = new Quaternion(projectionV3.X, projectionV3.Y, projectionV3.Z, selectedPart.extraRotation.W);
                yPartUp.Normalize();
                //continue
                Quaternion newRotW2 = new Quaternion(yPartUp.X, yPartUp.Y, yPartUp.Z, yPartUp.W);
                newRotW2.Conjugate();
                yPartOriginal = selectedPart.extraRotation * newRotW2;

                Matrix mpos = correctedMatrix1 * matis1;
                Matrix xrot = Matrix.CreateFromAxisAngle(correctedMatrix1.Up, MathHelper.ToRadians(-90f));
                Matrix res = correctedMatrix1 * xrot * matis1;

                circlePosY = res;
                //bounds calculations
                Microsoft.Xna.Framework.Plane plane1 = new Microsoft.Xna.Framework.Plane(mpos.Translation, mpos.Translation + mpos.Left, mpos.Translation + mpos.Forward);
                Vector3 intersectPoint = Shared.GetRayPlaneIntersectionPoint(bsr1, plane1);
                Vector3 pointPos = (intersectPoint - mpos.Translation);
                double deg2 = Math.Atan2(Vector3.Dot(pointPos, mpos.Forward), Vector3.Dot(pointPos, mpos.Left));
                float degrees2 = MathHelper.ToDegrees((float)deg2) + 90; //add 90. This is just the way the circle is made.

                if (degrees2 < 0)
                {
                    degrees2 = degrees2 + 360;
                }
                else if (degrees2 >= 360)
                {
                    degrees2 = degrees2 - 360;
                }

                if (GameOptions.shipDesignerSnapRotation)
                {
                    var degreesLeft = degrees2 % 15;
                    var degreesnew = ((int)(degrees2 / 15)) * 15;

                    if (degreesLeft > 7.5f)
                    {
                        degreesnew = degreesnew + 15;
                    }
                    degrees2 = degreesnew;
                }

                selectedPart.extraRotation = yPartOriginal * (yPartUp * Quaternion.CreateFromAxisAngle(correctedMatrix1.Up, MathHelper.ToRadians(degrees2)));
            }

            Vector3 translationOverall2 = origPos;
            Quaternion rotationOverall2 = origRot;
            rotationOverall2.Normalize();
            translationOverall2 = Vector3.Transform(translationOverall2, ModularShipPart.correctionQuat);
            rotationOverall2 = Quaternion.Concatenate(rotationOverall2, ModularShipPart.correctionQuat);

            Quaternion correction2 = ModularShipPart.correctionQuat;
            // The z dial axis combines a 90-degree turn about Right and one about Up, and its
            // arrow sits 15 units along negative Y before the part transform.
            correction2 = Quaternion.Concatenate(correction2, Quaternion.CreateFromAxisAngle(Vector3.Right, MathHelper.ToRadians(90)));
            correction2 = Quaternion.Concatenate(correction2, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(90)));
            Matrix correctedMatrix2 = Matrix.CreateFromQuaternion(correction2);
            Matrix partMatrix2 = Matrix.CreateFromQuaternion(rotationOverall2);

            Matrix finalZ = Matrix.CreateScale(2) * //scale of model 
                             correctedMatrix2;
            finalZ *= Matrix.CreateTranslation(new Vector3(0, -15, 0));
            finalZ *= partMatrix2; //translate the arrow into position.
            finalZ *= Matrix.CreateTranslation(translationOverall2);
            finalZ *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);

            if (zDragOverDragging == false)
            {
                zDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f,
                    finalZ,
                    Ship.ShipState.Alive, new Color(0.5f, 0.5f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
            }

            Matrix matis2 = Matrix.CreateScale(1);
            matis2 *= partMatrix2;
            matis2 *= Matrix.CreateTranslation(translationOverall2);
            matis2 *= Matrix.CreateTranslation(editingShip.hulls[highlightHullID].offsetPositionFromParent);
            zDragOverPositionModel = matis2.Translation;

            Vector3 from2 = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, -Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 to2 = Shared.cameraShipyard.Viewport.Unproject(new Vector3(MouseHandler.x, MouseHandler.y, Shared.cameraShipyard.Viewport.MaxDepth), Shared.cameraShipyard.projection, Shared.cameraShipyard.viewMatrix, Matrix.Identity);
            Vector3 direction2 = Vector3.Normalize(to2 - from2);
            BoundingSphere bs2 = new BoundingSphere(finalZ.Translation, 4f);
            Ray bsr2 = new Ray(from2, direction2);
            float? val2 = bsr2.Intersects(bs2);

            this.zDragOverShipPart = selectedPart;
            this.zDragOverPosition = finalZ.Translation;
            rotationCircleZ = new Quad(40, 40, dialTexture, 0.5f);

            if (zDragOverDragging == true)
            {
                //z
                Quaternion zPartOriginal = Quaternion.Identity;
                Quaternion zPartUp = Quaternion.Identity;
                Vector3 zPartV3 = new Vector3(selectedPart.extraRotation.X, selectedPart.extraRotation.Y, selectedPart.extraRotation.Z);

                Vector3 projectionV3 = Shared.ProjectVectorOnAnotherVector(zPartV3, correctedMatrix2.Up);
                zPartUp = new Quaternion(projectionV3.X, projectionV3.Y, projectionV3.Z, selectedPart.extraRotation.W);
                zPartUp.Normalize();
                //continue
                Quaternion newRotW2 = new Quaternion(zPartUp.X, zPartUp.Y, zPartUp.Z, zPartUp.W);
                newRotW2.Conjugate();
                zPartOriginal = selectedPart.extraRotation * newRotW2;

                Matrix mpos = correctedMatrix2 * matis2;
                Matrix xrot = Matrix.CreateFromAxisAngle(correctedMatrix2.Up, MathHelper.ToRadians(-90f));
                Matrix res = correctedMatrix2 * xrot * matis2;
                
                circlePosZ = res;
                //bounds calculations
                Microsoft.Xna.Framework.Plane plane1 = new Microsoft.Xna.Framework.Plane(mpos.Translation, mpos.Translation + mpos.Left, mpos.Translation + mpos.Forward);
                Vector3 intersectPoint = Shared.GetRayPlaneIntersectionPoint(bsr2, plane1);
                Vector3 pointPos = (intersectPoint - mpos.Translation);
                double deg2 = Math.Atan2(Vector3.Dot(pointPos, mpos.Forward), Vector3.Dot(pointPos, mpos.Left));
                float degrees2 = MathHelper.ToDegrees((float)deg2) + 90; //add 90. This is just the way the circle is made.

                if (degrees2 < 0)
                {
                    degrees2 = degrees2 + 360;
                }
                else if (degrees2 >= 360)
                {
                    degrees2 = degrees2 - 360;
                }

                if (GameOptions.shipDesignerSnapRotation)
                {
                    var degreesLeft = degrees2 % 15;
                    var degreesnew = ((int)(degrees2 / 15)) * 15;

                    if (degreesLeft > 7.5f)
                    {
                        degreesnew = degreesnew + 15;
                    }
                    degrees2 = degreesnew;
                }

                selectedPart.extraRotation = zPartOriginal * (zPartUp * Quaternion.CreateFromAxisAngle(correctedMatrix2.Up, MathHelper.ToRadians(degrees2)));
            }

            // Only the dial of the axis being dragged has a non-identity matrix, so at most one
            // dial is drawn at a time.
            if (circlePosX != Matrix.Identity)
            {
                rotationCircleX.Draw(circlePosX, Shared.cameraShipyard.viewMatrix,
                    Shared.cameraShipyard.projection, Vector3.One);
            }
            if (circlePosY != Matrix.Identity)
            {
                rotationCircleY.Draw(circlePosY, Shared.cameraShipyard.viewMatrix,
                    Shared.cameraShipyard.projection, Vector3.One);
            }
            if (circlePosZ != Matrix.Identity)
            {
                rotationCircleZ.Draw(circlePosZ, Shared.cameraShipyard.viewMatrix,
                    Shared.cameraShipyard.projection, Vector3.One);
            }

            GraphicsStates.SetState(GraphicsStates.State.DrawAdditive);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOffWriteOff);

            if (!xDragOverDragging)
                xDragArrow.DrawShipModel(Shared.cameraShipyard, 0.3f, finalX,
                    Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
            if (!yDragOverDragging)
                yDragArrow.DrawShipModel(Shared.cameraShipyard, 0.3f, finalY,
                    Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
            if (!zDragOverDragging)
                zDragArrow.DrawShipModel(Shared.cameraShipyard, 0.3f, finalZ,
                    Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);

            // Same x-before-y-before-z hover priority as the move gizmo.
            if (val.HasValue && val != null && !float.IsNaN(val.Value))
            {
                if (!xDragOverDragging)
                {
                    xDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f, finalX,
                        Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
                }
                xDragOver = true;
            }

            if (val1.HasValue && xDragOver == false && zDragOver == false && val1 != null && !float.IsNaN(val1.Value))
            {
                if (!yDragOverDragging)
                {
                    yDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f, finalY,
                        Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
                }
                yDragOver = true;
            }
            if (val2.HasValue && yDragOver == false && xDragOver == false && val2 != null && !float.IsNaN(val2.Value))
            {
                if (!zDragOverDragging)
                {
                    zDragArrow.DrawShipModel(Shared.cameraShipyard, 0.5f, finalZ,
                        Ship.ShipState.Alive, new Color(1.0f, 1.0f, 1.0f), null, ModularShipPart.MirrorAxis.None, 0);
                }
                zDragOver = true;
            }
        }

        /// <summary>
        /// Draws editingShip with the selected part highlighted. The lens-flare light is set to a
        /// fixed spot first.
        /// </summary>
        private void DrawShip()
        {
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
            Shared.lensFlarelightpos = new Vector3(-3f, 0.25f, 0);
            editingShip.Draw(Shared.cameraShipyard, highlightPartID, highlightHullID, Ship.ShipState.Alive, 1);
        }

        /// <summary>
        /// Same state setup as DrawShip, but draws the ship with the given shader, as the
        /// pick-target pass does.
        /// </summary>
        public void DrawShipWithShader(Effect effect)
        {
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);

            editingShip.DrawWithShader(Shared.cameraShipyard, effect, Quaternion.Identity, 
                Vector3.Zero, 1f, 1f, 1f);
        }

        /// <summary>
        /// With justStencillableParts true, draws only the windows' stencil parts and returns.
        /// Otherwise it also draws the ship info window, system resources, the simple-editor strip,
        /// the undo and exit buttons, design totals and requirement notes.
        /// </summary>
        private void DrawUI(bool justStencillableParts)
        {
            if (newHullWindow.activated || newHullWindow.animating)
                newHullWindow.Draw(Microsoft.Xna.Framework.Color.White,Microsoft.Xna.Framework.Color.White, justStencillableParts);

            if (partWindow.activated || partWindow.animating)
                partWindow.Draw(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, justStencillableParts);

            if (queueWindow.activated || queueWindow.animating)
                queueWindow.Draw(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, justStencillableParts);

            // The design window's transition is squared, so it eases in; for example 0.5 draws at
            // 0.25.
            if (designWindow.activated || designWindow.animating)
                designWindow.Draw(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, justStencillableParts,  designWindow.transition * designWindow.transition);

            if (justStencillableParts)
                return;

            if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
            {
                GalaxyScreen.instance.shipInfoWindow.Draw();
            }

            DrawResourceUsage();

            // Warning and note colours pulse with Shared.pulse, and fade with both the taskbar
            // alpha and the part window transition.
            Microsoft.Xna.Framework.Color colwarning = new Microsoft.Xna.Framework.Color(0.5f + Shared.pulse * 0.5f,0.25f,0.25f, screenAlpha * partWindow.transition);
            Microsoft.Xna.Framework.Color colcategory = new Microsoft.Xna.Framework.Color(0.5f + Shared.pulse * 0.5f,0.25f,0.5f + 0.5f*Shared.pulse, screenAlpha * partWindow.transition);

            Microsoft.Xna.Framework.Color col = new Microsoft.Xna.Framework.Color(1f,1f,1f,screenAlpha * partWindow.transition);
            Microsoft.Xna.Framework.Color col2 = col;

            // Base spacing unit, ten pixels scaled by uiScale. All button and icon offsets below
            // are multiples of it.
            int forYLocation = (int)(Shared.uiScale * (10) );
            
            if (partWindow.activated && editingShip != null)
            {
                #region Simple Ship Editor

                // The simple-editor strip lists the parts from both equipped lists, sorted by part
                // ID, five at a time from simpleEditorScrollOffset.
                if (!GameOptions.shipDesignerAdvancedEditorMode)
                {
                    var equipped = partWindow.equippedPartList[0];
                    var equipped2 = partWindow.equippedPartList[1];
                    List<ModularShipPart> equippedList = new List<ModularShipPart>();
                    equippedList.AddRange(equipped);
                    equippedList.AddRange(equipped2);

                    equippedList = equippedList.OrderBy(o => o.partID).ToList();

                    // Right scroll is greyed out at the last part, or at offset 249 so the five
                    // visible indices stay within the 256 buttons.
                    if (simpleEditorScrollOffset >= equippedList.Count - 1)
                    {
                        simpleEditorRightScroll.grayedOut = true;
                    }
                    else if (simpleEditorScrollOffset >= 249)
                    {
                        simpleEditorRightScroll.grayedOut = true;
                    }
                    else
                    {
                        simpleEditorRightScroll.grayedOut = false;
                    }

                    if (simpleEditorScrollOffset <= 0)
                    {
                        simpleEditorLeftScroll.grayedOut = true;
                    }
                    else
                    {
                        simpleEditorLeftScroll.grayedOut = false;
                    }

                    int gridx = simpleEditorLeftScroll.bounds.Width * 2;
                    int gridy = GameOptions.screenHeight - simpleEditorLeftScroll.bounds.Height * 3;

                    //Draw Left
                    simpleEditorLeftScroll.Move(gridx, gridy - simpleEditorLeftScroll.bounds.Height / 2 + simpleEditorButtons[0].bounds.Height / 2);
                    simpleEditorLeftScroll.Draw(col, col);
                    gridx += simpleEditorLeftScroll.bounds.Width + forYLocation * 3;

                    // Every button is moved off-screen and every delete tag is cleared, so only
                    // the five laid-out buttons can be clicked and only those showing a part carry
                    // one.
                    for (int i = 0; i < simpleEditorButtons.Count; i++)
                    {
                        simpleEditorButtons[i].Move(-10000, -10000);
                        simpleEditorButtonsDelete[i].Move(-10000, -10000);
                        simpleEditorButtonsDelete[i].tag = null;
                    }
                    // Empty slots still draw, greyed out, to show where the next part would go.
                    for (int i = simpleEditorScrollOffset; i < simpleEditorScrollOffset + 5; i++)
                    {
                        if (equippedList.Count <= i)
                        {
                            simpleEditorButtons[i].grayedOut = true;
                        }
                        else
                        {
                            simpleEditorButtons[i].grayedOut = false;
                        }
                        simpleEditorButtons[i].Move(gridx, gridy);
                        simpleEditorButtons[i].Draw(col, col);

                        if (equippedList.Count > i) //draw this part.
                        {
                            ModularShipPart part = equippedList[i];

                            //name, centred
                            Shared.DrawTextInBox(10, true, part.name ?? "", new Microsoft.Xna.Framework.Rectangle(simpleEditorButtons[i].bounds.X + forYLocation, (simpleEditorButtons[i].bounds.Center.Y - forYLocation), (simpleEditorButtons[i].bounds.Width - forYLocation * 2), (simpleEditorButtons[i].bounds.Height / 2 - forYLocation * 2)), col, Shared.CentreAxis.bothAxes, true);

                            //power, upper right quarter
                            powerIcon.bounds = new Rectangle(simpleEditorButtons[i].bounds.Center.X + forYLocation, simpleEditorButtons[i].bounds.Top + forYLocation, forYLocation * 2 + forYLocation / 2, forYLocation * 2 + forYLocation / 2);
                            powerIcon.Draw(col, col);
                            int powerUsage = part.PowerUsage(Level.races[Level.myRace]);
                            // Negative usage means the part produces power and is shown with a
                            // plus sign: -5 shows "+5" and 3 shows "-3".
                            if (powerUsage < 0)
                            {
                                Shared.DrawTextInBox(10, true, "+" + System.Math.Abs(powerUsage), new Microsoft.Xna.Framework.Rectangle(powerIcon.bounds.Right, powerIcon.bounds.Top, forYLocation * 6, powerIcon.bounds.Height), col, Shared.CentreAxis.yAxis, true);
                            }
                            else
                            {
                                Shared.DrawTextInBox(10, true, "-" + powerUsage, new Microsoft.Xna.Framework.Rectangle(powerIcon.bounds.Right, powerIcon.bounds.Top, forYLocation * 6, powerIcon.bounds.Height), col, Shared.CentreAxis.yAxis, true);
                            }

                            //metal, lower left quarter
                            metalIcon.bounds = new Rectangle(simpleEditorButtons[i].bounds.X + forYLocation + forYLocation/2, simpleEditorButtons[i].bounds.Bottom - forYLocation * 3 - forYLocation / 2, forYLocation * 2 + forYLocation / 2, forYLocation * 2 + forYLocation / 2);
                            metalIcon.Draw(col, col);
                            int metalUsage = part.MetalCost(Level.races[Level.myRace]);
                            Shared.DrawTextInBox(10, true, "" + metalUsage, new Microsoft.Xna.Framework.Rectangle(metalIcon.bounds.Right, metalIcon.bounds.Top, forYLocation * 6, metalIcon.bounds.Height), col, Shared.CentreAxis.yAxis, true);

                            //money, lower right quarter
                            moneyIcon.bounds = new Rectangle(simpleEditorButtons[i].bounds.Center.X + forYLocation, simpleEditorButtons[i].bounds.Bottom - forYLocation * 3 - forYLocation / 2, forYLocation * 2 + forYLocation / 2, forYLocation * 2 + forYLocation / 2);
                            moneyIcon.Draw(col, col);
                            int moneyUsage = part.MoneyCost(Level.races[Level.myRace]);
                            Shared.DrawTextInBox(10, true, "" + moneyUsage, new Microsoft.Xna.Framework.Rectangle(moneyIcon.bounds.Right, moneyIcon.bounds.Top, forYLocation * 6, moneyIcon.bounds.Height), col, Shared.CentreAxis.yAxis, true);

                            //Delete
                            simpleEditorButtonsDelete[i].Move(gridx + forYLocation / 4, gridy + forYLocation / 4);
                            simpleEditorButtonsDelete[i].Draw(col, col);

                            // HandleInput_Edit reads this tag on the next frame to know which part
                            // a delete click removes.
                            simpleEditorButtonsDelete[i].tag = part;
                        }
                        else
                        {
                            // An empty slot under the cursor shows which held part a click there
                            // would add.
                            if (simpleEditorButtons[i].Contains(MouseHandler.x, MouseHandler.y))
                            {
                                if (pickedUpPart != null && placingPart)
                                {
                                    Shared.DrawTextInBox(10, true, "Add " + pickedUpPart.name + " to ship", new Microsoft.Xna.Framework.Rectangle(simpleEditorButtons[i].bounds.X + forYLocation, (simpleEditorButtons[i].bounds.Center.Y - forYLocation), (simpleEditorButtons[i].bounds.Width - forYLocation * 2), (simpleEditorButtons[i].bounds.Height / 2 - forYLocation * 2)), col, Shared.CentreAxis.bothAxes, true);
                                }
                            }
                        }

                        gridx += simpleEditorButtons[i].bounds.Width + forYLocation * 3;
                    }
                    simpleEditorRightScroll.Move(gridx, gridy - simpleEditorRightScroll.bounds.Height / 2 + simpleEditorButtons[0].bounds.Height / 2);
                    simpleEditorRightScroll.Draw(col, col);
                }

                // Undo is greyed out only when the history is empty.
                undoButton.grayedOut = false;
                if (changeHistory.Count == 0)
                {
                    undoButton.grayedOut = true;
                }
                // Size is set from 75% of the button's full size; Move then puts it just right of
                // the exit-editor button. The exit-editor button then copies the undo button's
                // size.
                undoButton.bounds = new Rectangle((int)(GameOptions.screenWidth - undoButton.finalBounds.Width * 0.75f - forYLocation * 4), (int)(instance.partWindow.bounds.Bottom - undoButton.finalBounds.Height * 0.75f - forYLocation * 3),
                        (int)(undoButton.finalBounds.Width * 0.75f),
                        (int)(undoButton.finalBounds.Height * 0.75f));

                undoButton.Move(closeEditorButton.bounds.Right + forYLocation * 2, closeEditorButton.bounds.Y);
                undoButton.Draw(Color.White,Color.White);
                Shared.DrawText(12, true, "Undo", new Vector2(undoButton.bounds.Center.X, undoButton.bounds.Center.Y), Color.White, Shared.CentreAxis.bothAxes, true);

                closeEditorButton.Move(partWindow.bounds.X + closeEditorButton.bounds.Width / 2, GameOptions.screenHeight - closeEditorButton.bounds.Height - closeEditorButton.bounds.Height / 4);
                closeEditorButton.bounds = new Rectangle(closeEditorButton.bounds.X, closeEditorButton.bounds.Y, undoButton.bounds.Width,undoButton.bounds.Height);
                closeEditorButton.Draw(0);

                // Shows the design's name when one is selected and named; otherwise a pulsing
                // not-saved warning.
                if (designWindow.SelectedShip >= 0 && editingShip.shipName != null && editingShip.shipName.Length > 0)
                {
                    Shared.DrawText(16, true, "Ship Design: " + editingShip.shipName, new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * 130)), col);
                }
                else
                {
                    Shared.DrawText(16, true, "Ship Design Not Saved", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * 130)), colwarning);
                }
                #endregion

                // Metal cost is hidden for a design named "orbital cannon", compared without
                // regard to case.
                if (editingShip.shipName == null || editingShip.shipName.ToLowerInvariant() != "orbital cannon")
                {
                    metalIconBig.bounds = new Rectangle((int)(Shared.uiScale * 80), (int)(Shared.uiScale * 190), (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
                    metalIconBig.Draw(col, col);
                    Shared.DrawText(16, true, "Metal Cost: ", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * 190)), col);
                    Shared.DrawText(16, true, "-", new Vector2((int)(Shared.uiScale * 450), (int)(Shared.uiScale * 190)), col);
                    Shared.DrawText(16, true, "" + editingShip.metalCost + " TONS", new Vector2((int)(Shared.uiScale * 510), (int)(Shared.uiScale * 190)), col);
                }

                moneyIconBig.bounds = new Rectangle((int)(Shared.uiScale * 80), (int)(Shared.uiScale * 230), (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
                moneyIconBig.Draw(col, col);
                Shared.DrawText(16, true, "Money Cost:", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * 230)), col);
                Shared.DrawText(16, true, "-", new Vector2((int)(Shared.uiScale * 450), (int)(Shared.uiScale * 230)), col);
                Shared.DrawText(16, true, "" + editingShip.moneyCost + " BC", new Vector2((int)(Shared.uiScale * 510), (int)(Shared.uiScale * 230)), col);

                powerIconBig.bounds = new Rectangle((int)(Shared.uiScale * 80), (int)(Shared.uiScale * 270), (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
                powerIconBig.Draw(col, col);
                Shared.DrawText(16, true, "Power Usage:", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * 270)), col);
                Shared.DrawText(16, true, "-", new Vector2((int)(Shared.uiScale * 450), (int)(Shared.uiScale * 270)), col);
                // Power usage above the ship's maximum turns red.
                if (editingShip.powerUsage > editingShip.powerUsageMax)
                {
                    col2 = colwarning;
                }
                Shared.DrawText(16, true, editingShip.powerUsage + " / " + editingShip.powerUsageMax + " MW", new Vector2((int)(Shared.uiScale * 510), (int)(Shared.uiScale * 270)), col2);

                // Requirement and note lines stack downward, 22 units apart, starting at 320.
                int forYLocation2 = 320;
                // Class names are shown only when the race has not unlocked this class; Structure
                // and Missile get their own messages, and Titan is shown as Dreadnought.
                if (!Level.races[Level.myRace].unlockedShips.Contains(editingShip.shipClass))
                {
                    string className = "Frigate";
                    if (editingShip.shipClass == Ship.ShipClass.Battleship)
                        className = "Battleship";
                    if (editingShip.shipClass == Ship.ShipClass.Cruiser)
                        className = "Cruiser";
                    if (editingShip.shipClass == Ship.ShipClass.DoomStar)
                        className = "DoomStar";
                    if (editingShip.shipClass == Ship.ShipClass.Frigate)
                        className = "Frigate";
                    if (editingShip.shipClass == Ship.ShipClass.Titan)
                        className = "Dreadnought";
                    if (editingShip.shipClass == Ship.ShipClass.Structure)
                    {
                        Shared.DrawText(12, true, "(Note: You will need the Starbase technology to build this starbase)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colcategory);
                        forYLocation2 += 22;
                    }
                    else if (editingShip.shipClass == Ship.ShipClass.Missile)
                    {
                        Shared.DrawText(12, true, "(Note: You will need the Warp Capable Missiles technology to build this missile)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colcategory);
                        forYLocation2 += 22;
                    }
                    else
                    {
                        Shared.DrawText(12, true, "(Note: You will need the " + className + " Hull technology to build this ship)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colcategory);
                        forYLocation2 += 22;
                    }
                }
                if (editingShip.numEngines < editingShip.numEnginesRequired)
                {
                    Shared.DrawText(12, true, "(Ship requires at least " + editingShip.numEnginesRequired + " Engine)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colwarning);
                    forYLocation2 += 22;
                }
                if (editingShip.numCrewQuarters < editingShip.numCrewQuartersRequired)
                {
                    Shared.DrawText(12, true, "(Ship requires at least " + editingShip.numCrewQuartersRequired + " Crew Quarters)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colwarning);
                    forYLocation2 += 22;
                }

                if (shieldCompatibilityWarning != null && shieldCompatibilityWarning.Length > 0)
                {
                    Shared.DrawText(12, true, "(" + shieldCompatibilityWarning + " is not compatible with Shield Emitters)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colwarning);
                    forYLocation2 += 22;
                }

                if (editingShip.shipClass == Ship.ShipClass.Missile)
                {
                    Shared.DrawText(12, true, "(Note: Warp-capable missiles deliver single-use bombs to enemy planets)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colcategory);
                    forYLocation2 += 22;
                }

                if (editingShip.shipClass == Ship.ShipClass.Probe)
                {
                    Shared.DrawText(12, true, "(Note: Probes can only be used with certain ship modules)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colcategory);
                    forYLocation2 += 22;
                }

                // The singular wording is used for exactly one starbase, the plural for more than
                // one, and nothing is shown for zero.
                if (editingShip.shipClass == Ship.ShipClass.Structure)
                {
                    if (planetsUsingThisDesign == 1)
                    {
                        Shared.DrawText(12, true, "(Note: " + planetsUsingThisDesign + " starbase using this design will be automatically updated when you update this design)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colcategory);
                        forYLocation2 += 22;
                    }
                    else if (planetsUsingThisDesign > 0)
                    {
                        Shared.DrawText(12, true, "(Note: " + planetsUsingThisDesign + " starbases using this design will be automatically updated when you update this design)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), colcategory);
                        forYLocation2 += 22;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Totals stored and per-turn metal over the owner's starbase planets in this system. While
        /// the queue window is open it shows those totals, the build rate, and why the build queue
        /// would pause.
        /// </summary>
        private void DrawResourceUsage()
        {
            int metalstored = 0;
            int metalnet = 0;
            for (int i = 0; i < star.planets.Count; i++)
            {
                var p = star.planets[i];
                if (p.exists && p.owner == shipyard.owner)
                {
                    if (p.hasStarbase)
                    {
                        metalstored += p.metalStored;
                        metalnet += p.CalculateNetMetal();
                    }
                }
            }

            if (queueWindow.activated)
            {
                Microsoft.Xna.Framework.Color col = new Microsoft.Xna.Framework.Color(1f,1f,1f,screenAlpha * queueWindow.transition);
                Microsoft.Xna.Framework.Color col2 = new Microsoft.Xna.Framework.Color(1f, 0.25f, 0.25f, screenAlpha * queueWindow.transition);
                bool blueprintUpgrading = false;
                int totalSpentByBlueprints = 0;
                // Adds up what the owner's colonies in this system are spending on blueprint
                // upgrades.
                for (int j = 0; j < star.planets.Count; j++)
                {
                    if (star.planets[j].owner != this.shipyard.owner)
                        continue;

                    for (int k = 0; k < star.planets[j].colonies.Count; k++)
                    {
                        Colony colony = star.planets[j].colonies[k];
                        if (colony.upgradingToBlueprint != null)
                        {
                            blueprintUpgrading = true;
                            totalSpentByBlueprints += colony.upgradingToBlueprintCost;
                        }
                    }
                }

                // Blueprint spending can take at most the net income. Example: stored 0, net 10
                // and blueprints 15 give required 10 and 0 left for building, so the queue shows
                // as paused.
                int metalRequiredByBlueprints = Math.Min(totalSpentByBlueprints, metalnet);
                bool buildQueuePausedBlueprints = false;

                int metalForBuilding = metalnet + metalstored - metalRequiredByBlueprints;
                buildQueuePausedBlueprints = (metalForBuilding <= 0);

                Shared.DrawText(16, true, "SYSTEM NAME: " + star.name, new Vector2((int)(Shared.uiScale * 25), (int)(Shared.uiScale * 100)), col);

                metalIconBig.bounds = new Rectangle((int)(Shared.uiScale * 45), (int)(Shared.uiScale * 190), (int)(Shared.uiScale * 64), (int)(Shared.uiScale * 64));
                metalIconBig.Draw(col, col);

                Shared.DrawText(16, true, "TOTAL METALS", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * 190)), col);
                Shared.DrawText(16, true, "-", new Vector2((int)(Shared.uiScale * 450), (int)(Shared.uiScale * 190)), col);
                Shared.DrawText(16, true, "" + metalstored + " TONS", new Vector2((int)(Shared.uiScale * 510), (int)(Shared.uiScale * 190)), col);

                Shared.DrawText(16, true, "METAL PER TURN", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * 230)), col);
                Shared.DrawText(16, true, "-", new Vector2((int)(Shared.uiScale * 450), (int)(Shared.uiScale * 230)), col);
                Shared.DrawText(16, true, "" + metalnet + " TONS", new Vector2((int)(Shared.uiScale * 510), (int)(Shared.uiScale * 230)), col);

                Shared.DrawText(16, true, "BUILD CAPACITY:", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * 270)), col);
                Shared.DrawText(16, true, "-", new Vector2((int)(Shared.uiScale * 450), (int)(Shared.uiScale * 270)), col);
                Shared.DrawText(16, true, "" + shipyard.buildRate + " TONS / TURN", new Vector2((int)(Shared.uiScale * 510), (int)(Shared.uiScale * 270)), col);

                #region Draw warnings
                // With a non-empty queue, the first item's command point cost is compared to what
                // is available; with an empty queue, only a negative balance counts as paused.
                bool buildQueuePausedCommandPoints = false;
                int availableCmnd = Level.races[Level.myRace].commandPoints - Level.races[Level.myRace].commandPointsUsed;

                if (instance.shipyard.buildQueue.Count > 0)
                {
                    if (availableCmnd < instance.shipyard.buildQueue[0].commandPoints)
                        buildQueuePausedCommandPoints = true;
                }
                else if (availableCmnd < 0)
                    buildQueuePausedCommandPoints = true;

                int forYLocation2 = 320;

                if (buildQueuePausedCommandPoints)
                {
                    Shared.DrawText(14, true, "BUILD QUEUE PAUSED (NOT ENOUGH COMMAND POINTS)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), col2);
                    forYLocation2 += 20;
                }

                // A system with no stored and no incoming metal shows that message instead of the
                // blueprint one.
                if (metalstored <= 0 && metalnet <= 0)
                {
                    Shared.DrawText(14, true, "BUILD QUEUE PAUSED (NO METAL SUPPLY)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), col2);
                }
                else if (buildQueuePausedBlueprints)
                {
                    Shared.DrawText(14, true, "BUILD QUEUE PAUSED (UPGRADING COLONY BLUEPRINTS)", new Vector2((int)(Shared.uiScale * 164), (int)(Shared.uiScale * forYLocation2)), col2);
                }
                #endregion
            }
        }

        /// <summary>
        /// Selects a part or, with partID -1, clears the selection. The transform panel and
        /// highlight IDs are updated, and the active tool and its buttons are switched off, so a
        /// new selection always starts with no tool.
        /// </summary>
        public void SetActivePart(int hullID, int partID)
        {
            if (partID == -1)
            {
                transformPanel.SetActivePart(0, null);
            }
            else
            {
                transformPanel.SetActivePart(hullID, editingShip.FindPartByID(hullID, partID));
            }

            highlightPartID = partID;
            highlightHullID = hullID;

            instance.toolActivated = ShipYardScreen.ShipYardTool.None;

            transformPanel.moveToolButton.activated = false;
            transformPanel.scaleToolButton.activated = false;
            transformPanel.rotateToolButton.activated = false;
        }

        #region Updating

        /// <summary>
        /// Records the new mode and runs its switch method. Going to MainMenu also clears the
        /// design window's selection first.
        /// </summary>
        public void SwitchMode(ShipYardScreen.ShipYardScreenMode mode, bool instant)
        {
            this.mode = mode;

            if (mode == ShipYardScreenMode.MainMenu)
            {
                designWindow.SelectedShip = -1;
            }
            switch (mode)
            {
                case ShipYardScreenMode.DisplayGalaxy:
                    SwitchToDisplayGalaxyMode(instant);
                    break;
                case ShipYardScreenMode.DisplayShip:
                    SwitchToShipDisplayMode(instant);
                    break;
                case ShipYardScreenMode.EditShip:
                    SwitchToEditMode(instant);
                    break;
                case ShipYardScreenMode.MainMenu:
                    SwitchToMenuMode(instant);
                    break;
            }
        }

        /// <summary>
        /// Enters edit mode on a clone of the selected design, or of the first design when none is
        /// selected; in that case the new-hull window is set to that design's class. The part
        /// window opens for an existing design and the new-hull window for a new one, either
        /// instantly or animated.
        /// </summary>
        private void SwitchToEditMode(bool switchInstantly)
        {
            mode = ShipYardScreenMode.EditShip;

            instance.isPartRenderTargetDirty = true;

            if (designWindow.SelectedShip >= 0)
            {
                editingShip = designWindow.Ships[designWindow.SelectedShip].GetDesign().Clone(Level.myRace);
            }
            else
            {
                editingShip = designWindow.Ships[0].GetDesign().Clone(Level.myRace);
                newHullWindow.SelectHullSize(designWindow.Ships[0].shipClass, false);
            }
            highlightHullID = -1;
            highlightPartID = -1;

            // Instant switching snaps the queue and design windows shut and the part window's
            // transition to zero instead of animating them closed.
            if (switchInstantly)
            {
                queueWindow.activated = false;
                queueWindow.animating = false;
                queueWindow.transition = 0f;
                queueWindow.closing = false;

                designWindow.activated = false;
                designWindow.animating = false;
                designWindow.transition = 0f;
                designWindow.closing = false;

                partWindow.transition = 0f;
                partWindow.partListAlpha = 1f;

                if (designWindow.SelectedShip >= 0)
                {
                    partWindow.Activate(Race.raceModels[Level.races[instance.shipyard.owner].name].shipParts, instance.editingShip.shipClass);
                }
                else
                {
                    newHullWindow.Activate();
                }
            }
            else
            {
                designWindow.Close(GameOptions.timerWindowAnimationFrames);
                queueWindow.Close(GameOptions.timerWindowAnimationFrames);

                if (designWindow.SelectedShip >= 0)
                {
                    partWindow.Activate(Race.raceModels[Level.races[instance.shipyard.owner].name].shipParts, instance.editingShip.shipClass);
                }
                else
                {
                    newHullWindow.Activate();
                }
            }

            // A freshly opened design has no unsaved changes, and the simple strip scrolls back to
            // the start.
            changesMade = false;
            simpleEditorScrollOffset = 0;
            editingShip.UpdateStats(Level.myRace);
            ResetHexGridColours();
            RecolourThreatenedSquares();

            RecolourShipHexes();

            partWindow.UpdateEquippedParts();

            // For starbases, counts the player's starbases built from this design; a design marked
            // not editable shows zero.
            if (editingShip.hulls[0].shipClass == Ship.ShipClass.Structure) {
                planetsUsingThisDesign = WorkOutHowManyPlanetsUsingThisDesign(editingShip);
                if (!editingShip.editable)
                {
                    planetsUsingThisDesign = 0;
                }
            }
        }

        /// <summary>
        /// Counts the player's shipyard-type infrastructure across the galaxy whose
        /// shipInFleetCombat list contains the design's name. Matching is by name only, and each
        /// matching infrastructure counts once.
        /// </summary>
        public static int WorkOutHowManyPlanetsUsingThisDesign(ModularShip shipDesignToCheck)
        {
            int count = 0;
            foreach (Star s in Level.galaxy.stars)
            {
                foreach (Planet p in s.planets)
                {
                    if (p == null)
                        continue;
                    if (p.exists == false)
                        continue;
                    if (p.owner != Level.myRace)
                        continue;

                    foreach (Infrastructure i in p.infrastructure)
                    {
                        if (i.building.orbitalType == Building.OrbitalType.Shipyard)
                            if (i.building.shipInFleetCombat.Contains(shipDesignToCheck.shipName))
                                count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Finds the same infrastructure as WorkOutHowManyPlanetsUsingThisDesign and rewrites it to
        /// the new design. It sets the first fleet-combat entry, the names, descriptions and money
        /// and metal costs on both the infrastructure and its building, and returns how many were
        /// changed.
        /// </summary>
        public static int ReplaceStarbase(ModularShip shipDesignToCheck, ModularShip shipDesignToUse, string description)
        {
            int count = 0;
            foreach (Star s in Level.galaxy.stars)
            {
                foreach (Planet p in s.planets)
                {
                    if (p == null)
                        continue;
                    if (p.exists == false)
                        continue;
                    if (p.owner != Level.myRace)
                        continue;

                    foreach (Infrastructure i in p.infrastructure)
                    {
                        if (i.building.orbitalType == Building.OrbitalType.Shipyard)
                            if (i.building.shipInFleetCombat.Contains(shipDesignToCheck.shipName))
                            {
                                // Always overwrites entry 0 of shipInFleetCombat, wherever in the
                                // list the old name was found.
                                i.building.shipInFleetCombat[0] = shipDesignToUse.shipName;
                                i.building.name = shipDesignToUse.shipName;
                                i.building.description = description;
                                i.name = i.building.name;
                                i.building.basedescription = i.building.description;
                                i.costMoney = shipDesignToUse.moneyCost;
                                i.costMetal = shipDesignToUse.metalCost;
                                i.building.buildCostInMetal = i.costMetal;
                                i.building.buildCostInMoney = i.costMoney;
                                count++;
                            }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Shows the selected design without cloning it, then rebuilds stats, grid colours and the
        /// equipped list. Does nothing when the screen is inactive or no design is selected.
        /// </summary>
        private void SwitchToShipDisplayMode(bool instant)
        {
            if (instance != null && instance.IsActive == true && designWindow.SelectedShip >= 0)
            {
                editingShip = designWindow.Ships[designWindow.SelectedShip].GetDesign();
                editingShip.UpdateStats(Level.myRace);
                ResetHexGridColours();
                RecolourThreatenedSquares();

                RecolourShipHexes();

                partWindow.UpdateEquippedParts();
            }
        }

        private void SwitchToDisplayGalaxyMode(bool instant)
        {
        }

        /// <summary>
        /// Animates the edit windows closed and reopens the design and queue windows.
        /// </summary>
        private void SwitchToMenuMode(bool instant)
        {
            newHullWindow.Close(GameOptions.timerWindowAnimationFrames);
            partWindow.Close(GameOptions.timerWindowAnimationFrames);
            designWindow.Activate();
            queueWindow.Activate();
        }
        #endregion

        /// <summary>
        /// Leaves the editor. A shipyard with a build rate animates back to the menu; one with zero
        /// build rate switches at once and closes the whole screen. Either way the galaxy button,
        /// menus and taskbar are re-enabled.
        /// </summary>
        public void ClosePartWindow()
        {
            if (shipyard.buildRate > 0)
            {
                SwitchMode(ShipYardScreenMode.MainMenu, false);
            }
            else
            {
                SwitchMode(ShipYardScreenMode.MainMenu, true);
                instance.ExitScreen();
            }

            MainUI.galaxyButton.grayedOut = false;
            MainUI.menusDisabled = false;
            MainUI.taskbarDisabled = false;
        }

        /// <summary>
        /// Gizmo tool for the selected part. None hides the gizmo and turns off the drag handling
        /// in HandleInput_Edit.
        /// </summary>
        public enum ShipYardTool
        {
            None = 0,
            Move = 1,
            Scale = 2,
            Rotate = 3
        }

        /// <summary>
        /// Screen mode. EditShip locks the main UI and routes input to HandleInput_Edit; every
        /// other mode uses HandleInput_Menu.
        /// </summary>
        public enum ShipYardScreenMode
        {
            DisplayShip = 0,
            DisplayGalaxy = 1,
            EditShip = 2,
            MainMenu = 3
        }

        /// <summary>
        /// Read by HandleInput and DrawUnderUI each frame to choose input handling and what to
        /// draw; SwitchMode changes it.
        /// </summary>
        public ShipYardScreenMode mode = ShipYardScreenMode.MainMenu;

        float animationBetweenModesPercentage = 0;

        /// <summary>
        /// Set whenever the camera or ship changes. HandleInput_Edit redraws the three pick targets
        /// and clears it before reading pixels.
        /// </summary>
        public bool isPartRenderTargetDirty = false;
        /// <summary>
        /// Delete and part buttons of the simple editor, 256 of each, laid out by DrawUI and tested
        /// by HandleInput_Edit.
        /// </summary>
        private List<ColouredUIElement> simpleEditorButtonsDelete;
        private List<ColouredUIElement> simpleEditorButtons;
        private ColouredUIElement simpleEditorLeftScroll;
        private ColouredUIElement simpleEditorRightScroll;
        /// <summary>
        /// Index of the first of the five simple-editor slots shown. It never goes below 0, and
        /// DrawUI greys out further right scrolling at the last part or at 249.
        /// </summary>
        private int simpleEditorScrollOffset = 0;
    }
}
