/*
 * Shows a live time-based one-time code. Start builds a SHA-1 Totp from the Base32 secret, step
 * length and digit count set in the Inspector. Each frame, Update shows the seconds left in the
 * step, the local time it ends, the current code and the previous step's code.
 */
using System;
using OtpNet;
using TMPro;
using UnityEngine;

public class ParentalLockTest : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI timeField;

    [SerializeField]
    private TextMeshProUGUI dateField;

    [SerializeField]
    private TextMeshProUGUI codeField;

    [SerializeField]
    private TextMeshProUGUI previousCodeField;

    [SerializeField]
    private string secretKey = "";

    [SerializeField]
    private int size = 4;

    [SerializeField]
    private int timeStep = 30;

    private Totp totp;

    private void Start()
    {
        byte[] secretKey = Base32Encoding.ToBytes(this.secretKey);
        totp = new Totp(secretKey, timeStep, OtpHashMode.Sha1, size);
    }

    void Update()
    {
        // Update does nothing until Start has built totp.
        if (totp != null)
        {
            int seconds = totp.RemainingSeconds();
            timeField.text = "Remaining seconds: " + totp.RemainingSeconds();

            DateTime unlockTime = DateTime.Now;
            unlockTime = unlockTime.AddSeconds(seconds);

            dateField.text = "Code valid until: " + unlockTime.ToString("dddd dd/MM/yyyy - HH:mm:ss");
            codeField.text = totp.ComputeTotp();
            // Stepping back one timeStep in UTC lands in the preceding window. With 30 s it gives
            // the code shown just before the current one.
            previousCodeField.text = totp.ComputeTotp(DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 0, timeStep)));
        }
    }
}
