// Stands in for Unity's legacy device location API: the stand-in device has no GPS, so starting the service fails.
namespace UnityEngine
{
	public enum LocationServiceStatus
	{
		Stopped,
		Initializing,
		Running,
		Failed
	}

	public struct LocationInfo
	{
		public float latitude;
		public float longitude;
	}

	public static class iPhoneSettings
	{
		static LocationServiceStatus ms_status = LocationServiceStatus.Stopped;

		public static LocationServiceStatus locationServiceStatus
		{
			get { return ms_status; }
		}

		// the user has not allowed location
		public static bool locationServiceEnabledByUser
		{
			get { return false; }
		}

		public static void StartLocationServiceUpdates()
		{
			ms_status = LocationServiceStatus.Failed;
		}

		public static void StopLocationServiceUpdates()
		{
			ms_status = LocationServiceStatus.Stopped;
		}
	}

	public static class iPhoneInput
	{
		// no fix was ever had
		public static LocationInfo lastLocation
		{
			get { return new LocationInfo(); }
		}
	}
}
