namespace ilAppSettings
{
	public static class AppSettings
	{
		/// <summary>Text height of a bar's dimension texts, in metres.</summary>
		public static double RebarElmntDimTextHeight = 0.05;
	}
}
