/*
 * Exercises the two custom sigils and the card appearances by placing cards through the GameTest
 * helpers and driving their coroutines with Run. Every assertion comes straight after Run, so each
 * test relies on the routine having finished by the time Run returns. The Stalactites tests set
 * TurnManager.TurnNumber or force willTrigger to reach the strike. The Bomber tests share
 * ResolvedBomber, which resolves a War card before its slot-reassignment trigger is checked.
 */
using DiskCardGame;
using UnityEngine;
using Xunit;

namespace BeastFight.Tests
{
    public class CardTests : GameTest
    {
        [Fact]
        public void Stalactites_StrikeOnTheSecondOwnUpkeep_OncePerTurn()
        {
            // The giant beast card is expected to carry the Stalactites sigil; placing it in an
            // opponent slot makes it strike the player row.
            Stalactites sigil = Create("beast_!GIANTCARD_BEAST", Opponent[0]).GetComponent<Stalactites>();
            PlayableCard target = Create(Plain(5), Player[2]);
            TurnManager.Instance.TurnNumber = 1;
            // The sigil ignores the player's upkeep (true) and answers only the opponent's.
            Assert.False(sigil.RespondsToUpkeep(true));
            Assert.True(sigil.RespondsToUpkeep(false));
            // On turn 1 the call leaves the target at 5 health but still uses up this turn's
            // response, so the next check is false.
            Run(sigil.OnUpkeep(false));
            Assert.False(sigil.RespondsToUpkeep(false));
            Assert.Equal(5, target.Health);
            TurnManager.Instance.TurnNumber = 2;
            // OnUpkeep is called directly here, without RespondsToUpkeep, to reach the strike on
            // turn 2.
            Run(sigil.OnUpkeep(false));
            Assert.True(target.Dead);
            // The killed card's slot is expected to be refilled with a Stalactite card rather than
            // left empty.
            Assert.Equal("beast_Stalactite", Player[2].Card.Info.name);
        }

        [Fact]
        public void Stalactites_OnAnEmptyRow_StrikeNothing()
        {
            Stalactites sigil = Create("beast_!GIANTCARD_BEAST", Opponent[0]).GetComponent<Stalactites>();
            // Forcing willTrigger skips the turn check; with no player cards nothing is placed,
            // yet the flag must still be cleared.
            sigil.willTrigger = true;
            Run(sigil.OnUpkeep(false));
            Assert.All(Player, x => Assert.Null(x.Card));
            Assert.False(sigil.willTrigger);
        }

        [Fact]
        public void Stalactites_ASurvivor_KeepsItsSlot()
        {
            Stalactites sigil = Create("beast_!GIANTCARD_BEAST", Opponent[0]).GetComponent<Stalactites>();
            PlayableCard target = Create(Plain(6), Player[1]);
            sigil.willTrigger = true;
            Run(sigil.OnUpkeep(false));
            // 6 health minus 5 leaves 1, which matches the 5 damage that killed the 5-health card
            // in the first test; a survivor gets no Stalactite.
            Assert.Equal(1, target.Health);
            Assert.Same(target, Player[1].Card);
        }

        static Bomber ResolvedBomber()
        {
            Bomber bomber = Create("beast_War", Opponent[2]).GetComponent<Bomber>();
            // Before resolving, the bomber must ignore its own slot assignment, and resolving is
            // one-shot.
            Assert.False(bomber.RespondsToOtherCardAssignedToSlot(bomber.Card));
            Assert.True(bomber.RespondsToResolveOnBoard());
            Run(bomber.OnResolveOnBoard());
            Assert.False(bomber.RespondsToResolveOnBoard());
            return bomber;
        }

        [Fact]
        public void Bomber_OnReassignmentAfterResolving_BombsALivingPlayerCard()
        {
            Bomber bomber = ResolvedBomber();
            Assert.False(bomber.RespondsToPreDeathAnimation(false));
            PlayableCard target = Create(Plain(6), Player[1]);
            // Only a reassignment of the bomber's own card triggers it; a player card being placed
            // does not.
            Assert.False(bomber.RespondsToOtherCardAssignedToSlot(target));
            Assert.True(bomber.RespondsToOtherCardAssignedToSlot(bomber.Card));
            Run(bomber.OnOtherCardAssignedToSlot(bomber.Card));
            // 6 health minus 4 leaves 2, with one hit animation; the player takes no direct damage
            // while a living card absorbs the bomb.
            Assert.Equal((2, 1), (target.Health, target.Anim.hitAnimations));
            Assert.Equal(0, LifeManager.Instance.PlayerDamage);
        }

        [Fact]
        public void Bomber_HitsThePlayerWhenNoCardLives_AndNotFromAPlayerSlot()
        {
            Bomber bomber = ResolvedBomber();
            Run(bomber.OnOtherCardAssignedToSlot(bomber.Card));
            // With no player card alive, the same 4 damage goes to the player instead.
            Assert.Equal(4, LifeManager.Instance.PlayerDamage);
            // Once the bomber sits in a player slot it stops responding, so it never bombs its own
            // side.
            Run(BoardManager.Instance.AssignCardToSlot(bomber.Card, Player[0]));
            Assert.False(bomber.RespondsToOtherCardAssignedToSlot(bomber.Card));
        }

        [Fact]
        public void Appearances_AreAppliedWhenTheCardsAreMade()
        {
            PlayableCard dogma = Create("beast_Dogma1", Opponent[0]);
            Assert.True(dogma.RenderInfo.forceEmissivePortrait);
            Assert.Equal(Color.white, dogma.StatsLayer.emissionColor);
            // Appearances are per card: the giant gets a live stats layer and a shifted ability
            // offset but not Dogma's forced emissive portrait.
            PlayableCard giant = Create("beast_!GIANTCARD_BEAST", Opponent[1]);
            Assert.IsType<RenderLiveStatsLayer>(giant.StatsLayer);
            Assert.Equal(new Vector3(-0.125f, -0.034f), giant.RenderInfo.defaultAbilitiesOffset);
            Assert.False(giant.RenderInfo.forceEmissivePortrait);
        }
    }
}
