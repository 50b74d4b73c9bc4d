/*
 * Declares the managed side of a native firmware-update SDK. Its enums carry numbers that mirror
 * the codes the native libraries report, and its structs are laid out to match native memory. It
 * also binds by P/Invoke into AirohaHidCoreLib.dll and AirohaCommandLib.dll. Many HID core
 * functions come in pairs: a global form and an Ex form, and most Ex forms take an int handle as
 * their first argument. Reports come back through the delegate types at the end, which are either
 * registered directly or carried as function pointers inside INIT_PARAM. Result is the shape a
 * report has when it reaches SDK_ApiResultCallback.
 */
using System;
using System.Runtime.InteropServices;

namespace MelriZa
{
    #region enum
    /// <summary>
    /// Every value is fixed explicitly because the message ID arrives from native code as a plain
    /// int, so changing a number changes which report it matches; the groups are 9001–9999,
    /// 10000–10017 and 20000–20004.
    /// </summary>
    public enum AirohaMessageID
    {
        //Report to client
        CHIP_SETTING = 9001,
        DEVICE_TYPE = 9002,
        AGENT_CHANNEL = 9003,
        SEND_CUSTOM_CMD = 9999,
        PROGRESS = 10000,
        NORMAL = 10001,
        TASK_TIMEOUT_RETRY = 10002,
        QUERY_SINGLE_FOTA_INFO = 10003,
        QUERY_DUAL_FOTA_INFO = 10004,
        DEVICE_CANCEL = 10005,
        DFU_PING = 10006,
        RECONNECT = 10007,
        CONNECT = 10008,
        COMMIT = 10009,
        FOTA_STATUS = 10010,
        INTEGRITY_CHECK_SUCCESS = 10011,
        DFU_SUCCESS = 10012,
        DFU_FAIL = 10013,
        DFU_USER_CANCEL = 10014,
        BATTERY_LOW = 10015,
        READ_WRITE_ERROR = 10016,
        LOG_DUMP_PROGRESS = 10017,
        
        //Notify from MCU
        MCU_COMMIT = 20000,
        MCU_CHECK_INTEGRITY = 20001,
        MCU_STATE = 20002,
        MCU_UPDATE_SUCCESS = 20003,
        
        UNKNOWN_NOTIFY_FROM_DEVICE = 20004
    };
    
    /// <summary>
    /// This is a separate code space from AIROHA_STATUS below: here timeout is 2, while there it is
    /// 1. A status code must therefore be cast to the enum that belongs to the API it came from.
    /// </summary>
    public enum AirohaStatusCode
    {
        STATUS_SUCCESS = 0,
        STATUS_DFU_SUCCESS = 1,
        STATUS_TIMEOUT = 2,
        STATUS_CANCEL = 3,
        STATUS_FAIL = 4,
        STATUS_REBOOT = 5,
        STATUS_RECONNECT = 6,
        STATUS_CONNECT = 7,
        STATUS_DISCONNECT = 8,
        STATUS_NOTIFY = 9
    };

    public enum AirohaDeviceType
    {
        /// <summary>
        /// UNKNOWN sits at -1, outside the 0–2 range of the named device types.
        /// </summary>
        UNKNOWN = -1,
        HEADSET = 0,
        EARBUDS = 1,
        DONGLE = 2
    };

    /// <summary>
    /// It shares the names and numbers 0–5 with AirohaCmdRecipient and adds 6–8, so a value from 0
    /// to 5 casts between the two enums unchanged.
    /// </summary>
    public enum AirohaDeviceControlEnum
    {
        LOCAL                   = 0,
        REMOTE                  = 1,
        LOCAL_RELAY_TO_PARTNER  = 2,
        REMOTE_RELAY_TO_PARTNER = 3,
        DUAL                    = 4,
        TWS                     = 5,
        REMOTE_DUAL             = 6,
        BTHID                   = 7,
        BTHID_TWS               = 8
    }

    public enum AirohaCmdRecipient
    {
        LOCAL                   = 0,
        REMOTE                  = 1,
        LOCAL_RELAY_TO_PARTNER  = 2,
        REMOTE_RELAY_TO_PARTNER = 3,
        DUAL                    = 4,
        TWS                     = 5,
    }

    /// <summary>
    /// There is no member with value zero, so a default-initialized field of this type matches
    /// neither member.
    /// </summary>
    public enum AirohaConnectionStatus
    {
    	CONN_ERROR = -1,
    	CONNECTED = 1
    }

    public enum LOG_LEVEL
    {
        LOG_ERROR    = 0,
        LOG_INFO     = 1,
        LOG_DEBUG    = 2
    };

