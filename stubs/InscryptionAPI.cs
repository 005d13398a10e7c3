// A small working replacement for the InscryptionAPI library (the InscryptionAPI.* namespaces), with
// only the members that the plug-in calls. Its registries do the real work: new enum values per GUID
// and name, embedded textures, challenges, special sequencers and opponents, and cards, sigils and
// appearances put where the game's stand-in finds them (CardLoader and CustomType).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DiskCardGame;
using UnityEngine;

namespace InscryptionAPI.Guid
{
    public static class GuidManager
    {
        static Dictionary<(System.Type, string), int> values = new Dictionary<(System.Type, string), int>();

        // One stable value per GUID and name, above the enum's own values and those given before.
        public static T GetEnumValue<T>(string guid, string value) where T : unmanaged, Enum
        {
            var key = (typeof(T), guid + "_" + value);
            if (!values.TryGetValue(key, out int number))
            {
                number = Enum.GetValues(typeof(T)).Cast<object>().Select(Convert.ToInt32)
                    .Concat(values.Where(x => x.Key.Item1 == typeof(T)).Select(x => x.Value)).Max() + 1;
                values[key] = number;
            }
            return (T)Enum.ToObject(typeof(T), number);
        }
    }
}

namespace InscryptionAPI.Helpers
{
    public static class TextureHelper
    {
        public static Texture2D GetImageAsTexture(string pathCardArt, Assembly target, FilterMode filterMode = FilterMode.Point)
        {
            string resource = target.GetManifestResourceNames().First(x => x.EndsWith(pathCardArt));
            using Stream stream = target.GetManifestResourceStream(resource);
            using MemoryStream bytes = new MemoryStream();
            stream.CopyTo(bytes);
            Texture2D texture = new Texture2D(2, 2) { name = pathCardArt, filterMode = filterMode };
            texture.LoadImage(bytes.ToArray());
            return texture;
        }
    }
}

namespace InscryptionAPI.Ascension
{
    public class FullChallenge
    {
        public AscensionChallengeInfo Challenge;
        public List<object> Flags = new List<object>();
        public Func<List<FullChallenge>, IEnumerable<AscensionChallenge>> IncompatibleChallengeGetter;

        public FullChallenge SetFlags(params object[] flags)
        {
            Flags.AddRange(flags);
            return this;
        }

        public FullChallenge SetIncompatibleChallengeGetter(Func<List<FullChallenge>, IEnumerable<AscensionChallenge>> getter)
        {
            IncompatibleChallengeGetter = getter;
            return this;
        }
    }

    public static class ChallengeManager
    {
        public static List<FullChallenge> AllChallenges = new List<FullChallenge>();

        /// <summary>
        /// The library builds the challenge's icon sprites from the two textures and uses the
        /// unlock level and the number of appearances on the challenge screen. This stub takes all
        /// four and stores none of them.
        /// </summary>
        public static FullChallenge AddSpecific(string pluginGuid, string title, string description, int pointValue, Texture2D iconTexture, Texture2D activatedTexture, int unlockLevel, int numAppearancesInChallengeScreen)
        {
            FullChallenge challenge = new FullChallenge
            {
                Challenge = new AscensionChallengeInfo { challengeType = Guid.GuidManager.GetEnumValue<AscensionChallenge>(pluginGuid, title), title = title, description = description, pointValue = pointValue }
            };
            AllChallenges.Add(challenge);
            return challenge;
        }
    }
}

namespace InscryptionAPI.Encounters
{
    public class FullSpecialSequencer
    {
        public string Id;
        public System.Type SpecialSequencer;
    }

    public static class SpecialSequenceManager
    {
        public static List<FullSpecialSequencer> AllSpecialSequencers = new List<FullSpecialSequencer>();

        public static FullSpecialSequencer Add(string guid, string sequencerName, System.Type sequencer)
        {
            FullSpecialSequencer added = new FullSpecialSequencer { Id = guid + "_" + sequencerName, SpecialSequencer = sequencer };
            AllSpecialSequencers.Add(added);
            return added;
        }
    }

