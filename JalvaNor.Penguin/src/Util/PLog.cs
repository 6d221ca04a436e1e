using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Util {

  /// <summary>
  /// Every call writes to the Unity console when there is something to write and then always raises
  /// the matching event, so listeners also receive null messages.
  /// </summary>
  public abstract class PLog {

    public delegate void LogDelegate(string message);

    public delegate void LogExceptionDelegate(string message, Exception e);

    #region Methods
    public static event LogDelegate OnLogDebug;
    public static event LogDelegate OnLogInfo;
    public static event LogDelegate OnLogWarning;
    public static event LogDelegate OnLogError;
    public static event LogExceptionDelegate OnLogException;

    /// <summary>
    /// Logs a message on the console
    /// </summary>
    /// <param name="message">Message.</param>
    public static void Debug(string message) {
      if(message != null)
        UnityEngine.Debug.Log(message);
      // Raised even for a null message, so handlers must accept null.
      OnLogDebug?.Invoke(message);

    }

    /// <summary>
    /// Logs a message on the console, specifying a tag as well
    /// </summary>
    /// <param name="tag">Tag.</param>
    /// <param name="message">Message.</param>
    public static void Debug(string tag, string message, [CallerMemberName]string memberName = "") {
      if(message != null)
        UnityEngine.Debug.Log("[" + tag + "] " + memberName + " - " + message);
      // The event gets the same "[tag] member - message" text as the console, built even when
      // message is null.
      OnLogDebug?.Invoke("[" + tag + "] " + memberName + " - " + message);
    }

    /// <summary>
    /// Logs a message on the console
    /// </summary>
    /// <param name="message">Message.</param>
    public static void Info(string message) {
      if(message != null)
        UnityEngine.Debug.Log(message);
      OnLogInfo?.Invoke(message);
    }

    /// <summary>
    /// Logs a message on the console, specifying a tag as well
    /// </summary>
    /// <param name="tag">Tag.</param>
    /// <param name="message">Message.</param>
    public static void Info(string tag, string message, [CallerMemberName]string memberName = "") {
      if(message != null)
        UnityEngine.Debug.Log("[" + tag + "] " + memberName + " - " + message);
      OnLogInfo?.Invoke("[" + tag + "] " + memberName + " - " + message);
    }

    /// <summary>
    /// Logs a message on the console
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="color">Color.</param>
    public static void Info(string message, Color color) {
      if(message != null)
        UnityEngine.Debug.Log("<color=#" + color.ToHex() + ">" + message + "</color>");
      OnLogInfo?.Invoke("<color=#" + color.ToHex() + ">" + message + "</color>");
    }

    /// <summary>
    /// Logs a message on the console, specifying a tag as well
    /// </summary>
    public static void Info(string tag, string message, Color color) {
      if(message != null)
        UnityEngine.Debug.Log("<color=#" + color.ToHex() + ">[" + tag + "] " + message + "</color>");
      OnLogInfo?.Invoke("<color=#" + color.ToHex() + ">[" + tag + "] " + message + "</color>");
    }

    /// <summary>
    /// Logs a warning message on the console
    /// </summary>
    /// <param name="message">Message.</param>
    public static void Warning(string message) {
      if(message != null)
        UnityEngine.Debug.LogWarning(message);
      OnLogWarning?.Invoke(message);
    }

    /// <summary>
    /// Logs a warning message on the console, specifying a tag as well
    /// </summary>
    /// <param name="tag">Tag.</param>
    /// <param name="message">Message.</param>
    public static void Warning(string tag, string message, [CallerMemberName]string memberName = "") {
      if(message != null)
        UnityEngine.Debug.LogWarning("[" + tag + "] " + memberName + " - " + message);
      OnLogWarning?.Invoke("[" + tag + "] " + memberName + " - " + message);
    }

    /// <summary>
    /// Logs an error message on the console
    /// </summary>
    /// <param name="message">Message.</param>
    public static void Error(string message) {
      if(message != null)
        UnityEngine.Debug.LogError(message);
      OnLogError?.Invoke(message);
    }

    /// <summary>
    /// Logs an error message on the console, specifying a tag as well
    /// </summary>
    /// <param name="tag">Tag.</param>
    /// <param name="message">Message.</param>
    public static void Error(string tag, string message, [CallerMemberName]string memberName = "") {
      if(message != null)
        UnityEngine.Debug.LogError("[" + tag + "] " + memberName + " - " + message);
      OnLogError?.Invoke("[" + tag + "] " + memberName + " - " + message);
    }

    /// <summary>
    /// Logs an exception
    /// </summary>
    /// <param name="e">Exception.</param>
    public static void Exception(Exception e) {
      if(e != null)
        UnityEngine.Debug.LogException(e);
      // The message argument is always null here, so exception listeners must handle a null
      // message.
      OnLogException?.Invoke(null, e);
    }

    /// <summary>
    /// Logs a message and an exception on the console
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="e">Exception.</param>
    public static void Exception(string message, Exception e) {
      if(message != null)
        UnityEngine.Debug.LogError(message);
      if(e != null)
        UnityEngine.Debug.LogException(e);
      OnLogException?.Invoke(message, e);
    }

    /// <summary>
    /// Logs a message and an exception on the console, specifying a tag as well
    /// </summary>
    /// <param name="tag">Tag.</param>
    /// <param name="message">Message.</param>
    /// <param name="e">Exception.</param>
    public static void Exception(string tag, string message, Exception e, [CallerMemberName]string memberName = "") {
      if(message != null)
        UnityEngine.Debug.LogError("[" + tag + "] " + memberName + " - " + message);
      if(e != null)
        UnityEngine.Debug.LogException(e);
      // Listeners get the formatted text even when message or e is null.
      OnLogException?.Invoke("[" + tag + "] " + memberName + " - " + message, e);
    }
    #endregion
  }
}
