/*
 * Runs a planet's per-turn surface and economy rules. Terraforming shares either blend toward a
 * chosen type or drift back toward the mix of environmentTypeOriginal. A disloyal planet defects
 * to a foreign empire, some buildings grow new deposits over time, and income is summed from
 * spaceports, markets, taxes and black-market sales of surplus. The file also handles orbital
 * survey scans, strikes, morale penalties and the countdown of building construction and upgrades.
 * All of these methods share the planet's stockpiles, terraform fractions, strike flags, owner and
 * map, so a side effect in one, such as clamping a negative store or clearing the survey ship, is
 * seen by the others.
 */
using System;
using System.Linq;
using System.Security.Policy;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Predestination;


namespace Predestination
{
    /// <summary>
    /// This class keeps track of a planet's industry and business/trading situation
    /// </summary>
    public partial class Planet
    {
        /// <summary>
        /// Returns true if terraforming is complete
        /// </summary>
        public bool Terraform(int amount, EnvironmentType terraformType)
        {
            // A positive amount pushes the chosen type up by one percentage point per unit and
            // pulls every other positive share down by the same step. Zero or a negative amount
            // ignores the chosen type and instead drifts all four shares toward the mix of
            // environmentTypeOriginal. changed gates the rounding, renormalising and
            // reclassification at the end, and completed is true only on the call where the target
            // share first reaches 1.
            bool completed = false;
            bool changed = false;

            if (amount > 0)
            {
                changed = true;
                if (terraformType == EnvironmentType.Terran)
                {
                    // A share already at 1 leaves nothing to do, so changed is cleared and the
                    // normalisation below is skipped.
                    if (terraformTerran >= 1f)
                    {
                        changed = false;
                    }
                    else
                    {
                        // With amount 5, a Terran share of 0.40 becomes 0.45 and each other share
                        // above zero drops by 0.05; shares at or below zero are not reduced
                        // further.
                        terraformTerran += 0.01f * amount;
                        if (terraformOcean > 0) { terraformOcean -= 0.01f * amount; }
                        if (terraformDesert > 0) { terraformDesert -= 0.01f * amount; }
                        if (terraformIce > 0) { terraformIce -= 0.01f * amount; }

                        // Reaching full Terran snaps the blend to pure Terran, so small leftovers
                        // in the other shares cannot survive past completion.
                        if (terraformTerran >= 1f)
                        {
                            terraformTerran = 1f;
                            terraformOcean = 0;
                            terraformDesert = 0;
                            terraformIce = 0;
                            completed = true;
                        }
                    }
                }
                // The Ocean, Ice and Desert branches repeat the Terran rule for their own share;
                // they are separate ifs, but terraformType can match only one of them.
                if (terraformType == EnvironmentType.Ocean)
                {
                    if (terraformOcean >= 1f)
                    {
                        changed = false;
                    }
                    else
                    {
                        terraformOcean += 0.01f * amount;
                        if (terraformTerran > 0) { terraformTerran -= 0.01f * amount; }
                        if (terraformDesert > 0) { terraformDesert -= 0.01f * amount; }
                        if (terraformIce > 0) { terraformIce -= 0.01f * amount; }

                        if (terraformOcean >= 1f)
                        {
                            terraformOcean = 1f;
                            terraformTerran = 0;
                            terraformDesert = 0;
                            terraformIce = 0;
                            completed = true;
                        }
                    }
                }
                if (terraformType == EnvironmentType.Ice)
                {
                    if (terraformIce >= 1f)
                    {
                        changed = false;
                    }
                    else
                    {
                        terraformIce += 0.01f * amount;
                        if (terraformOcean > 0) { terraformOcean -= 0.01f * amount; }
                        if (terraformDesert > 0) { terraformDesert -= 0.01f * amount; }
                        if (terraformTerran > 0) { terraformTerran -= 0.01f * amount; }

                        if (terraformIce >= 1f)
                        {
                            terraformIce = 1f;
                            terraformOcean = 0;
                            terraformDesert = 0;
                            terraformTerran = 0;
                            completed = true;
                        }
                    }
                }
                if (terraformType == EnvironmentType.Desert)
                {
                    if (terraformDesert >= 1f)
                    {
                        changed = false;
                    }
                    else
                    {
                        terraformDesert += 0.01f * amount;
                        if (terraformOcean > 0) { terraformOcean -= 0.01f * amount; }
                        if (terraformTerran > 0) { terraformTerran -= 0.01f * amount; }
                        if (terraformIce > 0) { terraformIce -= 0.01f * amount; }

                        if (terraformDesert >= 1f)
                        {
                            terraformDesert = 1f;
                            terraformOcean = 0;
                            terraformTerran = 0;
                            terraformIce = 0;
                            completed = true;
                        }
                    }
                }
            }
            else
            {
                // I need to be able to approach an optimum value for each terraform type
                // Each terraform type has a typical setting
                float idealDesert = 0;
                float idealOcean = 0;
                float idealIce = 0;
                float idealTerran = 0;
                // Pure types get a target of 1 for their own share, while Swamp, Arid and Tundra
                // split evenly between Terran and Ocean, Desert or Ice. Any other original type
                // leaves all four targets at 0, so every share drifts toward 0.
                if (environmentTypeOriginal == EnvironmentType.Terran)
                {
                    idealTerran = 1;
                }
                if (environmentTypeOriginal == EnvironmentType.Desert)
                {
                    idealDesert = 1;
                }
                if (environmentTypeOriginal == EnvironmentType.Ice)
                {
                    idealIce = 1;
                }
                if (environmentTypeOriginal == EnvironmentType.Ocean)
                {
                    idealOcean = 1;
                }
                if (environmentTypeOriginal == EnvironmentType.Swamp)
                {
                    idealOcean = 0.5f;
                    idealTerran = 0.5f;
                }
                if (environmentTypeOriginal == EnvironmentType.Arid)
                {
                    idealTerran = 0.5f;
                    idealDesert = 0.5f;
                }
                if (environmentTypeOriginal == EnvironmentType.Tundra)
                {
                    idealTerran = 0.5f;
                    idealIce = 0.5f;
                }

                // Allow for rounding errors that can occur due to 32-bit precision
                terraformTerran = (float)Math.Round(terraformTerran * 100, MidpointRounding.AwayFromZero) / 100;
                terraformOcean = (float)Math.Round(terraformOcean * 100, MidpointRounding.AwayFromZero) / 100;
                terraformDesert = (float)Math.Round(terraformDesert * 100, MidpointRounding.AwayFromZero) / 100;
                terraformIce = (float)Math.Round(terraformIce * 100, MidpointRounding.AwayFromZero) / 100;
                // Drift only happens when any share is more than 0.02 from its target; inside that
                // band the planet counts as settled and changed stays false.
                if ((Math.Abs(idealDesert - terraformDesert) > 0.02f) || (Math.Abs(idealOcean - terraformOcean) > 0.02f) || (Math.Abs(idealIce - terraformIce) > 0.02f) || (Math.Abs(idealTerran - terraformTerran) > 0.02f))
                {
                    changed = true;

                    // Actually we are not doing a 1-stage but a 2-stage process here, and not smoothly:
                    // First see if we need to add, then if we need to subtract

                    if (idealTerran > terraformTerran) { terraformTerran += 0.02f; }
                    if (idealDesert > terraformDesert) { terraformDesert += 0.02f; }
                    if (idealOcean > terraformOcean) { terraformOcean += 0.02f; }
                    if (idealIce > terraformIce) { terraformIce += 0.02f; }

                    // Each share first moves up 0.02 if below target, then down 0.02 if it is now
                    // above. A share short by less than a step, such as 0.49 toward 0.50, goes to
                    // 0.51 and back to 0.49 with no net change. A share of 0.30 toward 0.50 ends
                    // at 0.32, and 0.70 ends at 0.68.
                    if (idealTerran < terraformTerran) { terraformTerran -= 0.02f; }
                    if (idealDesert < terraformDesert) { terraformDesert -= 0.02f; }
                    if (idealOcean < terraformOcean) { terraformOcean -= 0.02f; }
                    if (idealIce < terraformIce) { terraformIce -= 0.02f; }
                }
            }

            if (changed)
            {
                // Allow for rounding errors that can occur due to 32-bit precision
                terraformTerran = (float)Math.Round(terraformTerran * 100, MidpointRounding.AwayFromZero) / 100;
                terraformOcean = (float)Math.Round(terraformOcean * 100, MidpointRounding.AwayFromZero) / 100;
                terraformDesert = (float)Math.Round(terraformDesert * 100, MidpointRounding.AwayFromZero) / 100;
                terraformIce = (float)Math.Round(terraformIce * 100, MidpointRounding.AwayFromZero) / 100;

                // The per-type water heights are read before the shares are renormalised and the
                // type is reassigned; they only feed the waterHeight blend further down.
                int terranWaterHeight = WaterHeight(EnvironmentType.Terran);
                int desertWaterHeight = WaterHeight(EnvironmentType.Desert);
                int iceWaterHeight = WaterHeight(EnvironmentType.Ice);
                int oceanWaterHeight = WaterHeight(EnvironmentType.Ocean);

                // If more than 100% earth map on a normalised sphere, then go back to make the numbers 100%
                Vector4 newTerraform = new Vector4(terraformTerran, terraformDesert, terraformIce, terraformOcean);
                // Dividing by the sum makes the four shares add up to 1: Terran 0.60 plus Ocean
                // 0.50 (sum 1.10) becomes about 0.545 and 0.455. The first newTerraform is
                // replaced here, and only the normalised one is kept.
                float terraformMaximum = (terraformTerran + terraformDesert + terraformIce + terraformOcean);
                newTerraform = new Vector4(terraformTerran / terraformMaximum, terraformDesert / terraformMaximum, terraformIce / terraformMaximum, terraformOcean / terraformMaximum);
                terraformTerran = newTerraform.X;
                terraformDesert = newTerraform.Y;
                terraformIce = newTerraform.Z;
                terraformOcean = newTerraform.W;


                // Later checks override earlier ones. A single share above 0.75 picks a pure type,
                // but a Terran share above 0.35 together with Desert, Ocean or Ice above 0.35
                // picks the mixed type instead, with Tundra checked last. If no rule matches,
                // environmentType keeps its previous value.
                if (terraformTerran > 0.75f)
                {
                    environmentType = EnvironmentType.Terran;
                }
                if (terraformDesert > 0.75f)
                {
                    environmentType = EnvironmentType.Desert;
                }
                if (terraformIce > 0.75f)
                {
                    environmentType = EnvironmentType.Ice;
                }
                if (terraformOcean > 0.75f)
                {
                    environmentType = EnvironmentType.Ocean;
                }
                if (terraformTerran > 0.35 && terraformDesert > 0.35f)
                {
                    environmentType = EnvironmentType.Arid;
                }
                if (terraformTerran > 0.35 && terraformOcean > 0.35f)
                {
                    environmentType = EnvironmentType.Swamp;
                }
                if (terraformTerran > 0.35 && terraformIce > 0.35f)
                {
                    environmentType = EnvironmentType.Tundra;
                }

                // Land types contribute linearly, but the ocean share is eased as 1 - (1 - o)^2,
                // so half ocean already gives 75% of the ocean height: o = 0.5 gives 1 - 0.25 =
                // 0.75. The sum is truncated to an int.
                this.waterHeight = (int)(terraformTerran * terranWaterHeight + terraformDesert * desertWaterHeight + terraformIce * iceWaterHeight + (1f - (1f - terraformOcean) * (1f - terraformOcean)) * oceanWaterHeight);

                // updateScreen is a field. It is reset on every changed call and raised only when
                // the share of terraformType, in whole percent rounded up, is a multiple of ten;
                // for example 0.60 gives 60. During drift, terraformType still decides which share
                // is tested.
                updateScreen = false;
                if (terraformType == EnvironmentType.Terran)
                {
                    if ((int)Math.Ceiling(terraformTerran * 100) % 10 == 0)
                    {
                        updateScreen = true;
                    }
                }
                if (terraformType == EnvironmentType.Ocean)
                {
                    if ((int)Math.Ceiling(terraformOcean * 100) % 10 == 0)
                    {
                        updateScreen = true;
                    }
                }
                if (terraformType == EnvironmentType.Ice)
                {
                    if ((int)Math.Ceiling(terraformIce * 100) % 10 == 0)
                    {
                        updateScreen = true;
                    }
                }
                if (terraformType == EnvironmentType.Desert)
                {
                    if ((int)Math.Ceiling(terraformDesert * 100) % 10 == 0)
                    {
                        updateScreen = true;
                    }
                }

                if (updateScreen)
                {
                    // A raised redraw flag only survives if the planet screen exists, is active
                    // and shows this very planet.
                    if (!(PlanetScreen.instance != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet == this))
                    {
                        updateScreen = false;
                    }
                }

                // completed can only be true when changed is, so this message appears once, on the
                // finishing call, and only for the player's race.
                if (completed == true && owner == Level.myRace)
                {
                    MainUI.taskBar.AddPlanetSurvey(this, "Terraforming is complete on " + name + ". \n \n Improved atmospheric conditions allow an additional city to be built on the planet.", false);
                }
            }

            return completed;
        }

