namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	/// <summary>
	/// dmsGraphicType: the colour scheme of a graphic.
	/// </summary>
	public enum EnumDmsGraphicType
	{
		/// <summary>
		/// Only scheme 4 is named. Other cast numbers have no member.
		/// </summary>
		_24_bit_colour_image = 4
	}
}
