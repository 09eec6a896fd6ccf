namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	/// <summary>
	/// SNMP version of a sign, numbered as the version field on the wire.
	/// </summary>
	public enum SnmpVersion
	{
		v1 = 0,
		v2c = 1,
		/// <summary>
		/// There is no 2. Keep these numbers, since they are the wire values.
		/// </summary>
		v3 = 3
	}
}
