using UnityEngine;
using Valve.VR.InteractionSystem;

//This lines are just a draft of a class that have the job to instantiate the interractable and the showing world one.

namespace VS.Interaction
{
    public class ToolInstanciator : MonoBehaviour
    {
        /// <summary>
        /// On a grab-hover the object clones itself, swaps this component for ToolBehaviour on the
        /// clone and forwards the hover to it.
        /// </summary>
        protected virtual void OnHandHoverBegin(Hand hand)
        {
            if (hand.GetBestGrabbingType() != GrabTypes.None)
            {
                GameObject instance = Instantiate(gameObject);

                DestroyImmediate(instance.GetComponent<ToolInstanciator>());
                instance.AddComponent<ToolBehaviour>();

                instance.SendMessage("OnHandHoverBegin", hand);
            }
        }
    }
}
