namespace Licensing
{
	public enum Feature { CopyMsrmnt, DrgnTools }

	/// <summary>No licence is installed and none is made: every feature is refused.</summary>
	public static class LicenseController
	{
		public static Feature CopyMsrmnt { get { return Feature.CopyMsrmnt; } }
		public static Feature DrgnTools { get { return Feature.DrgnTools; } }

		public static bool FeatureSupported(Feature feature)
		{
			return false;
		}
	}
}
