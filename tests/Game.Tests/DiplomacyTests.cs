/*
 * Diplomacy is driven through the live game: the AI's answers to proposals on the DiplomacyScreen,
 * council resolutions coming to a vote after turns, war threats, peace mediation, spontaneous AI
 * demands, the trade window's money and how money is valued. Non-public methods such as
 * ProposeDeal and MakePeace are invoked by reflection, all on the game thread through
 * GameFixture.Run, because races, favour and the diplomacy queue are static Level state. Each test
 * makes a fresh tiny galaxy with seed "2468", then sets favour, money, personality or military
 * scores directly so that the AI's answer does not depend on generation.
 */
using System.Linq;
using System.Reflection;
using Predestination;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class DiplomacyTests
    {
        readonly GameFixture game;
        public DiplomacyTests(GameFixture game) { this.game = game; }

        [Fact]
        public void TheAIAnswersAProposalFromItsFavourAndAnAcceptedDealIsApplied()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("2468", Galaxy.GalaxySize.Tiny);
                // Race 1 is taken to be an AI race; the player's index comes from Level.myRace.
                int me = Level.myRace, ai = 1;
                Race mine = Level.races[me], theirs = Level.races[ai];
                // Marks the two races as having met, in both directions, before the screen is
                // activated with them.
                mine.metRaces[ai] = theirs.metRaces[me] = true;
                DiplomacyScreen screen = DiplomacyScreen.instance;
                screen.Activate(me, ai, null);
                // ProposeDeal is a non-public instance method of the bottom window, invoked with
                // no arguments as the propose action.
                MethodInfo propose = typeof(DiplomacyScreenBottomWindow).GetMethod("ProposeDeal", BindingFlags.NonPublic | BindingFlags.Instance);
                // The player's money before any deal, checked after the refusals and again after
                // the gift.
                int money = mine.spaceMoney;

                // A demand with nothing in return: never taken at favour 0, mostly taken by a friend.
                screen.deal.demandSpaceMoney = 300;
                theirs.favour[me] = 100;
                // The same 300 demand gives a chance above 0.5 at favour 100 and exactly 0 at
                // favour 0, so favour alone decides it here.
                Assert.True(screen.deal.SimulateDealChances(theirs.leader.personality) > 0.5f);
                theirs.favour[me] = 0;
                Assert.Equal(0f, screen.deal.SimulateDealChances(theirs.leader.personality));
                propose.Invoke(screen.bottomWindow, null);
                // At favour 0 with no counter-offers turned down yet, the AI answers with a
                // counter-offer.
                Assert.Equal("We would rather offer this instead.", screen.bottomWindow.responseMessage);
                // Once two counter-offers have been turned down, the AI refuses outright.
                screen.ResetOffer();
                // ResetOffer clears the earlier deal, so the demand is set again; setting
                // rejectedCounterOffers to 2 stands for two counter-offers already refused.
                screen.rejectedCounterOffers = 2;
                screen.deal.demandSpaceMoney = 300;
                theirs.favour[me] = 0;
                Assert.Equal(0f, screen.deal.SimulateDealChances(theirs.leader.personality));
                propose.Invoke(screen.bottomWindow, null);
                Assert.Equal("That offer is an insult.", screen.bottomWindow.responseMessage);
                // The refusal moves no money, contactCounter reaches 2 after the two proposals,
                // and the player is remembered for extortion.
                Assert.Equal(money, mine.spaceMoney);
                Assert.Equal(2, theirs.contactCounter[me]);
                Assert.Contains(mine.memoryEvents, m => m.typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.Extortion);

                // A gift is always taken, and the money changes hands.
                screen.deal.offerSpaceMoney = 200;
                // A 200 gift: the answer names the player's race, the treasury falls by exactly
                // 200, and the deal's offer is cleared back to 0.
                propose.Invoke(screen.bottomWindow, null);
                Assert.Equal("Gladly! The Sauros are good partners.", screen.bottomWindow.responseMessage);
                Assert.Equal(money - 200, mine.spaceMoney);
                Assert.Equal(0, screen.deal.offerSpaceMoney);
            });
        }

        [Fact]
        public void ATabledResolutionComesToTheVoteAndPassingItAppliesIt()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("2468", Galaxy.GalaxySize.Tiny);
                int me = Level.myRace;
                // Joining leaves exactly races 0 and 1 as members, in that order.
                Level.council.JoinCouncil(me);
                Assert.Equal(new[] { 0, 1 }, Level.council.members);
                // Single throws unless exactly one viable resolution carries that name.
                GalacticCouncil.CouncilResolution accord = Level.council.GetViableResolutions(me).Single(r => r.name == "Shared Science Accord");
                Level.council.TableResolution(accord, me);
                // Tabling the accord leaves member 0 with the 19 points asserted here.
                Assert.Equal(19, Level.council.memberPoints[0]);
                // The turn itself, as the end-turn thread runs it: a popup left by another test would hold the thread back.
                for (int i = 0; i < 10; i++)
                {
                    // Each turn is followed by the cleanup and UI step that runs when the end-turn
                    // thread finishes; ten turns bring the tabled resolution to its vote.
                    Level.EndTurn();
                    Shared.EndTurnThreadCleanupAndUI();
                }

                // The vote opens the diplomacy screen with the council's event.
                Assert.Null(Level.council.resolutionTabled);
                // The vote clears the tabled slot and shows the very same resolution object in the
                // diplomacy screen's event.
                Assert.Same(accord, DiplomacyScreen.instance.devent.councilVote);
                float research = Level.races[me].researchFactorTotal;
                // Passing it adds it to the accepted list, drops it from the viable ones and
                // raises the research factor by 0.1, compared to 3 decimal places.
                Level.council.PassResolution(DiplomacyScreen.instance.devent.councilVote);
                Assert.Contains(accord, Level.council.resolutionsAccepted);
                Assert.DoesNotContain(Level.council.GetViableResolutions(me), r => r.name == accord.name);
                Assert.Equal(research + 0.1f, Level.races[me].researchFactorTotal, 3);
            });
        }

        [Fact]
        public void AWarThreatFromTheWeakerSideIsWeighedAndItsRefusalQueuesWar()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("2468", Galaxy.GalaxySize.Tiny);
                int me = Level.myRace, ai = 1;
                Level.races[me].metRaces[ai] = Level.races[ai].metRaces[me] = true;
                Level.races[ai].favour[me] = 0;
                // The score list is indexed by race number: race 1 gets 5000 and every other race
                // 500, so the player is a tenth as strong.
                GalaxyAI.militaryTotalScore = Level.races.Select(r => r.number == ai ? 5000 : 500).ToList();
                DiplomacyScreen screen = DiplomacyScreen.instance;
                screen.Activate(me, ai, null);
                Diplomacy.Deal deal = screen.deal;
                // A demanded war threat from the player against race 1, with no other terms in the
                // deal.
                deal.demandCoercions.Add(new Diplomacy.Threat(Diplomacy.Threat.ThreatType.ThreatDeclareWar, me, ai, -1, null));

                // A threat from a race a tenth as strong is worth less than nothing to the receiver.
                typeof(DiplomacyScreenBottomWindow).GetMethod("ProposeDeal", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen.bottomWindow, null);
                // The deal is valued below zero for the receiver, and its refusal queues the
                // player's own declaration of war on race 1.
                Assert.True(deal.valueToReceiver < 0);
                Assert.Contains(Level.diplomacyQueue, e => e.declareWar && e.raceOrigin == me && e.raceTarget == ai);
            });
        }

        [Fact]
        public void PeaceMadeAfterOnlyTheReceiverWasCoercedCreditsItsMediator()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("2468", Galaxy.GalaxySize.Tiny);
                int me = Level.myRace, ai = 1, mediator = 2;
                // The player has no mediator (-1) while race 1's persistence override points at
                // the player and its mediator is race 2, which has peace mediation enabled.
                Level.races[me].attemptPeaceOverrideMediator = -1;
                Level.races[ai].attemptPeaceOverridePersistence = me;
                Level.races[ai].attemptPeaceOverrideMediator = mediator;
                Level.races[mediator].enablePeaceMediator = true;

                // MakePeace is static and non-public, so it is invoked by reflection with a null
                // instance and the two race numbers.
                typeof(Diplomacy).GetMethod("MakePeace", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { me, ai });
                // The mediator gains a PeaceMediator memory and race 1's persistence override is
                // reset to -1.
                Assert.Contains(Level.races[mediator].memoryEvents, m => m.typeOfEvent == Diplomacy.MemoryEvent.MemoryEventType.PeaceMediator);
                Assert.Equal(-1, Level.races[ai].attemptPeaceOverridePersistence);
            });
        }

        /// <summary>Gives every roll the same value.</summary>
        class Fixed : System.Random { protected override double Sample() => 0.3; }

        [Fact]
        public void AnAIReadyForWarWithLowFavourQueuesATributeDemandBackedByAWarThreat()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("2468", Galaxy.GalaxySize.Tiny);
                int me = Level.myRace, ai = 1;
                Race theirs = Level.races[ai];
                theirs.metRaces[me] = true;
                theirs.favour[me] = 25;
                // Favour 25, a war counter of 1, the Conquer goal and a Balanced leader set up the
                // AI; the player's 5000 money gives it something to demand.
                theirs.warCounter = 1;
                theirs.galaxyAI.goal = GalaxyAI.AIGoal.Conquer;
                theirs.leader.personality = PlanetAI.PlanetAIPersonality.Balanced;
                Level.races[me].spaceMoney = 5000;
                // Makes it race 1's turn, as when the AI acts during its own turn.
                Level.turn = ai;
                // Fleet strength 5000 against 100 for every other race, and a planet-defence list
                // holding a single 0 for each race.
                GalaxyAI.militaryFleetStrengthScore = Level.races.Select(r => r.number == ai ? 5000 : 100).ToList();
                GalaxyAI.planetDefenseScore = Level.races.Select(r => new System.Collections.Generic.List<int> { 0 }).ToList();
                // Cleared so that Assert.Single below sees only the event this call queues.
                Level.diplomacyQueue.Clear();
                // Fixed overrides Sample, so every roll made through it comes out at 0.3 for the
                // spontaneous AI step.
                Shared.random = new Fixed();

                // At favour 25 and a roll of 0.3 the AI demands money and threatens war.
                Diplomacy.ExecuteSpontaneousAI(theirs);
                Diplomacy.Event demand = Assert.Single(Level.diplomacyQueue);
                Assert.True(demand.deal.demandSpaceMoney > 0);
                Assert.Contains(demand.deal.demandCoercions, t => t.type == Diplomacy.Threat.ThreatType.ThreatDeclareWar);
                // Puts the level's own generator back as the shared random source for later code.
                Shared.random = Level.random;
            });
        }

        [Fact]
        public void OpeningTradeWithAnAIOffersFromItsOwnTreasuryAndLeavesItAsItIs()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("2468", Galaxy.GalaxySize.Tiny);
                int me = Level.myRace, ai = 1;
                Race theirs = Level.races[ai];
                // Sets the AI treasury to 7000 and activates the screen with the player and race
                // 1.
                theirs.spaceMoney = 7000;
                DiplomacyScreen.instance.Activate(me, ai, null);
                Assert.Equal(7000, theirs.spaceMoney);
                // The treasury is untouched, and the trade window offers 7000 less the per-turn
                // income; at 300 a turn that would be 6700.
                Assert.Equal(7000 - theirs.spaceMoneyPerTurn, DiplomacyScreen.instance.enemyOptions.tradeWindow.spaceMoneyAvailable);
            });
        }

        [Fact]
        public void MoneyIsWeighedAgainstThePoorerSidesTreasury()
        {
            game.Run(() =>
            {
                GalaxyTests.Create("2468", Galaxy.GalaxySize.Tiny);
                int me = Level.myRace, ai = 1;
                Race mine = Level.races[me], theirs = Level.races[ai];
                mine.metRaces[ai] = theirs.metRaces[me] = true;
                mine.spaceMoney = 1000;
                theirs.spaceMoney = 25000;
                theirs.favour[me] = 50;
                mine.leader.personality = theirs.leader.personality = PlanetAI.PlanetAIPersonality.Balanced;
                // With the player at 1000 and the AI at 25000, 900 is valued at 90, a tenth,
                // weighed against the poorer side's treasury.
                Assert.Equal(90, Diplomacy.ValueMoney(900, mine, theirs));
                DiplomacyScreen screen = DiplomacyScreen.instance;
                screen.Activate(me, ai, null);

                // 900 BC asked of the poorer player for nothing is mostly refused...
                screen.deal.demandSpaceMoney = 900;
                Assert.True(screen.deal.SimulateDealChances(theirs.leader.personality) < 0.5f);

                // ...while money offered for a technology of like worth can be taken.
                Technology technology = theirs.researchFields.SelectMany(f => f.eras).SelectMany(e => e.blocks).SelectMany(b => b.technologies)
                    .Where(t => t != null).OrderBy(t => Diplomacy.ValueTechnology(t, mine, theirs)).First();
                // The demand is cleared and the offer set to ten times the cheapest technology's
                // value, matching the tenth seen above; the cast comes before the multiply, so a
                // value of 12.7 becomes 12 and then 120.
                screen.deal.demandSpaceMoney = 0;
                screen.deal.offerSpaceMoney = (int)Diplomacy.ValueTechnology(technology, mine, theirs) * 10;
                screen.deal.demandTechnologies.Add(technology);
                Assert.True(screen.deal.SimulateDealChances(theirs.leader.personality) > 0.5f);
            });
        }
    }
}