        /// <summary>
        /// Moves the planet to the foreign empire with the lowest weighted score, warns the player
        /// if they were the loser, and has every race apply a diplomatic penalty concerning the
        /// former owner. Nothing happens when no existing foreign-owned planet is found.
        /// </summary>
        public void LoyaltyDefection()
        {
            // 'defection' means the planet's population crosses over to a different empire with different views
            if (owner < 0 || colonies == null || colonies.Count == 0) { return; }
            // The former owner is saved first because the capture further down may reassign owner,
            // and the penalty loop must still name the race that lost the planet.
            int oldOwner = owner;

            // find the closest, most favoured race, and go over to them
            float closestDistance = 1000000000;
            // closestDistance starts far above any plausible score, so the first candidate takes
            // the lead.
            Planet favoriteEmpirePlanet = null;
            for (int s = 0; s < Level.galaxy.stars.Count; s++)
            {
                for (int p = 0; p < Level.galaxy.stars[s].planets.Count; p++)
                {
                    // Only existing, owned planets of another race count. Planets around the same
                    // star with the same owner score identically, because the distance is measured
                    // between stars.
                    if (!Level.galaxy.stars[s].planets[p].exists) { continue; }
                    if (Level.galaxy.stars[s].planets[p].owner < 0) { continue; }
                    if (Level.galaxy.stars[s].planets[p].owner == owner) { continue; }

                    // weigh each foreign planet by its star's distance and by our opinion of its owner, the lowest value wins
                    float distance = 0;

                    // base distance 
                    float baseDistance = Vector3.Distance(Level.galaxy.stars[s].StarPosition, parentStar.StarPosition);

                    // star ID distance 
                    float starIDDistance = baseDistance / 50f;

                    // relative route factor 
                    // favour is between -100 and +100, scaled here to between -2.0 and 2.0
                    float favour = Level.races[owner].favour[Level.galaxy.stars[s].planets[p].owner];
                    // The score is star distance / 50 times the scaled favour. Stars 500 apart
                    // with favour 50 give 10 × 1.0 = 10. A negative favour gives a negative score,
                    // for example favour -50 gives -10, and any negative score beats every
                    // positive one. A favour of 0 gives 0 whatever the distance.
                    favour /= 100f;
                    favour *= 2f;
                    distance = starIDDistance * favour;

                    // The strict less-than keeps the first planet found on ties, in star order and
                    // then planet order.
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        favoriteEmpirePlanet = Level.galaxy.stars[s].planets[p];
                    }
                }
            }

