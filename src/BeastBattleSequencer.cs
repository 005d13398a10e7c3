/*
 * Scripts a boss fight on top of Part1BossBattleSequencer by reacting to upkeep, turn end, card
 * deaths and cards being assigned to slots. On the first upkeep while the opponent has all its
 * lives, it spawns beast_DogmaTV and beast_Dogma1 on the opponent's side and keeps them in dogmatv
 * and dogma. Once Dogma1 is on the board without the TV, through the TV's death or a later upkeep
 * check, each Dogma1 turns into beast_Dogma2 with its animated portrait, and at full lives the
 * music shifts from loop track 0 to track 1. At the opponent's turn end with two lives left, the
 * opponent advances to its next harbinger. Slot assignments move player-side dogma-trait cards to
 * the opponent's side and put dogma and dogmatv back on the board if they have lost their slot.
 */
using System.Collections;
using System.Collections.Generic;
using DiskCardGame;
using UnityEngine;
using System.Linq;

namespace BeastFight
{
    public class BeastBattleSequencer : Part1BossBattleSequencer
    {
        /// <summary>
        /// BuildCustomEncounter sets the encounter's opponentType to this same value.
        /// </summary>
        public override Opponent.Type BossType
        {
            get
            {
                return Plugin.beastBoss;
            }
        }

        public override StoryEvent DefeatedStoryEvent
        {
            get
            {
                return StoryEvent.TutorialRunCompleted;
            }
        }

        /// <summary>
        /// Both upkeep coroutines do nothing; the upkeep logic runs through RespondsToUpkeep and
        /// OnUpkeep instead.
        /// </summary>
        public override IEnumerator OpponentUpkeep()
        {
            yield break;
        }

        public override IEnumerator PlayerUpkeep()
        {
            yield break;
        }
        /// <summary>
        /// Set at the start of the opening spawn so that the two cards are created only once per
        /// sequencer instance.
        /// </summary>
        public bool didDoPhase1Introduction;
        /// <summary>
        /// Card created as beast_Dogma1 in the third opponent slot, kept so it can be returned to a
        /// slot if it ends up with none.
        /// </summary>
        public PlayableCard dogma;

        /// <summary>
        /// Card created as beast_DogmaTV in the second opponent slot, handled like dogma when it
        /// has no slot.
        /// </summary>
        public PlayableCard dogmatv;

        public override bool RespondsToUpkeep(bool playerUpkeep)
        {
            // True for either of two cases: the introduction is pending at full lives, or Dogma1
            // is on the board while no living DogmaTV sits in an opponent slot. OnUpkeep tests
            // each case again on its own, using a board-wide name check for the TV.
            return (!this.didDoPhase1Introduction && TurnManager.Instance?.Opponent != null && TurnManager.Instance.Opponent.NumLives == TurnManager.Instance.Opponent.StartingLives) || (BoardManager.Instance.CardsOnBoard.Exists((PlayableCard x) => x.Info.name == "beast_Dogma1") && !BoardManager.Instance.OpponentSlotsCopy.Exists((CardSlot x) => x != null && x.Card != null && !x.Card.Dead && x.Card.Info.name == "beast_DogmaTV"));
        }

        public override IEnumerator OnUpkeep(bool playerUpkeep)
        {
            // Requires full lives, so the introduction is skipped if the opponent has already lost
            // a life before its first upkeep.
            if (!this.didDoPhase1Introduction && TurnManager.Instance?.Opponent != null && TurnManager.Instance.Opponent.NumLives == TurnManager.Instance.Opponent.StartingLives)
            {
                // The flag is set before the first yield, so a second upkeep arriving while this
                // coroutine runs will not spawn the cards again.
                this.didDoPhase1Introduction = true;
                // Each card is read back from its slot right after creation, because the field has
                // to hold the PlayableCard that was placed, not the CardInfo.
                yield return BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("beast_DogmaTV"), BoardManager.Instance.OpponentSlotsCopy[1],0.1f,true);
                this.dogmatv = BoardManager.Instance.OpponentSlotsCopy[1].Card;
                yield return BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("beast_Dogma1"), BoardManager.Instance.OpponentSlotsCopy[2],0.1f,true);
                this.dogma = BoardManager.Instance.OpponentSlotsCopy[2].Card;
                yield return new WaitForSeconds(0.25f);
                ViewManager.Instance.SwitchToView(View.Default, false, false);
                yield return new WaitForSeconds(0.25f);
                yield return TextDisplayer.Instance.ShowUntilInput("Come forth and be saved by his light!", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
            }
            // Runs on every upkeep, so any Dogma1 left on the board after the TV is gone by any
            // means still becomes Dogma2.
            if (BoardManager.Instance.CardsOnBoard.Exists((PlayableCard x) => x.Info.name == "beast_Dogma1") && !BoardManager.Instance.CardsOnBoard.Exists((PlayableCard x) => x.Info.name == "beast_DogmaTV"))
            {
                // The music changes only at full lives: track 0 fades to 0 and track 1 rises to
                // 0.75, both over 1.25 seconds.
                if (TurnManager.Instance.Opponent.NumLives == TurnManager.Instance.Opponent.StartingLives)
                {
                    float musTransitionTime = 1.25f;
                    AudioController.Instance.SetLoopVolume(0.0f, musTransitionTime, 0, false);
                    AudioController.Instance.SetLoopVolume(0.75f, musTransitionTime, 1, false);
                }
                foreach (PlayableCard card in BoardManager.Instance.CardsOnBoard.Where((PlayableCard x) => x.Info.name == "beast_Dogma1"))
                {
                    yield return card.TransformIntoCard(CardLoader.GetCardByName("beast_Dogma2"), delegate ()
                    {
                        // Runs during the transform and replaces the rendered portrait with the
                        // new card's animated portrait, then redraws the card.
                        card.RenderInfo.prefabPortrait = card.Info.AnimatedPortrait;
                        card.RenderCard();
                    }, null);
                }
            }
            yield break;
        }

