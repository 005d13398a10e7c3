/*
 * Drives BeastBattleSequencer through its trigger methods directly, with a boss installed by
 * NewBoss. StartDogmaPhase runs the first upkeep, which places DogmaTV in opponent slot 1 and
 * Dogma1 in slot 2 and stores them in the dogmatv and dogma fields. The tests then kill, move or
 * lift these cards and check that the sequencer transforms them, puts them back or removes them.
 * Music changes are read through the Loops volumes and clips, and dialogue through Lines.
 */
using System.Linq;
using DiskCardGame;
using UnityEngine;
using Xunit;

namespace BeastFight.Tests
{
    public class SequencerTests : GameTest
    {
        static BeastBattleSequencer Sequencer() => new GameObject("Sequencer").AddComponent<BeastBattleSequencer>();

        static BeastBattleSequencer StartDogmaPhase(int lives = 3)
        {
            NewBoss(lives);
            BeastBattleSequencer sequencer = Sequencer();
            Run(sequencer.OnUpkeep(true));
            return sequencer;
        }

        [Fact]
        public void FirstUpkeep_BringsDogmaOnce()
        {
            NewBoss();
            BeastBattleSequencer sequencer = Sequencer();
            Assert.True(sequencer.RespondsToUpkeep(true));
            Run(sequencer.OnUpkeep(true));
            // A second call must not place more cards or repeat the line.
            Run(sequencer.OnUpkeep(true));
            Assert.Equal(("beast_DogmaTV", "beast_Dogma1"), (Opponent[1].Card.Info.name, Opponent[2].Card.Info.name));
            Assert.Equal((sequencer.dogmatv, sequencer.dogma), (Opponent[1].Card, Opponent[2].Card));
            Assert.Equal(new[] { "Come forth and be saved by his light!" }, Lines);
            Assert.False(sequencer.RespondsToUpkeep(true));
        }

        [Fact]
        public void TvDeath_CrossfadesAndTurnsDogma1IntoDogma2()
        {
            BeastBattleSequencer sequencer = StartDogmaPhase();
            PlayableCard tv = sequencer.dogmatv;
            // The card dies first and the sequencer is told afterwards, in the same order as a
            // real death.
            Run(tv.Die(false));
            Assert.True(sequencer.RespondsToOtherCardDie(tv, Opponent[1], true, null));
            Run(sequencer.OnOtherCardDie(tv, Opponent[1], true, null));
            Assert.Equal("You forgo his teachings? Disgusting!", Lines.Last());
            // Loop 0 fades out to 0 while loop 1 comes in at 0.75.
            Assert.Equal((0f, 0.75f), (Loops[0].volume, Loops[1].volume));
            PlayableCard dogma = Opponent[2].Card;
            Assert.Equal("beast_Dogma2", dogma.Info.name);
            Transform cam = CardRenderCamera.Instance.GetLiveRenderCamera(dogma.StatsLayer).transform;
            // Exactly one child is expected under the camera, the angel portrait clone, so the
            // portrait is not duplicated.
            Assert.Equal(1, cam.childCount);
            Assert.NotNull(cam.Find("DogmaAngelPortrait(Clone)"));
        }

        [Fact]
        public void TvLeavingTheBoard_TransformsDogma1OnUpkeep_WithTheMusicLeftAloneAfterALostLife()
        {
            NewBoss(2);
            BeastBattleSequencer sequencer = Sequencer();
            // Only Dogma1 is placed; with no DogmaTV on the board, the upkeep transforms it
            // straight away.
            Create("beast_Dogma1", Opponent[2]);
            Assert.True(sequencer.RespondsToUpkeep(true));
            Run(sequencer.OnUpkeep(true));
            Assert.Equal("beast_Dogma2", Opponent[2].Card.Info.name);
            // With two lives, the loops stay at full volume and no dialogue is shown.
            Assert.Equal((1f, 1f), (Loops[0].volume, Loops[1].volume));
            Assert.Empty(Lines);
        }

