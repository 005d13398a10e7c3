/*
 * Checks the plug-in's patches to game behaviour: audio lookups, HellStrike targeting, the giant's
 * laser attack, the cap on boss damage, deck exhaustion against the boss, final-region selection
 * and cabin restyling. Most tests install a boss with NewBoss so that patches checking the
 * opponent take the boss path, then swap in a plain Opponent or change save flags to show that the
 * vanilla path is untouched. Damage and exhaustion results are read back through LifeManager,
 * CardDrawPiles and the dialogue Lines.
 */
using System.Linq;
using DiskCardGame;
using UnityEngine;
using Xunit;

namespace BeastFight.Tests
{
    public class PatchTests : GameTest
    {
        /// <summary>
        /// The dialogue expected exactly once when damage to the boss is capped, even across
        /// several capped hits.
        /// </summary>
        const string Taunt = "You fool. You think I will allow you to skip this battle earlier? Face your sins, you coward!";
        static LifeManager Life => LifeManager.Instance;
        static CardDrawPiles Piles => CardDrawPiles.Instance;

        [Fact]
        public void AudioLookups_FindTheBundleClipsWithoutAddingCopies()
        {
            AudioController audio = AudioController.Instance;
            Assert.Equal("preacher", audio.GetAudioClip("preacher").name);
            Assert.Equal("the_end_beast", audio.GetLoopClip("the_end_beast").name);
            // Counts are taken after the bundle clips are found, so later lookups of base-game
            // clips must not grow either list.
            int sfx = audio.SFX.Count, loops = audio.Loops.Count;
            Assert.Equal("map_slam", audio.GetAudioClip("map_slam").name);
            Assert.Equal("cabin_ambience", audio.GetLoopClip("cabin_ambience").name);
            Assert.Equal((sfx, loops), (audio.SFX.Count, audio.Loops.Count));
        }

        /// <summary>
        /// Yields the indices of the opposing slots in the order GetOpposingSlots returns them,
        /// repeats included.
        /// </summary>
        static int[] Targets(PlayableCard card) => card.GetOpposingSlots().Select(x => x.Index).ToArray();

        [Fact]
        public void HellStrike_TargetsTheMiddleOpposingSlots()
        {
            PlayableCard giant = Create("beast_!GIANTCARD_BEAST", Opponent[0]);
            // The giant targets the middle slots 1 and 2 from slot 0, so its own position doesn't
            // matter, and it hits the player side.
            Assert.Equal(new[] { 1, 2 }, Targets(giant));
            Assert.All(giant.GetOpposingSlots(), x => Assert.True(x.IsPlayerSlot));
            PlayableCard player = Create(Plain(1, Plugin.hellStrikeAbility), Player[3]);
            Assert.Equal(new[] { 1, 2 }, Targets(player));
            Assert.All(player.GetOpposingSlots(), x => Assert.False(x.IsPlayerSlot));
            // A plain card in slot 2 keeps the vanilla single target straight across.
            Assert.Equal(new[] { 2 }, Targets(Create(Plain(1), Player[2])));
        }

        [Fact]
        public void HellStrike_AppliesSplitTriAndDoubleStrikeSortedByIndex()
        {
            // The expected arrays are in ascending index order with repeated targets kept,
            // combining HellStrike's middle slots with each strike sigil.
            Assert.Equal(new[] { 0, 2, 2 }, Targets(Create(Plain(1, Plugin.hellStrikeAbility, Ability.SplitStrike), Player[1])));
            Assert.Equal(new[] { 0, 1, 1, 2 }, Targets(Create(Plain(1, Plugin.hellStrikeAbility, Ability.TriStrike), Player[0])));
            Assert.Equal(new[] { 1, 2, 3 }, Targets(Create(Plain(1, Plugin.hellStrikeAbility, Ability.DoubleStrike), Player[3])));
            // Each strike sigil is expected to be recorded as learned, in the order the cards were
            // created.
            Assert.Equal(new[] { Ability.SplitStrike, Ability.TriStrike, Ability.DoubleStrike }, SaveManager.SaveFile.progressionData.learnedAbilities);
        }

