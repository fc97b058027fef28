/*
 * Shows a user's name on the keyplan in a given color, lying flat. Start falls back to a
 * TextMeshPro on the same object and removes this component if none exists; Update resets the
 * world rotation every frame whatever the parent does.
 */
using TMPro;
using UnityEngine;

namespace Script.IHM.Plan
{
    public class KeyPlanNameTagBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro m_textMeshPro;
        
        // Start is called before the first frame update
        void Start()
        {
            if (!m_textMeshPro)
            {
                m_textMeshPro = GetComponent<TextMeshPro>();
            }

            if (!m_textMeshPro)
            {
                Debug.LogWarning("No text referenced for this KeyPlanNameTagBehaviour");
                Destroy(this);
            }
        }

        // Update is called once per frame
        void Update()
        {
            gameObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        }

        public void InitializeTag(string usersName, Color color)
        {
            // The color markup from KeyPlanBehaviour.ColorToHtml is placed before the name.
            m_textMeshPro.SetText(KeyPlanBehaviour.ColorToHtml(color) + usersName);
        }
    }   
}