        public override bool RespondsToTurnEnd(bool playerTurnEnd)
        {
            // Matches every opponent turn end while the opponent has exactly 2 lives, not only the
            // first such turn.
            return !playerTurnEnd && TurnManager.Instance?.Opponent != null && TurnManager.Instance.Opponent.NumLives == 2;
        }

        public override IEnumerator OnTurnEnd(bool playerTurnEnd)
        {
            if (!playerTurnEnd && TurnManager.Instance?.Opponent != null && TurnManager.Instance.Opponent.NumLives == 2)
            {
                // Calls NextHarbinger on the opponent cast to BeastBossOpponent, once for each
                // qualifying turn end.
                yield return (TurnManager.Instance?.Opponent as BeastBossOpponent).NextHarbinger();
            }
            yield break;
        }

        public override EncounterData BuildCustomEncounter(CardBattleNodeData nodeData)
        {
            // The turn plan and blueprint turns are empty, so the opponent plays no scripted cards
            // and the boss cards come only from the OnUpkeep spawn.
            EncounterData encounterData = new EncounterData
            {
                opponentTurnPlan = new List<List<CardInfo>>(),
                Blueprint = new EncounterBlueprintData
                {
                    turns = new List<List<EncounterBlueprintData.CardBlueprint>>(),
                    dominantTribes = new List<Tribe>
                    {
                        Tribe.Squirrel,

                    }
                },
                opponentType = Plugin.beastBoss,
                startConditions = new List<EncounterData.StartCondition>()
                
            };
            return encounterData;
        }

        public override bool RespondsToOtherCardDie(PlayableCard card, CardSlot deathSlot, bool fromCombat, PlayableCard killer)
        {
            // Dogma2 has no branch of its own in OnOtherCardDie, so its death, when it lacks the
            // trait, takes the final else branch.
            return card.Info.name == "beast_DogmaTV" || card.Info.name == "beast_Dogma2" || card.Info.HasTrait(Plugin.dogmaDeathTrait);
        }

