/*
 * Loads an asset bundle from a fixed file path at startup and shows what it contains. Start checks
 * that the file exists, then either writes a message to the log text or starts the LoadBundle
 * coroutine. The coroutine loads the bundle, then loads an XML text asset, a video clip and a
 * cover sprite one request at a time, keeping the loader object visible while it works. It ends by
 * setting the cover image and passing the clip to PlayVideo. PlayVideo sizes a render texture to
 * the clip and routes the video's audio through an AudioSource.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

public class AssetBundleTest : MonoBehaviour
{
  [SerializeField]
  private GameObject      loader;
  [SerializeField]
  private Text            txtLog;
  [SerializeField]
  private Image           imgCover;
  [SerializeField]
  private VideoPlayer     videoPlayer;
  [SerializeField]
  private AspectRatioFitter fitter;
  [SerializeField]
  private RawImage        videoView;

  private void Start()
  {
    // The loader stays hidden until a load actually starts, so it is never shown when the file is
    // missing.
    loader.SetActive(false);
    var bundlePath = "/DEVSTUDIO/temp/asset_bundles/mijn_lieve_vergeetopa_full_uncompressed";

    if (System.IO.File.Exists(bundlePath))
    {
      StartCoroutine(LoadBundle(bundlePath));
    }
    else
    {
      txtLog.text = string.Format("No bundle exists at '{0}'.", bundlePath);
    }
  }

  private IEnumerator LoadBundle(string path)
  {
    loader.SetActive(true);

    var bundleCreateRequestr = AssetBundle.LoadFromFileAsync(path);

    // Yielding the request suspends the coroutine until the bundle has loaded, so assetBundle is
    // read only after that.
    yield return bundleCreateRequestr;

    var bundle = bundleCreateRequestr.assetBundle;

    var request = bundle.LoadAssetAsync<TextAsset>("metadata.xml");

    yield return request;

    var tx = request.asset as TextAsset;

    var xdoc = new XmlDocument();

    xdoc.LoadXml(tx.text);

    // The same request variable is reused for each asset, and each load is awaited before the next
    // one starts.
    request = bundle.LoadAssetAsync("video/video.mp4", typeof(VideoClip));

    yield return request;

    var videoClip = request.asset as VideoClip;

    request = bundle.LoadAssetAsync("images/cover/image_1.png", typeof(Sprite));

    yield return request;

    var sprite = request.asset as Sprite;

    // Waits one second before the loaded assets are shown.
    yield return new WaitForSeconds(1);

    imgCover.sprite = sprite;

    PlayVideo(videoClip);
    
    loader.SetActive(false);
  }

  private void PlayVideo(VideoClip clip)
  {
    if (clip == null)
    {
      Debug.LogWarning("Videoclip is null!");
      return;
    }

    var videoWidth = clip.width;
    var videoHeight = (int) clip.height;
    // The ratio is computed as a float, so 1920x1080 gives 1.777..., and the fitter uses it to
    // keep the video view's proportions.
    var aspectRatio = ((int) videoWidth * 1.0f) / videoHeight;
    var texture = new RenderTexture((int) videoWidth, videoHeight, 24);
    
    fitter.aspectRatio = aspectRatio;
    videoView.texture = texture;
    
    var audioSource = videoPlayer.GetComponent<AudioSource>();

    // If the video player's object has no AudioSource, one is added to this object, so the Direct
    // branch below runs only when no AudioSource could be obtained.
    if (audioSource == null)
    {
      audioSource = gameObject.AddComponent<AudioSource>();
    }

    if (audioSource != null)
    {
      videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
      // Track 0 is the clip's first audio track.
      videoPlayer.SetTargetAudioSource(0, audioSource);
    }
    else
    {
      videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
    }

    // The texture and clip are assigned before Play, so frames render into the texture that
    // videoView displays.
    videoPlayer.targetTexture = texture;
    videoPlayer.clip = clip;
    videoPlayer.Play();
  }
}
