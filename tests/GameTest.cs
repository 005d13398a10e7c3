/*
 * Provides the base class for every fixture. Its static constructor adds the Plugin component once
 * per test process, and each instance constructor reloads the "Test" scene and replaces the save
 * objects, so no test sees another's board or progress. The helpers wrap the singletons for slot
 * rows, dialogue lines and loop sources, create cards through BoardManager, and install a boss as
 * the current opponent. Parallel runs are disabled for the assembly because every test shares
 * these singletons.
 */
using System.Collections;
using System.Collections.Generic;
using BeastFight;
using DiskCardGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeastFight.Tests
{
    // Starts the plug-in once, as BepInEx would, and gives every test a new scene and save.
    public abstract class GameTest
    {
        static GameTest()
        {
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        protected GameTest()
        {
            SceneManager.LoadScene("Test");
            SaveManager.SaveFile = new SaveFile();
            AscensionSaveData.Data = new AscensionSaveData();
            // Region tests switch ascension on, so it is reset here to keep that from leaking into
            // the next test.
            SaveFile.IsAscension = false;
        }

        protected static void Run(IEnumerator routine) => CustomCoroutine.Instance.StartCoroutine(routine);
        protected static List<CardSlot> Opponent => BoardManager.Instance.OpponentSlotsCopy;
        protected static List<CardSlot> Player => BoardManager.Instance.PlayerSlotsCopy;
        protected static List<string> Lines => TextDisplayer.Instance.lines;
        protected static List<AudioSource> Loops => AudioController.Instance.loopSources;

        protected static PlayableCard Create(CardInfo info, CardSlot slot)
        {
            Run(BoardManager.Instance.CreateCardInSlot(info, slot));
            // Returns whatever ends up in the slot, so this relies on CreateCardInSlot having
            // finished inside Run.
            return slot.Card;
        }

        protected static PlayableCard Create(string name, CardSlot slot) => Create(CardLoader.GetCardByName(name), slot);

        protected static CardInfo Plain(int health, params Ability[] abilities)
        {
            // With 1 attack and a chosen health, damage dealt to these cards can be read straight
            // off Health.
            CardInfo info = new CardInfo { name = "Plain", baseAttack = 1, baseHealth = health };
            info.abilities.AddRange(abilities);
            return info;
        }

        protected static BeastBossOpponent NewBoss(int lives = 3)
        {
            BeastBossOpponent boss = new GameObject("Boss").AddComponent<BeastBossOpponent>();
            // The lives count selects which phase the boss logic runs, and setting
            // TurnManager.Opponent lets patched code find the boss.
            boss.NumLives = lives;
            TurnManager.Instance.Opponent = boss;
            return boss;
        }
    }
}
