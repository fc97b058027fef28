/*
 * Animation-event hooks that play or stop this GameObject's AudioSource, also in edit mode.
 */
using UnityEngine;

[ExecuteAlways]
public class AnimationEventUtil : MonoBehaviour
{

    public void PlaySound()
    {
        GetComponent<AudioSource>().Play();
    }

    public void StopSound()
    {
        GetComponent<AudioSource>().Stop();
    }

}
