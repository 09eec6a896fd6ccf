namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	/// <summary>
	/// This enumerated data object specifies the cause of a dmsActivateMsgError value. Value 'noError' indicates that the most recent attempt to activate a message succeeded. Value 'other' indicates that the reason for a failure to activate a message does not match any of the defined enumerations. Value 'priority' indicates that the requested priority of the message to be activated is either too high for its associated message owner, or too low in the case of a protected message already defined. Value 'syntaxMULTI' indicates that a syntax error exists within the MULTI string of the message to be activated or a message exceeded the sign size. Value 'any of message status error value' indicates that the object status of the message to be activated is in error. Value 'messageMemoryType' indicates that the message memory type of the message to be activated is blank. Value 'messageNumber' indicates that a messageNumber in the tuple is out of range,or does not refer to an implemented table entry. Value 'messageCRC' indicates that a message CRC required for the operation does not match the current value for the referenced message. Value 'localMode' indicates that a message set through DMS-MIB has been rejected because the sign is operating in local mode.  Value 'centralMode' indicates that a message set through DMS-MIB has been rejected because the sign is operating in central mode. Value 'centralOverrideMode' indicates that a message activated locally via the NTCIP DMS-MIB while the sign is in central override mode has been rejected.
	/// </summary>
	public enum EnumDmsActivateMsgError
	{
		/// <summary>
		/// Numbering starts at 1 to follow the protocol. Zero is no member, so a default value
		/// matches no known cause.
		/// </summary>
		other = 1,
		/// <summary>
		/// Called noError in the summary. It is the only value meaning success, and it is 2, not
		/// zero.
		/// </summary>
		none = 2,
		priority = 3,
		/// <summary>
		/// The summary's "any of message status error value" case.
		/// </summary>
		messageStatus = 4,
		messageMemoryType = 5,
		messageNumber = 6,
		messageCRC = 7,
		syntaxMULTI = 8,
		localMode = 9,
		centralMode = 10,
		centralOverrideMode = 11
	}
}
