/*
 * Holds the game's shared palette as static Colour fields, one for each visual state: map squares,
 * deposits, planet environments, lines, combat hexes and diplomacy. Every field stays null until
 * Initialise runs. Initialise assigns each field and, for most of them, attaches a separate border
 * Colour. Each field holds a single shared instance, so a caller that calls SetBorder on it
 * changes that colour everywhere it is drawn. In glowing entries, the speed argument sets the
 * cycle length: speed 4 gives 480 / 4 = 120 frames, 8 gives 60, 2 gives 240 and 1 gives 480.
 */
using Microsoft.Xna.Framework;

namespace Predestination
{
    public class Colours
    {
        public static Colour Transparent;
        public static Colour White;

        /// <summary>
        /// Fleet movement colours. On success the colour pulses between black and green; on failure
        /// it pulses between dull red and bright red.
        /// </summary>
        public static Colour movingFleet;
        public static Colour movingFleetFail;

        public static Colour exploredSquare;
        public static Colour explorableSquare;
        public static Colour unexploredSquare;
        public static Colour scoutMissionSentToSquare;
        public static Colour scoutMissionDelete;
        public static Colour scoutMissionSurveying;

        public static Colour placeColonyInvalidHex;
        public static Colour placeColonyValidHex;
        public static Colour placeColonyValidHexCenter;
        public static Colour placeColonyInvalidHexCenter;

        public static Colour orbitalLine;

        public static Colour oreDeposit;
        public static Colour foodDeposit;
        public static Colour coalDeposit;
        public static Colour uraniumDeposit;
        public static Colour researchDeposit;
        public static Colour rareDeposit;

        public static Colour planetEnvironmentDesert;
        public static Colour planetEnvironmentIce;
        public static Colour planetEnvironmentTerran;
        public static Colour planetEnvironmentOcean;
        public static Colour planetEnvironmentMolten;
        public static Colour planetEnvironmentBarren;
        public static Colour planetEnvironmentToxic;
        public static Colour planetScoutWaypoint;
        public static Colour planetScoutWaypointPlace;
        public static Colour planetEnergyWind;
        public static Colour planetEnergyWave;
        public static Colour planetEnergyGeothermal;

        public static Colour planetScoutLine;
        public static Colour planetScoutLineDelete;
        public static Colour planetExpeditionLine;
        public static Colour planetColonyLine;
        public static Colour planetResourceUsedLine;
        public static Colour planetResourceUnusedLine;

        public static Colour deepCoreBorder;

        /// <summary>
        /// Combat overlays for weapon arcs, missile blast radius and targets in or out of range.
        /// </summary>
        public static Colour firingArc;
        public static Colour firingMissileExplosionRadius;
        public static Colour firingArcMouseOverEnemy;
        public static Colour firingArcShipInRangeFriendly;
        public static Colour firingArcShipInRangeEnemy;
        public static Colour firingShipNotInRangeFriendly;
        public static Colour firingShipNotInRangeEnemy;

        public static Colour insideLightningNebula;
        public static Colour insideCloakingNebula;

        public static Colour asteroidInSquare;
        public static Colour junkInSquare;
        public static Colour mineInSquare;
        public static Colour missileInSquare;

        public static Colour validDeploymentArea;
        public static Colour firingArea;
        public static Colour reactiveStrikeFriendly;
        public static Colour firingAreaFriendly;

        public static Colour emptyHex;
        public static Colour validMoveHex;
        public static Colour reactiveStrike;
        public static Colour mouseOverHex;
        public static Colour threatenedHex;

        public static Colour diplomacyFriendly;
        public static Colour diplomacyNeutral;
        public static Colour diplomacyEnemy;
        public static Colour diplomacyWar;
        public static Colour diplomacyAlliance;
        public static Colour diplomacyPeace;
        public static Colour diplomacyNotMet;

