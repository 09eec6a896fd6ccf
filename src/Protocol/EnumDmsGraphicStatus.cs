/*
 * Graphic entry states, with error = -1 outside the numbered range 1 to 9.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	public enum EnumDmsGraphicStatus
	{
		error = -1,
		notUsed = 1,
		modifying = 2,
		calculatingID = 3,
		readyForUse = 4,
		inUse = 5,
		permanent = 6,
		modifyReq = 7,
		readyForUseReq = 8,
		notUsedReq = 9
	}
}