    public class FullOpponent
    {
        public Opponent.Type Id;
        public string SpecialSequencerId;
        public System.Type OpponentType;
        public List<Texture2D> NodeAnimation;
    }

    public static class OpponentManager
    {
        public static List<FullOpponent> AllOpponents = new List<FullOpponent>();

        public static FullOpponent Add(string guid, string opponentName, string sequencerId, System.Type opponentType, List<Texture2D> nodeAnimation)
        {
            FullOpponent added = new FullOpponent { Id = Guid.GuidManager.GetEnumValue<Opponent.Type>(guid, opponentName), SpecialSequencerId = sequencerId, OpponentType = opponentType, NodeAnimation = nodeAnimation };
            AllOpponents.Add(added);
            return added;
        }
    }
}

namespace InscryptionAPI.Card
{
    public class FullAbility
    {
        public Ability Id;
        public string RulebookName, RulebookDescription;
        public System.Type AbilityBehavior;
        public Texture Texture;
    }

    public static class AbilityManager
    {
        public static List<FullAbility> AllAbilities = new List<FullAbility>();

        // A sigil with no behaviour class works through patches alone.
        public static FullAbility New(string guid, string rulebookName, string rulebookDescription, System.Type behavior, Texture texture)
        {
            FullAbility ability = new FullAbility { Id = Guid.GuidManager.GetEnumValue<Ability>(guid, rulebookName), RulebookName = rulebookName, RulebookDescription = rulebookDescription, AbilityBehavior = behavior, Texture = texture };
            if (behavior != null)
            {
                CustomType.abilityBehaviours[ability.Id] = behavior;
            }
            AllAbilities.Add(ability);
            return ability;
        }
    }

    public class FullCardAppearanceBehaviour
    {
        public CardAppearanceBehaviour.Appearance Id;
        public System.Type AppearanceBehaviour;
    }

    public static class CardAppearanceBehaviourManager
    {
        public static FullCardAppearanceBehaviour Add(string guid, string name, System.Type behaviour)
        {
            FullCardAppearanceBehaviour added = new FullCardAppearanceBehaviour { Id = Guid.GuidManager.GetEnumValue<CardAppearanceBehaviour.Appearance>(guid, name), AppearanceBehaviour = behaviour };
            CustomType.appearanceBehaviours[added.Id] = behaviour;
            return added;
        }
    }

    public static class CardManager
    {
        // The card is named "<modPrefix>_<name>" and added to the game's card list.
        public static CardInfo New(string modPrefix, string name, string displayName, int attack, int health, string description = "")
        {
            CardInfo card = new CardInfo { name = modPrefix + "_" + name, displayedName = displayName, baseAttack = attack, baseHealth = health, description = description };
            CardLoader.allData.Add(card);
            return card;
        }
    }

    public static class CardExtensions
    {
        public static CardInfo AddTraits(this CardInfo info, params Trait[] traits)
        {
            info.traits.AddRange(traits);
            return info;
        }

        public static CardInfo AddAbilities(this CardInfo info, params Ability[] abilities)
        {
            info.abilities.AddRange(abilities);
            return info;
        }

        public static CardInfo AddAppearances(this CardInfo info, params CardAppearanceBehaviour.Appearance[] appearances)
        {
            info.appearanceBehaviour.AddRange(appearances);
            return info;
        }

        public static CardInfo SetAnimatedPortrait(this CardInfo info, GameObject portrait)
        {
            info.animatedPortrait = portrait;
            return info;
        }

        public static CardInfo SetPortrait(this CardInfo info, Texture2D portrait)
        {
            info.portraitTex = Sprite.Create(portrait, new Rect(0f, 0f, portrait.width, portrait.height), new Vector2(0.5f, 0.5f));
            return info;
        }
    }
}
