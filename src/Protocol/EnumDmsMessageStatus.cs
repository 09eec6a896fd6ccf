namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	/// <summary>
	/// This enumerated object defines the permissible values for this object.
	/// </summary>
	public enum EnumDmsMessageStatus
	{
		/// <summary>
		/// From valid onwards the numbering differs from EnumDmsGraphicStatus, so never cast
		/// between them.
		/// </summary>
		unknown = -1,
		notUsed = 1,
		modifying = 2,
		validating = 3,
		valid = 4,
		error = 5,
		modifyReq = 6,
		validateReq = 7,
		notUsedReq = 8
	}
}
