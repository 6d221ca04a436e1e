/*
 * Plays the shared button-tap sound on every click of this object's Button, listening only while
 * the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;

namespace JalvaNor.Penguin.UI.Audio
{
	[RequireComponent(typeof(Button))]
	public class ButtonAudioDefault : MonoBehaviour
	{
		/// <summary>
		/// Adding the listener here and removing it in OnDisable keeps a single listener across
		/// repeated enable cycles.
		/// </summary>
		void OnEnable ()
		{
			GetComponent<Button>().onClick.AddListener(PlayButtonTap);
		}

		void OnDisable()
		{
			GetComponent<Button>().onClick.RemoveListener(PlayButtonTap);
		}

		static void PlayButtonTap()
		{
			AudioManager.Instance.PlayAudio (JalvaNor.Penguin.Audio.Sounds.Instance.ButtonTap);
		}
	}
}
