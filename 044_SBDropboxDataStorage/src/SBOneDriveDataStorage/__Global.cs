using System;
namespace SBOneDriveDataStorage
{
	public class __Global
	{
		/// <summary>
		/// Unknown text gives false and odtUnknown.
		/// </summary>
		internal static bool TryStrToDriveType(string S, out TSBOneDriveDriveType DriveType)
		{
			if (SBStrUtils.__Global.StringEquals(S, "personal", true))
				DriveType = TSBOneDriveDriveType.odtPersonal;
			else if (SBStrUtils.__Global.StringEquals(S, "business", true))
				DriveType = TSBOneDriveDriveType.odtBusiness;
			else if (SBStrUtils.__Global.StringEquals(S, "documentLibrary", true))
				DriveType = TSBOneDriveDriveType.odtGroup;
			else
			{
				DriveType = TSBOneDriveDriveType.odtUnknown;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unknown text gives false and odqUnknown.
		/// </summary>
		internal static bool TryStrToQuotaState(string S, out TSBOneDriveQuotaState State)
		{
			if (SBStrUtils.__Global.StringEquals(S, "normal", true))
				State = TSBOneDriveQuotaState.odqNormal;
			else if (SBStrUtils.__Global.StringEquals(S, "nearing", true))
				State = TSBOneDriveQuotaState.odqNearing;
			else if (SBStrUtils.__Global.StringEquals(S, "critical", true))
				State = TSBOneDriveQuotaState.odqCritical;
			else if (SBStrUtils.__Global.StringEquals(S, "exceeded", true))
				State = TSBOneDriveQuotaState.odqExceeded;
			else
			{
				State = TSBOneDriveQuotaState.odqUnknown;
				return false;
			}
			return true;
		}

		/// <summary>
		/// An ISO 8601 time such as "2026-12-14T10:00:00Z"; text that does not parse gives false
		/// and the empty date.
		/// </summary>
		internal static bool TryOneDriveStrToDateTime(string S, out DateTime DT)
		{
			try
			{
				DT = SBUtils.__Global.ISO8601TimeToDateTime(S);
				return true;
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				DT = SBUtils.__Global.EmptyDateTime();
				return false;
			}
		}
	}
}
