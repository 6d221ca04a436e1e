/*
 * Starts the attached video player at startup and logs any error it reports to the Unity console;
 * the prepare-completed handler does nothing.
 */
using UnityEngine;
using UnityEngine.Video;

public class MoviePlayerTest : MonoBehaviour
{
  [SerializeField]
  private VideoPlayer videoPlayer;

  private void Start()
  {
    videoPlayer.errorReceived += VideoPlayerOnErrorReceived;
    videoPlayer.prepareCompleted += VideoPlayerOnPrepareCompleted;
    // The handlers are attached before Play so that errors raised during preparation are logged.
    videoPlayer.Play();
  }

  private void VideoPlayerOnPrepareCompleted(VideoPlayer source)
  {
  }

  private void VideoPlayerOnErrorReceived(VideoPlayer source, string message)
  {
    Debug.LogError(message);
  }
}
