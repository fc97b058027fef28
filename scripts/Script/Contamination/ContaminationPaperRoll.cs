/*
 * Advances the roll's Animator with the "isTaken" trigger. Start caches the Animator, subscribes
 * to the serialized ClothSelectionBehaviour's ClothTaken event, and fires the trigger once. Each
 * later ClothTaken event fires it again.
 */
using UnityEngine;

namespace Script.Contamination
{
    [RequireComponent(typeof(Animator))]
    public class ContaminationPaperRoll: MonoBehaviour
    {
        private Animator m_animator = default;
    
        [SerializeField]
        private ClothSelectionBehaviour m_clothSelectionBehaviour = default;

        private void Start()
        {
            m_animator = GetComponent<Animator>();
        
            m_clothSelectionBehaviour.ClothTaken.AddListener(OnClothTaken);

            m_animator.SetTrigger("isTaken");
        }
    
    
        private void OnClothTaken()
        {
            // when taking off a piece of cloth, move cloth one step up
            m_animator.SetTrigger("isTaken");
        }

        public void EndAnimation()
        {
        }
    }
}
