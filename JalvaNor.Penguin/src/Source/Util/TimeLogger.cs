/*
 * Builds a tab-separated timing table. The stopwatch starts on construction, and each SetTiming
 * appends the tag, the seconds since the previous mark and the total seconds. Complete stops the
 * watch and returns the text with a final total.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace JalvaNor.Penguin.Source.Util
{
	public class TimeLogger
	{
		private readonly Stopwatch stopwatch;
		/// <summary>
		/// nl-BE formatting writes decimals with a comma, for example 1,25.
		/// </summary>
		private readonly CultureInfo cultureInfo = CultureInfo.GetCultureInfo("nl-BE");
		private readonly StringBuilder timings;
		private double lastTime;

		public TimeLogger()
		{
			stopwatch = new Stopwatch();
			stopwatch.Start();
			timings = new StringBuilder();
			timings.AppendLine("Timings");
			timings.AppendLine("tag\tduration\ttotal");
		}

		public void SetTiming(string tag)
		{
			timings.AppendLine(tag + "\t" + (stopwatch.Elapsed.TotalSeconds - lastTime).ToString(cultureInfo) + "\t" + stopwatch.Elapsed.TotalSeconds.ToString(cultureInfo));
			lastTime = stopwatch.Elapsed.TotalSeconds;
		}

		public string Complete()
		{
			stopwatch.Stop();
			timings.AppendLine("Completed at " + stopwatch.Elapsed.TotalSeconds.ToString(cultureInfo));
			return timings.ToString();
		}
	}
}
