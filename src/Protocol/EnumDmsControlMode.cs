namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	/// <summary>
	/// This enumerated data object defines the control modes for the sign.
	/// </summary>
	public enum EnumDmsControlMode
	{
		/// <summary>
		/// Values 1 and 3 have no member. Unknown is -1.
		/// </summary>
		unknown = -1,
		local = 2,
		central = 4,
		centralOverride = 5
	}
}
