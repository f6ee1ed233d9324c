/*
 * Holds a ship design as a list of hull part trees, keeps a pool of part IDs for each hull, and
 * works out costs, power, crew and weapon lists from the parts. Load reads a line-based key =
 * value design file into hulls and attached parts, and Save writes the same keys back, so the two
 * must stay in step. UpdateStats renumbers every hull's parts from its ID pool and then rebuilds
 * the stats and weapon lists. It ends with UpdateWeaponFacing, which needs the parts list that
 * UpdateStats fills. The drawing methods walk the hulls, and Draw2D needs Initialise to have
 * created the shared render target and camera first.
 */
using System;
using System.IO;
using System.Collections.Generic;

using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System.Text;
using System.Globalization;
// ReSharper disable AccessToModifiedClosure
// ReSharper disable ConvertToConstant.Local
// ReSharper disable FieldCanBeMadeReadOnly.Local

namespace Predestination
{
    [Serializable]
    public class ModularShip
    {
        // ReSharper disable once InconsistentNaming
        [NonSerialized] public static RenderTarget2D shipPartRenderTarget2D;
        /// <summary>
        /// Camera used only for the Draw2D preview. Draw2D sets its view matrix on each call, while
        /// the viewport and the other settings made in Initialise stay in use.
        /// </summary>
        [NonSerialized] public static Camera camerap;
        /// <summary>
        /// Each entry is the root part of one hull's tree. Its index is the hullID that
        /// FindPartByID, PopID, AttachPart and the other per-hull methods take, and AddHull keeps
        /// unassignedIDs and hullGroupings aligned with it.
        /// </summary>
        public List<ModularShipPart> hulls;
        
        public Ship.ShipClass shipClass;
        public Vector3 currentPosition;
        public Vector3 currentRotation;

        /// <summary>
        /// Pool of part IDs not yet handed out for each hull, indexed like hulls. ResetIDs refills
        /// a pool with 2 to 254, since AddHull gives each hull root ID 1.
        /// </summary>
        private List<List<int>> unassignedIDs;

        public string shipName;
        public bool editable;
        public bool buildable;
        public bool hideFromStarbase;

        /// <summary>
        /// Filled in by UpdateStats: engines and crew quarters are counted from the parts, while
        /// crew and the required numbers come from shipClass.
        /// </summary>
        public int numEngines;
        public int numCrewQuarters;
        public int combatSpeed;
        public int numCrew;
        public int numEnginesRequired;
        public int numCrewQuartersRequired;
        
        /// <summary>
        /// Totals from UpdateStats. powerUsage sums positive part usage and powerUsageMax sums the
        /// size of negative usage, so a part with usage -5 adds 5 to powerUsageMax.
        /// </summary>
        public int metalCost;
        public int moneyCost;
        public int powerUsage;
        public int powerUsageMax;

        /// <summary>
        /// Rebuilt by UpdateStats. weaponsAttached, weaponsAttachedParts and weaponsAttachedFacing
        /// are index-aligned, one entry per weapon, and the facing list is rebuilt by
        /// UpdateWeaponFacing.
        /// </summary>
        public List<string> weaponsAttached;
        public List<int> weaponsAttachedFacing;
        public List<string> modulesAttached;
        /// <summary>
        /// Names added on top of the parts. UpdateStats appends them to the attached lists and adds
        /// their costs, and ties each extra weapon to hulls[0].
        /// </summary>
        public List<string> modulesAttachedExtra;
        public List<string> weaponsAttachedExtra;

        public List<ModularShipPart> weaponsAttachedParts;

        /// <summary>
        /// Groups of hull indices that UpdateBaseHexVisibility treats together. AddHull is the only
        /// place here that adds a group, and each group it adds holds just the new hull's index.
        /// </summary>
        private List<List<int>> hullGroupings;

        /// <summary>
        /// Must run once the graphics device exists and before any Draw2D call. The target is a
        /// quarter of the screen on each side, for example 480 by 270 for a 1920 by 1080 screen. It
        /// has mipmaps and uses the back buffer's depth format and sample count. PreserveContents
        /// keeps what was drawn when render targets are switched.
        /// </summary>
        public static void Initialise()
        {
            var width = GameOptions.screenWidth / 4;
            var height = GameOptions.screenHeight / 4;
            shipPartRenderTarget2D = new RenderTarget2D(Shared.Device,
                width,
                height,
                true,
                SurfaceFormat.Color,
                Shared.Device.PresentationParameters.DepthStencilFormat,
                Shared.Device.PresentationParameters.MultiSampleCount,
                RenderTargetUsage.PreserveContents);
            camerap = new Camera();
            camerap.Viewport = Shared.Device.Viewport;
            camerap.Viewport.MinDepth = 0.001f;
            camerap.Viewport.MaxDepth = 15000000;
            camerap.field = 45;
            camerap.cameraPosition = new Vector3(0, 0, 0);
            camerap.updownRot = -1.57f;
            camerap.leftrightRot = -0f;
            camerap.Update(false);
        }

        /// <summary>
        /// Starts with empty lists so UpdateStats and Clone can append without null checks.
        /// buildable and hideFromStarbase stay false until Load or Clone sets them, and
        /// weaponsAttachedParts stays null until UpdateStats runs.
        /// </summary>
        public ModularShip()
        {
            weaponsAttached = new List<string>();
            modulesAttached = new List<string>();
            weaponsAttachedExtra = new List<string>();
            modulesAttachedExtra = new List<string>();
            weaponsAttachedFacing = new List<int>();
            unassignedIDs = new List<List<int>>();
            editable = true;
            hulls = new List<ModularShipPart>();
            hullGroupings = new List<List<int>>();
        }

