/*
 * Reads and writes dynamic message sign objects over SNMP, sending every get and set through the
 * injected IUtils. The reads return permanent messages, a single message row and fonts. The writes
 * define and activate a changeable message. DefineMessage takes changeable row 1 through
 * modifyReq, the content writes and validateReq, then checks the CRC the sign reports. It hands
 * back a row number and CRC, and ActivateMessage packs those into its hex activation string.
 * ActivateMessage then asks IDMSStatus for the short error status and resends that string if a
 * message error is flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Nito.HashAlgorithms;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol
{
	public class DMSMessage : IDMSMessage
	{

		private readonly IUtils utils;
		/// <summary>
		/// Only ActivateMessage uses this, to read the short error status after the activation
		/// string is sent.
		/// </summary>
		private readonly IDMSStatus dmsStatus;


		public DMSMessage(IUtils utils, IDMSStatus dmsStatus) 
		{
			this.utils = utils ?? throw new ArgumentNullException(nameof(utils));
			this.dmsStatus = dmsStatus ?? throw new ArgumentNullException(nameof(dmsStatus));
		}

		/// <summary>
		/// Reads the permanent-message count, then reads each row from 1 to that count through
		/// GetDmsMessageData and keys each result by its row number. If the count read reports
		/// failure, the dictionary comes back empty.
		/// </summary>
		public Dictionary<int,MessageData> GetDmsPermanentMessageEntries(string moduleUri, SnmpVersion snmpVersion,
			string sNMPReadCommunity, string sNMPWriteCommunity)
		{
			Dictionary<int,MessageData> permanentMessageEntries = new Dictionary<int,MessageData>();

			try{

				string valueFromSign;
				if(utils.GetOID(moduleUri,snmpVersion,sNMPReadCommunity,OIDLibrary.dmsNumPermanentMsg,null,null,out valueFromSign)){

					// int.Parse throws on a non-numeric reply, and the catch below rewraps it, so
					// the caller gets an exception rather than an empty result.
					var intVal = int.Parse(valueFromSign); 

					// A count of zero or less skips the loop and returns an empty dictionary.
					for(int i=1;i<=intVal;i++)
					{
						GetDmsMessageData(moduleUri, snmpVersion, sNMPReadCommunity,EnumDmsMessageMemoryType.permanent,i,
						out string dmsMessageMultiString,out string dmsMessageOwner,out int dmsMessageRunTimePriority,out int dmsMessageBeacon,
						out int dmsMessagePixelService, out int dmsMessageCRC);

						MessageData messageData = new MessageData()
						{
							dmsMessageMultiString = dmsMessageMultiString,
							dmsMessageOwner = dmsMessageOwner,
							dmsMessageRunTimePriority = dmsMessageRunTimePriority,
							dmsMessageBeacon = dmsMessageBeacon,
							dmsMessagePixelService = dmsMessagePixelService,
							dmsMessageCRC = dmsMessageCRC
						};

						permanentMessageEntries.Add(i,messageData);
						// Pauses 50 ms after each row, spacing its six reads apart from the next
						// row's reads. The font loop below does the same.
						Thread.Sleep(50);
					}
				}
			}
			catch (Exception e)
			{
				// Any failure, including one thrown inside GetDmsMessageData, is rethrown as a
				// plain Exception. Its message carries the method name, the original message and
				// the inner exception text.
				throw new Exception(string.Format("GetDmsPermanentMessageEntries(): {0}: {1}", e.Message,e.InnerException));
			}
			return permanentMessageEntries;
		}

		/// <summary>
		/// Reads six columns of one message row, addressed by memory type and row index, with a
		/// separate GetOID call for each column. Outputs start as empty strings and -1, so a read
		/// that reports failure leaves that default in place. The columns are independent: a failed
		/// owner read does not stop the priority read.
		/// </summary>
		public void GetDmsMessageData(string moduleUri, SnmpVersion snmpVersion, string readCommunity,EnumDmsMessageMemoryType memoryType, int indexToRead,
		out string dmsMessageMultiString,out string dmsMessageOwner,out 
		int dmsMessageRunTimePriority,out int dmsMessageBeacon,
		out int dmsMessagePixelService, out int dmsMessageCRC)
		{
			dmsMessageMultiString = "";
			dmsMessageOwner = "";
			dmsMessageRunTimePriority = -1;
			dmsMessageBeacon = -1;dmsMessagePixelService = -1;dmsMessageCRC = -1;

			string valueFromSign = "";
			try
			{
				#region GetMessageData
				// dmsMessageMultiString oid "1.3.6.1.4.1.1206.4.2.3.5.8.1.3"
				if(utils.GetOID(moduleUri,snmpVersion,readCommunity,OIDLibrary.dmsMessageMultiString,(int)memoryType,indexToRead,out valueFromSign)){
					dmsMessageMultiString = valueFromSign;
				}

				// dmsMessageOwner oid "1.3.6.1.4.1.1206.4.2.3.5.8.1.4"
				if(utils.GetOID(moduleUri,snmpVersion,readCommunity,OIDLibrary.dmsMessageOwner,(int)memoryType,indexToRead,out valueFromSign)){
					dmsMessageOwner = valueFromSign;
				}

				// dmsMessageRunTimePriority oid "1.3.6.1.4.1.1206.4.2.3.5.8.1.8"
				if(utils.GetOID(moduleUri,snmpVersion,readCommunity,OIDLibrary.dmsMessageRunTimePriority,(int)memoryType,indexToRead,out valueFromSign)){
					// int.TryParse writes 0 when the text is not a number, so a successful read
					// with non-numeric content yields 0 here, not -1. The same holds for beacon,
					// pixel service and CRC below.
					int.TryParse(valueFromSign,out dmsMessageRunTimePriority);
				}

				// dmsMessageBeacon OID "1.3.6.1.4.1.1206.4.2.3.5.8.1.6"
				if(utils.GetOID(moduleUri,snmpVersion,readCommunity,OIDLibrary.dmsMessageBeacon,(int)memoryType,indexToRead,out valueFromSign)){
					int.TryParse(valueFromSign,out dmsMessageBeacon);
				}

				// dmsMessagePixelService OID "1.3.6.1.4.1.1206.4.2.3.5.8.1.7"
				if(utils.GetOID(moduleUri,snmpVersion,readCommunity,OIDLibrary.dmsMessagePixelService,(int)memoryType,indexToRead,out valueFromSign)){
					int.TryParse(valueFromSign,out dmsMessagePixelService);
				}

				// dmsMessageCRC, oid ".1.3.6.1.4.1.1206.4.2.3.5.8.1.5"
				if(utils.GetOID(moduleUri,snmpVersion,readCommunity,OIDLibrary.dmsMessageCRC,(int)memoryType,indexToRead,out valueFromSign)){
					int.TryParse(valueFromSign,out dmsMessageCRC);
				}
				#endregion
			}
			catch(Exception e)
			{
				throw new Exception(string.Format("GetDmsMessageData(): {0}: {1}",e.Message,e.InnerException));			
			}			
		}

		/// <summary>
		/// Reads dmsNumFonts with GetOIDs, then fetches each font from 1 to that count with
		/// GetFont. It keeps only fonts that have a name and a positive height, keyed by font
		/// index. Unlike the message readers it never throws: any exception returns the fonts
		/// gathered so far. timeout reflects only the count read.
		/// </summary>
		public Dictionary<int,DmsFont> GetDmsFonts(string moduleUri, SnmpVersion snmpVersion, string sNMPReadCommunity, out bool timeout)
		{
			Dictionary<int,DmsFont> dmsFonts = new Dictionary<int,DmsFont>();
			timeout = false;

			try
			{
				Dictionary<string,string> valuesFromSign=null;
				List<string> oidList = new List<string>(); oidList.Add(OIDLibrary.dmsNumFonts);
				utils.GetOIDs(moduleUri, snmpVersion ,sNMPReadCommunity, oidList,null ,null,out valuesFromSign,out timeout);

				if (valuesFromSign!=null && valuesFromSign.Count>0)
				{
					int dmsNumFonts = -1;
					// If the reply lacks the dmsNumFonts key, the indexer throws
					// KeyNotFoundException and the catch returns an empty result. A non-numeric
					// count simply skips the loop.
					if(int.TryParse(valuesFromSign[OIDLibrary.dmsNumFonts],out dmsNumFonts)){
						for(int fontIndex = 1;fontIndex <= dmsNumFonts;fontIndex++)
						{
							string dmsFontName;int dmsFontHeight;
							GetFont(moduleUri,snmpVersion,sNMPReadCommunity,fontIndex,out dmsFontName, out dmsFontHeight);

							// A font is left out if its name is empty or null, or if its height
							// read failed (-1) or parsed as 0. The dictionary keys can therefore
							// have gaps.
							if(dmsFontName!="" && dmsFontName != null && dmsFontHeight>0){
								DmsFont dmsFont = new DmsFont() { fontName = dmsFontName, fontHeight = dmsFontHeight };
								dmsFonts.Add(fontIndex,dmsFont); 
							}
							
							// Let's not to kill the signCtrl CPU
							Thread.Sleep(50);
						}

					}
				}
			}
			catch (Exception)
			{
				// Fonts added before the failure are kept. Exceptions rethrown by GetFont also end
				// up here.
				return dmsFonts;
			}

			return dmsFonts;
		}
		/// <summary>
		/// Reads the name and height of one font row. Fonts are indexed by row only, so the first
		/// index argument is null. The name defaults to empty and the height to -1 when a read
		/// reports failure.
		/// </summary>
		public void GetFont(string moduleUri, SnmpVersion snmpVersion, string readCommunity,int indexToRead,out string dmsFontName,out int dmsFontHeight)
		{
			dmsFontName =  "";
			dmsFontHeight = -1 ;
			string valueFromSign = "";

			try
			{
				// dmsFontName "1.3.6.1.4.1.1206.4.2.3.3.2.1.3"
				if(utils.GetOID(moduleUri, snmpVersion,readCommunity, OIDLibrary.dmsFontName, null,indexToRead, out valueFromSign))
				{
					dmsFontName = valueFromSign;
				}
				// dmsFontHeight "1.3.6.1.4.1.1206.4.2.3.3.2.1.4"
				if(utils.GetOID(moduleUri, snmpVersion,readCommunity, OIDLibrary.dmsFontHeight, null,indexToRead, out valueFromSign))
				{
					// A non-numeric height becomes 0, which GetDmsFonts rejects just as it rejects
					// -1.
					int.TryParse(valueFromSign,out dmsFontHeight);
				}
				
			}
			catch (Exception e)
			{
				throw new Exception(string.Format("GetFont(): {0}: {1}",e.Message,e.InnerException));			
			}
		}

		/// <summary>
		/// Reads row 1 of the current buffer. If the sign shows an empty MULTI string at a priority
		/// above signManagerMessagePriority, it sets the message time remaining to 0. The result of
		/// that write is not checked. Only exceptions reach the caller, rewrapped with the method
		/// name.
		/// </summary>
		public void CheckAndSolveMaxPrioIssue(string moduleUri, SnmpVersion snmpVersion, string readCommunity,string writeCommunity, 
			int signManagerMessagePriority,ref StringBuilder sbLog)
		{
			try{ 
				// get displayed message for changeableMessages
				// dmsMessageMultiString,dmsMessageOwner,dmsMessageRunTimePriority
				GetDmsMessageData(moduleUri, snmpVersion, readCommunity,EnumDmsMessageMemoryType.currentBuffer,1,
				out string displayedMessageString, out string displayedMessageOwner,out int displayedMessagePriority,out int dmsMessageBeacon,
				out int dmsMessagePixelService, out int dmsMessageCRC);

				#region Change priority for overflow to set
				// if displayed message is blank onlt and signManagerPriority is not set to max(255) accordingly to our specs
				// then after command finished, increase the signManager message priority with 255 if message is blank. That was the purpose of this code
				if(displayedMessageString == "" && displayedMessagePriority > signManagerMessagePriority){
					// Example: an empty displayed string at priority 255 with
					// signManagerMessagePriority 200 triggers the write. If the priority read
					// failed, the priority stays -1, the condition is false and nothing is
					// written.
					sbLog.AppendLine(string.Format("CheckAndSolveMaxPrioIssue(): sign is blank but current priority is {0}. Proceed to lowering to {1}",displayedMessagePriority,signManagerMessagePriority));
					// set messageTimeRemaining OID to 0
					// only when message priority is higher then signManager message priority. Sign shows BLANK
					// It should still show BLANK and countDown needs to show 00:00 
					SetDmsMessageTimeRemaining(moduleUri, snmpVersion ,readCommunity ,writeCommunity, 0);
				}
				#endregion
			}
			catch(Exception e)
			{
				throw new Exception(string.Format("CheckAndSolveMaxPrioIssue(): {0} - {1}",e.Message,e.InnerException));
			}
		}		

		/// <summary>
		/// Writes minutes to dmsMessageTimeRemaining, passing the same number as both the value and
		/// the expected value. It returns SetOID_Int's result and drops the returned value and the
		/// timeout flag.
		/// </summary>
		public bool SetDmsMessageTimeRemaining(string moduleUri, SnmpVersion snmpVersion, string readCommunity, string writeCommunity,int minutes)
		{
			int iMessageTimeRemaining = -1;
			bool timeout;
			return this.utils.SetOID_Int(moduleUri, snmpVersion, readCommunity, writeCommunity,OIDLibrary.dmsMessageTimeRemaining,null,null,minutes,minutes,out iMessageTimeRemaining,out timeout);
		}


		/// <summary>
		/// Writes statusReq into the status column of the given changeable row. It returns the
		/// status SetOID_Int hands back, or unknown when that call reports failure. Callers compare
		/// the result to the status they wanted, so unknown counts as a failed transition.
		/// </summary>
		private EnumDmsMessageStatus SetDmsChangeableMessageStatus(string moduleUri, SnmpVersion snmpVersion, string readCommunity,string writeCommunity,
			int iDmsMessageNumber,EnumDmsMessageStatus statusReq,EnumDmsMessageStatus desiredResponse)
		{
			EnumDmsMessageStatus messageStatus = EnumDmsMessageStatus.unknown;
			// set teh messageStatus on validateReq
			// oid dmsChangeableMessageStatus, table dmsChangeableMessageTable, dmsMessageNumber, dmsMessageStatus
			if(this.utils.SetOID_Int(moduleUri, snmpVersion, readCommunity, writeCommunity,OIDLibrary.dmsMessageStatus,(int)EnumDmsMessageMemoryType.changeable,iDmsMessageNumber,(int)statusReq,(int)desiredResponse,out int iMessageStatusResult,out bool timeout))
			{
				messageStatus = (EnumDmsMessageStatus)iMessageStatusResult;
			}
			return messageStatus;
		}
		/// <summary>
		/// Writes the MULTI string, owner and run-time priority, in that order, into changeable row
		/// 1. It stops at the first write that reports failure and returns false. Exceptions are
		/// rethrown with a SetDmsMessageData prefix.
		/// </summary>
		private bool SetDmsChangeableMessageData(string moduleUri, SnmpVersion snmpVersion, string readCommunity,string writeCommunity,
			int dmsMessageNumber,string multiString,string messageOwner,int runTimePriority)
		{				
			bool res = true;
			bool timeout = false;

			try
			{
				// Set MultiString on message number 1; dmsMessageMultiString OID "1.3.6.1.4.1.1206.4.2.3.5.8.1.3"
				res = utils.SetOID_String(moduleUri, snmpVersion, readCommunity,writeCommunity,OIDLibrary.dmsMessageMultiString,(int)EnumDmsMessageMemoryType.changeable,1,multiString,multiString,out string multiStringResult, out timeout);
				// Returning here means the owner and priority are not written after a failed MULTI
				// write.
				if(!res){
					return res;
				}
				// Set MessageOwner on message number 1; dmsMessageOwner OID "1.3.6.1.4.1.1206.4.2.3.5.8.1.4"
				res = utils.SetOID_String(moduleUri, snmpVersion, readCommunity,writeCommunity,OIDLibrary.dmsMessageOwner,(int)EnumDmsMessageMemoryType.changeable,1,messageOwner,messageOwner, out string multiMessageOwnerResult, out timeout);
				if(!res){
					return res;
				}
				// Set RunTimePriority on message number 1
				res = this.utils.SetOID_Int(moduleUri, snmpVersion, readCommunity,writeCommunity,OIDLibrary.dmsMessageRunTimePriority,(int)EnumDmsMessageMemoryType.changeable,1,runTimePriority,runTimePriority,out int iResult,out timeout);

				return res;
			}
			catch (Exception e)
			{
				throw new Exception(string.Format("SetDmsMessageData(): {0} - {1}", e.Message,e.InnerException));
			}
		} 

		/// <summary>
		/// Computes a CRC-16/X-25 over the MULTI string's bytes in Encoding.Default, followed by
		/// one beacon byte and one pixel-service byte. Encoding.Default depends on the runtime
		/// (UTF-8 on .NET Core, the system code page on .NET Framework), so non-ASCII text can hash
		/// differently between them. Returns 0 if anything throws.
		/// </summary>
		private ushort CalculateMessageCrc16_X25(string strMultiString,int dmsMessageBeacon,int dmsMessagePixelService)
		{
			ushort iCRC = 0;
			try
			{
				#region MyCrcCalcs
				byte[] multiStringBytes = System.Text.Encoding.Default.GetBytes(strMultiString);
				byte[] bytesToHash = new byte[multiStringBytes.Length+2];
				Array.Copy(multiStringBytes,bytesToHash,multiStringBytes.Length);
				//  case 1:  beacon(on,flashing), pixelService(on,off) 
				bytesToHash[bytesToHash.Length-2] = (byte)dmsMessageBeacon;
				bytesToHash[bytesToHash.Length-1] = (byte)dmsMessagePixelService;

				var x25HashAlgo = CRC16.Definition.X25.Create();
				var resx25 = x25HashAlgo.ComputeHash(bytesToHash);

				// The two hash bytes are reversed before BitConverter.ToInt16, so on a
				// little-endian machine the first hash byte becomes the high byte. For example,
				// hash bytes 0x3F,0x3C give 0x3F3C = 16188.
				iCRC = (ushort)BitConverter.ToInt16(resx25.Reverse().ToArray(),0);
				#endregion
			}
			catch(Exception)
			{
				iCRC = 0;
			}
			return iCRC;
		}
		/// <summary>
		/// Computes CRC-16/CCITT-FALSE over the MULTI string bytes only, with no trailing beacon or
		/// pixel-service bytes. Returns 0 if anything throws.
		/// </summary>
		private ushort CalculateMessageCrc16_CCITTFalse(string strMultiString,int dmsMessageBeacon,int dmsMessagePixelService)
		{
			ushort iCRC = 0;
			try
			{
				#region MyCrcCalcs
				byte[] multiStringBytes = System.Text.Encoding.Default.GetBytes(strMultiString);

				var ccittFalseHashAlgo = CRC16.Definition.CcittFalse.Create();
				var resCcittFalse = ccittFalseHashAlgo.ComputeHash(multiStringBytes);

				// Unlike the X-25 path there is no reversal, so on a little-endian machine hash
				// bytes 0x3F,0x3C read as 0x3C3F = 15423.
				iCRC = (ushort)BitConverter.ToInt16(resCcittFalse,0);
				#endregion
			}
			catch(Exception)
			{
				iCRC = 0;
			}
			return iCRC;
		}

		/// <summary>
		/// Checks the CRC the sign reported against one computed locally, trying X-25 with the
		/// beacon and pixel-service bytes first and CCITT-FALSE second. It returns true with
		/// calculatedCrc set to the matching value, or false with calculatedCrc at -1. Each outcome
		/// is logged to sbLog except an exception, which also yields false.
		/// </summary>
		private bool VerifyMessageCRC(string strMultiString,int dmsMessageCRC, bool bypassCrc,int dmsMessageBeacon,int dmsMessagePixelService,out int calculatedCrc, ref StringBuilder sbLog)
		{
			calculatedCrc = -1;
			bool res = false;

			// Bypass skips all hashing and echoes the sign's CRC back as the calculated one, so
			// DefineMessage outputs whatever the sign reported.
			if(bypassCrc){
				calculatedCrc = dmsMessageCRC;
				res = true;
				sbLog.AppendLine(string.Format("VerifyMessageCRC(): CRC from sign {0}; CRC calculated {1} bypassCRC",dmsMessageCRC, calculatedCrc));
				return res;
			}

			try
			{
				#region CalculateCRC
				// check if crc equals what we expect. should be
				calculatedCrc = CalculateMessageCrc16_X25(strMultiString,dmsMessageBeacon,dmsMessagePixelService);	
				// The ushort result widens to 0..65535 before the int comparison, so a sign CRC of
				// -1 can never match. DefineMessage filters out -1 before calling this.
				if(calculatedCrc != dmsMessageCRC){
					// On 100r4 crc is calculated by crc16_ccitt
					calculatedCrc = CalculateMessageCrc16_CCITTFalse(strMultiString,dmsMessageBeacon,dmsMessagePixelService);	
					if(calculatedCrc != dmsMessageCRC){
						sbLog.AppendLine(string.Format("###WARN VerifyMessageCRC(): CRC calculation failed. Expected crc was {0}, calculated crc is {1}",dmsMessageCRC, calculatedCrc));
						// -1 tells the caller that neither algorithm matched; DefineMessage then
						// logs and fails.
						calculatedCrc = -1;
					}else{
						res = true;
						sbLog.AppendLine(string.Format("VerifyMessageCRC(): CRC from sign {0}; CRC calculated {1}, Verified with Crc16_CCITTFalse",dmsMessageCRC, calculatedCrc));
					}

				}else{
					res = true;
					sbLog.AppendLine(string.Format("VerifyMessageCRC(): CRC from sign {0}; CRC calculated {1}, Verified with Crc16_X25", dmsMessageCRC, calculatedCrc));
				}
				#endregion
			}
			catch(Exception)
			{
				calculatedCrc = -1;
				res = false;
			}
			return res;
		}


		/// <summary>
		/// Sends the hex activation string to dmsActivateMessage through SetOID_ByteString, with
		/// the same string as the expected value, and returns that call's result.
		/// </summary>
		private bool SetDmsActivateMessage(string moduleUri, SnmpVersion snmpVersion, string readCommunity,string writeCommunity, string sDmsActivateMessage, ref StringBuilder sbLog)
		{
			bool res = true;

			try
			{


				// Now send the full string
				// Set OID: dmsActivateMessage "1.3.6.1.4.1.1206.4.2.3.6.3.0"
				res = this.utils.SetOID_ByteString(
					moduleUri, snmpVersion, readCommunity, writeCommunity,
					OIDLibrary.dmsActivateMessage,
					null, null, sDmsActivateMessage, sDmsActivateMessage,
					out string valueFromSign, out bool timeout
				);
			}
			catch (Exception e)
			{
				res = false;
				// A failure is logged and reported as false rather than thrown, so ActivateMessage
				// still goes on to its error-status check.
				sbLog.AppendLine(string.Format("###ERROR: SetDmsActivateMessage(): {0} - {1}", e.Message,e.InnerException));

			}
			return res;
		}

		/// <summary>
		/// Packs duration, priority, memory type, message number and CRC into a fixed-order hex
		/// string and sends it. It then reads the short error status and resends once if a message
		/// error is flagged. Returns false if the last send reported failure or anything threw;
		/// details go only to sbLog.
		/// </summary>
		public bool ActivateMessage(string moduleUri, SnmpVersion snmpVersion, string readCommunity,string writeCommunity,
			int messageDuration,int messagePriority,int dmsMessageNumberToActivate,int memoryType,ushort CRC, ref StringBuilder sbLog)
		{
			bool res = true;

			try
			{
				#region Activation

				// example duration=13;activationPriority=65535;messageType=3;messageNumber=155;crc=16188
                string activationString = string.Format("duration={0};activationPriority={1};messageType={2};messageNumber={3};crc={4}",
				messageDuration.ToString(),
				messagePriority.ToString(),
				memoryType.ToString(),
				dmsMessageNumberToActivate.ToString(),
				CRC.ToString()
				);
				sbLog.AppendLine(string.Format("activationString: {0}",activationString));

				// This check only changes the log wording; blank and message activations are
				// encoded and sent the same way.
				if (memoryType == (int)EnumDmsMessageMemoryType.blank)
				{
                    sbLog.AppendLine(string.Format("BLANK. Activation parameters are: {0}",activationString));
				}
				else
				{
                    sbLog.AppendLine(string.Format("Message Activation. Activation parameters are: {0}",activationString));

                }


				//dmsActivateMessage .1.3.6.1.4.1.1206.4.2.3.6.3.0
				List<string> activationFields = activationString.Split(';').ToList<string>();

				string hexString = "";


				// Fields are emitted in the order of the format string above, each matched by its
				// name prefix: duration, priority, type, number, then CRC.
				foreach (string activationField in activationFields)
				{
					if (activationField.StartsWith("duration"))
					{
						// With the sample values above: duration 13 gives 000D, priority 65535
						// gives FFFF, type 3 gives 03, number 155 gives 009B and CRC 16188 gives
						// 3F3C. Before the reserved suffix the string is therefore
						// 000DFFFF03009B3F3C.
						string strVal = int.Parse(activationField.Split('=')[1]).ToString("X4");
						hexString += strVal;
					}
					else if (activationField.StartsWith("activationPriority"))
					{
						// X2 is a minimum width: priorities up to 255 give two digits and larger
						// ones give more, as 65535 giving FFFF shows.
						string strVal = int.Parse(activationField.Split('=')[1]).ToString("X2");
						hexString += strVal;
					}
					else if (activationField.StartsWith("messageType"))
					{
						string strVal = int.Parse(activationField.Split('=')[1]).ToString("X2");
						hexString += strVal;
					}
					else if (activationField.StartsWith("messageNumber"))
					{
						string strVal = int.Parse(activationField.Split('=')[1]).ToString("X4");
						hexString += strVal;
					}
					else if (activationField.StartsWith("crc"))
					{
						string strVal = int.Parse(activationField.Split('=')[1]).ToString("X4");
						hexString += strVal;
					}
					
				}

				//en hexString += "0000" -> dmsMessageReserved
				string dmsMessageReserved = "00000000";
				// Appends eight zero hex digits, that is four zero bytes, after the CRC.
				hexString += dmsMessageReserved;


				if (memoryType == (int)EnumDmsMessageMemoryType.blank)
				{
					sbLog.AppendLine(string.Format("BLANK. dmsActivateMessage.0 activation string is {0}",hexString));
				}
				else
				{
					sbLog.AppendLine(string.Format("Message Activation. dmsActivateMessage.0 activation string is {0}",hexString));
				}

				sbLog.AppendLine(string.Format("SetDmsActivateMessage() START {0}",DateTime.Now));
				bool resSetActivationString = SetDmsActivateMessage(moduleUri, snmpVersion, readCommunity,writeCommunity, hexString, ref sbLog);

				sbLog.AppendLine(string.Format("SetDmsActivateMessage() END {0}",DateTime.Now));

				// lets bypass the error when it has phase error
				bool timeout = false;
				// A null status, from a timeout or a failed read, skips the resend. A missing
				// status key throws inside GetDmsShortErrorStatus and lands in the catch below,
				// making the result false.
				DMSShortErrorStatus dmsShortErrorStatus = this.dmsStatus.GetDmsShortErrorStatus(moduleUri, snmpVersion, readCommunity,out timeout);
				if (dmsShortErrorStatus != null && dmsShortErrorStatus.isMessageErrorIncluded)
				{
					//We have to send the activation request 2 times if we have phase dialog issue

                    sbLog.AppendLine(string.Format("SetDmsActivateMessage Re-Activate() START {0}",DateTime.Now));

					// The second send's result replaces the first, so the method reports success
					// here even if the first send failed.
					resSetActivationString = SetDmsActivateMessage(moduleUri, snmpVersion, readCommunity,writeCommunity, hexString, ref sbLog);

                    sbLog.AppendLine(string.Format("SetDmsActivateMessage Re-Activate() END {0}",DateTime.Now));

				}

				if (resSetActivationString == false)
				{
					res = false;
				}


				#endregion

			}
			catch (Exception e)
			{
				// The error is logged with its message and inner exception and is not rethrown.
				res = false;
                sbLog.AppendLine(string.Format("###ERROR: {0} - {1}",e.Message,e.InnerException));
            }
			return res;
		}

		/// <summary>
		/// Defines a message in changeable row 1: requests modifying, writes the content, requests
		/// validation, reads the row back and verifies its CRC. On success it outputs the verified
		/// CRC and row number 1 for ActivateMessage. Every failure returns false with a log line,
		/// and helper exceptions are caught and logged rather than thrown.
		/// </summary>
		public bool DefineMessage(string moduleUri, SnmpVersion snmpVersion, string readCommunity,string writeCommunity, 
			string strSignMessageMULTIString,
			string messageOwner,int runTimePriority,int messageDuration,
			bool bypassCrc, out ushort messageCRC,out int dmsMessageNumberToActivate,ref StringBuilder sbLog)
		{
			bool res = true;

			messageCRC = 0;
			dmsMessageNumberToActivate = -1;

			try
			{

				// The row index is fixed at 1, so the -1 test below always passes and every
				// definition reuses the same row.
				int iMsgCustomIndex = 1;

				// If we can reserve the message, continue
				if (iMsgCustomIndex != -1)
				{

					// set the status on "modfiying"
					EnumDmsMessageStatus signStatus = SetDmsChangeableMessageStatus(moduleUri, snmpVersion, readCommunity,  writeCommunity,
					iDmsMessageNumber: 1,statusReq: EnumDmsMessageStatus.modifyReq,desiredResponse: EnumDmsMessageStatus.modifying);

					// If the sign does not report modifying, a notUsedReq is sent to release row 1
					// before returning false. The result of that release is not checked.
					if( signStatus !=EnumDmsMessageStatus.modifying){
						// Release the message
						signStatus = SetDmsChangeableMessageStatus(moduleUri, snmpVersion, readCommunity,writeCommunity,
						1,EnumDmsMessageStatus.notUsedReq,EnumDmsMessageStatus.notUsed);
						sbLog.AppendLine(string.Format("DefineMessage(): Status 'modifying' set on messageIndex {0} failed. SetMessage failed", iMsgCustomIndex));
						
						res = false;
						return res;
					}
					sbLog.AppendLine(string.Format("DefineMessage(): Status 'modifying' set on messageIndex {0}. can proceed to SetDmsMessageData step", iMsgCustomIndex));


					string multiString = strSignMessageMULTIString;

					// Set the message content on modifying change able messages
					if(!SetDmsChangeableMessageData(moduleUri,snmpVersion,readCommunity,writeCommunity,iMsgCustomIndex,
						multiString,messageOwner,runTimePriority)){
						res = false;
						return res;
					}
					
					// Let's set it on validateReq
					// DmsMessageStatus ::= TEXTUAL-CONVENTION{ unknown(1), modifying(2), validating(3), valid(4), error(5),
					// Undocumented
					// modifyReq(6), notUsedReq(7),	validateReq(8), notUsed(9) }
					signStatus = SetDmsChangeableMessageStatus(moduleUri, snmpVersion, readCommunity,  writeCommunity,
					1,EnumDmsMessageStatus.validateReq,EnumDmsMessageStatus.valid);


					// read back messageData. Let's verify what have we got back from sign
					GetDmsMessageData(moduleUri, snmpVersion, readCommunity,EnumDmsMessageMemoryType.changeable,1,
						out string dmsMessageMultiString,out string dmsMessageOwner,out int dmsMessageRunTimePriority,out int dmsMessageBeacon,
						out int dmsMessagePixelService, out int dmsMessageCRC);

					// if valid and there was a CRC present (!= -1)
					if (signStatus == EnumDmsMessageStatus.valid)
					{
						// -1 here means the CRC read reported failure. A non-numeric CRC reply
						// parses to 0 and passes this test.
						if (dmsMessageCRC != -1)
						{
							#region Read CRC and Message
							string activationString = "";
							
							// This string is only written to the log; ActivateMessage builds its
							// own from the outputs.
							activationString = string.Format("duration={0};activationPriority={1};messageType=3;messageNumber={2};crc={3}",
									messageDuration,
									runTimePriority,
									iMsgCustomIndex,
									dmsMessageCRC
								);
							
							sbLog.AppendLine(string.Format("DefineMessage(): Activation parameters: {0}",activationString));

							#endregion
							res = true;
							int calculatedCrc = -1;
							// The check uses the CRC, beacon and pixel service read back from the
							// sign. The MULTI string it hashes is the one that was sent, not the
							// one read back.
							if(VerifyMessageCRC(multiString,dmsMessageCRC,bypassCrc, dmsMessageBeacon, dmsMessagePixelService,out calculatedCrc, ref sbLog))
							{
								// On success calculatedCrc lies in 0..65535, so the ushort cast
								// keeps its value.
								messageCRC = (ushort)calculatedCrc;
								dmsMessageNumberToActivate = iMsgCustomIndex;
							}
							else
							{
								res = false;
								sbLog.AppendLine(string.Format("#####1 CRC FALSE: dmsMessageCRC: {0}, calculatedCrc: {1}",dmsMessageCRC,calculatedCrc));
								return res;
							}
						}
						else
						{
							sbLog.AppendLine(string.Format("Invalid CRC calculated by the sign: {0}",dmsMessageCRC));
							res = false;
							return res;
						}

					}
					else
					{
						res = false;
						sbLog.AppendLine(string.Format("###Warning Defined message is not valid() {0}",signStatus.ToString()));
						return res;
					}
				}

			}
			catch (Exception e)
			{
				sbLog.AppendLine(string.Format("###ERROR DefineMessage(): {0} - {1}", e.Message,e.InnerException));
				res = false;
				return res;
			}
			return res;
		}

	}

	/// <summary>
	/// Holds one message row as read by GetDmsMessageData. Its numeric fields default to -1, like
	/// that method's outputs.
	/// </summary>
	public class MessageData
	{  
	   public string dmsMessageMultiString = "";
	   public string dmsMessageOwner = "";
	   public int dmsMessageRunTimePriority = -1;
	   public int dmsMessageBeacon = -1;
	   public int dmsMessagePixelService = -1;
	   /// <summary>
	   /// Defaults to 0 rather than -1, though GetDmsPermanentMessageEntries always overwrites it
	   /// with the value read.
	   /// </summary>
	   public int dmsMessageCRC;
	}
}
