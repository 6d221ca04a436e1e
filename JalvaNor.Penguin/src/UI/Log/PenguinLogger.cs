/*
 * Keeps an on-screen log panel filled from PLog's events. Init loads a prefab from Resources once,
 * and Awake keeps only one instance alive, preserves it across scene loads and subscribes to the
 * five PLog events. Each handler forwards to Log, which defers the text append to UnityThread's
 * update callback and wraps warnings and errors in rich-text colour tags.
 */
using JalvaNor.Penguin.Util;
using TMPro;
using UnityEngine;
using VoxelBusters.EssentialKit;
using System;
using JalvaNor.Penguin.Utils;
using System.Net;

namespace JalvaNor.Penguin.UI.Log
{
    public class PenguinLogger : MonoBehaviour
    {
        [SerializeField]
        private GameObject pnlToggable;
        [SerializeField]
        private TextMeshProUGUI txtLog;

        /// <summary>
        /// Set by Init or by the first instance's Awake; any later copy destroys itself in Awake.
        /// </summary>
        private static PenguinLogger instance;

        public static void Init()
        {
            if(instance!= null)
                {
                return;

            }

            // When the prefab is active, Instantiate runs Awake at once, which sets instance to
            // this same clone.
            instance = Instantiate(Resources.Load<PenguinLogger>("PenguinLogger"));
        }

        void Awake()
        {
            if (instance != null)
            {
                Destroy(this.gameObject);

            }
            else
            {
                instance = this;

                pnlToggable.SetActive(false);

                // Surviving scene loads keeps the subscriptions and the collected text for the
                // whole session.
                DontDestroyOnLoad(gameObject);
                ClearLog();

                PLog.OnLogDebug += PLog_OnLogDebug;
                PLog.OnLogInfo += PLog_OnLogInfo;
                PLog.OnLogWarning += PLog_OnLogWarning;
                PLog.OnLogError += PLog_OnLogError;
                PLog.OnLogException += PLog_OnLogException;
            }
        }

        void PLog_OnLogDebug(string message)
        {
            Log(message);
        }

        void PLog_OnLogInfo(string message)
        {
            Log(message);
        }

        void PLog_OnLogWarning(string message)
        {
            Log(message, "orange");
        }

        void PLog_OnLogError(string message)
        {
            Log(message, "red");
        }

        /// <summary>
        /// The message and the exception are each optional; an exception adds its message and its
        /// stack trace as two more red lines.
        /// </summary>
        void PLog_OnLogException(string message, Exception e)
        {
            if (message != null)
            {
                Log(message, "red");
            }

            if (e != null)
            {
                Log(e.Message, "red");
                Log(e.StackTrace, "red");
            }
        }

        public void Toggle()
        {
            pnlToggable.SetActive(!pnlToggable.activeSelf);
        }

        public void ClearLog()
        {
            txtLog.text = "";
        }

        void Log(string message, string color = null)
        {
            // The text component is only touched inside the callback that UnityThread runs in
            // Update, not in the caller's context.
            UnityThread.ExecuteInUpdate(() =>
            {
                // A newline is added only between entries, so the text never starts with a blank
                // line.
                if (txtLog.text.Length > 0)
                {
                    txtLog.text += Environment.NewLine;
                }

                if (color != null)
                {
                    // The colour name goes unchanged into the TextMeshPro rich-text tag.
                    message = "<color=" + color + ">" + message + "</color>";
                }

                txtLog.text += message;
            });
        }

        public void MailLog()
        {
             // Opens a mailto link with the whole log, URL-encoded, as the body, so a long log
             // makes a long URL.
             Application.OpenURL(String.Format("mailto:{0}?subject={1}&body=test{2}", "test@logs.example", WebUtility.UrlEncode("Evrovo Test"), WebUtility.UrlEncode(txtLog.text)));
        }

        public void ShareLog()
        {
        }

        private void OnShareCompletion(ShareSheetResult result, VoxelBusters.CoreLibrary.Error error)
        {
        }
    }
}
