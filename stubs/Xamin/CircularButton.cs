// Stand-in for Xamin.CircularButton, a segment of the Circle Selector radial menu (an outside asset):
// a button of the circle that is unlocked or not, and the action its subclass runs when chosen.
using UnityEngine;

namespace Xamin
{
    public class CircularButton : MonoBehaviour
    {
        public bool unlocked = true;

        protected virtual void Start()
        {
        }

        public virtual void ExecuteAction()
        {
        }
    }
}
