/*
 * Checks what Plugin's startup leaves behind. The portrait prefabs are placed on the offscreen
 * render layers, the audio clips and loops are collected, the challenge, opponent, sequencer and
 * final region are registered with the API managers, and the custom cards carry their traits,
 * sigils and portraits. Every assertion reads state set up once by the static Plugin component, so
 * the checks hold in any test order. The last test adds extra challenges to show how the
 * challenge's incompatibility getter filters them.
 */
using System.Linq;
using DiskCardGame;
using InscryptionAPI.Ascension;
using InscryptionAPI.Card;
using InscryptionAPI.Encounters;
using UnityEngine;
using Xunit;

namespace BeastFight.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void Start_PreparesPortraitsAudioAndTheGiantPortrait()
        {
            // Layer ids are looked up by name, so the checks follow the project's layer setup
            // instead of fixed numbers.
            int offscreen = LayerMask.NameToLayer("CardOffscreen"), emission = LayerMask.NameToLayer("CardOffscreenEmission");
            foreach (GameObject portrait in new[] { Plugin.dogmaTVPortrait, Plugin.dogmaP1Portrait, Plugin.dogmaP2Portrait })
            {
                Transform mask = portrait.transform.Find("Sprite/emissionmask");
                Assert.Equal(offscreen, portrait.transform.Find("Sprite").gameObject.layer);
                // The check includes inactive children, so the whole emission mask subtree must
                // sit on the emission layer.
                Assert.All(mask.GetComponentsInChildren<Transform>(true), x => Assert.Equal(emission, x.gameObject.layer));
                // Each Dogma portrait's static overlay is expected to animate over 4 frames.
                Assert.Equal(4, mask.Find("static").GetComponent<AnimatingSprite>().frames.Count);
            }
            foreach (GameObject portrait in new[] { Plugin.starvationPortrait, Plugin.fatPortrait, Plugin.etgHardmodePortrait, Plugin.deathPortrait })
            {
                Assert.Equal(offscreen, portrait.layer);
                Assert.Equal(emission, portrait.transform.Find("Emission").gameObject.layer);
            }
            // The order is checked as well as the names.
            Assert.Equal(new[] { "brimstone_lazer_big", "dogma_angel_transform_end", "dogma_tv_break_plus_9", "preacher", "blood_laser_strong_1" }, Plugin.addedSfx.Select(x => x.name));
            // Only non-null entries are counted, so the loop list may contain empty entries.
            Assert.Equal(8, Plugin.addedLoops.Count(x => x != null));
            Assert.NotNull(Plugin.fat.GetComponent<BeastAnimatedPortrait>());
            Assert.All(Plugin.fat.GetComponentsInChildren<Transform>(true), x => Assert.Equal(offscreen, x.gameObject.layer));
        }

        [Fact]
        public void Start_RegistersChallengeOpponentSequencerAndFinalRegion()
        {
            // Single also asserts that exactly one challenge uses this type.
            FullChallenge challenge = ChallengeManager.AllChallenges.Single(x => x.Challenge.challengeType == Plugin.beastChallenge);
            Assert.Equal("Repentance", challenge.Challenge.title);
            Assert.Contains("ModdedFinalBoss", challenge.Flags);
            FullOpponent boss = OpponentManager.AllOpponents.Single(x => x.Id == Plugin.beastBoss);
            Assert.Equal(typeof(BeastBossOpponent), boss.OpponentType);
            Assert.Equal(Plugin.beastSequencer, boss.SpecialSequencerId);
            Assert.Equal(typeof(BeastBattleSequencer), SpecialSequenceManager.AllSpecialSequencers.Single(x => x.Id == Plugin.beastSequencer).SpecialSequencer);
            // The last node row is expected to hold exactly one boss node, which points at this
            // boss and sequencer.
            BossBattleNodeData node = Plugin.finalRegion.predefinedNodes.nodeRows.Last().OfType<BossBattleNodeData>().Single();
            Assert.Equal(Plugin.beastBoss, node.bossType);
            Assert.Equal(Plugin.beastSequencer, node.specialBattleId);
            Assert.Equal(new[] { Plugin.beastBoss }, Plugin.finalRegion.bosses);
        }

        [Fact]
        public void Start_AddsCardsSigilsAndAppearances()
        {
            Assert.Equal(typeof(Stalactites), CustomType.abilityBehaviours[Plugin.placeStalactitesAbility]);
            Assert.Equal(typeof(Bomber), CustomType.abilityBehaviours[Plugin.bomberAbility]);
            // HellStrike is registered without a behaviour class; its effect is the targeting
            // change shown in PatchTests.
            Assert.Contains(AbilityManager.AllAbilities, x => x.Id == Plugin.hellStrikeAbility && x.AbilityBehavior == null);
            Assert.All(new[] { typeof(ForceEmission), typeof(WhiteEmission), typeof(GiantBeastAnimatedPortrait) }, x => Assert.Contains(x, CustomType.appearanceBehaviours.Values));
            CardInfo Card(string name) => CardLoader.GetCardByName("beast_" + name);
            // The Dogma cards carry dogmaTrait without dogmaDeathTrait, which is kept for the
            // giant.
            Assert.All(new[] { "DogmaTV", "Dogma1", "Dogma2" }, x => Assert.True(Card(x).HasTrait(Plugin.dogmaTrait) && !Card(x).HasTrait(Plugin.dogmaDeathTrait)));
            Assert.All(new[] { "Famine", "Pestilence", "War", "Death" }, x => Assert.True(Card(x).HasTrait(Plugin.harbingerTrait)));
            Assert.Same(Plugin.dogmaP2Portrait, Card("Dogma2").AnimatedPortrait);
            Assert.Same(Plugin.deathPortrait, Card("Death").AnimatedPortrait);
            Assert.True(Card("War").HasAbility(Plugin.bomberAbility));
            CardInfo giant = Card("!GIANTCARD_BEAST");
            Assert.True(giant.HasTrait(Trait.Giant) && giant.HasTrait(Plugin.dogmaDeathTrait));
            Assert.True(giant.HasAbility(Plugin.hellStrikeAbility) && giant.HasAbility(Plugin.placeStalactitesAbility));
            Assert.Same(Plugin.fat, giant.AnimatedPortrait);
            // The Stalactite card only has to exist, because the Stalactites sigil places it.
            Assert.NotNull(Card("Stalactite"));
        }

        [Fact]
        public void Challenge_IsIncompatibleWithTheVanillaFinalBossAndOtherModdedFinalBosses()
        {
            FullChallenge other = ChallengeManager.AddSpecific("other.mod", "Other Boss", "", 10, null, null, 0, 1).SetFlags("ModdedFinalBoss");
            FullChallenge unrelated = ChallengeManager.AddSpecific("other.mod", "Unrelated", "", 10, null, null, 0, 1).SetFlags("Other");
            FullChallenge repentance = ChallengeManager.AllChallenges.Single(x => x.Challenge.challengeType == Plugin.beastChallenge);
            // Appending null checks that the getter copes with a null entry in the list it is
            // given.
            var incompatible = repentance.IncompatibleChallengeGetter(ChallengeManager.AllChallenges.Append(null).ToList()).ToList();
            Assert.Contains(AscensionChallenge.FinalBoss, incompatible);
            Assert.Contains(other.Challenge.challengeType, incompatible);
            // Only challenges flagged ModdedFinalBoss, plus the vanilla final boss, are excluded;
            // other flags are not.
            Assert.DoesNotContain(unrelated.Challenge.challengeType, incompatible);
        }
    }
}
