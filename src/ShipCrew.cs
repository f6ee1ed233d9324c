using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using CrashReporterDotNET;



namespace Predestination
{
    //This class defines a ship's  crew
    [System.Serializable] public class ShipCrew
    {
        #region Declarations
        //Serialisable data

        //List of crewmen
        public List<CrewMember> crewList;
        //Maximum size of this crew
        public int maxCrewSize;
        //Faction that this crew works for
        public int owner;
        #endregion

        //Default constructor (for serialisation)
        private ShipCrew() { }
        /// <summary>
        /// The list starts empty. AutoFillCrew or AddCrewMember fills it, up to maxCrewSize.
        /// </summary>
        public ShipCrew(int maxCrewSize, int ownerRace)
        {
            crewList = new List<CrewMember>();
            owner = ownerRace;
            this.maxCrewSize = maxCrewSize;
        }

        //Method for populating this crew with the owning faction's normal crewmen
        public void AutoFillCrew()
        {
            //If the crew isn't full
            while (crewList.Count < maxCrewSize)
            {
                //Add a new member
                crewList.Add(Generate(owner));
            }
        }

        //Method for adding a new crewmen
        public void AddCrewMember(CrewMember crewMember)
        {
            //If the crew list is not already full
            if (crewList.Count < maxCrewSize)
            {
                //Add the crew member
                crewList.Add(crewMember);
            }
        }

        //Method for generating n crew members
        internal static List<CrewMember> Generate(int numberOfCrewMembers, int race)
        {
            List<CrewMember> crewMembers = new List<CrewMember>();
            for (int i = 0; i < numberOfCrewMembers; i++)
            {
                // Each member gets its own random roll. A count of zero or less returns an empty
                // list.
                crewMembers.Add(Generate(race));
            }
            return crewMembers;
        }

        internal static CrewMember Generate(int race)
        {
            //Generate a random number in range 0 to 1
            double randomNo = Shared.random.NextDouble();
            //Create random crewmember via formula determined by race
            CrewMember crewMember = new CrewMember(race, randomNo);
            //Return the crew member to finish 
            return crewMember;
        }

        //Method for removing the crewmen in order by:
        //Elite
        //XP
        internal void RemoveOneCrewman()
        {
            //Sort by elite first (push all elites to end)
            for (int i = 0; i < crewList.Count; i++)
            {
                // Each pass compares i against every j, including earlier indices, not just later
                // ones.
                for (int j = 0; j < crewList.Count; j++)
                {
                    if (crewList[j].elite == true && crewList[i].elite == false)
                    {
                        CrewMember temp = crewList[i];
                        crewList[i] = crewList[j];
                        crewList[j] = temp;
                    }
                }
            }

            //Sort the elites by XP next 
            //Higher crew XP to the end
            for (int i = 0; i < crewList.Count; i++)
            {
                for (int j = 0; j < crewList.Count; j++)
                {
                    // Only pairs where both members are elite are compared, so non-elites keep
                    // their positions in this pass.
                    if (crewList[i].elite == true && crewList[j].elite == true)
                    {
                        if (crewList[i].currentXP < crewList[j].currentXP)
                        {
                            CrewMember temp = crewList[i];
                            crewList[i] = crewList[j];
                            crewList[j] = temp;
                        }
                    }
                }
            }
            
            //Sort the non-elites by XP next 
            //Higher crew XP to the end
            for (int i = 0; i < crewList.Count; i++)
            {
                for (int j = 0; j < crewList.Count; j++)
                {
                    // Only pairs where both members are non-elite are compared, so elites keep
                    // their positions in this pass.
                    if (crewList[i].elite == false && crewList[j].elite == false)
                    {
                        if (crewList[i].currentXP < crewList[j].currentXP)
                        {
                            CrewMember temp = crewList[i];
                            crewList[i] = crewList[j];
                            crewList[j] = temp;
                        }
                    }
                }
            }
            // Only the member at index 0 after the three passes is removed. An empty crew throws
            // ArgumentOutOfRangeException.
            crewList.RemoveAt(0);
        }
    }
}
