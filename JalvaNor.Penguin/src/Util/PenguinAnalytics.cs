using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Views;

namespace JalvaNor.Penguin.Util {

  /// <summary>
  /// The app's analytics events. No analytics service is reachable, so every event is built from
  /// the data the caller passes and written to the log, for example
  /// "[PenguinAnalytics] Custom - draw_share {type=save}".
  /// </summary>
  public static class PenguinAnalytics {

    private const string TAG = "PenguinAnalytics";

    private static bool isInitialized;

    /// <summary>
    /// The moment each view was shown, until it is hidden again.
    /// </summary>
    private static readonly Dictionary<View, DateTime> viewStartTimes = new Dictionary<View, DateTime>();

    /// <summary>
    /// Games played in this session; BaseSceneScript resets it after a long pause.
    /// </summary>
    public static int GameSessions { get; set; }

    /// <summary>
    /// Library QR codes scanned one after another; BackFlipView restarts the count when the last
    /// scan is more than 30 minutes ago.
    /// </summary>
    public static int ConsecutiveQRLibraryScans { get; set; }

    public static DateTime LastQRLibraryScan { get; set; }

    /// <summary>
    /// Completes at once: there is no analytics service to connect to. Repeated calls do nothing.
    /// </summary>
    public static Task Initialize() {
      if (!isInitialized) {
        isInitialized = true;
        PLog.Info(TAG, "Analytics events are written to the log only.", "Initialize");
      }
      return Task.FromResult(true);
    }

    /// <summary>
    /// Logs one event with its data, the data's keys sorted.
    /// </summary>
    public static void Custom(string eventName, Dictionary<string, object> eventData = null) {
      string data = "";
      if (eventData != null && eventData.Count > 0) {
        data = " {" + string.Join(", ", eventData.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "}";
      }
      PLog.Info(TAG, eventName + data, "Custom");
    }

    /// <summary>
    /// The data that identifies a catalog item in an event. Callers add their own entries, so a
    /// new dictionary is returned each time; a null item gives an empty one.
    /// </summary>
    public static Dictionary<string, object> GetCatalogItemAnalyticsData(WapitiCatalogItem item) {
      var data = new Dictionary<string, object>();
      if (item == null) {
        return data;
      }
      data.Add("product_key", item.ProductKey);
      data.Add("update_key", item.UpdateKey);
      data.Add("title", item.Title);
      data.Add("book_type", item.BookType.ToString());
      data.Add("locale", item.Locale?.ToString());
      data.Add("version", item.Version?.ToString());
      return data;
    }

    /// <summary>
    /// Subscribed to ViewController.OnShowView.
    /// </summary>
    public static void StartTrackingView(View view) {
      if (view == null) {
        return;
      }
      viewStartTimes[view] = DateTime.Now;
      Custom("view_show", new Dictionary<string, object> { { "view", view.GetType().Name } });
    }

    /// <summary>
    /// Subscribed to ViewController.OnHideView; logs how many seconds the view was shown.
    /// </summary>
    public static void StopTrackingView(View view) {
      if (view == null) {
        return;
      }
      var eventData = new Dictionary<string, object> { { "view", view.GetType().Name } };
      DateTime start;
      if (viewStartTimes.TryGetValue(view, out start)) {
        viewStartTimes.Remove(view);
        eventData.Add("seconds", Math.Round((DateTime.Now - start).TotalSeconds, 1));
      }
      Custom("view_hide", eventData);
    }
  }
}
