/*
 * Names the digits 0 to 9 in order, so each value equals its digit.
 */
using UnityEngine;

namespace Script.Interaction.InteractiveSystem.Displayers
{
    public enum Numbers
    {
        Zero,One,Two,Three,Four,Five,Six,Seven,Eight,Nine
    }
}
