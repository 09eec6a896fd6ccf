/*
 * Reads the sign's control mode and writes heating, illumination mode and manual illumination
 * level through the injected IUtils. Each setter passes its value to SetOID_Int as both the value
 * and the expected value. No setter throws: exceptions are swallowed, SetHeatingSystem then
 * returns false and the illumination setters return nothing.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
    public class DMSSignControl : IDMSSignControl
    {
        private readonly IUtils utils;
        public DMSSignControl(IUtils utils) 
        {
			this.utils = utils ?? throw new ArgumentNullException(nameof(utils));
        }
                
        #region GET
        /// <summary>
        /// Returns -1 cast to EnumDmsControlMode when the read reports failure, and 0 when the
        /// reply is not a number.
        /// </summary>
        public EnumDmsControlMode GetDmsControlMode(string moduleUri, SnmpVersion snmpVersion, string readCommunity)
        {
            int val = -1;
            string valueFromSign = string.Empty;
            
            if (this.utils.GetOID(moduleUri, snmpVersion, readCommunity,OIDLibrary.dmsControlMode, null, null, out valueFromSign))
            {
                int.TryParse(valueFromSign, out val);
            }

            return (EnumDmsControlMode)val;
        }

#endregion

        #region SET
        /// <summary>
        /// Turning off writes 0 to the aux IO port value and succeeds when 0 comes back. Turning on
        /// writes 4 and, only if 4 comes back, writes 0x0c, succeeding when 0x0c comes back. Any
        /// other value or an exception returns false, and timeout comes from the last write.
        /// </summary>
        public bool SetHeatingSystem(string moduleUri, SnmpVersion snmpVersion, string readCommunity, string writeCommunity, bool heatingOn, out bool timeout)
        {
            timeout = false;

            try
            {
                // setting climateControlSystemOn( 3 ), signFaultClear( 8 )
                int ssbRes = -1;

                if (!heatingOn)
                {   
                    // oid: dmsSSBitmap, table dmsIntensitySSBTable
                    this.utils.SetOID_Int(moduleUri, snmpVersion, readCommunity,writeCommunity, OIDLibrary.auxIOv2PortValue, null,null,0,0,out ssbRes, out timeout);
                    if (ssbRes == 0)
                    {
                        return true;
                    }
                }
                else
                {
                    // oid: dmsSSBitmap, table dmsIntensitySSBTable
                    this.utils.SetOID_Int(moduleUri, snmpVersion, readCommunity,writeCommunity,OIDLibrary.auxIOv2PortValue,null,null, 4, 4, out ssbRes, out timeout);
                    if (ssbRes == 4)
                    {
                        this.utils.SetOID_Int(moduleUri, snmpVersion, readCommunity,writeCommunity,OIDLibrary.auxIOv2PortValue,null,null, 0x0c,0x0c, out ssbRes, out timeout);
                        if (ssbRes == 0x0c)
                        {
                            return true;
                        }
                    }
                }
            } catch (Exception) { return false; }


            return false;
        }

        /// <summary>
        /// Writes the illumination control mode without checking the value handed back, so the
        /// caller learns only the timeout flag.
        /// </summary>
        public void SetIllumControl(string moduleUri, SnmpVersion snmpVersion, string snmpReadCommunity, string snmpWriteCommunity, EnumDmsIllumControlMode mode, out bool timeout)
        {
            timeout = false;

            try
            {   
                // oid dmsIllumControl
                this.utils.SetOID_Int(moduleUri, snmpVersion, snmpReadCommunity,snmpWriteCommunity,OIDLibrary.dmsIllumControl,null,null,(int)mode,(int)mode,out int destIllumMode,out timeout);
            }
            catch (Exception) { return; }
            return;
        }

        /// <summary>
        /// Follows the same pattern as SetIllumControl for the manual level: no result check, and
        /// timeout is the only output.
        /// </summary>
        public void SetIllumManLevel(string moduleUri, SnmpVersion snmpVersion, string snmpReadCommunity, string snmpWriteCommunity, int manLevel, out bool timeout)
        {
            timeout = false;

            try{
                int res;
                this.utils.SetOID_Int(moduleUri, snmpVersion, snmpReadCommunity,snmpWriteCommunity,OIDLibrary.dmsIllumManLevel,null,null, manLevel, manLevel, out res, out timeout);
            }
            catch (Exception) { return; }
            return;
        }

        #endregion

    }
}
