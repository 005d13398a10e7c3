/*
 * Card ability that strikes on alternate upkeeps of its owner: one upkeep arms it, the next deals
 * 5 damage to a random living card on the opposing board. If that strike empties the slot, a
 * beast_Stalactite card is created there.
 */
using System.Collections;
using System.Collections.Generic;
using DiskCardGame;

namespace BeastFight
{
    public class Stalactites : AbilityBehaviour
    {
        /// <summary>
        /// Starts false, so the first qualifying upkeep only arms the strike.
        /// </summary>
        public bool willTrigger;
        /// <summary>
        /// Turn of the last handled upkeep, which limits the ability to one response per turn.
        /// </summary>
        public int lastTriggerTurn;

        public override Ability Ability
        {
            get
            {
                return Plugin.placeStalactitesAbility;
            }
        }
        public override bool RespondsToUpkeep(bool playerUpkeep)
        {
            // playerUpkeep differs from OpponentCard only during the owner's own upkeep.
            return playerUpkeep != base.Card.OpponentCard && Singleton<TurnManager>.Instance != null && Singleton<TurnManager>.Instance.TurnNumber > lastTriggerTurn;
        }
        public override IEnumerator OnUpkeep(bool playerUpkeep)
        {
            lastTriggerTurn = Singleton<TurnManager>.Instance.TurnNumber;
            if (willTrigger)
            {
                List<CardSlot> slots = new List<CardSlot>(Singleton<BoardManager>.Instance.GetSlots(base.Card.OpponentCard));
                slots.RemoveAll((CardSlot x) => x == null || x.Card == null || x.Card.Dead);
                if (slots.Count > 0)
                {
                    CardSlot target = slots[SeededRandom.Range(0, slots.Count, base.GetRandomSeed())];
                    if (target != null && target.Card != null)
                    {
                        yield return target.Card.TakeDamage(5, base.Card);
                        // The stalactite only takes a slot that the strike has emptied.
                        if (target.Card == null)
                        {
                            yield return Singleton<BoardManager>.Instance.CreateCardInSlot(CardLoader.GetCardByName("beast_Stalactite"), target, 0.1f, true);
                        }
                    }
                }
            }
            // Toggles even when no target existed, keeping the alternation fixed.
            willTrigger = !willTrigger;
        }
    }
}
