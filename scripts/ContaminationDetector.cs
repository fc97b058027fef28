/*
 * Tracks which contamination cloths are inside this trigger and sets DetectorState to true while
 * at least one of them is contaminated. Enter and exit events, matched by object name, add or
 * remove entries keyed by GameObject. Each change rescans the whole set. ContaminationLight polls
 * DetectorState. When audio is enabled, each rescan starts or stops the audio source to match the
 * state.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

public class ContaminationDetector : MonoBehaviour
{
    Dictionary<GameObject, ContaminationCloth> m_contaminationClothsInsideTheArea = new Dictionary<GameObject, ContaminationCloth>();

    [SerializeField] bool m_playAudioIfContaminated;
    [SerializeField] AudioSource m_audioSource;
    
    public bool DetectorState { get; set; } // if false => no particles detected

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "ContaminationCloth")
        {
            ProcessEntering(other.GetComponent<ContaminationCloth>());
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.name == "ContaminationCloth")
        {
            ProcessExit(other.gameObject);
        }
    }

    private void SetDetectorState()
    {
        var containsContaminatedCloth = false;
        foreach (var cloth in m_contaminationClothsInsideTheArea.Values)
        {
            // Destroyed cloths compare as false in Unity and are skipped.
            if (cloth)
            {
                // Contamination is read at each rescan, not at entry. A cloth contaminated while
                // already inside counts only from the next enter or exit.
                containsContaminatedCloth = containsContaminatedCloth || cloth.IsContaminated;
            }
        }

        DetectorState = containsContaminatedCloth;
        if (m_playAudioIfContaminated)
            ControlAudio(DetectorState);
    }


    private void ProcessEntering(ContaminationCloth cloth)
    {
        if (!cloth)
            return;
        
        var gameObjectCloth = cloth.gameObject;

        if (m_contaminationClothsInsideTheArea.ContainsKey(gameObjectCloth))
        {
            // Re-entry of the same object overwrites its entry, because Add would throw on a
            // duplicate key.
            m_contaminationClothsInsideTheArea[gameObjectCloth] = cloth;
        }
        else
        {
            m_contaminationClothsInsideTheArea.Add(gameObjectCloth, cloth);
        }

        SetDetectorState();
    }

    private void ProcessExit(GameObject go)
    {
        if (!go)
            return;

        if (m_contaminationClothsInsideTheArea.ContainsKey(go))
        {
            m_contaminationClothsInsideTheArea.Remove(go);
        }

        // Check the dictionary for 'contaminated clothes'
        // If at least one cloth is contaminated => that means that the detector should still be 'ON'
        SetDetectorState();
    }

    private void ControlAudio(bool isContaminated)
    {
        if(!m_audioSource)
            return;

        if (isContaminated)
        {
            // Every rescan that finds contamination calls Play again, which restarts the clip.
            m_audioSource.Play();
        }
        else
        {
            m_audioSource.Stop();
        }
    }

    private void OnDisable()
    {
        // Tracked cloths are dropped on disable, but DetectorState keeps its last value.
        m_contaminationClothsInsideTheArea.Clear();
    }
}
