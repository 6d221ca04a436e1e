using JalvaNor.Platypus.Localisation;

/// <summary>
/// Store file size numeric value and measurement unit.
/// </summary>
public class FileSize
{
    /// <summary>
    /// Measurement unit names keys.
    /// </summary>
    static string[] unitNameKeysList = new string[]
    {
        "filesize.bytes",
        "filesize.kb",
        "filesize.mb",
        "filesize.gb",
        "filesize.tb"
    };


    /// <summary>
    /// Format file size to better match with the size.
    /// </summary>
    /// <param name="size">Size in bytes.</param>
    /// <returns></returns>
    public static string Format(long size)
    {
        var unitIndex = 0;
        var sizeToFormat = (double)size;

        // Determine unit index.
        while (sizeToFormat >= 1024 && unitIndex < unitNameKeysList.Length - 1)
        {
            unitIndex++;
            // Example: 1536 bytes gives 1.5 with "filesize.kb"; "0.##" drops trailing zeros, so
            // 2048 gives "2".
            sizeToFormat = sizeToFormat / 1024;
        }

        // Build output size string.
        return string.Format(LanguageManager.Instance.GetLocalisedString(unitNameKeysList[unitIndex]), string.Format("{0:0.##}", sizeToFormat));
    }
}
