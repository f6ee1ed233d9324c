/*
 * Shield stores one shield's hit points, block amount and class, and the arcs around the ship that
 * it covers. AddArc records each arc together with a matching render scale, offset and angle. This
 * keeps shieldArcs, scale, offset and angles in step by index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Predestination {
  [Serializable]
  public class Shield {
    public enum ShieldArc {
      ForwardCenter,
      ForwardLeft,
      ForwardRight,
      RearCenter,
      RearLeft,
      RearRight
    }

    public List<ShieldArc> shieldArcs;

    public float blockAmount;
    public float maxHP;
    public float currentHP;

    /// <summary>
    /// Set from the module's Shieldclass value when the shield is built from a module.
    /// </summary>
    public int shieldClass;//higher block does more...e.g. level 2 - 6 damage is blocked etc

    public List<Vector3> scale;
    public List<Vector3> offset;
    public List<float> angles;

    public float DamageMultiplier;
    public bool regenerates;

    private Shield() {
    }

    /// <summary>
    /// The shield starts at full HP, with regeneration on. DamageMultiplier stays at its default of
    /// 0.
    /// </summary>
    public Shield(float hitpoints, float block, int shieldclass) {
      shieldArcs = new List<ShieldArc> ();

      blockAmount = block;
      maxHP = hitpoints;
      currentHP = maxHP;
      shieldClass = shieldclass;
      regenerates = true;

      offset = new List<Vector3> ();
      scale = new List<Vector3> ();
      angles = new List<float> ();
    }

    /// <summary>
    /// Scale grows with ship size, from 0.5 for the smallest classes up to 5 for a DoomStar. Offset
    /// is always zero. A class matching none of these branches adds no scale or offset, leaving
    /// those lists shorter than shieldArcs.
    /// </summary>
    public void AddArc(ShieldArc arc, Ship.ShipClass shipClass) {
      shieldArcs.Add (arc);

      if (shipClass == Ship.ShipClass.Probe) {
        scale.Add (new Vector3 (0.5f, 0.5f, 0.5f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      if (shipClass == Ship.ShipClass.Missile) {
        scale.Add (new Vector3 (0.5f, 0.5f, 0.5f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      if (shipClass == Ship.ShipClass.Fighter) {
        scale.Add (new Vector3 (0.5f, 0.5f, 0.5f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      if (shipClass == Ship.ShipClass.Frigate) {
        scale.Add (new Vector3 (0.8f, 0.8f, 0.8f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      if (shipClass == Ship.ShipClass.Cruiser) {
        scale.Add (new Vector3 (1.75f, 1.5f, 1.75f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      if (shipClass == Ship.ShipClass.Battleship) {
        scale.Add (new Vector3 (2.5f, 2f, 2.5f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      if (shipClass == Ship.ShipClass.Titan) {
        scale.Add (new Vector3 (3f, 2.5f, 3f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      if (shipClass == Ship.ShipClass.DoomStar) {
        scale.Add (new Vector3 (5f, 5f, 5f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      if (shipClass == Ship.ShipClass.Structure) {
        scale.Add (new Vector3 (2.5f, 2.5f, 2.5f));
        offset.Add (new Vector3 (0, 0, 0));
      }

      // The six arcs are spaced 60 apart around a full turn. Left arcs take 60 and 120, and right
      // arcs take 240 and 300.
      if (arc == ShieldArc.ForwardCenter) {
        angles.Add (0);
      }
      if (arc == ShieldArc.ForwardLeft) {
        angles.Add (60);
      }
      if (arc == ShieldArc.ForwardRight) {
        angles.Add (300);
      }
      if (arc == ShieldArc.RearCenter) {
        angles.Add (180);
      }
      if (arc == ShieldArc.RearLeft) {
        angles.Add (120);
      }
      if (arc == ShieldArc.RearRight) {
        angles.Add (240);
      }
    }

    /// <summary>
    /// Uses Frigate sizing, which gives scale 0.8.
    /// </summary>
    public void AddArc(ShieldArc arc) {
      AddArc (arc, Ship.ShipClass.Frigate);
    }
  }
}
