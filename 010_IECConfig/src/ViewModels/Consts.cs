namespace IECConfig.ViewModels
{
	/// <summary>
	/// Values prepared for contributions expecting standard IEC values
	/// </summary>
	public struct Consts
	{
		/// <summary>
		/// These are mutable static fields, so any change made at runtime is seen by all users.
		/// </summary>
		public static string MeaType = "100";
		public static string AnalogResources = "%$.Resources.Analog.0%";
	}
}
