namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	/// <summary>
	/// dmsGraphicTransparentEnabled: whether the transparent colour is used.
	/// </summary>
	public enum EnumDmsGraphicTransparent
	{
		/// <summary>
		/// Only 0 is named. Any other cast number has no member.
		/// </summary>
		disabled = 0
	}
}
