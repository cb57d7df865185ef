namespace SBHTTPSConstants
{
	public static class __Global
	{
		/// <summary>
		/// Day names of RFC 1123 dates, Monday first (HTTP dates index them by ISO weekday - 1).
		/// </summary>
		public static readonly string[] WkDays = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
		/// <summary>
		/// Full day names of RFC 850 dates, in the same order.
		/// </summary>
		public static readonly string[] WeekDays = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
		public static readonly string[] Months = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
	}

	public enum TSBHTTPVersion
	{
		hvHTTP10,
		hvHTTP11
	}
}
