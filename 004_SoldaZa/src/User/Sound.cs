/*
 * Reports and changes the default audio device's volume, mute state, earphone use and microphone
 * state, mostly through functions in NativeWrapper.dll, with registry reads and a WMI query for
 * the rest. Volume is a 0–1 float on the native side and a 0–100 integer here. The too-high and
 * too-low checks and the normal-level setter take their limits from GetVolumeThreshold. That
 * method picks earphone or speaker defaults from the native earphone test and lets a registry
 * value in 0–100 override them. Most public methods catch exceptions and fall back to a fixed
 * result such as -1, false, 0, UnMuted or Normal. On desktop machines the microphone is always
 * treated as present and never muted.
 */
using SoldaZa.Utils;
using System;
using System.Runtime.InteropServices;

namespace SoldaZa.User
{
    public class Sound
    {
        /// <summary>
        /// Native entry points; for the int-returning ones this class treats only the value 1 as
        /// true, and the Boolean setters' results are passed back as the success value.
        /// </summary>
        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern float GetMasterVolumeLevel();

        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean SetMasterVolumeLevel(float level);

        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetMasterVolumeMute();

        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean SetMasterVolumeMute(bool state);
        
        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int IsDefaultAudioDeviceHeadphones();

        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean IsMasterDeviceEarphone();

        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean GetAudioDeviceNum(ref SoundDeviceNum soundDeviceNum);

        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetMasterMicophoneMute();

        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean SetMasterMicophoneMute(bool state);

        #region 类参数

        /// <summary>
        /// Registry location of optional per-user overrides for the volume thresholds; each value
        /// name below is looked up there by GetVolumeThreshold.
        /// </summary>
        private static readonly string ThresholdValueRegPath = @"\HKEY_CURRENT_USER\SOFTWARE\NEC\DranovioSupport\ThresholdValue";
        private static readonly string VolumeLowerThresholdValueRegKey = "VolumeLowerThresholdValue";
        private static readonly string VolumeNormalValueRegKey = "VolumeNormalValue";
        private static readonly string VolumeUpperThresholdValueRegKey = "VolumeUpperThresholdValue";
        private static readonly string EarphoneVolumeUpperThresholdValueRegKey = "EarphoneVolumeUpperThresholdValueRegKey";

        /// <summary>
        /// Fallback thresholds on the 0–100 scale, used when the registry value is absent or
        /// outside 0–100; the earphone variants apply when IsMasterDeviceEarphone returns true.
        /// </summary>
        private const int EarphoneVolumeLowerThresholdValue = 1;
        private const int VolumeLowerThresholdValue = 5;
        private const int VolumeNormalValue = 50;
        private const int EarphoneVolumeUpperThresholdValue = 80;     //先default值来定，每次用到先从regedit获取
        private const int VolumeUpperThresholdValue = 70;                   //同上

        /// <summary>
        /// Microphone语音访问注册表路径,适用于win10以上
        /// </summary>
        private static readonly string MicrophoneAccessRegPath = @"\HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone";

        /// <summary>
        /// Microphone语音访问注册表项
        /// </summary>
        private static readonly string MicrophoneAccessRegKey = "Value";

        #endregion

        #region 类方法     

