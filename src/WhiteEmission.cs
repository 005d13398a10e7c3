/*
 * Sets the card's stats layer emission colour to white.
 */
using DiskCardGame;
using UnityEngine;

namespace BeastFight
{
    public class WhiteEmission : CardAppearanceBehaviour
    {
        public override void ApplyAppearance()
        {
            base.Card.StatsLayer.SetEmissionColor(Color.white);
        }
    }
}
