/*
 * A reusable modal popup for the game's UI. Callers clear it with Reset, fill it through the Add
 * methods (title, body text, images, a typing area, up to two buttons, or one of the ready-made
 * layouts for events, leaders, captains, saves and combat), call Open, and then drive it each
 * frame with HandleInput and Draw. HandleInput first runs Update, which steps the open and close
 * animations through the frameDelayBeforeKeyboardInput and framesBeforeClose counters and switches
 * isActive, and then reads mouse and keyboard while the popup is active. A button press records a
 * DialogResult and calls ExecuteButton, which acts on the button's tag according to popupType; the
 * next Update then closes the popup because result is no longer NONE. AddText lays body text out
 * around the images already added, and AddImage reflows existing text, so the order of these calls
 * shapes the layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Predestination
{

  /// <summary>
  /// One instance is reused for many popups: content is cleared by Reset and rebuilt by the Add
  /// methods, so anything an Add method leaves unset keeps its value from the previous popup. The
  /// clickableImages and unclickableImages lists are null until Reset has run, so Reset must come
  /// before any Add method that fills them (AddDisaster, the captain and leader layouts, the
  /// deposit branch of AddOpenPlanet).
  /// </summary>
  public class DialogPopup
  {
    // the popup background
    public ColouredUIElement background;
    // the cancel and confirm buttons
    ColouredUIElement cancelButton, confirmButton;
    // the list of images
    List<ColouredUIElement> images;
    // the list of images with mouseover actions
    List<ColouredUIElement> clickableImages;
    // list of unclickable images
    List<ColouredUIElement> unclickableImages;
    /// <summary>
    /// A single tooltip window, built once in the constructor and refilled by AddPlanetTooltip
    /// through Switch. Draw paints it at planetTooltipLocation only while planetTooltipOpen is
    /// true, and Reset clears that flag.
    /// </summary>
    private TooltipWindow planetTooltip;
    private bool planetTooltipOpen;
    private Vector2 planetTooltipLocation;

    // the title
    string titleString;
    /// <summary>
    /// Title font settings and box, all written together by AddTitle; Draw skips the title while
    /// titleString is null or empty.
    /// </summary>
    bool titleFontBold;
    float titleFontSize;
    Rectangle titleTextBoundingBox;
    // the text to display
    string notificationString, notificationString2;
    /// <summary>
    /// Box for the first part of the body text. When images exist, AddText shrinks this box to the
    /// area beside them and puts the words that do not fit into notificationString2, which is drawn
    /// in notificationTextBoundingBox2 below the images.
    /// </summary>
    Rectangle notificationTextBoundingBox;
    Rectangle notificationTextBoundingBox2;
    /// <summary>
    /// Holds the ystart (after AddText's upward shift) and yend that AddText last used, so that
    /// AddImage can call AddText again with the same vertical band once a new image changes the
    /// layout.
    /// </summary>
    Vector2 textPosK;

    //font size
    bool fontBold;
    /// <summary>
    /// Body font settings, written by AddText and reused when AddImage reflows the text; the
    /// non-centred typing area also uses them.
    /// </summary>
    float fontSize;

    // is this box for an input string?
    bool userInput;
    // stores the inputted string
    public string userInputString;
    // the bounding box for input text
    Rectangle userInputTextBoundingBox;

    // whether the dialog should disable game clicks
    bool disableClicking;
    // whether the dialog should disable map movement
    bool disableMapMovement;
    // whether the dialog should pause the game while open
    bool pauseGame;

    //states
    bool isOpening;
    /// <summary>
    /// Set by Update once the popup is fully open, and cleared when it finishes closing;
    /// HandleInput appends typed characters only while this is true.
    /// </summary>
    bool isUserTyping;
    /// <summary>
    /// Controls whether Draw paints anything at all. Open sets it at once, so the background is
    /// drawn during the opening animation, and Update clears it only after the close countdown
    /// reaches zero.
    /// </summary>
    bool shouldDraw;
    /// <summary>
    /// True only between the end of the opening animation and the call to Close. HandleInput
    /// ignores input while it is false, and Draw shows only the background while it is false.
    /// </summary>
    public bool isActive;
    /// <summary>
    /// Copy of background.animating taken at the start of each Update, and also set directly by
    /// Close, so callers can tell whether an open or close animation is running.
    /// </summary>
    public bool animating;

    // used to halt input until one frame after the Dialog has opened
    int frameDelayBeforeKeyboardInput;

    // the result of user input
    int framesBeforeClose;
    /// <summary>
    /// The choice made this session: CONFIRM or CANCEL once a button or key is used, otherwise
    /// NONE. Update closes the popup on the first frame it finds a value other than NONE, and Close
    /// sets it back to NONE.
    /// </summary>
    DialogResult result;

    //for doing stuff when closed if needed
    public MainUI.PopupInfo.PopupType popupType;
    /// <summary>
    /// Event context that the Add methods store and ExecuteButton reads when a button is pressed.
    /// Each field is read only by the branch for its own popupType, and Reset does not clear any of
    /// them.
    /// </summary>
    public Planet eventPlanet;
    public Star eventStar;
    public ShipCaptain shipCaptain;
    public Ship deassignCaptainShip, assignCaptainShip;
    public PlanetLeader planetLeader;
    public Planet deassignLeaderPlanet, assignLeaderPlanet;
    /// <summary>
    /// Read by the hire branches of ExecuteButton: when true, the hire cost is not taken from the
    /// player's money. It is a public field that the hire layouts do not set, so the caller sets
    /// it; the same-named parameter of those layouts only changes the button labels.
    /// </summary>
    public bool commanderFree;
    public List<Ship> planetAttackDefenseFleet, planetAttackAttackFleet;
    public Planet planetAttacked;

    /// <summary>
    /// Rift investigation context stored by AddRiftInvestigation; the RiftInvestigate branch of
    /// ExecuteButton takes no action on it.
    /// </summary>
    public List<Ship> riftAttackDefenseFleet, riftAttackAttackFleet;
    public TemporalRift riftAttacked;
    public Star starOpen;
    public Planet planetOpen;
    /// <summary>
    /// Zoom targets handed to PlanetScreen when an OpenPlanet popup is confirmed. AddOpenPlanet
    /// clears all three, then sets at most one of them according to the type of object it receives.
    /// </summary>
    public Deposit openPlanetZoomToDeposit;
    public Colony openPlanetZoomToColony;
    public Infrastructure openPlanetZoomToInfrastructure;
    /// <summary>
    /// The dropdown and panel index that an OpenMenu popup switches to on confirm; panelOpen
    /// indexes menuOpen.panels.
    /// </summary>
    public MenuDropdown menuOpen;
    public int panelOpen;

    /// <summary>
    /// Six parallel lists that describe extra text blocks; entry i in every list belongs to the
    /// same block. AddExtraText appends one entry to each list, and Draw reads all six at the same
    /// index, so the lists must stay the same length.
    /// </summary>
    public List<float> extraTextsFontSize;
    public List<bool> extraTextsBold;
    public List<string> extraTexts;
    public List<Rectangle> extraTextsRect;
    public List<Shared.CentreAxis> extraTextsAxis;
    public List<Color> extraTextsCol;
    /// <summary>
    /// Save slot numbers read by the delete, overwrite and overwrite-name branches of
    /// ExecuteButton; the overwrite-name branch builds the save name "Save" plus this number.
    /// </summary>
    public int saveGameSlotNumberDelete;
    public int saveGameSlotNumberOverwrite;

    /// <summary>
    /// The two fleets of an AttackInSpace popup, stored by AddAttackInSpace. ExecuteButton passes
    /// their ship lists to the combat calls and uses the defending fleet's startStar as the battle
    /// location.
    /// </summary>
    private Fleet attackInSpaceDefenseFleet;
    private Fleet attackInSpaceAttackFleet;
    private bool attackInSpace;

    /// <summary>
    /// Builds the background and both buttons once. The flags given here are stored for the popup's
    /// lifetime; pauseGame is copied into Shared.paused while the popup opens or is active. Only
    /// the extra-text lists are created here. The image lists other than images are created by
    /// Reset.
    /// </summary>
    public DialogPopup(bool disableClicking, bool disableMapMovement, bool pauseGame)
    {
      background = new ColouredUIElement("blank", "tutorialbackground", "blank", GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
      background.Centre();
      // initialise the buttons
      cancelButton = new ColouredUIElement("FleetCombat\\\\Close Button Colour",
          "FleetCombat\\\\Close Button White",
          "FleetCombat\\\\Close Button Mouseover",
          GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
      // initialise the position of the cancel button
      cancelButton.Move(background.finalBounds.Right - (int)(cancelButton.finalBounds.Width * 1.25f),
          background.finalBounds.Bottom - (int)(cancelButton.finalBounds.Height * 1.2f));
      cancelButton.AddText(14, "Cancel", Color.LightGray, Color.White);
      cancelButton.visible = false;
      // Created here as well as in Reset, so Draw can loop over extra texts on a popup that has
      // not been Reset yet.
      extraTextsFontSize = new List<float>();
      extraTextsBold = new List<bool>();
      extraTexts = new List<string>();
      extraTextsRect = new List<Rectangle>();
      extraTextsCol = new List<Color>();
      extraTextsAxis = new List<Shared.CentreAxis>();

      confirmButton = new ColouredUIElement("FleetCombat\\\\Close Button Colour",
          "FleetCombat\\\\Close Button White",
          "FleetCombat\\\\Close Button Mouseover",
          GameOptions.screenWidth / 2, GameOptions.screenHeight / 2);
      // The confirm button's left edge sits a quarter of its width inside the background's left
      // edge, mirroring the cancel button, whose left edge is 1.25 widths left of the background's
      // right edge. With a 100-pixel button, both end up 25 pixels inside their side of the
      // background, and both sit 1.2 button heights above its bottom.
      confirmButton.Move(background.finalBounds.Left + (int)(confirmButton.finalBounds.Width * 0.25f),
          background.finalBounds.Bottom - (int)(confirmButton.finalBounds.Height * 1.2f));
      confirmButton.AddText(14, "Confirm", Color.LightGray, Color.White);
      confirmButton.visible = false;

      // initialise the list of images
      images = new List<ColouredUIElement>();

      // store the parameters
      this.disableClicking = disableClicking;
      // These two flags are only stored; the code below does not read them.
      this.disableMapMovement = disableMapMovement;
      this.pauseGame = pauseGame;

      // set up state
      shouldDraw = false;
      isActive = false;
      // set up the delay at which it closes
      framesBeforeClose = -1;
      // and the result
      result = DialogResult.NONE;

      // With both flags false, Update returns straight after its animation step, so a new popup
      // stays inert until Open starts the background animating.
      background.activated = false;
      background.animating = false;
      // ensure that the popup is not opening at the moment
      isOpening = false;
      // and that it's not active
      isActive = false;

      // The tooltip is created empty here and filled later by AddPlanetTooltip.
      planetTooltip = new TooltipWindow("", "", "", false, false, false, true);
      planetTooltipOpen = false;
      planetTooltipLocation = new Vector2(0, 0);
    }

    /// <summary>
    /// Clears the content of the previous popup so the same instance can be rebuilt. It creates
    /// fresh image and extra-text lists and empties the title, body text and input, and it hides
    /// both buttons and clears their tags and labels. It does not touch popupType, result, the
    /// open/close counters, the event context fields, the font settings or the stored text band, so
    /// callers must set those again through the Add methods.
    /// </summary>
    public void Reset()
    {
      // initialise the list of images
      images = new List<ColouredUIElement>();
      clickableImages = new List<ColouredUIElement>();
      unclickableImages = new List<ColouredUIElement>();
      notificationString = "";
      notificationString2 = "";
      titleString = "";
      userInputString = "";

      userInput = false;
      planetTooltipOpen = false;

      // Clearing the tags matters because ExecuteButton acts on a tag even when the button is
      // hidden; for example, Enter in a typing popup runs the confirm button.
      confirmButton.tag = null;
      cancelButton.tag = null;
      confirmButton.visible = false;
      cancelButton.visible = false;
      confirmButton.text = "";
      cancelButton.text = "";

      extraTextsFontSize = new List<float>();
      extraTextsBold = new List<bool>();
      extraTexts = new List<string>();
      extraTextsRect = new List<Rectangle>();
      extraTextsCol = new List<Color>();
      extraTextsAxis = new List<Shared.CentreAxis>();
    }

    /// <summary>
    /// Sets the body text inside a horizontal band of the background, from ystart to yend as
    /// fractions of its height, inset by a tenth of the width on each side. Example: a 600x400
    /// background at (100, 50) with ystart 0.2 and yend 0.75 gives ystart 0.15 after the shift, so
    /// the box is X 160, Y 110, width 480, height 240. If images are already present, the text is
    /// split so that it flows beside them and then below them.
    /// </summary>
    public void AddText(string s, float textSize, bool textBold, float ystart, float yend)
    {
      fontBold = textBold;
      fontSize = textSize;
      // The band starts 5% of the background height higher than asked, and never above its top
      // edge: 0.2 becomes 0.15, and 0.03 becomes 0.
      ystart -= 0.05f;
      if (ystart < 0)
      {
        ystart = 0;
      }
      // Stored so that AddImage can lay the text out again with the same band after it adds an
      // image.
      textPosK = new Vector2(ystart, yend);

      // build the text bounding box
      notificationString = s;
      notificationTextBoundingBox = new Rectangle(background.finalBounds.X + background.finalBounds.Width / 10,
          background.finalBounds.Y + (int)(background.finalBounds.Height * ystart),
          background.finalBounds.Width - background.finalBounds.Width / 5,
          (int)(background.finalBounds.Height * (yend - ystart)));

      // Image-aware layout: text first fills a box to the right of the images, as tall as them
      // rounded to whole lines, and the rest flows into a second box that spans the band below.
      if ((images != null) && (images.Count > 0))
      {
        // we have an image to the side - anchor the text with the image
        // build a bounding box for all the images
        int boundingLeft = Int32.MaxValue;
        int boundingTop = Int32.MaxValue;
        int boundingRight = 0;
        int boundingBottom = 0;

        // build the bounding box
        for (int i = 0; i < images.Count; i++)
        {
          if (images[i].finalBounds.X < boundingLeft)
          {
            boundingLeft = images[i].finalBounds.X;
          }
          if (images[i].finalBounds.Y < boundingTop)
          {
            boundingTop = images[i].finalBounds.Y;
          }
          if (images[i].finalBounds.Right > boundingRight)
          {
            boundingRight = images[i].finalBounds.Right;
          }
          if (images[i].finalBounds.Bottom > boundingBottom)
          {
            boundingBottom = images[i].finalBounds.Bottom;
          }
        }

        // Clamp the image union to the background, so images that stick out of the panel do not
        // push the text boxes outside it.
        if (boundingLeft < background.finalBounds.X)
        {
          boundingLeft = background.finalBounds.X;
        }
        if (boundingRight > background.finalBounds.Right)
        {
          boundingRight = background.finalBounds.Right;
        }
        if (boundingTop < background.finalBounds.Y)
        {
          boundingTop = background.finalBounds.Y;
        }
        if (boundingBottom > background.finalBounds.Bottom)
        {
          boundingBottom = background.finalBounds.Bottom;
        }

        if (boundingLeft < background.finalBounds.X)
        {
          boundingLeft = background.finalBounds.X;
        }
        if (boundingRight > background.finalBounds.Right)
        {
          boundingRight = background.finalBounds.Right;
        }
        // Vertically, the union is also held inside the text band, so the side text box never
        // starts above the band or runs below it.
        if (boundingTop < notificationTextBoundingBox.Top)
        {
          boundingTop = notificationTextBoundingBox.Top;
        }
        if (boundingBottom > notificationTextBoundingBox.Bottom)
        {
          boundingBottom = notificationTextBoundingBox.Bottom;
        }

        Rectangle boundingBox = new Rectangle(boundingLeft, boundingTop,
          boundingRight - boundingLeft, boundingBottom - boundingTop);

        // re-build the bounding box
        int boundBoxRight = background.finalBounds.Right - (boundingBox.X - background.finalBounds.X);
        // A sample string in the current font gives the line height used for the rounding below.
        float textHeight = Shared.MeasureString(fontSize, fontBold, "XMWNSQ").Y;
        // Rounds the image height up to whole lines, plus 0.3 of a line, and then removes the
        // fractional remainder. Example: with a 20-pixel line and a 130-pixel image, ceil(6.5) =
        // 7, 20 × 7.3 = 146, and 146 % 20 = 6, so calcHeight becomes 140, exactly 7 lines.
        float calcHeight = (float)(textHeight * (0.3f + Math.Ceiling(boundingBox.Height / (float)textHeight)));
        float mod = calcHeight % textHeight;
        calcHeight = calcHeight - mod;

        // One more line is added, so the example above gives a 160-pixel side box: 8 lines.
        float extraSpace = textHeight * 1f;
        calcHeight += extraSpace;

        // Side box: starts 16 scaled pixels right of the images at their top edge, ends at the
        // mirrored right limit, and is calcHeight tall.
        Rectangle newBox1 = new Rectangle(boundingBox.Right + (int)(16 * Shared.uiScale), boundingBox.Y,
          boundBoxRight - (boundingBox.Right + (int)(16 * Shared.uiScale)), (int)(calcHeight));
        // Lower box: starts at the images' left edge directly under the side box and runs down to
        // the bottom of the requested band (yend), using the same right limit.
        Rectangle newBox2 = new Rectangle(boundingBox.X, newBox1.Bottom, boundBoxRight - boundingBox.X, background.finalBounds.Y + (int)(background.finalBounds.Height * yend) - newBox1.Bottom);

        // then create the final text string for the text box to the side of the image
        string[] splitText = notificationString.Split(' ');
        string fullText = "";
        string fullText2 = "";
        int k = splitText.Length;
        for (int i = 0; i < splitText.Length; i++)
        {
          // Each candidate is measured with a trailing space and a leading space added, and
          // fullText itself grows with a leading space, so the stored strings begin with a space.
          float height = Shared.DrawTextInBox(fontSize, fontBold, fullText + " " + splitText[i] + " ", newBox1, Color.White, Shared.CentreAxis.none, true);
          if (height < newBox1.Height)
          {
            fullText += " " + splitText[i];
          }
          else
          {
            // k marks the first word that did not fit; the second loop copies from that word to
            // the end.
            k = i;
            i = splitText.Length + 1;
            break;
          }
        }
        for (int i = k; i < splitText.Length; i++)
        {
          fullText2 += " " + splitText[i];
        }

        // Both strings and both boxes are replaced, so the second box is used only when images
        // were present; with no images the whole text stays in the single band box.
        notificationString = fullText;
        notificationTextBoundingBox = newBox1;

        notificationString2 = fullText2;
        notificationTextBoundingBox2 = newBox2;
      }
    }

    /// <summary>
    /// Wraps a bare texture in a UI element sized by the global UI scale times scale, then places
    /// it through the overload below. Example: a 64-pixel-wide texture at uiScale 1.5 and scale 2
    /// becomes 192 pixels wide. bounds, finalBounds and originalBounds all get the same size so the
    /// element's later reads agree.
    /// </summary>
    public void AddImage(Texture2D image, float scale, bool centre, Vector2 positionPercentage)
    {
      ColouredUIElement element = new ColouredUIElement("");
      element.whiteImage = image;
      element.bounds = new Rectangle(0, 0, (int)(image.Width * Shared.uiScale * scale), (int)(image.Height * Shared.uiScale * scale));
      element.finalBounds = new Rectangle(0, 0, (int)(image.Width * Shared.uiScale * scale), (int)(image.Height * Shared.uiScale * scale));
      element.originalBounds = new Rectangle(0, 0, (int)(image.Width * Shared.uiScale * scale), (int)(image.Height * Shared.uiScale * scale));

      AddImage(element, centre, positionPercentage);
    }

    /// <summary>
    /// Adds an image at a position given as fractions measured from the background's top-left
    /// corner. Both components are multiplied by the background's width. Example: (0.075, 0.1) on a
    /// 600-wide background places the image 45 pixels right of and 60 pixels below that corner
    /// before any centring.
    /// </summary>
    public void AddImage(ColouredUIElement image, bool centre, Vector2 positionPercentage)
    {
      Vector2 imagePos = positionPercentage;
      // add the image
      images.Add(image);
      // move it to the right place
      image.Move(background.finalBounds.X + (int)(background.finalBounds.Width * imagePos.X),
          background.finalBounds.Y + (int)(background.finalBounds.Width * imagePos.Y));

      // With centre set, Centre is applied after the move, so the position given is the image's
      // anchor before centring rather than its final top-left.
      if (centre)
        image.Centre();

      // If body text already exists, it is laid out again so that it wraps around the new image;
      // this is why the layout helpers add their icon before calling AddText.
      if ((notificationString != null) && (notificationString.Length > 0))
      {
        AddText(notificationString, fontSize, fontBold, textPosK.X, textPosK.Y);
      }
    }

    /// <summary>
    /// Title box: inset a twentieth of the background width on each side, 2% of its height from the
    /// top, and 1.5 times the measured height of a sample string in the title font, so one line
    /// fits with some margin.
    /// </summary>
    public void AddTitle(string s, float fontSize, bool fontBold)
    {
      titleString = s;
      titleFontSize = fontSize;
      titleFontBold = fontBold;
      float titleHeight = Shared.MeasureString(titleFontSize, titleFontBold, "XNAMSHDQW").Y;
      titleTextBoundingBox = new Rectangle(background.finalBounds.X + background.finalBounds.Width / 20,
          background.finalBounds.Y + (int)(background.finalBounds.Height * 0.02f),
          background.finalBounds.Width - background.finalBounds.Width / 20 * 2,
          (int)(titleHeight * 1.5f));
    }

    /// <summary>
    /// Turns on text entry and clears any earlier input. The input box uses the same side insets as
    /// AddText over the band from ystart to yend. The delay counter goes to -1 here, and Open later
    /// sets it to 0.
    /// </summary>
    public void AddTypingArea(float ystart, float yend)
    {
      userInput = true;
      userInputString = "";

      userInputTextBoundingBox = new Rectangle(background.finalBounds.X + background.finalBounds.Width / 10,
          background.finalBounds.Y + (int)(background.finalBounds.Height * ystart),
          background.finalBounds.Width - background.finalBounds.Width / 5,
          (int)(background.finalBounds.Height * (yend - ystart)));

      frameDelayBeforeKeyboardInput = -1;
    }

    /// <summary>
    /// The confirm button sits on the left. Its tag is what ExecuteButton acts on, so the object
    /// passed here decides what a press does; AddButtons passes DialogResult values.
    /// </summary>
    public void AddLeftButton(string buttonText, object buttonObject)
    {
      confirmButton.visible = true;
      confirmButton.grayedOut = false;
      confirmButton.text = buttonText;
      confirmButton.tag = buttonObject;
    }

    /// <summary>
    /// The cancel button sits on the right; its tag is read by ExecuteButton in the same way as the
    /// confirm button's.
    /// </summary>
    public void AddRightButton(string buttonText, object buttonObject)
    {
      cancelButton.visible = true;
      cancelButton.grayedOut = false;
      cancelButton.text = buttonText;
      cancelButton.tag = buttonObject;
    }

    /// <summary>
    /// Loads the planet into the shared tooltip and places it at a position given as fractions of
    /// the background width, measured from the top-left corner, the same scheme AddImage uses.
    /// </summary>
    internal void AddPlanetTooltip(Planet planet, Vector2 position)
    {
      planetTooltip.Switch(TooltipWindow.TooltipType.GalaxyTooltipPlanet, "", "", "", planet);
      planetTooltipOpen = true;
      planetTooltipLocation = new Vector2(background.finalBounds.X + (int)(background.finalBounds.Width * position.X),
          background.finalBounds.Y + (int)(background.finalBounds.Width * position.Y));
    }

    /// <summary>
    /// Per-frame entry point. Update runs first so that state changes (opening finished, close due)
    /// take effect before input is read. Returns NONE while inactive; otherwise it returns result,
    /// which stays set from the frame a choice is made until Close resets it. When ExecuteButton or
    /// ClickImage calls Close on the same frame, the value returned is already NONE.
    /// </summary>
    public DialogResult HandleInput()
    {     
      // update the popup
      Update();

      // Marks the menu as used during open and close animations too, when the active block below
      // does not run.
      if (background.animating)
      {
        Shared.interactedWithMenu = true;
      }

      // if active
      if ((isActive) && (!(frameDelayBeforeKeyboardInput > 0)))
      {
        // input caching
        int x = MouseHandler.GetMouseX();
        int y = MouseHandler.GetMouseY();
        bool b1 = MouseHandler.IsButtonPressed(MouseButton.LEFT);
        bool b2 = KeyboardHandler.IsKeyPressed(Keys.Enter);

        // keyboard input
        if (userInput)
        {
          // Typing starts only after Update sets isUserTyping, that is, once the opening animation
          // has ended.
          if ((isUserTyping) && (!(frameDelayBeforeKeyboardInput > 0)))
          {
            userInputString += KeyboardHandler.GetKeyboardInputAsString();
            // Three caps are applied in order: 40 characters for any popup, then 27 for save names
            // and 14 for planet names. Example: a 30-character planet name is cut to 14.
            if (userInputString.Length > 40)
            {
              userInputString = userInputString.Substring(0, 40);
            }

            if (popupType == MainUI.PopupInfo.PopupType.SaveGameOverwriteName)
            {
              if (userInputString.Length > 27)
              {
                userInputString = userInputString.Substring(0, 27);
              }
            }

            if (popupType == MainUI.PopupInfo.PopupType.RenamePlanet)
            {
              if (userInputString.Length > 14)
              {
                userInputString = userInputString.Substring(0, 14);
              }
            }
                        
            // Enter and Escape are handled only inside this typing block, so popups without a
            // typing area ignore the keyboard. Enter runs the confirm button's tag even when that
            // button is hidden; a null tag makes ExecuteButton do nothing.
            if (KeyboardHandler.IsKeyPressed(Keys.Enter))
            {
              result = DialogResult.CONFIRM;

              // if the keyboard is enabled, and we have a confirm button, execute it
              ExecuteButton(confirmButton);
            }
            else if (KeyboardHandler.IsKeyPressed(Keys.Escape))
            {
              result = DialogResult.CANCEL;

              // if the keyboard is enabled, and we have a cancel button, execute it
              ExecuteButton(cancelButton);
            }
            else if (KeyboardHandler.IsKeyPressed(Keys.Back))
            {
              if (userInputString.Length > 0)
                userInputString = userInputString.Remove(userInputString.Length - 1);
            }
          }
        }

        // mouse input
        if (b1)
        {
          // check if the cancel and confirm buttons are pressed
          if ((cancelButton.visible) && (!cancelButton.grayedOut) && (cancelButton.Contains(x, y)))
          {
            result = DialogResult.CANCEL;
            ExecuteButton(cancelButton);
          }
          else if ((confirmButton.visible) && (!confirmButton.grayedOut) && (confirmButton.Contains(x, y)))
          {
            result = DialogResult.CONFIRM;
            ExecuteButton(confirmButton);
          }

          // Each clickable image under the cursor is clicked; the list is null until Reset, hence
          // the check.
          if (clickableImages != null)
          {
            for (int i = 0; i < clickableImages.Count; i++)
            {
              if (clickableImages[i].Contains(x, y))
              {
                ClickImage(clickableImages[i]);
              }
            }
          }
        }

        // eat the input
        Shared.interactedWithMenu = true;
        MouseHandler.click = false;
        MouseHandler.leftmousedown = false;
        MouseHandler.Reset();
        KeyboardHandler.keyboardDisabled = true;
      }
      else
      {
        // Covers both an inactive popup and the frames in which the delay counter is positive.
        return DialogResult.NONE;
      }
      return result;
    }

    /// <summary>
    /// Clicking a greyed image only plays the error sound. Otherwise, only RandomEvent popups act:
    /// an image tagged with a Disaster.Option runs that option for the stored planet and star and
    /// then closes the popup directly, without setting result.
    /// </summary>
    public void ClickImage(ColouredUIElement image)
    {
      if (image.grayedOut)
      {
        Sound.Play("error");
      }
      else
      {

        if (popupType == MainUI.PopupInfo.PopupType.RandomEvent)
        {
          Type tagType = image.tag.GetType();
          if (tagType == typeof(Disaster.Option))
          {
            Disaster.Option opt = (Disaster.Option)image.tag;
            opt.ExecuteOption(eventPlanet, eventStar);
            Close();
          }
        }
      }
    }

    /// <summary>
    /// Runs the action for a pressed button. A null tag does nothing. A Disaster.Option tag runs
    /// and closes the popup for any popupType. Otherwise the branch for the current popupType
    /// checks the tag's exact type, and for most branches its DialogResult value, and performs the
    /// game action. Closing for non-disaster buttons happens on the next Update, because
    /// HandleInput set result before calling this.
    /// </summary>
    private void ExecuteButton(ColouredUIElement button)
    {
      if (button.tag == null)
      {
        // do nothing
      }
      else
      {
        Type tagType = button.tag.GetType();

        if (tagType == typeof(Disaster.Option))
        {
          Disaster.Option opt = (Disaster.Option)button.tag;
          opt.ExecuteOption(eventPlanet, eventStar);
          Close();
        }

        // Basic popups have no action; they only close.
        if (popupType == MainUI.PopupInfo.PopupType.Basic)
        {
          return;
        }

        // A Planet tag starts colonisation of that planet for the player's race; a Ship tag
        // cancels that ship's colonisation orders.
        if (popupType == MainUI.PopupInfo.PopupType.ColonisePlanet)
        {
          if (tagType == typeof(Planet))
          {
            Planet planet = (Planet)button.tag;
            // yes - colonise the planet
            GalaxyScreen.instance.ColonisePlanet(Level.myRace, planet.parentStar.starNumber, planet.planetNumber, null);
          }
          else if (tagType == typeof(Ship))
          {
            // no - stop colonising
            Ship sh = (Ship)button.tag;
            sh.coloniseAI = null;
            sh.coloniseOnArrival = false;
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.PlanetSpecial)
        {

        }

        if (popupType == MainUI.PopupInfo.PopupType.OpenPlanet)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // The planet screen is opened first and only then given the zoom targets, so the
            // targets are set on the screen that has just opened.
            if (planetOpen != null)
            {
              Shared.SwitchToGalaxyScreen();
              Game1.galaxyScreen.OpenPlanet(planetOpen.parentStar.starNumber, planetOpen.planetNumber);
              //now can go ahead and zoom if needed
              PlanetScreen.instance.openPlanetZoomToColony = openPlanetZoomToColony;
              PlanetScreen.instance.openPlanetZoomToDeposit = openPlanetZoomToDeposit;
              PlanetScreen.instance.openPlanetZoomToInfrastructure = openPlanetZoomToInfrastructure;
            }
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.OpenStar)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // A zero-size rectangle at the star's on-screen position becomes both the start and
            // the original bounds of the system window's background, so its opening animation
            // grows from the star.
            Rectangle newBounds = new Rectangle((int)starOpen.projectedPosition.X, (int)starOpen.projectedPosition.Y, 0, 0);
            // If a system window is already open, its state is copied into the second window,
            // which is then closed, and the first window is reused for the new star.
            if (GalaxyScreen.instance.systemWindow.activated)
            {
              GalaxyScreen.instance.systemWindow2.Imprint(GalaxyScreen.instance.systemWindow);
              GalaxyScreen.instance.systemWindow2.CloseWindow();
            }
            GalaxyScreen.instance.systemWindow.SetStar(starOpen.starNumber);
            GalaxyScreen.instance.systemWindow.background.bounds = newBounds;
            GalaxyScreen.instance.systemWindow.background.originalBounds = newBounds;
            GalaxyScreen.instance.systemWindow.background.StartAnimating();

            Shared.SwitchToGalaxyScreen();
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.OpenMenu)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // The tab is selected before the menus are closed and reopened. Every menu is closed,
            // including the target one, and then the target is flagged to open.
            menuOpen.selectedTab = panelOpen;

            //close all the others
            MainUI.researchMenu.Close();
            MainUI.coloniesMenu.Close();
            MainUI.diplomacyMenu.Close();
            MainUI.fleetMenu.Close();
            MainUI.menuMenu.Close();

            menuOpen.openingMenu = true;
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.OpenTaxWindow)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            MainUI.taxWindow.Open();
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.SaveGameOverwrite)
        {
          // Confirming does not overwrite anything directly. It queues a second SaveGameOverwrite
          // popup for the same slot, built through AddSaveGameOverwrite with false.
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            //final confirmation
            MainUI.PopupInfo p = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.SaveGameOverwrite);
            p.AddSaveGameOverwrite(saveGameSlotNumberOverwrite, false);
            MainUI.AddPopupToOpenedQueue(p);
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.SaveGameOverwriteName)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // The save name is "Save" followed by the slot number, for example "Save3" for slot 3,
            // and the typed text is passed as the second argument.
            ScreenManager.FadeTopScreen("Save" + saveGameSlotNumberOverwrite, userInputString, "");
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.RenamePlanet)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // The typed name, capped at 14 characters while typing, replaces the planet's name as
            // it is, including an empty string.
            planetToRename.name = userInputString;
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.SaveGameDelete)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            MainUI.DeleteSaveGame(saveGameSlotNumberDelete);
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.PlanetAttacked)
        {
          // Confirm starts manual fleet combat at the planet. Decline auto-resolves it, passing -1
          // for the final argument.
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            Shared.SwitchToFleetCombat(planetAttackDefenseFleet, planetAttackAttackFleet, planetAttacked);
          }
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.DECLINE))
          {
            Shared.AutoResolveFleetCombat(planetAttackDefenseFleet, planetAttackAttackFleet, planetAttacked, -1);
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.AttackInSpace)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // Both calls take the two fleets' ship lists and use the defending fleet's startStar;
            // auto-resolve passes null where the planet call passes the planet.
            Shared.SwitchToFleetCombat(attackInSpaceAttackFleet.ships, attackInSpaceDefenseFleet.ships, attackInSpaceDefenseFleet.startStar);
          }
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.DECLINE))
          {
            Shared.AutoResolveFleetCombat(attackInSpaceAttackFleet.ships, attackInSpaceDefenseFleet.ships, null, attackInSpaceDefenseFleet.startStar);
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.RiftInvestigate)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.DECLINE))
          {

          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.OverwriteBlueprint)
        {
          // The tagged blueprint takes the current building list of the colony shown in the
          // blueprint window, and that colony re-applies it. Then every other colony of the same
          // owner, on any planet in the galaxy, whose blueprint has the same blueprintName as this
          // colony's breaks from its blueprint and upgrades to the tagged one.
          if (tagType == typeof(ColonyBlueprint))
          {
            Colony colony = PlanetScreen.instance.colonyWindow.blueprintWindow.colony;
            List<Building> list = colony.BuildingList(false, false);
            ((ColonyBlueprint)button.tag).SetBuildingList(list);
            colony.ApplyBlueprint((ColonyBlueprint)button.tag, false, false, false);

            //also update all other colonies of the same blueprint
            for (int i = 0; i < Level.galaxy.stars.Count; i++)
            {
              for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
              {
                Planet planet = Level.galaxy.stars[i].planets[j];
                if (planet.owner == colony.owner)
                {
                  for (int k = 0; k < planet.colonies.Count; k++)
                  {
                    Colony other = planet.colonies[k];
                    // Colonies are matched by blueprint name, not by object; colonies without a
                    // blueprint are skipped.
                    if ((other != colony) && (other.blueprint != null) && (other.blueprint.blueprintName == colony.blueprint.blueprintName))
                    {
                      other.BreakFromBlueprint();
                      other.UpgradeBlueprint((ColonyBlueprint)button.tag, false);
                    }
                  }
                }
              }
            }
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.OverwriteByBlueprint)
        {
          // Only the colony in the blueprint window changes; other colonies using the same
          // blueprint are left as they are.
          if (tagType == typeof(ColonyBlueprint))
          {
            Colony colony = PlanetScreen.instance.colonyWindow.blueprintWindow.colony;
            colony.BreakFromBlueprint();
            colony.UpgradeBlueprint((ColonyBlueprint)button.tag, false);
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.SaveNewBlueprintAs)
        {
          if (tagType == typeof(Colony))
          {
            // The typed string is the new blueprint's name. After adding it to the player's race,
            // the race's list is searched by name and each entry with that name is applied to the
            // tagged colony, so the list entry is applied rather than newBlueprint itself.
            ColonyBlueprint newBlueprint = new ColonyBlueprint(userInputString);
            newBlueprint.SetBuildingList(((Colony)button.tag).BuildingList());
            Level.races[Level.myRace].AddBlueprint(newBlueprint);
            PlanetScreen.instance.colonyWindow.blueprintWindow.Refresh();
            for (int i = 0; i < Level.races[Level.myRace].blueprintList.Count; i++)
            {
              if (Level.races[Level.myRace].blueprintList[i].GetBlueprintName() == newBlueprint.GetBlueprintName())
              {
                ((Colony)button.tag).ApplyBlueprint(Level.races[Level.myRace].blueprintList[i], false, false, false);
              }
            }
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.SaveShip)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            ShipYardScreen.instance.SaveCurrentShip();
          }
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CANCEL))
          {
            //do nothing
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.SaveShipAs)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            ShipYardScreen.instance.SaveCurrentShipAsNewFile(userInputString);
          }
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CANCEL))
          {
            //do nothing
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.DiscardShipChanges)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // Confirm leaves the ship designer for its main menu without saving; the right-hand
            // (CANCEL) button saves the current ship instead.
            ShipYardScreen.instance.SwitchMode(ShipYardScreen.ShipYardScreenMode.MainMenu, false);
          }
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CANCEL))
          {
            ShipYardScreen.instance.SaveCurrentShip();
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.ChangeShipHull)
        {
          if (tagType == typeof(ModularShip))
          {
            // The tag carries the hull chosen before the popup opened; confirming passes it to the
            // part window.
            ModularShip newShip = (ModularShip)button.tag;
            ShipYardScreen.instance.partWindow.ChangeHull(newShip);
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.ShipCaptainOffer)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // The captain joins the player's pool; the hire cost is taken from the player's money
            // unless the commanderFree field is set. The UI flag asks for the captain lists to be
            // rebuilt.
            Level.races[Level.myRace].AddShipCaptain(shipCaptain);
            if (!commanderFree)
            {
              Level.races[Level.myRace].spaceMoney -= shipCaptain.costToHire;
            }

            MainUI.uiUpdateShipCaptains = true;
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.PlanetLeaderOffer)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            Level.races[Level.myRace].AddPlanetLeader(planetLeader);
            if (!commanderFree)
            {
              Level.races[Level.myRace].spaceMoney -= planetLeader.costToHire;
            }

            MainUI.uiUpdatePlanetLeader = true;
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.ShipCaptainDismiss)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // The captain leaves the pool and is removed from every ship in every fleet; the ship
            // info window is refreshed only when it is being drawn.
            Level.races[Level.myRace].shipCaptains.Remove(shipCaptain);
            Level.races[Level.myRace].Update();

            MainUI.uiUpdateShipCaptains = true;

            //remove her from any ships
            for (int i = 0; i < Level.fleets.Count; i++)
            {
              for (int j = 0; j < Level.fleets[i].ships.Count; j++)
              {
                if (Level.fleets[i].ships[j].captain == shipCaptain)
                {
                  Level.fleets[i].ships[j].captain = null;

                  if (GalaxyScreen.instance.shipInfoWindow.shouldDraw)
                  {
                    GalaxyScreen.instance.shipInfoWindow.Update();
                  }
                }
              }
            }
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.PlanetLeaderDismiss)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // The leader leaves the pool and is cleared from every planet in the galaxy that had
            // them.
            Level.races[Level.myRace].planetLeaders.Remove(planetLeader);
            Level.races[Level.myRace].Update();

            MainUI.uiUpdatePlanetLeader = true;

            //remove him from any planets
            for (int i = 0; i < Level.galaxy.stars.Count; i++)
            {
              for (int j = 0; j < Level.galaxy.stars[i].planets.Count; j++)
              {
                if (Level.galaxy.stars[i].planets[j].leader == planetLeader)
                {
                  Level.galaxy.stars[i].planets[j].leader = null;
                }
              }
            }
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.ShipCaptainAssign)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // The old ship is cleared before the new one is set, so if both are the same ship it
            // ends up with the captain. Stats are then recomputed for the captain and for both
            // ships.
            deassignCaptainShip.captain = null;
            assignCaptainShip.captain = shipCaptain;
            assignCaptainShip.captain.UpdateStats();

            deassignCaptainShip.UpdateStats();
            assignCaptainShip.UpdateStats();

            Game1.galaxyScreen.shipInfoWindow.CloseCaptainSelector();

            MainUI.uiUpdateShipCaptains = true;
          }
        }

        if (popupType == MainUI.PopupInfo.PopupType.PlanetLeaderAssign)
        {
          if (tagType == typeof(DialogResult) && ((DialogResult)button.tag == DialogResult.CONFIRM))
          {
            // Same sequence as the captain reassignment: clear the old planet, set the new one,
            // and recompute stats for the leader and for both planets.
            deassignLeaderPlanet.leader = null;
            assignLeaderPlanet.leader = planetLeader;
            assignLeaderPlanet.leader.UpdateStats();

            deassignLeaderPlanet.UpdateStats();
            assignLeaderPlanet.UpdateStats();

            PlanetScreen.instance.globalWindow.CloseLeaderSelector();

            MainUI.uiUpdatePlanetLeader = true;
          }
        }
      }
    }

    /// <summary>
    /// Per-frame state machine, run from HandleInput. While the background animates, only Animate
    /// runs. After the opening animation (delay counter 0, close counter -1) the popup becomes
    /// active and typing starts. Once result is set it calls Close, which starts the closing
    /// animation and sets the close counter; after that animation, the counter runs down one per
    /// frame and at zero the popup hides and deactivates.
    /// </summary>
    public void Update()
    {
      // Captured before Animate runs, so it reports the state this frame started with.
      animating = background.animating;

      // animate the background
      if (background.animating)
      {
        background.Animate();
      }

      // if the popup is not activated then do nothing
      if ((!background.activated) && (!background.animating))
      {
        return;
      }

      // if the dialog is currently opening, then
      if (frameDelayBeforeKeyboardInput > 0)
      {
        // decrement the cooldown
        frameDelayBeforeKeyboardInput--;
        Shared.paused = pauseGame;
      }
      // if the dialog is just opening, then
      else if ((frameDelayBeforeKeyboardInput == 0) && (!background.animating))
      {
        // A positive close counter is counted down one per frame after the closing animation has
        // ended.
        if (framesBeforeClose > 0)
        {
          // closing is starting
          framesBeforeClose--;
        }
        else if (framesBeforeClose == 0)
        {
          // the dialog box has finished closing - get rid of it!
          Shared.paused = false;
          shouldDraw = false;
          isActive = false;
          frameDelayBeforeKeyboardInput = -1;
          isUserTyping = false;
        }
        else
        {
          // open the dialog box
          isOpening = false;

          // do stuff...
          if (result == DialogResult.NONE)
          {
            isUserTyping = true;
            Shared.paused = pauseGame;
            // activate
            isActive = true;
            shouldDraw = true;
          }
          else
          {
            if (isActive)
              Close();
          }
        }
      }
    }

    /// <summary>
    /// The background is painted whenever shouldDraw is set, including during animations.
    /// Everything else is drawn only while the popup is active and not animating. Popups other than
    /// Basic are hidden while the diplomacy screen is active.
    /// </summary>
    public void Draw()
    {
      // if not active, then do nothing
      if (!shouldDraw)
        return;
      if ((DiplomacyScreen.instance.IsActive) && (popupType != MainUI.PopupInfo.PopupType.Basic))
      {
        return;
      }

      // draw the background
      background.Draw();

      // Later draws cover earlier ones: title, body text, input, tooltip, extra texts, buttons,
      // then images, clickable images and unclickable images on top.
      if (isActive)
      {
        if (!background.animating)
        {
          // draw the title
          if ((titleString != null) && (titleString.Length > 0))
          {
            Shared.DrawTextInBox(titleFontSize, titleFontBold, titleString, titleTextBoundingBox, Color.White,
                Shared.CentreAxis.xAxis, true);
          }

          // draw the text
          if ((notificationString != null) && (notificationString.Length > 0))
          {
            Shared.DrawTextInBox(fontSize, fontBold, notificationString, notificationTextBoundingBox, Color.White);
          }

          // draw the 2nd half of the text
          if ((notificationString2 != null) && (notificationString2.Length > 0))
          {
            Shared.DrawTextInBox(fontSize, fontBold, notificationString2, notificationTextBoundingBox2, Color.White);
          }

          if (userInput)
          {
            // draw the text
            Shared.CentreAxis axis = Shared.CentreAxis.none;
            // Save names are drawn centred in bold at size 16, so the caret is placed just after
            // the text's right edge: centre plus half the text width plus 8. Example: a
            // 100-pixel-wide name in a box centred at X 400 puts the caret at 458.
            if (popupType == MainUI.PopupInfo.PopupType.SaveGameOverwriteName)
            {
              string s = userInputString;
              Shared.DrawTextInBox(16, true, userInputString, userInputTextBoundingBox, Color.LightGray, Shared.CentreAxis.bothAxes, true);
              // if the user is editing the box, then flash a "|" symbol.
              if (Shared.animTime % MAX_STRING_LENGTH >= 15)
              {
                Vector2 textSize = Shared.MeasureString(16, true, userInputString);
                // draw the "|"
                Shared.DrawText(16, "|", new Vector2(userInputTextBoundingBox.Center.X + textSize.X / 2 + 8, userInputTextBoundingBox.Center.Y),
                      Color.LightGray, Shared.CentreAxis.bothAxes, true);
              }
            }
            else
            {
              Shared.DrawTextInBox(fontSize, fontBold, userInputString, userInputTextBoundingBox, Color.LightGray);
              // if the user is editing the box, then flash a "|" symbol.
              if (Shared.animTime % MAX_STRING_LENGTH >= 15)
              {
                // Other input is left-aligned at the box's top-left, so the caret goes 3 pixels
                // after the measured text width on the box's top line.
                Vector2 textSize = Shared.MeasureString(fontSize, userInputString);
                // draw the "|"
                Shared.DrawText(fontSize, "|", new Vector2(userInputTextBoundingBox.X + textSize.X + 3, userInputTextBoundingBox.Y),
                      Color.LightGray);
              }
            }
          }

          if (planetTooltipOpen)
          {
            planetTooltip.DrawTooltipPlanet(false, planetTooltipLocation, background.bounds.Right);
          }

          if (extraTexts != null && extraTexts.Count > 0)
          {
            for (int i = 0; i < extraTexts.Count; i++)
            {
              // The six extra-text lists are read at the same index, so an entry missing from any
              // one of them would break this loop.
              Shared.DrawTextInBox(extraTextsFontSize[i], extraTextsBold[i], extraTexts[i], extraTextsRect[i], extraTextsCol[i], extraTextsAxis[i], true);
            }
          }

          // draw the cancel button
          cancelButton.Draw();
          // draw the confirm button
          confirmButton.Draw();

          if (images != null && images.Count > 0)
          {
            for (int i = 0; i < images.Count; i++)
            {
              // draw the image
              images[i].Draw();
            }
          }

          if (clickableImages != null && clickableImages.Count > 0)
          {
            for (int i = 0; i < clickableImages.Count; i++)
            {
              // draw the image
              clickableImages[i].Draw();
            }
          }

          if (unclickableImages != null && unclickableImages.Count > 0)
          {
            for (int i = 0; i < unclickableImages.Count; i++)
            {
              // draw the image
              unclickableImages[i].Draw();
            }
          }
        }
      }

    }

    public string GetInputtedString()
    {
      return userInputString;
    }

    /// <summary>
    /// Opens the dialog so that it becomes active
    /// </summary>
    public void Open()
    {
      // Resets both counters: delay 0 lets Update activate the popup once the animation ends, and
      // close -1 means no close is pending.
      frameDelayBeforeKeyboardInput = 0;
      // queue up the close button
      framesBeforeClose = -1;

      // open the popup
      background.originalBounds = new Rectangle(background.finalBounds.Center.X, background.finalBounds.Center.Y, 0, 0);
      background.bounds = new Rectangle(background.finalBounds.Center.X, background.finalBounds.Center.Y, 0, 0);
      background.originalBounds = background.finalBounds;
      background.bounds = background.finalBounds;
      // Starts a fade-in animation lasting the configured number of opening frames; the bounds
      // assigned last (finalBounds) are what the animation starts from.
      background.fadein = true;
      background.framesCalc = GameOptions.timerTutorialAnimationFramesOpen;
      background.StartAnimating();

      // Drawing starts now, so the background shows during the animation, but isActive, and with
      // it input, waits for Update.
      shouldDraw = true;
    }

    /// <summary>
    /// Closes the dialog and deactivates it
    /// </summary>
    public void Close()
    {
      // isActive drops at once, so HandleInput ignores input from this frame on, while drawing
      // continues until the close countdown finishes.
      isOpening = false;
      isActive = false;

      // close the popup
      animating = true;
      background.animating = true;
      // Clearing result lets the next popup start from NONE, and stops Update from calling Close
      // again.
      result = DialogResult.NONE;

      // Tooltips registered for option images (see AddDisaster) are removed here so they do not
      // outlive the popup.
      if (clickableImages != null)
      {
        for (int i = 0; i < clickableImages.Count; i++)
        {
          MainUI.tooltips.DeRegister(clickableImages[i]);
        }
      }

      Sound.Play("button clicked");

      Shared.interactedWithMenu = true;

      // The same frame count drives both the background's closing animation and the countdown that
      // Update runs after it.
      framesBeforeClose = GameOptions.timerTutorialAnimationFramesClose;
      background.framesCalc = framesBeforeClose;
      background.StartAnimating();
    }

    public bool IsActive()
    {
      return isActive;
    }

    /// <summary>
    /// Adds a confirm button tagged CONFIRM unless yes is empty, and always adds a cancel button
    /// tagged CANCEL. Example: AddButtons("", "OK") shows only the right-hand button. Both buttons
    /// are un-greyed first, even when only one is shown.
    /// </summary>
    internal void AddButtons(string yes, string no)
    {
      confirmButton.grayedOut = false;
      cancelButton.grayedOut = false;

      if (yes.Length > 0)
      {
        AddLeftButton(yes, DialogResult.CONFIRM);
      }

      AddRightButton(no, DialogResult.CANCEL);
    }

    /// <summary>
    /// Lays out a random event. The options become either option icons in a row across the centre
    /// of the background or, when the first option names a close-button icon, a single button. Each
    /// option executes against the stored planet and star. Needs Reset first, since icons go into
    /// clickableImages.
    /// </summary>
    internal void AddDisaster(Disaster disaster, Planet planet, Star star)
    {
      eventPlanet = planet;
      eventStar = star;

      popupType = MainUI.PopupInfo.PopupType.RandomEvent;

      Texture2D icon = Disaster.eventIcons[disaster.iconName];

      List<Vector2> pos = new List<Vector2>();
      int iconHeight = 0, iconWidth = 0;
      // The first option's icon name, compared case-insensitively, decides the style for every
      // option. In the button styles the icon size stays 0, because no icons are drawn.
      if (disaster.options[0].iconName.ToLowerInvariant() == "rightclosebutton")
      {
      }
      else if (disaster.options[0].iconName.ToLowerInvariant() == "leftclosebutton")
      {
      }
      else
      {
        iconHeight = (int)(Disaster.optionIcons[disaster.options[0].iconName].Height * 1.5f * Shared.uiScale);
        iconWidth = (int)(Disaster.optionIcons[disaster.options[0].iconName].Width * 1.5f * Shared.uiScale);
      }
      int spacing = (int)(24 * Shared.uiScale);
      // The row is centred on the background: the start is shifted left by half an icon so that a
      // single icon sits in the middle.
      Vector2 startPos = new Vector2(background.finalBounds.Center.X - iconWidth / 2, background.finalBounds.Center.Y);
      // Positions are laid out for one, two or three options. Example: with icons 96 wide and
      // spacing 24, two icons sit 72 pixels either side of the start, and three sit at -120, 0 and
      // +120.
      if (disaster.options.Count == 1)
      {
        pos.Add(startPos);
      }
      else if (disaster.options.Count == 2)
      {
        pos.Add(startPos - new Vector2(iconWidth / 2 + spacing, 0));
        pos.Add(startPos + new Vector2(iconWidth / 2 + spacing, 0));
      }
      else if (disaster.options.Count == 3)
      {
        pos.Add(startPos - new Vector2(iconWidth + spacing, 0));
        pos.Add(startPos);
        pos.Add(startPos + new Vector2(iconWidth + spacing, 0));
      }

      for (int i = 0; i < disaster.options.Count; i++)
      {
        // In the button styles the same button is tagged once per option, so the last option's tag
        // is the one that remains.
        if (disaster.options[0].iconName.ToLowerInvariant() == "rightclosebutton")
        {
          AddRightButton("Close", disaster.options[i]);
        }
        else if (disaster.options[0].iconName.ToLowerInvariant() == "leftclosebutton")
        {
          AddLeftButton("Close", disaster.options[i]);
        }
        else
        {
          Rectangle r = new Rectangle((int)pos[i].X, (int)pos[i].Y, iconWidth, iconHeight);
          ColouredUIElement element = new ColouredUIElement(Disaster.optionIcons[disaster.options[i].iconName], r);
          element.tag = disaster.options[i];
          element.grayedOut = false;
          Color textColShadow = new Color(1.0f, 1.0f, 1.0f, 1.0f);
          Color textColour = Color.Transparent;
          string option = disaster.options[i].name ?? "";
          // An option is greyed when the planet lacks its metal cost or the owning race lacks its
          // money cost. Money is checked second, so when both fail the label reads "Not Enough
          // Money". Greyed icons only play the error sound when clicked.
          if (disaster.options[i].costInMetal > planet.metalStored)
          {
            element.grayedOut = true;
            textColShadow = new Color(1.0f, 0.25f, 0.25f, 1.0f);
            textColour = textColShadow;
            option = "Not Enough Metal";
          }
          if (disaster.options[i].costInMoney > 0 && disaster.options[i].costInMoney > Level.races[planet.owner].spaceMoney)
          {
            element.grayedOut = true;
            textColShadow = new Color(1.0f, 0.25f, 0.25f, 1.0f);
            textColour = textColShadow;
            option = "Not Enough Money";
          }

          // Affordable options use a transparent first colour and a white second colour;
          // unaffordable ones use the same red tint for both.
          element.AddText(14, true, option,
            textColour,
            textColShadow, true);
          // Registered tooltips are removed again in Close.
          MainUI.tooltips.Register(element, disaster.options[i].name, disaster.options[i].description);
          clickableImages.Add(element);
        }
      }
    }

    /// <summary>
    /// Captain card: a 128-pixel portrait, a column of stat icons with text, a description, a cost
    /// row and a level row. The popup is an offer, or a dismissal when actuallyDismiss is set. The
    /// buttons depend on the flags in order: dismiss, info only (a single Close), free hire,
    /// unaffordable hire, paid hire.
    /// </summary>
    internal void AddShipCaptain(ShipCaptain shipCaptain, bool commanderFree, bool justinfo, bool actuallyDismiss)
    {
      this.shipCaptain = shipCaptain;
      popupType = MainUI.PopupInfo.PopupType.ShipCaptainOffer;
      if (actuallyDismiss)
      {
        popupType = MainUI.PopupInfo.PopupType.ShipCaptainDismiss;
      }

      // All offsets are multiples of a base spacing of 10 scaled pixels; at uiScale 1 the portrait
      // starts 40 pixels right of and 50 pixels below the background's corner.
      int spacing = (int)(10 * Shared.uiScale);
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      unclickableImages.Add(new ColouredUIElement(shipCaptain.Image(), r));

      int stackLeft = r.Right + spacing * 2;
      int stackTop = r.Y + spacing * 2;

      // draw the stats
      for (int i = 0; i < shipCaptain.stats.Count; i++)
      {
        ColouredUIElement statImage = ShipCaptain.StatImages[shipCaptain.stats[i]];
        statImage.Move(stackLeft, stackTop);
        unclickableImages.Add(statImage);
        Rectangle statTextBox = new Rectangle(stackLeft + statImage.bounds.Width + spacing, stackTop,
          background.finalBounds.Right - (stackLeft + statImage.bounds.Width + spacing) - spacing * 2, statImage.bounds.Height);
        string statStr = ShipCaptain.StatText[shipCaptain.stats[i]];
        // stats and statTotal are read at the same index, so entry i of statTotal is the bonus for
        // stat i.
        statStr = statStr.Replace("%bonus%", "" + shipCaptain.statTotal[i]);
        AddExtraText(statStr, true, 10, Color.White, statTextBox, Shared.CentreAxis.yAxis);
        // Each stat row moves down by its icon height plus half the spacing; with a 32-pixel icon
        // and a spacing of 10 that is 37 pixels.
        stackTop += statImage.bounds.Height + spacing / 2;
      }

      // The description box is as wide as the background minus four spacings and ten spacings tall
      // (100 pixels at uiScale 1), directly under the portrait.
      Rectangle rDesc = new Rectangle(r.X, r.Bottom + spacing * 2, background.finalBounds.Width - spacing * 4, spacing * 10);
      if (actuallyDismiss)
      {
        AddExtraText("You are about to dismiss " + shipCaptain.name + " from active service. He will no longer be available in your captain pool and may be hired by another race in the future", true, 10, Color.Red, rDesc, Shared.CentreAxis.none);
      }
      else
      {
        AddExtraText(shipCaptain.description, true, 10, Color.White, rDesc, Shared.CentreAxis.none);
      }

      Rectangle r3 = new Rectangle(rDesc.X, rDesc.Bottom + spacing, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
      unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.moneyIcon, r3));
      Rectangle rc = new Rectangle(r3.Right + spacing, r3.Y, (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 32));
      AddExtraText("" + shipCaptain.costToHire + " BC + " + shipCaptain.costPerTurn + " BC per turn", true, 10, Color.White, rc, Shared.CentreAxis.yAxis);

      // The level row starts at the description's horizontal centre and reuses the crew-XP stat
      // icon as its symbol.
      Rectangle r4 = new Rectangle(rDesc.Center.X, rDesc.Bottom + spacing, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
      unclickableImages.Add(new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.crewXPBonus].whiteImage, r4));
      Rectangle rd = new Rectangle(r4.Right + spacing, r4.Y, (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 32));
      AddExtraText("Level " + shipCaptain.level + " (" + shipCaptain.xp + " XP)", true, 10, Color.White, rd, Shared.CentreAxis.yAxis);

      if (actuallyDismiss)
      {
        AddButtons("DISMISS", "Cancel");
      }
      else if (justinfo)
      {
        AddRightButton("Close", DialogResult.CLOSE);
      }
      else if (commanderFree)
      {
        AddButtons("Hire for Free!", "Decline Offer");
      }
      else
      {
        //so they dont destroy me with money
        if (shipCaptain.costToHire > Level.races[Level.myRace].spaceMoney)
        {
          AddButtons("Can't Afford", "Decline Offer");
          confirmButton.tag = DialogResult.CANCEL;
          confirmButton.grayedOut = true;
        }
        else
        {
          AddButtons("Hire for " + shipCaptain.costToHire + " BC", "Decline Offer");
        }
      }
    }

    /// <summary>
    /// The only writer of the extra-text lists shown here; one entry is appended to each of the six
    /// lists so they stay aligned.
    /// </summary>
    private void AddExtraText(string text, bool bold, float size, Color colour, Rectangle rect, Shared.CentreAxis axis)
    {
      extraTexts.Add(text);
      extraTextsBold.Add(bold);
      extraTextsCol.Add(colour);
      extraTextsFontSize.Add(size);
      extraTextsRect.Add(rect);
      extraTextsAxis.Add(axis);
    }

    /// <summary>
    /// Same card as AddShipCaptain, for a planet leader, with leader-specific popup types, stat
    /// tables and pool.
    /// </summary>
    internal void AddPlanetLeader(PlanetLeader planetLeader, bool commanderFree, bool justinfo, bool actuallyDismiss)
    {
      this.planetLeader = planetLeader;
      popupType = MainUI.PopupInfo.PopupType.PlanetLeaderOffer;
      if (actuallyDismiss)
      {
        popupType = MainUI.PopupInfo.PopupType.PlanetLeaderDismiss;
      }

      int spacing = (int)(10 * Shared.uiScale);
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      unclickableImages.Add(new ColouredUIElement(planetLeader.Image(), r));

      int stackLeft = r.Right + spacing * 2;
      int stackTop = r.Y + spacing * 2;

      // draw the stats
      for (int i = 0; i < planetLeader.stats.Count; i++)
      {
        ColouredUIElement statImage = PlanetLeader.StatImages[planetLeader.stats[i]];
        statImage.Move(stackLeft, stackTop);
        unclickableImages.Add(statImage);
        Rectangle statTextBox = new Rectangle(stackLeft + statImage.bounds.Width + spacing, stackTop,
          background.finalBounds.Right - (stackLeft + statImage.bounds.Width + spacing) - spacing * 2, statImage.bounds.Height);
        string statStr = PlanetLeader.StatText[planetLeader.stats[i]];
        // For a negative total every "+" is removed before substitution, so a template like
        // "+%bonus%" with -5 reads "-5" rather than "+-5".
        if (planetLeader.statTotal[i] < 0)
        {
          statStr = statStr.Replace("+", "");
        }
        statStr = statStr.Replace("%bonus%", "" + planetLeader.statTotal[i]);
        AddExtraText(statStr, true, 10, Color.White, statTextBox, Shared.CentreAxis.yAxis);
        // Leader stat rows are tighter than captain rows: spacing / 4 is integer division, giving
        // 2 pixels at a spacing of 10.
        stackTop += statImage.bounds.Height + spacing / 4;
      }

      Rectangle rDesc = new Rectangle(r.X, r.Bottom + spacing * 2, background.finalBounds.Width - spacing * 4, spacing * 10);
      if (actuallyDismiss)
      {
        AddExtraText("You are about to dismiss " + planetLeader.name + " from active service. He will no longer be available in your planet leader pool and may be hired by another race in the future", true, 10, Color.Red, rDesc, Shared.CentreAxis.none);
      }
      else
      {
        AddExtraText(planetLeader.description, true, 10, Color.White, rDesc, Shared.CentreAxis.none);
      }

      Rectangle r3 = new Rectangle(rDesc.X, rDesc.Bottom + spacing, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
      unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.moneyIcon, r3));
      Rectangle rc = new Rectangle(r3.Right + spacing, r3.Y, (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 32));
      AddExtraText("" + planetLeader.costToHire + " BC + " + planetLeader.costPerTurn + " BC per turn", true, 10, Color.White, rc, Shared.CentreAxis.yAxis);

      Rectangle r4 = new Rectangle(rDesc.Center.X, rDesc.Bottom + spacing, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
      // The level icon is taken from the captain stat table, the same icon used on captain cards.
      unclickableImages.Add(new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.crewXPBonus].whiteImage, r4));
      Rectangle rd = new Rectangle(r4.Right + spacing, r4.Y, (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 32));
      AddExtraText("Level " + planetLeader.level + " (" + planetLeader.xp + " XP)", true, 10, Color.White, rd, Shared.CentreAxis.yAxis);

      if (actuallyDismiss)
      {
        AddButtons("DISMISS", "Cancel");
      }
      else if (justinfo)
      {
        AddRightButton("Close", DialogResult.CLOSE);
      }
      else if (commanderFree)
      {
        AddButtons("Hire for Free!", "Decline Offer");
      }
      else
      {
        //so they dont destroy me with money
        if (planetLeader.costToHire > Level.races[Level.myRace].spaceMoney)
        {
          AddButtons("Can't Afford", "Decline Offer");
          confirmButton.tag = DialogResult.CANCEL;
          confirmButton.grayedOut = true;
        }
        else
        {
          AddButtons("Hire for " + planetLeader.costToHire + " BC", "Decline Offer");
        }
      }
    }

    /// <summary>
    /// Reassignment card for a captain: the same portrait and stats as the offer card, with a
    /// confirmation sentence naming both ships. ExecuteButton uses the stored ships on confirm.
    /// </summary>
    internal void AddShipCaptainAssign(ShipCaptain shipCaptain, Ship currentShip, Ship newShip)
    {
      this.shipCaptain = shipCaptain;
      deassignCaptainShip = currentShip;
      assignCaptainShip = newShip;
      popupType = MainUI.PopupInfo.PopupType.ShipCaptainAssign;

      int spacing = (int)(10 * Shared.uiScale);
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      unclickableImages.Add(new ColouredUIElement(shipCaptain.Image(), r));

      int stackLeft = r.Right + spacing * 2;
      int stackTop = r.Y + spacing * 2;

      // draw the stats
      for (int i = 0; i < shipCaptain.stats.Count; i++)
      {
        ColouredUIElement statImage = ShipCaptain.StatImages[shipCaptain.stats[i]];
        statImage.Move(stackLeft, stackTop);
        unclickableImages.Add(statImage);
        Rectangle statTextBox = new Rectangle(stackLeft + statImage.bounds.Width + spacing, stackTop,
          background.finalBounds.Right - (stackLeft + statImage.bounds.Width + spacing) - spacing * 2, statImage.bounds.Height);
        string statStr = ShipCaptain.StatText[shipCaptain.stats[i]];
        statStr = statStr.Replace("%bonus%", "" + shipCaptain.statTotal[i]);
        AddExtraText(statStr, true, 10, Color.White, statTextBox, Shared.CentreAxis.yAxis);
        stackTop += statImage.bounds.Height + spacing / 2;
      }

      Rectangle rDesc = new Rectangle(r.X, r.Bottom + spacing * 2, background.finalBounds.Width - spacing * 4, spacing * 10);
      AddExtraText(shipCaptain.name + " is currently assigned to the " + currentShip.name + ". Are you sure you want to reassign this captain to the " + newShip.name + "?", true, 10, Color.White, rDesc, Shared.CentreAxis.none);

      Rectangle r3 = new Rectangle(rDesc.X, rDesc.Bottom + spacing, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
      unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.moneyIcon, r3));
      Rectangle rc = new Rectangle(r3.Right + spacing, r3.Y, (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 32));
      AddExtraText("" + shipCaptain.costToHire + " BC + " + shipCaptain.costPerTurn + " BC per turn", true, 10, Color.White, rc, Shared.CentreAxis.yAxis);

      Rectangle r4 = new Rectangle(rDesc.Center.X, rDesc.Bottom + spacing, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
      unclickableImages.Add(new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.crewXPBonus].whiteImage, r4));
      Rectangle rd = new Rectangle(r4.Right + spacing, r4.Y, (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 32));
      AddExtraText("Level " + shipCaptain.level + " (" + shipCaptain.xp + " XP)", true, 10, Color.White, rd, Shared.CentreAxis.yAxis);

      AddButtons("Confirm", "Cancel");     
    }

    /// <summary>
    /// Reassignment card for a planet leader, storing both planets for the confirm branch in
    /// ExecuteButton.
    /// </summary>
    internal void AddPlanetLeaderAssign(PlanetLeader planetLeader, Planet currentPlanet, Planet newPlanet)
    {
      this.planetLeader = planetLeader;
      deassignLeaderPlanet = currentPlanet;
      assignLeaderPlanet = newPlanet;
      popupType = MainUI.PopupInfo.PopupType.PlanetLeaderAssign;

      int spacing = (int)(10 * Shared.uiScale);
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      unclickableImages.Add(new ColouredUIElement(planetLeader.Image(), r));

      int stackLeft = r.Right + spacing * 2;
      int stackTop = r.Y + spacing * 2;

      // draw the stats
      for (int i = 0; i < planetLeader.stats.Count; i++)
      {
        ColouredUIElement statImage = PlanetLeader.StatImages[planetLeader.stats[i]];
        statImage.Move(stackLeft, stackTop);
        unclickableImages.Add(statImage);
        Rectangle statTextBox = new Rectangle(stackLeft + statImage.bounds.Width + spacing, stackTop,
          background.finalBounds.Right - (stackLeft + statImage.bounds.Width + spacing) - spacing * 2, statImage.bounds.Height);
        string statStr = PlanetLeader.StatText[planetLeader.stats[i]];
        if (planetLeader.statTotal[i] < 0)
        {
          statStr = statStr.Replace("+", "");
        }
        statStr = statStr.Replace("%bonus%", "" + planetLeader.statTotal[i]);
        AddExtraText(statStr, true, 10, Color.White, statTextBox, Shared.CentreAxis.yAxis);
        // Rows here step by half the spacing, unlike the quarter spacing of AddPlanetLeader.
        stackTop += statImage.bounds.Height + spacing / 2;
      }

      Rectangle rDesc = new Rectangle(r.X, r.Bottom + spacing * 2, background.finalBounds.Width - spacing * 4, spacing * 10);
      AddExtraText(planetLeader.name + " is currently assigned to planet " + currentPlanet.name + ". Are you sure you want to reassign this leader to " + newPlanet.name + "?", true, 10, Color.White, rDesc, Shared.CentreAxis.none);

      Rectangle r3 = new Rectangle(rDesc.X, rDesc.Bottom + spacing, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
      unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.moneyIcon, r3));
      Rectangle rc = new Rectangle(r3.Right + spacing, r3.Y, (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 32));
      AddExtraText("" + planetLeader.costToHire + " BC + " + planetLeader.costPerTurn + " BC per turn", true, 10, Color.White, rc, Shared.CentreAxis.yAxis);

      Rectangle r4 = new Rectangle(rDesc.Center.X, rDesc.Bottom + spacing, (int)(Shared.uiScale * 32), (int)(Shared.uiScale * 32));
      unclickableImages.Add(new ColouredUIElement(ShipCaptain.StatImages[ShipCaptain.ShipCaptainStatType.crewXPBonus].whiteImage, r4));
      Rectangle rd = new Rectangle(r4.Right + spacing, r4.Y, (int)(Shared.uiScale * 200), (int)(Shared.uiScale * 32));
      AddExtraText("Level " + planetLeader.level + " (" + planetLeader.xp + " XP)", true, 10, Color.White, rd, Shared.CentreAxis.yAxis);

      AddButtons("Confirm", "Cancel");
    }

    internal void AddOpenPlanet(Planet planet, string title, string message, object planetObject)
    {
      // Forwards with no research-progress object, which only matters for research anomalies.
      AddOpenPlanet(planet, title, message, planetObject, null);
    }

    /// <summary>
    /// Planet notice that offers to open the planet. The planet's environment icon is added before
    /// the text so the text wraps around it. %planet% is filled in, then placeholders chosen by the
    /// exact runtime type of planetObject, compared with typeof, so subclasses of these types are
    /// not recognised. Infrastructure, Deposit and Colony objects also become the zoom target used
    /// on confirm.
    /// </summary>
    internal void AddOpenPlanet(Planet planet, string title, string message, object planetObject, object rpObject)
    {
      planetOpen = planet;
      popupType = MainUI.PopupInfo.PopupType.OpenPlanet;

      int spacing = (int)(10 * Shared.uiScale);
      Texture2D icon;
      icon = MainUI.tooltips.tooltip.planetIcons[(int)planet.environmentType];
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));

      string planetString = message.Replace("%planet%", planet.name);
      string titleString = title.Replace("%planet%", planet.name);

      // Cleared on every call so that a target left from an earlier notice is not reused.
      openPlanetZoomToColony = null;
      openPlanetZoomToDeposit = null;
      openPlanetZoomToInfrastructure = null;

      if (planetObject == null)
      {
        AddTitle(titleString, 16, true);
        AddText(planetString, 12, true, 0.2f, 0.75f);
      }
      else
      {
        Type objType = planetObject.GetType();
        if (objType == typeof(Infrastructure))
        {
          // The description comes from the clone returned by Clone after UpdateDescription(true),
          // not from the infrastructure's own building.
          Building newB = ((Infrastructure)planetObject).building.Clone();
          newB.UpdateDescription(true);
          planetString = planetString.Replace("%infrastructureName%", ((Infrastructure)planetObject).name);
          titleString = titleString.Replace("%infrastructureName%", ((Infrastructure)planetObject).name);
          planetString = planetString.Replace("%infrastructureDesc%", newB.description);
          titleString = titleString.Replace("%infrastructureDesc%", newB.description);
          AddTitle(titleString, 16, true);
          AddText(planetString, 12, true, 0.2f, 0.75f);
          openPlanetZoomToInfrastructure = (Infrastructure)planetObject;
        }
        else if (objType == typeof(Technology))
        {
          planetString = planetString.Replace("%techName%", ((Technology)planetObject).name);
          titleString = titleString.Replace("%techName%", ((Technology)planetObject).name);
          planetString = planetString.Replace("%techDesc%", ((Technology)planetObject).description);
          titleString = titleString.Replace("%techDesc%", ((Technology)planetObject).description);
          AddTitle(titleString, 16, true);
          AddText(planetString, 12, true, 0.2f, 0.75f);
        }
        else if (objType == typeof(Planet.Anomaly))
        {
          string anomDesc = "";
          // For a research anomaly, rpObject is treated as the current Technology: if its points
          // already reach its cost, the text says it completes next turn, otherwise it shows the
          // amount gained. With a null rpObject the description stays empty.
          if (((Planet.Anomaly)planetObject).type == Planet.Anomaly.AnomalyType.Research)
          {
            //get the tech and modify the blurb
            if (rpObject != null)
            {
              Technology t = (Technology)rpObject;
              if (t != null && t.researchPoints >= t.researchPointCost)
              {
                anomDesc = ((Planet.Anomaly)planetObject).description + ", providing enough research points toward " + t.name + " to complete it next turn!";
              }
              else if (t != null)
              {
                anomDesc = ((Planet.Anomaly)planetObject).description + ", providing " + ((Planet.Anomaly)planetObject).amount + " of research points toward " + t.name;
              }
              else
              {
                anomDesc = ((Planet.Anomaly)planetObject).description + ", however no research is currently underway.";
              }
            }
          }
          else
          {
            anomDesc = ((Planet.Anomaly)planetObject).description ?? "";
          }

          planetString = planetString.Replace("%anomName%", ((Planet.Anomaly)planetObject).name);
          titleString = titleString.Replace("%anomName%", ((Planet.Anomaly)planetObject).name);
          planetString = planetString.Replace("%anomDesc%", anomDesc);
          titleString = titleString.Replace("%anomDesc%", anomDesc);
          AddTitle(titleString, 16, true);
          AddText(planetString, 12, true, 0.2f, 0.75f);
        }
        else if (objType == typeof(Deposit))
        {
          Deposit deposit = (Deposit)planetObject;
          string depositType = "";
          // Maps the deposit type to a phrase with an article for %deposit%; a type not listed
          // leaves it empty. %depositName% and %depositDesc% come from tables indexed by the
          // type's integer value.
          if (deposit.type == Deposit.DepositType.AncientRuins)
          {
            depositType = "An Ancient Ruin";
          }
          if (deposit.type == Deposit.DepositType.Coal)
          {
            depositType = "A Coal deposit";
          }
          if (deposit.type == Deposit.DepositType.CoffeeBeans)
          {
            depositType = "A Coffee Plant";
          }
          if (deposit.type == Deposit.DepositType.CoralMetal)
          {
            depositType = "A Coral deposit";
          }
          if (deposit.type == Deposit.DepositType.CrashedShip)
          {
            depositType = "A Crashed Ship";
          }
          if (deposit.type == Deposit.DepositType.Crystals)
          {
            depositType = "A Crystal deposit";
          }
          if (deposit.type == Deposit.DepositType.ExcavatedRuins)
          {
            depositType = "An Excavated Ruin";
          }
          if (deposit.type == Deposit.DepositType.ExcavatedRuins2)
          {
            depositType = "An Excavated Ruin";
          }
          if (deposit.type == Deposit.DepositType.ExcavatedShip)
          {
            depositType = "An Excavated Ship";
          }
          if (deposit.type == Deposit.DepositType.Fish)
          {
            depositType = "A cluster of Fish";
          }
          if (deposit.type == Deposit.DepositType.Food)
          {
            depositType = "A patch of Fertile Soil";
          }
          if (deposit.type == Deposit.DepositType.Cactus)
          {
            depositType = "A plot of Cactus plants";
          }
          if (deposit.type == Deposit.DepositType.GasAmmonia)
          {
            depositType = "A pocket of Ammonia";
          }
          if (deposit.type == Deposit.DepositType.GasMethane)
          {
            depositType = "A pocket of Methane";
          }
          if (deposit.type == Deposit.DepositType.GasXenon)
          {
            depositType = "A pocket of Xenon";
          }
          if (deposit.type == Deposit.DepositType.GeothermalVent)
          {
            depositType = "A Geothermal Vent";
          }
          if (deposit.type == Deposit.DepositType.GoldDeposits)
          {
            depositType = "A Gold deposit";
          }
          if (deposit.type == Deposit.DepositType.Helium3)
          {
            depositType = "A pocket of Helium-3";
          }
          if (deposit.type == Deposit.DepositType.LandAnimals)
          {
            depositType = "A herd of Land Animals";
          }
          if (deposit.type == Deposit.DepositType.Neodymium)
          {
            depositType = "A Neodymium deposit";
          }
          if (deposit.type == Deposit.DepositType.Ore)
          {
            depositType = "An Ore deposit";
          }
          if (deposit.type == Deposit.DepositType.OreDepleted)
          {
            depositType = "A depleted Ore deposit";
          }
          if (deposit.type == Deposit.DepositType.Osmium)
          {
            depositType = "An Osmium deposit";
          }
          if (deposit.type == Deposit.DepositType.Research)
          {
            depositType = "An item of scientific interest";
          }
          if (deposit.type == Deposit.DepositType.Uranium)
          {
            depositType = "A Uranium deposit";
          }
          planetString = planetString.Replace("%depositName%", Deposit.name[(int)deposit.type]);
          planetString = planetString.Replace("%depositDesc%", Deposit.description[(int)deposit.type]);
          planetString = planetString.Replace("%deposit%", depositType);
          titleString = titleString.Replace("%depositName%", Deposit.name[(int)deposit.type]);
          titleString = titleString.Replace("%depositDesc%", Deposit.description[(int)deposit.type]);
          titleString = titleString.Replace("%deposit%", depositType);
          AddTitle(titleString, 16, true);
          AddText(planetString, 12, true, 0.2f, 0.75f);
          openPlanetZoomToDeposit = deposit;

          // A 32-pixel type icon inset one spacing from the planet icon's corner. It goes into
          // unclickableImages, which Draw paints after the main images, so it appears on top.
          Rectangle r1 = new Rectangle(r.X + spacing, r.Y + spacing, (int)(32 * Shared.uiScale), (int)(32 * Shared.uiScale));
          if (deposit.type == Deposit.DepositType.AncientRuins)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.ancientruinsIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Coal)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.coalIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.CoffeeBeans)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.coffeebeanIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.CoralMetal)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.coralIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.CrashedShip)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.crashedshipIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Crystals)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.crystalsIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.ExcavatedRuins)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.ancientruinsIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.ExcavatedRuins2)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.ancientruinsIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.ExcavatedShip)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.ancientruinsIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Fish)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.fishIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Food)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.foodIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Cactus)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.cactusIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.GasAmmonia)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.gasAmmoniaIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.GasMethane)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.gasMethaneIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.GasXenon)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.gasXenonIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.GeothermalVent)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.geothermalIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.GoldDeposits)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.golddepositsIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Helium3)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.heliumIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.LandAnimals)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.landanimalsIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Neodymium)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.neodymiumIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Ore)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.mineralIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.OreDepleted)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.mineralIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Osmium)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.osmiumIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Research)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.researchIcon, r1));
          }
          if (deposit.type == Deposit.DepositType.Uranium)
          {
            unclickableImages.Add(new ColouredUIElement(PlanetScreen.instance.uraniumIcon, r1));
          }
        }
        else if (objType == typeof(Colony))
        {
          AddTitle(titleString, 16, true);
          AddText(planetString, 12, true, 0.2f, 0.75f);
          openPlanetZoomToColony = (Colony)planetObject;
        }
      }

      // The confirm tag is CONFIRM, which the OpenPlanet branch of ExecuteButton needs, together
      // with planetOpen.
      AddButtons("Open Planet", "Close");
    }

    /// <summary>
    /// Star notice: shows the star icon, fills %starName%, and stores the star so that confirming
    /// opens its system window.
    /// </summary>
    internal void AddOpenStar(Planet planet, string title, string message, Star star)
    {
      starOpen = star;

      popupType = MainUI.PopupInfo.PopupType.OpenStar;

      int spacing = (int)(10 * Shared.uiScale);
      Texture2D icon;
      icon = MainUI.tooltips.tooltip.starIcon;
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));

      string planetString = message.Replace("%starName%", star.name);
      string titleString = title.Replace("%starName%", star.name);

      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);

      AddButtons("Open System", "Close");
    }

    /// <summary>
    /// Notice that opens a menu panel on confirm. When a technology is given, the selected panel is
    /// treated as a ResearchPanel for its images, so selpanel must point at one, and %techName% and
    /// %techDesc% are filled in. The button label names the menu by comparing the dropdown with the
    /// five MainUI menus.
    /// </summary>
    internal void AddOpenMenu(MenuDropdown menuDropdown, int selpanel, string title, string message, Technology technology)
    {
      menuOpen = menuDropdown;
      panelOpen = selpanel;

      Panel panel = menuDropdown.panels[selpanel];

      popupType = MainUI.PopupInfo.PopupType.OpenMenu;

      int spacing = (int)(10 * Shared.uiScale);
      string messageString = message;
      string titleString = title;

      if (technology != null)
      {
        Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5,
          (int)(Shared.uiScale * ((ResearchPanel)panel).blankTechImage.Width * 0.5f),
          (int)(Shared.uiScale * ((ResearchPanel)panel).blankTechImage.Height * 0.5f));
        AddImage(new ColouredUIElement(((ResearchPanel)panel).blankTechImage, r), false, new Vector2(0.075f, 0.1f));

        bool found = false;
        for (int i = 0; i < ((ResearchPanel)panel).techFields.Count; i++)
        {
          for (int j = 0; j < ((ResearchPanel)panel).techFields[i].Count; j++)
          {
            if (!found)
            {
              AddImage(new ColouredUIElement(((ResearchPanel)panel).techImages[i][j], r), false, new Vector2(0.075f, 0.1f));
            }
          }
        }
        if (!found)
        {
          AddImage(new ColouredUIElement(((ResearchPanel)panel).blankTechImage, r), false, new Vector2(0.075f, 0.1f));
        }

        messageString = messageString.Replace("%techName%", technology.name);
        titleString = titleString.Replace("%techName%", technology.name);
        messageString = messageString.Replace("%techDesc%", technology.description);
      }

      AddTitle(titleString, 16, true);
      AddText(messageString, 12, true, 0.2f, 0.75f);

      // An unrecognised dropdown leaves the name empty, giving the label "Open ".
      string menuName = "";
      if (menuDropdown == MainUI.menuMenu)
      {
        menuName = "Options Menu";
      }
      if (menuDropdown == MainUI.coloniesMenu)
      {
        menuName = "Empire Menu";
      }
      if (menuDropdown == MainUI.researchMenu)
      {
        menuName = "Research";
      }
      if (menuDropdown == MainUI.fleetMenu)
      {
        menuName = "Fleet Menu";
      }
      if (menuDropdown == MainUI.diplomacyMenu)
      {
        menuName = "Diplomacy";
      }

      AddButtons("Open " + menuName, "Close");
    }

    /// <summary>
    /// Money notice. The confirm button that opens the tax window is shown only when the player's
    /// race has the Robotic archetype; otherwise only Close appears.
    /// </summary>
    internal void AddOpenTaxWindow(string title, string message)
    {
      popupType = MainUI.PopupInfo.PopupType.OpenTaxWindow;

      int spacing = (int)(10 * Shared.uiScale);
      Texture2D icon;
      icon = MainUI.moneyIcon.whiteImage;
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5,
        (int)(Shared.uiScale * MainUI.moneyIcon.whiteImage.Width),
        (int)(Shared.uiScale * MainUI.moneyIcon.whiteImage.Height));
      AddImage(new ColouredUIElement(MainUI.moneyIcon.whiteImage, r), false, new Vector2(0.075f, 0.1f));

      Rectangle r2 = new Rectangle(r.Left, r.Bottom - spacing * 3, r.Width, spacing * 3);

      string messageString = message;
      string titleString = title;

      AddTitle(titleString, 16, true);
      AddText(messageString, 12, true, 0.2f, 0.75f);

      if (Level.races[Level.myRace].archetype == Race.Archetype.Robotic)
      {
        AddButtons("Open Tax Window", "Close");
      }
      else
      {
        AddButtons("", "Close");
      }
    }

    /// <summary>
    /// Attack warning for a planet. Ships on each side are counted by class, and ships with no
    /// weapons are counted apart and left out of the text. Each side becomes a phrase such as "2
    /// frigates, 1 cruiser and 3 titans" that fills %attack% and %defense%. The buttons offer
    /// manual or automatic combat only when real ships defend.
    /// </summary>
    internal void AddPlanetAttacked(Planet planet, string title, string message, List<Ship> attackingFleet, List<Ship> defendingFleet, int attackingRaceID)
    {
      planetAttackDefenseFleet = defendingFleet;
      planetAttackAttackFleet = attackingFleet;
      planetAttacked = planet;

      popupType = MainUI.PopupInfo.PopupType.PlanetAttacked;

      int spacing = (int)(10 * Shared.uiScale);
      Texture2D icon;
      icon = MainUI.tooltips.tooltip.planetIcons[(int)planet.environmentType];
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));

      string attackString = "", defenceString, winString, planetString = message, titleString = title;
      int frigate = 0, cruiser = 0, battleship = 0, titan = 0, unarmed = 0;
      for (int i = 0; i < planetAttackAttackFleet.Count; i++)
      {
        // A ship without weapons is counted as unarmed whatever its class, so it never reaches the
        // class checks.
        if (planetAttackAttackFleet[i].shipDesign.weaponsAttached.Count == 0)
          unarmed++;
        else if (planetAttackAttackFleet[i].shipClass == Ship.ShipClass.Frigate)
          frigate++;
        else if (planetAttackAttackFleet[i].shipClass == Ship.ShipClass.Cruiser)
          cruiser++;
        else if (planetAttackAttackFleet[i].shipClass == Ship.ShipClass.Battleship)
          battleship++;
        else if (planetAttackAttackFleet[i].shipClass == Ship.ShipClass.Titan)
          titan++;
      }
      string spacer = "";
      if (frigate > 0)
      {
        attackString += frigate + " frigate";
        if (frigate > 1)
          attackString += "s";
        // Parts are joined with a %spacer% marker so that the last join can later become " and "
        // and the others ", ".
        spacer = "%spacer%";
      }
      if (cruiser > 0)
      {
        attackString += spacer + cruiser + " cruiser";
        if (cruiser > 1)
          attackString += "s";
        spacer = "%spacer%";
      }
      if (battleship > 0)
      {
        attackString += spacer + battleship + " battleship";
        if (battleship > 1)
          attackString += "s";
        spacer = "%spacer%";
      }
      if (titan > 0)
      {
        attackString += spacer + titan + " titan";
        if (titan > 1)
          attackString += "s";
        spacer = "%spacer%";
      }
      // A side with only unarmed ships, or none, reads "no ships".
      if (titan == 0 && battleship == 0 && cruiser == 0 && frigate == 0)
      {
        attackString = "no ships";
      }

      // The last marker's leading % becomes $, and the next two replacements turn it into " and "
      // and the rest into ", ". Example: "2 frigates%spacer%1 cruiser%spacer%3 titans" becomes "2
      // frigates, 1 cruiser and 3 titans".
      int index = attackString.LastIndexOf("%spacer%");
      if (index > 0)
            {
              attackString = attackString.Substring(0, index) + "$" + attackString.Substring(index + 1, attackString.Length - (index + 1));
            }
      attackString = attackString.Replace("$spacer%", " and ");
      attackString = attackString.Replace("%spacer%", ", ");

      defenceString = "";
      int frigateD = 0, cruiserD = 0, battleshipD = 0, titanD = 0, unarmedD = 0;
      for (int i = 0; i < planetAttackDefenseFleet.Count; i++)
      {
        if (planetAttackDefenseFleet[i].shipDesign.weaponsAttached.Count == 0)
          unarmedD++;
        else if (planetAttackDefenseFleet[i].shipClass == Ship.ShipClass.Frigate)
          frigateD++;
        else if (planetAttackDefenseFleet[i].shipClass == Ship.ShipClass.Cruiser)
          cruiserD++;
        else if (planetAttackDefenseFleet[i].shipClass == Ship.ShipClass.Battleship)
          battleshipD++;
        else if (planetAttackDefenseFleet[i].shipClass == Ship.ShipClass.Titan)
          titanD++;
      }
      string spacerD = "";
      if (frigateD > 0)
      {
        defenceString += frigateD + " frigate";
        if (frigateD > 1)
          defenceString += "s";
        spacerD = "%spacer%";
      }
      if (cruiserD > 0)
      {
        defenceString += spacerD + cruiserD + " cruiser";
        if (cruiserD > 1)
          defenceString += "s";
        spacerD = "%spacer%";
      }
      if (battleshipD > 0)
      {
        defenceString += spacerD + battleshipD + " battleship";
        if (battleshipD > 1)
          defenceString += "s";
        spacerD = "%spacer%";
      }
      if (titanD > 0)
      {
        defenceString += spacerD + titanD + " titan";
        if (titanD > 1)
          defenceString += "s";
        spacerD = "%spacer%";
      }
      if (titanD == 0 && battleshipD == 0 && cruiserD == 0 && frigateD == 0)
      {
        defenceString = "no ships";
      }

      // Same last-marker trick for the defending side.
      int indexD = defenceString.LastIndexOf("%spacer%");
      if (indexD > 0)
      {
        defenceString = defenceString.Substring(0, indexD) + "$" + defenceString.Substring(indexD + 1, defenceString.Length - (indexD + 1));
      }
      defenceString = defenceString.Replace("$spacer%", " and ");
      defenceString = defenceString.Replace("%spacer%", ", ");

      // The %chance% placeholder is always filled with this fixed text.
      string fullchance = "?? %";
      planetString = message.Replace("%planet%", planet.name);
      titleString = title.Replace("%planet%", planet.name);
      planetString = planetString.Replace("%enemy%", Level.races[attackingRaceID].properName);
      titleString = titleString.Replace("%enemy%", Level.races[attackingRaceID].properName);
      planetString = planetString.Replace("%attack%", attackString);
      planetString = planetString.Replace("%defense%", defenceString);
      planetString = planetString.Replace("%chance%", fullchance);
      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);
      // The combat choice appears only when the defending list has ships and is not a single ship
      // flagged as the planet itself. Otherwise only OK appears, with a null tag, so pressing it
      // does nothing beyond closing.
      bool isNotPlanet = defendingFleet.Count > 0;

      if (defendingFleet.Count == 1)
      {
        if (defendingFleet[0].isPlanet)
        {
          isNotPlanet = false;
        }
      }

      if (isNotPlanet)
      {
        AddLeftButton("Fleet Combat", DialogResult.CONFIRM);
        AddRightButton("Auto-Resolve", DialogResult.DECLINE);
      }
      else
      {
        AddRightButton("OK", null);
      }
    }

    /// <summary>
    /// Rift notice: stores the rift and fleets, fills %turns% with riftOpenTurns minus one, and
    /// shows a single OK tagged DECLINE, which the RiftInvestigate branch ignores.
    /// </summary>
    internal void AddRiftInvestigation(TemporalRift rift, string title, string message, List<Ship> attackingFleet, List<Ship> defendingFleet)
    {
      riftAttackDefenseFleet = defendingFleet;
      riftAttackAttackFleet = attackingFleet;
      riftAttacked = rift;

      popupType = MainUI.PopupInfo.PopupType.RiftInvestigate;

      int spacing = (int)(10 * Shared.uiScale);
      Texture2D icon;
      icon = Star.Special.icons[0];
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));
      string planetString = message.Replace("%turns%", "" + (rift.riftOpenTurns - 1));
      string titleString = title.Replace("%turns%", "" + (rift.riftOpenTurns - 1));
      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);

      AddRightButton("OK", DialogResult.DECLINE);
    }

    /// <summary>
    /// Summary after an auto-resolved battle. Destroyed ships on each side are counted by class,
    /// unarmed ones again left out, and listed with commas and plural names. %enemy% is the race
    /// other than the player: the defender when the player attacked, otherwise the attacker.
    /// </summary>
    internal void AddFleetCombatAutoResolveResults(Race attacker, Race defender, List<Ship> attackingShipsDestroyed, List<Ship> defendingShipsDestroyed, bool attackerWon, string title, string message)
    {
      popupType = MainUI.PopupInfo.PopupType.FleetCombatResolveResults;

      bool defenderLost = defender.number == Level.myRace && !attackerWon;
      bool defenderWon = defender.number == Level.myRace && attackerWon;
      bool attackerWin = attacker.number == Level.myRace && attackerWon;
      bool attackerlost = attacker.number == Level.myRace && !attackerWon;

      // Defaults to the attacker and switches to the defender when the player is the attacker.
      Race other = attacker;
      if (attacker.number == Level.myRace)
        other = defender;

      int spacing = (int)(10 * Shared.uiScale);
      Texture2D icon;
      icon = MainUI.commandIcon.whiteImage;
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));
      string attackString = "";
      int frigate = 0, cruiser = 0, battleship = 0, titan = 0, unarmed = 0;
      for (int i = 0; i < attackingShipsDestroyed.Count; i++)
      {
        if (attackingShipsDestroyed[i].shipDesign.weaponsAttached.Count == 0)
          unarmed++;
        else if (attackingShipsDestroyed[i].shipClass == Ship.ShipClass.Frigate)
          frigate++;
        else if (attackingShipsDestroyed[i].shipClass == Ship.ShipClass.Cruiser)
          cruiser++;
        else if (attackingShipsDestroyed[i].shipClass == Ship.ShipClass.Battleship)
          battleship++;
        else if (attackingShipsDestroyed[i].shipClass == Ship.ShipClass.Titan)
          titan++;
      }
      if (frigate > 0)
      {
        attackString += frigate + " frigates";
      }
      if (cruiser > 0)
      {
        attackString += ", " + cruiser + " cruisers";
      }
      if (battleship > 0)
      {
        attackString += ", " + battleship + " battleships";
      }
      if (titan > 0)
      {
        attackString += ", " + titan + " titans";
      }
      if (titan == 0 && battleship == 0 && cruiser == 0 && frigate == 0)
      {
        attackString = "no ships";
      }
      string defenceString = "";
      int frigateD = 0, cruiserD = 0, battleshipD = 0, titanD = 0, unarmedD = 0;
      for (int i = 0; i < defendingShipsDestroyed.Count; i++)
      {
        if (defendingShipsDestroyed[i].shipDesign.weaponsAttached.Count == 0)
          unarmedD++;
        else if (defendingShipsDestroyed[i].shipClass == Ship.ShipClass.Frigate)
          frigateD++;
        else if (defendingShipsDestroyed[i].shipClass == Ship.ShipClass.Cruiser)
          cruiserD++;
        else if (defendingShipsDestroyed[i].shipClass == Ship.ShipClass.Battleship)
          battleshipD++;
        else if (defendingShipsDestroyed[i].shipClass == Ship.ShipClass.Titan)
          titanD++;
      }
      if (frigateD > 0)
      {
        defenceString += frigateD + " frigates";
      }
      if (cruiserD > 0)
      {
        defenceString += ", " + cruiserD + " cruisers";
      }
      if (battleshipD > 0)
      {
        defenceString += ", " + battleshipD + " battleships";
      }
      if (titanD > 0)
      {
        defenceString += ", " + titanD + " titans";
      }
      if (titanD == 0 && battleshipD == 0 && cruiserD == 0 && frigateD == 0)
      {
        defenceString = "no ships";
      }

      string planetString = message.Replace("%enemy%", other.properName);
      string titleString = title.Replace("%enemy%", other.properName);
      planetString = planetString.Replace("%attack%", attackString);
      planetString = planetString.Replace("%defense%", defenceString);
      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);

      // The result popup type has no branch in ExecuteButton, so OK only closes it.
      AddRightButton("OK", DialogResult.CLOSE);
    }

    internal void AddTemporalRiftInRange(TemporalRift rift, string title, string message)
    {
      // Basic type, so ExecuteButton returns before any action and OK only closes the notice.
      popupType = MainUI.PopupInfo.PopupType.Basic;

      int spacing = (int)(10 * Shared.uiScale);
      Texture2D icon;
      icon = Star.Special.icons[10];
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));
      string planetString = message.Replace("%turns%", "" + rift.numberofTurnsUntilOpen);
      string titleString = title.Replace("%turns%", "" + rift.numberofTurnsUntilOpen);
      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);
      AddButtons("", "OK");
    }

    /// <summary>
    /// Asks before deleting a save; the slot is stored for the SaveGameDelete branch, which deletes
    /// it on Yes.
    /// </summary>
    internal void AddDeleteSaveGame(string title, string message, int slotnumber)
    {
      popupType = MainUI.PopupInfo.PopupType.SaveGameDelete;
      saveGameSlotNumberDelete = slotnumber;

      int spacing = (int)(10 * Shared.uiScale);
      ColouredUIElement save = new ColouredUIElement("RadialMenus\\Planet Info Button", 0, 0, 0, 0);
      Texture2D icon = save.whiteImage;
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));
      string planetString = message;
      string titleString = title;
      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);
      AddButtons("Yes", "Cancel");
    }

    /// <summary>
    /// First step of overwriting a save: Yes queues a second confirmation popup for the same slot
    /// instead of saving.
    /// </summary>
    internal void AddOverwriteSaveGame(string title, string message, int slotnumber)
    {
      popupType = MainUI.PopupInfo.PopupType.SaveGameOverwrite;
      saveGameSlotNumberOverwrite = slotnumber;

      int spacing = (int)(10 * Shared.uiScale);
      ColouredUIElement save = new ColouredUIElement("RadialMenus\\Planet Info Button", 0, 0, 0, 0);
      Texture2D icon = save.whiteImage;
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));
      string planetString = message;
      string titleString = title;
      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);
      AddButtons("Yes", "Cancel");
    }

    /// <summary>
    /// Name-entry step of an overwrite: confirm saves under "Save" plus the slot with the typed
    /// name. This method does not call AddTypingArea, so the caller adds the typing area for the
    /// name to be entered.
    /// </summary>
    internal void AddOverwriteSaveGameName(string title, string message, int slotnumber)
    {
      popupType = MainUI.PopupInfo.PopupType.SaveGameOverwriteName;
      saveGameSlotNumberOverwrite = slotnumber;

      int spacing = (int)(10 * Shared.uiScale);
      ColouredUIElement save = new ColouredUIElement("RadialMenus\\Planet Info Button", 0, 0, 0, 0);
      Texture2D icon = save.whiteImage;
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));
      string planetString = message;
      string titleString = title;
      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);
      AddButtons("Confirm", "Cancel");
    }

    /// <summary>
    /// Used in Draw only, as the period of the caret blink, not as an input limit.
    /// </summary>
    const int MAX_STRING_LENGTH = 30;
    /// <summary>
    /// Read by the RenamePlanet branch of ExecuteButton, which writes the typed name into it.
    /// </summary>
    public Planet planetToRename;

    /// <summary>
    /// Rename prompt: shows the current name as the body text and stores the planet; confirming
    /// replaces its name with the typed text, capped at 14 characters.
    /// </summary>
    public void AddRenamePlanet(string title, Planet planet)
    {
      popupType = MainUI.PopupInfo.PopupType.RenamePlanet;
      planetToRename = planet;

      int spacing = (int)(10 * Shared.uiScale);
      ColouredUIElement save = new ColouredUIElement("RadialMenus\\Planet Info Button", 0, 0, 0, 0);
      Texture2D icon = save.whiteImage;
      Rectangle r = new Rectangle(background.finalBounds.X + spacing * 4, background.finalBounds.Y + spacing * 5, (int)(128 * Shared.uiScale), (int)(128 * Shared.uiScale));
      AddImage(new ColouredUIElement(icon, r), false, new Vector2(0.075f, 0.1f));
      string planetString = planetToRename.name;
      string titleString = title;
      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);
      AddButtons("Confirm", "Cancel");
    }

    /// <summary>
    /// Space-battle notice between two fleets. %star% comes from the defending fleet's startStar,
    /// and %attacker% and %defender% from the fleets' owners. Confirm starts manual combat and the
    /// right-hand button auto-resolves it.
    /// </summary>
    internal void AddAttackInSpace(Fleet attackInSpaceAttackFleet, Fleet attackInSpaceDefenseFleet, string title, string description)
    {
      this.attackInSpaceDefenseFleet = attackInSpaceDefenseFleet;
      this.attackInSpaceAttackFleet = attackInSpaceAttackFleet;
      this.attackInSpace = true;
      popupType = MainUI.PopupInfo.PopupType.AttackInSpace;

      int spacing = (int)(10 * Shared.uiScale);
      string planetString = description.Replace("%star%", Level.galaxy.stars[attackInSpaceDefenseFleet.startStar].name);
      string titleString = title.Replace("%star%", Level.galaxy.stars[attackInSpaceDefenseFleet.startStar].name);

      planetString = planetString.Replace("%attacker%", Level.races[attackInSpaceAttackFleet.owner].properName);
      titleString = titleString.Replace("%attacker%", Level.races[attackInSpaceAttackFleet.owner].properName);

      planetString = planetString.Replace("%defender%", Level.races[attackInSpaceDefenseFleet.owner].properName);
      titleString = titleString.Replace("%defender%", Level.races[attackInSpaceDefenseFleet.owner].properName);

      AddTitle(titleString, 16, true);
      AddText(planetString, 12, true, 0.2f, 0.75f);
      AddLeftButton("Fleet Combat", DialogResult.CONFIRM);
      AddRightButton("Auto-Resolve", DialogResult.DECLINE);
    }
  }
}