        public override IEnumerator OnOtherCardDie(PlayableCard card, CardSlot deathSlot, bool fromCombat, PlayableCard killer)
        {
            // The TV's name is checked before the trait, so a TV that also carries dogmaDeathTrait
            // gets the TV handling.
            if (card.Info.name == "beast_DogmaTV")
            {
                // The taunt and the music change happen only at full lives, but the Dogma1 to
                // Dogma2 transform below happens on any TV death.
                if (TurnManager.Instance.Opponent.NumLives == TurnManager.Instance.Opponent.StartingLives)
                {
                yield return new WaitForSeconds(0.5f);
                yield return TextDisplayer.Instance.ShowUntilInput("You forgo his teachings? Disgusting!", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
                    float musTransitionTime = 1.25f;
                    AudioController.Instance.SetLoopVolume(0.0f, musTransitionTime, 0, false);
                    AudioController.Instance.SetLoopVolume(0.75f, musTransitionTime, 1, false);
                }
                foreach (PlayableCard dogmaCard in BoardManager.Instance.CardsOnBoard.Where((PlayableCard x) => x.Info.name == "beast_Dogma1"))
                {
                    yield return dogmaCard.TransformIntoCard(CardLoader.GetCardByName("beast_Dogma2"), delegate ()
                    {
                        dogmaCard.RenderInfo.prefabPortrait = dogmaCard.Info.AnimatedPortrait;
                        dogmaCard.RenderCard();
                    }, null);
                }
            }
            else if (card.Info.HasTrait(Plugin.dogmaDeathTrait))
            {
                // The death of a card with dogmaDeathTrait ends the boss music, restores the cabin
                // ambience and Leshy's eyes, then shows the closing narration from the boss skull
                // view.
                AudioController.Instance.StopAllLoops();
                AudioController.Instance.SetLoopAndPlay("cabin_ambience", 0, true, true);
                LeshyAnimationController.Instance.ResetEyesTexture();
                yield return new WaitForSeconds(0.5f);
                Singleton<ViewManager>.Instance.SwitchToView(View.BossSkull, false, false);
                yield return new WaitForSeconds(0.3f);
                yield return TextDisplayer.Instance.ShowUntilInput("Suddenly, the sky above cracked open, and a white beam of light reached down into the Earth, smiting the Mother of Harlots asunder and setting the blood lake to a boil.", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
            }
            else
            {
                // Reached when a card named beast_Dogma2 dies without dogmaDeathTrait.
                yield return new WaitForSeconds(0.5f);
                yield return TextDisplayer.Instance.ShowUntilInput("Ah, poor, ignorant heretic...you have doomed us all! I can hear their arrival at this moment...!", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
            }
            yield break;
        }

        public override bool RespondsToOtherCardAssignedToSlot(PlayableCard otherCard)
        {
            // Always true, so the handler runs for every assignment and does its own filtering.
            return true;
        }

        public override IEnumerator OnOtherCardAssignedToSlot(PlayableCard otherCard)
        {
            // Only dogma-trait cards placed in a player slot are moved; the opponent's own dogma
            // cards are left where they are.
            if (otherCard.Info.HasTrait(Plugin.dogmaTrait) && otherCard.Slot.IsPlayerSlot)
            {
                // The target is the first empty opponent slot or the first one holding a dead
                // card. If there is none, it is the first slot whose card lacks dogmaTrait, and
                // that card is killed to make room. Example: if all opponent slots hold living
                // cards, slot 0 a dogma card and slot 1 not, then slot 1's card dies and the moved
                // card goes there.
                List<CardSlot> slots = BoardManager.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => x != null && (x.Card == null || x.Card.Dead));
                if (!(slots.Count > 0)) slots = BoardManager.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => x != null && ((x.Card == null || x.Card.Dead) || !x.Card.Info.HasTrait(Plugin.dogmaTrait)));
                
                // If every opponent slot holds a living dogma-trait card, the card stays on the
                // player's side.
                if (slots.Count > 0)
                {
                    if (!(slots[0].Card == null || slots[0].Card.Dead))
                    {
                        yield return slots[0].Card.Die(false, null, true);
                    }
                    
                    yield return BoardManager.Instance.AssignCardToSlot(otherCard, slots[0],0.1f,null,true);
                    yield return TextDisplayer.Instance.ShowUntilInput("No. I won't allow you just take God's power like that. Face it or die.", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
                }
            }
            // This uses the same slot search; if no slot qualifies, dogma leaves the board instead
            // of staying unplaced.
            if(dogma!=null && !dogma.Dead && dogma.slot==null) {
                List<CardSlot> slots = BoardManager.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => x != null && (x.Card == null || x.Card.Dead));
                if (!(slots.Count > 0)) slots = BoardManager.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => x != null && ((x.Card == null || x.Card.Dead) || !x.Card.Info.HasTrait(Plugin.dogmaTrait)));
                
                if (slots.Count > 0)
                {
                    if (!(slots[0].Card == null || slots[0].Card.Dead))
                    {
                        yield return slots[0].Card.Die(false, null, true);
                    }
                    
                    yield return BoardManager.Instance.AssignCardToSlot(dogma, slots[0],0.1f,null,true);
                }
                else {
                    dogma.ExitBoard(0.4f, Vector3.zero);
                }
            }
            // Same handling as for dogma above, applied to the TV card.
            if(dogmatv!=null && !dogmatv.Dead && dogmatv.slot==null) {
                List<CardSlot> slots = BoardManager.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => x != null && (x.Card == null || x.Card.Dead));
                if (!(slots.Count > 0)) slots = BoardManager.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => x != null && ((x.Card == null || x.Card.Dead) || !x.Card.Info.HasTrait(Plugin.dogmaTrait)));
                
                if (slots.Count > 0)
                {
                    if (!(slots[0].Card == null || slots[0].Card.Dead))
                    {
                        yield return slots[0].Card.Die(false, null, true);
                    }
                    
                    yield return BoardManager.Instance.AssignCardToSlot(dogmatv, slots[0],0.1f,null,true);
                }
                else {
                    dogmatv.ExitBoard(0.4f, Vector3.zero);
                }
            }
        }
    }
}