        [Fact]
        public void GiantBeast_FiresTheLaserAndRestoresItsPortrait()
        {
            PlayableCard giant = Create("beast_!GIANTCARD_BEAST", Opponent[0]);
            // The Animator lives under the card's live render camera; its Body and Shoot children
            // show which pose the portrait is left in.
            Transform anim = CardRenderCamera.Instance.GetLiveRenderCamera(giant.StatsLayer).GetComponentInChildren<Animator>().transform;
            giant.Anim.PlayAttackAnimation(true, Player[1]);
            // Attacking with true counts as a player impact (0, 1); after it, the animation has
            // ended and the portrait is back to Body with Shoot hidden.
            Assert.Equal((0, 1), (giant.Anim.impactKeyframes, giant.Anim.playerImpactKeyframes));
            Assert.False(giant.Anim.DoingAttackAnimation);
            Assert.True(anim.Find("Body").gameObject.activeSelf);
            Assert.False(anim.Find("Shoot").gameObject.activeSelf);
            giant.Anim.PlayAttackAnimation(false, Player[2]);
            // Attacking with false adds a card impact, bringing the totals to (1, 1).
            Assert.Equal((1, 1), (giant.Anim.impactKeyframes, giant.Anim.playerImpactKeyframes));
        }

        [Fact]
        public void Laser_DestroysItsLine_AndStillImpactsWhenTheLineIsGone()
        {
            CardAnimationController controller = new GameObject("Card").AddComponent<CardAnimationController>();
            LineRenderer line = new GameObject("Line").AddComponent<LineRenderer>();
            // Uses a bare controller and line; after the tween the line must be destroyed, one
            // card impact counted and the attack marked finished.
            Run(Plugin.TweenLineWidth(line, false, controller, 0.2f));
            Assert.True(line == null);
            Assert.Equal(1, controller.impactKeyframes);
            Assert.False(controller.DoingAttackAnimation);
            // A null line still counts an impact, here a player impact because the flag is true.
            Run(Plugin.TweenLineWidth(null, true, controller));
            Assert.Equal(1, controller.playerImpactKeyframes);
        }

        [Fact]
        public void OtherGiantCards_PlayTheVanillaAttack()
        {
            // A Giant-trait card that uses the same fat portrait but is not the giant beast card.
            CardInfo info = Plain(5);
            info.traits.Add(Trait.Giant);
            info.animatedPortrait = Plugin.fat;
            PlayableCard giant = Create(info, Opponent[0]);
            giant.Anim.PlayAttackAnimation(false, Player[0]);
            Assert.Equal(1, giant.Anim.impactKeyframes);
            // On the vanilla path the Shoot child stays active, unlike the giant beast case, where
            // Body is restored.
            Assert.True(CardRenderCamera.Instance.GetLiveRenderCamera(giant.StatsLayer).GetComponentInChildren<Animator>().transform.Find("Shoot").gameObject.activeSelf);
        }

        [Fact]
        public void DamageToTheBoss_IsCappedWhileDogmaLives_WithOneTaunt()
        {
            NewBoss();
            Create("beast_DogmaTV", Opponent[1]);
            // Balance reads as opponent damage minus player damage, as the uncapped test below
            // shows.
            Life.OpponentDamage = 1;
            Run(Life.ShowDamageSequence(6, 5, false));
            // Starting from 1, a hit of 6 with 5 weights is cut to 3 damage and 3 weights, so the
            // total stops at 4 while DogmaTV lives.
            Assert.Equal((4, 3), (Life.Balance, Life.Weights));
            Run(Life.ShowDamageSequence(2, 2, false));
            // A further hit of 2 adds nothing, and the taunt is not repeated.
            Assert.Equal((4, 3), (Life.Balance, Life.Weights));
            Assert.Equal(new[] { Taunt }, Lines);
        }

        [Fact]
        public void DamageCap_HoldsForAnOffBoardHarbinger_AndACutToZeroSkipsTheSequence()
        {
            BeastBossOpponent boss = NewBoss(2);
            PlayableCard war = Create("beast_War", Opponent[2]);
            war.UnassignFromSlot();
            boss.harbingers.Add((war, Opponent[2]));
            Life.OpponentDamage = 4;
            Run(Life.ShowDamageSequence(3, 3, false));
            // War is off the board but listed in harbingers, and the cap still holds: 4 already
            // dealt leaves room for 0, so the sequence shows no weights.
            Assert.Equal((4, 0), (Life.Balance, Life.Weights));
            Assert.Equal(new[] { Taunt }, Lines);
        }

