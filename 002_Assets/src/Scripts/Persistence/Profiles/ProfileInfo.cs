/*
 * Serializable record of the default profile's ID, written out as indented JSON by ToJson.
 */
using UnityEngine;

[System.Serializable]
public class ProfileInfo
{
    [SerializeField]
    public string defaultProfileID;

    public string ToJson()
    {
        return JsonUtility.ToJson(this, true);
    }
}
