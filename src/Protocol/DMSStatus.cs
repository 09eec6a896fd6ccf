/*
 * Reads the sign's short error status over SNMP and splits the integer into named boolean flags.
 * GetDmsModuleDiagnosticStatus wraps that result in a container and turns any exception into null.
 * ActivateMessage in DMSMessage reads the message-error flag from it to decide whether to resend.
 */
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public class DMSStatus : IDMSStatus
    {
        private readonly IUtils utils;
        public DMSStatus(IUtils utils) 
        {
			this.utils = utils ?? throw new ArgumentNullException(nameof(utils));
        }


        /// <summary>
        /// Returns null only if GetDmsShortErrorStatus throws. A null short status, from a timeout
        /// or a bad reply, comes back inside a non-null container.
        /// </summary>
        public DmsModuleDiagnosticStatus GetDmsModuleDiagnosticStatus(string moduleUri, SnmpVersion snmpVersion, string readCommunity, out bool timeout)
        {
            DmsModuleDiagnosticStatus dmsModStat = new DmsModuleDiagnosticStatus();

            timeout = false;

            try
            {
                dmsModStat.dmsShortErrorStatus = GetDmsShortErrorStatus(moduleUri, snmpVersion, readCommunity, out timeout);
            }
            catch (Exception)
            {
                dmsModStat = null;
            }

            return dmsModStat;
        }
        /// <summary>
        /// Reads shortErrorStatus with GetOIDs and returns null when the reply is null, timed out,
        /// null-valued or not an integer. Callers must check for null before reading any flag.
        /// </summary>
        public DMSShortErrorStatus GetDmsShortErrorStatus(string moduleUri, SnmpVersion snmpVersion, string readCommunity, out bool timeout)
        {
            DMSShortErrorStatus dmsStatus = new DMSShortErrorStatus();

            int iShortErrorStatusValue = -1;


            List<string> oidList = new List<string>();
            oidList.Add(OIDLibrary.shortErrorStatus);

            Dictionary<string, string> valuesFromSign;

            this.utils.GetOIDs(moduleUri, snmpVersion, readCommunity, oidList,null,null,out valuesFromSign, out timeout);

            if (valuesFromSign == null)
            {
                return null;
            }
            if (timeout) { return null; }
            try {

                // A missing key throws here and is swallowed. The TryParse line below indexes the
                // same key, though, and throws KeyNotFoundException to the caller.
                if (valuesFromSign[OIDLibrary.shortErrorStatus] == null)
                {
                    return null;
                }
            }catch(Exception) { }
            if (!int.TryParse(valuesFromSign[OIDLibrary.shortErrorStatus], out iShortErrorStatusValue))
            {
                return null;
            }

            // Each flag tests one power-of-two bit. For example, a value of 130 (128 + 2) sets
            // only isMessageErrorIncluded and isCommunicationsErrorIncluded.
            dmsStatus.isCommunicationsErrorIncluded = (iShortErrorStatusValue & 2) != 0;
            dmsStatus.isAttachedDeviceErrorIncluded = (iShortErrorStatusValue & 8) != 0;
            dmsStatus.isLampErrorIncluded = (iShortErrorStatusValue & 16) != 0;
            dmsStatus.isPixelErrorIncluded = (iShortErrorStatusValue & 32) != 0;
            dmsStatus.isPhotocellErrorIncluded = (iShortErrorStatusValue & 64) != 0;
            dmsStatus.isMessageErrorIncluded = (iShortErrorStatusValue & 128) != 0;
            dmsStatus.isControllerErrorIncluded = (iShortErrorStatusValue & 256) != 0;
            dmsStatus.isTemperatureWarningIncluded = (iShortErrorStatusValue & 512) != 0;
            dmsStatus.isClimateControlSystemErrorIncluded = (iShortErrorStatusValue & 1024) != 0;
            dmsStatus.isCriticalTemperatureErrorIncluded = (iShortErrorStatusValue & 2048) != 0;
            dmsStatus.isDrumSignRotorErrorIncluded = (iShortErrorStatusValue & 4096) != 0;
            dmsStatus.isDoorOpenWarningIncluded = (iShortErrorStatusValue & 8192) != 0;
            dmsStatus.isHumidityWarningIncluded = (iShortErrorStatusValue & 16384) != 0;

            return dmsStatus;
        }
    }

    public class DmsModuleDiagnosticStatus : IDmsModuleDiagnosticStatus
    {
        public DMSShortErrorStatus dmsShortErrorStatus { get; set; }
    }

    /// <summary>
    /// Holds the flags filled by GetDmsShortErrorStatus; every flag defaults to false.
    /// </summary>
    public class DMSShortErrorStatus
    {
        public bool isCommunicationsErrorIncluded = false;
        public bool isAttachedDeviceErrorIncluded = false;
        public bool isLampErrorIncluded = false;
        public bool isPixelErrorIncluded = false;
        public bool isPhotocellErrorIncluded = false;
        public bool isMessageErrorIncluded = false;
        public bool isControllerErrorIncluded = false;
        public bool isTemperatureWarningIncluded = false;
        public bool isClimateControlSystemErrorIncluded = false;
        public bool isCriticalTemperatureErrorIncluded = false;
        public bool isDrumSignRotorErrorIncluded = false;
        public bool isDoorOpenWarningIncluded = false;
        public bool isHumidityWarningIncluded = false;
        public int iShortErrorStatus = -1;
    }
}
