/*
 * A three-life boss fight that changes phase as it loses lives: an intro with static-style table
 * effects, then at two lives a phase where four cards are summoned into the first four opponent
 * slots and only one stays on the board at a time, then below two lives a phase with a single
 * giant card. The shared harbingers list pairs each summoned card with its home slot;
 * StartHarbingerPhase fills it, NextHarbinger cycles through it, and StartGiantCardPhase destroys
 * the cards and empties it. LifeLostSequence calls SwitchToPhase2Effects, which acts only on its
 * first call; it turns the scene red and orange and spawns a large background model, kept in beast
 * so the giant card phase can remove it. The file also holds a card ability that throws a bomb
 * when its card is assigned to an opponent slot, and two small card appearance helpers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DiskCardGame;
using Pixelplacement;
using UnityEngine;

namespace BeastFight
{
	public class BeastBossOpponent : Part1BossOpponent
	{
		/// <summary>
		/// Loaded once, when the type is first initialized; SetSceneEffectsShown uses all four as
		/// animation frames and index 0 as the starting eye texture.
		/// </summary>
		public static List<Texture2D> staticEyeTextures = new List<Texture2D>() { Plugin.LoadTexture("LeshyEye_Static_1.png"), Plugin.LoadTexture("LeshyEye_Static_2.png"), Plugin.LoadTexture("LeshyEye_Static_3.png"), Plugin.LoadTexture("LeshyEye_Static_4.png") };

		public override string DefeatedPlayerDialogue
		{
			get
			{
				return "You fought well... But you will need more strenght... and faith... if you want to overcome the challenge. Goodbye for now.";
			}
		}

		public override bool GiveCurrencyOnDefeat
		{
			get
			{
				return false;
			}
		}

		public override int StartingLives
		{
			get
			{
				return 3;
			}
		}
		
		public override Color InteractablesGlowColor
		{
			get
			{
				// Orange at 2 lives or fewer and grey at 3, so callers get whichever colour
				// matches NumLives at the moment they read it; SwitchToPhase2Effects reads it for
				// the totem and for three table colours.
				return NumLives <= 2 ? new Color(1f, 0.3f, 0f) : new Color(0.75f, 0.75f, 0.75f);
			}
		}

		/// <summary>
		/// Each entry pairs a summoned card with the slot it returns to. Item2 stays set while the
		/// card hovers off the board with its Slot cleared, and an entry whose card is null or
		/// dead, or whose slot is null, counts as gone.
		/// </summary>
		public List<(PlayableCard, CardSlot)> harbingers = new List<(PlayableCard, CardSlot)>();
		/// <summary>
		/// Index into harbingers of the card now on the board; NextHarbinger shifts it down when
		/// earlier entries are removed and wraps it to 0 past the end.
		/// </summary>
		public int currentHarbingerIndex = 0;

		/// <summary>
		/// The one summoned card currently placed on the board; the others wait above the table
		/// with no slot.
		/// </summary>
		public PlayableCard currentHarbinger;

		public AnimatingSprite staticEyesAnimation = null;
		public GameObject beast = null;

		/// <summary>
		/// One-time guards, so dialogue and effects do not replay when a later life is lost.
		/// </summary>
		public bool playedApocalypseDialogue = false;
		public bool playedPhase2Effects = false;
		public bool playedReducedDamageDialogue = false;

		public override IEnumerator IntroSequence(EncounterData encounter)
		{
			AudioController.Instance.FadeOutLoop(0.75f, new int[] { });
			yield return base.IntroSequence(encounter);
			yield return new WaitForSeconds(0.75f);
			ViewManager.Instance.SwitchToView(View.BossCloseup, false, false);
			yield return new WaitForSeconds(0.25f);
			yield return TextDisplayer.Instance.ShowUntilInput("Are you ready to confess your sins?", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
			yield return new WaitForSeconds(0.4f);
			this.bossSkull.EnterHand();
			yield return new WaitForSeconds(3.5f);
			ViewManager.Instance.SwitchToView(View.Default, false, true);
			// Both loops start together, but only channel 0 is audible; channel 1 is set silent
			// straight away.
			AudioController.Instance.SetLoopAndPlay("static_boss_light_v2", 0, true, true);
			AudioController.Instance.SetLoopAndPlay("static_boss_v2_with_preachers_v3", 1, true, true);
			AudioController.Instance.SetLoopVolumeImmediate(0f, 1);
			AudioController.Instance.SetLoopVolumeImmediate(0.75f, 0);

			yield break;
		}

		/// <summary>
		/// True while any living opponent card has the dogma or harbinger trait, or while any
		/// harbinger entry still has a living card and a slot. The second clause also counts cards
		/// hovering off the board, so it stays true until every entry has died or the list is
		/// cleared.
		/// </summary>
		public bool DamageShouldBeReduced()
		{
			return BoardManager.Instance.OpponentSlotsCopy.Exists(x => x.Card != null && !x.Card.Dead && (x.Card.Info.HasTrait(Plugin.dogmaTrait) || x.Card.Info.HasTrait(Plugin.harbingerTrait)))
				|| (harbingers != null && harbingers.Exists(x => x.Item1 != null && !x.Item1.Dead && x.Item2 != null));
		}

		public override IEnumerator LifeLostSequence()
		{
			// Input is blocked for the whole sequence and enabled again at the end.
			InteractionCursor.Instance.InteractionDisabled = true;
			yield return new WaitForSeconds(0.25f);
			ViewManager.Instance.SwitchToView(View.BossCloseup, false, true);
			yield return new WaitForSeconds(1f);
			AudioController.Instance.SetLoopVolume(0f, 0.5f, 1, false);
			AudioController.Instance.SetLoopVolume(0f, 0.5f, 0, false);
			// Safe to call on every lost life, since the effects apply only once.
			SwitchToPhase2Effects();
			// The candle to blow out is chosen by the current NumLives.
			this.bossSkull.BlowOutCandle(this.NumLives, null);
			yield return new WaitForSeconds(0.25f);
			if (!playedApocalypseDialogue)
			{
				yield return TextDisplayer.Instance.ShowUntilInput("Behold! The apocalypse is imminent!", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
				playedApocalypseDialogue = true;
			}
			// The lives tutorial plays only until the mechanic is recorded as learned, which means
			// once per save.
			if (!ProgressionData.LearnedMechanic(MechanicsConcept.LivesInBossBattles))
			{
				yield return new WaitForSeconds(0.5f);
				yield return TextDisplayer.Instance.PlayDialogueEvent("TutorialBossBattleBossLives", TextDisplayer.MessageAdvanceMode.Input, TextDisplayer.EventIntersectMode.Wait, null, null);
				ProgressionData.SetMechanicLearned(MechanicsConcept.LivesInBossBattles);
			}
			yield return new WaitForSeconds(0.25f);
			// At zero lives, loop channels 4 and 0 fade out, the closing line is shown, the screen
			// fades to black, and the run is ended before the credits scene loads.
			if (this.NumLives == 0)
			{
				AudioController.Instance.SetLoopVolume(0f, 1f, 4, true);
				AudioController.Instance.SetLoopVolume(0f, 1f, 0, true);
				yield return new WaitForSeconds(0.4f);
				ViewManager.Instance.SwitchToView(View.BossWin, false, true);
				LeshyAnimationController.Instance.ResetEyesTexture();
				yield return new WaitForSeconds(0.4f);
				yield return TextDisplayer.Instance.ShowUntilInput("So you really want this story to end this way, don't you. Right then.", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
				yield return new WaitForSeconds(0.1f);
				InteractionCursor.Instance.SetHidden(true);
				UIManager.Instance.Effects.GetEffect<ScreenColorEffect>().SetColor(Color.black);
				UIManager.Instance.Effects.GetEffect<ScreenColorEffect>().SetIntensity(1f, 3f);
				yield return new WaitForSeconds(0.8f);
				EndAscensionRun();
				SceneLoader.Load("Ascension_Credits");
			}
			// Unlocks the camera and restores input after the dialogue-driven view changes above.
			ViewManager.Instance.Controller.LockState = ViewLockState.Unlocked;
			InteractionCursor.Instance.InteractionDisabled = false;
			yield break;
		}

		public override IEnumerator StartNewPhaseSequence()
		{
			// At 2 lives the harbinger phase starts; at 1 or 0 the giant card phase starts; at 3
			// nothing happens.
			if (this.NumLives == 2)
			{
				yield return StartHarbingerPhase();
				yield break;
			}
			else if (this.NumLives < 2)
			{
				yield return StartGiantCardPhase();
				yield break;
			}
			yield break;
		}

		public IEnumerator StartHarbingerPhase()
		{
			ViewManager.Instance.SwitchToView(View.Default, false, false);
			yield return new WaitForSeconds(0.25f);
			// The queue and board are cleared first, so slots 0 to 3 are free for the four cards
			// created below.
			yield return base.ClearQueue();
			yield return base.ClearBoard();
			yield return new WaitForSeconds(0.25f);
			ViewManager.Instance.SwitchToView(View.OpponentQueue, false, false);
			yield return new WaitForSeconds(0.25f);
			// Five loops start together so they stay aligned. Only channel 0 is audible;
			// NextHarbinger later raises the channel that matches the active card's slot index,
			// and the giant card phase raises channel 4.
			AudioController.Instance.SetLoopAndPlay("the_end_famine", 0, true, true);
			AudioController.Instance.SetLoopAndPlay("the_end_pestilence", 1, true, true);
			AudioController.Instance.SetLoopAndPlay("the_end_war", 2, true, true);
			AudioController.Instance.SetLoopAndPlay("the_end_death", 3, true, true);
			AudioController.Instance.SetLoopAndPlay("the_end_beast", 4, true, true);
			AudioController.Instance.SetLoopVolumeImmediate(0.75f, 0);
			AudioController.Instance.SetLoopVolumeImmediate(0f, 1);
			AudioController.Instance.SetLoopVolumeImmediate(0f, 2);
			AudioController.Instance.SetLoopVolumeImmediate(0f, 3);
			AudioController.Instance.SetLoopVolumeImmediate(0f, 4);
			// Famine goes in slot 0, Pestilence in 1, War in 2 and Death in 3, so each card's slot
			// index matches its audio channel.
			yield return BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("beast_Famine"), BoardManager.Instance.OpponentSlotsCopy[0]);
			yield return new WaitForSeconds(0.25f);
			yield return TextDisplayer.Instance.ShowUntilInput("And the belly of the earth quivered, and so came forth Famine, bringer of strife and ruin.", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
			yield return new WaitForSeconds(0.25f);
			yield return BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("beast_Pestilence"), BoardManager.Instance.OpponentSlotsCopy[1]);
			yield return new WaitForSeconds(0.25f);
			yield return TextDisplayer.Instance.ShowUntilInput("And henceforth came Pestilence, bringer of the plagues, desecrator of the ill.", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
			yield return new WaitForSeconds(0.25f);
			yield return BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("beast_War"), BoardManager.Instance.OpponentSlotsCopy[2]);
			yield return new WaitForSeconds(0.25f);
			yield return TextDisplayer.Instance.ShowUntilInput("War, atop his steed, strode with wild abandon. He knew not the inevitable self-destruction his manic nature brought, just as those who meaninglessly conflict themselves.", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
			yield return new WaitForSeconds(0.25f);
			yield return BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("beast_Death"), BoardManager.Instance.OpponentSlotsCopy[3]);
			yield return new WaitForSeconds(0.25f);
			yield return TextDisplayer.Instance.ShowUntilInput("Finally, upon his pale horse, arrived Death. The ending of endings, the bringer of salvation and damnation - the reaper of the deceased.", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
			yield return new WaitForSeconds(0.5f);
			// Records every living opponent card with its slot as a harbinger; on an empty board
			// this adds nothing.
			harbingers.AddRange(BoardManager.Instance.OpponentSlotsCopy.FindAll(x => x.Card != null && !x.Card.Dead).Select(x => (x.Card, x)));
			for (int i = 0; i < harbingers.Count; i++)
			{	
				PlayableCard harbinger = harbingers[i].Item1;
				// Every card but the first is unassigned, has its Slot cleared and is tweened 5
				// units up, so only Famine at index 0 stays on the board.
				if (i > 0 && harbinger != null)
				{
					harbinger.UnassignFromSlot();
					harbinger.Slot = null;
					Tween.Position(harbinger.transform, harbinger.transform.position + Vector3.up * 5f, 0.25f, 0f, Tween.EaseIn, Tween.LoopType.None, null, null, true);
					yield return new WaitForSeconds(0.125f);
				}
			}
			// On an empty list FirstOrDefault returns a default tuple, which leaves
			// currentHarbinger null.
			currentHarbinger = harbingers.FirstOrDefault().Item1;
			yield return new WaitForSeconds(0.25f);
			ViewManager.Instance.SwitchToView(View.Default, false, false);
			ViewManager.Instance.Controller.LockState = ViewLockState.Unlocked;
			yield break;
		}

		/// <summary>
		/// Drops dead or detached entries, lifts the current card off the board, moves the index on
		/// with wraparound, then puts the next card back in its home slot.
		/// </summary>
		public IEnumerator NextHarbinger()
		{
			for (int i = 0; i < harbingers.Count; i++)
			{
				(PlayableCard, CardSlot) harbinger = harbingers[i];
				if (harbinger.Item1 == null || harbinger.Item2 == null || harbinger.Item1.Dead)
				{
					// Keeps the index on the same card. For example, with the index at 2 and entry
					// 0 removed, it becomes 1. If the current entry itself is removed, the index
					// drops by one, so the increment below lands on the entry that slid into its
					// place.
					if (currentHarbingerIndex >= i)
					{
						currentHarbingerIndex--;
					}
					
					harbingers.RemoveAt(i);
					i--;
				}
			}
			harbingers.RemoveAll(x => x.Item1 == null || x.Item2 == null || x.Item1.Dead);

			if (harbingers.Count > 0)
			{
				if (currentHarbinger != null)
				{
					currentHarbinger.UnassignFromSlot();
					currentHarbinger.Slot = null;
					Tween.Position(currentHarbinger.transform, currentHarbinger.transform.position + Vector3.up * 5f, 0.15f, 0f, Tween.EaseIn, Tween.LoopType.None, null, null, true);
					currentHarbinger = null;
					yield return new WaitForSeconds(0.125f);
				}
				// For example, with 3 entries and the index at 2, it becomes 3, which wraps to 0.
				currentHarbingerIndex++;
				if (currentHarbingerIndex >= harbingers.Count)
				{
					currentHarbingerIndex = 0;
				}
				currentHarbinger = harbingers[currentHarbingerIndex].Item1;
				if (currentHarbinger != null)
				{
					if (harbingers[currentHarbingerIndex].Item2 != null)
					{
						// Over one second, loops 0 to 3 fade so that only the channel equal to the
						// home slot index plays, at 0.75.
						for (int i = 0; i < 4; i++)
						{
							AudioController.Instance.SetLoopVolume(i == harbingers[currentHarbingerIndex].Item2.Index ? 0.75f : 0f, 1f, i, false);
						}
						// Any other living card in the home slot is killed first, so that slot is
						// free before the harbinger is assigned back.
						if (harbingers[currentHarbingerIndex].Item2.Card != null && harbingers[currentHarbingerIndex].Item2.Card != harbingers[currentHarbingerIndex].Item1 && !harbingers[currentHarbingerIndex].Item2.Card.Dead)
						{
							yield return harbingers[currentHarbingerIndex].Item2.Card.Die(false, null, true);
						}
						yield return BoardManager.Instance.AssignCardToSlot(currentHarbinger, harbingers[currentHarbingerIndex].Item2, 0.25f, null, true);

					}
				}
			}
			yield break;
		}

		public IEnumerator StartGiantCardPhase()
		{
			yield return new WaitForSeconds(0.25f);
			yield return base.ClearQueue();
			yield return base.ClearBoard();
			yield return new WaitForSeconds(0.25f);

			// Destroys every stored card object, including ones hovering off the board, then
			// empties the list so the second clause of DamageShouldBeReduced no longer holds.
			harbingers.ForEach(x => { if (x.Item1 != null) UnityEngine.Object.Destroy(x.Item1.gameObject); });
			harbingers.Clear();

			OpponentAnimationController.Instance.SetBodyRotation(new Vector3(10f, 180f, 0f), 0.3f);
			yield return new WaitForSeconds(0.25f);
			ViewManager.Instance.SwitchToView(View.Default, false, true);
			yield return new WaitForSeconds(2.49f);
			AudioController.Instance.PlaySound2D("camera_flash_shorter", MixerGroup.TableObjectsSFX, 0.75f, 0f, null, null, null, null, false);
			UIManager.Instance.Effects.GetEffect<ScreenColorEffect>().SetColor(GameColors.Instance.nearWhite);
			// The screen flashes near-white almost at once; the background model's parent is
			// destroyed under the flash, and the flash then fades out at speed 6.
			UIManager.Instance.Effects.GetEffect<ScreenColorEffect>().SetIntensity(1f, 100f);
			yield return new WaitForSeconds(0.1f);

			// beast is set only once SwitchToPhase2Effects has run, and destroying its parent
			// removes the model along with it.
			if (beast != null && beast.transform.parent != null)
			{
				UnityEngine.Object.Destroy(beast.transform.parent.gameObject);
			}

			UIManager.Instance.Effects.GetEffect<ScreenColorEffect>().SetIntensity(0f, 6f);
			yield return new WaitForSeconds(1f);
			OpponentAnimationController.Instance.ResetBodyRotation(0.25f);
			LeshyAnimationController.Instance.LeftArm.SetHidden(true);
			yield return new WaitForSeconds(0.5f);
			ViewManager.Instance.SwitchToView(View.Default, false, false);
			// The giant card takes slot 0 on the freshly cleared board.
			yield return BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("beast_!GIANTCARD_BEAST"), BoardManager.Instance.OpponentSlotsCopy[0]);

			yield return new WaitForSeconds(0.2f);
			AudioController.Instance.PlaySound3D("map_slam", MixerGroup.TableObjectsSFX, BoardManager.Instance.transform.position, 1f, 0f, null, null, null, null, false);
			// Brings up loop channel 4, which StartHarbingerPhase left silent.
			AudioController.Instance.SetLoopVolume(0.75f, 1f, 4, true);
			yield return new WaitForSeconds(0.5f);
			ViewManager.Instance.SwitchToView(View.BossSkull, false, false);
			yield return new WaitForSeconds(0.5f);
			yield return TextDisplayer.Instance.ShowUntilInput("And so arrives the Mother of Harlots, as forewarned, and as preceded by the untimely deaths of her harbingers.", -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
			
			yield break;
		}

		public void SwitchToPhase2Effects()
		{
			// The guard flag is set at the end, so every later call returns here without doing
			// anything.
			if (playedPhase2Effects)
			{
				return;
			}
			// Removes the static eye animation and resets the table colours before the red and
			// orange ones are applied.
			SetSceneEffectsShown(false);
			// The null-conditional chain skips the totem steps when no totem exists.
			totem?.GetComponentsInChildren<CompositeTotemPiece>()?.ToList()?.ForEach(x => x.emitting = false);
			totem?.SetColor(InteractablesGlowColor);
			totem?.ShowHighlighted(true, true);
			LeshyAnimationController.Instance.SetEyesTexture(ResourceBank.Get<Texture>("Art/Effects/red"));
			Singleton<TableVisualEffectsManager>.Instance.ChangeTableColors(InteractablesGlowColor, InteractablesGlowColor, InteractablesGlowColor, new Color(0.7f, 0.2f, 0f), new Color(0.85f, 0.3f, 0f), new Color(0.9f, 0.4f, 0f), new Color(0.85f, 0.3f, 0f), new Color(0.9f, 0.4f, 0f), new Color(1f, 0.6f, 0f));

			// The parent holds the position of 17 along z and the 8x scale, which the instantiated
			// model takes on. beast keeps the child, so StartGiantCardPhase destroys beast's
			// parent to remove both.
			GameObject beastParent = new GameObject("Beast Parent");
			beastParent.transform.position = new Vector3(0f, 0f, 17f);
			beastParent.transform.localScale = Vector3.one * 8f;
			beast = Instantiate(Plugin.bgFat, beastParent.transform);
			// The model's animation plays at half speed.
			beast.GetComponent<Animator>().speed = 0.5f;

			playedPhase2Effects = true;
		}

		public override void SetSceneEffectsShown(bool shown)
		{
			// When shown, the table turns dark grey and an AnimatingSprite is added to the eye
			// renderer to cycle the four static textures. When hidden, the table colours reset,
			// that component is destroyed and the eyes are restored.
			if (shown)
			{
				Color color = new Color32(16, 16, 16, byte.MaxValue);
				
				Singleton<TableVisualEffectsManager>.Instance.ChangeTableColors(color, color, this.InteractablesGlowColor, new Color(0.25f, 0.25f, 0.25f), Color.gray, new Color(0.75f, 0.75f, 0.75f), Color.gray, new Color(0.75f, 0.75f, 0.75f), Color.white);
				LeshyAnimationController.Instance.SetEyesTexture(staticEyeTextures[0]);
				staticEyesAnimation = LeshyAnimationController.Instance.eyesRenderer.gameObject.AddComponent<AnimatingSprite>();
				// The frames are a copy, so the animation does not share the static list.
				staticEyesAnimation.textureFrames = new List<Texture2D>(staticEyeTextures);
				staticEyesAnimation.StartAnimating();
			}
			else
			{
				Singleton<TableVisualEffectsManager>.Instance.ResetTableColors();
				if (staticEyesAnimation != null)
				{
					UnityEngine.Object.Destroy(staticEyesAnimation);
				}
				LeshyAnimationController.Instance.ResetEyesTexture();
			}
		}
	}
    public class Bomber : ExplodeOnDeath
	{
		/// <summary>
		/// Links this behaviour to the ability registered in Plugin.
		/// </summary>
		public override Ability Ability
		{
			get
			{
				return Plugin.bomberAbility;
			}
		}

		public bool resolved = false;

		/// <summary>
		/// Turns off the pre-death response inherited from ExplodeOnDeath, so dying does not set
		/// off that behaviour here.
		/// </summary>
		public override bool RespondsToPreDeathAnimation(bool wasSacrifice)
		{
			return false;
		}

		/// <summary>
		/// Fires only for this card's own assignment, only after it has resolved on the board once,
		/// and only when the slot is not a player slot.
		/// </summary>
		public override bool RespondsToOtherCardAssignedToSlot(PlayableCard otherCard)
		{
			return otherCard == base.Card && resolved && !base.Card.Slot.IsPlayerSlot;
		}

		public override bool RespondsToResolveOnBoard()
		{
			return !resolved;
		}

		/// <summary>
		/// Marks the first resolution, so the first placement does not throw a bomb but later
		/// assignments to opponent slots do.
		/// </summary>
		public override IEnumerator OnResolveOnBoard()
		{
			resolved = true;
			yield break;
		}

        public override IEnumerator OnOtherCardAssignedToSlot(PlayableCard otherCard)
        {
			yield return new WaitForSeconds(0.25f);
			bool attackDirectly = false;
			// Aims at a random living player card. If there is none, it picks from all player
			// slots and damages the player directly.
			List<CardSlot> slotsWithCards = Singleton<BoardManager>.Instance.PlayerSlotsCopy.FindAll(x => x != null && x.Card != null && !x.Card.Dead);
			if (slotsWithCards.Count <= 0)
			{
				attackDirectly = true;
				slotsWithCards = Singleton<BoardManager>.Instance.PlayerSlotsCopy;
			}
			if (slotsWithCards.Count > 0)
			{
				// The seeded pick makes the same target come out for the same seed.
				CardSlot target = slotsWithCards[SeededRandom.Range(0, slotsWithCards.Count, GetRandomSeed())];
				GameObject bomb = UnityEngine.Object.Instantiate(bombPrefab);
				bomb.transform.position = otherCard.transform.position + Vector3.up * 0.1f;
				// The bomb flies from this card to the target's card, or to the slot itself, in
				// 0.5 seconds; a direct attack lands 1.5 units back from the slot.
				Tween.Position(bomb.transform, (target.Card != null ? target.Card.transform : target.transform).position + Vector3.up * 0.1f + (attackDirectly ? Vector3.back * 1.5f : Vector3.zero), 0.5f, 0f, Tween.EaseLinear, Tween.LoopType.None, null, null, true);
				yield return new WaitForSeconds(0.5f);
                UnityEngine.Object.Destroy(bomb);
				if (attackDirectly)
				{
					// A direct hit deals 4 damage to the player.
					yield return Singleton<LifeManager>.Instance.ShowDamageSequence(4, 4, true, 0.125f, null, 0f, true);
				}
				else
				{
					target.Card.Anim.PlayHitAnimation();
					// A card hit takes 4 damage, with this card as the attacker.
					yield return target.Card.TakeDamage(4, base.Card);
                }
			}
            yield break;
		}
    }
	public class ForceEmission : CardAppearanceBehaviour
	{
		public override void ApplyAppearance()
		{
			// Forces the portrait to render as emissive whatever its other settings.
			Card.RenderInfo.forceEmissivePortrait = true;
		}
	}
	public class GiantBeastAnimatedPortrait : GiantAnimatedPortrait
	{
		public override RenderLiveStatsLayer AddStatsLayerComponent(GameObject statsLayerObj)
		{
			// After the base stats layer is added, the ability icons are moved by a fixed offset.
			RenderLiveStatsLayer result = base.AddStatsLayerComponent(statsLayerObj);
			this.Card.RenderInfo.defaultAbilitiesOffset = new Vector3(-0.125f, -0.034f);
			return result;
		}
	}
}
