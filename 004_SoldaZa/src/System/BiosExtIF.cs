/*
 * Wraps native firmware and embedded-controller calls from NativeWrapper.dll behind static methods
 * that return plain booleans and enums. Each public action goes through a [Logging]-marked wrapper
 * into a private Impl method. That method checks a capability bit first and issues the native
 * command only when the bit is set, so ResetBios and CutoffBattry do nothing when their bit is
 * clear. A fixed sentinel pre-fills every native out value, and post code and CATERR reads treat a
 * result still equal to it as no data. GetPostCodeValue has no try block; the other Impl methods
 * turn native failures and exceptions into false, Normal or NoError.
 */
using System;
using System.Runtime.InteropServices;
using SoldaZa.Utils;
 
namespace SoldaZa.System
{
    public class BiosExtIF
    {
        /// <summary>
        /// Capability masks. Bit 0 is read from BrtcGetCapabilities for BIOS reset. Bits 1, 2 and 3
        /// are read from EcfcGetCapabilities for battery cutoff, CATERR and battery error
        /// reporting.
        /// </summary>
        private const int BITZERO = 1 << 0;
        private const int BITFIRST = 1 << 1;
        private const int BITSECOND = 1 << 2;
        private const int BITTHIRD = 1 << 3;
        /// <summary>
        /// Returned by GetLastShutdownType, which also falls back to Normal when any capability
        /// check, native call or post code reading fails, so Normal does not by itself prove a
        /// clean shutdown.
        /// </summary>
        public enum ShutdownType
        {
            // Normal shutdown
            Normal = 0,
            // Forced shutdown
            Forced = 1,
        };

        // Battery error state flags
        [Flags]
        public enum BatteryErrorState
        {
            // No error
            NoError = 0,
            // S-4 SMBus failure
            SMBusFailure        = 0x00000010,
            // S-3 WakeUpCharge timeout
            WakeUpChargeTimeout = 0x00000008,
            // S-2 PreCharge timeout
            PreChargeTimeout    = 0x00000004,
            // S-1 Over Temperature
            OverTemperature     = 0x00000002,
            // S-0 PermanentFailure
            PermanentFailure    = 0x00000001,
        };

        /// <summary>
        /// Sentinel loaded into each native out value before the call. The post code and CATERR
        /// paths treat a result still equal to it as no reading, not as data.
        /// </summary>
        private const int InitialValue_ = 0x39610389;

