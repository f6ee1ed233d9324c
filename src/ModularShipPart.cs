/*
 * Models one node of a modular ship as a tree of parts, where each part keeps its offset and
 * rotation relative to its parent, its own child list, its mirror and flip settings and its costs.
 * Load builds a template part from a key=value text definition and loads its model and textures
 * through the shared content manager. Attach, Clone and the ID methods then build, copy and number
 * part trees within a ship, with IDs taken from and returned to the ship's per-hull pool. World
 * placement is never stored: GetPosition and GetRotation walk up the parent chain on each call.
 * The draw methods use that placement, draw one or more mirrored copies of the model, and then
 * recurse into the children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Predestination
{
[Serializable]
public class ModularShipPart
{
    /// <summary>
    /// Quarter turn (-90 degrees) about Vector3.Up. The draw methods apply it to each part's
    /// position and rotation before the ship rotation.
    /// </summary>
    public static Quaternion correctionQuat = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(-90));

    /// <summary>
    /// Excluded from serialization, so a deserialized part has a null model until Regenerate
    /// assigns one. DrawFleetCombat and DrawWithShader return early while it is null.
    /// </summary>
    [NonSerialized] public ModularShipModel shipModel;

    public int powerUsage;
    public int moneyCost;
    public int metalCost;
    public string name;
    public string modelFileName;
    public string module;
    public string weapon;
    public ShipPartType type;
    public Vector3 modelCenterPosition;
    public float modelScale;
    public Ship.ShipClass shipClass;
    /// <summary>
    /// Shared by every part. Both tree draw methods set it to 0 on entry.
    /// </summary>
    public static int getPositionEscapeCounter;
    public ModularShipPart parent;
    /// <summary>
    /// Direct children only; deeper parts are reached by recursing through each child's own list.
    /// </summary>
    public List<ModularShipPart> childParts;

    // Save relevant variables (relevant to ship?)
    public int partID;
    /// <summary>
    /// ID of the parent within the same hull. SetIDsRecursively and GetPartList overwrite it, and a
    /// root numbered by SetIDsRecursively gets -1.
    /// </summary>
    public int parentID;
    public Vector3 partScale;
    public Vector3 offsetPositionFromParent;
    public Quaternion defaultRotation;
    public Quaternion extraRotation;
    public bool unusable;
    public bool invisible;
    public bool baseHex;
    public bool verticalHull;
    public bool multiHull;

    /// <summary>
    /// Chooses which mirrored copies of a part get drawn. The draw methods treat DISABLE like None
    /// wherever they check flipAxis.
    /// </summary>
    public enum MirrorAxis
    {
        None = 0x00,
        LocalXAxis = 0x01,
        GlobalXAxis = 0x02,
        FlipXAxis = 0x03,
        DISABLE = 0x04
    }

    /// <summary>
    /// Mirror setting of this part alone; AttachChildPart sets it from the override it receives.
    /// </summary>
    public MirrorAxis mirrorAxis;
    /// <summary>
    /// Flip setting. RecursiveSetFlipAxis pushes it down to every descendant when the part is
    /// attached.
    /// </summary>
    public MirrorAxis flipAxis;

    public enum ShipPartType
    {
        None,
        Cosmetic,
        Engine,
        CrewQuarters,
        Module,
        Weapon
    }

    /// <summary>
    /// Starts a part with no children, zero offset, identity rotations and unit scale, which is the
    /// state of a part with no parent.
    /// </summary>
    public ModularShipPart()
    {
        childParts = new List<ModularShipPart>();
        offsetPositionFromParent = Vector3.Zero;
        defaultRotation = Quaternion.Identity;
        extraRotation = Quaternion.Identity;
        partScale = Vector3.One;
    }

    /// <summary>
    /// Builds a template part from the definition file at filename. Name and model folder default
    /// to the name of the file's directory, and keys in the file can override them. The model and
    /// its two textures are loaded from the race's "Ship Part Models" folder. The returned part has
    /// partID 0, so attaching it later attaches a copy.
    /// </summary>
    public static ModularShipPart Load(string filename, string racename)
    {
        var part = new ModularShipPart();
        var path = Path.GetDirectoryName(filename);
        var directory = new DirectoryInfo(path);
        part.modelFileName = directory.Name;
        part.name = directory.Name;

        var text = File.ReadAllText(filename);

        //Cross-platform newlines
        text = text.Replace("\r", "†");
        // Every CR and LF becomes the separator character. Collapsing doubled separators below
        // turns "\r\n" endings into a single break.
        text = text.Replace("\n", "†");
        text = text.Replace("\r", "†");
        text = text.Replace("\n", "†");
        // Each pass halves runs of separators. Any separators still left only produce empty lines,
        // which the loop skips.
        text = text.Replace("††", "†");
        text = text.Replace("††", "†");
        text = text.Replace("††", "†");
        text = text.Replace("††", "†");

        //No whitespaces
        text = text.Replace(" = ", "=");
        // Removes spaces around '=' so "Money Cost = 150" becomes "Money Cost=150". Spaces inside
        // the key are kept, so "money cost" still matches as a key.
        text = text.Replace(" = ", "=");
        text = text.Replace(" =", "=");
        text = text.Replace(" =", "=");
        text = text.Replace("= ", "=");
        text = text.Replace("= ", "=");

        var lines = text.Split('†');
        foreach (var line in lines)
        {
            // Empty lines and lines starting with "//" or "#" are ignored.
            if (line.Length > 0)
            {
                if (line.StartsWith("//") == true)
                {
                }
                else if (line.StartsWith("#") == true)
                {
                }
                else
                {
                    // Splits into key and value. Keys that take a value read tokens[1], so they
                    // need an '='. Flag keys such as "unusable" are set just by the key being
                    // present.
                    var tokens = line.Split('=');

                    // Keys are compared case-insensitively. When parsing fails, int.TryParse
                    // writes 0, so a bad number clears the field instead of keeping an earlier
                    // value.
                    if (tokens[0].ToLowerInvariant() == "money cost")
                    {
                        int.TryParse(tokens[1], NumberStyles.Any, CultureInfo.InvariantCulture, out part.moneyCost);
                    }

                    if (tokens[0].ToLowerInvariant() == "metal cost")
                    {
                        int.TryParse(tokens[1], NumberStyles.Any, CultureInfo.InvariantCulture, out part.metalCost);
                    }

                    if (tokens[0].ToLowerInvariant() == "power usage")
                    {
                        int.TryParse(tokens[1], NumberStyles.Any, CultureInfo.InvariantCulture, out part.powerUsage);
                    }

                    if (tokens[0].ToLowerInvariant() == "unusable")
                    {
                        part.unusable = true;
                    }

                    if (tokens[0].ToLowerInvariant() == "invisible")
                    {
                        part.invisible = true;
                    }

                    if (tokens[0].ToLowerInvariant() == "basehex")
                    {
                        part.baseHex = true;
                    }

                    if (tokens[0].ToLowerInvariant() == "verticalhull")
                    {
                        part.verticalHull = true;
                    }

                    if (tokens[0].ToLowerInvariant() == "multihull")
                    {
                        part.multiHull = true;
                    }

                    if (tokens[0].ToLowerInvariant() == "name")
                    {
                        part.name = tokens[1];
                    }

                    if (tokens[0].ToLowerInvariant() == "module")
                    {
                        part.module = tokens[1];
                    }

                    if (tokens[0].ToLowerInvariant() == "weapon")
                    {
                        part.weapon = tokens[1];
                    }

                    if (tokens[0].ToLowerInvariant() == "model")
                    {
                        part.modelFileName = tokens[1];
                    }

                    // The value must equal an enum name, ignoring case. An unknown name leaves the
                    // type at None.
                    if (tokens[0].ToLowerInvariant() == "type")
                    {
                        var shipPartType = ShipPartType.None;
                        foreach (ShipPartType myType in Enum.GetValues(typeof(ShipPartType)))
                        {
                            if (myType.ToString().ToLowerInvariant() == tokens[1].ToLowerInvariant())
                            {
                                shipPartType = myType;
                            }
                        }

                        part.type = shipPartType;
                    }

                    // An unknown class name falls back to Frigate.
                    if (tokens[0].ToLowerInvariant() == "class")
                    {
                        var shipClass = Ship.ShipClass.Frigate;
                        foreach (Ship.ShipClass myClass in Enum.GetValues(typeof(Ship.ShipClass)))
                        {
                            if (myClass.ToString().ToLowerInvariant() == tokens[1].ToLowerInvariant())
                            {
                                shipClass = myClass;
                            }
                        }

                        part.shipClass = shipClass;
                    }

                    if (tokens[0].ToLowerInvariant() == "default scale")
                    {
                        float.TryParse(tokens[1], NumberStyles.Any, CultureInfo.InvariantCulture,
                            out part.modelScale);
                    }

                    // Expects "x,y,z" with spaces stripped. Fewer than three comma-separated
                    // values fails on the missing index, and a value that does not parse becomes
                    // 0.
                    if (tokens[0].ToLowerInvariant() == "model center")
                    {
                        var positions = tokens[1].Replace(" ", "").Split(',');
                        var tempX = 0.0f;
                        var tempY = 0.0f;
                        var tempZ = 0.0f;
                        float.TryParse(positions[0], NumberStyles.Any, CultureInfo.InvariantCulture, out tempX);
                        float.TryParse(positions[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempY);
                        float.TryParse(positions[2], NumberStyles.Any, CultureInfo.InvariantCulture, out tempZ);
                        part.modelCenterPosition = new Vector3(tempX, tempY, tempZ);
                    }
                }
            }
        }

        // override
        if (part.module != null && part.module.Length > 0)
        {
            // A non-empty module or weapon entry replaces any "type" key. Weapon is checked
            // second, so a part that has both becomes a Weapon.
            part.type = ShipPartType.Module;
        }

        // override
        if (part.weapon != null && part.weapon.Length > 0)
        {
            part.type = ShipPartType.Weapon;
        }

        // Only base hex parts keep the costs and power usage read from the file. For all other
        // parts these come from their module or weapon, added up in MetalCost, MoneyCost and
        // PowerUsage.
        if (part.baseHex == false)
        {
            part.powerUsage = 0;
            part.moneyCost = 0;
            part.metalCost = 0;
        }

        // Content path, for example "Races\\<race>\\Ship Part Models\\<model>\\model". The
        // textures come from its "256" subfolder.
        var content = "Races\\" + racename + "\\Ship Part Models\\" + part.modelFileName + "\\";
        var modelPath = content + "model";
        var model = Shared.Content.Load<Model>(modelPath);
        var baseTexture = Shared.Content.Load<Texture2D>(content + "\\256\\DefaultMaterial_Base_Color");
        var normalTexture = Shared.Content.Load<Texture2D>(content + "\\256\\DefaultMaterial_Normal_DirectX");
        // Wraps the loaded model and textures together with the race and model name.
        part.shipModel = new ModularShipModel(ref model, ref baseTexture, ref normalTexture, racename,
            part.modelFileName);
        return part;
    }

    public void Regenerate(string racename)
    {
        // Looks up the race's catalog part with the same name and takes its model, then does the
        // same for the whole subtree. Only shipModel is replaced; placement, IDs and costs stay as
        // they are.
        var newPart = Race.raceModels[racename].GetPartByName(name);
        shipModel = newPart.shipModel;
        foreach (var childPart in childParts)
            childPart.Regenerate(racename);
    } //Regenerate

    /// <summary>
    /// Turns a surface normal into a rotation that takes Vector3.Up onto that normal, then
    /// delegates to the quaternion overload.
    /// </summary>
    public void AttachChildPart(Vector3 offset, Vector3 normal, ModularShipPart childPart,
        MirrorAxis flipAxisOverride, MirrorAxis mirrorAxisOverride)
    {
        // The alignment is kept only while the designer's clamp option is on. When the option is
        // off, or the normal is zero, the child is attached unrotated.
        var rotation = Shared.GetQuaternionBetweenNormalAndDirectionVector(Vector3.Up, normal);
        if (!GameOptions.shipDesignerClamp)
        {
            rotation = Quaternion.Identity;
        }

        if (normal == Vector3.Zero)
        {
            rotation = Quaternion.Identity;
        }

        if (flipAxisOverride == MirrorAxis.LocalXAxis)
        {
            rotation = Quaternion.Identity * rotation;
        }

        if (flipAxisOverride == MirrorAxis.GlobalXAxis)
        {
            rotation = Quaternion.Identity * rotation;
        }

        if (flipAxisOverride == MirrorAxis.FlipXAxis)
        {
            rotation = Quaternion.Identity * rotation;
        }

        AttachChildPart(offset, rotation, childPart, flipAxisOverride, mirrorAxisOverride);
    } //AttachChildPart

    /// <summary>
    /// Attaches the child at offset and rotation, both relative to this part. A child with partID 0
    /// is copied with Clone, which leaves the caller's object untouched but also drops that copy's
    /// children. A child with a nonzero ID is linked directly.
    /// </summary>
    public void AttachChildPart(Vector3 offset, Quaternion rotation, ModularShipPart childPart,
        MirrorAxis flipAxisOverride, MirrorAxis mirrorAxisOverride)
    {
        ModularShipPart newChildPart;
        if (childPart.partID == 0)
            newChildPart = childPart.Clone();
        else
            newChildPart = childPart;
        newChildPart.mirrorAxis = mirrorAxisOverride;
        newChildPart.parent = this;
        newChildPart.parentID = partID;
        newChildPart.offsetPositionFromParent = offset;
        newChildPart.defaultRotation = rotation;
        newChildPart.flipAxis = flipAxisOverride;
        // The flip axis replaces the one on every descendant of the child, so a subtree always
        // shares one flip setting.
        newChildPart.RecursiveSetFlipAxis(flipAxisOverride);
        childParts.Add(newChildPart);
    } //AttachChildPart

    /// <summary>
    /// Writes the same flip axis into this part and every part below it, depth first.
    /// </summary>
    private void RecursiveSetFlipAxis(MirrorAxis flipAxisOverride)
    {
        flipAxis = flipAxisOverride;
        foreach (var childPart in childParts)
        {
            childPart.RecursiveSetFlipAxis(flipAxisOverride);
        }
    } //RecursiveSetFlipAxis

    /// <summary>
    /// Removes the part if it is a direct child, otherwise searches every child's subtree.
    /// List.Remove takes only the first matching entry in a list.
    /// </summary>
    public void DetachChildPart(ModularShipPart childToDetach)
    {
        if (childParts.Contains(childToDetach))
        {
            childParts.Remove(childToDetach);
        }
        else
        {
            foreach (var childPart in childParts)
                childPart.DetachChildPart(childToDetach);
        }
    } //DetachChildPart

    /// <summary>
    /// Depth-first search of the subtree, checking this part before its children. Returns null when
    /// no part has the ID.
    /// </summary>
    public ModularShipPart Find(int shipPartID)
    {
        // An ID of 0 always returns the part the search was called on, so 0 never matches a real
        // descendant.
        if (shipPartID == 0)
            return this;
        if (partID == shipPartID)
            return this;

        foreach (var childPart in childParts)
        {
            var foundPart = childPart.Find(shipPartID);
            if (foundPart != null)
                return foundPart;
        }
        return null;
    } //Find

    /// <summary>
    /// Puts the part back at its parent's origin with no default rotation. Children and
    /// extraRotation are left unchanged.
    /// </summary>
    public void ResetPosition()
    {
        offsetPositionFromParent = Vector3.Zero;
        defaultRotation = Quaternion.Identity;
    } //ResetPosition

    /// <summary>
    /// Draws this part's subtree for a ship at position and rotation. Each part derives its own
    /// placement from the parent chain, so every recursive call receives the ship's untransformed
    /// position, rotation and scale. highlightPartID selects which parts get a lighter or tinted
    /// colour.
    /// </summary>
    public void DrawFleetCombat(Camera camera, Vector3 position, Vector3 globalPosition, Quaternion rotation,
        Quaternion globalRotation, Ship.ShipState state, float scale, float alpha, int highlightPartID,
        int highlightHullID = 0, MirrorAxis flipOverride = MirrorAxis.None, int hullID = 0, Random rand = null)
    {
        //Reset position recursion counter (for safety)
        getPositionEscapeCounter = 0;
        // A part that is its own parent draws nothing. Without this check, GetPosition would keep
        // recursing on it.
        if (parent == this)
            return;

        //Calculate position and rotation
        var localPos = GetPosition();
        // Ship-space offset goes through the quarter-turn correction, then the ship rotation, then
        // is scaled and added to the ship position. The scale is applied after rotation, so it
        // scales distances between parts.
        rotation.Normalize();
        localPos = Vector3.Transform(localPos, correctionQuat);
        localPos = Vector3.Transform(localPos, rotation);
        localPos *= scale;
        localPos += position;

        // XNA's Concatenate(a, b) applies a and then b, so the part's own rotation comes first,
        // then the correction, then the ship rotation.
        var localRot = GetRotation();
        localRot = Quaternion.Concatenate(localRot, correctionQuat);
        localRot = Quaternion.Concatenate(localRot, rotation);

        // Unhighlighted parts are drawn dark grey. The matching part pulses bright using
        // Shared.pulse.
        var color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        var highlight = false;
        if (partID == highlightPartID && hullID == highlightHullID)
        {
            color = new Color(0.75f + Shared.pulse * 0.25f, 0.75f + Shared.pulse * 0.25f, 0.75f + Shared.pulse * 0.25f,
                1.0f);
            highlight = true;
        }
        else if (partID == highlightPartID - 1000 && hullID == highlightHullID)
        {
            // Matches children of a highlighted part: the loop below passes child.partID + 1000,
            // so for a child with ID 7 the check 1007 - 1000 == 7 holds and the child is drawn
            // mid-grey.
            color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            highlight = true;
        }

        // These two codes override every other colour: -555 gives a pulsing red tint and -333 a
        // pulsing green tint. The shipyard preview below passes them.
        if (highlightPartID == -555)
            color = new Color(Shared.pulse * 0.75f + 0.25f, 0.25f, 0.25f, 1.0f);

        if (highlightPartID == -333)
            color = new Color(0.25f, Shared.pulse * 0.75f + 0.25f, 0.25f, 1.0f);

        // This check comes after the colour is chosen but before any drawing. A part without a
        // model draws neither itself nor its children.
        if (shipModel == null)
            return;


        // Invisible parts fade to 0.15, or 0.25 when highlighted, and vanish outside an active
        // shipyard. Base hexes are drawn at 0.5, or hidden if also invisible.
        var tempAlpha = alpha;
        if (invisible)
        {
            tempAlpha = 0.15f;
            if (highlight)
            {
                tempAlpha = 0.25f;
            }
        }

        if (invisible && ShipYardScreen.instance.IsActive == false)
        {
            tempAlpha = 0.0f;
        }

        if (baseHex && invisible)
        {
            tempAlpha = 0.0f;
        }
        else if (baseHex)
        {
            tempAlpha = 0.5f;
        }

        // Translucent parts read depth but do not write it, so they do not hide parts drawn after
        // them.
        if (baseHex || invisible)
        {
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOff);
        }
        else
        {
            GraphicsStates.SetDepthState(GraphicsStates.DepthState.ReadOnWriteOn);
        }

        // A base hex that already carries parts is not drawn, but its children still are.
        if (baseHex && childParts.Count > 0)
        {
            //do not draw it.
        }
        else
        {
            //Four base cases
            var draw0 = false;
            var draw1 = false;
            var draw2 = false;
            var draw3 = false;

            // Each flag draws one variant: draw3 plain, draw0 LocalXAxis, draw1 GlobalXAxis, draw2
            // FlipXAxis. For example, mirror LocalXAxis with flip None draws the plain model and
            // its local mirror. Combinations not listed, such as a mirror of FlipXAxis, draw
            // nothing.
            if (mirrorAxis == MirrorAxis.LocalXAxis && (flipAxis == MirrorAxis.None || flipAxis == MirrorAxis.DISABLE))
            {
                draw3 = true;
                draw0 = true;
            }

            if (mirrorAxis == MirrorAxis.LocalXAxis && flipAxis == MirrorAxis.LocalXAxis)
            {
                draw2 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.LocalXAxis && flipAxis == MirrorAxis.GlobalXAxis)
            {
                draw2 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.GlobalXAxis && (flipAxis == MirrorAxis.None || flipAxis == MirrorAxis.DISABLE))
            {
                draw3 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.GlobalXAxis && flipAxis == MirrorAxis.LocalXAxis)
            {
                draw3 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.GlobalXAxis && flipAxis == MirrorAxis.GlobalXAxis)
            {
                draw3 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.None && (flipAxis == MirrorAxis.None || flipAxis == MirrorAxis.DISABLE))
            {
                draw3 = true;
            }

            if (mirrorAxis == MirrorAxis.None && flipAxis == MirrorAxis.LocalXAxis)
            {
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.None && flipAxis == MirrorAxis.GlobalXAxis)
            {
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.None && flipAxis == MirrorAxis.FlipXAxis)
            {
                draw2 = true;
            }

            if (draw3)
            {
                shipModel.Draw(camera, localPos, globalPosition, localRot, globalRotation, partScale * scale,
                    state, tempAlpha, color, MirrorAxis.None, rand, partID);
            }

            if (draw0)
            {
                shipModel.Draw(camera, localPos, globalPosition, localRot, globalRotation, partScale * scale,
                    state, tempAlpha, color, MirrorAxis.LocalXAxis, rand, partID);
            }

            if (draw1)
            {
                shipModel.Draw(camera, localPos, globalPosition, localRot, globalRotation, partScale * scale,
                    state, tempAlpha, color, MirrorAxis.GlobalXAxis, rand, partID);
            }

            if (draw2)
            {
                shipModel.Draw(camera, localPos, globalPosition, localRot, globalRotation, partScale * scale,
                    state, tempAlpha, color, MirrorAxis.FlipXAxis, rand, partID);
            }
        }

        // Once this part is highlighted, each child receives its own ID plus 1000, so the whole
        // subtree below a highlighted part is drawn grey. Children get the original alpha, not
        // this part's adjusted one.
        foreach (var child in childParts)
        {
            if (highlight)
                highlightPartID = child.partID + 1000;
            child.DrawFleetCombat(camera, position, globalPosition, rotation, globalRotation, state, scale, alpha,
                highlightPartID, highlightHullID, flipOverride, hullID, rand);
        }

        var screens = Game1.reference.screenManager.GetScreens();
        // While the shipyard places a picked-up part on this part and hull, the part is given this
        // part as its parent and the preview offset, rotation and flip. It is then drawn as if it
        // were attached, but it is not added to childParts.
        if (ShipYardScreen.instance != null && ShipYardScreen.instance.IsActive)
        {
            if (ShipYardScreen.instance.pickedUpPart != null && ShipYardScreen.instance.placingPart &&
                ShipYardScreen.instance.previewDrawPartID == partID &&
                ShipYardScreen.instance.previewDrawHullID == hullID)
            {
                ShipYardScreen.instance.pickedUpPart.parentID = partID;
                ShipYardScreen.instance.pickedUpPart.parent = this;
                ShipYardScreen.instance.pickedUpPart.offsetPositionFromParent =
                    ShipYardScreen.instance.previewDrawPosition;
                ShipYardScreen.instance.pickedUpPart.defaultRotation = ShipYardScreen.instance.previewDrawRotation;
                ShipYardScreen.instance.pickedUpPart.flipAxis = ShipYardScreen.instance.placingFlipAxis;
                if (ShipYardScreen.instance.WithinHexes(ShipYardScreen.instance.previewDrawPosition.X,
                    ShipYardScreen.instance.previewDrawPosition.Z))
                {
                    // The tint shows validity: inside the hexes it gets no tint code in advanced
                    // editor mode and pulsing green otherwise. Outside the hexes it always gets
                    // pulsing red.
                    if (GameOptions.shipDesignerAdvancedEditorMode)
                    {
                        ShipYardScreen.instance.pickedUpPart.DrawFleetCombat(camera, position, globalPosition, rotation,
                            globalRotation, state, scale, alpha, -1, 0, ShipYardScreen.instance.placingFlipAxis, hullID,
                            rand);
                    }
                    else
                    {
                        ShipYardScreen.instance.pickedUpPart.DrawFleetCombat(camera, position, globalPosition, rotation,
                            globalRotation, state, scale, alpha, -333, 0, ShipYardScreen.instance.placingFlipAxis,
                            hullID, rand);
                    }
                }
                else
                {
                    ShipYardScreen.instance.pickedUpPart.DrawFleetCombat(camera, position, globalPosition, rotation,
                        globalRotation, state, scale, alpha, -555, 0, ShipYardScreen.instance.placingFlipAxis, hullID,
                        rand);
                }
            }
        }
    } //DrawFleetCombat

    /// <summary>
    /// Shader-based draw with the same placement and mirror rules as DrawFleetCombat. The model's
    /// scale also includes partScaleFac. When nochild is true, only this part is drawn.
    /// </summary>
    public void DrawWithShader(Camera camera, Effect effect, Vector3 position, Vector3 globalPosition,
        Quaternion rotation, Quaternion globalRotation, float scale, float partScaleFac, float alpha,
        MirrorAxis flipOverride, int hullID, bool nochild)
    {
        if (shipModel == null)
            return;

        //Reset position recursion counter (for safety)
        getPositionEscapeCounter = 0;

        //Calculate position and rotation
        var localPos = GetPosition();
        rotation.Normalize();
        localPos = Vector3.Transform(localPos, correctionQuat);
        localPos = Vector3.Transform(localPos, rotation);
        // Unlike DrawFleetCombat, the offset here is not multiplied by scale before it is added to
        // position.
        localPos += position;

        var localRot = GetRotation();
        localRot = Quaternion.Concatenate(localRot, correctionQuat);
        localRot = Quaternion.Concatenate(localRot, rotation);

        // The alpha here only decides whether the part is drawn at all; shipModel.DrawWithShader
        // receives no alpha value. A base hex with children is still drawn here.
        var tempAlpha = 1.0f;
        if (invisible)
        {
            tempAlpha = 0.15f;
        }

        if (invisible && ShipYardScreen.instance.IsActive == false)
        {
            tempAlpha = 0.0f;
        }

        if (baseHex && invisible)
        {
            tempAlpha = 0.0f;
        }
        else if (baseHex)
        {
            tempAlpha = 0.5f;
        }

        var localFlipAxis = flipAxis;
        if (tempAlpha > 0)
        {
            //Four base cases
            var draw0 = false;
            var draw1 = false;
            var draw2 = false;
            var draw3 = false;

            if (mirrorAxis == MirrorAxis.LocalXAxis && (flipAxis == MirrorAxis.None || flipAxis == MirrorAxis.DISABLE))
            {
                draw3 = true;
                draw0 = true;
            }

            if (mirrorAxis == MirrorAxis.LocalXAxis && flipAxis == MirrorAxis.LocalXAxis)
            {
                draw2 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.LocalXAxis && flipAxis == MirrorAxis.GlobalXAxis)
            {
                draw2 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.GlobalXAxis && (flipAxis == MirrorAxis.None || flipAxis == MirrorAxis.DISABLE))
            {
                draw3 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.GlobalXAxis && flipAxis == MirrorAxis.LocalXAxis)
            {
                draw3 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.GlobalXAxis && flipAxis == MirrorAxis.GlobalXAxis)
            {
                draw3 = true;
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.None && (flipAxis == MirrorAxis.None || flipAxis == MirrorAxis.DISABLE))
            {
                draw3 = true;
            }

            if (mirrorAxis == MirrorAxis.None && flipAxis == MirrorAxis.LocalXAxis)
            {
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.None && flipAxis == MirrorAxis.GlobalXAxis)
            {
                draw1 = true;
            }

            if (mirrorAxis == MirrorAxis.None && flipAxis == MirrorAxis.FlipXAxis)
            {
                draw2 = true;
            }

            if (draw3)
            {
                shipModel.DrawWithShader(camera, effect, localPos, globalPosition, partScale * scale * partScaleFac,
                    localRot, globalRotation, partID, MirrorAxis.None, hullID);
            }

            if (draw0)
            {
                shipModel.DrawWithShader(camera, effect, localPos, globalPosition, partScale * scale * partScaleFac,
                    localRot, globalRotation, partID, MirrorAxis.LocalXAxis, hullID);
            }

            if (draw1)
            {
                shipModel.DrawWithShader(camera, effect, localPos, globalPosition, partScale * scale * partScaleFac,
                    localRot, globalRotation, partID, MirrorAxis.GlobalXAxis, hullID);
            }

            if (draw2)
            {
                shipModel.DrawWithShader(camera, effect, localPos, globalPosition, partScale * scale * partScaleFac,
                    localRot, globalRotation, partID, MirrorAxis.FlipXAxis, hullID);
            }
        }

        // Children receive the same untransformed position and rotation, because each child
        // derives its own offset from its parents.
        if (!nochild)
        {
            foreach (var child in childParts)
            {
                child.DrawWithShader(camera, effect, position, globalPosition, rotation, globalRotation, scale,
                    partScaleFac, alpha, flipOverride, hullID, nochild);
            }
        }
    } //DrawWithShader

    /// <summary>
    /// Converts Euler angles in degrees to a matrix after adding fixed offsets of 100 on Y and 10
    /// on Z. X and Z are wrapped modulo 360, so a Z of 355 becomes 365 and then 5.
    /// </summary>
    internal void Draw2D(Camera camera, Vector2 coords, Vector3 rotation, float scale, float alpha, Random rand)
    {
        rotation.Y += 100.0f;
        rotation.Z += 10.0f;
        rotation.X = rotation.X % 360.0f;
        rotation.Z = rotation.Z % 360.0f;
        rotation.Z = rotation.Z % 360.0f;
        // With XNA row-vector matrices, the X rotation is applied first, then Y, then Z.
        var rotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(rotation.X)) *
                             Matrix.CreateRotationY(MathHelper.ToRadians(rotation.Y)) *
                             Matrix.CreateRotationZ(MathHelper.ToRadians(rotation.Z));
        Draw2D(camera, coords, rotationMatrix, new Vector3(scale), Ship.ShipState.Alive, alpha, rand);
    }

    public void Draw2D(Camera camera, Vector2 coords, Matrix rotation, Vector3 scale, Ship.ShipState state, float alpha,
        Random rand)
    {
        // Unprojects the screen point at one fifth of the viewport's maximum depth to get a world
        // point in front of the camera.
        var vec = new Vector3(coords, camera.Viewport.MaxDepth / 5.0f);
        var temp = camera.Viewport.Unproject(vec, camera.projection, camera.viewMatrix, Matrix.Identity);
        // The part's X and Z are swapped and Y is dropped. The model is then drawn at that world
        // point minus this offset, so parts keep their layout around the screen point. The draw
        // scale is 0.005 times scale.
        var pos = new Vector3(GetPosition().Z, 0, GetPosition().X);
        var diff = temp - pos;
        var localRot = Matrix.CreateFromQuaternion(GetRotation());
        shipModel.Draw(camera, Vector3.Zero, diff, 0.005f * scale, localRot, rotation, state, alpha,
            new Color(0.3f, 0.3f, 0.3f, 1.0f), mirrorAxis, rand, partID);
    } //Draw2D

    /// <summary>
    /// Adds the same vector to this part's offset and to the stored offset of every descendant.
    /// </summary>
    public void Translate(Vector3 translation)
    {
        offsetPositionFromParent += translation;
        foreach (var child in childParts)
            child.Translate(translation);
    } //Translate

    /// <summary>
    /// Moves this part's offset to destination and shifts the descendants by the same amount. For
    /// example, an offset of (1,0,0) with a destination of (3,0,0) gives a translation of (2,0,0).
    /// </summary>
    public void MoveTo(Vector3 destination)
    {
        var translation = destination - offsetPositionFromParent;
        Translate(translation);
    } //MoveTo

    /// <summary>
    /// Shallow copy: value fields, IDs and placement are copied, and the model is copied through
    /// CloneDefault when present. The copy has no parent and an empty child list.
    /// </summary>
    public ModularShipPart Clone()
    {
        var part = new ModularShipPart();
        if (shipModel != null)
        {
            part.shipModel = shipModel.CloneDefault();
        }

        part.partScale = partScale;
        part.extraRotation = extraRotation;
        part.metalCost = metalCost;
        part.moneyCost = moneyCost;
        part.powerUsage = powerUsage;
        part.name = name;
        part.multiHull = multiHull;
        part.verticalHull = verticalHull;
        part.modelFileName = modelFileName;
        part.module = module;
        part.weapon = weapon;
        part.type = type;
        part.modelCenterPosition = modelCenterPosition;
        part.modelScale = modelScale;
        part.baseHex = baseHex;
        part.defaultRotation = defaultRotation;
        part.extraRotation = extraRotation;
        part.invisible = invisible;
        part.partScale = partScale;
        part.unusable = unusable;
        part.shipClass = shipClass;
        part.parentID = parentID;
        part.partID = partID;
        part.mirrorAxis = mirrorAxis;
        part.flipAxis = flipAxis;
        part.offsetPositionFromParent = offsetPositionFromParent;

        return part;
    } //Clone

    /// <summary>
    /// Copies this part and its whole subtree. Each child copy is linked through AttachChildPart,
    /// which sets its parent and parentID to the new part and reapplies its own flip axis to its
    /// subtree.
    /// </summary>
    public ModularShipPart DeepClone()
    {
        var part = Clone();

        foreach (var child in childParts)
        {
            var childClone = child.DeepClone();
            part.AttachChildPart(childClone.offsetPositionFromParent, childClone.defaultRotation, childClone,
                childClone.flipAxis, childClone.mirrorAxis);
        }

        return part;
    } //DeepClone

    /// <summary>
    /// Empties the child list of every part in the subtree, bottom-up. It neither detaches this
    /// part from its parent nor returns any IDs to the ship.
    /// </summary>
    public void Delete()
    {
        foreach (var child in childParts)
        {
            child.Delete();
        }

        childParts.Clear();
    } //Delete

    /// <summary>
    /// A root sits at the origin. Otherwise the offset is scaled per axis by the parent's
    /// partScale, rotated by the parent's world rotation and added to the parent's position. For
    /// example, a root parent with scale 2 and an offset of (1,0,0) gives (2,0,0).
    /// </summary>
    public Vector3 GetPosition()
    {
        if (parent == null)
            return Vector3.Zero;

        var parentPos = parent.GetPosition();
        var localPos = Vector3.Transform(offsetPositionFromParent * parent.partScale, parent.GetRotation());

        return parentPos + localPos;
    } //GetPosition

    /// <summary>
    /// A root returns only defaultRotation, so a root's extraRotation is ignored. Below the root,
    /// extraRotation is applied first, then defaultRotation, then the parent's world rotation.
    /// </summary>
    public Quaternion GetRotation()
    {
        if (parent == null)
            return defaultRotation;

        var parentRot = parent.GetRotation();
        var finalRot = Quaternion.Concatenate(defaultRotation, parentRot);
        var finalExtraRot = Quaternion.Concatenate(extraRotation, finalRot);

        return finalExtraRot;
    } //GetRotation

    public int GetID()
    {
        return partID;
    } //GetID

    /// <summary>
    /// Lists the IDs of this part and all its descendants, each parent before its children.
    /// </summary>
    public List<int> GetPartIDs()
    {
        var list = new List<int>();
        list.Add(partID);
        foreach (var childPart in childParts)
        {
            list.AddRange(childPart.GetPartIDs());
        }

        return list;
    } //GetPartIDs

    /// <summary>
    /// Flattens the subtree, each parent before its children. As it goes, it sets each part's
    /// parentID: this part gets the argument and each child gets its parent's partID.
    /// </summary>
    public List<ModularShipPart> GetPartList(int parentID)
    {
        var list = new List<ModularShipPart>();
        this.parentID = parentID;
        list.Add(this);
        foreach (var childPart in childParts)
        {
            list.AddRange(childPart.GetPartList(partID));
        }

        return list;
    } //GetPartList

    /// <summary>
    /// Returns each ID in the subtree to the ship's pool for this hull and clears it to 0, which
    /// makes AttachChildPart clone these parts.
    /// </summary>
    internal void ResetIDRecursive(ModularShip ship, int hullID)
    {
        ship.FreePartID(hullID, partID);
        partID = 0;
        parentID = 0;
        parent = null;

        foreach (var childPart in childParts)
        {
            childPart.ResetIDRecursive(ship, hullID);
            // The child's own reset cleared its parent, so the link is restored here. Only the
            // part the call started on ends up detached from its parent.
            childPart.parent = this;
        }
    } //ResetIDRecursive

    /// <summary>
    /// Numbers the subtree from the ship's ID pool for this hull, each parent before its children,
    /// so every child can copy its parent's new ID.
    /// </summary>
    internal void SetIDsRecursively(ModularShip ship, int hullID, ModularShipPart parentPart)
    {
        // A root with no parent gets a new empty part with ID -1 as its parent. That part sits at
        // the origin with identity rotation and unit scale, so the root's position equals its own
        // offset.
        if (parentPart == null)
        {
            parentPart = new ModularShipPart();
            parentPart.partID = -1;
            parentPart.partID = -1;
        }

        parentID = parentPart.partID;
        parent = parentPart;
        partID = ship.PopID(hullID);

        foreach (var childPart in childParts)
        {
            childPart.SetIDsRecursively(ship, hullID, this);
        }
    } //SetIDsRecursively

    /// <summary>
    /// Adds the metal cost of the module and the weapon, where the weapon lookup also depends on
    /// race and ship class, to the part's own cost.
    /// </summary>
    internal int MetalCost(Race race)
    {
        var metalCost = 0;

        if (module != null && module.Length > 0)
        {
            metalCost += Module.Fetch(module).metalCost;
        }

        if (weapon != null && weapon.Length > 0)
        {
            metalCost += Weapon.Fetch(weapon, race, shipClass).metalCost;
        }

        metalCost = metalCost + this.metalCost;

        // Each enabled race bonus takes off a tenth using integer division. For example, 95
        // becomes 95 - 9 = 86, then 86 - 8 = 78 with both bonuses on.
        if (race.enableShipyardEfficiency)
        {
            metalCost = metalCost - metalCost / 10;
        }

        if (race.enableAncientHullDesign)
        {
            metalCost = metalCost - metalCost / 10;
        }

        return metalCost;
    } //MetalCost

    /// <summary>
    /// Same sum as MetalCost for money. Only the shipyard efficiency bonus applies a reduction
    /// here.
    /// </summary>
    internal int MoneyCost(Race race)
    {
        var moneyCost = 0;

        if (module != null && module.Length > 0)
        {
            moneyCost += Module.Fetch(module).moneyCost;
        }

        if (weapon != null && weapon.Length > 0)
        {
            moneyCost += Weapon.Fetch(weapon, race, shipClass).moneyCost;
        }

        moneyCost = moneyCost + this.moneyCost;

        if (race.enableShipyardEfficiency)
        {
            moneyCost = moneyCost - moneyCost / 10;
        }

        return moneyCost;
    } //MoneyCost

    /// <summary>
    /// Adds the power usage of the module, the weapon and the part itself, with no race reduction.
    /// </summary>
    internal int PowerUsage(Race race)
    {
        var foodUsage = 0;

        if (module != null && module.Length > 0)
        {
            foodUsage += Module.Fetch(module).powerUsage;
        }

        if (weapon != null && weapon.Length > 0)
        {
            foodUsage += Weapon.Fetch(weapon, race, shipClass).powerUsage;
        }

        foodUsage = foodUsage + powerUsage;

        return foodUsage;
    } //PowerUsage
} //ModularShipPart
} //Namespace
