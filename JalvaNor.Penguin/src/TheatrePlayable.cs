/*
 * Holds up to seven transform animation curves: x, y and z position, z and w rotation, and x and y
 * scale. FromJson reads them from JSON, where each curve is a flat list of alternating time and
 * value numbers. SaveData writes them into an AnimationClip. A curve whose JSON entry is null
 * stays null, and SaveData skips it.
 */
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using JalvaNor.Platypus.Util;
using UnityEngine;

public class TheatrePlayable : MonoBehaviour, ITheatrePlayable
{
  private AnimationCurve xPositionCurve;
  private AnimationCurve yPositionCurve;
  private AnimationCurve zPositionCurve;
  private AnimationCurve rotationCurveZ;
  private AnimationCurve rotationCurveW;
  private AnimationCurve xScaleCurve;
  private AnimationCurve yScaleCurve;

  protected static void PopulateCurve(out AnimationCurve curve, JSONObject json)
  {
    if (json == null)
    {
      curve = null;
      return;
    }

    curve = new AnimationCurve();

    // Elements are read in pairs: [0, 1, 0.5, 2] gives keys (0,1) and (0.5,2). The loop stops
    // before Count - 1, so a fifth, unpaired element would be ignored.
    for (int i = 0; i < json.list.Count - 1; i += 2)
    {
      JSONObject time = json.list[i];
      JSONObject value = json.list[i + 1];
      curve.AddKey(time.f, value.f);
    }
  }

  void ITheatrePlayable.SaveData(string path, AnimationClip clip)
  {
    if (xPositionCurve != null)
    {
      // The binding path is the given path plus this object's name, so the clip animates the
      // object with that name under the path.
      clip.SetCurve(path + "/" + name, typeof(Transform), "localPosition.x", xPositionCurve);
    }

    if (yPositionCurve != null)
    {
      clip.SetCurve(path + "/" + name, typeof(Transform), "localPosition.y", yPositionCurve);
    }

    if (zPositionCurve != null)
    {
      clip.SetCurve(path + "/" + name, typeof(Transform), "localPosition.z", zPositionCurve);
    }

    if (rotationCurveZ != null)
    {
      // Only the z and w components of the rotation quaternion are keyed, which matches a rotation
      // about the z axis.
      clip.SetCurve(path + "/" + name, typeof(Transform), "localRotation.z", rotationCurveZ);
    }

    if (rotationCurveW != null)
    {
      clip.SetCurve(path + "/" + name, typeof(Transform), "localRotation.w", rotationCurveW);
    }

    if (xScaleCurve != null)
    {
      clip.SetCurve(path + "/" + name, typeof(Transform), "localScale.x", xScaleCurve);
    }

    if (yScaleCurve != null)
    {
      clip.SetCurve(path + "/" + name, typeof(Transform), "localScale.y", yScaleCurve);
    }
  }

  void ITheatrePlayable.FromJson(JSONObject data)
  {
    PopulateCurve(out xPositionCurve, data["x_position_curve"]);
    PopulateCurve(out yPositionCurve, data["y_position_curve"]);
    PopulateCurve(out zPositionCurve, data["z_position_curve"]);
    PopulateCurve(out rotationCurveZ, data["z_rotation_curve"]);
    PopulateCurve(out rotationCurveW, data["w_rotation_curve"]);
    PopulateCurve(out xScaleCurve, data["x_scale_curve"]);
    PopulateCurve(out yScaleCurve, data["y_scale_curve"]);
  }
}
