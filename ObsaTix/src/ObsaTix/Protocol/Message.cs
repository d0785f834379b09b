/*
 * Defines the message ids, the hardware and firmware version markers, and the tables that pick a
 * command or response class for each. Response.Decode looks up Message.Response by hwVersion, then
 * by swVersion, then by the Id that Id.GetEnum makes from the id byte, and creates the type it
 * finds. Id, HwVersion and SwVersion do not override Equals or GetHashCode, so dictionary keys
 * match by reference and every lookup must use the static instances the GetEnum methods return.
 */
using System;
using System.Collections.Generic;
using Java.Util;
using Android.Content.Res;


namespace ObsaTix.Protocol
{
	public class Message
	{

		/// <summary>
		/// A fresh new Id(0x46) is a different dictionary key from Id.GETMEASUREMENTS, so keys must
		/// come from GetEnum.
		/// </summary>
		public class Id
		{
			public static readonly Id NONE = new Id(0x00);
			public static Id GETRESPONSE = new Id(0x01);
			public static Id GETVERSION = new Id(0x02);
			public static Id GETUID = new Id(0x09);
			public static Id GETNFCUID = new Id(0x0A);
			public static Id GETMEASUREMENTS = new Id(0x46);
			public static Id GETCONFIG = new Id(0x48);
			public static Id SETCONFIG = new Id(0x49);
			public static Id MEASURETEMPERATURE = new Id(0x50);
			public static Id START = new Id(0x51);


			public readonly int Nr;

			public Id(int id)
			{
				Nr = id;
			}

			/// <summary>
			/// Any byte not listed, including 0x00, yields NONE, which no table holds, so Decode
			/// finds no type and returns null.
			/// </summary>
			public static Id GetEnum(int id)
			{
				if (id == GETRESPONSE.Nr)
					return GETRESPONSE;
				else if (id == GETVERSION.Nr)
					return GETVERSION;
				else if (id == GETMEASUREMENTS.Nr)
					return GETMEASUREMENTS;
				else if (id == GETUID.Nr)
					return GETUID;
				else if (id == GETNFCUID.Nr)
					return GETNFCUID;
				else if (id == GETCONFIG.Nr)
					return GETCONFIG;
				else if (id == SETCONFIG.Nr)
					return SETCONFIG;
				else if (id == MEASURETEMPERATURE.Nr)
					return MEASURETEMPERATURE;
				else if (id == START.Nr)
					return START;
				else
					return NONE;
			}


			public bool Compare(int id)
			{
				return Nr == id;
			}
		}

		public class HwVersion
		{
			public static readonly HwVersion UNKNOWN = new HwVersion(0);
			public static readonly HwVersion MRA1 = new HwVersion(0x04);
			public static readonly HwVersion MRA2 = new HwVersion(0x05);  // PCBA id of mTC
			public readonly int Nr;

			public HwVersion(int version)
			{
				Nr = version;
			}

			/// <summary>
			/// Only 0x04 and 0x05 map to an instance; any other value gives UNKNOWN, which is not a
			/// key in Command or Response.
			/// </summary>
			public static HwVersion GetEnum(int version)
			{
				if (version == MRA1.Nr)
					return MRA1;
				else if (version == MRA2.Nr)
					return MRA2;
				else
					return UNKNOWN;
			}

			public bool Compare(int version)
			{
				return Nr == version;
			}
		}

		public class SwVersion
		{
            public static readonly SwVersion UNKNOWN = new SwVersion(0);
			/// <summary>
			/// _1514_ holds 1501, so GetEnum maps inputs from 1501 to 1551 to it.
			/// </summary>
			public static readonly SwVersion _1514_ = new SwVersion(1501);
			public static readonly SwVersion _1552_ = new SwVersion(1552);
			public static readonly SwVersion _1625_ = new SwVersion(1625);
			public static readonly SwVersion _1734_ = new SwVersion(1734);
			public readonly int Version;

