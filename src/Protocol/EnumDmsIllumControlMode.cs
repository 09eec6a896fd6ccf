namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	/// <summary>
	/// This enumerated data object defines the levels at which the sign is illuminated, arranged in order of decreasing priority. If a given mode is not supported, the sign shall revert to the next supported mode. If multiple modes are supported, only the mode with the highest priority shall be supported at any one time.
	/// </summary>
	public enum EnumDmsIllumControlMode 
	{
		/// <summary>
		/// Unknown is -1 and zero has no member, so a default value matches no mode.
		/// </summary>
		unknown = -1,
		other = 1,
		photocell = 2,
		timer = 3,
		manual = 4,
		manualDirect = 5,
		manualIndexed = 6
	}
}
