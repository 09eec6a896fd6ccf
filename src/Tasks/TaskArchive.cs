/*
 * Periodically loads sign definitions from the status map into the shared status cache. When
 * enabled, ExecuteAsync starts the timer, and each tick runs Load. Load filters sign assets by
 * subsystem and builds a SignDTO with SNMP settings and modules from the asset parameters. It then
 * adds complete signs to the cache. A bad sign only skips that sign, and any other failure ends
 * just that tick with a log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Tasks
{
	public class TaskArchive : HostedServiceBase
	{
		protected readonly IStatusMap statusMap;
		private readonly ITaskArchiveConfig config;
		private readonly IStatusCache statusCache;

		public TaskArchive(IStatusMap statusMap, ITaskArchiveConfig config, IStatusCache statusCache)
		{
			this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
			this.config = config ?? throw new ArgumentNullException(nameof(config));
			this.statusCache = statusCache ?? throw new ArgumentNullException(nameof(statusCache));
		}

		protected override void OnTimerElapsed(object state)
		{
			// Everything is caught, so a failed run is only logged and does not escape the timer
			// callback.
			try
			{
				Logger.Info($"Work has been started...");
				Load();

				Logger.Info($"Work done.");
			}
			catch (Exception ex)
			{
				Logger.Error($"Error while accomplishing the task: {ex.Message}");
				Logger.Debug($"Details: {ex.StackTrace}");
			}
		}

		protected override Task ExecuteAsync(CancellationToken cancellationToken)
		{
			// When disabled, the method returns without calling StartTimer, so this service never
			// runs Load.
			if (!config.Enabled) return Task.CompletedTask;

            StartTimer(config.Timer);
			return Task.CompletedTask;
        }

		private void Load()
		{ 
			var objSign = statusMap.Asset.GetAll(AssetType.Sign);

			Logger.Info($"Retrieved {objSign.Length} Signs from StatusMap.");
			foreach (var item in objSign)
			{
				// A missing or non-numeric SubSystemId leaves subSystemId at 0, so such a sign is
				// loaded only if 0 is in SubSystemIdList.
				int.TryParse(item.Parameters.FirstOrDefault(f => f.Key == "SubSystemId")?.Value?.ToString(), out int subSystemId);
				
				if (config.SubSystemIdList.Contains(subSystemId))
				{
					try
					{
						Logger.Debug($"SignId: {item.Id}. Description: {item.Description}");
						int snmpVer = -1;

						SignDTO oSignTemp = new SignDTO();

						oSignTemp.SignId = item.Id;
						oSignTemp.Uid = item.Uid;
						// TryParse writes 0 on failure, overwriting the -1 above. Enum.Parse then
						// reads the number string as the enum's numeric value, so "2" maps to the
						// member whose value is 2.
						int.TryParse(item.Parameters.FirstOrDefault(f => f.Key == "NTCIP_SnmpVersion")?.Value?.ToString(), out snmpVer);
						oSignTemp.SnmpVersion = (SnmpVersion)Enum.Parse(typeof(SnmpVersion), snmpVer.ToString().Trim());
						oSignTemp.ReadCommunity = item.Parameters.FirstOrDefault(f => f.Key == "NTCIP_ReadCommunity")?.Value?.ToString();
						oSignTemp.WriteCommunity = item.Parameters.FirstOrDefault(f => f.Key == "NTCIP_WriteCommunity")?.Value?.ToString();

						// Before any status has been read, the message ids start at -1 and the
						// confirmation time at DateTime.MaxValue.
						oSignTemp.CurrentMessageId = -1;
						oSignTemp.DesideredMessageId = -1;
						oSignTemp.LastConfirmedActivateMsg = DateTime.MaxValue;

						oSignTemp.Modules = new List<ModuleMultiDTO>();

						Logger.Debug($"SignId: {oSignTemp.SignId} - UId: {oSignTemp.Uid} - SnmpVersion:{oSignTemp.SnmpVersion} - ReadCommunity:{MaskCommunity(oSignTemp.ReadCommunity)} - WriteCommunity:{MaskCommunity(oSignTemp.WriteCommunity)}");

						int Id_DMS;
						var getModules = item.Parameters.FirstOrDefault(f => f.Key == "ModuleList")?.Value;
						if (getModules != null)
						{
							// The ModuleList value must be a string array; any other type throws
							// here, and the catch below skips the whole sign.
							string[] valueModules = (string[])getModules;
							for (int idx = 0; idx < valueModules.Length; idx++)
							{
								var item2 = valueModules[idx];
								var oModuleTemp = new ModuleMultiDTO();

								// Each entry is "id;ip;port" with an optional fourth type field.
								// For example, "3;host;161;2" gives ModuleId 3, IP "host", Port
								// "161" and SignModuleType 2; non-numeric numbers become 0.
								string[] valueModule = item2.Split(';');
								if (valueModule != null && valueModule.Length >= 3)
								{
									oModuleTemp.SignId = oSignTemp.SignId;
									int.TryParse(valueModule[0], out Id_DMS);

									oModuleTemp.ModuleId = Id_DMS;
									oModuleTemp.IP = valueModule[1];
									oModuleTemp.Port = valueModule[2];
									if (valueModule.Length > 3)
									{
										int.TryParse(valueModule[3], out Id_DMS);
										oModuleTemp.SignModuleType = Id_DMS;
									}
								}

								Logger.Debug($"      Module: {item2}");
								// The module is added even when the entry has fewer than three
								// fields, and its fields stay at their defaults.
								oSignTemp.Modules.Add(oModuleTemp);
							}
						}

						// A sign is cached only if it has at least one module, a non-negative SNMP
						// version, and neither community equal to the empty string.
						if (oSignTemp.Modules.Count > 0 && oSignTemp.SnmpVersion >= 0 && oSignTemp.ReadCommunity != "" && oSignTemp.WriteCommunity != "")
						{
							statusCache.AddSignIfNotExist(oSignTemp.SignId, oSignTemp);
						}
						else
						{
							Logger.Debug($"VMS not added. Modules count: {oSignTemp.Modules.Count} - SnmpVersion: {oSignTemp.SnmpVersion} - ReadCommunity: {MaskCommunity(oSignTemp.ReadCommunity)} - WriteCommunity: {MaskCommunity(oSignTemp.WriteCommunity)}");
						}
					}
					catch (Exception ex)
					{
						Logger.Warn($"Load(). Error: {ex.Message}", ex);
					}
				}
			}

			Logger.Info($"Load in cache {statusCache.GetAllSigns().Count} Signs filtered by SubSystems: {string.Join(" - ", config.SubSystemIdList)} ");
		}

		/// <summary>
		/// Logs show only whether a community is null, empty or set, never its value.
		/// </summary>
		private static string MaskCommunity(string community)
		{
			if (community == null) return "<null>";
			return community.Length == 0 ? "<empty>" : "***";
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
