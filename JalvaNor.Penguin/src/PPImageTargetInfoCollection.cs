/*
 * Asset holding a list of image target infos. It serializes them as one JSON object whose "images"
 * field is an array of each entry's own JSON, in Items order. A context menu entry logs the result
 * to the console.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;

[CreateAssetMenu(fileName="PPImageTargetInfoCollection", menuName="Tracking/PPImageTargetInfo collection")]
public class PPImageTargetInfoCollection : Collection<PPImageTargetInfo>
{
    public JSONObject BuildJSONObject()
    {
        JSONObject returnObject = new JSONObject();
        JSONObject list = new JSONObject();

        foreach(PPImageTargetInfo trackInfo in Items)
        {
            list.Add(trackInfo.BuildJSONObject());
        }

        returnObject.AddField("images", list);

        return returnObject;
    }

    [ContextMenu("Print JSON")]
    private void PrintJSON()
    {
        Debug.Log(BuildJSONObject().ToString());
    }
}