        /// <summary>
        /// Appends a hull root and gives it ID 1, the reserved root ID that child parts use as
        /// their parent ID. A fresh ID pool and a one-hull grouping are added at the same index,
        /// hulls.Count - 1, so all three lists stay aligned.
        /// </summary>
        public void AddHull(ModularShipPart hull)
        {
            hulls.Add(hull);
            hull.partID = 1;
            unassignedIDs.Add(new List<int>());
            var id = hulls.Count - 1;
            ResetIDs(id);
            var group = new List<int>();
            group.Add(id);
            hullGroupings.Add(group);
        }

        /// <summary>
        /// Renumbers every hull's part IDs into a compact range, then recomputes costs, power,
        /// crew, engine counts and the weapon and module lists. The owner's entry in Level.races
        /// supplies part costs. The whole body runs under a lock on this ship, and no other method
        /// in this class takes that lock.
        /// </summary>
        public void UpdateStats(int owner)
        {
            lock (this)
            {
                for (var i = 0; i < hulls.Count; i++)
                {
                    var hull = hulls[i];
                    //First things first, we need to make sure we have no IDs larger than 255
                    var IDsToReassign = hull.GetPartList(-1);
                    var dictionary = new Dictionary<int, int>();
                    // IDs 0, 1 and -1 map to themselves, so hull roots and the parent IDs of roots
                    // stay unchanged. Every other ID gets the next free ID from the reset pool, in
                    // list order: with parts 1, 7 and 12, ID 7 becomes 2 and ID 12 becomes 3. A
                    // repeated ID within one hull makes Dictionary.Add throw.
                    dictionary.Add(0, 0);
                    dictionary.Add(1, 1);
                    dictionary.Add(-1, -1);
                    ResetIDs(i);
                    for (int j = 0; j < IDsToReassign.Count; j++)
                    {
                        if (IDsToReassign[j].partID <= 1) 
                            continue; //These are reserved

                        dictionary.Add(IDsToReassign[j].partID, PopID(i));
                    }
                    // The map is applied in a second pass so that every new ID exists before any
                    // parent ID is rewritten. A parent ID missing from the map throws
                    // KeyNotFoundException.
                    var IDsToReassignAgain = hulls[i].GetPartList(-1);
                    for (int j = 0; j < IDsToReassignAgain.Count; j++)
                    {
                        //Find parent ID and replace it
                        IDsToReassignAgain[j].parentID = dictionary[IDsToReassignAgain[j].parentID];
                        IDsToReassignAgain[j].partID = dictionary[IDsToReassignAgain[j].partID];
                    }
                }

                // Flattens the parts of all hulls into one list for the stat pass.
                List<ModularShipPart> parts = new List<ModularShipPart>();
                for (var i = 0; i < hulls.Count; i++)
                {
                    parts.AddRange(hulls[i].GetPartList(-1));
                }

                // Lists and totals are replaced rather than cleared. weaponsAttachedFacing is
                // rebuilt at the end by UpdateWeaponFacing.
                weaponsAttached = new List<string>();
                modulesAttached = new List<string>();
                weaponsAttachedParts = new List<ModularShipPart>();
                metalCost = 0;
                moneyCost = 0;
                powerUsage = 0;
                powerUsageMax = 0;
                numEngines = 0;
                numCrewQuarters = 0;
                numCrew = 0;

                // Sets crew and required engines per class. A class not listed here keeps crew 0
                // and leaves numEnginesRequired at its previous value.
                if (shipClass == Ship.ShipClass.Probe)
                {
                    numCrew = 0;
                    numEnginesRequired = 0;
                }
                if (shipClass == Ship.ShipClass.Missile)
                {
                    numCrew = 0;
                    numEnginesRequired = 0;
                }
                if (shipClass == Ship.ShipClass.Fighter)
                {
                    numCrew = 0;
                    numEnginesRequired = 0;
                }
                if (shipClass == Ship.ShipClass.Frigate)
                {
                    numCrew = 2;
                    numEnginesRequired = 1;
                }
                if (shipClass == Ship.ShipClass.Cruiser)
                {
                    numCrew = 4;
                    numEnginesRequired = 2;
                }
                if (shipClass == Ship.ShipClass.Battleship)
                {
                    numCrew = 8;
                    numEnginesRequired = 4;
                }
                if (shipClass == Ship.ShipClass.Titan)
                {
                    numCrew = 16;
                    numEnginesRequired = 4;
                }
                if (shipClass == Ship.ShipClass.DoomStar)
                {
                    numCrew = 32;
                    numEnginesRequired = 4;
                }
                if (shipClass == Ship.ShipClass.Structure)
                {
                    numCrew = 16;
                    numEnginesRequired = 0;
                }
                // One crew quarters per four crew, rounded up: Frigate 2 gives 1, Battleship 8
                // gives 2 and DoomStar 32 gives 8. Structures are then set to need none.
                numCrewQuartersRequired = (int)Math.Ceiling((float)(numCrew / 4f));
                if (shipClass == Ship.ShipClass.Structure)
                    numCrewQuartersRequired = 0;

                // Only the first base hex in the flattened list is counted. Every later base hex
                // is skipped before any cost, power or weapon is added.
                var baseHex = false;
                for (var i = 0; i < parts.Count; i++)
                {
                    //Calculate Metal and Money Cost
                    if (parts[i].baseHex && baseHex)
                        continue;

                    if (parts[i].module != null && parts[i].module.Length > 0)
                    {
                        modulesAttached.Add(parts[i].module);
                    }
                    if (parts[i].weapon != null && parts[i].weapon.Length > 0)
                    {
                        weaponsAttached.Add(parts[i].weapon);
                        weaponsAttachedParts.Add(parts[i]);
                    }

                    metalCost += parts[i].MetalCost(Level.races[owner]);
                    moneyCost += parts[i].MoneyCost(Level.races[owner]);
                    
                    // Negative usage counts as supply and raises powerUsageMax; PowerUsage is
                    // called a second time to get the amount to add.
                    if (parts[i].PowerUsage(Level.races[owner]) < 0)
                        powerUsageMax -= parts[i].PowerUsage(Level.races[owner]);
                    else
                        powerUsage += parts[i].PowerUsage(Level.races[owner]);

                    if (parts[i].type == ModularShipPart.ShipPartType.Engine)
                        numEngines++;

                    if (parts[i].type == ModularShipPart.ShipPartType.CrewQuarters)
                        numCrewQuarters++;

                    if (parts[i].baseHex)
                        baseHex = true;
                }

                // power and power2 collect the metal and money costs of the extra weapons and
                // modules. Only these totals get the race discounts below, not the part costs
                // summed above.
                var power = 0;
                var power2 = 0;

                for (var i = 0; i < weaponsAttachedExtra.Count; i++)
                {
                    weaponsAttached.Add(weaponsAttachedExtra[i]);
                    // Each extra weapon gets a placeholder facing and hulls[0] as its part so the
                    // weapon lists stay aligned, so hulls must not be empty here.
                    weaponsAttachedFacing.Add(0);
                    weaponsAttachedParts.Add(hulls[0]);
                    power += Weapon.Fetch(weaponsAttachedExtra[i], Level.races[owner], shipClass).metalCost;
                    power2 += Weapon.Fetch(weaponsAttachedExtra[i], Level.races[owner], shipClass).moneyCost;
                }
                for (var i = 0; i < modulesAttachedExtra.Count; i++)
                {
                    modulesAttached.Add(modulesAttachedExtra[i]);
                    power += Module.Fetch(modulesAttachedExtra[i]).metalCost;
                    power2 += Module.Fetch(modulesAttachedExtra[i]).moneyCost;
                }

                // Each enabled flag takes a tenth off, using integer division. With both
                // efficiency and ancient hull design, metal 100 becomes 90 and then 81, while
                // money 95 becomes 86 from efficiency alone.
                if (owner >= 0)
                {
                    if (Level.races[owner].enableShipyardEfficiency)
                    {
                        power2 = power2 - power2 / 10;
                    }
                    if (Level.races[owner].enableShipyardEfficiency)
                    {
                        power = power - power / 10;
                    }
                    if (Level.races[owner].enableAncientHullDesign)
                    {
                        power = power - power / 10;
                    }
                }

                metalCost += power;
                moneyCost += power2;

                // Decided by the first hull's class rather than shipClass. Metal is fixed at 5000
                // and money is doubled after the extras have been added.
                if (hulls[0].shipClass == Ship.ShipClass.Structure)
                {
                    metalCost = 5000;
                    moneyCost = moneyCost * 2;
                }

                // Must come last so the facings match the rebuilt weapon lists.
                UpdateWeaponFacing();
            }
        }

