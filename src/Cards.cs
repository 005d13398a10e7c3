using DiskCardGame;
using InscryptionAPI.Card;
using UnityEngine;

namespace BeastFight
{
    public partial class Plugin
    {
        public static void AddCards()
        {
            // Hell Strike has no behaviour class: the GetOpposingSlots patch is all that it does.
            hellStrikeAbility = AbilityManager.New(Plugin.GUID, "Hell Strike", "[creature] strikes the two opposing spaces in the middle of the board.", null, LoadTexture("hellstrike.png")).Id;
            placeStalactitesAbility = AbilityManager.New(Plugin.GUID, "Stalactites", "Every other upkeep, a stalactite falls on a random opposing card, dealing 5 damage, and a Stalactite is placed in its space if the card dies.", typeof(Stalactites), LoadTexture("stalactites.png")).Id;
            bomberAbility = AbilityManager.New(Plugin.GUID, "Bomber", "When [creature] returns to the board, it throws a bomb at a random opposing card, dealing 4 damage.", typeof(Bomber), LoadTexture("bomber.png")).Id;

            var forceEmission = CardAppearanceBehaviourManager.Add(Plugin.GUID, "ForceEmission", typeof(ForceEmission)).Id;
            var whiteEmission = CardAppearanceBehaviourManager.Add(Plugin.GUID, "WhiteEmission", typeof(WhiteEmission)).Id;
            var giantPortrait = CardAppearanceBehaviourManager.Add(Plugin.GUID, "GiantBeastAnimatedPortrait", typeof(GiantBeastAnimatedPortrait)).Id;

            // Every portrait but the giant one is emissive, so these cards keep their art lit and
            // their stats white.
            CardInfo AddEmissiveCard(string name, string displayName, int attack, int health, GameObject portrait, Trait trait)
            {
                return CardManager.New("beast", name, displayName, attack, health).SetAnimatedPortrait(portrait).AddTraits(trait).AddAppearances(forceEmission, whiteEmission);
            }

            AddEmissiveCard("DogmaTV", "Dogma", 0, 4, dogmaTVPortrait, dogmaTrait);
            AddEmissiveCard("Dogma1", "Dogma", 1, 6, dogmaP1Portrait, dogmaTrait);
            AddEmissiveCard("Dogma2", "Dogma", 3, 6, dogmaP2Portrait, dogmaTrait);
            AddEmissiveCard("Famine", "Famine", 1, 1, starvationPortrait, harbingerTrait);
            AddEmissiveCard("Pestilence", "Pestilence", 2, 3, fatPortrait, harbingerTrait);
            // War's Bomber fires each time the harbinger rotation brings it back to the board.
            AddEmissiveCard("War", "War", 3, 2, etgHardmodePortrait, harbingerTrait).AddAbilities(bomberAbility);
            AddEmissiveCard("Death", "Death", 4, 4, deathPortrait, harbingerTrait);
            // The giant card's death is the story's end, so it carries the dogma death trait.
            CardManager.New("beast", "!GIANTCARD_BEAST", "The Beast", 3, 25).SetAnimatedPortrait(fat).AddTraits(Trait.Giant, dogmaDeathTrait).AddAppearances(giantPortrait).AddAbilities(hellStrikeAbility, placeStalactitesAbility);
            CardManager.New("beast", "Stalactite", "Stalactite", 0, 3).SetPortrait(LoadTexture("stalactite.png"));
        }
    }
}
