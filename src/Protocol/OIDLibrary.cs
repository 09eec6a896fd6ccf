/*
 * Holds the NTCIP 1203 object identifiers for sign graphics, messages, fonts, control mode,
 * errors, auxiliary I/O and illumination as dotted-decimal constants. They are plain text, so they
 * can be passed straight to the SNMP helpers in Utils, which append an optional memory type and
 * row index before sending.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    /// <summary>
    /// Store all the OID used in the NTCIP 1203 protocol.
    /// </summary>
    public class OIDLibrary
    {
        #region Graphics
        /// <summary>
        /// Constants ending in .0 name a single scalar instance and are complete as they stand,
        /// while the column constants (ending in a column number such as .6.1.3) need a row index
        /// appended before a device will answer for them.
        /// </summary>
        public const string dmsGraphicMaxEntries = "1.3.6.1.4.1.1206.4.2.3.10.1.0";
        public const string dmsGraphicNumEntries = "1.3.6.1.4.1.1206.4.2.3.10.2.0";
        public const string dmsGraphicMaxSize = "1.3.6.1.4.1.1206.4.2.3.10.3.0";
        public const string availableGraphicMemory = "1.3.6.1.4.1.1206.4.2.3.10.4.0";
        /// <summary>
        /// The table root is one arc above the column OIDs that follow (10.6 versus 10.6.1.x), so
        /// on its own it names no readable value.
        /// </summary>
        public const string dmsGraphicTable = "1.3.6.1.4.1.1206.4.2.3.10.6";
        public const string dmsGraphicBlockSize = "1.3.6.1.4.1.1206.4.2.3.10.5.0";
        public const string dmsGraphicStatus = "1.3.6.1.4.1.1206.4.2.3.10.6.1.10";
        public const string dmsGraphicType = "1.3.6.1.4.1.1206.4.2.3.10.6.1.6";
        public const string dmsGraphicWidth = "1.3.6.1.4.1.1206.4.2.3.10.6.1.5";
        public const string dmsGraphicHeight = "1.3.6.1.4.1.1206.4.2.3.10.6.1.4";
        public const string dmsGraphicName = "1.3.6.1.4.1.1206.4.2.3.10.6.1.3";
        /// <summary>
        /// Lies under the 10.7 branch rather than the 10.6 graphic table, so its index suffix is
        /// built separately from the other graphic columns.
        /// </summary>
        public const string dmsGraphicBlockBitmap = "1.3.6.1.4.1.1206.4.2.3.10.7.1.3";
        public const string dmsGraphicID = "1.3.6.1.4.1.1206.4.2.3.10.6.1.7";
        public const string dmsGraphicIndex = "1.3.6.1.4.1.1206.4.2.3.10.6.1.1";
        public const string dmsGraphicNumber = "1.3.6.1.4.1.1206.4.2.3.10.6.1.2";
        public const string dmsGraphicTransparentEnabled = "1.3.6.1.4.1.1206.4.2.3.10.6.1.8";
        public const string dmsGraphicTransparentColor = "1.3.6.1.4.1.1206.4.2.3.10.6.1.9";
        #endregion

        #region Message
        /// <summary>
        /// Message table columns take two index arcs, memory type then message number, which is the
        /// order SetCompleteOid and the setters in Utils append messageMemoryType and oidIndex.
        /// </summary>
        public const string dmsMessageNumber = "1.3.6.1.4.1.1206.4.2.3.5.8.1.2";
        public const string dmsMessageMultiString = "1.3.6.1.4.1.1206.4.2.3.5.8.1.3";
        public const string dmsMessageOwner = "1.3.6.1.4.1.1206.4.2.3.5.8.1.4";
        public const string dmsMessageCRC = ".1.3.6.1.4.1.1206.4.2.3.5.8.1.5";
        public const string dmsMessageBeacon = ".1.3.6.1.4.1.1206.4.2.3.5.8.1.6";
        public const string dmsMessagePixelService = ".1.3.6.1.4.1.1206.4.2.3.5.8.1.7";
        public const string dmsMessageRunTimePriority = "1.3.6.1.4.1.1206.4.2.3.5.8.1.8";
        public const string dmsMessageStatus = "1.3.6.1.4.1.1206.4.2.3.5.8.1.9";
        /// <summary>
        /// Activation and the permanent-message count are scalars, so they are used with no memory
        /// type or index.
        /// </summary>
        public const string dmsActivateMessage = "1.3.6.1.4.1.1206.4.2.3.6.3.0";
        public const string dmsActivateMsgError = "1.3.6.1.4.1.1206.4.2.3.6.17.0";
        public const string dmsNumPermanentMsg = "1.3.6.1.4.1.1206.4.2.3.5.1.0";
        #endregion

        # region Font
        /// <summary>
        /// The font count is a scalar; the name and height columns below it need a font row index
        /// appended.
        /// </summary>
        public const string dmsNumFonts = "1.3.6.1.4.1.1206.4.2.3.3.1.0";
        public const string dmsFontName = "1.3.6.1.4.1.1206.4.2.3.3.2.1.3";
        public const string dmsFontHeight = "1.3.6.1.4.1.1206.4.2.3.3.2.1.4";
        #endregion

        public const string dmsControlMode = "1.3.6.1.4.1.1206.4.2.3.6.1.0";
        public const string dmsMessageTimeRemaining = "1.3.6.1.4.1.1206.4.2.3.6.4.0";
        public const string shortErrorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.1.0";
        public const string dmsPixelFailureTestRows = "1.3.6.1.4.1.1206.4.2.3.9.7.19.0";
        public const string dmsPixelFailureMessageRows = "1.3.6.1.4.1.1206.4.2.3.9.7.20.0";
        public const string auxIOv2PortValue = "1.3.6.1.4.1.1206.4.2.6.7.3.1.5.3.1";
        public const string dmsIllumControl = "1.3.6.1.4.1.1206.4.2.3.7.1.0";
        public const string dmsIllumManLevel = "1.3.6.1.4.1.1206.4.2.3.7.6.0";
    }
}
