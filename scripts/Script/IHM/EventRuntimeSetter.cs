/*
 * Wires a Button's click, at Awake, to a method named in the inspector on the first loaded object
 * of a type chosen there, with Odin serializing the Type. If no such object exists at that moment,
 * no listener is added and clicks do nothing here.
 */
using System;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Script.IHM
{
    [Serializable]
    public class EventRuntimeSetter : SerializedMonoBehaviour
    {
        [SerializeField] private Button m_targetButton;
        [OdinSerialize] private Type m_monoBehaviourType;
        [SerializeField] private string m_methodToCall;
        
        private MonoBehaviour m_script;

        void Awake()
        {
            if (!m_targetButton)
            {
                m_targetButton = GetComponent<Button>();
            }

            if (!m_targetButton)
            {
                return;
            }
            
            UnityEvent onClickEvent = m_targetButton.onClick;
            m_script = FindObjectOfType(m_monoBehaviourType) as MonoBehaviour;
            if (m_script != null)
            {
                onClickEvent.AddListener(InvokeDesiredMethod);
            }
            
        }

        /// <summary>
        /// Invokes the desired method in script m_script.
        /// </summary>
        public void InvokeDesiredMethod()
        {
            // MonoBehaviour.Invoke calls the method by name with zero delay, so the method must
            // take no parameters.
            m_script.Invoke(m_methodToCall, 0);
        }
    }
}