        /// <summary>
        /// Rebuilds weaponsAttachedFacing with one entry per weapon, index-aligned with
        /// weaponsAttachedParts, so UpdateStats must have filled that list first. Base-hex and
        /// invisible parts face 0. Any other part gets a facing from the shipyard screen based on
        /// its rotation and flip axis, so ShipYardScreen.instance must exist when a visible weapon
        /// part is present.
        /// </summary>
        public void UpdateWeaponFacing()
        {
            var weaponsAttachedTemp = weaponsAttached;
            var weaponsAttachedPartsTemp = weaponsAttachedParts;
            weaponsAttachedFacing = new List<int>();
            for (var i = 0; i < weaponsAttachedTemp.Count; i++)
            {
                var facing = 0;
                if (!weaponsAttachedPartsTemp[i].baseHex && !weaponsAttachedPartsTemp[i].invisible)
                {
                    facing = ShipYardScreen.instance.FindHexFacing(weaponsAttachedPartsTemp[i].GetRotation(), weaponsAttachedPartsTemp[i].flipAxis);
                }
                weaponsAttachedFacing.Add(facing);
            }
        }

        /// <summary>
        /// Builds a design from a text file of key = value lines, using the race's part catalogue
        /// in Race.raceModels. Keys are matched case-insensitively and values keep their case. A
        /// part's settings build up until the next Part Name or Part End line attaches it, so a
        /// part with neither after it is never attached. Returns null as soon as a part name is not
        /// in the catalogue.
        /// </summary>
        public static ModularShip Load(string filename, string racename)
        {
            var newShip = new ModularShip();
            newShip.editable = true;
            newShip.buildable = true;
            newShip.hideFromStarbase = false;

            var shipFile = File.ReadAllText(filename);
            // Both line-ending characters become one separator, and four doubling passes shrink
            // runs of separators so CRLF pairs become single breaks. Any empty pieces left over
            // are dropped by the length check below.
            shipFile = shipFile.Replace("\r", "†");
            shipFile = shipFile.Replace("\n", "†");
            shipFile = shipFile.Replace("\r", "†");
            shipFile = shipFile.Replace("\n", "†");
            shipFile = shipFile.Replace("††", "†");
            shipFile = shipFile.Replace("††", "†");
            shipFile = shipFile.Replace("††", "†");
            shipFile = shipFile.Replace("††", "†");
            // Strips spaces around equals signs, so "Part ID = 3" becomes "Part ID=3" and splits
            // cleanly.
            shipFile = shipFile.Replace(" = ", "=");
            shipFile = shipFile.Replace(" = ", "=");
            shipFile = shipFile.Replace(" =", "=");
            shipFile = shipFile.Replace(" =", "=");
            shipFile = shipFile.Replace("= ", "=");
            shipFile = shipFile.Replace("= ", "=");
            var shipFileBits = shipFile.Split('†');
            var currentPart = new ModularShipPart();
            var partInProgress = false;
            var currentHull = new ModularShipPart();
            foreach (var line in shipFileBits)
            {
                // Lines starting with // or # are comments, like the header that Save writes.
                if (line.Length > 0 && !line.StartsWith("//") && !line.StartsWith("#"))
                {
                    // Splits on every equals sign. Flag keys such as Non-Editable need no value,
                    // but keys read through datum[1] throw IndexOutOfRangeException without one.
                    var datum = line.Split('=');
                    if (datum[0].ToLowerInvariant() == "ship name")
                    {
                        newShip.shipName = datum[1];
                    }
                    if (datum[0].ToLowerInvariant() == "non-editable")
                    {
                        newShip.editable = false;
                    }
                    if (datum[0].ToLowerInvariant() == "unbuildable")
                    {
                        newShip.buildable = false;
                    }
                    if (datum[0].ToLowerInvariant() == "hidefromstarbase")
                    {
                        newShip.hideFromStarbase = true;
                    }
                    // Switches the part catalogue used for every Part Name line after this one.
                    if (datum[0].ToLowerInvariant() == "replace race")
                    {
                        racename = datum[1];
                    }
                    // Matches an enum name case-insensitively; an unknown name falls back to
                    // Fighter.
                    if (datum[0].ToLowerInvariant() == "ship class")
                    {
                        var shipclass = Ship.ShipClass.Fighter;
                        foreach (Ship.ShipClass shipClassTemp in Enum.GetValues(typeof(Ship.ShipClass)))
                        {
                            if (shipClassTemp.ToString().ToLowerInvariant() == datum[1].ToLowerInvariant())
                            {
                                shipclass = shipClassTemp;
                            }
                        }
                        newShip.shipClass = shipclass;
                    }
                    // Attaches the finished part before a new one starts or at Part End. A part
                    // with a negative parent ID starts a new hull. Any other part is looked for
                    // only in the most recent hull, and it is dropped without error if its parent
                    // is not found.
                    if ((datum[0].ToLowerInvariant() == "part name" || datum[0].ToLowerInvariant() == "part end") && partInProgress)
                    {
                        //Attach previous part
                        if (currentPart.parentID < 0)
                        {
                            //This is a hull hex, add it specifically
                            currentHull = currentPart;
                            newShip.AddHull(currentHull);
                        }
                        else
                        {
                            var parent = newShip.FindPartByID(newShip.hulls.Count - 1, currentPart.parentID); //search only the most recently added hull for the parent
                            if (parent != null)
                            {
                                parent.AttachChildPart(currentPart.offsetPositionFromParent, currentPart.defaultRotation, currentPart, currentPart.flipAxis, currentPart.mirrorAxis);
                            }
                        }
                        partInProgress = false;
                    }
                    // Starts the next part as a clone of the catalogue entry with the same name,
                    // compared case-sensitively. If several entries match, the last one wins.
                    if (datum[0].ToLowerInvariant() == "part name")
                    {
                        partInProgress = true;
                        currentPart = null;
                        for (var i = 0; i < Race.raceModels[racename].shipParts.Count; i++)
                            if (Race.raceModels[racename].shipParts[i].name == datum[1])
                                currentPart = Race.raceModels[racename].shipParts[i].Clone();

                        if (currentPart == null)
                        {
                            return null;
                        }
                    }
                    // Every setting below applies to the part in progress and is ignored outside
                    // one. A failed TryParse leaves its target at 0 rather than raising.
                    if (partInProgress)
                    {
                        if (datum[0].ToLowerInvariant() == "part id")
                            Int32.TryParse(datum[1], NumberStyles.Any, CultureInfo.InvariantCulture, out currentPart.partID);
                        if (datum[0].ToLowerInvariant() == "part parent id")
                            Int32.TryParse(datum[1], NumberStyles.Any, CultureInfo.InvariantCulture, out currentPart.parentID);
                        // A single number gives the same scale on all three axes.
                        if (datum[0].ToLowerInvariant() == "part scale")
                        {
                            var tempFloat = 0f;
                            float.TryParse(datum[1], NumberStyles.Any, CultureInfo.InvariantCulture, out tempFloat);
                            currentPart.partScale = new Vector3(tempFloat);
                        }
                        // Expects three comma-separated values; fewer throw
                        // IndexOutOfRangeException.
                        if (datum[0].ToLowerInvariant() == "part scalev3")
                        {
                            var split = datum[1].Replace(" ", "").Split(',');
                            float x = 0;
                            float y = 0;
                            float z = 0;
                            float.TryParse(split[0], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                            float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                            float.TryParse(split[2], NumberStyles.Any, CultureInfo.InvariantCulture, out z);
                            currentPart.partScale = new Vector3(x, y, z);
                        }
                        if (datum[0].ToLowerInvariant() == "part offset")
                        {
                            var split = datum[1].Replace(" ", "").Split(',');
                            float x = 0;
                            float y = 0;
                            float z = 0;
                            float.TryParse(split[0], NumberStyles.Any, CultureInfo.InvariantCulture, out x);
                            float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out y);
                            float.TryParse(split[2], NumberStyles.Any, CultureInfo.InvariantCulture, out z);
                            currentPart.offsetPositionFromParent = new Vector3(x, y, z);
                        }
                        if (datum[0].ToLowerInvariant() == "part invisible")
                        {
                            currentPart.invisible = true;
                        }
                        // An unknown name leaves DISABLE, and the shorthand xaxis means
                        // GlobalXAxis.
                        if (datum[0].ToLowerInvariant() == "part mirror")
                        {
                            var mirrorAxis = ModularShipPart.MirrorAxis.DISABLE;
                            foreach (ModularShipPart.MirrorAxis axis in Enum.GetValues(typeof(ModularShipPart.MirrorAxis)))
                            {
                                if (axis.ToString().ToLowerInvariant() == datum[1].ToLowerInvariant())
                                {
                                    mirrorAxis = axis;
                                }
                            }
                            if (datum[1].ToLowerInvariant() == "xaxis")
                            {
                                mirrorAxis = ModularShipPart.MirrorAxis.GlobalXAxis;
                            }
                            currentPart.mirrorAxis = mirrorAxis;
                        }
                        // Uses the same matching as the mirror setting, but the fallback is None.
                        if (datum[0].ToLowerInvariant() == "part flip")
                        {
                            var flipAxis = ModularShipPart.MirrorAxis.None;
                            foreach (ModularShipPart.MirrorAxis axis in Enum.GetValues(typeof(ModularShipPart.MirrorAxis)))
                            {
                                if (axis.ToString().ToLowerInvariant() == datum[1].ToLowerInvariant())
                                {
                                    flipAxis = axis;
                                }
                            }
                            if (datum[1].ToLowerInvariant() == "xaxis")
                            {
                                flipAxis = ModularShipPart.MirrorAxis.GlobalXAxis;
                            }
                            currentPart.flipAxis = flipAxis;
                        }
                        // Four values are taken as raw quaternion components, which is how Save
                        // writes them. Three values are read as degrees and turned into a rotation
                        // with CreateFromYawPitchRoll, with pitch passed as the yaw argument and
                        // yaw as the pitch argument.
                        if (datum[0].ToLowerInvariant() == "part extra rotation")
                        {
                            currentPart.extraRotation = Quaternion.Identity;
                            var split = datum[1].Replace(" ", "").Split(',');
                            float yaw = 0;
                            float pitch = 0;
                            float roll = 0;
                            float w = 1;
                            float.TryParse(split[0], NumberStyles.Any, CultureInfo.InvariantCulture, out yaw);
                            float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out pitch);
                            float.TryParse(split[2], NumberStyles.Any, CultureInfo.InvariantCulture, out roll);
                            if (split.Length > 3)
                            {
                                float.TryParse(split[3], NumberStyles.Any, CultureInfo.InvariantCulture, out w);
                                currentPart.extraRotation = new Quaternion(yaw, pitch, roll, w);
                            }
                            else
                                currentPart.extraRotation = Quaternion.CreateFromYawPitchRoll((float)MathHelper.ToRadians(pitch), (float)MathHelper.ToRadians(yaw), (float)MathHelper.ToRadians(roll));
                        }
                        // Always read as four raw quaternion components, so the line needs four
                        // values.
                        if (datum[0].ToLowerInvariant() == "part default rotation")
                        {
                            var split = datum[1].Replace(" ", "").Split(',');
                            float yaw = 0;
                            float pitch = 0;
                            float roll = 0;
                            float w = 1;
                            float.TryParse(split[0], NumberStyles.Any, CultureInfo.InvariantCulture, out yaw);
                            float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out pitch);
                            float.TryParse(split[2], NumberStyles.Any, CultureInfo.InvariantCulture, out roll);
                            float.TryParse(split[3], NumberStyles.Any, CultureInfo.InvariantCulture, out w);
                            currentPart.defaultRotation = new Quaternion(yaw, pitch, roll, w);
                        }
                    }
                }
            }
            return newShip;
        }

        /// <summary>
        /// Draws every hull at its own offset with no extra rotation and passes the highlight IDs
        /// through. Disabled and wrecked ships get a Random seeded from numbor, so 5 gives seed 615
        /// and the ship draws its damage the same way every frame. Other states pass null.
        /// </summary>
        public void Draw(Camera camera, int highlightPartID, int highlightHullID, Ship.ShipState state, int numbor)
        {
            Random random = null;

            if (state == Ship.ShipState.Disabled || state == Ship.ShipState.Wreck)
                random = new Random(numbor * 123);
            for (int i = 0; i < hulls.Count; i++)
            {
                hulls[i].DrawFleetCombat(camera, Vector3.Zero, hulls[i].offsetPositionFromParent,
                    Quaternion.Identity, Quaternion.Identity,state, 1f, 1f, highlightPartID, highlightHullID,
                    ModularShipPart.MirrorAxis.DISABLE, i, random);
            }
        }

        /// <summary>
        /// Renders the ship into the shared off-screen target, then draws that target as a sprite
        /// centred on coords, so Initialise must have run. rot gives degrees about the up, left and
        /// forward axes, with the up turn added to a base of 10 degrees.
        /// </summary>
        public void Draw2D(Camera camera, Vector2 coords, Vector3 rot, float scale, Ship.ShipState state, float alpha, int numbor, float imageScale)
        {
            // Read before SetState changes the depth-stencil state, so the sprite pass can keep
            // stenciling if the caller had it on.
            var oldStencilEnable = Shared.Device.DepthStencilState.StencilEnable;
            GraphicsStates.SetState(GraphicsStates.State.DrawAlphaBlend);
            Shared.Device.SetRenderTarget(shipPartRenderTarget2D);
            Shared.Device.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Transparent, 1, 0);
            // Fixed camera above and to the side of the origin; a multi-hull cruiser is viewed
            // from 10 percent further out.
            var camDist = new Vector3(-1.5f, 1.5f, 1.5f);
            if (shipClass == Ship.ShipClass.Cruiser && hulls[0].multiHull)
            {
                camDist *= 1.1f;
            }
            camerap.viewMatrix = Matrix.CreateLookAt(camDist, new Vector3(0, 0, 0), Vector3.Up);
            var rotQ = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(10 + rot.X));
            rotQ *= Quaternion.CreateFromAxisAngle(Vector3.Left, MathHelper.ToRadians(rot.Y));
            rotQ *= Quaternion.CreateFromAxisAngle(Vector3.Forward, MathHelper.ToRadians(rot.Z));
            var camRotQ = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(90));
            // The light sits at the camera position turned a quarter turn about the up axis.
            Shared.lensFlarelightpos = Vector3.Transform(camDist, camRotQ);
            // Size factor per class: 2 for frigates and any class not listed, 3 for small craft,
            // down to 0.5 for structures.
            var thatScale = scale * 2;
            if (shipClass == Ship.ShipClass.Probe)
                thatScale = scale * 3;
            if (shipClass == Ship.ShipClass.Missile)
                thatScale = scale * 3;
            if (shipClass == Ship.ShipClass.Fighter)
                thatScale = scale * 3;
            if (shipClass == Ship.ShipClass.Cruiser)
                thatScale = scale * 1.5f;
            if (shipClass == Ship.ShipClass.Battleship)
                thatScale = scale * 1.25f;
            if (shipClass == Ship.ShipClass.Titan)
                thatScale = scale * 0.75f;
            if (shipClass == Ship.ShipClass.DoomStar)
                thatScale = scale * 0.7f;
            if (shipClass == Ship.ShipClass.Structure)
                thatScale = scale * 0.5f;
            
            // Sum of all hull offsets. It is negated, divided by 100 and passed as each hull's
            // base position.
            var shipPos = new Vector3(0f, 0, 0f);
            for (var i = 0; i < hulls.Count; i++)
            {
                shipPos += hulls[i].offsetPositionFromParent;
            }
            for (var i = 0; i < hulls.Count; i++)
            {
                // Each hull's offset is flattened to Y = 0, shortened to 80 percent along Z and
                // turned by the view rotation before scaling.
                var offset = hulls[i].offsetPositionFromParent;
                offset.Y = 0;
                offset.Z *= 0.8f;
                offset = Vector3.Transform(offset, rotQ);

                var position3 = new Vector3(0, 0, 0) + (offset * thatScale);
                hulls[i].DrawFleetCombat(camerap, (Vector3.Zero - shipPos) / 100f, position3,
                    Quaternion.Identity, rotQ, state, thatScale, alpha, -1, 0, ModularShipPart.MirrorAxis.DISABLE,
                    i, new Random(numbor));
            }
            // Restores the global screen target before the sprite is drawn.
            Shared.Device.SetRenderTarget(ScreenManager.renderTargetGlobal);
            var texture = shipPartRenderTarget2D;
            // Sprite size is the target size times 15, scale, UI scale and imageScale. A
            // 480-pixel-wide target at scale 0.1, with the other two factors at 1, gives 720
            // pixels.
            var imagewidth = (int)(texture.Width * 15 * scale * Shared.uiScale * imageScale);
            var imageheight = (int)(texture.Height * 15 * scale * Shared.uiScale * imageScale);
            var destRect = new Rectangle ((int)(coords.X - (imagewidth / 2)), (int)(coords.Y - (imageheight / 2)), imagewidth, imageheight);
            var state2 = GraphicsStates.State.DrawAlphaBlend;
            // Uses the stencil-aware blend state when stenciling was on before this call.
            if (oldStencilEnable)
                state2 = GraphicsStates.State.StencilUseAlphaBlend;
            SpriteBatchXNA.Begin(state2, SpriteSortMode.Immediate);
            SpriteBatchXNA.Draw(texture, destRect, new Color(1f, 1f, 1f, alpha));
            SpriteBatchXNA.End();
        }

        /// <summary>
        /// Draws the ship in the combat view at position, turning each hull's offset by
        /// globalRotation. Base-hex visibility is refreshed first. A hull with no child parts is
        /// skipped, except while the shipyard screen is active and editing this ship.
        /// </summary>
        public void DrawFleetCombat(Camera camera, Vector3 position, Quaternion rotation, Quaternion globalRotation, Ship.ShipState state, float scale, float alpha, int numbor)
        {
            Random random = null;
            
            if (state == Ship.ShipState.Disabled || state == Ship.ShipState.Wreck)
                random = new Random(numbor * 123);

            UpdateBaseHexVisibility();
            for (int i = 0; i < hulls.Count; i++)
            {
                var calculatedPosition = Vector3.Transform(hulls[i].offsetPositionFromParent, globalRotation);
                if (hulls[i].childParts.Count > 0 || (ShipYardScreen.instance.IsActive && ShipYardScreen.instance.editingShip == this))
                {
                    hulls[i].DrawFleetCombat(camera, Vector3.Zero, position + calculatedPosition, rotation, globalRotation,
                    state, scale, alpha, -1, 0, ModularShipPart.MirrorAxis.DISABLE, i, random);
                }
            }
        }

        /// <summary>
        /// For each hull grouping, hides every base hex in it when any base hex in the group has
        /// child parts, and shows them again otherwise. Because AddHull makes one-hull groups, a
        /// bare base hex stays visible and one with parts attached is hidden.
        /// </summary>
        private void UpdateBaseHexVisibility()
        {
            for (int i = 0; i < hullGroupings.Count; i++)
            {
                var hideBaseHex = false;
                //Find out if any hull in the grouping has parts attached
                for (int j = 0; j < hullGroupings[i].Count; j++)
                {
                    if (hulls[hullGroupings[i][j]].baseHex == true && hulls[hullGroupings[i][j]].childParts.Count > 0)
                        hideBaseHex = true;
                }
                //If this grouping has a base hex, and parts are attached, hide the base hex
                for (int j = 0; j < hullGroupings[i].Count; j++)
                {
                    if (hulls[hullGroupings[i][j]].baseHex == true)
                        hulls[hullGroupings[i][j]].invisible = hideBaseHex;
                }
            }
        }

        /// <summary>
        /// Refreshes base-hex visibility, then draws every hull with the given effect. It passes
        /// the ship's currentPosition and each hull's offset added to position.
        /// </summary>
        public void DrawWithShader(Camera camera, Effect effect, Quaternion rotation, Vector3 position, float scale, float partScaleFac, float alpha)
        {
            UpdateBaseHexVisibility();
            for (int i = 0; i < hulls.Count; i++)
            {
                hulls[i].DrawWithShader(camera, effect, currentPosition, hulls[i].offsetPositionFromParent + position, 
                    Quaternion.Identity, rotation, scale, partScaleFac, alpha, ModularShipPart.MirrorAxis.DISABLE, i, false);
            }
        }

        /// <summary>
        /// Only changes the stored position that DrawWithShader, Clone and GetPosition read.
        /// </summary>
        public void Translate(Vector3 translation)
        {
            currentPosition += translation;
        }

        /// <summary>
        /// Attaches a picked-up part under the part with the given ID in the given hull and returns
        /// true. If no such part exists it returns false and changes nothing. After attaching, it
        /// clears the shipyard's placing and preview flags and runs UpdateStats, which renumbers
        /// every hull and refreshes costs and weapons for owner.
        /// </summary>
        public bool AttachPart(int hullID, int ID, Vector3 location, Vector3 rotation, ModularShipPart pickedUpPart, ModularShipPart.MirrorAxis flipAxisOverride, ModularShipPart.MirrorAxis mirrorAxisOverride, int owner)
        {
            var parentPart = FindPartByID(hullID, ID);
            if (parentPart != null)
            {
                // IDs are set on the part's subtree before it joins the tree.
                pickedUpPart.SetIDsRecursively(this, hullID, parentPart);
                parentPart.AttachChildPart(location, rotation, pickedUpPart, flipAxisOverride, mirrorAxisOverride);
                pickedUpPart = null;
                ShipYardScreen.instance.placingPart = false;
                ShipYardScreen.instance.drawPartPreview = false;
                UpdateStats(owner);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaches and returns the part found by ID in that hull; the caller can attach it again
        /// with AttachPart.
        /// </summary>
        public ModularShipPart PickUpPartByID(int hullID, int ID)
        {
            var parentPart = FindPartByID(hullID, ID);
            hulls[hullID].DetachChildPart(parentPart);
            return parentPart;
        }

        /// <summary>
        /// Searches only the given hull's tree, so hullID must be a valid index into hulls.
        /// </summary>
        public ModularShipPart FindPartByID(int hullID, int ID)
        {
            return hulls[hullID].Find(ID);
        }

        /// <summary>
        /// Builds a new design with the same name, class, flags and position. Each hull root is
        /// cloned and added with AddHull. Every non-root part is then cloned and attached under the
        /// part in the new ship that has its parent ID, so a part is kept only if its parent was
        /// attached earlier in the same list. The clone's stats are computed for raceOfClonedShip.
        /// </summary>
        public ModularShip Clone(int raceOfClonedShip)
        {
            var newShip = new ModularShip();
            newShip.shipName = shipName;
            newShip.currentPosition = new Vector3(currentPosition.X, currentPosition.Y, currentPosition.Z);
            newShip.shipClass = shipClass;
            newShip.buildable = buildable;
            newShip.editable = editable;
            newShip.hideFromStarbase = hideFromStarbase;

            for (int i = 0; i < hulls.Count; i++)
            {
                var hullToClone = hulls[i];
                newShip.AddHull(hullToClone.Clone());
                var part = hullToClone.GetPartList(-1);
                for (int j = 0; j < part.Count; j++)
                {
                    var partToClone = part[j];
                    if (partToClone.parentID < 0)
                        continue;
                    var parent = newShip.FindPartByID(i, partToClone.parentID);
                    if (parent != null)
                    {
                        var clonedPart = partToClone.Clone();
                        parent.AttachChildPart(partToClone.offsetPositionFromParent, partToClone.defaultRotation, clonedPart, partToClone.flipAxis, partToClone.mirrorAxis);
                        // Restores the source IDs on the clone after attaching, because later
                        // parts in this loop find their parents in the new ship by these IDs.
                        clonedPart.parentID = partToClone.parentID;
                        clonedPart.partID = partToClone.partID;
                    }
                }
            }

            // Runs while the clone's extra lists are still empty, so the costs it sets cover the
            // parts only. The weapon and module name lists are then replaced with copies of the
            // source's lists, and the extras are copied after that.
            newShip.UpdateStats(raceOfClonedShip);
            newShip.weaponsAttached = new List<string>();
            newShip.modulesAttached = new List<string>();
            for (var i = 0; i < weaponsAttached.Count; i++)
            {
                newShip.weaponsAttached.Add(weaponsAttached[i]);
            }
            for (var i = 0; i < modulesAttached.Count; i++)
            {
                    newShip.modulesAttached.Add(modulesAttached[i]);
            }
            newShip.weaponsAttachedExtra = new List<string>();
            newShip.modulesAttachedExtra = new List<string>();
            for (var i = 0; i < weaponsAttachedExtra.Count; i++)
            {
                newShip.weaponsAttachedExtra.Add(weaponsAttachedExtra[i]);
            }
            for (var i = 0; i < modulesAttachedExtra.Count; i++)
            {
                newShip.modulesAttachedExtra.Add(modulesAttachedExtra[i]);
            }
            return newShip;
        }

        public Vector3 GetPosition()
        {
            return currentPosition;
        }

        /// <summary>
        /// Refills a hull's pool with IDs 2 to 254, 253 in all, in ascending order, so PopID hands
        /// them out lowest first. IDs 0 and 1 are never in the pool.
        /// </summary>
        public void ResetIDs(int hullID)
        {
            unassignedIDs[hullID].Clear();
            for (var i = 2; i < 255; i++)
            {
                unassignedIDs[hullID].Add(i);
            }
        }

        /// <summary>
        /// Returns an ID to the end of the hull's pool. IDs of 255 and above, and IDs already in
        /// the pool, throw.
        /// </summary>
        public void FreePartID(int hullID, int ID)
        {
            if (ID >= 255)
            {
                throw new ArgumentOutOfRangeException("Cannot free ship part ID greater than 255.");
            }
            if (unassignedIDs[hullID].Contains(ID))
            {
                throw new ArgumentException("Cannot free already-freed part ID.");
            }
            unassignedIDs[hullID].Add(ID);
        }

        /// <summary>
        /// Takes the first ID in the hull's pool: right after ResetIDs that is 2, then 3, and so
        /// on. Throws once all 253 have been taken.
        /// </summary>
        public int PopID(int hullID)
        {
            if (unassignedIDs[hullID].Count == 0)
            {
                throw new ArgumentOutOfRangeException("Cannot attach more than 255 parts to a single ship design.");
            }
            int id = unassignedIDs[hullID][0];
            unassignedIDs[hullID].RemoveAt(0);
            return id;
        }

        public void SetNotEditable()
        {
            editable = false;
        }

        public bool IsEditable()
        {
            return editable;
        }

        /// <summary>
        /// Passes the race name on to each hull.
        /// </summary>
        internal void Regenerate(string racename)
        {
            for (var i = 0; i < hulls.Count; i++)
            {
                hulls[i].Regenerate(racename);
            }

        }

        /// <summary>
        /// Writes an editable design in the format Load reads: header comments, name and class,
        /// then each hull's parts in GetPartList order. Each part ends with Part End so that Load
        /// attaches it. Numbers are written with one decimal in invariant culture, so 0.707 is
        /// saved as 0.7 and reloads as 0.7. Rotations get four values, which Load reads as raw
        /// quaternion components. The file is written as ASCII.
        /// </summary>
        internal static void Save(ModularShip modularShip, string shipSaveFile)
        {
            if (!modularShip.editable)
                return; //Default ship designs are uneditable

            var shipSaveFileContent = "";
            shipSaveFileContent += "//Save file for Ship Design " + modularShip.shipName + "\r\n";
            shipSaveFileContent += "//Automatically generated on " + DateTime.Now.ToString() + "\r\n";
            shipSaveFileContent += "//Saved under game version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + "\r\n";
            shipSaveFileContent += "\r\n";
            shipSaveFileContent += "Ship Name = " + modularShip.shipName + "\r\n";
            shipSaveFileContent += "Ship Class = " + modularShip.shipClass + "\r\n";

            if (!modularShip.editable)
            {
                shipSaveFileContent += "Non-Editable\r\n";
            }

            shipSaveFileContent += "\r\n//Beginning ship parts list:\r\n\r\n";

            for (var i = 0; i < modularShip.hulls.Count; i++)
            {
                shipSaveFileContent += "//The next part is added as a new base hull hex because its parent ID is -1\r\n";
                var partList = modularShip.hulls[i].GetPartList(-1);
                for (var p = 0; p < partList.Count; p++)
                {
                    shipSaveFileContent += "Part Name = " + partList[p].name + "\r\n";
                    shipSaveFileContent += "Part ID = " + partList[p].partID + "\r\n";
                    shipSaveFileContent += "Part Parent ID = " + partList[p].parentID + "\r\n";
                    shipSaveFileContent += "Part Offset = " + partList[p].offsetPositionFromParent.X.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].offsetPositionFromParent.Y.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].offsetPositionFromParent.Z.ToString("0.0", CultureInfo.InvariantCulture) + "\r\n";
                    shipSaveFileContent += "Part Default Rotation = " + partList[p].defaultRotation.X.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].defaultRotation.Y.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].defaultRotation.Z.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].defaultRotation.W.ToString("0.0", CultureInfo.InvariantCulture) + "\r\n";
                    shipSaveFileContent += "Part Extra Rotation = " + partList[p].extraRotation.X.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].extraRotation.Y.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].extraRotation.Z.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].extraRotation.W.ToString("0.0", CultureInfo.InvariantCulture) + "\r\n";
                    shipSaveFileContent += "Part ScaleV3 = " + partList[p].partScale.X.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].partScale.Y.ToString("0.0", CultureInfo.InvariantCulture) + ", " + partList[p].partScale.Z.ToString("0.0", CultureInfo.InvariantCulture) + "\r\n";
                    shipSaveFileContent += "Part Mirror = " + partList[p].mirrorAxis.ToString() + "\r\n";
                    shipSaveFileContent += "Part Flip = " + partList[p].flipAxis.ToString() + "\r\n";
                    if (partList[p].invisible)
                        shipSaveFileContent += "Part Invisible\r\n";
                    shipSaveFileContent += "Part End\r\n\r\n";
                }
            }

            File.WriteAllText(shipSaveFile, shipSaveFileContent, Encoding.ASCII);
        }

        /// <summary>
        /// True if any part in any hull has exactly this name, compared case-sensitively.
        /// </summary>
        internal bool hasPart(string partName)
        {
            for (var i = 0; i < hulls.Count; i++)
            {
                var partList = hulls[i].GetPartList(-1);
                for (var p = 0; p < partList.Count; p++)
                {
                    if (partList[p].name == partName)
                        return true;
                }
            }
            return false;
        }
    }
}
