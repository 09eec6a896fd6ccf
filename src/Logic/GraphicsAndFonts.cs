/*
 * Reads each cached sign's graphic table, font list and permanent message table from every module
 * over SNMP, and stores the results on the module objects. GetGraphicsAndFontsAllPanels walks all
 * cached signs in parallel, runs GetGraphicAndFonts on each, and writes the sign back into the
 * cache. GetGraphicAndFonts runs the three per-module reads in sequence, and each read fans out
 * over the sign's modules in parallel. The graphic and message readers given to the constructor
 * are shared by all these concurrent calls. A module's stored dictionary is replaced only when a
 * new read is non-empty, or for graphics at least as large as the stored one.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Config;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.DTO;
using Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Protocol;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1203Adapter.Logic
{
    public class GraphicsAndFonts : IGraphicsAndFonts
    {
        private DMSGraphic dmsGraphic;
        private DMSMessage dmsMessage;
        private readonly IStatusCache statusCache;

        /// <summary>
        /// Throws ArgumentNullException for any null dependency, so the other members use the three
        /// fields without null checks.
        /// </summary>
        public GraphicsAndFonts(DMSGraphic dmsGraphic, DMSMessage dmsMessage, IStatusCache statusCache)
        {
            this.dmsGraphic = dmsGraphic ?? throw new ArgumentNullException(nameof(dmsGraphic));
            this.dmsMessage = dmsMessage ?? throw new ArgumentNullException(nameof(dmsMessage));
            this.statusCache = statusCache ?? throw new ArgumentNullException(nameof(statusCache));
        }

        public void GetGraphicsAndFontsAllPanels()
        {
            // GetAllSigns is called again at each log line and in the loop, so the start and end
            // counts reflect the cache at the moment of each call.
            Logger.Info($"Retrieved {statusCache.GetAllSigns().Count} signs from cache. Start get graphics and fonts." );

             // Exceptions are caught inside the loop body, so one failing sign does not end the
             // loop for the others. A failed sign is not written back, because the exception skips
             // AddOrUpdateSign.
             Parallel.ForEach(statusCache.GetAllSigns(), (sign) => {
                try
                {
                    this.GetGraphicAndFonts(sign);
                    // The sign's modules were updated in place by GetGraphicAndFonts. Writing the
                    // sign back afterwards stores those results in the cache.
                    statusCache.AddOrUpdateSign(sign.SignId, sign);
                }
                catch (Exception ex)
                {
                    Logger.Error($"###ERROR SignId: {sign.SignId}; {ex.Message} - {ex.InnerException}");
                }
            });

            Logger.Info($"End get graphics and fonts on {statusCache.GetAllSigns().Count} signs.");
        }

        /// <summary>
        /// The boolean results of the three reads are discarded. Their outcome shows only in the
        /// logs and in the dictionaries left on each module.
        /// </summary>
        public void GetGraphicAndFonts(SignDTO sign)
        {
            Logger.Debug($"SignId: {sign.SignId}. Start get graphics and fonts.");

            CheckWorkingDmsGraphicEntriesOnModules(sign);
            LoadFontsOnModules(sign);
            CheckWorkingDmsPermanentMessageEntriesOnModules(sign);

            Logger.Debug($"SignId: {sign.SignId}. End get graphics and fonts.");
        }

        /// <summary>
        /// Returns true only when every module's stored graphic table has exactly
        /// dmsGraphicMaxEntries entries. For example, three modules with two complete tables give a
        /// counter of 2, not 3, so the result is false. A sign with no modules yields 0 == 0 and
        /// returns true.
        /// </summary>
        public bool CheckWorkingDmsGraphicEntriesOnModules(SignDTO sign)
        {
            bool checkDone = false;
            int modulesWithCompleteList = 0;
            try
            {
                Parallel.ForEach(sign.Modules, (module) => {
                    bool timeout = false;
                    // The -1 values mean "not read". If the general-info call throws,
                    // dmsGraphicMaxEntries stays -1 and the entry read below is skipped for this
                    // module.
                    int dmsGraphicMaxEntries = -1;
                    int dmsGraphicNumEntries = -1;
                    long dmsGraphicMaxSize = -1;
                    long availableGraphicMemory = -1;
                    int dmsGraphicBlockSize = -1;

                    try
                    {
                        this.dmsGraphic.GetGraphicDefinitionGeneralInfo(module.Uri, sign.SnmpVersion, sign.ReadCommunity, out dmsGraphicMaxEntries, out dmsGraphicNumEntries, out dmsGraphicMaxSize, out availableGraphicMemory, out dmsGraphicBlockSize, out timeout);
                        module.ManageModuleTimeCommLoss(timeout);

                        Logger.Debug($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}; dmsGraphicMaxEntries: {dmsGraphicMaxEntries}; dmsGraphicNumEntries: {dmsGraphicNumEntries}; dmsGraphicMaxSize: {dmsGraphicMaxSize}; availableGraphicMemory: {availableGraphicMemory}; dmsGraphicBlockSize: {dmsGraphicBlockSize}");

                        // GetDmsGraphicEntries below takes its entry count from
                        // module.DmsGraphicMaxEntries, so this assignment must happen before that
                        // call.
                        module.DmsGraphicMaxEntries = dmsGraphicMaxEntries;
                        module.DmsGraphicBlockSize = dmsGraphicBlockSize;
                    }
                    catch (Exception ex )
                    {
                        Logger.Error($"###ERROR SignId: {sign.SignId}; {ex.Message} - {ex.InnerException}");
                    }
                   
                    // A zero or unread maximum skips the entry read and leaves the module's
                    // previous graphic dictionary as it was.
                    if (dmsGraphicMaxEntries > 0)
                    {
                        StringBuilder outputString = new StringBuilder();
                        // This call has no inner try, so an exception here leaves the lambda and
                        // stops the parallel loop. The outer catch then logs it and the method
                        // returns false.
                        Dictionary<int, GraphicData> dict_GraphicData = dmsGraphic.GetDmsGraphicEntries(module.Uri, module.DmsGraphicMaxEntries, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity, out timeout, ref outputString);
                        module.ManageModuleTimeCommLoss(timeout);

                        Logger.Debug($"{outputString.ToString()}");

                        if (module.Dict_dmsGraphicEntriesPresentOnModule == null)
                        {
                            module.Dict_dmsGraphicEntriesPresentOnModule = new Dictionary<int, GraphicData>();
                        }

                        // A shorter read never replaces a longer stored table. For example, with
                        // 10 entries stored and 8 returned, the 10 are kept and the else branch
                        // logs its warning. A null result keeps the stored table as well.
                        if (dict_GraphicData != null && dict_GraphicData.Count >= module.Dict_dmsGraphicEntriesPresentOnModule.Count)
                        {
                            module.Dict_dmsGraphicEntriesPresentOnModule = dict_GraphicData;
                            StringBuilder stringBuilder = new StringBuilder();
                            foreach (KeyValuePair<int, GraphicData> keyValuePair in module.Dict_dmsGraphicEntriesPresentOnModule)
                            {
                                stringBuilder.AppendLine($"Dict. Key: {keyValuePair.Key}. index: {keyValuePair.Value.dmsGraphicIndex}; number: {keyValuePair.Value.dmsGraphicNumber}; name: {keyValuePair.Value.dmsGraphicName}; CRC: {keyValuePair.Value.dmsGraphicID}; notUsed: {keyValuePair.Value.notUsed}");
                            }
                            Logger.Debug($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}. WorkingGraphicEntries on sign:{Environment.NewLine}{stringBuilder.ToString()}");

                            // Modules run concurrently, so the shared counter is raised with
                            // Interlocked.Increment rather than ++.
                            if (module.Dict_dmsGraphicEntriesPresentOnModule.Count == dmsGraphicMaxEntries)
                            {
                                Interlocked.Increment(ref modulesWithCompleteList);
                            }
                            else
                            {
                                Logger.Warn($"###WARNING SignId: {sign.SignId}; ModuleId: {module.ModuleId}. The GetDmsGraphicEntries() function return a non complete list ({module.Dict_dmsGraphicEntriesPresentOnModule.Count} elements in the dictionary out of {dmsGraphicMaxEntries} dmsGraphicMaxEntries)");
                            }
                        }
                        else
                        {
                            Logger.Warn($"###WARNING SignId: {sign.SignId}; ModuleId: {module.ModuleId}. The GetDmsGraphicEntries() function return an empty list");
                        }

                        // This separate check flags modules that still have no graphic entries
                        // after the read, whatever branch ran above.
                        if (module.Dict_dmsGraphicEntriesPresentOnModule == null || module.Dict_dmsGraphicEntriesPresentOnModule.Count == 0)
                        {
                            Logger.Warn($"###WARNING SignId: {sign.SignId}; ModuleId: {module.ModuleId}. Dict_dmsGraphicEntriesPresentOnModule is still empty");
                        }
                    }
                });
                // This line runs after Parallel.ForEach returns, so every module has already had
                // its chance to increment the counter.
                checkDone = modulesWithCompleteList == sign.Modules.Count;
            }
            catch (Exception ex)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}; {ex.Message} - {ex.InnerException}");
                checkDone = false;
            }

            return checkDone;
        }

        /// <summary>
        /// Returns false only when an exception escapes the parallel loop. A module that returns no
        /// fonts only logs a warning, and the result stays true. The timeout from GetDmsFonts is
        /// only logged here and is not passed to ManageModuleTimeCommLoss.
        /// </summary>
        public bool LoadFontsOnModules(SignDTO sign)
        {
            bool checkDone = true;
            try
            {
                Parallel.ForEach(sign.Modules, (module) => {
                    bool timeout = false;

                    Dictionary<int, DmsFont> dict_dmsFonts = dmsMessage.GetDmsFonts(module.Uri, sign.SnmpVersion, sign.ReadCommunity, out timeout);

                    if (module.Dict_dmsFontsPresentOnModule == null)
                    {
                        module.Dict_dmsFontsPresentOnModule = new Dictionary<int, DmsFont>();
                    }

                    // A null or empty font read keeps the module's previous fonts rather than
                    // clearing them.
                    if (dict_dmsFonts != null && dict_dmsFonts.Count > 0)
                    {
                        module.Dict_dmsFontsPresentOnModule = dict_dmsFonts;
                        
                        StringBuilder stringBuilder = new StringBuilder();
                        foreach (KeyValuePair<int, DmsFont> keyValuePair in module.Dict_dmsFontsPresentOnModule)
                        {
                            // PadLeft aligns the log columns. For example, index 7 prints as "  7"
                            // and height 16 prints as "  16".
                            stringBuilder.AppendLine($"index: {keyValuePair.Key.ToString().PadLeft(3)}; Font Height: '{keyValuePair.Value.fontHeight.ToString().PadLeft(4)}'; Font name: {keyValuePair.Value.fontName}");
                        }
                        Logger.Debug($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}. Fonts on sign:{Environment.NewLine}{stringBuilder}");
                    }
                    else
                    {
                        if (module.Dict_dmsFontsPresentOnModule == null)
                        {
                            module.Dict_dmsFontsPresentOnModule = new Dictionary<int, DmsFont>();
                        }
                        Logger.Warn($"###WARNING SignId: {sign.SignId}; - GetDmsFonts() return an empty list. Call timeout: {timeout.ToString()}");
                    }
                    
                });
            }
            catch (Exception ex)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}; {ex.Message} - {ex.InnerException}");
                checkDone = false;
            }

            return checkDone;
        }

        /// <summary>
        /// Returns false if any module yields a null or empty permanent message table, or if an
        /// exception escapes the loop.
        /// </summary>
        private bool CheckWorkingDmsPermanentMessageEntriesOnModules(SignDTO sign)
        {
            bool checkDone = true;
            try
            {
                Parallel.ForEach(sign.Modules, (module) => {
                    // Creating an empty dictionary first means the module never holds null, even
                    // when the read below returns nothing.
                    if (module.Dict_dmsPermanentMsgEntriesPresentOnModule == null)
                    {
                        module.Dict_dmsPermanentMsgEntriesPresentOnModule = new Dictionary<int, MessageData>();
                    }

                    Dictionary<int, MessageData> dict_dmsPermanentMsgEntriesOnModule = this.dmsMessage.GetDmsPermanentMessageEntries(module.Uri, sign.SnmpVersion, sign.ReadCommunity, sign.WriteCommunity);

                    // Only a non-empty read replaces the stored table. A failed or empty read
                    // leaves the previous permanent messages in place.
                    if (dict_dmsPermanentMsgEntriesOnModule != null && dict_dmsPermanentMsgEntriesOnModule.Count > 0)
                    {
                        module.Dict_dmsPermanentMsgEntriesPresentOnModule = dict_dmsPermanentMsgEntriesOnModule;

                        StringBuilder stringBuilder = new StringBuilder();

                        foreach (KeyValuePair<int, MessageData> keyValuePair in module.Dict_dmsPermanentMsgEntriesPresentOnModule)
                        {
                            stringBuilder.AppendLine($"index: {keyValuePair.Key}; dmsMessageMultiString: '{keyValuePair.Value.dmsMessageMultiString}'; dmsMessageCRC: {keyValuePair.Value.dmsMessageCRC}");
                        }
                        Logger.Debug($"SignId: {sign.SignId}; ModuleId: {module.ModuleId}. WorkingPermanentMsgEntries on sign:{Environment.NewLine}{stringBuilder}");
                    }
                    else
                    {
                        Logger.Warn($"###WARNING SignId: {sign.SignId} - GetDmsPermanentMessageEntries() return an empty list");
                        // Parallel iterations may write this flag at the same time. It is only
                        // ever set to false, so concurrent writes cannot disagree.
                        checkDone = false;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error($"###ERROR SignId: {sign.SignId}; {ex.Message} - {ex.InnerException}");
                checkDone = false;
            }

            return checkDone;
        }
    }
}
