/*
 * Asset describing one tracking image target: its image path, name, meta text and an id. It can be
 * serialized to JSON, and the id is a new GUID generated whenever Unity resets the asset.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;

[CreateAssetMenu(fileName="PPImageTargetInfo", menuName="Tracking/PPImageTargetInfo")]
public class PPImageTargetInfo : ScriptableObject
{
    [SerializeField]
    private string imagePath = "";
    [SerializeField]
    private string name = "";
    [SerializeField]
    private string meta = "";
    /// <summary>
    /// The id is read-only in the inspector, so it normally changes only through Reset.
    /// </summary>
    [SerializeField]
    [Disabled(DisabledAttribute.DisabledAttributeFlag.ReadOnly)]
    private string uuid = "";
    
    public string ImagePath
    {
        get { return imagePath; }
    }

    public string Name
    {
        get { return name; }
    }

    public string Meta
    {
        get { return meta; }
    }

    public string UUID
    {
        get { return uuid; }
    }

    /// <summary>
    /// Unity calls Reset when the asset is created or reset from the inspector, which gives each
    /// asset a fresh GUID.
    /// </summary>
    private void Reset()
    {
        uuid = System.Guid.NewGuid().ToString();
    }

    public JSONObject BuildJSONObject()
    {
        JSONObject returnObject = new JSONObject();
        // Two JSON keys differ from the property names: "image" for the image path and "uid" for
        // the UUID.
        returnObject.AddField("image", ImagePath);
        returnObject.AddField("name", Name);
        returnObject.AddField("meta", Meta);
        returnObject.AddField("uid", UUID);
        return returnObject;
    }
}
