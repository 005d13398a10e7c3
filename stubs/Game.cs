// Stand-in for the card game's own assembly (DiskCardGame, Pixelplacement and the global
// ManagedBehaviour). It is no game: views, animations, screen effects and camera moves do nothing,
// and triggers are not dispatched (the caller plays the turn loop). What the plug-in's results
// depend on works: the board of four slots a side, cards and their sigil and appearance behaviours,
// the life scale, the opponent's lives, draw piles, audio look-ups and loop channels, the lines the
// text displayer is asked to show, save state, regions and the map's scenery. The methods that the
// plug-in patches keep a plain vanilla body and are virtual, so that they are not inlined.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Gives the plug-in a small working model of a battle. Singletons are made on first use.
/// RunState.Run picks the ascension or the normal run, and its regionTier indexes
/// RegionProgression's region list. Card.SetInfo turns a CardInfo's abilities and appearances into
/// components through the CustomType maps. BoardManager pairs player and opponent slots by index as
/// each other's opposingSlot, and damage goes from PlayableCard.TakeDamage into Die, which frees
/// the slot. Dialogue lines, life-scale weights, audio loops and table colours are kept in fields
/// and lists, so a caller reads outcomes there and not from a screen.
/// </summary>
public class ManagedBehaviour : MonoBehaviour { }

namespace Pixelplacement
{
    public static class Tween
    {
        public enum LoopType { None, Loop, PingPong }
        public static AnimationCurve EaseIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public static AnimationCurve EaseLinear = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        // No frames pass here: the target is put at its end position.
        public static void Position(Transform target, Vector3 endValue, float duration, float delay, AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action startCallback = null, Action completeCallback = null, bool obeyTimescale = true)
        {
            target.position = endValue;
        }
    }
}

namespace DiskCardGame
{
    public enum Trait { None, Giant }
    public enum Ability { None, Strafe, SplitStrike, TriStrike, DoubleStrike }
    public enum Tribe { None, Squirrel, Bird, Canine, Hooved, Reptile, Insect }
    public enum View { Default, BossCloseup, BossSkull, OpponentQueue, BossWin }
    public enum ViewLockState { Locked, Unlocked }
    public enum MixerGroup { None, TableObjectsSFX }
    public enum StoryEvent { None, TutorialRunCompleted }
    public enum Emotion { Neutral }
    public enum MechanicsConcept { None, LivesInBossBattles }
    public enum AscensionChallenge { None, FinalBoss }

    public class DialogueEvent
    {
        public enum Speaker { Single }
    }

    public class Singleton<T> : ManagedBehaviour where T : ManagedBehaviour
    {
        static T instance;

        // Made on first use in the scene, and again after a scene load destroyed it.
        public static T Instance => instance == null ? instance = new GameObject(typeof(T).Name).AddComponent<T>() : instance;
    }

    public class CustomCoroutine : Singleton<CustomCoroutine>
    {
        public static void WaitOnConditionThenExecute(Func<bool> condition, Action action)
        {
            if (condition())
            {
                action();
            }
            else
            {
                waiting.Add((condition, action));
            }
        }
    }

    public static class SceneLoader
    {
        public static void Load(string sceneName) => SceneManager.LoadScene(sceneName);
    }

    // Where the game finds the behaviour classes of added sigils and appearances (the game
    // resolves its own ones by type name).
    public static class CustomType
    {
        public static Dictionary<Ability, Type> abilityBehaviours = new Dictionary<Ability, Type>();
        public static Dictionary<CardAppearanceBehaviour.Appearance, Type> appearanceBehaviours = new Dictionary<CardAppearanceBehaviour.Appearance, Type>();
    }

    public static class ResourceBank
    {
        static Dictionary<string, UnityEngine.Object> resources = new Dictionary<string, UnityEngine.Object>();

        public static T Get<T>(string pathName) where T : UnityEngine.Object
        {
            if (!resources.TryGetValue(pathName, out UnityEngine.Object found))
            {
                // Any path gives a blank 125 by 190 Texture2D, cached by path, and a T that is not
                // a texture type gets null from the cast; the game's bank loads the named asset
                // from its resources instead.
                resources[pathName] = found = new Texture2D(125, 190) { name = pathName };
            }
            return found as T;
        }
    }