			public SwVersion(int version)
			{
				Version = version;
			}
			/// <summary>
			/// Returns corresponding sw version or UNKNOWN if version is not matching any know SwVersion
			/// </summary>
			/// <param name="version"></param>
			/// <returns></returns>
			public static SwVersion GetEnum(int version)
			{
				// The list is ascending, so this keeps the highest known version not above the
				// input: 1700 gives _1625_, 2000 gives _1734_, and 1000 stays UNKNOWN.
				var swVersion = UNKNOWN;
				var all_versions = new[] { _1514_, _1552_, _1625_, _1734_ };
				foreach (var v in all_versions)
				{
					if (v.Compare(version))
					{
						if (swVersion.Compare(v))
							swVersion = v;
					}
				}
				return swVersion;
			}
			/// <summary>
			/// Compare if this version is greater than or equal to given version
			/// </summary>
			/// <param name="version"></param>
			/// <returns></returns>
			public bool Compare(int version)
			{
				// True when this version is at or below the argument; GetEnum uses it both as the
				// threshold test and to keep the larger candidate.
				return Version <= version;
			}
			public bool Compare(SwVersion version)
			{
				return Version <= version.Version;
			}
		}


		/// <summary>
		/// Serves firmware _1734_ through Mra2_Command and is the only command table with a START
		/// entry.
		/// </summary>
		public static readonly Dictionary<Id, Type> DefaultCommands = new Dictionary<Id, Type>() {
			{ Id.GETVERSION, typeof(GetVersionCommand) },
			{ Id.GETMEASUREMENTS, typeof(GetMeasurementsCommand) },
			{ Id.GETCONFIG, typeof(GetConfigCommand) },
			{ Id.SETCONFIG, typeof(SetConfigCommand) },
			{ Id.MEASURETEMPERATURE, typeof(MeasureTemperatureCommand) },
			{ Id.START, typeof(StartCommand) }
		};

		/// <summary>
		/// All known reply types 
		/// </summary>
		public static readonly Dictionary<Id, Type> DefaultResponse = new Dictionary<Id, Type>() {
			{ Id.GETVERSION, typeof(GetVersionResponse) },
			{ Id.GETMEASUREMENTS, typeof(GetMeasurementsResponse) },
			{ Id.GETCONFIG, typeof(GetConfigResponse) },
			{ Id.SETCONFIG, typeof(SetConfigResponse) },
			{ Id.GETUID, typeof(GetUidResponse) },
			{ Id.GETNFCUID, typeof(GetNfcUidResponse) },
			{ Id.MEASURETEMPERATURE, typeof(MeasureTemperatureResponse) }
		};
        /// <summary>
        /// Shared by _1552_ and _1625_; it has a different SETCONFIG class from DefaultCommands and
        /// has no START.
        /// </summary>
        public static readonly Dictionary<Id, Type> Mra2_1552_Command = new Dictionary<Id, Type>() {
			{ Id.GETVERSION, typeof(GetVersionCommand) },
			{ Id.GETMEASUREMENTS, typeof(GetMeasurementsCommand) },
			{ Id.GETCONFIG, typeof(GetConfigCommand) },
			{ Id.SETCONFIG, typeof(mra2_1625_SetConfigCommand) },
			{ Id.MEASURETEMPERATURE, typeof(MeasureTemperatureCommand) }
		};


		/// <summary>
		/// _1514_ maps to null, so that firmware has no command classes.
		/// </summary>
		public static readonly Dictionary<SwVersion, Dictionary<Id, Type>> Mra2_Command = new Dictionary<SwVersion, Dictionary<Id, Type>>() {
            { SwVersion._1514_, null },
		{ SwVersion._1552_, Mra2_1552_Command },
		{ SwVersion._1625_, Mra2_1552_Command },
		{ SwVersion._1734_, DefaultCommands }
	};