        [Fact]
        public void DamageCap_DoesNotApplyWithoutDogmaOrHarbingers_ToThePlayer_OrForOtherOpponents()
        {
            NewBoss();
            Create(Plain(2), Opponent[0]);
            Run(Life.ShowDamageSequence(6, 6, false));
            // Only a plain card is on the board, so all 6 damage lands.
            Assert.Equal(6, Life.Balance);
            Create("beast_Dogma1", Opponent[1]);
            Run(Life.ShowDamageSequence(3, 3, true));
            // Damage to the player is never capped: 6 minus 3 gives 3, even with Dogma1 present.
            Assert.Equal(3, Life.Balance);
            TurnManager.Instance.Opponent = new GameObject("Opponent").AddComponent<Opponent>();
            Run(Life.ShowDamageSequence(5, 5, false));
            // Against a plain Opponent nothing is capped: 3 plus 5 gives 8, and no taunt appears.
            Assert.Equal(8, Life.Balance);
            Assert.Empty(Lines);
        }

        [Fact]
        public void Exhaustion_AgainstTheBoss_BringsFamineIntoTheFirstEmptySlot()
        {
            NewBoss();
            Create(Plain(1), Opponent[0]);
            Run(Piles.ExhaustedSequence());
            // Slot 0 is taken, so Famine is expected in slot 1, the first empty slot.
            PlayableCard famine = Opponent[1].Card;
            Assert.Equal("beast_Famine", famine.Info.name);
            // With the counter at 0, Famine is 1/1 and the counter rises to 1; the vanilla player
            // damage is not dealt.
            Assert.Equal((1, 1), (famine.Attack, famine.Health));
            Assert.Equal(1, Piles.turnsSinceExhausted);
            Assert.Equal(new[] { "DeckExhausted" }, Lines);
            Assert.Equal(0, Life.PlayerDamage);
        }

        [Fact]
        public void Exhaustion_GrowsWithTheTurns_StrafeFromFour_PlayerDamageFromEight()
        {
            NewBoss();
            Piles.turnsSinceExhausted = 4;
            Run(Piles.ExhaustedSequence());
            PlayableCard famine = Opponent[0].Card;
            // Starting from 4 turns, Famine is 5/5 with Strafe, so its stats are the counter plus
            // one, and there is still no player damage.
            Assert.Equal((5, 5), (famine.Attack, famine.Health));
            Assert.True(famine.HasAbility(Ability.Strafe));
            Assert.Equal(0, Life.PlayerDamage);
            Piles.turnsSinceExhausted = 8;
            Run(Piles.ExhaustedSequence());
            Assert.Equal(9, Opponent[1].Card.Health);
            // From 8 turns Famine has 9 health and the player takes 1 damage; the DeckExhausted
            // line appears only when the count starts at zero.
            Assert.Equal(1, Life.PlayerDamage);
            Assert.Empty(Lines);
        }

        [Fact]
        public void Exhaustion_WithAFullRow_KillsAnOccupantFirst()
        {
            NewBoss();
            Opponent.ForEach(x => Create("beast_!GIANTCARD_BEAST", x));
            Run(Piles.ExhaustedSequence());
            // All four slots hold giants, so one is expected to die to make room for Famine, with
            // a line of its own.
            Assert.Equal(3, Opponent.Count(x => x.Card.Info.name == "beast_!GIANTCARD_BEAST"));
            Assert.Single(Opponent, x => x.Card.Info.name == "beast_Famine");
            Assert.Equal("this isnt going as planned", Lines.Last());
        }

        [Fact]
        public void Exhaustion_OnTheLastLifeWithoutTheGiant_DoesNothing_AndOtherOpponentsGetTheVanillaSequence()
        {
            NewBoss(1);
            Run(Piles.ExhaustedSequence());
            // On the boss's last life with no giant on the board, exhaustion does nothing: no
            // counter, no damage, no card.
            Assert.Equal((0, 0), (Piles.turnsSinceExhausted, Life.PlayerDamage));
            Assert.All(Opponent, x => Assert.Null(x.Card));
            TurnManager.Instance.Opponent = new GameObject("Opponent").AddComponent<Opponent>();
            Run(Piles.ExhaustedSequence());
            // The plain Opponent gets the vanilla result of a counter of 1 and 1 player damage,
            // with no card placed.
            Assert.Equal((1, 1), (Piles.turnsSinceExhausted, Life.PlayerDamage));
            Assert.All(Opponent, x => Assert.Null(x.Card));
        }

        static void FinalTier(bool challenge)
        {
            SaveFile.IsAscension = true;
            // Puts the run on the last region tier, which is where the final region can be swapped
            // in.
            AscensionSaveData.Data.currentRun.regionTier = RegionProgression.Instance.regions.Count - 1;
            if (challenge)
            {
                AscensionSaveData.Data.activeChallenges.Add(Plugin.beastChallenge);
            }
        }