    public static class SeededRandom
    {
        public static int Range(int min, int max, int seed) => new System.Random(seed).Next(min, max);
    }

    public class SaveFile
    {
        public static bool IsAscension { get; set; }
        public bool IsPart3, IsGrimora;
        public RunState currentRun = new RunState();
        public ProgressionData progressionData = new ProgressionData();
    }

    public static class SaveManager
    {
        public static SaveFile SaveFile { get; set; } = new SaveFile();
    }

    public class AscensionSaveData
    {
        public static AscensionSaveData Data { get; set; } = new AscensionSaveData();
        public RunState currentRun = new RunState();
        public List<AscensionChallenge> activeChallenges = new List<AscensionChallenge>();
        public bool ChallengeIsActive(AscensionChallenge challenge) => activeChallenges.Contains(challenge);
    }

    public class ProgressionData
    {
        public List<MechanicsConcept> learnedMechanics = new List<MechanicsConcept>();
        public List<Ability> learnedAbilities = new List<Ability>();
        static ProgressionData Data => SaveManager.SaveFile.progressionData;
        public static bool LearnedMechanic(MechanicsConcept mechanic) => Data.learnedMechanics.Contains(mechanic);
        public static void SetMechanicLearned(MechanicsConcept mechanic) => Data.learnedMechanics.Add(mechanic);
        public static void SetAbilityLearned(Ability ability) => Data.learnedAbilities.Add(ability);
    }

    public class RunState
    {
        public int regionTier;
        public static RunState Run => SaveFile.IsAscension ? AscensionSaveData.Data.currentRun : SaveManager.SaveFile.currentRun;