        /// <summary>
        /// Returns one threshold on the 0–100 scale. The earphone test runs first for every type,
        /// though NormalValue ignores it. LowerValue reads the same registry value for both device
        /// kinds and only the fallback changes, while UpperValue switches both name and fallback.
        /// Example: earphone default device, UpperValue and no registry entry gives 80, a stored
        /// 150 also gives 80, and a stored 60 gives 60. Exceptions from the native call are not
        /// caught here.
        /// </summary>
        private static int GetVolumeThreshold(SoundValueType type)
        {
            string regKeyName;
            var defaultValue = 0;
            bool earphoneMark = IsMasterDeviceEarphone();
            switch (type)
            {
                case SoundValueType.LowerValue:
                    regKeyName = VolumeLowerThresholdValueRegKey;
                    defaultValue = earphoneMark ? EarphoneVolumeLowerThresholdValue : VolumeLowerThresholdValue;
                    break;
                case SoundValueType.NormalValue:
                    regKeyName = VolumeNormalValueRegKey;
                    defaultValue = VolumeNormalValue;
                    break;
                case SoundValueType.UpperValue:
                    if (earphoneMark)
                    {
                        regKeyName = EarphoneVolumeUpperThresholdValueRegKey;
                        defaultValue = EarphoneVolumeUpperThresholdValue;
                    }
                    else
                    {
                        regKeyName = VolumeUpperThresholdValueRegKey;
                        defaultValue = VolumeUpperThresholdValue;
                    }
                    break;
                // Only reached for a value outside the three declared members; returns -1 without
                // reading the registry.
                default:
                    return -1;
            }
            var value = RegeditTools.GetInt(ThresholdValueRegPath, regKeyName);
            if (value == null || value > 100 || value < 0)
            {
                value = defaultValue;
            }
            return (int)value;
        }

