/*
 * Play fetches the clip chosen in the Inspector from Sounds and passes it to AudioManager for
 * playback.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
    [SerializeField, AudioString]
    private string audioClip;

    public void Play()
    {
        AudioManager.Instance.PlayAudio(Sounds.Instance.GetAudio(audioClip));
    }
}
