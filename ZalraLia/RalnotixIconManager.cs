/*
 * Maps alarm zone and output kinds to Icon objects, and picks the icon key for a zone or a single
 * Item. Two static dictionaries are filled once with fixed resource icons keyed by Identifiers
 * guids. On every request they are topped up with state icons from GetStatesDictionary, which
 * crosses the event names in ZalraLiaDefinition.DeviceEvents with the kind and model lists read
 * from typemodels.json and loads one icon file per "{event}_{kind}_{model}" combo. GetZoneIconGuid
 * picks a fixed key from a detector type and a ZoneStatus. SetIconByItemStatus rebuilds the same
 * combo string from an Item's properties to find its state icon, and falls back to a guid the
 * caller gives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZalraLia.Properties;
using TORDABEX.Core;
using TORDABEX.Core.Entities;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;

namespace ZalraLia
{
    /// <summary>
    /// Holds only static members. The two dictionaries are shared by every caller for the life of
    /// the process, and the methods that return them hand out those same instances, not copies.
    /// </summary>
    internal class RalnotixIconManager
    {
        /// <summary>
        /// Keyed by zone icon kind guids. It holds 96 fixed entries, twelve detector types by eight
        /// statuses, plus every state icon merged in by GetZoneDictionary. Entries are only added
        /// or replaced, never removed.
        /// </summary>
        private static readonly Dictionary<Guid, Icon> zoneIcon = new Dictionary<Guid, Icon>();
        /// <summary>
        /// Keyed by output kind guids. It holds three fixed entries plus the merged state icons,
        /// and is filled the same way as zoneIcon.
        /// </summary>
        private static readonly Dictionary<Guid, Icon> outputIcon = new Dictionary<Guid, Icon>();

        /// <summary>
        /// Returns the shared zoneIcon instance itself. A caller that adds or removes entries
        /// changes what every later caller gets.
        /// </summary>
        internal static Dictionary<Guid, Icon> GetZoneDictionary()
        {
            // Fixed entries are added only while the dictionary is empty, so this block runs at
            // most once per process. Add throws ArgumentException on a repeated key, so each of
            // the 96 guids below must be distinct.
            if (zoneIcon.Count == 0)
            {
                // Each detector group keys its eight statuses to the same guids that
                // GetZoneIconGuid returns for that detector, so any guid it produces has an entry
                // here. When a status or detector is added there, its key must be added here as
                // well.
                zoneIcon.Add(Identifiers.RalnotixZoneVolumetricUnknownKind, Resources.ZoneMap);
                zoneIcon.Add(Identifiers.RalnotixZoneVolumetricInAlarmKind, Resources.ZoneInAlarmMap);
                zoneIcon.Add(Identifiers.RalnotixZoneVolumetricReadyKind, Resources.ZoneReadyMap);
                zoneIcon.Add(Identifiers.RalnotixZoneVolumetricBypassedKind, Resources.ZoneBypassedMap);
                zoneIcon.Add(Identifiers.RalnotixZoneVolumetricArmedKind, Resources.ZoneArmedMap);
                zoneIcon.Add(Identifiers.RalnotixZoneVolumetricTroubleKind, Resources.ZoneTroubleMap);
                zoneIcon.Add(Identifiers.RalnotixZoneVolumetricTamperedKind, Resources.ZoneTamperedMap);
                zoneIcon.Add(Identifiers.RalnotixZoneVolumetricOpenKind, Resources.ZoneOpenMap);

                zoneIcon.Add(Identifiers.RalnotixZoneMagneticUnknownKind, Resources.Magnetic_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneMagneticInAlarmKind, Resources.Magnetic_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneMagneticReadyKind, Resources.Magnetic_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneMagneticBypassedKind, Resources.Magnetic_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneMagneticArmedKind, Resources.Magnetic_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneMagneticTroubleKind, Resources.Magnetic_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneMagneticTamperedKind, Resources.Magnetic_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneMagneticOpenKind, Resources.Magnetic_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneSeismicUnknownKind, Resources.Seismic_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneSeismicInAlarmKind, Resources.Seismic_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneSeismicReadyKind, Resources.Seismic_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneSeismicBypassedKind, Resources.Seismic_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneSeismicArmedKind, Resources.Seismic_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneSeismicTroubleKind, Resources.Seismic_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneSeismicTamperedKind, Resources.Seismic_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneSeismicOpenKind, Resources.Seismic_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneGlassBreakUnknownKind, Resources.GB_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneGlassBreakInAlarmKind, Resources.GB_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneGlassBreakReadyKind, Resources.GB_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneGlassBreakBypassedKind, Resources.GB_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneGlassBreakArmedKind, Resources.GB_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneGlassBreakTroubleKind, Resources.GB_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneGlassBreakTamperedKind, Resources.GB_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneGlassBreakOpenKind, Resources.GB_Open);

                zoneIcon.Add(Identifiers.RalnotixZonePanicUnknownKind, Resources.Panic_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZonePanicInAlarmKind, Resources.Panic_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZonePanicReadyKind, Resources.Panic_Ready);
                zoneIcon.Add(Identifiers.RalnotixZonePanicBypassedKind, Resources.Panic_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZonePanicArmedKind, Resources.Panic_Armed);
                zoneIcon.Add(Identifiers.RalnotixZonePanicTroubleKind, Resources.Panic_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZonePanicTamperedKind, Resources.Panic_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZonePanicOpenKind, Resources.Panic_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneFireUnknownKind, Resources.Fire_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneFireInAlarmKind, Resources.Fire_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneFireReadyKind, Resources.Fire_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneFireBypassedKind, Resources.Fire_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneFireArmedKind, Resources.Fire_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneFireTroubleKind, Resources.Fire_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneFireTamperedKind, Resources.Fire_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneFireOpenKind, Resources.Fire_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneGasUnknownKind, Resources.Gas_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneGasInAlarmKind, Resources.Gas_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneGasReadyKind, Resources.Gas_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneGasBypassedKind, Resources.Gas_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneGasArmedKind, Resources.Gas_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneGasTroubleKind, Resources.Gas_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneGasTamperedKind, Resources.Gas_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneGasOpenKind, Resources.Gas_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneGenericUnknownKind, Resources.Generic_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneGenericInAlarmKind, Resources.Generic_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneGenericReadyKind, Resources.Generic_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneGenericBypassedKind, Resources.Generic_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneGenericArmedKind, Resources.Generic_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneGenericTroubleKind, Resources.Generic_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneGenericTamperedKind, Resources.Generic_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneGenericOpenKind, Resources.Generic_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneLiquidUnknownKind, Resources.Liquid_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneLiquidInAlarmKind, Resources.Liquid_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneLiquidReadyKind, Resources.Liquid_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneLiquidBypassedKind, Resources.Liquid_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneLiquidArmedKind, Resources.Liquid_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneLiquidTroubleKind, Resources.Liquid_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneLiquidTamperedKind, Resources.Liquid_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneLiquidOpenKind, Resources.Liquid_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneP2PUnknownKind, Resources.P2P_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneP2PInAlarmKind, Resources.P2P_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneP2PReadyKind, Resources.P2P_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneP2PBypassedKind, Resources.P2P_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneP2PArmedKind, Resources.P2P_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneP2PTroubleKind, Resources.P2P_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneP2PTamperedKind, Resources.P2P_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneP2POpenKind, Resources.P2P_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneTechnicalUnknownKind, Resources.Technical_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneTechnicalInAlarmKind, Resources.Technical_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneTechnicalReadyKind, Resources.Technical_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneTechnicalBypassedKind, Resources.Technical_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneTechnicalArmedKind, Resources.Technical_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneTechnicalTroubleKind, Resources.Technical_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneTechnicalTamperedKind, Resources.Technical_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneTechnicalOpenKind, Resources.Technical_Open);

                zoneIcon.Add(Identifiers.RalnotixZoneTemperatureUnknownKind, Resources.Temperature_Unknown);
                zoneIcon.Add(Identifiers.RalnotixZoneTemperatureInAlarmKind, Resources.Temperature_Alarm);
                zoneIcon.Add(Identifiers.RalnotixZoneTemperatureReadyKind, Resources.Temperature_Ready);
                zoneIcon.Add(Identifiers.RalnotixZoneTemperatureBypassedKind, Resources.Temperature_Bypass);
                zoneIcon.Add(Identifiers.RalnotixZoneTemperatureArmedKind, Resources.Temperature_Armed);
                zoneIcon.Add(Identifiers.RalnotixZoneTemperatureTroubleKind, Resources.Temperature_Trouble);
                zoneIcon.Add(Identifiers.RalnotixZoneTemperatureTamperedKind, Resources.Temperature_Tamper);
                zoneIcon.Add(Identifiers.RalnotixZoneTemperatureOpenKind, Resources.Temperature_Open);
            }
            
            
            // State icons are rebuilt from disk on every call and written with the indexer, not
            // Add, so a key already present is replaced instead of throwing. This holds for a
            // fixed key and for one merged on an earlier call. A state guid equal to a fixed zone
            // key would swap that zone's resource icon for the file icon.
            Dictionary<Guid, Icon> stateIcon = GetStatesDictionary();
            foreach (var kv in stateIcon)
                zoneIcon[kv.Key] = kv.Value;
            
            // State icons found on an earlier call stay in the dictionary even if their file can
            // no longer be loaded, because nothing is ever removed.
            return zoneIcon;
        }

        /// <summary>
        /// Works like GetZoneDictionary on the shared outputIcon instance. It receives the full
        /// state icon set too, not a subset limited to outputs.
        /// </summary>
        internal static Dictionary<Guid, Icon> GetOutputDictionary()
        {
            // The three fixed entries are added once, while the dictionary is still empty.
            if (outputIcon.Count == 0)
            {
                outputIcon.Add(Identifiers.RalnotixOutputOffKind, Resources.Icon_Output_Open);
                outputIcon.Add(Identifiers.RalnotixOutputOnKind, Resources.Icon_Output_Closed);
                outputIcon.Add(Identifiers.RalnotixOutputUnknownKind, Resources.Unknown);
            }

            // Same merge as in GetZoneDictionary: each call reloads typemodels.json and the icon
            // files, and overwrites matching keys.
            Dictionary<Guid, Icon> stateIcon = GetStatesDictionary();
            foreach (var kv in stateIcon)
                outputIcon[kv.Key] = kv.Value;
            return outputIcon;
        }
        
        /// <summary>
        /// Overload for a detector type given as text. Any text that does not name a DetectorTypes
        /// value ends up with the Volumetric icon set.
        /// </summary>
        internal static Guid GetZoneIconGuid(ZoneStatus status, string detector)
        {
            // When parsing fails, TryParse leaves default(DetectorTypes) here, so the explicit
            // assignment below is what actually sets the fallback.
            DetectorTypes enumtype;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric strings.
            // Null, empty or unmatched text fails and falls back to Volumetric. For example "Fire"
            // parses to DetectorTypes.Fire, while "fire" does not and gives the Volumetric guids.
            // A numeric string outside the defined values parses, but then lands in the default
            // branch of the enum overload, which also picks Volumetric.
            if(!Enum.TryParse(detector, out enumtype))
                enumtype = DetectorTypes.Volumetric;

            return GetZoneIconGuid(status, enumtype);
        }
        
        /// <summary>
        /// Picks one of eight guids per detector type. The seven named statuses map one to one, and
        /// any other ZoneStatus value gives that detector's Unknown guid. For example Gas with
        /// Tampered returns RalnotixZoneGasTamperedKind, while Gas with any status outside the
        /// seven returns RalnotixZoneGasUnknownKind.
        /// </summary>
        internal static Guid GetZoneIconGuid(ZoneStatus status, DetectorTypes detector)
        {
            // Every path below assigns iconGuid, since each inner switch has a default and the
            // outer default shares the Volumetric branch. This starting value therefore never
            // reaches the return.
            Guid iconGuid = Identifiers.RalnotixZoneVolumetricUnknownKind;
            switch (detector)
            {
                // Each detector case repeats the same inner status switch with its own guid set.
                // The break after each inner switch keeps control from reaching the next detector
                // case.
                case DetectorTypes.Magnetic:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneMagneticInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneMagneticArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneMagneticBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneMagneticOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneMagneticReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneMagneticTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneMagneticTroubleKind;
                            break;
                        // Any ZoneStatus value other than the seven named ones ends here, for
                        // every detector in the same way.
                        default:
                            iconGuid = Identifiers.RalnotixZoneMagneticUnknownKind;
                            break;
                    }
                   break;
                case DetectorTypes.GlassBreak:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneGlassBreakInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneGlassBreakArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneGlassBreakBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneGlassBreakOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneGlassBreakReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneGlassBreakTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneGlassBreakTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneGlassBreakUnknownKind;
                            break;
                    }
                   break;
                case DetectorTypes.Seismic:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneSeismicInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneSeismicArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneSeismicBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneSeismicOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneSeismicReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneSeismicTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneSeismicTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneSeismicUnknownKind;
                            break;
                    }
                   break;
                case DetectorTypes.Panic:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZonePanicInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZonePanicArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZonePanicBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZonePanicOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZonePanicReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZonePanicTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZonePanicTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZonePanicUnknownKind;
                            break;
                    }

                    break;
                case DetectorTypes.Fire:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneFireInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneFireArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneFireBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneFireOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneFireReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneFireTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneFireTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneFireUnknownKind;
                            break;
                    }

                    break;
                case DetectorTypes.Gas:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneGasInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneGasArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneGasBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneGasOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneGasReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneGasTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneGasTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneGasUnknownKind;
                            break;
                    }

                    break;
                case DetectorTypes.Generic:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneGenericInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneGenericArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneGenericBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneGenericOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneGenericReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneGenericTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneGenericTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneGenericUnknownKind;
                            break;
                    }

                    break;
                case DetectorTypes.Liquid:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneLiquidInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneLiquidArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneLiquidBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneLiquidOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneLiquidReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneLiquidTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneLiquidTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneLiquidUnknownKind;
                            break;
                    }

                    break;
                case DetectorTypes.P2P:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneP2PInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneP2PArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneP2PBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneP2POpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneP2PReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneP2PTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneP2PTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneP2PUnknownKind;
                            break;
                    }

                    break;
                case DetectorTypes.Technical:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneTechnicalInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneTechnicalArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneTechnicalBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneTechnicalOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneTechnicalReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneTechnicalTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneTechnicalTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneTechnicalUnknownKind;
                            break;
                    }

                    break;
                case DetectorTypes.Temperature:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneTemperatureInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneTemperatureArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneTemperatureBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneTemperatureOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneTemperatureReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneTemperatureTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneTemperatureTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneTemperatureUnknownKind;
                            break;
                    }

                    break;
                case DetectorTypes.Volumetric:
                // Volumetric shares its branch with default. A DetectorTypes value with no case of
                // its own, such as an undefined number parsed from text, gets the Volumetric
                // guids.
                default:
                    switch (status)
                    {
                        case ZoneStatus.InAlarm:
                            iconGuid = Identifiers.RalnotixZoneVolumetricInAlarmKind;
                            break;
                        case ZoneStatus.Armed:
                            iconGuid = Identifiers.RalnotixZoneVolumetricArmedKind;
                            break;
                        case ZoneStatus.Bypassed:
                            iconGuid = Identifiers.RalnotixZoneVolumetricBypassedKind;
                            break;
                        case ZoneStatus.Open:
                            iconGuid = Identifiers.RalnotixZoneVolumetricOpenKind;
                            break;
                        case ZoneStatus.Ready:
                            iconGuid = Identifiers.RalnotixZoneVolumetricReadyKind;
                            break;
                        case ZoneStatus.Tampered:
                            iconGuid = Identifiers.RalnotixZoneVolumetricTamperedKind;
                            break;
                        case ZoneStatus.Trouble:
                            iconGuid = Identifiers.RalnotixZoneVolumetricTroubleKind;
                            break;
                        default:
                            iconGuid = Identifiers.RalnotixZoneVolumetricUnknownKind;
                            break;
                    }

                    break;
            }

            return iconGuid;
        }

        /// <summary>
        /// Builds the extra state icons, keyed by the id of "{event}_{kind}_{model}". The kind and
        /// model pairs come from typemodels.json for each device kind, and the event names come
        /// from ZalraLiaDefinition.DeviceEvents. A new dictionary is returned on every call,
        /// and it is empty when no file icon is found.
        /// </summary>
        public static Dictionary<Guid, Icon> GetStatesDictionary()
        {
            // A new dictionary is built on every call, and whoever receives it owns these Icon
            // objects. SetIconByItemStatus disposes them, while GetZoneDictionary and
            // GetOutputDictionary keep them in their static dictionaries.
            Dictionary<Guid, Icon> stateIcon = new Dictionary<Guid, Icon>();

            // typemodels.json is read from Globals.MyPath on every call. As the casts in
            // TypeModelEvents require, its top level is keyed by the same kind names as
            // DeviceEvents. Each kind holds a map from a model type to a list of model names.
            Generic models = Generic.FromFile(Globals.MyPath + "typemodels.json");
            Globals.LogIt(false, "GetStatesDictionary",$"TypeModels file: {(Globals.MyPath + "typemodels.json")}:[{models.Count}]");
            Globals.LogIt(false, "GetStatesDictionary",$"DeviceEvents : {ZalraLiaDefinition.DeviceEvents.Count}");
            // Each DeviceEvents entry pairs a kind name with its event names. The key selects the
            // kind's section of typemodels.json, and each event name becomes the first part of a
            // combo.
            foreach (var kv in ZalraLiaDefinition.DeviceEvents)
            {
                // The test is for the exact type List<object>. Any other value skips the whole
                // kind, including a subclass of that list or a List<string>.
                if (!kv.Value.GetType().Equals(typeof(List<object>)))
                    continue;


                List<object> element = (List<object>)kv.Value;
                // Each element is cast to string when the combo is built. A non-string element
                // throws InvalidCastException, which nothing in this method catches.
                foreach (var tipo in element)
                {
                    // The result depends only on kv.Key, so every event name of one kind gets the
                    // same list of "{type}_{model}" strings.
                    List<string> typeModelEvents = TypeModelEvents(models, kv.Key);
                    Globals.LogIt(false, "TypeModelEvents", $"--> {kv.Key} KIND COUNT:{typeModelEvents.Count}");
                    
                    foreach (var model in typeModelEvents)
                    {
                        // Example: event "Alarm" with model entry "PIR_A1" gives combo
                        // "Alarm_PIR_A1". A kind with two event names and three model entries
                        // yields six combos.
                        string combo = (string)tipo + "_" + model;
                        // The guid comes from the combo text through Globals.GetUIDFromString.
                        // SetIconByItemStatus builds its lookup key the same way, so the two
                        // strings must be identical for a lookup to hit.
                        Guid iconId = Globals.GetUIDFromString(combo);
                        // A guid that was already added is skipped before any file is loaded. This
                        // happens when the same combo turns up under two kinds or twice in one
                        // list. The first loaded icon wins, and no extra Icon is created.
                        if (!stateIcon.ContainsKey(iconId))
                        {
                            // Globals.GetPic is given the combo as the icon name. A null result
                            // means no icon was found, and the key is left out.
                            Icon fileIcon = Globals.GetPic(combo, null, "", false);
                            if (fileIcon != null)
                            {
                                // Only icons that loaded are added. A combo whose file is missing
                                // therefore misses in SetIconByItemStatus just like a combo that
                                // was never listed.
                                stateIcon.Add(iconId, fileIcon);
                                Globals.LogIt(false, "GetStatesDictionary", $"Icon {combo} mapped to {iconId.ToString()}");
                            }
                            else
                            {
                                // Missing icons are only logged. The method still returns what it
                                // found, which may be nothing at all.
                                Globals.LogIt(false, "GetStatesDictionary", $"NOT FOUND ICON: {combo}#{iconId.ToString()}");
                            }
                        }
                    }
                }
            }
            

            return stateIcon;
        }

        /// <summary>
        /// Flattens one kind's section of typemodels.json into "{modelType}_{model}" strings. For
        /// example a section {"PIR": ["A1", "B2"]} gives "PIR_A1" and "PIR_B2". Returns an empty
        /// list when no top-level key equals kindname.
        /// </summary>
        private static List<string> TypeModelEvents(Generic typeModels,string kindname)
        {
            List<string> retVal =  new List<string>();
            foreach (var kv in typeModels)
            {
                // The comparison is exact and case-sensitive, and the loop does not stop at the
                // match. Every entry is still walked.
                if (kv.Key != kindname)
                    continue;
                // The section must be a Generic, and each of its values a List<object> of strings.
                // Any other shape throws InvalidCastException out to the caller.
                foreach (var modelType in (Generic)kv.Value)
                {
                    foreach (var modelname in (List<object>)modelType.Value)
                    {
                        // Parts are joined with an underscore. A model type or name that itself
                        // contains one can produce the same string as a different pair; for
                        // example "A_B" with "C" and "A" with "B_C" both give "A_B_C".
                        string combo = modelType.Key + "_" + (string)modelname;
                        retVal.Add(combo);
                        Globals.LogIt(false, "TypeModelEvents", combo);
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Sets the map icon key and tree bitmap of an item from its state, device type and model.
        /// The state icon id is built from the string "estado_DeviceType_ModelType", the same
        /// "{tipo}_{kind}_{model}" shape that GetStatesDictionary hashes, so a device icon is found
        /// only when the three parts line up with an entry in typemodels.json and with an event
        /// name. When the item has no DeviceType, no state icon matches or the icons cannot be
        /// loaded, the map key falls back to def and it.Icon is left as it was.
        /// </summary>
        internal static void SetIconByItemStatus(Item it, string estado, Guid def,string kindname="")
        {
            // Any exception is logged and leaves the item on def. This covers a typemodels.json
            // with the wrong shape, as well as a failure in icon loading or ToBitmap.
            try
            {
                if (kindname == "" && it.Properties.ContainsKey("kindname"))
                    kindname = it.Properties["kindname"];
                // Missing properties become empty strings rather than null, so the concatenation
                // below always has all three parts.
                string devicetype = "";
                if (it.Properties.ContainsKey("DeviceType"))
                    devicetype = it.Properties["DeviceType"];

                string modelType = "";
                if (it.Properties.ContainsKey("ModelType"))
                    modelType = it.Properties["ModelType"];

                // Without a DeviceType no state icon is tried at all, and the item gets def
                // directly.
                if (devicetype != "")
                {
                    // Example: estado "Alarm", DeviceType "PIR" and ModelType "A1" give
                    // "Alarm_PIR_A1". It matches only if DeviceEvents lists "Alarm" for a kind
                    // whose typemodels.json section has model type PIR with model A1. With no
                    // ModelType the text ends in "_", and it matches only an empty model name.
                    Guid iconId =
                        Globals.GetUIDFromString(estado + "_" + devicetype + "_" + modelType);
                    
                    // This reloads typemodels.json and icon files on every call, so a file changed
                    // on disk takes effect at the next status update. Each call also allocates new
                    // Icon objects, which are disposed before it returns.
                    Dictionary<Guid, Icon> allIcons = RalnotixIconManager.GetStatesDictionary();
                    // On a miss only the map key is changed. The item's Icon keeps whatever it had
                    // before.
                    if (!allIcons.ContainsKey(iconId))
                    {
                        Globals.LogIt(false, "SetMapIcon", "Not found " + estado + "_" + devicetype + "_" + modelType + "#" + iconId.ToString());
                        it.MapIconKey = def;
                        // No icon is kept on this path, so every loaded one is disposed before the
                        // early return.
                        foreach (Icon cargado in allIcons.Values) cargado.Dispose();
                        return;
                    }
                    
                    Globals.LogIt(false, "SetMapIcon", "By item " + estado + "_" + devicetype + "_" + modelType + "#" + iconId.ToString());
                    // This is the same guid that GetZoneDictionary and GetOutputDictionary merge
                    // in for this combo.
                    it.MapIconKey = iconId;
                    Icon icon = allIcons[iconId];
                    // ToBitmap is called before the loop below disposes the icons, so the item
                    // holds a Bitmap made from the icon rather than the Icon itself.
                    it.Icon = icon.ToBitmap();
                    // The chosen icon is disposed along with the rest, since only the bitmap made
                    // from it stays in use.
                    foreach (Icon cargado in allIcons.Values) cargado.Dispose();
                }
                else
                {
                    it.MapIconKey = def;
                }
            }
            catch (Exception ex)
            {
                Globals.LogIt(false, "EnsureIconFromItem", ex.ToString());
                // Setting def here also overrides a map key already set above, if ToBitmap or
                // disposal threw after it.
                it.MapIconKey = def;
            }
        }
    }
}
