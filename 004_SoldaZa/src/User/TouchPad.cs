/*
 * Reads and changes the Precision TouchPad state. The enabled flag and gesture switches come from
 * per-user registry values, presence comes from a WMI query over one PnP device class, and
 * enabling sends a Ctrl+Win+F24 key chord through keybd_event. Because that chord toggles rather
 * than sets, EnableTouchpadState reads the current state first and sends it only when the touchpad
 * is known to be disabled. GetTouchpadGesturesState checks presence before any registry read.
 */
using SoldaZa.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace SoldaZa.User
{
    public class TouchPad
    {
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        #region 类方法

        /// <summary>
        /// GetTouchpadState 获取触摸板状态
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static TouchpadState GetTouchpadState()
        {
            // A missing value (null), any number other than 0 or 1, or an exception from the
            // registry read gives Unknown.
            TouchpadState state = TouchpadState.Unknown;
            try
            {
                var touchPadState = RegeditTools.GetInt(TouchPadStateRegPath, TouchPadStateRegKey);
                switch (touchPadState)
                {
                    case 0:
                        state = TouchpadState.Disabled;
                        break;
                    case 1:
                        state = TouchpadState.Enabled;
                        break;
                    default:
                        state = TouchpadState.Unknown;
                        break;
                }
            }
            catch (Exception)
            {
            }
            return state;
        }

        /// <summary>
        /// EnableTouchpadState 设置触摸板状态
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool EnableTouchpadState()
        {
            TouchpadState state = TouchpadState.Enabled;
            try
            {
                //判断如果触摸屏状态已经是开启状态，则认为成功
                TouchpadState current = GetTouchpadState();
                // Sending the chord here would toggle an enabled touchpad off, so this returns
                // before any key is sent.
                if (current == state)
                {
                    return true;
                }
                // An unknown state is not toggled: the keys could switch an enabled touchpad off.
                if (current == TouchpadState.Unknown)
                {
                    return false;
                }

                //发送Ctrl+Win+F24组合键，来切换触摸板状态。
                #region //方法二
                uint dwFlags1 = 0;
                uint dwFlags2 = 2;
                // Each key is pressed with flags 0 in Ctrl, Win, F24 order, then sent again with
                // flag 2, keybd_event's key-up flag, so none stay held. True is returned once the
                // keys are sent, without reading the state back.
                keybd_event(VK_CONTROL, 0, dwFlags1, 0);
                keybd_event(VK_LWIN, 0, dwFlags1, 0);
                keybd_event(VK_F24, 0, dwFlags1, 0);
                keybd_event(VK_CONTROL, 0, dwFlags2, 0);
                keybd_event(VK_LWIN, 0, dwFlags2, 0);
                keybd_event(VK_F24, 0, dwFlags2, 0);
                return true;
                #endregion
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取触摸板手势启用状态
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool GetTouchpadGesturesState()
        {
            try
            {
                if (!IsTouchpadExist())
                {
                    return false;
                }
                // Keys are checked in list order, and the first one that is positive or reported
                // as KeyNotExist returns true. For example, ThreeFingerSlideEnabled at 0 and
                // ThreeFingerTapEnabled missing gives true at the second key. False comes only
                // when no key meets either test.
                foreach (var key in TouchpadGesturesRegKey)
                {
                    var (gesState, registryState) = RegeditTools.GetIntWithState(TouchpadGesturesRegPath, key);
                    if (gesState > 0)          //如果有启用状态，返回启用
                    {
                        return true;
                    }
                    if (registryState == RegeditTools.RegistryState.KeyNotExist) //如果注册表不存在，则认为有默认启用，返回启用
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// IsTouchpadExist
        ///  判断设备是否有触摸板
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool IsTouchpadExist()
        {
            try
            {
                using (global::System.Management.ManagementObjectSearcher searcher = new global::System.Management.ManagementObjectSearcher(
                    new global::System.Management.SelectQuery("SELECT * FROM Win32_PnPEntity WHERE ClassGuid = '{745a17a0-74d3-11d0-b6fe-00a0c90f57da}'")
                    ))
                {
                    // Matches a hardware ID containing P:, one or more zeros, D, a run of
                    // non-space characters, U:, one or more zeros and 5; the first matching entity
                    // returns true.
                    string targetReg = @"P:[0]+D\S+U:[0]+5";
                    foreach (global::System.Management.ManagementObject share in searcher.Get())
                    {
                        // Entities with a null HardwareID are skipped; a failing query gives
                        // false.
                        string[] devices = (string[])(share["HardwareID"]);
                        if (devices != null)
                        {
                            foreach (var dev in devices)
                            {
                                if (Regex.Match(dev, targetReg).Success)
                                {
                                    var deviceName = (string)share["Name"];
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion

        #region 类参数


        private static readonly string TouchPadStateRegPath = @"\HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\PrecisionTouchPad\Status";
        private static readonly string TouchPadStateRegKey = "Enabled";

        #region TouchpadGesture
        private static readonly string TouchpadGesturesRegPath = @"\HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\PrecisionTouchPad";
        /// <summary>
        /// The four gesture values GetTouchpadGesturesState checks, in this order.
        /// </summary>
        private static readonly List<string> TouchpadGesturesRegKey = new List<string>() { "ThreeFingerSlideEnabled", "ThreeFingerTapEnabled", "FourFingerSlideEnabled", "FourFingerTapEnabled" };
        #endregion

        /// <summary>
        /// Virtual-key codes passed to keybd_event for the toggle chord.
        /// </summary>
        static byte VK_CONTROL = 0x11;
        static byte VK_LWIN = 0x5B;
        static byte VK_F24 = 0x87;

        #endregion

        #region 原public属性
        public enum TouchpadState
        {
            Disabled = 0,
            Enabled = 1,
            /// <summary>
            /// Unknown covers a missing or unexpected registry value, and EnableTouchpadState
            /// refuses to toggle in that case.
            /// </summary>
            Unknown = 2
        }
        #endregion
    }
}
