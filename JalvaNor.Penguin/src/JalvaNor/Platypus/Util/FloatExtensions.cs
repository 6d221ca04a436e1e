namespace JalvaNor.Platypus.Util
{
	public static class FloatExtensions
	{
		/// <summary>
		/// True when min &lt;= value &lt;= max: both ends included (II).
		/// </summary>
		public static bool IsBetweenII(this float value, float min, float max)
		{
			return value >= min && value <= max;
		}
	}
}