        /// <summary>
        /// Lets the native call fill a zero-initialised SoundDeviceNum and returns its Headphones
        /// field. The Boolean result is not checked, and any exception gives 0.
        /// </summary>
        public static int GetEarPhoneQuantity()
        {
            try
            {
                SoundDeviceNum soundDeviceNum = new SoundDeviceNum();
                GetAudioDeviceNum(ref soundDeviceNum);
                return soundDeviceNum.Headphones;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        #endregion

        #region 原独立方法

        /// <summary>
        /// 判断是否存在耳机
        /// </summary>
        /// <returns></returns>
        private static bool IsEarPhoneExist()
        {
            // Any positive headphone count means present; a count of 0 or a failure gives false.
            int earphoneNumber = 0;
            try
            {
                earphoneNumber = GetEarPhoneQuantity();
            }
            catch (Exception)
            {

            }
            return earphoneNumber > 0;
        }

        /// <summary>
        /// 判断耳机是否为默认设备
        /// </summary>
        /// <returns></returns>
        private static bool IsEarPhoneWorkingAsDefault()
        {
            try
            {
                // Only an exact 1 from the native check is true; any other value or an exception
                // gives false.
                if (IsDefaultAudioDeviceHeadphones() == 1)
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }


        #endregion

        /// <summary>
        /// MuteState 获取设备静音关闭状态
        /// </summary>
        public enum MuteState
        {
            UnMuted = 0,
            Muted = 1,
        }

        /// <summary>
        /// EarphoneState 获取耳机使用状态
        /// </summary>
        public enum EarphoneState
        {
            NotConnected = 0,       //耳机未连接
            NotDefault = 1,         //耳机已连接但非默认播放设备
            WorkingAsDefault = 2,   //耳机作为默认播放设备
        }

        /// <summary>
        /// SoundDeviceState 获取设备异常状态
        /// </summary>
        public enum SoundDeviceState
        {
            Normal = 0,
            /// <summary>
            /// GetSoundDeviceState reports Error when any sound device has a nonzero
            /// ConfigManagerErrorCode.
            /// </summary>
            Error = 1
        }

        /// <summary>
        /// Selects which threshold GetVolumeThreshold reads.
        /// </summary>
        private enum SoundValueType
        {
            LowerValue = 0,
            NormalValue = 1,
            UpperValue = 2
        }

        /// <summary>
        /// 各类音频设备的数量
        /// </summary>
        private struct SoundDeviceNum
        {
            /// <summary>
            /// The field order is the layout filled by reference through GetAudioDeviceNum, so
            /// reordering, removing or inserting fields changes which count lands in Headphones and
            /// Microphone.
            /// </summary>
            public int RemoteNetworkDevice;
            public int Speakers;
            public int LineLevel;
            public int Headphones;
            public int Microphone;
            public int Headset;
            public int Handset;
            public int UnknownDigitalPassthrough;
            public int SPDIF;
            public int DigitalAudioDisplayDevice;
            public int UnknownFormFactor;
            public int EndpointFormFactor_enum_count;
        }
        #region 用户音量、静音相关

        /// <summary>
        /// GetVolumeLevel 获取当前设备音量
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static int GetVolumeLevel()
        {
            // -1 marks a volume that could not be read, from a negative native result or an
            // exception; callers check volume >= 0 before comparing.
            int volume = -1;
            try
            {
                var mVolume = GetMasterVolumeLevel();
                if (mVolume >= 0)
                    volume = Convert.ToInt32(mVolume * 100);
                return volume;
            }
            catch (Exception)
            {
                return volume;
            }

        }

        /// <summary>
        /// IsVolumeTooHigh 用于判别音量是否过高
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool IsVolumeTooHigh()
        {
            var isVolumeTooHigh = false;
            try
            {
                var volume = GetVolumeLevel();
                // Strict comparison: with the speaker fallback of 70, volume 70 is not too high
                // and 71 is; with earphones the fallback is 80. An unreadable volume skips the
                // check and leaves false.
                if (volume >= 0 && volume > GetVolumeThreshold(SoundValueType.UpperValue))
                {
                    isVolumeTooHigh = true;
                }
            }
            catch (Exception)
            {
            }

            return isVolumeTooHigh;
        }

        /// <summary>
        /// IsVolumeTooLow 用于判断音量是否过低
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool IsVolumeTooLow()
        {
            var isVolumeTooLow = false;
            try
            {
                var volume = GetVolumeLevel();
                // Also strict: with the speaker fallback of 5, volume 4 is too low and 5 is not;
                // with the earphone fallback of 1 only 0 is too low.
                if (volume >= 0 && volume < GetVolumeThreshold(SoundValueType.LowerValue))
                {
                    isVolumeTooLow = true;
                }
            }
            catch (Exception)
            {
            }
            return isVolumeTooLow;
        }

        /// <summary>
        /// GetMuteState 获取设备静音关闭状态
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static MuteState GetMuteState()
        {
            try
            {
                int isMuted = GetMasterVolumeMute();
                // Any native result other than 1, or an exception, reports UnMuted.
                if (isMuted == 1)
                {
                    return MuteState.Muted;
                }
            }
            catch (Exception)
            {

            }
            return MuteState.UnMuted;
        }

        /// <summary>
        /// SetVolumeMute 对系统进行静音
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool SetVolumeMute()
        {
            // Always requests mute on; returns the native result, or false if the call throws.
            bool state = true;
            try
            {
                return SetMasterVolumeMute(state);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 切换到正常音量 SetVolumeNormalLevel
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool SetVolumeNormalLevel()
        {
            // The threshold is converted to the native 0–1 scale, so the default 50 becomes 0.5f.
            // GetVolumeThreshold runs before the try block, so an exception from it is not turned
            // into false here.
            var normalValue = GetVolumeThreshold(SoundValueType.NormalValue) / 100.00f;
            if (normalValue > 100 || normalValue < 0)
            {
                return false;
            }
            try
            {
                if (SetMasterVolumeLevel((float)normalValue))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {

                return false;
            }
        }

        #endregion

        #region 声音设备状态相关

        /// <summary>
        /// GetSoundDeviceState 获取设备异常状态（windows）
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static SoundDeviceState GetSoundDeviceState()
        {
            // Becomes Error once any Win32_SoundDevice instance has a nonzero
            // ConfigManagerErrorCode and never goes back to Normal within the call; with no
            // devices, or a query that fails before an error is seen, it stays Normal.
            var dState = SoundDeviceState.Normal;
            try
            {
                using (global::System.Management.ManagementObjectSearcher searcher = new global::System.Management.ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice"))
                {
                    foreach (global::System.Management.ManagementObject share in searcher.Get())
                    {
                        // The unboxing cast throws if the property is null or not a UInt32; the
                        // catch then ends the loop and keeps the state reached so far.
                        var error = (UInt32)share.GetPropertyValue("ConfigManagerErrorCode");
                        if (error != 0)
                        {
                            dState = SoundDeviceState.Error;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return dState;
        }

        #endregion

        #region 耳机使用相关

        /// <summary>
        /// 获取当前操作系统耳机使用状态
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static EarphoneState GetEarphoneState()
        {
            // Existence is checked before default status, so when no headphone is counted the
            // result is NotConnected whatever the default-device check would say.
            if (!IsEarPhoneExist())
            {
                return EarphoneState.NotConnected;
            }
            if (IsEarPhoneWorkingAsDefault())
            {
                return EarphoneState.WorkingAsDefault;
            }
            return EarphoneState.NotDefault;
        }

        #endregion

        #region 麦克风相关

        /// <summary>
        /// 获取当前操作系统麦克风数量
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static int GetMicrophoneQuantity()
        {
            // Only a positive Microphone count is returned; zero, a negative count or an exception
            // gives 0, and the native Boolean result is not checked.
            int number = 0;
            try
            {
                SoundDeviceNum soundDeviceNum = new SoundDeviceNum();
                GetAudioDeviceNum(ref soundDeviceNum);
                if (soundDeviceNum.Microphone > 0)
                {
                    number = soundDeviceNum.Microphone;
                }
            }
            catch (Exception)
            {
            }
            return number;
        }

        /// <summary>
        /// 判断操作系统麦克风是否已被关闭访问
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool IsMicDisabled()
        {
            bool state = false;
            try
            {
                // Reads the machine-wide consent value under HKEY_LOCAL_MACHINE; the comparison is
                // exact and case-sensitive, so only "Deny" reports disabled and a missing or other
                // value gives false.
                var micAccessState = RegeditTools.GetString(MicrophoneAccessRegPath, MicrophoneAccessRegKey);
                if (micAccessState == "Deny") //微软用Allow和Deny。
                    state = true;
            }
            catch (Exception)
            {

            }

            return state;
        }

        /// <summary>
        /// 判断麦克风是否存在
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool IsMicExist()
        {
            try
            {
                //台式机音频设备Mic不支持语音输入，驱动获取数量存在问题。基线中提供，要求Desktop机型默认存在Mic功能。
                if (System.PCConfiuration.GetMachineType() == System.PCConfiuration.MachineType.Desktop)
                {
                    return true;
                }
                // Off desktop, presence needs a positive Microphone count; an exception, including
                // one from the machine-type check, gives false.
                SoundDeviceNum soundDeviceNum = new SoundDeviceNum();
                GetAudioDeviceNum(ref soundDeviceNum);
                //存在麦克风输入
                if (soundDeviceNum.Microphone > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// 判断麦克风是否处于静音状态
        /// 台式机选择不支持有静音状态
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static bool IsMicMute()
        {
            bool isMicMuted = false;
            try
            {
                //台式机选择不支持有静音状态
                if (System.PCConfiuration.GetMachineType() == System.PCConfiuration.MachineType.Desktop)
                {
                    return false;
                }

                // Only exactly 1 counts as muted; other results and exceptions leave false.
                var state = GetMasterMicophoneMute();
                if (state == 1)
                    isMicMuted = true;
            }
            catch (Exception)
            {

            }
            return isMicMuted;
        }

        /// <summary>
        /// 取消麦克风静音状态
        /// </summary>
        /// <returns></returns>
        [Logging]
        public static void UnMuteMic()
        {
            // Passing false requests unmute; the native result is discarded and exceptions are
            // swallowed, so callers get no sign of failure.
            bool state = false;
            try
            {
                SetMasterMicophoneMute(state);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
