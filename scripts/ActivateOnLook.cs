/*
 * Shows a set of GameObjects and raises activation events while a tool is attached and the
 * player's camera faces roughly the same way as this object. When the tool is not attached, or the
 * component is disabled, the objects are hidden and deactivation is raised. oldState keeps the
 * last result so that events fire only when it changes.
 */
using Sirenix.Utilities;
using Script;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using VS.Interaction;

public class ActivateOnLook : MonoBehaviour
{
    private bool oldState;
    [SerializeField] private GameObject[] m_gos;
    [SerializeField] private ToolBehaviour m_toolBehaviour;
    [SerializeField] private float m_threshold;

    public UnityEvent OnActivation;
    public UnityEvent OnDeActivation;

    // Start is called before the first frame update
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
        if (!m_toolBehaviour.IsToolAttached())
        {
            m_gos.ForEach(go =>
            {
                go.SetActive(false);
            });
            if (oldState)
            {
                OnDeActivation.Invoke();
            }
            oldState = false;
            return;
        }

        float dotResult = Vector3.Dot(VSPlayer.Instance.GetCurrentCameraTransform().forward, transform.forward);
        // Both forward vectors are unit length, so the dot product is the cosine of the angle
        // between them. A threshold of 0.5, for example, activates within about 60 degrees.
        bool isActive = dotResult > m_threshold;
        bool shouldUpdate = (!oldState & isActive) || (oldState && !isActive);
        oldState = isActive;
        if (!shouldUpdate)
            {
                 return;
            }
            m_gos.ForEach(go =>
            {
                go.SetActive(isActive);
            });
            if(isActive){
                OnActivation.Invoke();
            }else{
                OnDeActivation.Invoke();
            }
    }
        

    private void OnDisable()
    {
        oldState = false;

        m_gos.ForEach(go =>
        {
            go.SetActive(false);
        });
        
        OnDeActivation.Invoke();
    }
}
