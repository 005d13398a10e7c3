using BepInEx;
using BepInEx.Configuration;
using DiskCardGame;
using HarmonyLib;
using InscryptionAPI.Card;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Runtime.CompilerServices;

namespace BeastFight
{
    /// <summary>
    /// Appearance behaviour that tints the card's stat text by setting the stats layer emission to
    /// white.
    /// </summary>
    public class WhiteEmission : CardAppearanceBehaviour
    {
        public override void ApplyAppearance()
        {
            base.Card.StatsLayer.SetEmissionColor(Color.white);
        }
    }
}