        public static RegionData CurrentMapRegion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => RegionProgression.Instance.regions[Run.regionTier];
        }
    }

    public class RegionProgression : ScriptableObject
    {
        static RegionProgression instance;
        public static RegionProgression Instance => instance ??= new RegionProgression();
        public List<RegionData> regions = new[] { "Woodlands", "Wetlands", "Snowline", "Midnight" }.Select(x => new RegionData { name = x, predefinedScenery = new PredefinedScenery() }).ToList();
        public RegionData ascensionFinalRegion = new RegionData { name = "AscensionFinal", predefinedScenery = new PredefinedScenery() };
    }

    public class RegionData : ScriptableObject
    {
        public string ambientLoopId;
        public Color boardLightColor, cardsLightColor, mapEmissionColor;
        public List<Tribe> dominantTribes;
        public List<Opponent.Type> bosses;
        public object bossPrepCondition;
        public EncounterBlueprintData bossPrepEncounter;
        public List<ConsumableItemData> consumableItems;
        public bool dustParticlesDisabled, fogEnabled, silenceCabinAmbience;
        public List<GameObject> mapParticlesPrefabs, fillerScenery, scarceScenery;
        public List<EncounterBlueprintData> encounters;
        public PredefinedScenery predefinedScenery;
        public float fogAlpha;
        public ScriptableObject fogProfile;
        public List<CardInfo> likelyCards, terrainCards;
        public Texture mapAlbedo, mapEmission;
        public PredefinedNodes predefinedNodes;
    }

    public class ConsumableItemData : ScriptableObject { }

    public class PredefinedScenery : ScriptableObject
    {
        public List<GameObject> scenery = new List<GameObject>();
    }

    public class PredefinedNodes : ScriptableObject
    {
        public List<List<NodeData>> nodeRows;
    }

    public class NodeData
    {
        public Vector2 position;
    }

    public class CardMergeNodeData : NodeData { }
    public class GainConsumablesNodeData : NodeData { }
    public class TradePeltsNodeData : NodeData { }
    public class BuildTotemNodeData : NodeData { }

    public class CardBattleNodeData : NodeData
    {
        public int difficulty;
    }

    public class BossBattleNodeData : CardBattleNodeData
    {
        public Opponent.Type bossType;
        public string specialBattleId;
    }

    public class MapElement : ManagedBehaviour { }
    public class CabinMapElement : MapElement { }

    public class MapDataReader : ManagedBehaviour
    {
        public List<MapElement> scenery = new List<MapElement>();

        // Spawns the current region's predefined scenery.
        public virtual void SpawnMapObjects()
        {
            foreach (GameObject prefab in RunState.CurrentMapRegion.predefinedScenery.scenery)
            {
                scenery.Add(UnityEngine.Object.Instantiate(prefab).GetComponent<MapElement>());
            }
        }
    }

    public class EncounterBlueprintData : ScriptableObject
    {
        public class CardBlueprint { }
        public List<List<CardBlueprint>> turns;
        public List<Tribe> dominantTribes;
    }

    public class EncounterData
    {
        public class StartCondition { }
        public List<List<CardInfo>> opponentTurnPlan;
        public EncounterBlueprintData Blueprint;
        public Opponent.Type opponentType;
        public List<StartCondition> startConditions;
    }

    public class AscensionChallengeInfo : ScriptableObject
    {
        public AscensionChallenge challengeType;
        public string title, description;
        public int pointValue;
    }

    public class CardModificationInfo
    {
        public int attackAdjustment, healthAdjustment;
        public List<Ability> abilities = new List<Ability>();

        public CardModificationInfo(int attackAdjustment, int healthAdjustment)
        {
            this.attackAdjustment = attackAdjustment;
            this.healthAdjustment = healthAdjustment;
        }
    }

    public class CardInfo : ScriptableObject
    {
        public string displayedName, description;
        public int baseAttack, baseHealth;
        public Sprite portraitTex;
        public GameObject animatedPortrait;
        public List<Trait> traits = new List<Trait>();
        public List<Ability> abilities = new List<Ability>();
        public List<CardAppearanceBehaviour.Appearance> appearanceBehaviour = new List<CardAppearanceBehaviour.Appearance>();
        public List<CardModificationInfo> Mods = new List<CardModificationInfo>();

        public GameObject AnimatedPortrait => animatedPortrait;
        public int Attack => baseAttack + Mods.Sum(x => x.attackAdjustment);
        public int Health => baseHealth + Mods.Sum(x => x.healthAdjustment);
        public List<Ability> Abilities => abilities.Concat(Mods.SelectMany(x => x.abilities)).ToList();
        public bool HasTrait(Trait trait) => traits.Contains(trait);
        public bool HasAbility(Ability ability) => Abilities.Contains(ability);

        public CardInfo Clone()
        {
            CardInfo copy = (CardInfo)MemberwiseClone();
            copy.traits = new List<Trait>(traits);
            copy.abilities = new List<Ability>(abilities);
            copy.appearanceBehaviour = new List<CardAppearanceBehaviour.Appearance>(appearanceBehaviour);
            copy.Mods = new List<CardModificationInfo>(Mods);
            return copy;
        }
    }

    public static class CardLoader
    {
        public static List<CardInfo> allData = new List<CardInfo>();
        public static CardInfo GetCardByName(string name) => allData.Find(x => x.name == name).Clone();
    }

    public class CardRenderInfo
    {
        public GameObject prefabPortrait;
        public bool forceEmissivePortrait;
        public Vector3 defaultAbilitiesOffset;
    }

    public class RenderStatsLayer : ManagedBehaviour
    {
        public Color emissionColor;
        public void SetEmissionColor(Color color) => emissionColor = color;
    }

    public class RenderLiveStatsLayer : RenderStatsLayer { }

    public class CardRenderCamera : Singleton<CardRenderCamera>
    {
        // The camera that draws a live stats layer's portrait, holding that portrait.
        public Camera GetLiveRenderCamera(RenderStatsLayer statsLayer)
        {
            Transform cam = statsLayer.transform.Find("LiveRenderCamera") ?? new GameObject("LiveRenderCamera") { transform = { parent = statsLayer.transform } }.transform;
            return cam.GetComponent<Camera>() ?? cam.gameObject.AddComponent<Camera>();
        }
    }

    public class Card : ManagedBehaviour
    {
        public CardInfo Info { get; private set; }
        public CardRenderInfo RenderInfo { get; } = new CardRenderInfo();
        public RenderStatsLayer StatsLayer { get; private set; }
        public CardAnimationController Anim { get; private set; }

        // Adds the behaviours of the card's sigils and appearances, makes its stats layer (through
        // a GiantAnimatedPortrait where it has one) and applies the appearances.
        public void SetInfo(CardInfo info)
        {
            Info = info;
            GetComponentsInChildren<AbilityBehaviour>().Concat<Component>(GetComponentsInChildren<CardAppearanceBehaviour>()).ToList().ForEach(Destroy);
            foreach (Ability ability in info.Abilities.Where(CustomType.abilityBehaviours.ContainsKey))
            {
                gameObject.AddComponent(CustomType.abilityBehaviours[ability]);
            }
            List<CardAppearanceBehaviour> appearances = info.appearanceBehaviour.Select(x => (CardAppearanceBehaviour)gameObject.AddComponent(CustomType.appearanceBehaviours[x])).ToList();
            if (StatsLayer == null)
            {
                GameObject statsLayerObj = new GameObject("StatsLayer") { transform = { parent = transform } };
                StatsLayer = appearances.OfType<GiantAnimatedPortrait>().FirstOrDefault()?.AddStatsLayerComponent(statsLayerObj) ?? statsLayerObj.AddComponent<RenderStatsLayer>();
            }
            if (Anim == null)
            {
                Anim = (CardAnimationController)gameObject.AddComponent(info.HasTrait(Trait.Giant) ? typeof(GiantCardAnimationController) : typeof(CardAnimationController));
            }
            appearances.ForEach(x => x.ApplyAppearance());
        }

        // Puts a copy of the render info's portrait under the card's live render camera.
        public void RenderCard()
        {
            Camera cam = Singleton<CardRenderCamera>.Instance.GetLiveRenderCamera(StatsLayer);
            cam.transform.children.ToList().ForEach(x => Destroy(x.gameObject));
            if (RenderInfo.prefabPortrait != null)
            {
                Instantiate(RenderInfo.prefabPortrait, cam.transform);
            }
        }
    }

    public class PlayableCard : Card
    {
        public CardSlot slot;
        public bool OpponentCard;
        public bool Dead;
        public int damageTaken;

        public CardSlot Slot
        {
            get => slot;
            set => slot = value;
        }

        public int Attack => Info.Attack;
        public int Health => Info.Health - damageTaken;
        public bool HasAbility(Ability ability) => Info.HasAbility(ability);
        public bool HasTrait(Trait trait) => Info.HasTrait(trait);
        public bool HasTriStrike() => HasAbility(Ability.TriStrike);

        /// <summary>
        /// Always the one slot across, whatever SplitStrike or TriStrike sigils the card has; the
        /// game's version changes or adds target slots for those sigils.
        /// </summary>
        public virtual List<CardSlot> GetOpposingSlots() => new List<CardSlot> { slot.opposingSlot };

        public IEnumerator TakeDamage(int damage, PlayableCard attacker)
        {
            // Damage goes straight onto damageTaken, and death comes at zero health or below; the
            // game's TakeDamage also checks a death shield, plays the hit and runs damage
            // triggers.
            damageTaken += damage;
            if (Health <= 0)
            {
                yield return Die(false, attacker);
            }
        }

        public IEnumerator Die(bool wasSacrifice, PlayableCard killer = null, bool playSound = true)
        {
            // The Dead flag makes a second call do nothing. Unlike the game's Die, no death
            // animation plays and no death triggers run, so OnPreDeathAnimation and OnOtherCardDie
            // are left to the caller.
            if (!Dead)
            {
                Dead = true;
                UnassignFromSlot();
                Destroy(gameObject);
            }
            yield break;
        }

        public IEnumerator TransformIntoCard(CardInfo evolvedInfo, Action onTransformedCallback = null, Action preTransformCallback = null)
        {
            preTransformCallback?.Invoke();
            SetInfo(evolvedInfo);
            onTransformedCallback?.Invoke();
            yield break;
        }

        public void UnassignFromSlot()
        {
            if (slot != null && slot.Card == this)
            {
                slot.Card = null;
            }
        }

        public void ExitBoard(float tweenLength, Vector3 destinationOffset)
        {
            UnassignFromSlot();
            slot = null;
            Destroy(gameObject);
        }
    }

    public class CardAnimationController : ManagedBehaviour
    {
        public bool DoingAttackAnimation { get; set; }
        public int impactKeyframes, playerImpactKeyframes, hitAnimations;
        public PlayableCard PlayableCard => GetComponent<PlayableCard>();
        public Card Card => GetComponent<Card>();

        // With no animation, the keyframes come at once.
        public virtual void PlayAttackAnimation(bool attackPlayer, CardSlot targetSlot)
        {
            DoingAttackAnimation = true;
            if (attackPlayer)
            {
                OnImpactAttackPlayerKeyframe();
            }
            else
            {
                OnImpactKeyframe();
            }
            DoingAttackAnimation = false;
        }

        public void OnImpactKeyframe() => impactKeyframes++;
        public void OnImpactAttackPlayerKeyframe() => playerImpactKeyframes++;
        public void PlayHitAnimation() => hitAnimations++;
    }

    public class GiantCardAnimationController : CardAnimationController
    {
        public override void PlayAttackAnimation(bool attackPlayer, CardSlot targetSlot) => base.PlayAttackAnimation(attackPlayer, targetSlot);
    }

    public class CardSlot : ManagedBehaviour
    {
        public PlayableCard Card;
        public CardSlot opposingSlot;
        public int Index;
        public bool IsPlayerSlot;
    }

    public class BoardManager : Singleton<BoardManager>
    {
        List<CardSlot> playerSlots = new List<CardSlot>(), opponentSlots = new List<CardSlot>();

        void Awake()
        {
            for (int i = 0; i < 4; i++)
            {
                playerSlots.Add(NewSlot(i, true));
                opponentSlots.Add(NewSlot(i, false));
                playerSlots[i].opposingSlot = opponentSlots[i];
                opponentSlots[i].opposingSlot = playerSlots[i];
            }
        }

        CardSlot NewSlot(int index, bool isPlayerSlot)
        {
            CardSlot slot = new GameObject("CardSlot").AddComponent<CardSlot>();
            slot.Index = index;
            slot.IsPlayerSlot = isPlayerSlot;
            slot.transform.position = new Vector3(index * 1.6f, 0f, isPlayerSlot ? -1.5f : 1.5f);
            return slot;
        }

        public List<CardSlot> PlayerSlotsCopy => new List<CardSlot>(playerSlots);
        public List<CardSlot> OpponentSlotsCopy => new List<CardSlot>(opponentSlots);
        public List<PlayableCard> CardsOnBoard => playerSlots.Concat(opponentSlots).Where(x => x.Card != null).Select(x => x.Card).ToList();
        public List<CardSlot> GetSlots(bool getPlayerSlots) => getPlayerSlots ? PlayerSlotsCopy : OpponentSlotsCopy;

        public List<CardSlot> GetAdjacentSlots(CardSlot slot)
        {
            List<CardSlot> row = GetSlots(slot.IsPlayerSlot);
            return row.Where(x => Math.Abs(x.Index - slot.Index) == 1).ToList();
        }

        public IEnumerator CreateCardInSlot(CardInfo info, CardSlot slot, float transitionLength = 0.1f, bool resolveTriggers = true)
        {
            PlayableCard card = new GameObject(info.name).AddComponent<PlayableCard>();
            card.OpponentCard = !slot.IsPlayerSlot;
            card.SetInfo(info);
            card.RenderInfo.prefabPortrait = info.AnimatedPortrait;
            card.RenderCard();
            yield return AssignCardToSlot(card, slot, transitionLength, null, resolveTriggers);
        }

        public IEnumerator AssignCardToSlot(PlayableCard card, CardSlot slot, float transitionDuration = 0.1f, Action tweenCompleteCallback = null, bool resolveTriggers = true)
        {
            card.UnassignFromSlot();
            slot.Card = card;
            card.Slot = slot;
            card.transform.position = slot.transform.position;
            tweenCompleteCallback?.Invoke();
            yield break;
        }
    }

    public class TurnManager : Singleton<TurnManager>
    {
        public Opponent Opponent { get; set; }
        public int TurnNumber { get; set; }
    }

    public class LifeManager : Singleton<LifeManager>
    {
        public int PlayerDamage, OpponentDamage, Weights;
        public int Balance => OpponentDamage - PlayerDamage;

        public virtual IEnumerator ShowDamageSequence(int damage, int numWeights, bool toPlayer, float waitAfter = 0.125f, GameObject alternateWeightPrefab = null, float spawnDelay = 0f, bool changeView = true)
        {
            // The scale is only counters: damage goes to PlayerDamage or OpponentDamage and
            // numWeights to Weights, with no weights spawned and no view change, unlike the game's
            // sequence.
            if (toPlayer)
            {
                PlayerDamage += damage;
            }
            else
            {
                OpponentDamage += damage;
            }
            Weights += numWeights;
            yield break;
        }
    }

    public class CardDrawPiles : Singleton<CardDrawPiles>
    {
        public int turnsSinceExhausted;

        public virtual IEnumerator ExhaustedSequence()
        {
            if (turnsSinceExhausted == 0)
            {
                yield return PlayExhaustedDialogue();
            }
            yield return Singleton<LifeManager>.Instance.ShowDamageSequence(1, 1, true);
            turnsSinceExhausted++;
        }

        public IEnumerator PlayExhaustedDialogue() => TextDisplayer.Instance.PlayDialogueEvent("DeckExhausted", TextDisplayer.MessageAdvanceMode.Input);
    }

    public class ViewController
    {
        public ViewLockState LockState;
    }

    public class ViewManager : Singleton<ViewManager>
    {
        public ViewController Controller { get; } = new ViewController();
        public View CurrentView;

        public void SwitchToView(View view, bool immediate = false, bool lockAfter = false)
        {
            CurrentView = view;
            if (lockAfter)
            {
                Controller.LockState = ViewLockState.Locked;
            }
        }
    }

    public class TextDisplayer : Singleton<TextDisplayer>
    {
        public enum LetterAnimation { None, Jitter }
        public enum MessageAdvanceMode { Input, Auto }
        public enum EventIntersectMode { Wait, AllowInteraction }

        // Every line and dialogue event shown, in order.
        public List<string> lines = new List<string>();

        public IEnumerator ShowUntilInput(string message, float effectFOVOffset = -2.5f, float effectEyelidIntensity = 0.5f, Emotion emotion = Emotion.Neutral, LetterAnimation letterAnimation = LetterAnimation.Jitter, DialogueEvent.Speaker speaker = DialogueEvent.Speaker.Single, string[] formatStrings = null, bool obeyTimescale = true)
        {
            lines.Add(message);
            yield break;
        }

        public IEnumerator PlayDialogueEvent(string eventId, MessageAdvanceMode advanceMode, EventIntersectMode intersectMode = EventIntersectMode.Wait, string[] variableStrings = null, Action newLineCallback = null)
        {
            lines.Add(eventId);
            yield break;
        }
    }

    public class AudioController : Singleton<AudioController>
    {
        public List<AudioClip> SFX = new List<AudioClip> { new AudioClip { name = "camera_flash_shorter" }, new AudioClip { name = "map_slam" } };
        public List<AudioClip> Loops = new List<AudioClip> { new AudioClip { name = "cabin_ambience" } };
        public List<AudioSource> loopSources = new List<AudioSource>();

        void Awake()
        {
            for (int i = 0; i < 5; i++)
            {
                loopSources.Add(gameObject.AddComponent<AudioSource>());
            }
        }

        public virtual AudioClip GetAudioClip(string soundId) => SFX.Find(x => x.name == soundId);
        public virtual AudioClip GetLoopClip(string loopId) => Loops.Find(x => x.name == loopId);

        /// <summary>
        /// Looks the clip up by name and discards it, so nothing is heard, where the game's
        /// controller plays the clip it finds; an unknown id just gives null here.
        /// </summary>
        public void PlaySound2D(string soundId, MixerGroup mixerGroup = MixerGroup.None, float volume = 1f, float skipToTime = 0f, object pitch = null, object repetition = null, object randomization = null, object distortion = null, bool looping = false) => GetAudioClip(soundId);

        public void PlaySound3D(string soundId, MixerGroup mixerGroup, Vector3 position, float volume = 1f, float skipToTime = 0f, object pitch = null, object repetition = null, object randomization = null, object distortion = null, bool looping = false) => GetAudioClip(soundId);

        public void SetLoopAndPlay(string loopName, int loopIndex = 0, bool restartLoop = true, bool fadeIn = true)
        {
            // Volume jumps to 1 at once whatever fadeIn is, where the game fades the loop in; an
            // unknown loop name leaves a null clip playing.
            loopSources[loopIndex].clip = GetLoopClip(loopName);
            loopSources[loopIndex].volume = 1f;
            loopSources[loopIndex].isPlaying = true;
        }

        public void SetLoopVolume(float volume, float duration, int loopIndex = 0, bool stopLoopIfZero = true)
        {
            // Volume is set at once, not faded over duration. The loop stops when the new volume
            // is 0 and stopLoopIfZero is true, and a stopped loop stays stopped even at a higher
            // volume, since &= can only clear isPlaying.
            loopSources[loopIndex].volume = volume;
            loopSources[loopIndex].isPlaying &= volume > 0f || !stopLoopIfZero;
        }

        public void SetLoopVolumeImmediate(float volume, int loopIndex = 0) => loopSources[loopIndex].volume = volume;

        public void FadeOutLoop(float fadeDuration, params int[] loopIndices)
        {
            foreach (int i in loopIndices.Length > 0 ? loopIndices : Enumerable.Range(0, loopSources.Count))
            {
                SetLoopVolume(0f, fadeDuration, i);
            }
        }

        public void StopAllLoops() => loopSources.ForEach(x => x.isPlaying = false);
    }

    public class TableVisualEffectsManager : Singleton<TableVisualEffectsManager>
    {
        public List<Color> tableColors;

        public void ThumpTable(float intensity) { }

        public void ChangeTableColors(Color mainLightColor, Color cardLightColor, Color interactablesColor, Color slotDefaultColor, Color slotInteractableColor, Color slotHighlightedColor, Color queueSlotDefaultColor, Color queueSlotInteractableColor, Color queueSlotHighlightedColor)
        {
            tableColors = new List<Color> { mainLightColor, cardLightColor, interactablesColor, slotDefaultColor, slotInteractableColor, slotHighlightedColor, queueSlotDefaultColor, queueSlotInteractableColor, queueSlotHighlightedColor };
        }

        public void ResetTableColors() => tableColors = null;
    }

    public class LeshyArm : ManagedBehaviour
    {
        public void SetHidden(bool hidden) => gameObject.SetActive(!hidden);
    }

    public class LeshyAnimationController : Singleton<LeshyAnimationController>
    {
        public Renderer eyesRenderer;
        public LeshyArm LeftArm;

        void Awake()
        {
            eyesRenderer = new GameObject("Eyes").AddComponent<Renderer>();
            LeftArm = new GameObject("LeftArm").AddComponent<LeshyArm>();
        }

        public void SetEyesTexture(Texture texture) => eyesRenderer.material.mainTexture = texture;
        public void ResetEyesTexture() => eyesRenderer.material.mainTexture = null;
    }

    public class OpponentAnimationController : Singleton<OpponentAnimationController>
    {
        public void SetBodyRotation(Vector3 rotation, float duration) { }
        public void ResetBodyRotation(float duration) { }
    }

    public class InteractionCursor : Singleton<InteractionCursor>
    {
        public bool InteractionDisabled { get; set; }
        public void SetHidden(bool hidden) { }
    }

    public class ScreenColorEffect : ManagedBehaviour
    {
        public void SetColor(Color color) { }
        public void SetIntensity(float intensity, float speed) { }
    }

    public class ScreenEffects : ManagedBehaviour
    {
        public T GetEffect<T>() where T : Component => GetComponent<T>() ?? gameObject.AddComponent<T>();
    }

    public class UIManager : Singleton<UIManager>
    {
        public ScreenEffects Effects => GetComponent<ScreenEffects>() ?? gameObject.AddComponent<ScreenEffects>();
    }

    public class GameColors : Singleton<GameColors>
    {
        public Color nearWhite = new Color(0.9f, 0.9f, 0.9f);
    }

    public class AnimatingSprite : ManagedBehaviour
    {
        public List<Sprite> frames = new List<Sprite>();
        public List<Texture2D> textureFrames = new List<Texture2D>();
        public string textureField = "_MainTex";
        public bool animating;
        public void StartAnimating() => animating = true;
    }

    public class TriggerReceiver : ManagedBehaviour
    {
        public virtual bool RespondsToUpkeep(bool playerUpkeep) => false;
        public virtual IEnumerator OnUpkeep(bool playerUpkeep) { yield break; }
        public virtual bool RespondsToTurnEnd(bool playerTurnEnd) => false;
        public virtual IEnumerator OnTurnEnd(bool playerTurnEnd) { yield break; }
        public virtual bool RespondsToResolveOnBoard() => false;
        public virtual IEnumerator OnResolveOnBoard() { yield break; }
        public virtual bool RespondsToPreDeathAnimation(bool wasSacrifice) => false;
        public virtual IEnumerator OnPreDeathAnimation(bool wasSacrifice) { yield break; }
        public virtual bool RespondsToOtherCardDie(PlayableCard card, CardSlot deathSlot, bool fromCombat, PlayableCard killer) => false;
        public virtual IEnumerator OnOtherCardDie(PlayableCard card, CardSlot deathSlot, bool fromCombat, PlayableCard killer) { yield break; }
        public virtual bool RespondsToOtherCardAssignedToSlot(PlayableCard otherCard) => false;
        public virtual IEnumerator OnOtherCardAssignedToSlot(PlayableCard otherCard) { yield break; }
    }

    public abstract class AbilityBehaviour : TriggerReceiver
    {
        public abstract Ability Ability { get; }
        public PlayableCard Card => GetComponent<PlayableCard>();
        public int GetRandomSeed() => Singleton<TurnManager>.Instance.TurnNumber * 31 + Card.GetHashCode();
    }

    public abstract class ExplodeOnDeath : AbilityBehaviour
    {
        public GameObject bombPrefab;

        void Awake()
        {
            bombPrefab = new GameObject("DetonatorBomb");
        }

        public override bool RespondsToPreDeathAnimation(bool wasSacrifice) => true;
    }

    public abstract class CardAppearanceBehaviour : ManagedBehaviour
    {
        public enum Appearance { None, RareCardBackground }
        public Card Card => GetComponent<Card>();
        public abstract void ApplyAppearance();
    }

    public class GiantAnimatedPortrait : CardAppearanceBehaviour
    {
        public override void ApplyAppearance() { }
        public virtual RenderLiveStatsLayer AddStatsLayerComponent(GameObject statsLayerObj) => statsLayerObj.AddComponent<RenderLiveStatsLayer>();
    }

    public class SpecialBattleSequencer : TriggerReceiver
    {
        public virtual IEnumerator OpponentUpkeep() { yield break; }
        public virtual IEnumerator PlayerUpkeep() { yield break; }
        public virtual EncounterData BuildCustomEncounter(CardBattleNodeData nodeData) => null;
    }

    public abstract class Part1BossBattleSequencer : SpecialBattleSequencer
    {
        public abstract Opponent.Type BossType { get; }
        public virtual StoryEvent DefeatedStoryEvent => StoryEvent.None;
    }

    public class BossSkull : ManagedBehaviour
    {
        public bool inHand;
        public List<int> blownOutCandles = new List<int>();
        public void EnterHand() => inHand = true;
        public void BlowOutCandle(int index, Action callback) => blownOutCandles.Add(index);
    }

    public class CompositeTotemPiece : ManagedBehaviour
    {
        public bool emitting = true;
    }

    public class Totem : ManagedBehaviour
    {
        public void SetColor(Color color) { }
        public void ShowHighlighted(bool highlighted, bool immediate) { }
    }

    public class Opponent : ManagedBehaviour
    {
        public enum Type { Default, LeshyBoss }
        int? numLives;
        public Totem totem;

        public int NumLives
        {
            get => numLives ??= StartingLives;
            set => numLives = value;
        }

        public virtual int StartingLives => 1;
        public virtual string DefeatedPlayerDialogue => "";
        public virtual bool GiveCurrencyOnDefeat => true;
        public virtual Color InteractablesGlowColor => Color.white;
        public virtual IEnumerator IntroSequence(EncounterData encounter) { yield break; }
        public virtual IEnumerator LifeLostSequence() { yield break; }
        public virtual IEnumerator StartNewPhaseSequence() { yield break; }
        public IEnumerator ClearQueue() { yield break; }

        public IEnumerator ClearBoard()
        {
            Singleton<BoardManager>.Instance.OpponentSlotsCopy.Where(x => x.Card != null).ToList().ForEach(x => x.Card.ExitBoard(0.3f, Vector3.zero));
            yield break;
        }
    }

    public class Part1BossOpponent : Opponent
    {
        public BossSkull bossSkull;

        void Awake()
        {
            bossSkull = new GameObject("BossSkull").AddComponent<BossSkull>();
        }

        public override IEnumerator IntroSequence(EncounterData encounter)
        {
            SetSceneEffectsShown(true);
            yield break;
        }

        public virtual void SetSceneEffectsShown(bool shown) { }

        public void EndAscensionRun() => AscensionSaveData.Data.currentRun = null;
    }
}