        [Fact]
        public void Deaths_OfDogma2AndTheDeathTraitCard_SayTheirLines()
        {
            NewBoss(1);
            BeastBattleSequencer sequencer = Sequencer();
            PlayableCard dogma = Create("beast_Dogma2", Opponent[2]);
            Assert.True(sequencer.RespondsToOtherCardDie(dogma, Opponent[2], true, null));
            Run(sequencer.OnOtherCardDie(dogma, Opponent[2], true, null));
            Assert.StartsWith("Ah, poor, ignorant heretic", Lines.Last());
            // Puts a loop in channel 4 so the test can check that the giant's death stops it.
            AudioController.Instance.SetLoopAndPlay("the_end_beast", 4);
            PlayableCard giant = Create("beast_!GIANTCARD_BEAST", Opponent[0]);
            Assert.True(sequencer.RespondsToOtherCardDie(giant, Opponent[0], true, null));
            Run(sequencer.OnOtherCardDie(giant, Opponent[0], true, null));
            // After the giant dies, loop 0 plays the cabin ambience and channel 4 is silent.
            Assert.Equal(("cabin_ambience", true), (Loops[0].clip.name, Loops[0].isPlaying));
            Assert.False(Loops[4].isPlaying);
            Assert.StartsWith("Suddenly, the sky above cracked open", Lines.Last());
            // Famine is a harbinger rather than a Dogma or death-trait card, so its death is
            // ignored.
            Assert.False(sequencer.RespondsToOtherCardDie(Create("beast_Famine", Opponent[1]), Opponent[1], true, null));
        }

        [Fact]
        public void DogmaMovedToThePlayerSide_IsBroughtBack_AndANonDogmaOccupantDiesForIt()
        {
            BeastBattleSequencer sequencer = StartDogmaPhase();
            PlayableCard dogma = sequencer.dogma;
            Run(BoardManager.Instance.AssignCardToSlot(dogma, Player[0]));
            // Fills opponent slots 0, 2 and 3; slot 1 still holds DogmaTV.
            PlayableCard[] others = new[] { 0, 2, 3 }.Select(i => Create(Plain(1), Opponent[i])).ToArray();
            Run(sequencer.OnOtherCardAssignedToSlot(dogma));
            Assert.Same(dogma, Opponent[0].Card);
            Assert.Null(Player[0].Card);
            // Dogma returns to slot 0, whose plain occupant dies, while the plain card in slot 2
            // is untouched.
            Assert.Equal((true, false), (others[0].Dead, others[1].Dead));
            Assert.Equal("No. I won't allow you just take God's power like that. Face it or die.", Lines.Last());
        }

        [Fact]
        public void TrackedCardsLiftedOffTheBoard_ArePutBack_OrExitWhenNoSlotIsFree()
        {
            BeastBattleSequencer sequencer = StartDogmaPhase();
            sequencer.dogma.UnassignFromSlot();
            // Setting Slot to null as well leaves the card fully off the board.
            sequencer.dogma.Slot = null;
            // Any assignment triggers the check; here Dogma is put back into slot 0, which was
            // free.
            Run(sequencer.OnOtherCardAssignedToSlot(Create(Plain(1), Player[0])));
            Assert.Same(sequencer.dogma, Opponent[0].Card);
            sequencer.dogmatv.UnassignFromSlot();
            sequencer.dogmatv.Slot = null;
            // Fills slots 1 to 3 with Dogma cards, so there is no free slot and no non-Dogma card
            // to remove.
            Opponent.Skip(1).ToList().ForEach(x => Create("beast_Dogma1", x));
            Run(sequencer.OnOtherCardAssignedToSlot(Player[0].Card));
            // Unity's == reports a destroyed object as null, which shows that the TV card exited.
            Assert.True(sequencer.dogmatv == null);
            // The only line is the intro from StartDogmaPhase.
            Assert.Single(Lines);
        }

        [Fact]
        public void CustomEncounter_IsEmptyAndNamesTheBoss()
        {
            // The encounter is expected to name the boss and carry no turn plan, blueprint turns
            // or start conditions.
            EncounterData encounter = Sequencer().BuildCustomEncounter(null);
            Assert.Equal(Plugin.beastBoss, encounter.opponentType);
            Assert.Empty(encounter.opponentTurnPlan);
            Assert.Empty(encounter.Blueprint.turns);
            Assert.Empty(encounter.startConditions);
        }

        [Fact]
        public void OpponentTurnEnd_WithTwoLives_BringsTheNextHarbinger()
        {
            BeastBossOpponent boss = NewBoss(2);
            BeastBattleSequencer sequencer = Sequencer();
            Run(boss.StartHarbingerPhase());
            Assert.False(sequencer.RespondsToTurnEnd(true));
            // Only the opponent's turn end (false) triggers it.
            Assert.True(sequencer.RespondsToTurnEnd(false));
            Run(sequencer.OnTurnEnd(false));
            // With two lives, Pestilence is brought into slot 1 and slot 0 stays empty.
            Assert.Equal("beast_Pestilence", Opponent[1].Card.Info.name);
            Assert.Null(Opponent[0].Card);
            boss.NumLives = 3;
            // Once the boss is back on three lives, the harbinger step no longer responds.
            Assert.False(sequencer.RespondsToTurnEnd(false));
        }
    }
}
