// Stand-in for the Branch SDK (deep links): a session that starts at once with no link behind it, and tracking that can be switched off.
using System.Collections.Generic;

public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);

public class Branch
{
	static bool s_TrackingDisabled;

	public static void setTrackingDisabled(bool value)
	{
		s_TrackingDisabled = value;
	}

	/// <summary>The app was not opened from a link: the callback gets no parameters and no error.</summary>
	public static void initSession(BranchCallbackWithParams callback)
	{
		callback?.Invoke(new Dictionary<string, object>(), null);
	}
}
