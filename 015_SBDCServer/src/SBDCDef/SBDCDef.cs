namespace SBDCDef
{
	public class __Global
	{
		/// <summary>
		/// The one shared request factory, created on first use.
		/// </summary>
		public static TElDCRequestFactory DefaultDCRequestFactory()
		{
			if (G_Factory == null)
				G_Factory = new TElDCRequestFactory();
			return G_Factory;
		}

		internal static TElDCRequestFactory G_Factory = null;
	}
}