    /// <summary>
    /// Numbering starts at 10, so an int from GetProductCategory or GetProductCategoryEx outside
    /// 10–16 casts to an unnamed value rather than to UNKNOWN.
    /// </summary>
    public enum AirohaProductCategory
    {
        AB1565_ULL2_DONGLE = 10,
        AB1585_dual_chip_BT = 11,
        AB1585_dual_chip_ULL2_USB = 12,
        AB1565_Earbuds = 13,
        AB1568_Earbuds = 14,
        AB1568_ULL2_DONGLE = 15,
        UNKNOWN = 16
    };

    /// <summary>
    /// How the SDK reaches the device: the dongle over USB, the headset through the dongle.
    /// </summary>
    public enum AirohaConnType
    {
        /// <summary>
        /// Only 0 and 2 are named; 1 has no member.
        /// </summary>
        AIR_AGENT_BY_BLE_BR_DUAL = 0,
        AIR_MANAGER_BY_USB = 2
    };

    public enum AirohaRoleType
    {
        CONNID_TYPE_SP = 0
    };

    /// <summary>
    /// Message IDs of the Result reports of the Ex API; the stand-in SDK in stubs/ uses the same
    /// numbers.
    /// </summary>
    public enum AIROHA_EVENT
    {
        EVT_AIROHA_MODULE_FOUND = 1,
        EVT_FW_VERSION = 2,
        EVT_COMMON_FW_VERSION = 3,
        EVT_DFU_PROGRESS = 4,
        EVT_SECURITY_INFO = 5,
        EVT_POLICY_INFO = 6
    };

    /// <summary>
    /// Status codes of the Result reports of the Ex API; the stand-in SDK in stubs/ uses the same
    /// numbers.
    /// </summary>
    public enum AIROHA_STATUS
    {
        AIROHA_STATUS_SUCCESS = 0,
        AIROHA_STATUS_TIMEOUT = 1,
        AIROHA_STATUS_IO_ERROR = 2,
        AIROHA_STATUS_TARGET_INVALID = 3,
        AIROHA_STATUS_DFU_UPDATING = 4,
        AIROHA_STATUS_DFU_COMPLETED = 5,
        AIROHA_STATUS_DFU_NEW_FW_NEEDED = 6,
        AIROHA_STATUS_DFU_SAME_FW_VERSION = 7,
        AIROHA_STATUS_DFU_INVALID_FW_VERSION = 8,
        AIROHA_STATUS_DFU_INVALID_FW_LEN = 9
    };

    #endregion

    #region Data_Structures
    /// <summary>
    /// One SDK report as queued by the result callbacks for the message thread.
    /// </summary>
    public class AirohaMessage
    {
        /// <summary>
        /// Unlike Result, this class appears in no import signature, so its field order (statusCode
        /// before msgID) carries no layout meaning.
        /// </summary>
        public int statusCode;
        public int msgID;
        public double extra1;
        public double extra2;
        public byte[] extra3;
        public byte[] data3_raw;
    }

    /// <summary>
    /// Native code hands this struct by value to SDK_ApiResultCallback, so the sequential layout
    /// must match the native struct. With default packing, msgID is at offset 0, statusCode at 4,
    /// extra1 at 8, extra2 at 16 and the inline extra3 block at 24, for 536 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet= CharSet.Ansi)]
    public struct Result {
        public int msgID;
        public int statusCode;
        public double extra1;
        public double extra2;
        /// <summary>
        /// ByValArray copies a fixed inline block, so an unmarshaled extra3 always has 512
        /// elements, whatever length of payload the report actually uses.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] extra3;
    }

    /// <summary>
    /// GetDfuBinPackageInfo and its Ex form fill this struct in place through ref. The native side
    /// sees three inline ANSI character buffers of 64, 64 and 28 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct FotaPackageInformation
	{
		/// <summary>
		/// SizeConst counts characters including the terminator, and each returned string ends at
		/// the first NUL in its buffer.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string ic_name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string fw_name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 28)]
		public string version;
	}

