/*
 * Keeps one scout's queue of survey trips as six parallel lists that share an index: destination,
 * destination square, start point, start square, length and a manual flag. SendScoutMission
 * appends a trip that starts at the previous destination, or at the colony when the queue is
 * empty, using whichever of that point and its copies shifted 9,830,400 units each way along X
 * lies nearest the destination. With front set, it instead puts the trip second by rebuilding the
 * queue through the append path. DeleteScoutMission finds the last-queued trip to a square and
 * either removes it, restarting the next trip from the removed trip's start, or only marks its
 * index in highlightedScoutMission.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Predestination
{
    /// <summary>
    /// The state is public fields only, and every list below must stay the same length, because
    /// each trip is read and removed through one shared index.
    /// </summary>
    [Serializable]
    public class PlanetScout
    {
        public Vector3 colonyLocation;
        /// <summary>
        /// Begins as a copy of the colony location and is overwritten only when an appended trip's
        /// chosen start is one of the shifted copies.
        /// </summary>
        public Vector3 currentLocation;
        public int colonyHex;
        public int owner;
        public int turnsLeft;
        public List<Vector3> surveyMissions;
        public List<int> surveyMissionSquare;
        public List<int> surveyMissionStartLocationSquare;
        /// <summary>
        /// Holds the full start-to-destination distance when the trip is queued; on trip 0, a value
        /// below that full length means the trip is under way, and such a trip cannot be removed.
        /// </summary>
        public List<float> surveyMissionDistance;
        public List<bool> surveyMissionManual;
        public List<Vector3> surveyMissionStartLocation;
        /// <summary>
        /// Holds -1 when no trip is marked, otherwise the index found by a DeleteScoutMission call
        /// made with delete false.
        /// </summary>
        public int highlightedScoutMission;

        /// <summary>
        /// Leaves every list null, because only the public constructor creates them.
        /// </summary>
        private PlanetScout() { }

        //Generate new instance of the scout class
        public PlanetScout(Vector3 colonyLoc, int colonySquare, int ownerRace)
        {
            owner = ownerRace;
            colonyHex = colonySquare;
            colonyLocation = colonyLoc;
            currentLocation = new Vector3(colonyLoc.X, colonyLoc.Y, colonyLoc.Z);
            surveyMissions = new List<Vector3>();
            surveyMissionDistance = new List<float>();
            surveyMissionSquare = new List<int>();
            surveyMissionStartLocation = new List<Vector3>();
            surveyMissionStartLocationSquare = new List<int>();
            surveyMissionManual = new List<bool>();
            highlightedScoutMission = -1;

        }
        /// <summary>
        /// Searches from the back, so when several trips go to the same square only the last-queued
        /// one is considered. Returns true only when a trip is removed. With delete false it marks
        /// that trip's index and returns false. A trip 0 already under way is passed over, so the
        /// search ends with the mark cleared and false returned.
        /// </summary>
        public bool DeleteScoutMission(int square, bool delete)
        {
            for (int i = surveyMissions.Count - 1; i >= 0; i--)
            {
                int missionSquare = surveyMissionSquare[i];
                if (missionSquare == square)
                {
                    if (i == 0 && surveyMissionDistance[i] < Vector3.Distance(surveyMissions[i], surveyMissionStartLocation[i]))
                    {
                        //You cant delete a scout that already moving
                    }
                    else
                    {
                        if (delete)
                        {

                            // Removing at the same index from all six lists keeps the rest of the
                            // queue lined up. The trip that moves into this index then starts
                            // where the removed trip started.
                            Vector3 prevLoc = surveyMissionStartLocation[i];
                            int prevSquare = surveyMissionStartLocationSquare[i];
                            surveyMissions.RemoveAt(i);
                            surveyMissionDistance.RemoveAt(i);
                            surveyMissionSquare.RemoveAt(i);
                            surveyMissionStartLocation.RemoveAt(i);
                            surveyMissionManual.RemoveAt(i);
                            surveyMissionStartLocationSquare.RemoveAt(i);
                            if (i < surveyMissions.Count)
                            {
                                surveyMissionStartLocationSquare[i] = prevSquare;
                                // The old start is tried as it is and shifted 9,830,400 units each
                                // way, and the point nearest the next destination wins. For
                                // example, a start at X 9,800,000 and a destination at X 20,000
                                // are 9,780,000 apart, but the left-shifted start at X -30,400 is
                                // only 50,400 away, so that start is kept.
                                Vector3 wrap = new Vector3(9830.4F * 1000f, 0, 0);
                                Vector3 startLoc = prevLoc;
                                if (Vector3.Distance(prevLoc - wrap, surveyMissions[i]) < Vector3.Distance(startLoc, surveyMissions[i]))
                                    startLoc = prevLoc - wrap;
                                if (Vector3.Distance(prevLoc + wrap, surveyMissions[i]) < Vector3.Distance(startLoc, surveyMissions[i]))
                                    startLoc = prevLoc + wrap;
                                surveyMissionStartLocation[i] = startLoc;
                                // The length is reset to the full distance, so the trip 0 check
                                // above treats a promoted trip as not yet started.
                                surveyMissionDistance[i] = Vector3.Distance(startLoc, surveyMissions[i]);
                            }
                            highlightedScoutMission = -1;
                            return true;
                        }
                        else
                        {
                            highlightedScoutMission = i;
                            return false;
                        }
                    }
                }
            }
            highlightedScoutMission = -1;
            return false;

        }



        //Set a new survey mission
        public void SendScoutMission(Planet planet, Vector3 destination, int destinationsquare, bool manual)
        {
            SendScoutMission(planet, destination, destinationsquare, manual, false);
        }
        /// <summary>
        /// Marks the destination square as scouted for this owner before queuing; in front mode the
        /// rebuild marks every square it re-adds again.
        /// </summary>
        public void SendScoutMission(Planet planet, Vector3 destination, int destinationsquare, bool manual, bool front)
        {
            planet.map[destinationsquare].isScoutSent[owner] = true;
            Vector3 currLoc = colonyLocation;

            // To put a trip in at position 1, the queue is copied out, cleared and then rebuilt
            // through the append path. That way every later start location and distance is worked
            // out again from the new order, while the first trip keeps its own. It relies on the
            // queue already holding at least one trip,
            // because index 0 is read directly.
            if(front)
            {
                
                List<float> distlist = new List<float>(surveyMissionDistance);
                List<int> sqlist = new List<int>(surveyMissionSquare);
                List<bool> manlist = new List<bool>(surveyMissionManual);
                List<Vector3> startloclist = new List<Vector3>(surveyMissionStartLocation);
                List<int> startlocsqlist = new List<int>(surveyMissionStartLocationSquare);
                List<Vector3> misslist = new List<Vector3>(surveyMissions);
                surveyMissionDistance = new List<float>();
                surveyMissionSquare = new List<int>();
                surveyMissionManual = new List<bool>();
                surveyMissionStartLocation = new List<Vector3>();
                surveyMissionStartLocationSquare = new List<int>();
                surveyMissions = new List<Vector3>();
                // Re-adding the old first trip gives it a freshly computed start and length, so
                // the next three lines put its stored values back and keep its progress.
                SendScoutMission(planet, misslist[0], sqlist[0], manlist[0]);
                surveyMissionDistance[0] = distlist[0];
                surveyMissionStartLocation[0] = startloclist[0];
                surveyMissionStartLocationSquare[0] = startlocsqlist[0];
                // Appended straight after, so the new trip starts from the old first trip's
                // destination and sits at index 1.
                SendScoutMission(planet, destination, destinationsquare, manual);
                // The remaining trips follow in their old order, each now measured from the trip
                // before it, which for the first of them is the new trip.
                for(int i = 1; i < misslist.Count; i++)
                {
                    SendScoutMission(planet,misslist[i], sqlist[i], manlist[i], false);
                }
            }
            else
            {
                // A non-empty queue starts the new trip at the last destination and that trip's
                // square; an empty queue starts it at the colony and colonyHex.
                if (surveyMissions.Count > 0)
                {
                    currLoc = surveyMissions[surveyMissions.Count - 1];
                    surveyMissionStartLocationSquare.Add(surveyMissionSquare[surveyMissions.Count - 1]);
                }
                else
                {
                    surveyMissionStartLocationSquare.Add(this.colonyHex);
                }


                Vector3 searchCenter = currLoc;
                Vector3 searchCenterLeft = searchCenter - new Vector3(9830.4F * 1000f, 0, 0);
                Vector3 searchCenterRight = searchCenter + new Vector3(9830.4F * 1000f, 0, 0);
                float distToCenter = Vector3.Distance(searchCenter, destination);
                float distToLeftCenter = Vector3.Distance(searchCenterLeft, destination);
                float distToRightCenter = Vector3.Distance(searchCenterRight, destination);
                Vector3 startLocIM = searchCenter;
                float dIM = distToCenter;
                // The strict comparisons let the unshifted start win a tie, and the left copy win
                // a tie with the right one. For example, a last destination at X 100 and a
                // destination at X 9,830,000 are 9,829,900 apart, but the right copy at X
                // 9,830,500 is only 500 away, so that copy becomes the start.
                if (distToLeftCenter < dIM)
                {
                    startLocIM = searchCenterLeft;
                    dIM = distToLeftCenter;
                    currentLocation = searchCenterLeft;
                }
                if (distToRightCenter < dIM)
                {
                    startLocIM = searchCenterRight;
                    dIM = distToRightCenter;
                    currentLocation = searchCenterRight;
                }

                // All six lists grow by one here, which keeps the shared index lined up; the start
                // square was already added above.
                surveyMissionDistance.Add(dIM);
                surveyMissionSquare.Add(destinationsquare);
                surveyMissionManual.Add(manual);
                surveyMissionStartLocation.Add(startLocIM);
                surveyMissions.Add(destination);
            }            
        }



    }
}
