/*
 * Sets up a custom final boss and applies Harmony patches that extend vanilla systems for that
 * fight. Awake loads portrait prefabs and audio clips from an embedded asset bundle, registers a
 * challenge, a special battle sequencer and a boss opponent, builds a replacement map region, and
 * calls PatchAll only at the end, so every patch runs after the static fields it reads have been
 * filled. The two audio prefixes append the bundle clips to AudioController's lists when a clip is
 * looked up. Other patches retarget attacks for one ability, replace one giant card's attack with
 * a laser drawn by a coroutine, and cap damage against BeastBossOpponent through a prefix and
 * postfix that share DidReduceDamage. Region and map postfixes swap in finalRegion on the last
 * tier and restyle its cabin.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using DiskCardGame;
using InscryptionAPI.Ascension;
using InscryptionAPI.Helpers;
using InscryptionAPI.Encounters;
using System.Collections;
using System.Linq;
using InscryptionAPI.Guid;

namespace BeastFight
{
    [HarmonyPatch]
    [BepInPlugin(Plugin.GUID, Plugin.NAME, Plugin.VERSION)]

    public partial class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used as the plugin id, the Harmony id, the key for GuidManager enum values and the
        /// manager registrations, and the prefix of finalRegion's name.
        /// </summary>
        public const string GUID = "norrivia.inscryption.beastfight";
        public const string NAME = "Beast Fight";
        public const string VERSION = "1.0.0";

        /// <summary>
        /// Trait values come from GuidManager, keyed by this plugin's GUID and a name, instead of a
        /// fixed enum member.
        /// </summary>
        public static Trait dogmaTrait = GuidManager.GetEnumValue<Trait>(Plugin.GUID, "dogma");

        public static Trait harbingerTrait = GuidManager.GetEnumValue<Trait>(Plugin.GUID, "ultraHarbinger");

        public static Trait dogmaDeathTrait = GuidManager.GetEnumValue<Trait>(Plugin.GUID, "dogmaDeath");

        public static GameObject beastAnimatedPortrait;

        /// <summary>
        /// Replaced wholesale in Awake; AddAudios copies these clips into AudioController.SFX, and
        /// addedLoops go to AudioController.Loops through AddLoops.
        /// </summary>
        public static List<AudioClip> addedSfx = new();
        public static List<AudioClip> addedLoops = new();
        /// <summary>
        /// Cards with this ability get fixed target slots from AddHellStrike.
        /// </summary>
        public static Ability hellStrikeAbility;
        public static Ability placeStalactitesAbility;

        public static Ability bomberAbility;
        /// <summary>
        /// Filled in Awake from the OpponentManager and SpecialSequenceManager registrations;
        /// finalRegion's boss node uses both.
        /// </summary>
        public static Opponent.Type beastBoss;
        public static string beastSequencer;

        private static System.Reflection.Assembly _assembly;
        public static System.Reflection.Assembly CurrentAssembly
        {
            // Looked up once on first access and cached in _assembly.
            get => _assembly ??= System.Reflection.Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Resolves the path against CurrentAssembly's embedded resources; point filtering samples
        /// the nearest texel, so pixels stay unblurred when scaled.
        /// </summary>
        public static Texture2D LoadTexture(string path)
        {
            return TextureHelper.GetImageAsTexture(path, CurrentAssembly, FilterMode.Point);
        }

        public static GameObject dogmaTVPortrait;
        public static GameObject dogmaP1Portrait;
        public static GameObject dogmaP2Portrait;
        public static GameObject starvationPortrait;
        public static GameObject fatPortrait;

        public static GameObject etgHardmodePortrait;

        public static GameObject deathPortrait;
        public static GameObject fat;
        public static GameObject bgFat;

        /// <summary>
        /// Built in Awake, returned by ReplaceRegion, and matched by name in ChangeHouse.
        /// </summary>
        public static RegionData finalRegion;

        /// <summary>
        /// Challenge type returned by the ChallengeManager registration; ReplaceRegion checks
        /// whether it is active.
        /// </summary>
        public static AscensionChallenge beastChallenge;

        /// <summary>
        /// Order matters: assets are loaded, then the challenge, sequencer and opponent ids are
        /// registered, then the region that refers to those ids is built, and Harmony patching
        /// comes last.
        /// </summary>
        public void Awake()
        {
            // The stream is disposed when this block ends, but the assets already loaded from the
            // bundle stay referenced by the static fields.
            using (Stream stream = CurrentAssembly.GetManifestResourceStream("BeastFight.Bundle.beastbundle"))
            {
                // The four Static_Card textures from the game's ResourceBank become sprites
                // pivoted at their centre. Each portrait below gets its own copy of this list, so
                // the sprites are shared but the lists are not.
                List<Sprite> staticFrames = new List<Sprite>();
                for (int i = 1; i <= 4; i++)
                {
                    Texture2D texture = ResourceBank.Get<Texture2D>("Art/Cards/Special/Static_Card_" + i);
                    staticFrames.Add(Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
                }
                var assetBundle = AssetBundle.LoadFromStream(stream);
                dogmaTVPortrait = assetBundle.LoadAsset<GameObject>("DogmaTVPortrait");
                // All portrait prefabs except the animated one share this scale.
                dogmaTVPortrait.transform.localScale = new Vector3(0.7935f, 0.5253f, 1f);
                // Only the TV variant lifts its Sprite child, by 0.14905; the two other Dogma
                // portraits keep it at y 0.
                dogmaTVPortrait.transform.Find("Sprite").localPosition = new Vector3(0.0023f, 0.14905f, 0f);
                // Every descendant, including inactive ones, goes on CardOffscreen first. The next
                // line then moves the emissionmask subtree to CardOffscreenEmission, so the two
                // calls must stay in this order or the emission layer would be overwritten.
                dogmaTVPortrait.GetComponentsInChildren<Transform>(true).ToList().ForEach(x => { x.gameObject.layer = LayerMask.NameToLayer("CardOffscreen"); });
                dogmaTVPortrait.transform.Find("Sprite").Find("emissionmask").GetComponentsInChildren<Transform>(true).ToList().ForEach(x => { x.gameObject.layer = LayerMask.NameToLayer("CardOffscreenEmission"); });
                // Animates the static child of the emission mask with the Static_Card frames.
                dogmaTVPortrait.transform.Find("Sprite").Find("emissionmask").Find("static").gameObject.AddComponent<AnimatingSprite>().frames = new List<Sprite>(staticFrames);

                dogmaP1Portrait = assetBundle.LoadAsset<GameObject>("DogmaPortrait");
                dogmaP1Portrait.transform.localScale = new Vector3(0.7935f, 0.5253f, 1f);
                dogmaP1Portrait.transform.Find("Sprite").localPosition = new Vector3(0.0023f, 0f, 0f);
                dogmaP1Portrait.GetComponentsInChildren<Transform>(true).ToList().ForEach(x => { x.gameObject.layer = LayerMask.NameToLayer("CardOffscreen"); });
                dogmaP1Portrait.transform.Find("Sprite").Find("emissionmask").GetComponentsInChildren<Transform>(true).ToList().ForEach(x => { x.gameObject.layer = LayerMask.NameToLayer("CardOffscreenEmission"); });
                dogmaP1Portrait.transform.Find("Sprite").Find("emissionmask").Find("static").gameObject.AddComponent<AnimatingSprite>().frames = new List<Sprite>(staticFrames);

                dogmaP2Portrait = assetBundle.LoadAsset<GameObject>("DogmaAngelPortrait");
                dogmaP2Portrait.transform.localScale = new Vector3(0.7935f, 0.5253f, 1f);
                dogmaP2Portrait.transform.Find("Sprite").localPosition = new Vector3(0.0023f, 0f, 0f);
                dogmaP2Portrait.GetComponentsInChildren<Transform>(true).ToList().ForEach(x => { x.gameObject.layer = LayerMask.NameToLayer("CardOffscreen"); });
                dogmaP2Portrait.transform.Find("Sprite").Find("emissionmask").GetComponentsInChildren<Transform>(true).ToList().ForEach(x => { x.gameObject.layer = LayerMask.NameToLayer("CardOffscreenEmission"); });
                dogmaP2Portrait.transform.Find("Sprite").Find("emissionmask").Find("static").gameObject.AddComponent<AnimatingSprite>().frames = new List<Sprite>(staticFrames);

                // For these four portraits only the root and its Emission child get layers; their
                // other descendants keep the layers set in the bundle.
                starvationPortrait = assetBundle.LoadAsset<GameObject>("FaminePortrait");
                starvationPortrait.transform.localScale = new Vector3(0.7935f, 0.5253f, 1f);
                starvationPortrait.layer = LayerMask.NameToLayer("CardOffscreen");
                starvationPortrait.transform.Find("Emission").gameObject.layer = LayerMask.NameToLayer("CardOffscreenEmission");

                fatPortrait = assetBundle.LoadAsset<GameObject>("FatPortrait");
                fatPortrait.transform.localScale = new Vector3(0.7935f, 0.5253f, 1f);
                fatPortrait.layer = LayerMask.NameToLayer("CardOffscreen");
                fatPortrait.transform.Find("Emission").gameObject.layer = LayerMask.NameToLayer("CardOffscreenEmission");

                etgHardmodePortrait = assetBundle.LoadAsset<GameObject>("EnterTheGungeonHardmodePortrait");
                etgHardmodePortrait.transform.localScale = new Vector3(0.7935f, 0.5253f, 1f);
                etgHardmodePortrait.layer = LayerMask.NameToLayer("CardOffscreen");
                etgHardmodePortrait.transform.Find("Emission").gameObject.layer = LayerMask.NameToLayer("CardOffscreenEmission");

                deathPortrait = assetBundle.LoadAsset<GameObject>("DeathPortrait");
                deathPortrait.transform.localScale = new Vector3(0.7935f, 0.5253f, 1f);
                deathPortrait.layer = LayerMask.NameToLayer("CardOffscreen");
                deathPortrait.transform.Find("Emission").gameObject.layer = LayerMask.NameToLayer("CardOffscreenEmission");

                // Playback looks these clips up by asset name; AddBeastAnimation plays
                // blood_laser_strong_1 this way.
                addedSfx = new()
                {
                    assetBundle.LoadAsset<AudioClip>("brimstone_lazer_big"),
                    assetBundle.LoadAsset<AudioClip>("dogma_angel_transform_end"),
                    assetBundle.LoadAsset<AudioClip>("dogma_tv_break_plus_9"),
                    assetBundle.LoadAsset<AudioClip>("preacher"),
                    assetBundle.LoadAsset<AudioClip>("blood_laser_strong_1")
                };

                addedLoops = new()
                {
                    assetBundle.LoadAsset<AudioClip>("echoes_of_mom_twisted_v2"),
                    assetBundle.LoadAsset<AudioClip>("static_boss_light_v2"),
                    assetBundle.LoadAsset<AudioClip>("static_boss_v2_with_preachers_v3"),
                    assetBundle.LoadAsset<AudioClip>("the_end_beast"),
                    assetBundle.LoadAsset<AudioClip>("the_end_death"),
                    assetBundle.LoadAsset<AudioClip>("the_end_famine"),
                    assetBundle.LoadAsset<AudioClip>("the_end_pestilence"),
                    assetBundle.LoadAsset<AudioClip>("the_end_war")
                };

                // The BeastAnimatedPortrait component added here is what AddBeastAnimation later
                // finds under the live render camera. The z scale is 0 and the Anim child sits
                // 0.16 up.
                fat = assetBundle.LoadAsset<GameObject>("BeastAnimatedPortrait");
                fat.transform.localScale = new Vector3(0.4f, 0.25f, 0f);
                fat.transform.Find("Anim").localPosition = new Vector3(0f, 0.16f, 0f);
                fat.AddComponent<BeastAnimatedPortrait>();
                fat.GetComponentsInChildren<Transform>(true).ToList().ForEach(x => { x.gameObject.layer = LayerMask.NameToLayer("CardOffscreen"); });

                bgFat = assetBundle.LoadAsset<GameObject>("BackgroundBeast");
            }
            // The challenge carries the ModdedFinalBoss flag. Its incompatibility getter returns
            // every challenge that has that flag, plus the vanilla FinalBoss, and the null checks
            // skip entries with no flags.
            Plugin.beastChallenge = ChallengeManager.AddSpecific(Plugin.GUID, "Repentance", "Leshy is replaced as the final boss of the run. Blasphemy!", 20, Plugin.LoadTexture("BeastSkull.png"), Plugin.LoadTexture("BeastSkull_Eyes.png"), 12, 1)
                .SetFlags("ModdedFinalBoss").SetIncompatibleChallengeGetter((x) => x.Where(x2 => x2 != null && x2.Flags != null && x2.Flags.Exists(x3 => x3 != null && (string)x3 == "ModdedFinalBoss")).Select(a => a.Challenge.challengeType).Concat(new AscensionChallenge[] { AscensionChallenge.FinalBoss })).Challenge.challengeType;

            // The sequencer id is passed to the opponent registration and is also the boss node's
            // specialBattleId, so both refer to one sequence.
            Plugin.beastSequencer = SpecialSequenceManager.Add(Plugin.GUID, "BeastBattleSequencer", typeof(BeastBattleSequencer)).Id;
            Plugin.beastBoss = OpponentManager.Add(Plugin.GUID, "BeastBossOpponent", Plugin.beastSequencer, typeof(BeastBossOpponent), new() { LoadTexture("beastnode1.png"), LoadTexture("beastnode2.png"), LoadTexture("beastnode3.png"), LoadTexture("beastnode4.png") }).Id;
            // Fog, particles and map textures are borrowed from the first region, and predefined
            // scenery comes from the vanilla ascension final region.
            var firstRegion = RegionProgression.Instance.regions[0];
            var vanillaFinalRegion = RegionProgression.Instance.ascensionFinalRegion;
            finalRegion = new RegionData
            {
                ambientLoopId = "",
                boardLightColor = new Color(0f, 0.11f, 0.43f, 1f),
                cardsLightColor = new Color(0f, 0.33f, 0.97f, 1f)
            };
            // Collections that are not borrowed are set to new empty lists instead of being left
            // null.
            finalRegion.dominantTribes = new() { Tribe.Bird, Tribe.Canine, Tribe.Hooved, Tribe.Reptile, Tribe.Insect };
            finalRegion.bosses = new() { beastBoss };
            // With no prep condition or prep encounter, nothing is run before the boss.
            finalRegion.bossPrepCondition = null;
            finalRegion.bossPrepEncounter = null;
            finalRegion.consumableItems = new();
            finalRegion.dustParticlesDisabled = firstRegion.dustParticlesDisabled;
            finalRegion.mapParticlesPrefabs = firstRegion.mapParticlesPrefabs;
            finalRegion.encounters = new();
            finalRegion.fillerScenery = new();
            finalRegion.scarceScenery = new();
            finalRegion.predefinedScenery = vanillaFinalRegion.predefinedScenery;
            finalRegion.fogAlpha = firstRegion.fogAlpha;
            finalRegion.fogEnabled = firstRegion.fogEnabled;
            finalRegion.fogProfile = firstRegion.fogProfile;
            finalRegion.likelyCards = new();
            finalRegion.mapAlbedo = firstRegion.mapAlbedo;
            finalRegion.mapEmission = firstRegion.mapEmission;
            finalRegion.mapEmissionColor = firstRegion.mapEmissionColor;
            finalRegion.silenceCabinAmbience = false;
            finalRegion.terrainCards = new();
            // Three rows: a single start node, a row of four choices (merge, consumables, pelts,
            // totem), then the boss node. Positions are fractions of the map area, centred on x
            // 0.5.
            finalRegion.predefinedNodes = new()
            {
                nodeRows = new()
                {
                    new()
                    {
                        new NodeData()
                        {
                            position = new Vector2(0.5f, 0.42f)
                        }
                    },
                    new()
                    {
                        new CardMergeNodeData()
                        {
                            position = new Vector2(0.315f, 0.65f)
                        },
                        new GainConsumablesNodeData()
                        {
                            position = new Vector2(0.435f, 0.64f)
                        },
                        new TradePeltsNodeData()
                        {
                            position = new Vector2(0.565f, 0.66f)
                        },
                        new BuildTotemNodeData()
                        {
                            position = new Vector2(0.685f, 0.640f)
                        }
                    },
                    new()
                    {
                        new BossBattleNodeData()
                        {
                            // Ties the node to the opponent and sequencer registered above; those
                            // ids must exist before this object is built.
                            bossType = beastBoss,
                            specialBattleId = Plugin.beastSequencer,
                            difficulty = 20,
                            position = new Vector2(0.5f, 0.86f)
                        }
                    }
                },
                name = "PredefinedNodes_House"
            };
            // ChangeHouse recognises this region by this exact name.
            finalRegion.name = Plugin.GUID + "_House";
            AddCards();
            // PatchAll applies every HarmonyPatch class in this assembly, Plugin included. It runs
            // last, so the patches never see unset statics.
            var harmony = new Harmony(GUID);
            harmony.PatchAll();
        }

        /// <summary>
        /// Runs before every clip lookup. Only clips not already present are appended, so repeated
        /// lookups never duplicate entries; soundId is ignored.
        /// </summary>
        [HarmonyPatch(typeof(AudioController), nameof(AudioController.GetAudioClip)), HarmonyPrefix]
        public static void AddAudios(AudioController __instance, string soundId)
        {
            __instance.SFX.AddRange(addedSfx.Where(x => !__instance.SFX.Contains(x)));
        }

        /// <summary>
        /// Same as AddAudios, but for loop clips.
        /// </summary>
        [HarmonyPatch(typeof(AudioController), nameof(AudioController.GetLoopClip)), HarmonyPrefix]
        public static void AddLoops(AudioController __instance, string loopId)
        {
            __instance.Loops.AddRange(addedLoops.Where(x => !__instance.Loops.Contains(x)));
        }

        [HarmonyPatch(typeof(PlayableCard), nameof(PlayableCard.GetOpposingSlots)), HarmonyPrefix]
        public static bool AddHellStrike(PlayableCard __instance, ref List<CardSlot> __result)
        {
            if (__instance.HasAbility(Plugin.hellStrikeAbility))
            {
                __result = new List<CardSlot>();
                // An opponent card targets the player's slots and a player card targets the
                // opponent's.
                List<CardSlot> opposingSlots = __instance.OpponentCard ? Singleton<BoardManager>.Instance.PlayerSlotsCopy : Singleton<BoardManager>.Instance.OpponentSlotsCopy;
                __result.Add(opposingSlots[1]);
                __result.Add(opposingSlots[2]);
                if (__instance.HasAbility(Ability.SplitStrike))
                {
                    ProgressionData.SetAbilityLearned(Ability.SplitStrike);
                    // SplitStrike takes out the card's own opposing slot and adds the slots next
                    // to it. For slot 1 that is [1,2] → [2] → [2,0,2].
                    __result.Remove(__instance.Slot.opposingSlot);
                    __result.AddRange(Singleton<BoardManager>.Instance.GetAdjacentSlots(__instance.Slot.opposingSlot));
                }
                if (__instance.HasTriStrike())
                {
                    ProgressionData.SetAbilityLearned(Ability.TriStrike);
                    __result.AddRange(Singleton<BoardManager>.Instance.GetAdjacentSlots(__instance.Slot.opposingSlot));
                    if (!__result.Contains(__instance.Slot.opposingSlot))
                    {
                        __result.Add(__instance.Slot.opposingSlot);
                    }
                }
                if (__instance.HasAbility(Ability.DoubleStrike))
                {
                    ProgressionData.SetAbilityLearned(Ability.DoubleStrike);
                    __result.Add(__instance.slot.opposingSlot);
                }
                // Slots are ordered by ascending Index.
                __result.Sort((CardSlot a, CardSlot b) => a.Index - b.Index);
                return false;
            }
            else return true;
        }

        [HarmonyPatch(typeof(GiantCardAnimationController), nameof(GiantCardAnimationController.PlayAttackAnimation)), HarmonyPrefix]
        public static bool AddBeastAnimation(GiantCardAnimationController __instance, bool attackPlayer, CardSlot targetSlot)
        {
            if (__instance.PlayableCard.Info.name == "beast_!GIANTCARD_BEAST")
            {
                AudioController.Instance.PlaySound2D("blood_laser_strong_1", MixerGroup.TableObjectsSFX);
                Singleton<TableVisualEffectsManager>.Instance.ThumpTable(0.2f);
                var cam = Singleton<CardRenderCamera>.Instance.GetLiveRenderCamera(__instance.Card.StatsLayer);
                var portrait = cam?.GetComponentInChildren<BeastAnimatedPortrait>();
                var anim = portrait?.GetComponentInChildren<Animator>();
                var bodyObj = anim?.transform?.Find("Body")?.gameObject;
                var shootObj = anim?.transform?.Find("Shoot")?.gameObject;
                // Shows the Shoot child in place of Body until the line is destroyed.
                bodyObj?.SetActive(false);
                shootObj?.SetActive(true);

                LineRenderer line = new GameObject("Line").AddComponent<LineRenderer>();
                line.material = portrait?.GetComponentInChildren<SpriteRenderer>()?.material;
                line.startColor = Color.red;
                line.endColor = Color.red;
                line.startWidth = 0f;
                line.endWidth = 1.5f;
                // widthMultiplier starts at 0, so the beam is invisible until the coroutine scales
                // it in.
                line.widthCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.125f, 1.7f), new Keyframe(0.25f, 3f), new Keyframe(1f, 3f));
                line.widthMultiplier = 0f;
                // The beam starts 2.05 right, 1 forward and 0.05 up from the card. It ends 1 back
                // from the target slot when hitting the player, otherwise 0.05 below it.
                Vector3 pos = __instance.Card.transform.position + Vector3.up * 0.05f + Vector3.right * 2.05f + Vector3.forward;
                Vector3 target = targetSlot.transform.position + (attackPlayer ? Vector3.back : Vector3.zero) + (attackPlayer ? Vector3.zero : Vector3.down * 0.05f);
                line.SetPositions(new Vector3[] { pos, target });
                line.alignment = LineAlignment.TransformZ;
                CustomCoroutine.Instance.StartCoroutine(TweenLineWidth(line, attackPlayer, __instance, 0.2f));
                // Runs once the line object has been destroyed, which Unity reports as equal to
                // null, and restores the Body pose.
                CustomCoroutine.WaitOnConditionThenExecute(()=>line == null, () =>
                {
                    bodyObj?.SetActive(true);
                    shootObj?.SetActive(false);
                });

                return false;
            }
            else return true;
        }

        /// <summary>
        /// Grows widthMultiplier from 0 to 1 over time, fires the impact keyframe, shrinks it back
        /// to 0, destroys the line, then clears DoingAttackAnimation after 0.1 s. Example with time
        /// 0.2: after 0.1 s of frames the multiplier is Lerp(0,1,0.5)=0.5. If the line is destroyed
        /// at any point, the remaining visuals are skipped but the impact still fires once.
        /// </summary>
        public static IEnumerator TweenLineWidth(LineRenderer line, bool attackPlayer, CardAnimationController controller, float time = 0.25f)
        {
            // The early exits still call the impact keyframe so that the attack resolves without
            // the beam.
            if (line == null)
            {
                if (attackPlayer)
                {
                    controller.OnImpactAttackPlayerKeyframe();
                }
                else
                {
                    Singleton<TableVisualEffectsManager>.Instance.ThumpTable(0.2f);
                    controller.OnImpactKeyframe();
                }
                yield break;
            }
            float elapsed = 0f;
            line.widthMultiplier = 0f;
            while (elapsed < time)
            {
                if (line == null)
                {
                    if (attackPlayer)
                    {
                        controller.OnImpactAttackPlayerKeyframe();
                    }
                    else
                    {
                        Singleton<TableVisualEffectsManager>.Instance.ThumpTable(0.2f);
                        controller.OnImpactKeyframe();
                    }
                    yield break;
                }
                elapsed += Time.deltaTime;
                line.widthMultiplier = Mathf.Lerp(0f, 1f, elapsed / time);
                yield return new WaitForEndOfFrame();
            }
            // DoingAttackAnimation is set after the keyframe and stays true through the fade-out
            // and the final 0.1 s wait.
            if (attackPlayer)
            {
                controller.OnImpactAttackPlayerKeyframe();
                controller.DoingAttackAnimation = true;
            }
            else
            {
                controller.OnImpactKeyframe();
                controller.DoingAttackAnimation = true;
            }
            if (line == null)
            {
                yield return new WaitForSeconds(0.1f);
                controller.DoingAttackAnimation = false;
                yield break;
            }
            line.widthMultiplier = 1f;
            elapsed = 0f;
            while (elapsed < time)
            {
                if (line == null)
                {
                    controller.DoingAttackAnimation = false;
                    yield return new WaitForSeconds(0.1f);
                    yield break;
                }
                elapsed += Time.deltaTime;
                line.widthMultiplier = Mathf.Lerp(1f, 0f, elapsed / time);
                yield return new WaitForEndOfFrame();
            }
            if (line != null)
            {
                // Destroying the line also triggers the callback in AddBeastAnimation that swaps
                // Body back in.
                Destroy(line.gameObject);
            }
            yield return new WaitForSeconds(0.1f);
            controller.DoingAttackAnimation = false;
            yield break;
        }

        /// <summary>
        /// Reset and set by ReduceDamage for each ShowDamageSequence call, then read by
        /// PreventDirectDamage in the same call.
        /// </summary>
        public static bool DidReduceDamage = false;

        [HarmonyPatch(typeof(LifeManager), nameof(LifeManager.ShowDamageSequence)), HarmonyPrefix]
        public static void ReduceDamage(LifeManager __instance, ref int damage, ref int numWeights, bool toPlayer)
        {
            DidReduceDamage = false;
            if (!toPlayer && Singleton<TurnManager>.Instance?.Opponent is BeastBossOpponent boss && boss.DamageShouldBeReduced())
            {
                int originalDamage = damage;
                damage = Mathf.Max(Mathf.Min(damage, 4 - __instance.Balance), 0);
                numWeights = Mathf.Min(damage, numWeights);
                if (damage < originalDamage)
                {
                    DidReduceDamage = true;
                }
            }
        }


        [HarmonyPatch(typeof(CardDrawPiles), nameof(CardDrawPiles.ExhaustedSequence)), HarmonyPostfix]
        public static IEnumerator OverrideExhausted(IEnumerator res, CardDrawPiles __instance)
        {
            if (Singleton<TurnManager>.Instance.Opponent is BeastBossOpponent)
            {
                if (Singleton<TurnManager>.Instance.Opponent.NumLives <= 1 && !Singleton<BoardManager>.Instance.OpponentSlotsCopy.Exists(x => x?.Card?.Info != null && x.Card.Info.HasTrait(Trait.Giant)))
                {
                    yield break;
                }
                // The exhausted dialogue plays only on the first exhausted turn.
                if (__instance.turnsSinceExhausted == 0)
                {
                    yield return __instance.PlayExhaustedDialogue();
                }
                Singleton<ViewManager>.Instance.Controller.LockState = ViewLockState.Unlocked;
                Singleton<ViewManager>.Instance.SwitchToView(View.Default, false, false);
                yield return new WaitForSeconds(0.1f);
                // The first empty opponent slot is used. If every slot is full, a random occupied
                // slot's card is killed to make room.
                CardSlot famineSlot = Singleton<BoardManager>.Instance.OpponentSlotsCopy.Find((CardSlot x) => x.Card == null);
                bool didKillBeast = false;
                if (famineSlot == null)
                {
                    CardSlot randomSlot = Singleton<BoardManager>.Instance.OpponentSlotsCopy[UnityEngine.Random.Range(0, Singleton<BoardManager>.Instance.OpponentSlotsCopy.Count)];
                    if (randomSlot.Card != null && randomSlot.Card.HasTrait(Trait.Giant))
                    {
                        didKillBeast = true;
                    }
                    yield return randomSlot.Card.Die(false, null, true);
                    yield return new WaitForSeconds(0.25f);
                    famineSlot = randomSlot;
                }
                CardInfo cardInfo = CardLoader.GetCardByName("beast_Famine");
                // Attack and health bonuses both equal the number of earlier exhausted turns, so
                // the first Famine gets +0/+0.
                CardModificationInfo mod = new(__instance.turnsSinceExhausted, __instance.turnsSinceExhausted);
                if (__instance.turnsSinceExhausted >= 4)
                {
                    mod.abilities.Add(Ability.Strafe);
                }
                if (__instance.turnsSinceExhausted >= 8)
                {
                    yield return LifeManager.Instance.ShowDamageSequence(1, 1, true);
                }
                // The mod is added to cardInfo before the card is created, so the new Famine
                // carries it.
                cardInfo.Mods.Add(mod);
                yield return Singleton<BoardManager>.Instance.CreateCardInSlot(cardInfo, famineSlot, 0.1f, false);
                // When the random kill hit a Giant card, two extra lines of dialogue follow.
                if (didKillBeast)
                {
                    yield return Singleton<TextDisplayer>.Instance.ShowUntilInput("wait what the fuck??? wasnt beast supposed to gain +1 attack?? what????");
                    yield return Singleton<TextDisplayer>.Instance.ShowUntilInput("this isnt going as planned");
                }
                Singleton<ViewManager>.Instance.SwitchToView(View.Default, false, false);
                Singleton<ViewManager>.Instance.Controller.LockState = ViewLockState.Unlocked;
                // The count goes up after placement, so each turn's Famine uses the value from
                // before the increment.
                __instance.turnsSinceExhausted++;
                yield break;
            }
            yield return res;
        }

        [HarmonyPatch(typeof(LifeManager), nameof(LifeManager.ShowDamageSequence)), HarmonyPostfix]
        public static IEnumerator PreventDirectDamage(IEnumerator res, int damage, bool toPlayer)
        {
            if (!toPlayer && Singleton<TurnManager>.Instance?.Opponent is BeastBossOpponent boss && boss.DamageShouldBeReduced() && damage <= 0)
            {
                if (!boss.playedReducedDamageDialogue)
                {
                    yield return Singleton<TextDisplayer>.Instance.ShowUntilInput("You fool. You think I will allow you to skip this battle earlier? Face your sins, you coward!");
                    boss.playedReducedDamageDialogue = true;
                }
                yield break;
            }
            yield return res;
            if (DidReduceDamage && Singleton<TurnManager>.Instance?.Opponent is BeastBossOpponent opponent && opponent.DamageShouldBeReduced() && !opponent.playedReducedDamageDialogue)
            {
                yield return Singleton<TextDisplayer>.Instance.ShowUntilInput("You fool. You think I will allow you to skip this battle earlier? Face your sins, you coward!");
                opponent.playedReducedDamageDialogue = true;
            }
        }

        [HarmonyPatch(typeof(RunState), nameof(RunState.CurrentMapRegion), MethodType.Getter), HarmonyPostfix]
        public static void ReplaceRegion(ref RegionData __result)
        {
            if (SaveManager.SaveFile.IsPart3 || SaveManager.SaveFile.IsGrimora)
            {
                return;
            }
            if (!SaveFile.IsAscension)
            {
                return;
            }
            if (RunState.Run.regionTier != RegionProgression.Instance.regions.Count - 1)
            {
                return;
            }
            if (AscensionSaveData.Data.ChallengeIsActive(Plugin.beastChallenge))
            {
                __result = finalRegion;
            }
        }

        [HarmonyPatch(typeof(MapDataReader), nameof(MapDataReader.SpawnMapObjects)), HarmonyPostfix]
        public static void ChangeHouse(MapDataReader __instance)
        {
            if (RunState.CurrentMapRegion != null && RunState.CurrentMapRegion.name == finalRegion.name)
            {
                var house = __instance.scenery.Find(x => x is CabinMapElement);
                if (house != null)
                {
                    var light = house.GetComponentInChildren<Light>(true);
                    if (light != null)
                    {
                        light.color = Color.white;
                    }
                    var model = house.transform.Find("Model");
                    if (model != null)
                    {
                        model.Find("Emissive_Plane_2")?.gameObject?.SetActive(false);
                        var emiss1 = model.Find("Emissive_Plane_1")?.gameObject;
                        if (emiss1 != null)
                        {
                            // Channel values above 1 make the emission brighter than plain white.
                            emiss1.GetComponentInChildren<Renderer>()?.material?.SetColor("_EmissionColor", new Color(1.3f, 1.3f, 1.3f, 1f));
                            var emiss1Anim = emiss1.AddComponent<AnimatingSprite>();
                            for (int i = 1; i <= 4; i++)
                            {
                                emiss1Anim.textureFrames.Add(ResourceBank.Get<Texture2D>("Art/Cards/Special/Static_Card_" + i));
                            }
                            // The animator writes frames into the material's _EmissionMap texture
                            // slot and starts cycling at once.
                            emiss1Anim.textureField = "_EmissionMap";
                            emiss1Anim.StartAnimating();
                        }
                    }
                }
            }
        }
    }
}
