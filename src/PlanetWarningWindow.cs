/*
 * Shows a centred warning box about a planet, with one button that jumps to whatever raised the
 * warning and one that closes it. The constructor records the star, the planet index and a source
 * object. HandleInput turns a click release on the go-to button into a planet switch, or into a
 * GalaxyScreen.OpenPlanet call, followed by a zoom chosen by the source object's runtime type, and
 * then closes the window. Draw adds the buttons and text only once the window is activated and has
 * stopped animating.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace Predestination
{
	public class PlanetWarningWindow : Window
	{
		/// <summary>
		/// What the go-to button zooms to: a Colony, Vector3, Deposit or Infrastructure gets a
		/// matching zoom; any other value, null included, only switches to or opens the planet.
		/// </summary>
		private object source;
		private Planet planet;
		private Star star;
		private int planetInt;
		public ColouredUIElement background;
		public ColouredUIElement goToButton;
		public ColouredUIElement closeButton;
		private string title;
		private string text;

		/// <summary>
		/// The base rectangle centres a 600 by 400 box scaled by uiScale; with uiScale 1 on a 1920
		/// by 1080 screen it starts at (660, 340).
		/// </summary>
		public PlanetWarningWindow(string title, string text, object sourceobject, string buttonText, Star sourceStar, int sourcePlanet) : base("Ship", GameOptions.screenWidth / 2 - (int)(Shared.uiScale * 300f), GameOptions.screenHeight / 2 - (int)(Shared.uiScale * 200f), (int)(Shared.uiScale * 600f), (int)(Shared.uiScale * 400f))
		{
			this.title = title;
			this.text = text;
			// These locals repeat the base call's arithmetic so the buttons can be placed relative
			// to the window; they must stay in step with it.
			int xcoord = GameOptions.screenWidth / 2 - (int)(Shared.uiScale * 300f);
			int ycoord = GameOptions.screenHeight / 2 - (int)(Shared.uiScale * 200f);
			int windowWidth = (int)(Shared.uiScale * 600f);
			int windowHeight = (int)(Shared.uiScale * 400f);
			// Buttons anchor at 2/7 and 5/7 of the width along the bottom edge and are lifted by
			// their own height; for width 600, integer division gives x+171 for go-to and x+429
			// for Close.
			this.goToButton = new ColouredUIElement("PlanetScreen\\Warning Window Buttons", xcoord + 2 * windowWidth / 7, ycoord + windowHeight);
			this.goToButton.MoveBy(0, -goToButton.bounds.Height);
			this.goToButton.Centre();
			this.goToButton.AddText(10, buttonText, new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);
			this.closeButton = new ColouredUIElement("PlanetScreen\\Warning Window Buttons", xcoord + windowWidth - 2 * windowWidth / 7, ycoord + windowHeight);
			this.closeButton.MoveBy(0, -closeButton.bounds.Height);
			this.closeButton.Centre();
			this.closeButton.AddText(10, "Close", new Color(0.7f, 0.7f, 0.7f, 1f), Color.White);
			this.source = sourceobject;
			this.planet = sourceStar.planets[sourcePlanet];
			this.star = sourceStar;
			this.planetInt = sourcePlanet;
			// With no source there is nothing to zoom to, so the button is greyed while the planet
			// screen is open; from the galaxy view it stays usable because it can still open the
			// planet.
			if (this.source == null && PlanetScreen.instance.IsActive)
			{
				this.goToButton.GrayOut();
			}
		}

		public override int HandleInput(bool click, bool clickRelease, bool rightclick, bool rightmousedown, bool leftmousedown, int x, int y, int xdif, int ydif)
		{
			// Marks the click as handled by a menu when it lands anywhere inside the window.
			if (this.bounds.Contains(x, y) && (click || leftmousedown || rightclick || rightmousedown))
			{
				Shared.interactedWithMenu = true;
			}
			if (clickRelease && this.closeButton.bounds.Contains(x, y))
			{
				this.Close(GameOptions.timerWindowAnimationFrames);
			}
			if (clickRelease && this.goToButton.bounds.Contains(x, y))
			{
				if (PlanetScreen.instance.IsActive)
				{
					// Compares planet references; SetPlanet runs only when the planet screen is
					// showing a different planet object.
					if (PlanetScreen.instance.planet != this.planet)
					{
						PlanetScreen.instance.SetPlanet(this.star.starNumber, this.planetInt);
					}
					if (this.source is Colony)
					{
						PlanetScreen.instance.ZoomToColony((Colony)this.source);
					}
					else if (this.source is Vector3)
					{
						PlanetScreen.instance.ZoomToLocation((Vector3)this.source, 2, -1);
					}
					else if (this.source is Deposit)
					{
						PlanetScreen.instance.ZoomToLocation(((Deposit)this.source).sq, 1);
					}
					else if (this.source is Infrastructure)
					{
						PlanetScreen.instance.ZoomToInfrastructure((Infrastructure)this.source);
					}
				}
				else
				{
					// OpenPlanet comes first so the PlanetScreen zoom calls that follow act on the
					// requested planet; the colony zoom here passes an extra argument of 1, which
					// the already-open path does not.
					GalaxyScreen.instance.OpenPlanet(this.star.starNumber, this.planetInt);
					if (this.source is Colony)
					{
						PlanetScreen.instance.ZoomToColony((Colony)this.source, 1);
					}
					else if (this.source is Vector3)
					{
						PlanetScreen.instance.ZoomToLocation((Vector3)this.source, 2, -1);
					}
					else if (this.source is Deposit)
					{
						PlanetScreen.instance.ZoomToLocation(((Deposit)this.source).sq, 1);
					}
					else if (this.source is Infrastructure)
					{
						PlanetScreen.instance.ZoomToInfrastructure((Infrastructure)this.source);
					}
				}
				// Runs after either branch, so the window closes once the jump is made.
				this.Close(GameOptions.timerWindowAnimationFrames);
			}
			return base.HandleInput(click, clickRelease, rightclick, rightmousedown, leftmousedown, x, y, xdif, ydif);
		}

		public override void Close(int frames)
		{
			// Animates toward a zero-size rectangle at the centre of finalBounds, so the window
			// collapses into its middle.
			Rectangle nextBounds = new Rectangle(this.finalBounds.Center.X, this.finalBounds.Center.Y, 0, 0);
			AnimateTo(frames, nextBounds);
			this.closing = true;
		}

		public override void Draw(Color white, Color uiColour)
		{
			base.Draw(white, uiColour);
			// Contents are laid out from finalBounds, not the animated bounds, so they are held
			// back until the animation ends.
			if (this.activated && !this.animating)
			{
				this.closeButton.Draw(0);
				this.goToButton.Draw(0);
				// Text area is inset by a tenth on each side; for 600 by 400 that is x+60, y+40,
				// 480 by 320.
				Rectangle textBounds = new Rectangle(this.finalBounds.X + this.finalBounds.Width / 10, this.finalBounds.Y + this.finalBounds.Height / 10, this.finalBounds.Width - this.finalBounds.Width / 10 * 2, this.finalBounds.Height - this.finalBounds.Height / 10 * 2);
				Shared.DrawTextInBox(14, this.title, textBounds, Color.White);
				// Body text starts two title heights below the top of that area.
				textBounds.Offset(0, (int)(Shared.MeasureString(14, this.title).Y * 2f));
				Shared.DrawTextInBox(12, this.text, textBounds, Color.White);
			}
		}

		/// <summary>
		/// These three overloads pass straight through to Window's Intersects.
		/// </summary>
		public bool Intersects(Rectangle rectangle)
		{
			return base.Intersects(rectangle);
		}

		public bool Intersects(int x, int y)
		{
			return base.Intersects(x, y);
		}

		public bool Intersects(Window windowIn)
		{
			return base.Intersects(windowIn);
		}
	}
}
