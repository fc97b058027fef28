/*
 * Callback contract that receives the plan GameObject through PlanChanged.
 */
using UnityEngine;

namespace Script.IHM.Plan
{
    public interface IVSPlanEvent
    {
        void PlanChanged(GameObject plan);
    }
}
