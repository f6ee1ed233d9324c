namespace Predestination
{
    /// <summary>
    /// A missile flying toward one planet, owned by a race index. The constructor does not set
    /// alive, so it starts false.
    /// </summary>
    public class Missile
    {
        public int owner;
        public int speed; //how fast the missile moves
        public int targetPlanet;//what is the end destination (planet is static so we can store a number)
        public bool alive; //for garbage collection

        public MissileType type; //Nuke,Vortex etc..

        public enum MissileType
        {
            Nuclear,
            Vortex,
            Homing,
            Thermolytic,
        }

        /// <summary>
        /// The owner comes from ownerRace and the target is a planet index, both stored as given.
        /// </summary>
        public Missile(int ownerRace, MissileType missileType, int MissileSpeed, int targetEnemyPlanet)
        {
            type = missileType;
            owner = ownerRace;
            speed = MissileSpeed;
            targetPlanet = targetEnemyPlanet;
        }
    }
}
