/*
 * Writes diagnostic lines into a text field. GetInstallationId logs the device's unique
 * identifier.
 */
using System;
using TMPro;
using UnityEngine;


public class RecoverOldData : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI txtLog;

    public void Start()
    {
        ClearLog();
    }

    public void GetInstallationId()
    {
        Log("Installation id: '" + SystemInfo.deviceUniqueIdentifier + "'");
    }

    void ClearLog()
    {
        txtLog.text = "";
    }

    void Log(string message)
    {
        if (txtLog.text.Length > 0)
            txtLog.text += Environment.NewLine;
        // A message over 10000 characters keeps only its first 10000, prefixed with (TRUNCATED).
        if (message.Length > 10000)
            message = "(TRUNCATED) " + message.Substring(0, 10000);
        txtLog.text += message;
    }

    void LogException(Exception e)
    {
        this.Log("[EXCEPTION] " + e.Message);
    }
   
}
