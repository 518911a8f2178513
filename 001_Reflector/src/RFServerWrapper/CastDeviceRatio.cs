namespace RFServerWrapper
{
	/// <summary>
	/// The screen ratio a device frame is made for. The values are the cast bits of RFWinClientDeviceType:
	/// a Cast (Android) sender reports its screen ratio through one of them, and the Android frames are made
	/// once per ratio. R4096 (RFWinClientDeviceCastUnknown) marks a frame made for whatever ratio its device has.
	/// </summary>
	public enum CastDeviceRatio : ulong
	{
		/// <summary>
		/// Each value is the matching RFWinClientDeviceType cast bit, so a ratio and the cast
		/// device type it came from share one number.
		/// </summary>
		R4096 = (ulong)RFWinClientDeviceType.RFWinClientDeviceCastUnknown,
		R8192 = (ulong)RFWinClientDeviceType.RFWinClientDeviceCast4_3,
		R16384 = (ulong)RFWinClientDeviceType.RFWinClientDeviceCast3_2,
		R32768 = (ulong)RFWinClientDeviceType.RFWinClientDeviceCast16_9,
		R65536 = (ulong)RFWinClientDeviceType.RFWinClientDeviceCast16_10,
		R131072 = (ulong)RFWinClientDeviceType.RFWinClientDeviceCast5_3,

		// The other names the code uses for the same ratios.
		// The 18.5:9, 18:9 and 64:45 senders each have the one frame of their device (Galaxy S8, Pixel 2XL, Pixel C).
		Default = R4096,
		/// <summary>
		/// These aliases share the value of R4096, so a switch can give only one of them per case,
		/// and ToString may print any of the names.
		/// </summary>
		None = R4096,
		r1x1 = R4096,
		CastDeviceRatioUnknown = R4096,
		CastDeviceRatio18_5_9 = R4096,
		FourThree = R8192,
		CastDeviceRatio4_3 = R8192,
		ThreeTwo = R16384,
		CastDeviceRatio3_2 = R16384,
		SixteenNine = R32768,
		CastDeviceRatio16_9 = R32768,
		SixteenTen = R65536,
		CastDeviceRatio16_10 = R65536,
		FiveThree = R131072,
		CastDeviceRatio5_3 = R131072,
	}
}
