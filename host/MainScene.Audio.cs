// The main scene's audio parts for a room's users, as the scene file and the build's prefabs hold them (not here): the
// audio HUD row that NotificationManager clones on the VR and desktop overlays for each user, and the voice prefab that
// the room's network manager spawns by name under the player. Blank placeholders carrying the components and
// references the code reads, as the rest of MainScene.
using Photon.Pun;
using Photon.Voice.PUN;
using Script.Network.Voice;
using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
    /// <summary> An audio HUD row: its background (the outline's target), the user's name, the microphone's image and
    /// animator, and the outline's shader. </summary>
    private static GameObject AudioHud(string name)
    {
        var hud = Prefab(name, typeof(RectTransform), typeof(Image)).AddComponent<AudioHUDBehaviour>();
        ((RectTransform)hud.transform).sizeDelta = new Vector2(200f, 40f);
        hud.targetGraphic = hud.GetComponent<Image>();
        Child(hud, "m_userNameTextMeshPro");
        Child(hud, "m_microphoneAnimator", Child(hud, "m_microphoneImage").transform);
        Set(hud, "m_outlineShader", Shader.Find("UI/Outline"));
        return hud.gameObject;
    }

    /// <summary> The voice prefab, in Photon's cache by its name: its view, the audio source that plays the user's voice,
    /// and the voice view, which the link ties to the user of the same actor. </summary>
    private static GameObject VoicePrefab()
    {
        var voice = Prefab("Photon voice", typeof(PhotonView), typeof(AudioSource), typeof(PhotonVoiceView)).AddComponent<PhotonNetworkLinkBetweenAudioSourceAndDistantUser>();
        Set(voice, "m_photonView", voice.GetComponent<PhotonView>());
        Set(voice, "m_audioSource", voice.GetComponent<AudioSource>());
        Set(voice, "m_photonVoiceView", voice.GetComponent<PhotonVoiceView>());
        return PhotonNetwork.PrefabPool.ResourceCache[voice.name] = voice.gameObject;
    }
}
