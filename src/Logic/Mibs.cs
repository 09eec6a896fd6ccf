namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic 
{ 
    /// <summary>
    /// Holds SNMP OID strings as public constants. Because they are const, their values are
    /// compiled into every assembly that uses them, so a change here needs those callers rebuilt
    /// too. Constants ending in ".0" are scalar instances and are read as they stand. Table column
    /// OIDs without a suffix, such as strOID_dmsMessageCRC, are passed with a memory type and a row
    /// number that the utility call appends. strOID_dmsMessageMultiStringCurrentBuffer and
    /// strOID_dmsMessageRunTimePriorityCurrentBuffer already carry a full row instance, so nothing
    /// must be appended to them.
    /// </summary>
    public class Mibs 
    {

        //OIDs

        //General
        /// <summary>
        /// OID of system shortErrorStatus
        /// </summary>
        public const string strOID_shortErrorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.1.0";
        /// <summary>
        /// OID of DMS number of power supply rows
        /// </summary>
        public const string strOID_dmsPowerNumRows = "1.3.6.1.4.1.1206.4.2.3.9.7.12.0";
        /// <summary>
        /// OID of System HVAC/Climate Control Rows
        /// </summary>
        public const string strOID_dmsClimateCtrlNumRows = "1.3.6.1.4.1.1206.4.2.3.9.7.16.0";
        /// <summary>
        /// OID of DMS number of Temperature Sensor
        /// </summary>
        public const string strOID_dmsTempSensorNumRows = "1.3.6.1.4.1.1206.4.2.3.9.7.35.0";
        /// <summary>
        /// OID of dmsLightSensorNumRows
        /// </summary>
        public const string strOID_dmsLightSensorNumRows = "1.3.6.1.4.1.1206.4.2.3.9.7.29.0";
        /// <summary>
        /// OID of dmsHumiditySensorNumRows
        /// </summary>
        public const string strOID_dmsHumiditySensorNumRows = "1.3.6.1.4.1.1206.4.2.3.9.7.32.0";
        
        //Status
        /// <summary>
        /// OID of DMS Cabinet Door Open?
        /// </summary>
        public const string strOID_dmsStatDoorOpen = "1.3.6.1.4.1.1206.4.2.3.9.6.0";
        /// <summary>
        /// OID of Illumination/Brightness Control
        /// </summary>
        public const string strOID_dmsIllumControl = "1.3.6.1.4.1.1206.4.2.3.7.1.0";
        /// <summary>
        /// OID of Illumination/Brightness Manual Level
        /// </summary>
        public const string strOID_dmsIllumManLevel = "1.3.6.1.4.1.1206.4.2.3.7.6.0";
        /// <summary>
        /// OID of Illumination/Brightness Brightness Level Status
        /// </summary>
        public const string strOID_dmsIllumBrightLevelStatus = "1.3.6.1.4.1.1206.4.2.3.7.5.0";
        /// <summary>
        /// OID of control mode
        /// </summary>
        public const string strOID_dmsControlMode = "1.3.6.1.4.1.1206.4.2.3.6.1.0";
        /// <summary>
        /// OID of Controller Error Status
        /// </summary>
        public const string strOID_dmsControllerErrorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.10.0";
        /// <summary>
        /// OID of Multi String for Current Message in Buffer
        /// </summary>
        public const string strOID_dmsMessageMultiStringCurrentBuffer = "1.3.6.1.4.1.1206.4.2.3.5.8.1.3.5.1";
        /// <summary>
        /// OID of Current Priority in Buffer
        /// </summary>
        public const string strOID_dmsMessageRunTimePriorityCurrentBuffer = "1.3.6.1.4.1.1206.4.2.3.5.8.1.8.5.1";
        /// <summary>
        /// OID of Time remaining before Next Message begins, in seconds
        /// OID=0 -> infinite run time
        /// </summary>
        public const string strOID_dmsMessageTimeRemaining = "1.3.6.1.4.1.1206.4.2.3.6.4.0";
        /// <summary>
        /// OID of Free space available for message tables of “autoflash” type ‘3’ and ‘4’.
        /// It is the size in bytes
        /// </summary>
        public const string strOID_dmsFreeChangeableMemory = "1.3.6.1.4.1.1206.4.2.3.5.4.0";
        /// <summary>
        /// OID of Max number of entries in changeable message table (type ‘3’,‘4’ and ‘5’)
        /// </summary>
        public const string strOID_dmsMaxChangeableMsg = "1.3.6.1.4.1.1206.4.2.3.5.3.0";
        /// <summary>
        /// OID of Max number of entries in permanent message table (type ‘1’).
        /// maxNumberOfMessages = numPermanentMessages + numChangeableMessages + 1
        /// </summary>
        public const string strOID_dmsNumPermanentMsg = "1.3.6.1.4.1.1206.4.2.3.5.1.0";
        /// <summary>
        /// OID of Type of memory where message is stored
        /// </summary>
        public const string strOID_dmsMessageMemoryType = "1.3.6.1.4.1.1206.4.2.3.5.8.1.1";
        /// <summary>
        /// OID of Message Number Read-only Oid. Read count + index to determine message number
        /// </summary>
        public const string strOID_dmsMessageNumber = "1.3.6.1.4.1.1206.4.2.3.5.8.1.2";
        /// <summary>
        /// OID of Message status
        /// </summary>
        public const string strOID_dmsMessageStatus = "1.3.6.1.4.1.1206.4.2.3.5.8.1.9";
        /// <summary>
        /// OID of MultiString of the Current message in buffer
        /// </summary>
        public const string strOID_dmsMessageMultiString = "1.3.6.1.4.1.1206.4.2.3.5.8.1.3";
        /// <summary>
        /// OID of Message Owner
        /// </summary>
        public const string strOID_dmsMessageOwner = "1.3.6.1.4.1.1206.4.2.3.5.8.1.4";
        /// <summary>
        /// OID of Message Priority
        /// </summary>
        public const string strOID_dmsMessageRunTimePriority = "1.3.6.1.4.1.1206.4.2.3.5.8.1.8";
        /// <summary>
        /// OID of CRC of the current message in buffer
        /// </summary>
        public const string strOID_dmsMessageCRC = "1.3.6.1.4.1.1206.4.2.3.5.8.1.5";
        /// <summary>
        /// OID of Beacon Activation of the Current Message
        /// 0 – beacons off. | 1 - beacons on
        /// </summary>
        public const string strOID_dmsMessageBeacon = "1.3.6.1.4.1.1206.4.2.3.5.8.1.6";
        /// <summary>
        /// OID Pixel Service. Status of pixels on/off
        /// 0 – Pixel service off | 1 - Pixel service on
        /// </summary>
        public const string strOID_dmsMessagePixelService = "1.3.6.1.4.1.1206.4.2.3.5.8.1.7";
        /// <summary>
        /// OID of Message Activation Code. Read for the DMS response, Write for sending the message to display
        /// </summary>
        public const string strOID_dmsActivateMessage = "1.3.6.1.4.1.1206.4.2.3.6.3.0";
        /// <summary>
        /// OID of Maximum Number of graphic entries
        /// </summary>
        public const string strOID_dmsGraphicMaxEntries = "1.3.6.1.4.1.1206.4.2.3.10.1.0";
        /// <summary>
        /// OID of Graphic Table
        /// </summary>
        public const string strOID_dmsGraphicTable = "1.3.6.1.4.1.1206.4.2.3.10.6";
        /// <summary>
        /// OID of Graphic Size of the Block for each Graphic Block Bitmap
        /// </summary>
        public const string strOID_dmsGraphicBlockSize = "1.3.6.1.4.1.1206.4.2.3.10.5.0";
        /// <summary>
        /// OID of Graphic Status: Graphic error status. Requires more integration to lookup error status values. As of now, anything other than 0 correlates with error.
        /// </summary>
        public const string strOID_dmsGraphicStatus = "1.3.6.1.4.1.1206.4.2.3.10.6.1.10";
        /// <summary>
        /// OID of Graphic Type: Ex. single color, bi-color, tri-color, 8 bit, etc.
        /// </summary>
        public const string strOID_dmsGraphicType = "1.3.6.1.4.1.1206.4.2.3.10.6.1.6";
        /// <summary>
        /// OID of Graphic Width in pixels
        /// </summary>
        public const string strOID_dmsGraphicWidth = "1.3.6.1.4.1.1206.4.2.3.10.6.1.5";
        /// <summary>
        /// OID of Graphic Height in pixels
        /// </summary>
        public const string strOID_dmsGraphicHeight = "1.3.6.1.4.1.1206.4.2.3.10.6.1.4";
        /// <summary>
        /// OID of Graphic given name
        /// </summary>
        public const string strOID_dmsGraphicName = "1.3.6.1.4.1.1206.4.2.3.10.6.1.3";
        /// <summary>
        /// OID of Graphic Block Bitmap: The set of bytes that makeup the actual graphic
        /// </summary>
        public const string strOID_dmsGraphicBlockBitmap = "1.3.6.1.4.1.1206.4.2.3.10.7.1.3";
        /// <summary>
        /// OID of Graphic CRC - Random/unique ID generated by the sign upon upload. This value is used to reference the graphic within the message string when using tags or multi-string.
        /// </summary>
        public const string strOID_dmsGraphicID = "1.3.6.1.4.1.1206.4.2.3.10.6.1.7";
        /// <summary>
        /// OID of Graphic Index Number of the graphic table row.
        /// </summary>
        public const string strOID_dmsGraphicIndex = "1.3.6.1.4.1.1206.4.2.3.10.6.1.1";
        /// <summary>
        /// OID of Graphic Number requesting this location for the graphic. Used by host system to determine if given row is free to use and differ which entries are being used by host system operator vs. this adapters temp upload process
        /// </summary>
        public const string strOID_dmsGraphicNumber = "1.3.6.1.4.1.1206.4.2.3.10.6.1.2";
        /// <summary>
        /// OID of Graphic Transparent enabled: Bit-mapped flags of handling of the graphic-defined transparent color for the graphic. Bit 0: Defines whether the sign displays the graphic object in a set way for all signs or if each sign defines the mapping of the colors to pixels independent of the other signs.
        /// </summary>
        public const string strOID_dmsGraphicTransparentEnabled = "1.3.6.1.4.1.1206.4.2.3.10.6.1.8";
        /// <summary>
        /// OID of Graphic Transparent Color: Is the index within the color mapping table for the color that shall be used for transparency (if enabled in the transparency flag)
        /// </summary>
        public const string strOID_dmsGraphicTransparentColor = "1.3.6.1.4.1.1206.4.2.3.10.6.1.9";

        /// <summary>
        /// This table identifies light Sensors attached to the DMS that have ambient light level measurement capabilities. The numRows describes the number of elements in this table.
        /// </summary>
        public const string strOID_dmsLightSensorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.30.1.4.";

        /// <summary>
        /// The sensor and climate table constants end in a dot, so the row index is appended
        /// directly with no separator. For example, strOID_dmsTempSensorCurrentReading + "2" gives
        /// "...9.7.36.1.3.2". Adding another "." would produce an empty arc.
        /// </summary>
        public const string strOID_dmsTempSensorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.36.1.8.";
        public const string strOID_dmsTempSensorDescription = ".1.3.6.1.4.1.1206.4.2.3.9.7.36.1.2.";
        /// <summary>
        /// The reading and both thresholds are columns of the same row. One sensor therefore uses
        /// the same appended index for all three.
        /// </summary>
        public const string strOID_dmsTempSensorCurrentReading = "1.3.6.1.4.1.1206.4.2.3.9.7.36.1.3.";
        public const string strOID_dmsTempSensorHighWarningTemperature = "1.3.6.1.4.1.1206.4.2.3.9.7.36.1.4.";
        public const string strOID_dmsTempSensorHighCriticalTemperature = "1.3.6.1.4.1.1206.4.2.3.9.7.36.1.6.";
        /// <summary>
        /// The row indexes here run up to the value read from strOID_dmsClimateCtrlNumRows.
        /// </summary>
        public const string strOID_dmsClimateCtrlErrorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.17.1.4.";
        /// <summary>
        /// The row indexes here run up to the value read from strOID_dmsHumiditySensorNumRows.
        /// </summary>
        public const string strOID_dmsHumiditySensorStatus = "1.3.6.1.4.1.1206.4.2.3.9.7.33.1.4.";

        /// <summary>
        /// These two are scalar instances ending in ".0". They give row counts and take no index.
        /// </summary>
        public const string strOID_dmsPixelFailureTestRows = "1.3.6.1.4.1.1206.4.2.3.9.7.19.0";
        public const string strOID_dmsPixelFailureMessageRows = "1.3.6.1.4.1.1206.4.2.3.9.7.20.0";

        /// <summary>
        /// OID of the component. Returns the last message activation error code
        /// </summary>
        public const string strOID_dmsActivateMsgError = "1.3.6.1.4.1.1206.4.2.3.6.17.0";
        /// <summary>
        /// OID of Sign Width - Returns the pixel width in columns of the entire DMS.
        /// </summary>
        public const string strOID_getSignMaxWidth = "1.3.6.1.4.1.1206.4.2.3.2.4.0";
        /// <summary>
        /// OID of Sign Max Height - Returns the pixel Height in rows of the entire DMS.
        /// </summary>
        public const string strOID_getSignMaxHeight = "1.3.6.1.4.1.1206.4.2.3.2.3.0";
    }
}