            if (favoriteEmpirePlanet != null)
            {
                // The popup is built before the capture because it tests owner against the
                // player's race, and owner is still the losing race at this point.
                if(MainUI.taskBar != null && owner == Level.myRace)
                {
                    Texture2D planetTypeImage = MainUI.tooltips.tooltip.planetIcons[(int)environmentType];
                    // Scales the icon to 128 pixels wide times the UI scale, whatever the
                    // texture's own width.
                    float planetScale = (Shared.uiScale * 128f / planetTypeImage.Width);

                    MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                    popupInfo.AddImage(planetTypeImage, planetScale, false, new Vector2(0.05f, 0.1f));
                    popupInfo.AddTitle("Planet Defected!", 16f, true);
                    popupInfo.AddText("You have lost the loyalty of the population on " + name + " and a subversive organisation has overthrown the local government. \n \n The new provisional government has pledged its loyalty to the " + Level.races[favoriteEmpirePlanet.owner].demonym + " " + Race.Leader.governmentNames[Level.races[favoriteEmpirePlanet.owner].leader.governmentType] + " instead.", 12f, true, 0.2f , 0.8f);
                    popupInfo.AddRightButton("Close", null);
                    popupInfo.AddJingle("Jingle War Negative", 0.5f);
                    MainUI.taskBar.AddPopup(TaskBar.TaskbarType.Warning, popupInfo, false);
                }

                // Capture
                ConquerPlanet(favoriteEmpirePlanet.owner, true);
                // Every race, including the new owner, records a memory against oldOwner. The
                // former owner's own entry uses -20 and all others use -10, each with 100 as the
                // last argument.
                for (int r = 0; r < Level.races.Count; r++)
                {
                    if (r == oldOwner)
                    {
                        Level.races[r].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.MistreatCitizens, -20, oldOwner, 100);
                    }
                    else
                    {
                        Level.races[r].DiplomaticPenalty(Diplomacy.MemoryEvent.MemoryEventType.MistreatCitizens, -10, oldOwner, 100);
                    }
                }
            }

        }

        /// <summary>
        /// Gives every infrastructure on the planet one growth tick, in list order.
        /// </summary>
        private void ProcessDepositGrowth()
        {
            // Iterate through infrastructures and grow the deposits associated with certain ones
            for (int i = 0; i < infrastructure.Count; i++)
            {
                ProcessDepositGrowth(infrastructure[i]);
            }
        }
        /// <summary>
        /// For a building whose growDeposit is set, counts calls and, every growDepositTurns calls,
        /// tries to place one new deposit of that type. The deposit goes on a free hex of the
        /// infrastructure's territory whose environment matches the building's growDepositEnv.
        /// </summary>
        public void ProcessDepositGrowth(Infrastructure infra)
        {
            if (infra.building.growDeposit == Deposit.DepositType.Invalid) 
            {
                //Skip/do nothing
            }
            else
            {
                // The counter lives on the building, so it persists between calls. It is reset
                // when the period elapses whether or not a hex was free, so a failed attempt waits
                // a full period again. With growDepositTurns 3, growth is tried on every third
                // call.
                infra.building.growDepositTurnsCounter++;
                if (infra.building.growDepositTurnsCounter >= infra.building.growDepositTurns)
                {
                    infra.building.growDepositTurnsCounter = 0;

                    // Find squares adjacent to infrastructure hex, if one is free, then add a deposit
                    List<int> hexes = new List<int>();
                    for (int t = 0; t < infra.territory.Count; t++)
                    {
                        bool found = false;
                        // Setting i past the end stops the scan at the first deposit on this hex;
                        // only hexes with no deposit at all are kept.
                        for (int i = 0; i < deposits.Count; i++)
                        {
                            if (deposits[i].sq == infra.territory[t])
                            {
                                i = deposits.Count + 1;
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            hexes.Add(infra.territory[t]);
                        }
                    }
                    for (int t = 0; t < hexes.Count; t++)
                    {
                        if (map[hexes[t]].environment == infra.building.growDepositEnv)
                        {
                            //Skip
                        }
                        else
                        {
                            // Removing at t and stepping t back rechecks the element that shifted
                            // into this slot, so no candidate is skipped.
                            hexes.RemoveAt(t--);
                        }
                    }

                    if (hexes.Count > 0)
                    {
                        // The upper bound of Next is exclusive, so every remaining candidate hex
                        // has an equal chance.
                        int newSq = hexes[Shared.random.Next(0, hexes.Count)];
                        Deposit newDeposit = new Deposit(infra.building.growDeposit, newSq, rand, this);
                        this.placeDeposit(newDeposit, "grown, preplaced, depleted");
                        // FindDeposit is given the last index, which relies on placeDeposit having
                        // appended the new deposit to the end of deposits.
                        this.FindDeposit(deposits.Count - 1, owner);
                        RefreshInfrastructure(infra);
                        UpdateDeposits();
                        UpdateMap(false);
                        RefreshMapEmpty();
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Adds to the race total rather than setting it, so calling this twice in a turn counts
        /// the planet twice.
        /// </summary>
        public void UpdateSpaceMoneyPerTurn()
        {
            Level.races[owner].spaceMoneyPerTurn += CalculateSpaceMoneyPerTurn();
        }
        public int CalculateSpaceMoneyPerTurn()
        {
            if (owner < 0 || colonies == null || colonies.Count == 0) { return 0; }

            // Net income is spaceport income, the three market revenues truncated to ints,
            // industry tax and the tax field, minus upkeep and the truncated trade route cost. For
            // example, spaceport 4, markets 3.7, 2.2 and 0, industry tax 5, tax 10, upkeep 6 and
            // trade cost 1.5 give 4+3+2+0+5+10-6-1 = 17.
            int spaceMoney = 0;
            int spaceMoneyFromSpaceport = CalculateSpaceMoneyFromSpaceport();
            int spaceMoneyFromEnergyMarket = (int)moneyFromEnergyMarket;
            int spaceMoneyFromFoodMarket = (int)moneyFromFoodMarket;
            int spaceMoneyFromMetalMarket = (int)moneyFromMetalMarket;
            int spaceMoneyFromTax = CalculateMoneyFromIndustryTax();

            spaceMoney += spaceMoneyFromSpaceport;
            spaceMoney += spaceMoneyFromEnergyMarket;
            spaceMoney += spaceMoneyFromFoodMarket;
            spaceMoney += spaceMoneyFromMetalMarket;
            spaceMoney += spaceMoneyFromTax;
            spaceMoney += tax;
            spaceMoney -= upkeep;
            spaceMoney -= (int)tradeRouteCost;

            // CalculateTaxIncome runs after spaceMoney is fixed, so nothing it updates can alter
            // this return value.
            CalculateTaxIncome(this, CalculatePlanetGDP(this), null);

            return spaceMoney;
        }
        public int CalculateMoneyFromIndustryTax()
        {
            if (owner < 0 || colonies == null || colonies.Count == 0) { return 0; }

            // Money is one tenth of the taxed industry, truncated: 50 taxed industry gives 5, and
            // 9 gives 0. A negative taxed industry gives a negative result, for example -15 gives
            // -1, unless productionTax is 0.
            int industryForMoney = CalculateIndustryTaxed();
            int moneyFromTax = (int)(industryForMoney / 10f);
            if (Level.races[owner].productionTax == 0)
            {
                moneyFromTax = 0;
            }

            return moneyFromTax;
        }
        public int CalculateIndustryTaxed()
        {
            if (owner < 0 || colonies == null || colonies.Count == 0) { return 0; }

            // Net metal after use and trade is multiplied by productionTax as a percentage, so net
            // 200 at 25 gives 50. The int cast truncates toward zero.
            float industryForMoneyF = (float)(metalProduced + metalImported - metalUsed - metalExported) * Level.races[owner].productionTax * 0.01f;
            int industryForMoney = (int)industryForMoneyF;

            return industryForMoney;
        }

        public int CalculateMoneyFromMetalBlackMarket()
        {
            if (owner < 0 || colonies == null || colonies.Count == 0) { return 0; }

            // Surplus metal that would overflow storage is sold at the metal market rate. For
            // example, 80 stored plus 40 net against storage 100 leaves 20, which at a rate of 1.5
            // gives 30. Nothing is sold when there is no overflow or the rate is not positive.
            int moneyFromMetal = 0;
            // Unlike the food and energy versions, this one takes the net change from
            // CalculateNetMetal and leaves metalStored untouched.
            int netNetMetal = CalculateNetMetal() + metalStored;
            if (netNetMetal > metalStorage)
            {
                int diff = netNetMetal - metalStorage;
                // sell off excess at the market price
                if (diff > 0 && moneyFromMetalMarket > 0)
                {
                    int blackMarket = (int)Math.Max(0, diff * this.moneyFromMetalMarket);
                    moneyFromMetal += blackMarket;
                }
            }
            return moneyFromMetal;
        }
        public int CalculateMoneyFromFoodBlackMarket()
        {
            if (owner < 0 || colonies == null || colonies.Count == 0) { return 0; }

            int moneyFromFood = 0;
            // Food adds production and imports, subtracts use and exports, and sells the part
            // above foodStorage the same way as metal.
            int netNetFood = foodStored + foodProduced - foodUsed + foodImported - foodExported;
            if (netNetFood > foodStorage)
            {
                int diff = netNetFood - foodStorage;
                // sell off excess at the market price
                if (diff > 0 && moneyFromFoodMarket > 0)
                {
                    int blackMarket = (int)Math.Max(0, diff * this.moneyFromFoodMarket);
                    moneyFromFood += blackMarket;
                }
            }
            // This runs on every call for an owned, colonised planet, whether or not surplus was
            // sold: a negative stock is clamped to 0 and starvation is flagged. It checks the
            // stored value, not the projected netNetFood.
            if (foodStored < 0) { foodStored = 0; starvation = true; }
            return moneyFromFood;
        }
        public int CalculateMoneyFromEnergyBlackMarket()
        {
            if (owner < 0 || colonies == null || colonies.Count == 0) { return 0; }

            int moneyFromEnergy = 0;
            int netNetEnergy = energyStored + energyProduced - energyUsed + energyImported - energyExported;
            if (netNetEnergy > energyStorage)
            {
                int diff = netNetEnergy - energyStorage;
                // sell off excess at the market price
                if (diff > 0 && moneyFromEnergyMarket > 0)
                {
                    int blackMarket = (int)Math.Max(0, diff * this.moneyFromEnergyMarket);
                    moneyFromEnergy += blackMarket;
                }
            }
            // Energy gets the same clamp: a negative stock becomes 0 and powerfailures is set, and
            // nothing here clears the flag.
            if (energyStored < 0) { energyStored = 0; powerfailures = true; }
            return moneyFromEnergy;
        }

        public int CalculateSpaceMoneyFromSpaceport()
        {

            if (owner < 0 || colonies == null || colonies.Count == 0) { return 0; }

            // Space money from having your own space port (based on what TL your own space port is)
            int spaceMoney = 0;
            // Each other existing planet of the same star that has at least one colony and the
            // same owner adds the spacePort level once, so level 2 with two such planets gives 4.
            // A level of 0 gives nothing.
            if (spacePort > 0)
            {
                for (int i = 0; i < parentStar.planets.Count; i++)
                {
                    if (parentStar.planets[i].exists)
                    {
                        // This planet itself does not count
                        bool myOwnPlanet = false;
                        // planetNumber is compared with the index in parentStar.planets, so it has
                        // to match this planet's position in that list.
                        if (i == planetNumber) { myOwnPlanet = true; }
                        if (myOwnPlanet == false)
                        {
                            if (parentStar.planets[i].colonies.Count > 0 && parentStar.planets[i].owner == owner)
                            {
                                spaceMoney += spacePort;
                            }
                        }
                    }
                }
            }

            return spaceMoney;
        }

        /// <summary>
        /// Ends one strike chosen by p: 0 is industrial, 1 scientific and 2 administrative; any
        /// other value does nothing. The player's taskbar entry gets true as its second argument,
        /// whereas CauseStrike passes false when a strike starts.
        /// </summary>
        private void EndStrike(int p)
        {
            if (p == 0)
            {
                strikeIndustrial = false;
                if (owner == Level.myRace && MainUI.taskBar != null)
                {
                    MainUI.taskBar.AddStrikeIndustrial(this, true, false);
                }
            }
            if (p == 1)
            {
                strikeScientific = false;
                if (owner == Level.myRace && MainUI.taskBar != null)
                {
                    MainUI.taskBar.AddStrikeScientific(this, true, false);
                }
            }
            if (p == 2)
            {
                strikeAdministrative = false;
                if (owner == Level.myRace && MainUI.taskBar != null)
                {
                    MainUI.taskBar.AddStrikeAdministrative(this, true, false);
                }
            }
        }

        /// <summary>
        /// Surveys a planet and show potential deposits found as a taskbar notification
        /// </summary>
        public void ScanFromOrbit()
        {
            // Each call spends the scanner budget on unexplored hexes. The ship stays in orbit
            // until a call leaves budget unspent; then the results are reported, the ship is
            // released, and the surveying race may earn research points.
            if (surveyShipInOrbit != null)
            {
                if (!generated)
                {
                    GeneratePlanet(null, null); // Very important, required to make the map, don't skip!!!
                }
                if (surveyShipInOrbit != null)
                {
                    // Locking on the ship object serialises this scan with any other code that
                    // locks the same ship.
                    lock (surveyShipInOrbit)
                    {
                        if (surveyShipInOrbit.modules == null)
                        {
                            surveyShipInOrbit.UpdateModulesAndWeaponsAttached(); // To make sure that we find modules
                        }

                        // Every SurveyScanner effect gets its own pass with its own budget. The
                        // first pass that finishes the planet returns, so later scanners go unused
                        // on that call.
                        for (int m = 0; m < surveyShipInOrbit.modules.Count; m++)
                        {
                            for (int p = 0; p < surveyShipInOrbit.modules[m].passiveEffect.Count; p++)
                            {
                                if (surveyShipInOrbit.modules[m].passiveEffect[p] != Module.PassiveEffect.SurveyScanner)
                                {
                                    continue;
                                }

                                //instead of randomizing, we walk through the yet unexplored hexes on the planet and chip
                                //away at them in such a way as to simulate the ship scanning all the relevant area.
                                int surveyLimit = (int)surveyShipInOrbit.modules[m].effectStrengthPassive[p];

                                //while tutorials are running, survey three times as much of the surface
                                if (TutorialPopup.tutorials.Count > 0)
                                {
                                    surveyLimit *= 3;
                                }

                                bool empty = false;
                                // If GeneratePlanet did not leave a map, SetPlanet is tried
                                // directly. When that also fails, the method returns without
                                // setting updated and the ship stays in orbit.
                                if (map == null)
                                {
                                    PlanetGenerator.lastPlanetGenerated = null;
                                    PlanetGenerator.SetPlanet(this, null, null);
                                    PlanetGenerator.lastPlanetGenerated = null;
                                }
                                if (map == null)
                                {
                                    return;
                                }

                                //loop through the 100% land squares at a higher priority
                                for (int i = map.Length / 2; i < map.Length; i++)
                                {
                                    // The first pass walks the upper half of the map from its
                                    // midpoint and stops once the budget falls to half the scanner
                                    // strength, so strength 10 explores at most 5 hexes here.
                                    // During tutorials the budget starts at 30, so this pass can
                                    // use 25, because the half mark still comes from the untripled
                                    // strength.
                                    if (!map[i].isExplored[surveyShipInOrbit.owner])
                                    {
                                        if (surveyLimit > (int)surveyShipInOrbit.modules[m].effectStrengthPassive[p] / 2)
                                        {
                                            this.CompleteScoutMission(i, null, surveyShipInOrbit.owner);
                                            surveyLimit--;
                                        }
                                    }

                                    if (surveyLimit <= (int)surveyShipInOrbit.modules[m].effectStrengthPassive[p] / 2)
                                    {
                                        break;
                                    }
                                }

                                //if we havent met the limit, see if we arent able to reveal the extra columns of lower terrain
                                for (int i = map.Length / 2; i >= 0; i--)
                                {
                                    // The second pass walks from the midpoint down to index 0 and
                                    // spends whatever is left. The midpoint hex is visited by both
                                    // passes, but the isExplored check stops it from being scouted
                                    // twice.
                                    if (!map[i].isExplored[surveyShipInOrbit.owner])
                                    {
                                        if (surveyLimit > 0)
                                        {
                                            this.CompleteScoutMission(i, null, surveyShipInOrbit.owner);
                                            surveyLimit--;
                                        }
                                    }

                                    if (surveyLimit <= 0)
                                    {
                                        break;
                                    }
                                }

                                // Budget left after both passes means every hex was already
                                // explored for this race, so the survey is over. A budget used up
                                // exactly keeps the ship for another call, even if nothing remains
                                // to explore.
                                if (surveyLimit > 0)
                                {
                                    empty = true;
                                }

                                if (empty)
                                {
                                    if (surveyShipInOrbit.owner == Level.myRace)
                                    {
                                        string mineralsFound = "";
                                        string state = "";
                                        if (surveyShipInOrbit.shipClass == Ship.ShipClass.Probe)
                                        {
                                            state = "This survey probe has expired and will now self-destruct.";
                                        }
                                        else
                                        {
                                            state = "This survey ship has now left orbit and can be sent on another survey mission.";
                                        }

                                        int cropSoil = 0;
                                        int coalFound = 0;
                                        int survivors = 0;
                                        int gemsFound = 0;
                                        int crashedShips = 0;
                                        int geVents = 0;
                                        int goldFound = 0;
                                        int oreFound = 0;
                                        int scienceCuris = 0;
                                        int uraniumFound = 0;
                                        int unknownFound = 0;
                                        int fishFound = 0;
                                        int cactusCrops = 0;

                                        // Tallies known deposits by type for the surveying race.
                                        // Deposits it does not know yet are only counted as
                                        // Unknown, and a known type without its own counter is
                                        // left out.
                                        for (int d = 0; d < deposits.Count; d++)
                                        {
                                            if (deposits[d].known[surveyShipInOrbit.owner])
                                            {
                                                if (deposits[d].type == Deposit.DepositType.AncientRuins) { survivors++; }
                                                if (deposits[d].type == Deposit.DepositType.Coal) { coalFound++; }
                                                if (deposits[d].type == Deposit.DepositType.CrashedShip) { crashedShips++; }
                                                if (deposits[d].type == Deposit.DepositType.Crystals) { gemsFound++; }
                                                if (deposits[d].type == Deposit.DepositType.Food) { cropSoil++; }
                                                if (deposits[d].type == Deposit.DepositType.Fish) { fishFound++; }
                                                if (deposits[d].type == Deposit.DepositType.Cactus) { cactusCrops++; }
                                                if (deposits[d].type == Deposit.DepositType.GeothermalVent) { geVents++; }
                                                if (deposits[d].type == Deposit.DepositType.GoldDeposits) { goldFound++; }
                                                if (deposits[d].type == Deposit.DepositType.Ore) { oreFound++; }
                                                if (deposits[d].type == Deposit.DepositType.Research) { scienceCuris++; }
                                                if (deposits[d].type == Deposit.DepositType.Uranium) { uraniumFound++; }
                                            }
                                            if (!deposits[d].known[surveyShipInOrbit.owner])
                                            {
                                                unknownFound++;
                                            }
                                        }
                                        // Lines are appended in a fixed order, and a type appears
                                        // only if at least one was found, so an empty survey shows
                                        // just the header and the state sentence.
                                        if (cropSoil > 0)
                                        {
                                            mineralsFound = mineralsFound + cropSoil + " x Fertile Soil Deposits \n ";
                                        }
                                        if (fishFound > 0)
                                        {
                                            mineralsFound = mineralsFound + fishFound + " x Fish Clusters \n ";
                                        }
                                        if (cactusCrops > 0)
                                        {
                                            mineralsFound = mineralsFound + cactusCrops + " x Cactus Plots \n ";
                                        }
                                        if (oreFound > 0)
                                        {
                                            mineralsFound = mineralsFound + oreFound + " x Ore Deposits \n ";
                                        }
                                        if (coalFound > 0)
                                        {
                                            mineralsFound = mineralsFound + coalFound + " x Coal Deposits \n ";
                                        }
                                        if (geVents > 0)
                                        {
                                            mineralsFound = mineralsFound + geVents + " x Geothermal Vents \n ";
                                        }
                                        if (gemsFound > 0)
                                        {
                                            mineralsFound = mineralsFound + gemsFound + " x Gemstone Deposits \n ";
                                        }
                                        if (goldFound > 0)
                                        {
                                            mineralsFound = mineralsFound + goldFound + " x Gold Deposits \n ";
                                        }
                                        if (crashedShips > 0)
                                        {
                                            mineralsFound = mineralsFound + crashedShips + " x Crashed Ships \n ";
                                        }
                                        if (survivors > 0)
                                        {
                                            mineralsFound = mineralsFound + survivors + " x Ancient Ruins \n ";
                                        }
                                        if (uraniumFound > 0)
                                        {
                                            mineralsFound = mineralsFound + uraniumFound + " x Uranium Deposits \n ";
                                        }
                                        if (scienceCuris > 0)
                                        {
                                            mineralsFound = mineralsFound + scienceCuris + " x Scientific Curiosities \n ";
                                        }
                                        if (unknownFound > 0)
                                        {
                                            mineralsFound = mineralsFound + unknownFound + " x Unknown \n ";
                                        }

                                        mineralsFound = "Resources Found: \n \n" + mineralsFound + " \n \n" + state;

                                        if (MainUI.taskBar != null)
                                        {
                                            MainUI.taskBar.AddPlanetSurvey(this, mineralsFound, false);
                                        }
                                    }

                                    // A non-probe ship is revived in a new one-ship fleet at this
                                    // star, routed to the same star and advanced one turn. A probe
                                    // gets no fleet, so dropping surveyShipInOrbit below is all
                                    // that happens to it here.
                                    if (surveyShipInOrbit.shipClass != Ship.ShipClass.Probe)
                                    {
                                        surveyShipInOrbit.state = Ship.ShipState.Alive;
                                        Fleet planetScanFleet = new Fleet(surveyShipInOrbit.owner, parentStar.starNumber, new List<Ship>() { surveyShipInOrbit });
                                        Level.fleets.Add(planetScanFleet);
                                        planetScanFleet.SetDestination(parentStar.starNumber);
                                        planetScanFleet.AdvanceOneTurn();
                                    }

                                    // Eight environment types count as organic; any other type
                                    // skips the research bonus.
                                    bool organicEnv = false;
                                    if (environmentType == EnvironmentType.Arid)
                                    {
                                        organicEnv = true;
                                    }
                                    if (environmentType == EnvironmentType.Desert)
                                    {
                                        organicEnv = true;
                                    }
                                    if (environmentType == EnvironmentType.Gaia)
                                    {
                                        organicEnv = true;
                                    }
                                    if (environmentType == EnvironmentType.Ice)
                                    {
                                        organicEnv = true;
                                    }
                                    if (environmentType == EnvironmentType.Ocean)
                                    {
                                        organicEnv = true;
                                    }
                                    if (environmentType == EnvironmentType.Swamp)
                                    {
                                        organicEnv = true;
                                    }
                                    if (environmentType == EnvironmentType.Terran)
                                    {
                                        organicEnv = true;
                                    }
                                    if (environmentType == EnvironmentType.Tundra)
                                    {
                                        organicEnv = true;
                                    }

                                    // Each RPPerOrganicPlanetScanned effect adds its strength,
                                    // truncated to an int, to the surveying race's current
                                    // research project; with no project, the points are not added
                                    // anywhere.
                                    for (int mod = 0; mod < surveyShipInOrbit.modules.Count; mod++)
                                    {
                                        for (int p2 = 0; p2 < surveyShipInOrbit.modules[mod].passiveEffect.Count; p2++)
                                        {
                                            if (organicEnv && surveyShipInOrbit.modules[mod].passiveEffect[p2] == Module.PassiveEffect.RPPerOrganicPlanetScanned)
                                            {
                                                int RP = (int)surveyShipInOrbit.modules[mod].effectStrengthPassive[p2];
                                                if (Level.races[surveyShipInOrbit.owner].currentResearchProject != null)
                                                {
                                                    Level.races[surveyShipInOrbit.owner].currentResearchProject.researchPoints += RP;
                                                }
                                            }
                                        }
                                    }

                                    // Clearing the reference ends the survey, so later calls fall
                                    // straight through to set updated.
                                    surveyShipInOrbit = null;
                                    updated = true;
                                    return;

                                }
                            }
                        }
                    }
                }
            }
            // Reached when there is no ship, no scanner module, or the survey is not yet finished;
            // updated is set in each of these cases.
            updated = true;
        }

        /// <summary>
        /// Lowers permanentBonusMorale only if this planet is colonised and owned by ownerRace.
        /// When ownerRace is the player's race, the popup is queued on every call, whether or not
        /// this planet was affected.
        /// </summary>
        internal void ApplyGlobalMoraleHit(int totalMoralePenalty, int ownerRace, string title, string description)
        {
            if (owner >= 0 && colonies != null && colonies.Count > 0)
            {
                if (owner == ownerRace)
                {
                    permanentBonusMorale -= totalMoralePenalty;
                }
            }

            if (ownerRace == Level.myRace)
            {
                MainUI.PopupInfo popupInfo = new MainUI.PopupInfo(MainUI.PopupInfo.PopupType.Basic);
                // The popup reuses the war icon from DiplomacyScreen.instance, so that screen and
                // its treaties window must already exist when this runs.
                popupInfo.AddImage(DiplomacyScreen.instance.friendlyOptions.treatiesWindow.warIcon.whiteImage, 1.0f, false, new Vector2(0.075f, 0.1f));
                popupInfo.AddTitle(title, 16f, true);
                popupInfo.AddText(description, 12f, true, 0.1f, 0.75f);
                popupInfo.AddRightButton("Close", null);
                popupInfo.AddJingle("Jingle War Negative", 0.5f);
                MainUI.popupQueue.Add(popupInfo);
            }
        }

        /// <summary>
        /// On each call, every paid-for unfinished building loses one build turn. Each pending
        /// upgrade either waits for its metal cost or counts down, and at the end the old building
        /// is swapped for its upgrade in place.
        /// </summary>
        private void AdvanceBuildTurns()
        {
            foreach (Colony c in colonies)
            {
                List<Building> buildings = c.BuildingList();
                for (int b = 0; b < buildings.Count; b++)
                {
                    if (buildings[b].paidFor && !buildings[b].built)
                    {
                        // A building with buildTime 3 becomes built on the third call after it is
                        // paid for.
                        buildings[b].buildTime--;
                        if (buildings[b].buildTime <= 0)
                        {
                            buildings[b].built = true;
                        }
                    }

                    if (buildings[b].upgradingToTurns > 0)
                    {
                        // The upgrade cost is taken in one piece once metalStored covers it. The
                        // continue skips the countdown on the paying turn, so the first upgrade
                        // turn is counted on the next call.
                        if (buildings[b].upgradingToCost > 0)
                        {
                            //This works fine, but is an inefficient method of tracking the available funds instead of passing it around
                            //and removing them as they're used for buildings, demolishing, etc
                            if (metalStored >= buildings[b].upgradingToCost)
                            {
                                this.metalStored -= buildings[b].upgradingToCost;
                                buildings[b].upgradingToCost = 0;
                            }

                            continue;
                        }

                        buildings[b].upgradingToTurns--;
                        if (buildings[b].upgradingToTurns <= 0)
                        {
                            //We need to demolish the old building, and then place the new building (left to colony pools and timers to sort out themselves)
                            Building replacementBuilding = Building.Fetch(buildings[b].upgradingTo).Clone();

                            // The origin hex is read before demolition because the old building is
                            // about to leave the colony.
                            int originPoint = buildings[b].hexIndex;

                            //Cache these values
                            List<int> cachedHexes = new List<int>();
                            List<Colony.BuildingHex.Status> cachedHexStatii = new List<Colony.BuildingHex.Status>();
                            // Hex statuses around the footprint, from a 13 by 13 grid sized by
                            // sizeInSquares, are copied before demolition and written back after
                            // placement. Whatever status DemolishBuilding and PlaceBuilding set on
                            // those hexes is therefore replaced by the pre-upgrade value.
                            cachedHexes = Shared.RecursiveHexList(buildings[b].hexIndex, 13, 13, buildings[b].sizeInSquares, false);

                            for (int i = 0; i < cachedHexes.Count; i++)
                            {
                                cachedHexStatii.Add(c.buildingHexes[cachedHexes[i]].hexStatus);
                            }

                            c.DemolishBuilding(buildings[b], false, true);
                            c.PlaceBuilding(replacementBuilding, originPoint, true);

                            for (int i = 0; i < cachedHexes.Count; i++)
                            {
                                c.buildingHexes[cachedHexes[i]].hexStatus = cachedHexStatii[i];
                            }

                            // The new building is marked paid and built at once, so it does not
                            // count down its own buildTime, and its upgradingTo is cleared.
                            c.buildingHexes[originPoint].building.paidFor = true;
                            c.buildingHexes[originPoint].building.built = true;
                            c.buildingHexes[originPoint].building.upgradingTo = null;
                        }
                    }
                }

            }
        }

        private void CauseChaosEvent(int loyalty, int owner)
        {
            int chaosFactor = 0;
            if (loyalty > 0) { chaosFactor = 1; }
            if (loyalty > -25) { chaosFactor = 2; }
            if (loyalty > -50) { chaosFactor = 3; }
            if (loyalty > -75) { chaosFactor = 4; }
            if (loyalty > -100) { chaosFactor = 5; }
            if (loyalty <= -100) { chaosFactor = 6; }
        }
        /// <summary>
        /// Starts one random strike that is not already running, and notifies the player only when
        /// the owner argument is the player's race.
        /// </summary>
        private void CauseStrike(int owner)
        {
            // Strike types:
            // Industrial, Scientific, Administrative

            bool previousIndustrialStrike = strikeIndustrial;
            bool previousScientificStrike = strikeScientific;
            bool previousAdministrativeStrike = strikeAdministrative;

            // With all three strikes on, the loop below could never succeed, so the method returns
            // first. Otherwise at least one flag is false and the retry loop ends.
            if (strikeIndustrial == true && strikeScientific == true && strikeAdministrative == true)
            {
                return;
            }

            bool successfullyCausedStrike = false;
            while (successfullyCausedStrike == false)
            {
                // Next(0, 3) yields 0, 1 or 2 with equal chance. A pick that lands on a running
                // strike is retried, so each free strike is equally likely overall.
                int result = Shared.random.Next(0, 3);
                if (result == 0)
                {
                    if (this.strikeIndustrial == false)
                    {
                        this.strikeIndustrial = true;
                        successfullyCausedStrike = true;
                    }
                }
                if (result == 1)
                {
                    if (this.strikeScientific == false)
                    {
                        this.strikeScientific = true;
                        successfullyCausedStrike = true;
                    }
                }
                if (result == 2)
                {
                    if (this.strikeAdministrative == false)
                    {
                        this.strikeAdministrative = true;
                        successfullyCausedStrike = true;
                    }
                }
            }

            if (owner == Level.myRace)
            {
                // Exactly one flag changed from false to true, so the else-if chain posts a single
                // notice for that strike. The before values recorded at the start identify which
                // one.
                if (!previousIndustrialStrike && strikeIndustrial && MainUI.taskBar != null)
                {
                    MainUI.taskBar.AddStrikeIndustrial(this, false, false);
                }
                else if (!previousScientificStrike && strikeScientific && MainUI.taskBar != null)
                {
                    MainUI.taskBar.AddStrikeScientific(this, false, false);
                }
                else if (!previousAdministrativeStrike && strikeAdministrative && MainUI.taskBar != null)
                {
                    MainUI.taskBar.AddStrikeAdministrative(this, false, false);
                }
            }
        }
    }
}