		/// <summary>
		/// Each import returns the native success flag and writes a 32-bit value to output. A
		/// missing DLL or export throws DllNotFoundException or EntryPointNotFoundException on
		/// first call, which most Impl methods catch and turn into a failure result.
		/// </summary>
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool BrtcGetCapabilities(out uint output);
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EcfcGetCapabilities(out uint output);
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool BrtcLoadDefaults(out uint output);
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EcfcCufOffBattery(out uint output);
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EcfcReadPostCode(out uint output);
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EcfcClearPostCode(out uint output);
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EcfcReadCATERR(out uint output);
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EcfcClearCATERR(out uint output);
		[DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EcfcReadBATTERR(out uint output);

        #region Bios Common Method
        /// <summary>
        /// True only when both the BIOS reset bit and the battery cutoff bit are reported.
        /// </summary>
        [Logging]
        public static bool GetBiosCapabilities()
        {
            return GetBiosCapabilitiesImpl();
        }

        [Logging]
        private static bool GetResetBiosCapability()
        {
            return GetResetBiosCapabilityImpl();
        }

        [Logging]
        private static bool GetCutoffBattryCapability()
        {
            return GetCutoffBattryCapabilityImpl();
        }

        [Logging]
        public static bool ResetBios()
        {
            return ResetBiosImpl();
        }

        [Logging]
        public static bool CutoffBattry()
        {
            return CutoffBattryImpl();
        }

        [Logging]
        private static bool GetBatteryErrorCapability()
        {
            return GetBatteryErrorCapabilityImpl();
        }

        [Logging]
        private static bool ResetBiosCore()
        {
            return ResetBiosCoreImpl();
        }

        [Logging]
        private static bool CutoffBattryCore()
        {
            return CutoffBattryCoreImpl();
        }
        #endregion


        #region Post Code Method
        /// <summary>
        /// Unlike GetLastShutdownType, this reads the post code without checking capabilities and
        /// has no try block, so an exception from the native call reaches the caller.
        /// </summary>
        public static bool GetPostCodeValue(out uint postCodeValue)
        {
            uint postCodeValueTmp = InitialValue_;
            // Succeeds only if the native call reports success and also replaced the sentinel. On
            // every other path the out value is set back to the sentinel and false is returned.
            if (true == EcfcReadPostCode(out postCodeValueTmp) && (postCodeValueTmp != InitialValue_))
            {
                postCodeValue = postCodeValueTmp;
                return true;
            }
            postCodeValue = InitialValue_;
            return false;
        }
        [Logging]
        public static ShutdownType GetLastShutdownType()
        {
            return GetLastShutdownTypeImpl();
        }

        [Logging]
        public static ShutdownType HasPostCodeHaveErrorAndClearPostCode()
        {
            return HasPostCodeHaveErrorAndClearPostCodeImpl();
        }

        [Logging]
        public static bool ClearPostCode()
        {
            return ClearPostCodeImpl();
        }
        #endregion

        #region CATERR Method
        [Logging]
        private static bool GetCATERRCapability()
        {
            return GetCATERRCapabilityImpl();
        }

        [Logging]
        public static bool HasCATERR()
        {
            return HasCATERRImpl();
        }
        #endregion

        #region BATTERR method
        [Logging]
        public static BatteryErrorState GetBatteryErrorState()
        {
            return GetBatteryErrorStateImpl();
        }
        #endregion

        #region Private method
        /// <summary>
        /// Both capability queries run on every call, even when the first one already failed,
        /// because both are evaluated before the combined test.
        /// </summary>
        private static bool GetBiosCapabilitiesImpl()
        {
            bool result = false;
            var resetResult = GetResetBiosCapability();
            var shutDownResult = GetCutoffBattryCapability();

            if (resetResult && shutDownResult) 
            {
                result = true;
            }
            return result;
        }

        private static bool GetResetBiosCapabilityImpl()
        {
            bool result = false;
            try
            {
                uint retOut = InitialValue_;
                if (false == BrtcGetCapabilities(out retOut))
                {
                    return false;
                }
                else
                {
                    // BITZERO is 1, so the masked value equals 1 exactly when bit 0 is set, and
                    // all other bits are ignored.
                    if ((retOut & BITZERO) == 1)
                    {
                        result = true;
                    }
                }
            }
            catch(Exception)
            {
                
            }
            return result;
        }

        private static bool GetCutoffBattryCapabilityImpl()
        {
            bool result = false;
            try
            {
                uint retOut = InitialValue_;
                if (false == EcfcGetCapabilities(out retOut))
                {
                    return false;
                }
                else
                {
                    // Worked case: a capability word of 0x6 masked with 0x2 gives 0x2, which
                    // equals BITFIRST, so cutoff is reported as supported.
                    if ((retOut & BITFIRST) == BITFIRST)
                    {
                        result = true;
                    }
                }
            }
            catch(Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// The capability gate runs before the action, so an unsupported or failed capability query
        /// returns false without calling BrtcLoadDefaults.
        /// </summary>
        private static bool ResetBiosImpl()
        {
            if (false == GetResetBiosCapability())
            {
                return false;
            }
            return ResetBiosCore();
        }

        private static bool CutoffBattryImpl()
        {
            if (false == GetCutoffBattryCapability())
            {
                return false;
            }
            return CutoffBattryCore();
        }

        private static bool GetBatteryErrorCapabilityImpl()
        {
            bool result = false;
            try
            {
                uint retOut = InitialValue_;
                if (false == EcfcGetCapabilities(out retOut))
                {
                    return false;
                }
                else
                {
                    if ((retOut & BITTHIRD) == BITTHIRD)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        private static bool ResetBiosCoreImpl()
        {
            bool result = false;
            try
            {
                uint retOut = InitialValue_;
                // The result is just the native success flag; the value written to retOut is
                // discarded.
                result  =  BrtcLoadDefaults(out retOut);
            }
            catch(Exception)
            {
            }
            return result;
        }

        private static bool CutoffBattryCoreImpl()
        {
            bool result = false;
            try
            {
                uint retOut = InitialValue_;
                result  =  EcfcCufOffBattery(out retOut);
            }
            catch(Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Forced needs every check to pass: both the reset and cutoff bits are set, the read
        /// succeeds, and the post code is not 0, 0xFF or the sentinel. For example, a reading of
        /// 0x2A gives Forced, while 0xFF gives Normal.
        /// </summary>
        private static ShutdownType GetLastShutdownTypeImpl()
        {
            try
            {
                bool resetResult = GetResetBiosCapability();
                bool shutDownResult = GetCutoffBattryCapability();

                if (!resetResult || !shutDownResult)
                {
                    return ShutdownType.Normal;
                }

                uint retOut = InitialValue_;
                if (false == EcfcReadPostCode(out retOut))
                {
                    return ShutdownType.Normal;
                }
                if (retOut == 0 || retOut == 0xFF)
                {
                    return ShutdownType.Normal;
                }
                if (retOut == InitialValue_)
                {
                    return ShutdownType.Normal;
                }
                return ShutdownType.Forced;
            }
            catch (Exception)
            {
            }
            return ShutdownType.Normal;
        }

        private static ShutdownType HasPostCodeHaveErrorAndClearPostCodeImpl()
        {
            ShutdownType result  = ShutdownType.Normal;
            try
            {
                result = GetLastShutdownType();
                if (result != ShutdownType.Normal)
                {
                    ClearPostCode();
                }
            }
            catch(Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Returns false when the native clear call returns false or throws.
        /// </summary>
        private static bool ClearPostCodeImpl()
        {
            bool result = false;
            try
            {
                uint retOut = InitialValue_;
                // The out value is ignored; success depends only on the native call returning
                // true.
                if (false == EcfcClearPostCode(out retOut))
                {
                    return result;
                }
            }
            catch(Exception)
            {
                return result;
            }
            return true;
        }

        private static bool GetCATERRCapabilityImpl()
        {
            bool result = false;
            try
            {
                uint retOut = InitialValue_;
                if (false == EcfcGetCapabilities(out retOut))
                {
                    return false;
                }
                else
                {
                    // Bit 2 of the embedded-controller capability word gates every CATERR read.
                    if ((retOut & BITSECOND) == BITSECOND)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        private static bool HasCATERRImpl()
        {
            uint retOut;
            try
            {
                retOut = InitialValue_;
                // The checks short-circuit from left to right. Without the capability bit, the
                // read is skipped. A failed read, or a value left at the sentinel, returns false
                // without clearing anything.
                if (false == GetCATERRCapability() ||
                    (false == EcfcReadCATERR(out retOut)) ||
                    (retOut == InitialValue_))
                {
                    /* if CATERR fail, we ignore it */
                    return false;
                }
                // A reading of exactly 1 returns false and leaves CATERR uncleared; any other
                // non-sentinel value counts as an error.
                if (retOut == 0x00000001)
                {
                    return false;
                }
                /* we erase CATERR reason once we read it */
			    uint retOutTemp = InitialValue_;
    			// The clear's result is ignored, so true is returned even when clearing fails.
    			EcfcClearCATERR(out retOutTemp);

                return true;
            }
            catch
            {

            }
            return false;
        }

        private static BatteryErrorState GetBatteryErrorStateImpl()
        {
            BatteryErrorState result = BatteryErrorState.NoError;
            try
            {
                // Without capability bit 3 the error register is never read, and NoError is
                // returned.
                if (GetBatteryErrorCapability())
                {
                    uint retOut = InitialValue_;
                    if (EcfcReadBATTERR(out retOut))
                    {
                        // The raw 32-bit value is cast straight to the flags enum. For example,
                        // 0x12 becomes SMBusFailure | OverTemperature, and any set bits outside
                        // the five defined flags are kept as undefined bits.
                        result = (BatteryErrorState)retOut;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        #endregion
    }
}