    /// <summary>
    /// This struct is passed by value to GetDeviceHandleEx and InitializeAirohaSDKEx, and its two
    /// delegates travel as function pointers. The native side may call them later, so the delegate
    /// instances must stay referenced from managed code or the garbage collector may reclaim them.
    /// CharSet has no effect here because no field is a string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct INIT_PARAM {
        public ushort vid;
        public ushort pid;
        public int conn_dev_type;
        public int target_dev_type;
        public AirohaDFUInterface.SDK_LogCallback log_cb;
        public AirohaDFUInterface.SDK_ApiResultCallback result_cb;
    }
    #endregion

	public static class AirohaDFUInterface
    {
        #region AirohaHIDCoreLib DllImport Functions
        /// <summary>
        /// The parameter is a byte, so an enum value has to be cast explicitly before the call.
        /// </summary>
        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "setConnectedDeviceType", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetConnectedDeviceType(byte type);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "GetDeviceHandleEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetDeviceHandleEx(INIT_PARAM init_param);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "initializeAirohaSDK", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 InitializeDevice(ushort vid, ushort pid);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "InitializeAirohaSDKEx", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 InitializeAirohaSDKEx(INIT_PARAM init_param);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "close", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Close();

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "CloseAirohaSDKEx", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseAirohaSDKEx();

        /// <summary>
        /// This and the two registrations below store only a function pointer on the native side.
        /// The caller must therefore hold the delegate in a live field, because a collected
        /// delegate makes the next callback fail.
        /// </summary>
        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "registerSetLogEnqueueCallback", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterSetLogEnqueueCallback(SDK_LogCallback log);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "registerUpdateResultCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterUpdateResultCallback(SDK_ResultCallback cb);

        /// <summary>
        /// This import is declared StdCall, while the neighbouring imports use Cdecl. In a 32-bit
        /// process each declaration must match how its native export cleans the stack; on 64-bit
        /// Windows the two conventions coincide.
        /// </summary>
        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "registerUpdateApiResultCallback", CallingConvention = CallingConvention.StdCall)]
        public static extern void registerUpdateApiResultCallback(SDK_ApiResultCallback cb);

        /// <summary>
        /// file_name is marshaled as an ANSI string, which is the default CharSet, and pkgInfo is
        /// written in place; the int result is returned unchanged.
        /// </summary>
        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "getDfuBinPackageInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetDfuBinPackageInfo(string file_name, ref FotaPackageInformation pkgInfo);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "GetDfuBinPackageInfoEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetDfuBinPackageInfoEx(int handle, string file_name, ref FotaPackageInformation pkgInfo);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "getProductCategory", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetProductCategory();

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "GetProductCategoryEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetProductCategoryEx(int handle);
    
        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "requestDFUInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestDFUInfo();

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "RequestDFUInfoEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestDFUInfoEx(int handle);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "setTargetDevice", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetTargetDevice(byte target);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "SetTargetDeviceEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetTargetDeviceEx(int handle, byte target);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "setBatteryLevel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetBatteryLevel(int level);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "SetBatteryLevelEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetBatteryLevelEx(int handle, int level);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "setDfuAgentFilepath", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setDfuAgentFilepath(string path);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "SetDfuAgentFilepathEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDfuAgentFilepathEx(int handle, string path);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "setDfuPartnerFilepath", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDfuPartnerFilepath(string path);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "SetDfuPartnerFilepathEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDfuPartnerFilepathEx(int handle, string path);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "startDataTransfer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StartDataTransfer();

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "StartDataTransferEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StartDataTransferEx(int handle);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "applyNewFirmware", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ApplyNewFirmware(int battery_level);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "ApplyNewFirmwareEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ApplyNewFirmwareEx(int handle, int battery_level);

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "StopDataTransfer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopDataTransfer();

        [DllImport("AirohaHidCoreLib.dll", EntryPoint = "StopDataTransferEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopDataTransferEx(int handle);
        #endregion

        #region AirohaCommandLib DllImport Functions
        /// <summary>
        /// Unlike the HID core imports, this export takes the VID and PID as ANSI strings and
        /// returns a raw native pointer.
        /// </summary>
        [DllImport("AirohaCommandLib.dll", EntryPoint = "Open", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OpenDevice(
            [MarshalAs(UnmanagedType.LPStr)] string VID, [MarshalAs(UnmanagedType.LPStr)] string PID);

        /// <summary>
        /// With no EntryPoint, the export is looked up by the method name. The bool result is
        /// marshaled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("AirohaCommandLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PowerOffDevice(UInt16 vid, UInt16 pid);

        [DllImport("AirohaCommandLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ResetDevice(UInt16 vid, UInt16 pid);
        #endregion

        #region HID Call Backs
        /// <summary>
        /// log arrives as an ANSI char pointer and is converted to a managed string for the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void SDK_LogCallback(int log_level, string log);

        /// <summary>
        /// This delegate has no UnmanagedFunctionPointer attribute, so it uses the platform default
        /// convention and ANSI strings. Its parameter order, statusCode then msgID, is the reverse
        /// of the field order in Result.
        /// </summary>
        public delegate void SDK_ResultCallback(int statusCode, int msgID, string msg);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void SDK_ApiResultCallback(Result result);
        #endregion
    }
}
