// The host's part, and no more. As BepInEx would, it adds the plug-in's component (its Awake runs);
// as the game would, it enters the last region of an ascension run with the challenge active,
// makes the boss's opponent and sequencer from the types the plug-in registered, and starts the
// battle (intro, first upkeep). Then it prints what came back.
using System;
using System.Linq;
using BeastFight;
using DiskCardGame;
using InscryptionAPI.Encounters;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();

SaveFile.IsAscension = true;
AscensionSaveData.Data.currentRun.regionTier = RegionProgression.Instance.regions.Count - 1;
AscensionSaveData.Data.activeChallenges.Add(Plugin.beastChallenge);
RegionData region = RunState.CurrentMapRegion;
Console.WriteLine("Region: " + region.name);

BossBattleNodeData node = region.predefinedNodes.nodeRows.Last().OfType<BossBattleNodeData>().First();
GameObject battle = new GameObject("Battle");
Opponent opponent = (Opponent)battle.AddComponent(OpponentManager.AllOpponents.Find(x => x.Id == node.bossType).OpponentType);
SpecialBattleSequencer sequencer = (SpecialBattleSequencer)battle.AddComponent(SpecialSequenceManager.AllSpecialSequencers.Find(x => x.Id == node.specialBattleId).SpecialSequencer);
TurnManager.Instance.Opponent = opponent;
TurnManager.Instance.TurnNumber = 1;
CustomCoroutine.Instance.StartCoroutine(opponent.IntroSequence(sequencer.BuildCustomEncounter(node)));
if (sequencer.RespondsToUpkeep(true))
{
    CustomCoroutine.Instance.StartCoroutine(sequencer.OnUpkeep(true));
}

foreach (CardSlot slot in BoardManager.Instance.OpponentSlotsCopy)
{
    Console.WriteLine($"Opponent slot {slot.Index}: {(slot.Card != null ? slot.Card.Info.name : "empty")}");
}
TextDisplayer.Instance.lines.ForEach(x => Console.WriteLine("Said: " + x));