		public static readonly Dictionary<HwVersion, Dictionary<SwVersion, Dictionary<Id, Type>>> Command = new Dictionary<HwVersion, Dictionary<SwVersion, Dictionary<Id, Type>>>() {
			{ HwVersion.MRA1, null },
		{ HwVersion.MRA2, Mra2_Command }
	};
		/// <summary>
		/// Mra2_Response uses this for UNKNOWN and _1514_, so under those versions only a
		/// GETVERSION reply decodes and every other id gives null.
		/// </summary>
		public static readonly Dictionary<Id, Type> UnknownResponse = new Dictionary<Id, Type>() {
			{ Id.GETVERSION, typeof(GetVersionResponse) },
		};

		/// <summary>
		/// Differs from Mra2_1625_Response only in GETCONFIG: Mra2_1552_GetConfigResponse sets
		/// LENGTH to 21, below 25, so the shared SetData takes islandTime from the reader clock and
		/// not from bytes 21 to 24.
		/// </summary>
		public static readonly Dictionary<Id, Type> Mra2_1552_Response = new Dictionary<Id, Type>() {
			{ Id.GETVERSION, typeof(GetVersionResponse) },
			{ Id.GETMEASUREMENTS, typeof(GetMeasurementsResponse) },
			{ Id.GETCONFIG, typeof(Mra2_1552_GetConfigResponse) },
			{ Id.SETCONFIG, typeof(SetConfigResponse) },
			{ Id.MEASURETEMPERATURE, typeof(MeasureTemperatureResponse) }
		};
		public static readonly Dictionary<Id, Type> Mra2_1625_Response = new Dictionary<Id, Type>() {
			{ Id.GETVERSION, typeof(GetVersionResponse) },
			{ Id.GETMEASUREMENTS, typeof(GetMeasurementsResponse) },
			{ Id.GETCONFIG, typeof(Mra2_1625_GetConfigResponse) },
			{ Id.SETCONFIG, typeof(SetConfigResponse) },
			{ Id.MEASURETEMPERATURE, typeof(MeasureTemperatureResponse) }
		};

		///  This encoding allows old firmware to use new reader. Old firmware has no f/w version response
		///  but reader needs it to understand how commands are encoded.
		public static readonly Dictionary<SwVersion, Dictionary<Id, Type>> Mra2_Response = new Dictionary<SwVersion, Dictionary<Id, Type>>() {
            { SwVersion.UNKNOWN, UnknownResponse },
		{ SwVersion._1514_, UnknownResponse },
		{ SwVersion._1552_, Mra2_1552_Response },
		{ SwVersion._1625_, Mra2_1625_Response },
		{ SwVersion._1734_, DefaultResponse }
	};

		/// <summary>
		/// The single-argument Decode sets hwVersion to MRA2 before indexing this, so that overload
		/// always reaches Mra2_Response.
		/// </summary>
		public static readonly Dictionary<HwVersion, Dictionary<SwVersion, Dictionary<Id, Type>>> Response = new Dictionary<HwVersion, Dictionary<SwVersion, Dictionary<Id, Type>>>() {
			{ HwVersion.MRA1, null },
		{ HwVersion.MRA2, Mra2_Response }
	};

		/// <summary>
		/// which api (as in memory structure) to expect for a given hw version
		/// </summary>
		public static readonly Dictionary<HwVersion, int> MinimalApiVersion = new Dictionary<HwVersion, int>()
	{
		{ HwVersion.MRA2, 0x0004 }, // this one is big endian
	};

		/// <summary>
		/// Static, so both values last across read sessions and are shared by every caller; while
		/// swVersion is UNKNOWN, Decode skips the directionality check and accepts only GETVERSION
		/// replies.
		/// </summary>
		public static HwVersion hwVersion = HwVersion.UNKNOWN; // this keeps track over multiple read sessions. 
		public static SwVersion swVersion = SwVersion.UNKNOWN; // this keeps track over multiple read sessions. 
	}
}
