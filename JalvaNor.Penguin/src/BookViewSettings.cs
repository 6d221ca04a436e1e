/*
 * Exposes reading and narration preferences as static properties grouped under Read and Narration.
 * Most properties forward each get and set straight to SettingsManager.Instance under a fixed
 * string key, so nothing is cached here. IsPaused and CurrentLanguage are plain static fields and
 * are not stored through the manager.
 */
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Source.Managers;

public static class BookViewSettings
{
    /// <summary>
    /// Kept only in memory for the running session. It is not written through SettingsManager like
    /// the properties below.
    /// </summary>
    public static bool IsPaused = false;


    static bool Get(string i)
    {
        return SettingsManager.Instance.GetBooleanSetting(i);
    }

    static void Set(string i, bool value)
    {
        SettingsManager.Instance.SetBooleanSetting(i, value);
    }

    /// <summary>
    /// This overload passes its value argument through as the second argument of GetIntSetting.
    /// Both int properties here pass 0.
    /// </summary>
    static int Get(string i, int value)
    {
        return SettingsManager.Instance.GetIntSetting(i, value);
    }

    static void Set(string i, int value)
    {
        SettingsManager.Instance.SetIntSetting(i, value);
    }


    public static class Read
    {
        public static bool AutoNarrate
        {
            set => Set("corner_read_auto_narration_enabled", value);
            get => Get("corner_read_auto_narration_enabled");
        }

        public static bool AutoPageFlip
        {
            set => Set("corner_read_auto_pageflip_enabled", value);
            get => Get("corner_read_auto_pageflip_enabled");
        }

        public static bool DisplaySubtitles
        {
            set => Set("corner_read_subtitles_enabled", value);
            get => Get("corner_read_subtitles_enabled");
        }

        public static bool UseDyslexiaFont
        {
            set => Set("corner_dyslexia_font_enabled", value);
            get => Get("corner_dyslexia_font_enabled");
        }

         /// <summary>
         /// This is a plain static field. Nothing here links it to CurrentLanguageIndex, so setting
         /// one does not change the other.
         /// </summary>
         public static Language CurrentLanguage;

        public static int CurrentLanguageIndex
        {
            set => Set("corner_read_language", value);
            get => Get("corner_read_language", 0);
        }

    }


    public  static class Narration {
        public static bool UseSlowNarration
        {
            set => Set("corner_narration_use_slow_narration", value);
            get => Get("corner_narration_use_slow_narration");
        }

        public static int HighlightColor
        {
            set => Set("corner_narration_highlight_color", value);
            get => Get("corner_narration_highlight_color", 0);
        }
    }

}
