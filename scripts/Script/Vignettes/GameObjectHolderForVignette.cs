/*
 * Wraps a GameObject as an IItemVignettable so plain scene objects can be given to vignette code.
 */
using Script.Interfaces;
using UnityEngine;

namespace Script.Vignettes
{
    public class GameObjectHolderForVignette : IItemVignettable
    {
        public GameObject GOReference;

        public GameObjectHolderForVignette(GameObject goReference)
        {
            this.GOReference = goReference;
        }
    }
}