        /// <summary>
        /// Must run before any field is read. Calling it again replaces every instance, so
        /// references taken earlier keep pointing at the old objects.
        /// </summary>
        public static void Initialise ()
        {
            // Speed 4 with rotation gives a 120-frame cycle in which each index step shifts the
            // phase by 40 frames. Items drawn with indices 0, 1 and 2 therefore pulse out of step.
            movingFleet = new Colour(new Color(0f, 0f, 0f, 1f), new Color(0.3f, 1f, 0.3f, 1f), 4, true);
            movingFleetFail = new Colour(new Color(0.5f, 0.3f, 0.3f, 1f), new Color(1f, 0.3f, 0.3f, 1f), 4, true);

            // Colours with no SetBorder call keep themselves as their border.
            diplomacyNotMet = new Colour(new Color(0.5f, 0.5f, 0.5f, 0.25f));

            diplomacyFriendly = new Colour(new Color(0.5f, 1.0f, 0.5f, 0.5f));

            diplomacyNeutral = new Colour(new Color(0.75f, 0.75f, 0.25f, 0.5f));
            diplomacyEnemy = new Colour(new Color(1.0f, 0.5f, 0.5f, 0.5f));

            // Speed 8 without rotation gives a 60-frame cycle with a fixed 20-frame offset for
            // every index. Alpha pulses between 0.75 and 1 along with the hue.
            diplomacyWar = new Colour(new Color(0.75f, 0.25f, 0.25f, 0.75f), new Color(1f, 0.4f, 0.4f, 1f), 8, false);
            diplomacyAlliance = new Colour(new Color(0.25f, 0.66f, 0.25f, 0.75f), new Color(0.4f, 1f, 0.4f, 1f), 8, false);
            diplomacyPeace = new Colour(new Color(0.25f, 0.25f, 0.75f, 0.75f), new Color(0.4f, 0.4f, 1f, 1f), 8, false);

            // The border is a separate instance holding the same colour, instead of the
            // constructor's self reference.
            Transparent = new Colour(new Color(0f, 0f, 0f, 0f));
            Transparent.SetBorder(new Colour(new Color(0f, 0f, 0f, 0f)));

            White = new Colour(new Color(1f, 1f, 1f, 1f));
            White.SetBorder(new Colour(new Color(1f, 1f, 1f, 1f)));

            // The fill is all zeros, so only the grey border at alpha 0.12 adds anything.
            exploredSquare = new Colour(new Color(0f, 0f, 0f, 0f));
            exploredSquare.SetBorder(new Colour(new Color(0.6f, 0.6f, 0.6f, 0.12f)));

            // Unexplored and explorable squares hold identical values but are separate instances,
            // so a later SetBorder on one leaves the other unchanged.
            unexploredSquare = new Colour(new Color(0f, 0f, 0f, 0.5f));
            unexploredSquare.SetBorder(new Colour(new Color(0.6f, 0.6f, 0.6f, 0.18f)));

            explorableSquare = new Colour(new Color(0f, 0f, 0f, 0.5f));
            explorableSquare.SetBorder(new Colour(new Color(0.6f, 0.6f, 0.6f, 0.18f)));

            // Sent and delete tints share alpha 0.1; surveying uses a darker green at alpha 0.25.
            scoutMissionSentToSquare = new Colour(new Color(0f, 0.5f, 0f, 0.1f));
            scoutMissionSentToSquare.SetBorder(new Colour(new Color(0f, 1f, 0f, 0.1f)));

            scoutMissionDelete = new Colour(new Color(0.5f, 0f, 0f, 0.1f));
            scoutMissionDelete.SetBorder(new Colour(new Color(0.5f, 0f, 0f, 0.1f)));

            scoutMissionSurveying = new Colour(new Color(0f, 0.1f, 0f, 0.25f));
            scoutMissionSurveying.SetBorder(new Colour(new Color(0f, 0.2f, 0f, 0.25f)));


            // Dark red pulsing between alpha 0.15 and 0.35 over 120 frames, phased by index. Its
            // border stays a static grey.
            placeColonyInvalidHex = new Colour(new Color(0.4f, 0f, 0f, 0.15f), new Color(0.4f, 0f, 0f, 0.35f), 4, true);
            placeColonyInvalidHex.SetBorder(new Colour(new Color(0.4f, 0.4f, 0.4f, 0.25f)));

            placeColonyValidHex = new Colour(new Color(0f, 0.4f, 0f, 0.25f));
            placeColonyValidHex.SetBorder(new Colour(new Color(0.4f, 0.4f, 0.4f, 0.24f)));

            // Centre hexes get a border alpha of 0.4, stronger than the 0.25 and 0.24 of the
            // surrounding hexes.
            placeColonyValidHexCenter = new Colour(new Color(0.4f, 0.4f, 0.4f, 0.25f));
            placeColonyValidHexCenter.SetBorder(new Colour(new Color(0.4f, 0.4f, 0.4f, 0.4f)));

            placeColonyInvalidHexCenter = new Colour(new Color(0.4f, 0f, 0f, 0.25f));
            placeColonyInvalidHexCenter.SetBorder(new Colour(new Color(0.4f, 0.4f, 0.4f, 0.4f)));

            // Each deposit pairs a fill at alpha 0.6 with a border of the same RGB at alpha 0.8.
            oreDeposit = new Colour(new Color(0.8f, 0.8f, 0.2f, 0.6f));
            oreDeposit.SetBorder(new Colour(new Color(0.8f, 0.8f, 0.2f, 0.8f)));

            foodDeposit = new Colour(new Color(0.4f, 0.8f, 0.6f, 0.6f));
            foodDeposit.SetBorder(new Colour(new Color(0.4f, 0.8f, 0.6f, 0.8f)));

            coalDeposit = new Colour(new Color(0.8f, 0.2f, 0.2f, 0.6f));
            coalDeposit.SetBorder(new Colour(new Color(0.8f, 0.2f, 0.2f, 0.8f)));

            uraniumDeposit = new Colour(new Color(0.8f, 0.2f, 0.8f, 0.6f));
            uraniumDeposit.SetBorder(new Colour(new Color(0.8f, 0.2f, 0.8f, 0.8f)));

            researchDeposit = new Colour(new Color(0.2f, 0.2f, 0.8f, 0.6f));
            researchDeposit.SetBorder(new Colour(new Color(0.2f, 0.2f, 0.8f, 0.8f)));

            rareDeposit = new Colour(new Color(0.8f, 0.8f, 0.8f, 0.6f));
            rareDeposit.SetBorder(new Colour(new Color(0.8f, 0.8f, 0.8f, 0.8f)));


            // Environment tints keep the fill's RGB in the border but set the border alpha to 0.
            // Fills use alpha 0.2, except ice at 0.4.
            planetEnvironmentDesert = new Colour(new Color(0.6f, 0.4f, 0.2f, 0.2f));
            planetEnvironmentDesert.SetBorder(new Colour(new Color(0.6f, 0.4f, 0.2f, 0.0f)));

            planetEnvironmentIce = new Colour(new Color(0.6f, 0.6f, 0.6f, 0.4f));
            planetEnvironmentIce.SetBorder(new Colour(new Color(0.6f, 0.6f, 0.6f, 0.0f)));

            planetEnvironmentTerran = new Colour(new Color(0.2f, 0.4f, 0.2f, 0.2f));
            planetEnvironmentTerran.SetBorder(new Colour(new Color(0.2f, 0.4f, 0.2f, 0.0f)));

            planetEnvironmentOcean = new Colour(new Color(0.2f, 0.2f, 0.6f, 0.2f));
            planetEnvironmentOcean.SetBorder(new Colour(new Color(0.2f, 0.2f, 0.6f, 0.0f)));
            
            planetEnvironmentToxic = new Colour(new Color(0.6f, 0.2f, 0.6f, 0.2f));
            planetEnvironmentToxic.SetBorder(new Colour(new Color(0.6f, 0.2f, 0.6f, 0.0f)));

            planetEnvironmentBarren = new Colour(new Color(0.4f, 0.4f, 0.4f, 0.2f));
            planetEnvironmentBarren.SetBorder(new Colour(new Color(0.4f, 0.4f, 0.4f, 0.0f)));
            
            planetEnvironmentMolten = new Colour(new Color(0.6f, 0.2f, 0.2f, 0.2f));
            planetEnvironmentMolten.SetBorder(new Colour(new Color(0.6f, 0.2f, 0.2f, 0.0f)));

            // The fill pulses between alpha 0.3 and 0.6 on a 120-frame cycle, with one phase for
            // every index. The border blends two all-zero colours, so it is all zeros on every
            // frame.
            planetEnergyWind = new Colour(new Color(0.7f, 0.7f, 0.7f, 0.3f), new Color(0.7f, 0.7f, 0.7f, 0.6f), 4, false);
            planetEnergyWind.SetBorder(new Colour(new Color(0.0f, 0.0f, 0.0f, 0.0f), new Color(0.0f, 0.0f, 0.0f, 0.0f), 4, true));

            planetEnergyWave = new Colour(new Color(0.55f, 0.55f, 0.8f, 0.3f), new Color(0.55f, 0.55f, 0.8f, 0.6f), 4, false);
            planetEnergyWave.SetBorder(new Colour(new Color(0.0f, 0.0f, 0.0f, 0.0f), new Color(0.0f, 0.0f, 0.0f, 0.0f), 4, true));

            // The only energy border with nonzero colour. It pulses between alpha 0.5 and 0.25
            // with a phase set by the index.
            planetEnergyGeothermal = new Colour(new Color(0.8f, 0.15f, 0.15f, 0.25f), new Color(0.8f, 0.15f, 0.15f, 0.5f), 4, false);
            planetEnergyGeothermal.SetBorder(new Colour(new Color(0.8f, 0.25f, 0.25f, 0.5f), new Color(0.8f, 0.25f, 0.25f, 0.25f), 4, true));

            // The fill is all zeros on every frame, while the border sweeps from opaque black to
            // opaque white, shifted by index.
            deepCoreBorder = new Colour(new Color(0.0f, 0.0f, 0.0f, 0.0f), new Color(0.0f, 0.0f, 0.0f, 0.0f), 4, true);
            deepCoreBorder.SetBorder(new Colour(new Color(0.0f, 0.0f, 0.0f, 1f), new Color(1f, 1f, 1f, 1f), 4, true));

            // No border is set, so the line's border is the line itself, pulsing from dark blue to
            // light blue.
            orbitalLine = new Colour(new Color(0.25f, 0.25f, 0.5f, 0.5f), new Color(0.5f, 0.5f, 1.0f, 0.5f), 4, true);

            // The fill uses one phase for all indices, while the border blends the same two
            // colours with a phase that follows the index.
            planetScoutWaypointPlace = new Colour(new Color(0.4f, 0.25f, 0.15f, 1f), new Color(0.8f, 0.6f, 0.25f, 1f), 4, false);
            planetScoutWaypointPlace.SetBorder(new Colour(new Color(0.4f, 0.25f, 0.15f, 1f), new Color(0.8f, 0.6f, 0.25f, 1f), 4, true));

            planetScoutWaypoint = new Colour(new Color(0.8f, 0.6f, 0.25f, 1f));
            planetScoutWaypoint.SetBorder(new Colour(new Color(0.8f, 0.6f, 0.25f, 1f)));

            // The lines get no separate border. They use alpha 0.75, except the used-resource line
            // at 0.25.
            planetScoutLine = new Colour(new Color(0.2f, 0.6f, 0.2f, 0.75f));
            planetScoutLineDelete = new Colour(new Color(0.6f, 0.2f, 0.2f, 0.75f));
            planetExpeditionLine = new Colour(new Color(0.6f, 0.6f, 0.2f, 0.75f));
            planetColonyLine = new Colour(new Color(0.6f, 0.6f, 0.6f, 0.75f));

            planetResourceUsedLine = new Colour(new Color(0.4f, 0.4f, 0.4f, 0.25f));
            planetResourceUnusedLine = new Colour(new Color(0.8f, 0.8f, 0.8f, 0.75f));

            firingArc = new Colour(0.3f, 0.3f, 0.4f, 0.5f);
            firingArc.SetBorder(new Colour(0.35f, 0.35f, 0.35f, 0.5f));

            // Speed 2 gives a 240-frame cycle with an 80-frame fill offset. The border colours use
            // Color's three-float form and are opaque.
            firingMissileExplosionRadius = new Colour(new Color(0.3f, 0.2f, 0.1f, 0.5f), new Color(0.4f, 0.3f, 0.15f, 0.5f), 2, false);
            firingMissileExplosionRadius.SetBorder(new Colour(new Color(0.3f, 0.2f, 0.1f), new Color(0.8f, 0.7f, 0.4f), 2, true));

            // Opaque brown fill on a 120-frame cycle, with a border that follows the index phase.
            firingArcMouseOverEnemy = new Colour(new Color(0.3f, 0.2f, 0.1f), new Color(0.6f, 0.4f, 0.2f), 4, false);
            firingArcMouseOverEnemy.SetBorder(new Colour(new Color(0.3f, 0.2f, 0.1f), new Color(0.8f, 0.7f, 0.4f), 4, true));

            // The friendly in-range and out-of-range colours share the same opaque green but are
            // separate instances.
            firingArcShipInRangeFriendly = new Colour(0.25f, 0.35f, 0.25f);
            firingShipNotInRangeFriendly = new Colour(0.25f, 0.35f, 0.25f);

            // The in-range enemy colour pulses from opaque dark red to a brighter red; the
            // out-of-range enemy colour is static.
            firingArcShipInRangeEnemy = new Colour(new Color(0.3f, 0.0f, 0.0f), new Color(0.6f, 0.1f, 0.1f), 4, false);
            firingShipNotInRangeEnemy = new Colour(0.35f, 0.25f, 0.25f);

            // Lightning and cloaking nebulae use identical grey values.
            insideLightningNebula = new Colour(0.2f, 0.2f, 0.2f, 0.5f);
            insideLightningNebula.SetBorder(new Colour(0.25f, 0.25f, 0.25f, 0.5f));

            insideCloakingNebula = new Colour(0.2f, 0.2f, 0.2f, 0.5f);
            insideCloakingNebula.SetBorder(new Colour(0.25f, 0.25f, 0.25f, 0.5f));

            // The fill is all zeros; the border has RGB 0.5, 0.5, 0 with alpha 0.
            asteroidInSquare = new Colour(0f, 0f, 0f, 0f);
            asteroidInSquare.SetBorder(new Colour(0.5f, 0.5f, 0.0f, 0.0f));

            junkInSquare = new Colour(0.4f, 0.2f, 0.1f, 0.25f);
            // Speed 1 gives a 480-frame cycle with a 160-frame step for each index, blending the
            // border from opaque black to brown. Mines and missiles follow the same pattern in
            // blue and yellow.
            junkInSquare.SetBorder(new Colour(new Color(0.0f, 0.0f, 0.0f), new Color(0.7f, 0.4f, 0.25f), 1, true));

            mineInSquare = new Colour(0.1f, 0.1f, 0.4f, 0.4f);
            mineInSquare.SetBorder(new Colour(new Color(0.0f, 0.0f, 0.0f), new Color(0.3f, 0.3f, 0.7f), 1, true));

            missileInSquare = new Colour(0.5f, 0.5f, 0.25f, 0.5f);
            missileInSquare.SetBorder(new Colour(new Color(0f, 0f, 0f), new Color(0.7f, 0.7f, 0.3f), 1, true));

            // Empty, move and deployment hexes are greys whose border alpha is higher than their
            // fill alpha.
            emptyHex = new Colour(0.25f, 0.25f, 0.25f, 0.25f);
            emptyHex.SetBorder(new Colour(0.25f, 0.25f, 0.25f, 0.6f));

            validMoveHex = new Colour(0.35f, 0.35f, 0.35f, 0.5f);
            validMoveHex.SetBorder(new Colour(0.35f, 0.35f, 0.35f, 0.75f));

            validDeploymentArea = new Colour(0.35f, 0.35f, 0.35f, 0.3f);
            validDeploymentArea.SetBorder(new Colour(0.35f, 0.35f, 0.35f, 0.4f));

            // Strike and firing hexes pair a darker fill at alpha 0.75 with a brighter border at
            // 0.85. Enemy is red, friendly is green or cyan, and the firing area is brown.
            reactiveStrike = new Colour(0.4f, 0.15f, 0.15f, 0.75f);
            reactiveStrike.SetBorder(new Colour(0.8f, 0.4f, 0.4f, 0.85f));

            reactiveStrikeFriendly = new Colour(0.15f, 0.4f, 0.15f, 0.75f);
            reactiveStrikeFriendly.SetBorder(new Colour(0.4f, 0.8f, 0.4f, 0.85f));


            firingArea = new Colour(0.4f, 0.3f, 0.15f, 0.75f);
            firingArea.SetBorder(new Colour(0.8f, 0.7f, 0.4f, 0.85f));

            firingAreaFriendly = new Colour(0.15f, 0.4f, 0.4f, 0.75f);
            firingAreaFriendly.SetBorder(new Colour(0.4f, 0.8f, 0.8f, 0.85f));

            // The threatened hex's fill alpha of 0.85 exceeds its border's 0.8.
            threatenedHex = new Colour(0.25f, 0.15f, 0.15f, 0.85f);
            threatenedHex.SetBorder(new Colour(0.8f, 0.4f, 0.4f, 0.8f));

            // The fill has alpha 0 at both ends of the glow, so only its RGB pulses. The border is
            // opaque grey on a 120-frame cycle with a phase set by the index.
            mouseOverHex = new Colour(new Color(0.25f, 0.25f, 0.25f, 0f), new Color(0.4f, 0.4f, 0.4f, 0f), 2, false);
            mouseOverHex.SetBorder(new Colour(new Color(0.4f, 0.4f, 0.4f), new Color(0.8f, 0.8f, 0.8f), 4, true));
        }
    }
}