        [Fact]
        public void Region_OnTheLastTierWithTheChallenge_IsTheFinalRegion()
        {
            FinalTier(true);
            Assert.Same(Plugin.finalRegion, RunState.CurrentMapRegion);
        }

        [Fact]
        public void Region_StaysTheOriginalOtherwise()
        {
            var regions = RegionProgression.Instance.regions;
            FinalTier(false);
            // Without the challenge, the last tier keeps the game's own last region.
            Assert.Same(regions.Last(), RunState.CurrentMapRegion);
            FinalTier(true);
            AscensionSaveData.Data.currentRun.regionTier = 1;
            // With the challenge, any tier other than the last keeps its normal region.
            Assert.Same(regions[1], RunState.CurrentMapRegion);
            AscensionSaveData.Data.currentRun.regionTier = regions.Count - 1;
            // The Part 3 and Grimora save flags each block the swap, so the region is reset to the
            // original for each.
            SaveManager.SaveFile.IsPart3 = true;
            Assert.Same(regions.Last(), RunState.CurrentMapRegion);
            SaveManager.SaveFile.IsPart3 = false;
            SaveManager.SaveFile.IsGrimora = true;
            Assert.Same(regions.Last(), RunState.CurrentMapRegion);
            SaveManager.SaveFile.IsGrimora = false;
            SaveFile.IsAscension = false;
            // Outside ascension the swap doesn't happen, even on the last tier of the main save's
            // run.
            SaveManager.SaveFile.currentRun.regionTier = regions.Count - 1;
            Assert.Same(regions.Last(), RunState.CurrentMapRegion);
        }

        static MapElement SpawnCabin(RegionData region)
        {
            // Builds a cabin with a red light and two emissive planes, of which only the first has
            // a Renderer, so the restyle can be observed.
            GameObject cabin = new GameObject("Cabin");
            cabin.AddComponent<CabinMapElement>();
            new GameObject("Light") { transform = { parent = cabin.transform } }.AddComponent<Light>().color = Color.red;
            Transform model = new GameObject("Model") { transform = { parent = cabin.transform } }.transform;
            new GameObject("Emissive_Plane_1") { transform = { parent = model } }.AddComponent<Renderer>();
            new GameObject("Emissive_Plane_2") { transform = { parent = model } };
            region.predefinedScenery.scenery.Add(cabin);
            try
            {
                MapDataReader reader = new GameObject("Map").AddComponent<MapDataReader>();
                reader.SpawnMapObjects();
                // Single asserts that exactly one scenery object was spawned.
                return reader.scenery.Single();
            }
            finally
            {
                // Clearing in finally keeps the shared region data from carrying this cabin into
                // later tests, even when spawning throws.
                region.predefinedScenery.scenery.Clear();
            }
        }

        [Fact]
        public void Cabin_OfTheFinalRegion_IsRestyled()
        {
            FinalTier(true);
            // The cabin is added to the game's ascension final region while FinalTier makes the
            // plug-in's final region current.
            MapElement house = SpawnCabin(RegionProgression.Instance.ascensionFinalRegion);
            Assert.Equal(Color.white, house.GetComponentInChildren<Light>().color);
            Assert.False(house.transform.Find("Model/Emissive_Plane_2").gameObject.activeSelf);
            GameObject plane = house.transform.Find("Model/Emissive_Plane_1").gameObject;
            // Each channel is 1.3, above 1, so the emission is brighter than plain white.
            Assert.Equal(new Color(1.3f, 1.3f, 1.3f, 1f), plane.GetComponent<Renderer>().material.GetColor("_EmissionColor"));
            AnimatingSprite anim = plane.GetComponent<AnimatingSprite>();
            // Four static card textures are expected, in order 1 to 4, cycling on the _EmissionMap
            // property.
            Assert.Equal(Enumerable.Range(1, 4).Select(i => ResourceBank.Get<Texture2D>("Art/Cards/Special/Static_Card_" + i)), anim.textureFrames);
            Assert.Equal("_EmissionMap", anim.textureField);
            Assert.True(anim.animating);
        }

        [Fact]
        public void Cabin_OfOtherRegions_IsLeftAlone()
        {
            // Without FinalTier the current region is not the final one, so none of the restyle is
            // applied.
            MapElement house = SpawnCabin(RegionProgression.Instance.regions[0]);
            Assert.Equal(Color.red, house.GetComponentInChildren<Light>().color);
            Assert.True(house.transform.Find("Model/Emissive_Plane_2").gameObject.activeSelf);
            Assert.Null(house.transform.Find("Model/Emissive_Plane_1").GetComponent<AnimatingSprite>());
        }
    }
}
