/*
 * Runs a planet's economy and its turn. The static methods take a Planet and work from its fields.
 * They decide which buildings and infrastructure get energy and staff, and they gather the ship
 * modules whose passive effects apply to the planet. They also derive population growth and
 * deaths, GDP, upkeep, tax, security, morale and health. The security, morale and tax methods read
 * the module list built by WorkOutShipModulesAffectingPlanet. TakeTurn then applies the stored
 * growth, deaths and trade figures, advances build and spy queues, and calls UpdateStats(false).
 * Only after that call does it move energy, food and metal into and out of the stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Predestination
{
    public partial class Planet
    {
        /// <summary>
        /// Runs in stages. First each colony is refreshed. An override marks all infrastructure on
        /// and fully staffed. Otherwise building outputs are updated and power is handed out in
        /// three passes: per-colony producer output, then planet-wide production plus trade, then
        /// stored energy. After that come the online flags, the infrastructure power state, the EMP
        /// cut-off and population staffing. Within each pass, buildings are served in list order,
        /// so buildings earlier in the list win when energy runs short.
        /// </summary>
        private static void UpdateStaffedAndOnlineInfrastructure(Planet planet, List<Module> modulesAffectingPlanet, bool onlineOverride)
        {
            //calculate population utilised by farms, metal deposit, research labs, factories and other infrastructure

            foreach (Colony c in planet.colonies)
            {
                // Each colony is pointed back at this planet before its stats are refreshed, on
                // both the override and the normal path.
                c.planet = planet;
                c.UpdateStats(onlineOverride);
            }

            // The override skips every energy and population check. Each infrastructure entry gets
            // its building's full staff count, and the method returns before any building's
            // powered or online flag is touched.
            if (onlineOverride)
            {
                foreach (Infrastructure i in planet.infrastructure)
                {
                    i.powered = true;
                    i.staffed = true;
                    i.staffAmount = i.building.staff;
                }

                return;
            }

            // energyProduced seeds the planet-wide budget used in pass two. energyStored seeds the
            // separate stored-energy budget used in pass three.
            int energyProduced = CalculateEnergyProduction(planet, modulesAffectingPlanet);
            int energyUsed = CalculateEnergyUsage(planet, modulesAffectingPlanet);
            int energyStored = planet.energyStored;

            List<Colony> colonies = planet.colonies;
            List<Infrastructure> infrastructure = planet.infrastructure;
            // The population snapshot used as the staffing budget is taken here, so staffing
            // ignores any change made later in this call.
            int originalPop = planet.populationStored;

            // The two energy budgets are independent. For example, with 50 produced and 20 stored,
            // consumers can first use up to 50 of net production in pass two, then up to 20 more
            // from storage in pass three.
            int energyLeft = energyStored;
            int energyLeftGross = energyProduced;

            //work out the GDP each building would produce if it had fully staffed population
            for (int col = 0; col < colonies.Count; col++)
            {
                List<Building> bList = colonies[col].BuildingList(false, false);

                for (int i = 0; i < bList.Count; i++)
                {
                    // The infrastructure loop below sits inside the colony loop. Each
                    // infrastructure building is therefore updated once per colony, always with a
                    // null colony and true as its last argument.
                    bList[i].Update(planet, colonies[col].sq, colonies[col], false);
                }

                for (int i = 0; i < infrastructure.Count; i++)
                {
                    infrastructure[i].building.Update(planet, infrastructure[i].sq, null, true);
                }
            }

            // The flags are cleared so that only this call decides them. Staffing later looks only
            // at entries left powered.
            foreach (Infrastructure i in infrastructure)
            {
                i.powered = false;
                i.staffed = false;
                i.staffAmount = 0;
            }

            //apply pass 1 of powered state to buildings and infrastructure - give those producing energy the chance to operate first
            //and lets those who consume energy the chance to operate if the building is small enough
            foreach (Colony c in colonies)
            {
                List<Building> bList = c.BuildingList(true, false);

                // gross is this colony's own running balance. Producer output is added only here
                // and never to energyLeftGross, which already starts from energyProduced.
                int gross = 0;

                for (int i = 0; i < bList.Count; i++)
                {
                    // Every building starts unpowered. A producer is switched on only if it is
                    // built and has no shutdown override.
                    bList[i].powered = false;

                    if (bList[i].built && bList[i].energyPerTurn > 0 && !bList[i].shutdownOverride)
                    {
                        bList[i].powered = true;
                        gross += bList[i].energyPerTurn;
                    }
                }

                // Second half of pass one. A built, non-overridden, non-city consumer is powered
                // only if it fits in what remains of its own colony's producer output. Example:
                // gross 10 with consumers of -4, -8 and -5 in that order. The -4 fits (leaving 6),
                // the -8 does not, and the -5 fits (leaving 1). The -8 waits for pass two.
                for (int i = 0; i < bList.Count; i++)
                {
                    if (bList[i].built && bList[i].energyPerTurn < 0 && !bList[i].shutdownOverride)
                    {
                        if (gross + bList[i].energyPerTurn >= 0 && !bList[i].city)
                        {
                            bList[i].powered = true;
                            gross += bList[i].energyPerTurn;

                            // Consumers powered locally are still charged against the planet-wide
                            // budget, so pass two sees only what they left over.
                            energyLeftGross += bList[i].energyPerTurn;
                        }
                    }
                }
            }

            // Trade is applied only after pass one, so the per-colony checks ignore exports and
            // imports.
            energyLeftGross -= planet.energyExported;
            energyLeftGross += planet.energyImported;

            //apply pass 1 of powered state to city hexes - everything else has been dealt with, time to see if cities can afford the energy upkeep
            foreach (Colony c in colonies)
            {
                // Every city building is powered without checking whether it is built, overridden
                // or affordable, and its energy is charged to the planet-wide budget. This can
                // drive energyLeftGross below zero, and then every consumer still waiting fails
                // pass two.
                List<Building> bList = c.BuildingList(true, false);

                for (int i = 0; i < bList.Count; i++)
                {
                    if (bList[i].city)
                    {
                        bList[i].powered = true;
                        energyLeftGross += bList[i].energyPerTurn;
                    }
                }
            }

            /*=============================================================================
            now running pass 2 of power states on all buildings:
            =============================================================================*/

            //pass two: go over the building list again, but this time ignore all small buildings and only focus on large consumers of power that didn't fit into the gross column
            foreach (Colony c in colonies)
            {
                // Pass two covers built, non-overridden buildings that are still unpowered:
                // consumers that did not fit their colony, plus zero-energy buildings. Each is
                // taken in list order while the planet-wide budget stays at zero or above.
                // Example: with 7 left, a -8 fails and a later -3 succeeds, leaving 4.
                List<Building> bList = c.BuildingList(true, false);

                for (int i = 0; i < bList.Count; i++)
                {
                    if (bList[i].built && !bList[i].powered && energyLeftGross + bList[i].energyPerTurn >= 0 && !bList[i].shutdownOverride)
                    {
                        bList[i].powered = true;
                        energyLeftGross += bList[i].energyPerTurn;
                    }
                }
            }

            // Pass three covers whatever is still unpowered and draws on stored energy. Continuing
            // the example with 20 stored, the -8 is now powered and energyLeft drops to 12.
            foreach (Colony c in colonies)
            {
                List<Building> bList = c.BuildingList(true, false);

                for (int i = 0; i < bList.Count; i++)
                {
                    if (bList[i].built && !bList[i].powered && energyLeft + bList[i].energyPerTurn >= 0 && !bList[i].shutdownOverride)
                    {
                        bList[i].powered = true;
                        energyLeft += bList[i].energyPerTurn;
                    }
                }
            }

            //set building online state and refresh GDP etc, now there should be no grey bars beign displayed
            foreach (Colony c in colonies)
            {
                List<Building> bList = c.BuildingList(true, false);

                for (int i = 0; i < bList.Count; i++)
                {
                    // A building is online only when it is both powered and built. City buildings
                    // are always online.
                    bList[i].online = false;
                    if (bList[i].powered && bList[i].built) { bList[i].online = true; }
                    if (bList[i].city) { bList[i].online = true; }
                }
            }

            // Depletion sets the building's shutdown override for good. That keeps it out of the
            // power passes on later calls, because this call's passes have already run.
            // Infrastructure counts as powered only when its building ended up powered and neither
            // shutdown flag is set.
            foreach (Infrastructure i in infrastructure)
            {
                if (i.shutdownDueToResourceDepletion) { i.building.shutdownOverride = true; }

                i.powered = false;
                if (i.building.powered && !i.shutdownDueToResourceDepletion && !i.building.shutdownOverride)
                {
                    i.powered = true;
                }
            }

            // While the EMP counter is positive, every infrastructure entry and its building are
            // forced off. This overrides the passes above and leaves nothing for the staffing loop
            // to staff. TakeTurn lowers the counter by one each turn.
            if (planet.empEffect > 0)
            {
                foreach (Infrastructure i in infrastructure)
                {
                    i.powered = false;
                    i.staffed = false;

                    i.building.online = false;
                    i.building.powered = false;
                }
            }

            //now, with the energy pass done, determine population consumption for all infrastructure and re-calculate online state
            //allow all buildings who produce energy, and small buildings that use energy to go first, as they will guarantee that the planet will not end up
            //with buildings that have no energy and produce no GDP, but consume vital population

            int popLeft = originalPop;

            // Powered entries take staff in list order. Each takes its building's full requirement
            // while population lasts. The first entry that cannot be fully staffed gets the
            // remainder and stays unstaffed, and every later entry gets 0. Example: with 25
            // population and three buildings needing 10 each, the first two are staffed and the
            // third gets 5. Entries that are road-damaged, depleted or unlinked (negative colony
            // index) take nobody.
            foreach (Infrastructure i in infrastructure)
            {
                if (!i.powered) { continue; }
                int staffReq = i.building.staff;

                i.staffed = false;
                i.staffAmount = 0;

                if (i.roadDamaged || i.shutdownDueToResourceDepletion || i.linkedColonyIndex < 0) { continue; }

                if (popLeft >= staffReq)
                {
                    i.staffed = true;
                    i.staffAmount = staffReq;
                    popLeft -= staffReq;
                    continue;
                }

                //not enough population left: the building gets whatever remains
                {
                    i.staffed = false;
                    i.staffAmount = popLeft;
                    popLeft -= popLeft;
                    continue;
                }
            }
        }

        /// <summary>
        /// Builds a new list, which may be empty, from two sources. The first is every module of
        /// every ship in a fleet that is stationary at this planet's star (start and destination
        /// both equal the star number, whoever owns the fleet). The second is the ship designs
        /// named by online, built buildings. Locks are taken in a fixed order: planet, fleet list,
        /// ship, then ship design.
        /// </summary>
        public static List<Module> WorkOutShipModulesAffectingPlanet(Planet planet)
        {
            lock (planet)
            {
                List<Module> modulesAffectingPlanet = new List<Module>();

                lock (Level.fleets)
                {
                    for (int i = 0; i < Level.fleets.Count; i++)
                    {
                        if (!Level.fleets[i].moving
                            && Level.fleets[i].startStar == Level.fleets[i].destinationStar
                            && Level.fleets[i].destinationStar == planet.parentStar.starNumber)
                        {
                            for (int s = 0; s < Level.fleets[i].ships.Count; s++)
                            {
                                lock (Level.fleets[i].ships[s])
                                {
                                    lock (Level.fleets[i].ships[s].shipDesign)
                                    {
                                        for (int m = 0; m < Level.fleets[i].ships[s].modules.Count; m++)
                                        {
                                            modulesAffectingPlanet.Add(Level.fleets[i].ships[s].modules[m]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                for (int col = 0; col < planet.colonies.Count; col++)
                {
                    List<Building> bList = planet.colonies[col].BuildingList(true, false);

                    for (int b = 0; b < bList.Count; b++)
                    {
                        if (!bList[b].online) { continue; }
                        if (!bList[b].built) { continue; }

                        // Each entry in shipInFleetCombat is looked up as a ship design of the
                        // owning race. Entries that match no design are skipped.
                        if (bList[b].shipInFleetCombat != null)
                        {
                            if (bList[b].shipInFleetCombat.Count > 0)
                            {
                                for (int i = 0; i < bList[b].shipInFleetCombat.Count; i++)
                                {
                                    int planetOwner = planet.colonies[col].owner;
                                    // A non-negative originalOwner on the building takes priority
                                    // over the colony owner when choosing which race's designs to
                                    // search.
                                    if (bList[b].originalOwner >= 0) { planetOwner = bList[b].originalOwner; }

                                    Ship s = Level.races[planetOwner].FindShipDesign(bList[b].shipInFleetCombat[i]);

                                    if (s == null) { continue; }

                                    lock (s)
                                    {
                                        lock (s.shipDesign)
                                        {
                                            for (int m = 0; m < s.modules.Count; m++)
                                            {
                                                modulesAffectingPlanet.Add(s.modules[m]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return modulesAffectingPlanet;
            }
        }

        /// <summary>
        /// Results are written through the ref parameters. For an unowned planet or one without
        /// colonies, both values are left untouched. foodDeaths is the part of a food deficit that
        /// stores cannot cover. Example: a net of -30 with 10 stored gives 20.
        /// </summary>
        private static void CalculatePopulationGrowthPerTurn(Planet planet, List<Module> modulesAffectingPlanet, ref int populationGrowth, ref int populationDeaths)
        {
            if (!(planet.owner >= 0 && planet.colonies != null)
                || planet.colonies.Count == 0)
            { return; }

            populationGrowth = 0;
            populationDeaths = 0;

            float foodNet = planet.foodProduced - planet.foodExported + planet.foodImported - planet.foodUsed;
            float foodDeaths = 0.0f;

            if (foodNet < 0.0f)
            {
                //negative food - calc available pop
                if (planet.foodStored + foodNet < 0.0f)
                {
                    //enough population is dying to equate the shortfall
                    foodDeaths = -(foodNet + planet.foodStored);
                }
            }

            // Robotic races whose original owner is robotic grow by a flat amount (plus 25 while
            // the forge growth mode is on). Their population is compared directly with food
            // produced and does not follow a percentage rate.
            if (Level.races[planet.originalOwner].archetype == Race.Archetype.Robotic)
            {
                //robotic races have a pop cap based on their food production
                populationGrowth = planet.populationGrowthBonusFlat;

                //bonus pop growth from forge
                if (planet.forgeGrowthActive) { populationGrowth += 25; }

                //cap pop to storage
                if (!(planet.populationStored < planet.populationStorage)) { planet.populationStored = planet.populationStorage; }

                // Population exactly equal to food produced means no change. When population is
                // above food and stores fall short, 10% of the shortfall dies, at least one.
                // Example: a shortfall of 20 gives 2 deaths and no growth. Below the food level,
                // growth keeps the flat bonus.
                if (planet.populationStored == planet.foodProduced)
                {
                    //no pop growth in this case
                    populationGrowth = 0;
                    populationDeaths = 0;
                }
                else if (planet.populationStored > planet.foodProduced)
                {
                    //not enough food to sustain current pop
                    float foodDeathsMod = foodDeaths;

                    int robosDie = 0;
                    //10% of the shortfall dies, at least one
                    if (foodDeathsMod > 0)
                    {
                        robosDie = (int)Math.Max(foodDeathsMod * 0.1f, 1);
                        populationDeaths += robosDie; populationGrowth = 0;
                    }
                } //nothing to do if there's equal amounts of robos and food
            }
            else
            {

                //base growth rate of the race
                float populationGrowthPercent = Level.races[planet.owner].populationGrowthRateTotal;

                //bonuses to growth rate
                if (planet.populationGrowthBonusPercentage > 0) { populationGrowthPercent *= 1.0f + planet.populationGrowthBonusPercentage / 100.0f; }

                // The percentage is scaled by 0.033 for a reptilian original owner and by 0.05 for
                // all others. Example: a rate of 1.0 with a 20% bonus gives 1.2, which times 0.05
                // is 0.06.
                if (Level.races[planet.originalOwner].archetype == Race.Archetype.Reptilian) { populationGrowthPercent *= 0.033f; }
                else
                {
                    populationGrowthPercent *= 0.05f;
                }

                // The raw growth amount is population times the rate, reduced in proportion when
                // health is below 100, plus the flat bonus. Example: 500 × 0.06 = 30, and at
                // health 80 that becomes 24.
                float populationGrowthMod = planet.populationStored * populationGrowthPercent;
                if (planet.health < 100) { populationGrowthMod *= (planet.health / 100.0f); }

                populationGrowthMod += planet.populationGrowthBonusFlat;

                float popAvailable = planet.populationStorage - planet.populationStored;
                // raf equals (stored / storage) squared, and growth is multiplied by 1 - raf.
                // Example: 500 of 1000 gives raf 0.25, so 24 becomes 18. At 900 of 1000, only 19%
                // of growth remains.
                float raf = 1.0f - popAvailable / planet.populationStorage; raf *= raf; //the closer the world is to full population, the slower the population increase gets

                populationGrowth = (int)(populationGrowthMod * (1.0f - raf));

                // Androids double growth. Deaths are later recomputed from growth regardless.
                if (Level.races[planet.owner].enableAndroids) { populationDeaths = 0; populationGrowth *= 2; }
                //now we know how many colonists will be produced
                {
                    // Net food counts production, exports and imports. When population sits
                    // between 90% and 100% of net food, growth shrinks linearly to zero. Example:
                    // net food 1000 gives a threshold of 900, and a population of 950 gives a
                    // factor of 50/100, so growth is halved.
                    float foodSufficientAmount = (planet.foodProduced - planet.foodExported + planet.foodImported) * 0.9f;

                    //population above 90% food and below food can sustain?
                    float popStored = planet.populationStored;
                    if (popStored > foodSufficientAmount && popStored <= planet.foodProduced - planet.foodExported + planet.foodImported)
                    {
                        //reduce population by an amount dependant on 10% - full amount of food it can produce
                        float popGrowthMod = (planet.foodProduced - planet.foodExported + planet.foodImported) - popStored;
                        float popGrowthModFrac = (planet.foodProduced - planet.foodExported + planet.foodImported) - foodSufficientAmount;
                        float popGrowthModFocus = popGrowthMod / popGrowthModFrac;
                        populationGrowth = (int)(populationGrowth * popGrowthModFocus);
                    }
                    else if (popStored > foodSufficientAmount && popStored > planet.foodProduced - planet.foodExported + planet.foodImported)
                    {
                        //our food cannot sustain its own needs
                        populationGrowth = 0;
                    }

                    //kick starting growth from 0
                    {
                        // When storage has room and population is below net food, growth is at
                        // least 2. This applies even after the scaling above.
                        if (planet.populationStorage > planet.populationStored && popStored < (planet.foodProduced - planet.foodExported + planet.foodImported))
                            populationGrowth = Math.Max(populationGrowth, 2);
                    }

                    //extent of deaths is modified by 100 - its health
                    float healthMod = 1.0f+ (100.0f - planet.health) / 100.0f;
                    // Deaths are half of growth, raised as health falls. Example: growth 18 at
                    // health 80 gives 9 × 1.2 = 10.8, which truncates to 10. At full health, the
                    // net gain is half of growth.
                    populationDeaths = (int)((populationGrowth / 2.0f) * healthMod);

                    // Population above net food with stores exhausted adds roughly 10% of the
                    // shortfall in deaths, at least one. Example: a shortfall of 20 with 500
                    // population gives 500 × 0.04 × 0.1 = 2. If growth would still match or exceed
                    // deaths, it is set to deaths minus one, so the net change for the turn is -1.
                    if (popStored > planet.foodProduced - planet.foodExported + planet.foodImported)
                    {
                        //is there any 'food' on the planet for people
                        float temperatureFactor = (float)foodDeaths / (int)popStored;
                        int deaths = 0;
                        if (foodDeaths > 0)
                        {
                            //perma scaling death toll
                            deaths = (int)Math.Max((planet.populationStored * temperatureFactor) * 0.1f, 1);
                            populationDeaths += deaths;

                            //need to fix growth after deaths
                            if (!((populationGrowth - populationDeaths) < 0))
                            {
                                populationGrowth = populationDeaths - 1;
                            }
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Sums each colony's stored total GDP and scales it by security when security is below
        /// 100. Example: 1000 GDP at security 75 gives 750.
        /// </summary>
        public static int CalculatePlanetGDP(Planet planet)
        {
            if (!(planet.owner >= 0 && planet.colonies != null)
                || planet.colonies.Count == 0)
            {
                //no owner so 0
                return 0;
            }

            //add up GDP in colonies
            int GDP = 0;

            foreach (Colony c in planet.colonies)
            {
                GDP += c.totalGDP;
            }

            //modify it by planet security rating
            if (planet.security < 100)
            {
                GDP = (int)(GDP * (planet.security / 100.0f));
            }

            return GDP;
        }

        /// <summary>
        /// Colony maintenance is summed as floats and rounded up once at the end. Example: 2.3 and
        /// 1.4 give 3.7, which becomes 4. Rounding per colony would give 5.
        /// </summary>
        public static int CalculatePlanetUpkeep(Planet planet)
        {
            if (!(planet.owner >= 0 && planet.colonies != null)
                || planet.colonies.Count == 0)
            {
                //no owner so 0
                return 0;
            }

            float maintenanceE = 0;

            foreach (Colony c in planet.colonies)
            {
                maintenanceE += c.maintenance;
            }

            int maintenance = (int)Math.Ceiling(maintenanceE);

            return maintenance;
        }

        /// <summary>
        /// The base rate is GDP times the race's taxFromGDP percentage. A homeworld still held by
        /// its original owner adds the race's base rate. The percentage bonus counts every existing
        /// planet in the system with the same owner, this one included, plus the leader and modules
        /// with TaxBonusToPlanet. Example: 750 GDP at 20% gives 150, and a race multiplier of 1.0
        /// with a 10 bonus makes it 165.
        /// </summary>
        public static int CalculateTaxIncome(Planet planet, int gdp, List<Module> modulesAffectingPlanet)
        {
            if (!(planet.owner >= 0 && planet.colonies != null)
                || planet.colonies.Count == 0)
            {
                //no owner so 0
                return 0;
            }

            float taxRate = gdp * Level.races[planet.owner].taxFromGDP / 100.0f;

            //Base tax rate gets added to a homeworld that has equal owner and originalOwner
            if (planet.Homeworld && planet.originalOwner == planet.owner) { taxRate += Level.races[planet.owner].baseTaxRate; }

            float taxBonus = 0;

            for (int p = 0; p < planet.parentStar.planets.Count; p++)
            {
                if (!planet.parentStar.planets[p].exists) { continue; }
                if (planet.parentStar.planets[p].owner != planet.owner) { continue; }

                foreach (Colony c in planet.parentStar.planets[p].colonies)
                {
                    taxBonus += c.taxBonusSystemWide;
                }
            }

            if (planet.leader != null)
            {
                taxBonus += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.taxBonusPercentage);
            }

            //*since 1.0.1* - consider sentients working in this planet
            if (modulesAffectingPlanet == null) { modulesAffectingPlanet = new List<Module>(); }
            for (int i = 0; i < modulesAffectingPlanet.Count; i++)
            {
                for (int o = 0; o < modulesAffectingPlanet[i].passiveEffect.Count; o++)
                {
                    if (modulesAffectingPlanet[i].passiveEffect[o] != Module.PassiveEffect.TaxBonusToPlanet) { continue; }
                    taxBonus += (int)modulesAffectingPlanet[i].effectStrengthPassive[o];
                }
            }
            
            taxRate *= Level.races[planet.owner].taxBonus + (float)taxBonus / 100.0f;

            int bonusFlat = 0;

            foreach (Colony c in planet.colonies)
            {
                bonusFlat += (int)c.taxFlatIncrease;
            }

            // Flat colony bonuses are added after the percentage multiplier, so the multiplier
            // does not scale them.
            int taxPerTurn = (int)taxRate + bonusFlat;

            // For a robotic original owner, all GDP-based tax is dropped. Only flat colony
            // bonuses, the homeworld base rate and the forge money mode (population / 2000 in
            // integer division, so 5000 gives 2) remain. The leader's money per turn then applies
            // to every race.
            if (Level.races[planet.originalOwner].archetype == Race.Archetype.Robotic)
            {
                taxRate = 0.0f;
                taxPerTurn = (int)taxRate + bonusFlat;

                //Base tax rate gets added if planet is the robo homeworld
                if (planet.Homeworld && planet.originalOwner == planet.owner) { taxPerTurn += Level.races[planet.owner].baseTaxRate; }

                if (planet.forgeMoneyActive)
                {
                    taxPerTurn += planet.populationStored / 2000;
                }
            }

            if (planet.leader != null)
            {
                taxPerTurn += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.moneyPerTurn);
            }

            return taxPerTurn;
        }

        /// <summary>
        /// Flat security points are summed and then turned into coverage: each point covers 200
        /// population. The result is the covered share as a percentage from 0 to 100. Example: 3
        /// points cover 600, so 1000 population gives 60, and 600 or fewer gives 100. The module
        /// list is read without a null check.
        /// </summary>
        public static int CalculateNetSecurity(Planet planet, List<Module> modulesAffectingPlanet)
        {
            if (!(planet.owner >= 0 && planet.colonies != null)
                || planet.colonies.Count == 0)
            {
                //never mind
                return 0;
            }

            int sec = 0;

            //don't forget to bump up the value in case it's been determined in the task force for combat calc.
            sec += planet.securityIncrease;
            sec += Level.races[planet.owner].securityIncreaseGlobal;

            //leader buff if applicable
            if (planet.leader != null)
            {
                sec += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.securityIncrease);
            }

            if (planet.leader != null)
            {
                sec -= (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.securityDecrease);
            }

            sec += planet.permanentBonusSecurity;

            //active spy missions
            for (int i = 0; i < planet.spyMissionActive.Length; i++)
            {
				if (planet.spyMissionActive[i] != null) {
					if (planet.spyMissionActive[i].type == Spying.SpyMission.MissionType.SabotageComputers)
						sec -= 40;
				}
			}

            if (planet.forgeSecurityScanActive) { sec += 30; }

            //security bonuses from ship modules affecting this planet
            for (int m = 0; m < modulesAffectingPlanet.Count; m++)
            {
                for (int o = 0; o < modulesAffectingPlanet[m].passiveEffect.Count; o++)
                {
                    if (modulesAffectingPlanet[m].passiveEffect[o] != Module.PassiveEffect.SecurityBonusToPlanet) { continue; }

                    sec += (int)modulesAffectingPlanet[m].effectStrengthPassive[o];
                }
            }

            //each unit of pop requires larger and larger security forces
            int raf = sec * 200;
            int popReq = planet.populationStored - raf;
            float popReqFrac = raf / (float)planet.populationStored;

            if (popReq < 0) { popReq = 0; popReqFrac = 1.0f; }

            sec = (int)(popReqFrac * 100.0f);

            if (sec < 0) { sec = 0; }
            if (sec > 100) { sec = 100; }

            return sec;
        }

        /// <summary>
        /// An unowned planet, or one without colonies, returns 100, and a planet under civilian
        /// control returns a fixed 50. Otherwise morale starts at 100, takes the additions and
        /// penalties below, and is clamped to 0–100. Propaganda is read from the parent star,
        /// indexed by the current owner.
        /// </summary>
        public static int CalculateNetMorale(Planet planet, List<Module> modulesAffectingPlanet, bool withTaxPenalty)
        {
            if (!(planet.owner >= 0 && planet.colonies != null)
                || planet.colonies.Count == 0)
            {
                //never mind
                return 100;
            }

            if (planet.underCivilianControl) { return 50; }

            int morale = 100;

            //don't forget to bump up the planet morale if a team is working here
            morale += planet.moraleIncrease;

            morale += Level.races[planet.owner].moraleIncreaseGlobal;

            morale -= planet.parentStar.moraleDecreaseFromPropaganda[planet.owner];

            if (withTaxPenalty)
            {
                // The tax penalty is optional. Callers can leave it out, for example to show
                // morale without it.
                int moraleDec = CalculateTaxMoralePenalty(planet, modulesAffectingPlanet);
                morale -= moraleDec;
            }

            //*since 1.0.1* - consider sentients working in this planet
            for (int i = 0; i < modulesAffectingPlanet.Count; i++)
            {
                for (int o = 0; o < modulesAffectingPlanet[i].passiveEffect.Count; o++)
                {
                    if (modulesAffectingPlanet[i].passiveEffect[o] != Module.PassiveEffect.MoraleBonusToPlanet) { continue; }
                    morale += (int)modulesAffectingPlanet[i].effectStrengthPassive[o];
                }
            }

            if (planet.leader != null)
            {
                morale += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.moraleIncrease);
            }

            if (planet.leader != null)
            {
                morale -= (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.moraleDecrease);
            }

            morale += planet.permanentBonusMorale;

            //consider the share of colonies that have hospitals
            int guessedHospitals = 0;

            foreach (Colony c in planet.colonies)
            {
                if (c.hasHospital) { guessedHospitals++; }
            }
            
            // The hospital share scales the happy-pills bonus. Example: 1 hospital in 4 colonies
            // gives 10 × 0.25 = 2.5, which truncates to 2.
            float mf = guessedHospitals / (float)planet.colonies.Count;

            if (Level.races[planet.owner].enableHappyPills && guessedHospitals > 0)
            {
                morale += (int)(10.0f * mf);
            }

            for (int i = 0; i < planet.spyMissionActive.Length; i++)
            {
				if (planet.spyMissionActive [i] != null) {
					if (planet.spyMissionActive [i].type == Spying.SpyMission.MissionType.InciteCivilUnrest)
						morale -= 40;
				}
			}

            // A planet held by someone other than its original owner, and not obtained by trade,
            // loses 40. Races with conquer morale enabled do not take this loss.
            if (!Level.races[planet.owner].enableConquerMorale)
            {
                if (planet.owner != planet.originalOwner && !planet.traded) { morale -= 40; }
            }
            
            if (Level.races[planet.originalOwner].archetype == Race.Archetype.Robotic)
            {
                // A robotic original owner costs 10 per colony, so 3 colonies cost 30.
                morale -= 10 * planet.colonies.Count;
            }

            //set morale
            if (morale < 0) { morale = 0; }
            if (morale > 100) { morale = 100; }

            return morale;
        }

        /// <summary>
        /// The penalty is twice the race's tax percentage, less 10 with tax policies, and never
        /// below zero. Example: 20% gives 40, or 30 with policies. 4% with policies gives -2, which
        /// becomes 0.
        /// </summary>
        public static int CalculateTaxMoralePenalty(Planet planet, List<Module> modulesAffectingPlanet)
        {
            if (planet.owner < 0) return 0;

            int tmp = Level.races[planet.owner].taxFromGDP * 2;
            if (Level.races[planet.owner].enableTaxPolicies) { tmp -= 10; }

            //equalize
            if (tmp < 0) tmp = 0;

            return tmp;
        }

        /// <summary>
        /// Uses the same 200-population-per-point coverage as security. Each nuclear infrastructure
        /// building costs 10 points unless the race has the radiation filter.
        /// </summary>
        public static int CalculateNetHealth(Planet planet, List<Module> modulesAffectingPlanet)
        {
            if (!(planet.owner >= 0 && planet.colonies != null)
                || planet.colonies.Count == 0)
            {
                //never mind
                return 0;
            }

            int health = 0;

            //don't forget to bump up the value in case it's been determined in the task force for combat calc.
            health += planet.hospitalIncrease;
            health += Level.races[planet.owner].healthIncreaseGlobal;

            //leader buff if applicable
            if (planet.leader != null)
            {
                health += (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.healthIncrease);
            }

            if (planet.leader != null)
            {
                health -= (int)planet.leader.FetchStat(PlanetLeader.PlanetLeaderStatType.healthDecrease);
            }

            //check if it has a radiation plant
            for (int i = 0; i < planet.infrastructure.Count; i++)
            {
                if (planet.infrastructure[i].building.nuclear)
                {
                    if (!Level.races[planet.owner].enableRadiationFilter) { health -= 10; }
                }
            }


            health += planet.permanentBonusHealth;

            if (Level.races[planet.originalOwner].archetype == Race.Archetype.Robotic)
            {
                // A robotic original owner, or an owner with androids, is set to 100 raw points
                // before conversion. That covers only 20000 population, so 40000 population still
                // gives 50.
                health = 100;
            }

            if (Level.races[planet.owner].enableAndroids) { health = 100; }

            //each unit of pop requires larger and larger hospital coverage
            int raf = health * 200;
            int popReq = planet.populationStored - raf;
            float popReqFrac = raf / (float)planet.populationStored;

            if (popReq < 0) { popReq = 0; popReqFrac = 1.0f; }

            health = (int)(popReqFrac * 100.0f);

            //overwrite again
            if (health > 100) { health = 100; }
            if (health < 0) { health = 0; }

            return health;
        }

        /// <summary>
        /// Work happens only when the updated flag is set. The map and deposits are refreshed and
        /// the flag is cleared, so repeated calls are cheap until the flag is set again.
        /// </summary>
        public void Update()
        {
            if (updated)
            {
                UpdateMap(false);
                UpdateDeposits();
                updated = false;
            }
        }

        /// <summary>
        /// Simply runs TakeTurn on whichever thread calls it.
        /// </summary>
        internal void TakeTurnAsync()
        {
            TakeTurn();
        }

        /// <summary>
        /// Skips unowned, colony-less, cloaked and non-existent planets. The order matters:
        /// population, build queues and the UpdateStats(false) refresh all come before the stores
        /// are moved by the new produced and used figures.
        /// </summary>
        internal void TakeTurn()
        {
            if (this.owner < 0 || this.colonies.Count == 0) { return; }
            if (this.cloaked) { return; }
            if (!this.exists) { return; }

            // While the revenants are decloaked but not yet released, their home planet has a 1%
            // chance each turn to trigger their activation.
            if (this == Level.galaxy.stars[Level.revenants.homeSystem].planets[Level.revenants.homePlanet] &&
				Level.galaxy.revenantsDecloaked && !Level.galaxy.revenantsReleased) {
				double r = Shared.random.NextDouble ();
				if (r < 0.01f) {
					Level.RevenantActivateNextTurn ();
				}
			}

            // When several infrastructure buildings terraform, the last one in the list with a
            // positive value sets the amount. The target is the first environment the owner can
            // place colonies in.
            int terraformChange = 0;
            bool accelerates = false;
            if (this.infrastructure != null)
            {
                for (int b = 0; b < this.infrastructure.Count; b++)
                {
                    if (this.infrastructure[b].building.terraforming > 0)
                        terraformChange = this.infrastructure[b].building.terraforming;

                    if (this.infrastructure[b].building.temporalAccelerator)
                    {
                        accelerates = true;
                        this.temporalAcceleration = 1;
                    }
                }
            }

            if (terraformChange > 0) Terraform(terraformChange, Level.races[this.owner].environmentsCanPlaceColonyIn[0]);

            // The first self-destructing colony is destroyed and the turn ends right away, so at
            // most one colony is removed per turn. If the planet screen is zoomed to that colony,
            // it zooms out first so it does not keep showing a removed colony.
            for (int b2 = 0; b2 < this.colonies.Count; b2++)
            {
                if (this.colonies[b2].selfdestructing)
                {
                    if (Game1.planetScreen != null && PlanetScreen.instance.IsActive && PlanetScreen.instance.planet == this && b2 == PlanetScreen.instance.colonyNearest)
                    {
                        PlanetScreen.instance.ZoomOut();
                        PlanetScreen.instance.colonyNearest = -1;
                    }

                    this.DestroyColony(b2, false);
                    this.metalReserved = 0;

                    return;
                }
            }

            // Reserved metal is cleared every turn, with or without an AI governor.
            if (this.aiGovernor == null)
            {
                this.metalReserved = 0;
            }
            else
            {
                this.metalReserved = 0;
            }
             
            //update the tick count for the scouting missions operating around this planet
            this.IncrementScoutMissions();
            
            //for all, update the blueprint's value since it's now counted as processsed (remember that a building added only just now wasn't counted in the blueprint calc)
            foreach (Colony c in this.colonies)
            {
                c.UpdateToBlueprint();
            }

            bool changedColonySelection = false;
            bool blockRandomEvents = false;

            if (this.pauseResearch > 0) { this.pauseResearch--; }

            //increase or decrease population via shifts
            this.populationStored += this.populationGrowth;
            this.populationStored -= this.populationDeaths;
            this.populationStored -= this.populationExported;
            this.populationStored += this.populationImported;

            if (this.populationStored > this.populationStorage) { this.populationStored = this.populationStorage; }
            if (!(this.populationStored > 0)) { this.populationStored = 0; foreach (Colony c in this.colonies) { c.selfdestructing = true; } }
            if (changedColonySelection) { this.UpdateColonyHeights(); }
            
            //deposit growth mechanic performed here
            this.UpdateDeposits();

            this.ProcessBuildQueue(); //progress on building this planet
            this.AdvanceBuildTurns(); //progress for spaceship/defence hex building for all colonies

            this.ProcessShipyardBuildQueue(); //advance build queue on shipyards

            this.ProcessInfrastructureDepletion();
            this.ProcessDepositGrowth();

            // For a robotic original owner, each forge mode whose cost exceeds net energy (stores
            // included) is switched off. Stats are then refreshed, and for the money and science
            // modes the race totals are refreshed too.
            if (Level.races[originalOwner].archetype == Race.Archetype.Robotic)
            {
                int netEnergy = energyProduced - energyUsed + energyImported - energyExported + energyStored;

                //if the planet runs out of energy, forge is disabled
                if (forgeGrowthActive && netEnergy < Level.races[originalOwner].forgeEnergyCostGrowth) { forgeGrowthActive = false; UpdateStats(); }
                if (forgeMoneyActive && netEnergy < Level.races[originalOwner].forgeEnergyCostMoney) { forgeMoneyActive = false; UpdateStats(); Level.RefreshMoneyPerTurn(); }
                if (forgeScienceActive && netEnergy < Level.races[originalOwner].forgeEnergyCostScience) { forgeScienceActive = false; UpdateStats(); Level.races[originalOwner].CalculateResearchPoints(); Level.races[owner].CalculateResearchPoints(); }
                if (forgeSpyScanActive && netEnergy < Level.races[originalOwner].forgeEnergyCostSpyScan) { forgeSpyScanActive = false; UpdateStats(); }
                if (forgeSecurityScanActive && netEnergy < Level.races[originalOwner].forgeEnergyCostSecurityScan) { forgeSecurityScanActive = false; UpdateStats(); }
            }

            this.SpyEndTurn();
            this.SpyMissionsEndTurn();

            // Keeps the hostile-action window's mission list current when it is open.
            if (PlanetScreen.instance.IsActive && PlanetScreen.instance.hostileWindow.activated)
            {
                PlanetScreen.instance.hostileWindow.UpdateAvailableMissions();
            }

            //give government troops to all colonies
            foreach (Colony c in this.colonies)
            {
                float troopCount = 0.2f;
                if (c.hasBarracks) { troopCount += 0.2f * c.numBarracks; }

                if (Level.races[owner].warlord) { troopCount *= 2.0f; }
                if (!(owner == originalOwner)) { troopCount /= 2.0f; }

                c.troopCounter += troopCount;

                if (c.troopCounter >= 0.95f)
                {
                    c.groundCombatTroops++;

                    if (c.groundCombatTroops > c.maxGroundCombatTroops)
                    {
                        c.groundCombatTroops = c.maxGroundCombatTroops;
                    }
                    if (c.groundCombatTroops < 0) { c.groundCombatTroops = 0; }

                    c.troopCounter = 0;
                }
            }

            //remove/add star's hostiles if necessary based on hostility rating in planet
            this.RefreshMapEmpty();

            //refresh stats within planet
            this.UpdateStats(false);

            UpdateResourceWarnings(this.owner, true);

            //handle power shortages gracefully
            this.powerfailures = false;

            // The stores use the figures just refreshed by UpdateStats(false). Energy is clamped
            // to storage, and running below zero clamps it to 0 and sets powerfailures.
            this.energyStored += this.energyProduced;
            this.energyStored -= this.energyUsed;

            this.energyStored += this.energyImported;
            this.energyStored -= this.energyExported;

            if (this.energyStored > this.energyStorage) { this.energyStored = this.energyStorage; }
            if (this.energyStored < 0) { this.energyStored = 0; powerfailures = true; }

            //handle food shortages gracefully
            starvation = false;

            // Food follows the same pattern. A deficit clamps the store to 0 and sets starvation.
            this.foodStored += this.foodProduced;
            this.foodStored -= this.foodUsed;

            this.foodStored += this.foodImported;
            this.foodStored -= this.foodExported;

            if (this.foodStored > this.foodStorage) { this.foodStored = this.foodStorage; }
            if (this.foodStored < 0) { this.foodStored = 0; starvation = true; }

            //handle metal supply
            Level.races[owner].metalPerTurnCache += this.metalProduced;
            Level.races[owner].metalPerTurnCache -= this.metalUsed;

            this.metalStored += this.CalculateNetMetal();

            if (this.metalStored > this.metalStorage) { this.metalStored = this.metalStorage; }
            if (this.metalStored < 0) { this.metalStored = 0; }

            // Pause and EMP counters drop by one per turn until they reach zero.
            if (this.pauseFactories > 0) { this.pauseFactories--; }
            if (this.pauseFarms > 0) { this.pauseFarms--; }

            if (this.empEffect > 0) { this.empEffect--; }

            //for tech bonus "damage control":

            if (Level.races[owner].enableDamageControl)
            {
                foreach (Colony c in this.colonies)
                {
                    foreach (Colony.BuildingHex bh in c.buildingHexes)
                    {
                        if (bh.building == null) { continue; }
                        bh.building.hp = bh.building.maxHP;
                    }
                }
            }

            //don't run the governor if we're being occupied by revenants
            if (aiGovernor != null && (Level.revenants == null || Level.revenants.number != owner))
            {
                aiGovernor.TakeTurn(false);
            }

            if (blockRandomEvents) { LoyaltyDefection(); }

            // Only a turn that reaches this point removes the planet from the set of turns in
            // progress.
            if (planetAsyncTakeTurnActive.Contains(this)) { planetAsyncTakeTurnActive.Remove(this); }
        }
    }
}
