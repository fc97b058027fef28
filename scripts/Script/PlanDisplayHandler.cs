using Script.Pov.IO;
using UnityEngine;

namespace Script
{
    /// <summary>
    /// A drawer of the plans furniture: shows the image of the plan it is given and keeps that
    /// plan's floor, which the full-screen display then shows.
    /// </summary>
    public class PlanDisplayHandler : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer m_spriteRenderer;

        public ProjectFloor Floor { get; private set; }

        public void UpdateDisplayedPlan(PlanMetadata plan)
        {
            Floor = plan.Floor;
            if (m_spriteRenderer)
                m_spriteRenderer.sprite = plan.Sprite;
        }
    }
}
