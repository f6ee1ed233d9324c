/*
 * Holds a meteor's type and a turn counter, with the possible meteor types listed below.
 */
using System;

namespace Predestination
{
    [System.Serializable]
    public class Meteor
    {
        public MeteorType type;
        public int turns;

        private Meteor()
        {
        }
        /// <summary>
        /// The Random argument is ignored, so every meteor made here is a Crater.
        /// </summary>
        public Meteor(Random rand)
        {
            type = MeteorType.Crater;
        }


        public enum MeteorType
        {
            AncientShip, GoldDeposit, Uranium, Ore, Ice, Parasite, Toxic, Crater, NuclearWinter
        }
    }
}
