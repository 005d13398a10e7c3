/*
 * Checks the beast boss opponent by running its sequences and then reading the audio loops, the
 * spoken lines, the opponent's board slots and the scene objects they leave behind. The boss is
 * driven through its lives: the first loss brings the phase-two effects, a loss with none left
 * ends the run, and later phases bring four harbingers one at a time and then a giant card.
 * Several tests set NumLives between runs to reach the next phase without replaying the ones
 * before it.
 */
using System.Linq;
using DiskCardGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BeastFight.Tests
{
    public class BossTests : GameTest
    {
        [Fact]
        public void Intro_StartsTheTwoLayeredLoops()
        {
            BeastBossOpponent boss = NewBoss();
            Run(boss.IntroSequence(null));
            // The second layer starts at volume 0, so after the intro only the first loop is
            // heard.
            Assert.Equal(("static_boss_light_v2", 0.75f), (Loops[0].clip.name, Loops[0].volume));
            Assert.Equal(("static_boss_v2_with_preachers_v3", 0f), (Loops[1].clip.name, Loops[1].volume));
            Assert.True(boss.bossSkull.inHand);
            Assert.Equal(new[] { "Are you ready to confess your sins?" }, Lines);
        }

        [Fact]
        public void LostLives_RunThePhase2EffectsAndLinesOnce_AndBlowOutACandleEachTime()
        {
            // The boss starts with two lives. The second loss, at one life, checks that the
            // phase-two backdrop is kept rather than built again. Each loss still blows out one
            // candle, matching NumLives at that call, which gives 2 and then 1.
            BeastBossOpponent boss = NewBoss(2);
            Run(boss.LifeLostSequence());
            GameObject beast = boss.beast;
            Assert.Equal(0.5f, beast.GetComponent<Animator>().speed);
            Assert.Equal(new Color(1f, 0.3f, 0f), TableVisualEffectsManager.Instance.tableColors[0]);
            boss.NumLives = 1;
            Run(boss.LifeLostSequence());
            Assert.Same(beast, boss.beast);
            Assert.Equal(new[] { 2, 1 }, boss.bossSkull.blownOutCandles);
            // There are only two lines across both losses, so the phase-two line is spoken once.
            Assert.Equal(new[] { "Behold! The apocalypse is imminent!", "TutorialBossBattleBossLives" }, Lines);
            Assert.True(ProgressionData.LearnedMechanic(MechanicsConcept.LivesInBossBattles));
        }

        [Fact]
        public void LastLife_EndsTheRunAndLoadsTheCredits()
        {
            // With no lives left, the loss ends the run instead of starting another phase.
            Run(NewBoss(0).LifeLostSequence());
            Assert.Null(AscensionSaveData.Data.currentRun);
            Assert.Equal("Ascension_Credits", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void HarbingerPhase_PutsTheFourHarbingersAndLiftsAllButTheFirst()
        {
            BeastBossOpponent boss = NewBoss(2);
            // A card already in the second opponent slot must be gone once the phase starts, since
            // only the first harbinger stays on the board.
            Create("beast_Dogma2", Opponent[1]);
            Run(boss.StartNewPhaseSequence());
            Assert.Equal(new[] { "beast_Famine", "beast_Pestilence", "beast_War", "beast_Death" }, boss.harbingers.Select(x => x.Item1.Info.name));
            // Each harbinger is paired with the slot of its index, where NextHarbinger later puts
            // it back.
            Assert.Equal(new[] { 0, 1, 2, 3 }, boss.harbingers.Select(x => x.Item2.Index));
            Assert.Same(boss.harbingers[0].Item1, boss.currentHarbinger);
            Assert.Same(boss.currentHarbinger, Opponent[0].Card);
            Assert.All(Opponent.Skip(1), x => Assert.Null(x.Card));
            // Five loops play and only the first is audible, matching the first harbinger. The
            // next test shows index 2 rising for the third harbinger.
            Assert.Equal(new[] { 0.75f, 0f, 0f, 0f, 0f }, Loops.Select(x => x.volume));
        }

        [Fact]
        public void NextHarbinger_DropsTheDead_KeepsTheIndexRight_AndRaisesOnlyItsChannel()
        {
            BeastBossOpponent boss = NewBoss(2);
            Run(boss.StartHarbingerPhase());
            var harbingers = boss.harbingers.Select(x => x.Item1).ToList();
            // A plain card takes slot 2, where the third harbinger belongs. Bringing that
            // harbinger back must kill it.
            PlayableCard squatter = Create(Plain(1), Opponent[2]);
            // With the second harbinger (index 1) dead, NextHarbinger must skip it and go to index
            // 2.
            Run(harbingers[1].Die(false));
            Run(boss.NextHarbinger());
            Assert.Same(harbingers[2], Opponent[2].Card);
            Assert.True(squatter.Dead);
            Assert.Null(Opponent[0].Card);
            Assert.Equal(new[] { 0f, 0f, 0.75f, 0f }, Loops.Take(4).Select(x => x.volume));
            Run(harbingers[2].Die(false));
            Run(boss.NextHarbinger());
            Assert.Same(harbingers[3], Opponent[3].Card);
            // No harbinger dies this time. The turn after index 3 wraps around to index 0 and
            // empties slot 3, and two of the four harbingers remain in the list.
            Run(boss.NextHarbinger());
            Assert.Same(harbingers[0], Opponent[0].Card);
            Assert.Null(Opponent[3].Card);
            Assert.Equal(2, boss.harbingers.Count);
        }

        [Fact]
        public void GiantPhase_ClearsTheBoardHarbingersAndBackdrop_AndBringsTheGiant()
        {
            BeastBossOpponent boss = NewBoss(2);
            Run(boss.LifeLostSequence());
            Run(boss.StartNewPhaseSequence());
            PlayableCard lifted = boss.harbingers[1].Item1;
            GameObject backdrop = boss.beast;
            boss.NumLives = 1;
            Run(boss.StartNewPhaseSequence());
            // Both objects were destroyed, so with engine-style equality both compare equal to
            // null even though the references are still held.
            Assert.True(lifted == null && backdrop == null);
            Assert.Empty(boss.harbingers);
            Assert.Equal("beast_!GIANTCARD_BEAST", Opponent[0].Card.Info.name);
            Assert.All(Opponent.Skip(1), x => Assert.Null(x.Card));
            Assert.Equal(0.75f, Loops[4].volume);
        }

        [Fact]
        public void SceneEffects_AnimateTheStaticEyes_ThenRemoveThem()
        {
            BeastBossOpponent boss = NewBoss();
            boss.SetSceneEffectsShown(true);
            Renderer eyes = LeshyAnimationController.Instance.eyesRenderer;
            AnimatingSprite anim = eyes.GetComponent<AnimatingSprite>();
            // Showing the effects gives the eyes an AnimatingSprite that runs the boss's static
            // eye frames, with the first frame on the material at once. Hiding them removes the
            // component, the texture and the table colours.
            Assert.Equal(BeastBossOpponent.staticEyeTextures, anim.textureFrames);
            Assert.True(anim.animating);
            Assert.Same(BeastBossOpponent.staticEyeTextures[0], eyes.material.mainTexture);
            boss.SetSceneEffectsShown(false);
            Assert.Null(eyes.GetComponent<AnimatingSprite>());
            Assert.Null(eyes.material.mainTexture);
            Assert.Null(TableVisualEffectsManager.Instance.tableColors);
        }
    }
}
