/*
 * Wraps Windows network status and controls behind static methods. Internet reachability and
 * airplane mode go through exports of NativeWrapper.dll, WLAN signal quality, receive rate and
 * interface details come from Utils.WlanClient, and WLAN radio on/off uses the
 * Windows.Devices.Radios API. Signal and rate checks compare each interface's value with
 * thresholds that are read once from the registry and then cached in static fields. Connection
 * failures are gathered by running netsh to write a wireless report, pulling the events with a
 * positive error attribute out of its XML, and then deleting the report folder. Several entry
 * points swallow exceptions and return an empty list, false or false flags instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml.Linq;
using SoldaZa.Utils;
using Windows.Devices.Radios;

namespace SoldaZa.System
{
    /// <summary>
    /// Holds no instance state: every member is static, and the only shared data are the two cached
    /// thresholds and their read-once flags.
    /// </summary>
    public class Network
    {
        #region "NativeWrapper.dll Import"

        /// <summary>
        /// The native export's answer is passed back unchanged by IsConnectToInternet; bool uses
        /// the default P/Invoke marshaling as a 4-byte Win32 BOOL.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("NativeWrapper.dll", CharSet = global::System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool IsConnectedToInternet();

        [global::System.Runtime.InteropServices.DllImport("NativeWrapper.dll", CharSet = global::System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool IsAirplaneModeEnable();

        /// <summary>
        /// True asks the native side to turn airplane mode on and false to turn it off; the bool it
        /// returns is what SetAirplaneMode reports as success.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("NativeWrapper.dll", CharSet = global::System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool EnableAirplaneMode(bool enable);

        #endregion "NativeWrapper.dll Import"

        #region "DranovioSupport\ThresholdValue 設定値取得"

        /// <summary>
        /// Key path passed to RegeditTools.GetInt in the form that helper expects; both threshold
        /// values are read from this one key.
        /// </summary>
        private const string ThresholdValueRegPath = @"\HKEY_LOCAL_MACHINE\SOFTWARE\NEC\DranovioSupport\ThresholdValue";
        private const string WlanSignalQualityThresholdRegKey = "WlanSignalQualityThreshold";
        private const string RxRateThresholdRegKey = "RxRateThreshold";

        /// <summary>
        /// Marks that the registry has already been consulted, not that a value was found.
        /// </summary>
        private static bool wlanSignalQualityThresholdControl = false;
        /// <summary>
        /// Fallback used when the registry value is missing or negative.
        /// </summary>
        private static int wlanSignalQualityThreshold = 50;
        public static int WlanSignalQualityThreshold
        {
            get
            {
                if (wlanSignalQualityThresholdControl == false)
                {
                    int? settingValue = RegeditTools.GetInt(ThresholdValueRegPath, WlanSignalQualityThresholdRegKey);
                    // The flag is set before the value is checked, so a missing or invalid value
                    // is not looked up again and the default stays for the life of the process.
                    wlanSignalQualityThresholdControl = true;

                    // Zero is accepted: no uint quality is below 0, so a setting of 0 means
                    // IsPoorWlanSignal never reports a weak signal.
                    if (settingValue is int i && i >= 0)
                    {
                        wlanSignalQualityThreshold = (int)settingValue;
                    }
                }
                return wlanSignalQualityThreshold;
            }
        }

        private static bool rxRateThresholdControl = false;
        /// <summary>
        /// Default of 100000, compared directly with the rxRate values that WlanClient reports.
        /// </summary>
        private static int rxRateThreshold = 100 * 1000;
        public static int RxRateThreshold
        {
            get
            {
                if (rxRateThresholdControl == false)
                {
                    int? settingValue = RegeditTools.GetInt(ThresholdValueRegPath, RxRateThresholdRegKey);
                    rxRateThresholdControl = true;

                    // As with signal quality, a stored 0 is valid and makes every rate pass the
                    // slowness check.
                    if (settingValue is int i && i >= 0)
                    {
                        rxRateThreshold = (int)settingValue;
                    }
                }
                return rxRateThreshold;
            }
        }

        #endregion "DranovioSupport\ThresholdValue 設定値取得"

        #region "インターネット接続確認・WLAN電波状態取得"

        [Utils.Logging]
        public static bool IsConnectToInternet()
        {
            // No try/catch here, so a failure to load or call the native export reaches the
            // caller.
            return IsConnectedToInternet();
        }

        /// <summary>
        /// 接続中インターフェースの電波強度を取得する
        /// </summary>
        /// <returns>電波強度</returns>
        public static List<uint> GetWlanSignalQuality()
        {
            // Gets one entry per WLAN interface, in the order client.Interfaces yields them.
            var result = new List<uint>();
            try
            {
                var client = new Utils.WlanClient();
                foreach (WlanClient.WlanInterface wlanInterface in client.Interfaces)
                {
                    // Reads CurrentConnection on each interface; if this throws, the catch below
                    // returns only the values collected before the failure.
                    result.Add(wlanInterface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// 電波状態が悪いか確認する。
        /// </summary>
        /// <returns /T の場合、電波が悪い。</returns>
        [Utils.Logging]
        public static bool IsPoorWlanSignal()
        {
            // Returns true on the first interface below the threshold. With a threshold of 50 and
            // qualities [70, 40], it returns true at 40. An empty list, because there is no WLAN
            // or the read failed, gives false.
            foreach (uint signalQuality in GetWlanSignalQuality())
            {
                if (signalQuality < WlanSignalQualityThreshold)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion "インターネット接続確認・WLAN電波状態取得"

        #region "機内モード確認・設定"

        /// <summary>
        /// 機内モードの状態
        /// </summary>
        public enum AirplaneModeState
        {
            /// <summary>
            /// The numbers are fixed so that OFF and ON can be compared or stored as 0 and 1.
            /// </summary>
            OFF = 0,
            ON = 1,
        }

        ///<summary>
        ///機内モードの状態を取得する。
        ///</summary>
        ///<returns>機内モードの状態</returns>
        [Utils.Logging]
        public static AirplaneModeState GetAirplaneModeState()
        {
            // Not wrapped in try/catch, unlike SetAirplaneMode, so exceptions from the native call
            // propagate.
            if (IsAirplaneModeEnable())
            {
                return AirplaneModeState.ON;
            }
            else
            {
                return AirplaneModeState.OFF;
            }
        }

        ///<summary>
        ///機内モードの状態を設定する。
        ///</summary>
        ///<para>AirplaneModeState</para>
        ///<returns /T の場合、成功。</returns>
        [Utils.Logging]
        public static bool SetAirplaneMode(AirplaneModeState state)
        {
            try
            {
                // ON maps to true and OFF to false; any exception from the native call becomes a
                // false result below.
                return EnableAirplaneMode(state == AirplaneModeState.ON);
            }
            catch (Exception)
            {
            }
            return false;
        }

        #endregion "機内モード確認・設定"

        #region "WLANのOn/Off"

        /// <summary>
        /// WLANの状態
        /// </summary>
        public enum WlanRadioState
        {
            /// <summary>
            /// The first four members line up with RadioState (Unknown 0, On 1, Off 2, Disabled 3),
            /// which the casts in both radio methods depend on. Null (4) has no RadioState
            /// counterpart and signals that no Wi-Fi radio was found.
            /// </summary>
            Unknown,
            On,
            Off,
            Disabled,
            Null
        }

        /// <summary>
        /// WLANの状態を返す。
        /// </summary>
        /// <returns>状態</returns>
        public async static Task<Network.WlanRadioState> GetWlanRadioState()
        {
            IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
            // Only the first Wi-Fi radio is used when a machine reports more than one.
            Radio wlan = radios.FirstOrDefault(radio => radio.Kind == RadioKind.WiFi);

            // The cast works by numeric value, so the member-order match with RadioState is
            // required.
            return wlan is null ? WlanRadioState.Null : (WlanRadioState)wlan.State;
        }

        /// <summary>
        /// 状態を引数のStateに設定する。
        /// Administrator権限でないと動作されない。
        /// </summary>
        /// <returns /T の場合、成功。</returns>
        public async static Task<bool> SetWlanRadioState(WlanRadioState state)
        {
            bool result = false;

            try
            {
                IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
                Radio wlan = radios.FirstOrDefault(radio => radio.Kind == RadioKind.WiFi);

                // With no Wi-Fi radio the method returns false without trying to set anything.
                if (wlan is null)
                    return false;

                // Converts by numeric value into RadioState before the request.
                RadioAccessStatus accessStatus = await wlan.SetStateAsync((RadioState)state);

                // Only Allowed counts as success; every other access status, such as a denial,
                // gives false.
                result = (RadioAccessStatus.Allowed == accessStatus);
            }
            catch (Exception)
            {
            }

            return result;
        }

        #endregion "WLANのOn/Off"

        #region "WLAN低速状態確認"

        /// <summary>
        /// WLANの受信速度(Rx Rate)を取得する
        /// </summary>
        /// <returns>List<受信速度(Rx Rate)></returns>
        public static IList<uint> GetWlanRxRate()
        {
            List<uint> result = new List<uint>();
            try
            {
                Utils.WlanClient client = new Utils.WlanClient();
                var interfaces = client.Interfaces;
                // With no interfaces the empty list is returned at once, the same result the loop
                // would give.
                if (interfaces.Count() == 0)
                {
                    return result;
                }

                foreach (WlanClient.WlanInterface wlanInterface in interfaces)
                {
                    // A failure on a later interface leaves the earlier rates in the returned
                    // list.
                    result.Add(wlanInterface.CurrentConnection.wlanAssociationAttributes.rxRate);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// WLANが低速であるかを判断する
        /// </summary>
        /// <returns>WLANの低速判断結果&WLANの電波レベル</returns>
        [Utils.Logging]
        public static (bool, bool) IsWlanTooSlowAndSignalTooWeak()
        {
            // Both flags start false. If reading rates throws, the signal loop is never reached
            // and signalTooWeak stays false.
            var signalTooWeak = false;
            var rxRateTooSlow = false;
            try
            {
                // Unlike IsPoorWlanSignal, this loop has no early exit, but one slow interface is
                // enough. With a threshold of 100000 and rates [150000, 54000], rxRateTooSlow
                // becomes true.
                foreach (uint rxRate in GetWlanRxRate())
                {
                    // The RxRateThreshold property reads the registry setting on first use.
                    if (rxRate < RxRateThreshold)
                    {
                        rxRateTooSlow = true;
                    }
                }
                foreach (uint signalQuality in GetWlanSignalQuality())
                {
                    // Below the threshold, as in IsPoorWlanSignal.
                    if (signalQuality < WlanSignalQualityThreshold)
                    {
                        signalTooWeak = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // The tuple order is (rate too slow, signal too weak), the reverse of the method name.
            return (rxRateTooSlow, signalTooWeak);
        }

        #endregion "WLAN低速状態変化に伴い、通信失敗したイベント取得"

        /// <summary>
        /// Holds one WlanEvent from the wireless report. Its fields stay null or 0 when the
        /// matching child element is absent.
        /// </summary>
        public class WlanConnectFailedEvent
        {
            /// <summary>
            /// イベントID
            /// 0x20000001：ユーザ操作で無線通信を中止したため、 接続要求を完了できませんでした
            /// 0x20000002：802.1X 認証に失敗したため、接続要求を完了できませんでした
            /// 0x20000003：接続要求を完了できませんでした
            /// 0x20000004：プロファイルが見つからないため、接続要求を完了できませんでした
            /// 0x20000005：プロファイルの種類がサポートされていないため、接続要求を完了できませんでした
            /// 0x20000006：プロファイルの形式が無効であるか、破損しているため、接続要求を完了できませんでした
            /// 0x20000007：ネットワーク上に見つからなかったため、接続要求を完了できませんでした
            /// 0x20000008：IHV のセキュリティ サービスを回復できなかったため、 接続要求を完了できませんでした
            /// 0x20000009：サポートされていないセキュリティ設定であるため、接続要求を完了できませんでした
            /// 0x20000010：接続が開かないため、通信ビジー状態のため、接続要求を 完了できませんでした
            /// 0x20000011：プロファイルが有効でない可能性があるため、接続要求を 完了できませんでした
            /// 0x20000012：サポートされていないセキュリティ方式であるため、 接続要求を完了できませんでした
            /// 0x20000013：ネットワークとのインフラストラクチャ関連手順が 失敗したため、 接続要求を完了できませんでした
            /// 0x20000014：アクセス ポイントの機能がプロファイルの要件と一致 しないため、 接続要求を完了できませんでした
            /// 0x20000015：セキュリティ IHV と目的のアクセス ポイントの 機能を一致できないため、 接続要求を完了できませんでした
            /// 0x20000016：検出されていないネットワークに関する情報を IHV に提供できないため、接続要求を完了できませんでした
            /// </summary>
            public string EventID { get; set; }

            /// <summary>
            /// イベント警告レベル
            /// </summary>
            public int EventLevel { get; set; }

            /// <summary>
            /// イベントメッセージ
            /// </summary>
            public string EventMessage { get; set; }

            /// <summary>
            /// イベント日付
            /// </summary>
            public string EventTime { get; set; }
        }

        /// <summary>
        /// ログを出力する。
        /// </summary>
        /// <returns>ワイヤレスレポート有無</returns>
        [Utils.Logging]
        private static bool ExportWlanReport()
        {
            // Stays empty if netsh produces no output, in which case the report check below
            // returns false.
            string processOutput = string.Empty;
            global::System.Diagnostics.Process proc = new global::System.Diagnostics.Process();

            //netshを起動する
            proc.StartInfo.FileName = "netsh";

            // All three streams are redirected: the command is sent over standard input, and both
            // outputs are read back for the success check.
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardInput = true;
            proc.StartInfo.RedirectStandardOutput = true;

            //出力を読み取れるようにする
            proc.StartInfo.UseShellExecute = false;

            //コマンドプロンプトの画面を表示しない
            proc.StartInfo.CreateNoWindow = true;

            //ウィンドウを表示しないようにする
            proc.StartInfo.WindowStyle = global::System.Diagnostics.ProcessWindowStyle.Hidden;
            try
            {
                proc.Start();

                var stdInput = proc.StandardInput;
                // The command goes over stdin, not as arguments; the duration setting limits the
                // report's time range.
                stdInput.WriteLine("wlan show wlanreport duration=\"1\"");
                // Closing stdin ends netsh's input, so it exits after this single command instead
                // of waiting for more and leaving ReadToEnd blocked.
                stdInput.Close();

                var stdOutput = proc.StandardOutput;
                var stdError = proc.StandardError;

                // Stdout is read to the end before stderr, and the two are joined so that the
                // marker search covers both.
                processOutput = stdOutput.ReadToEnd() + stdError.ReadToEnd();

                // Waiting after the streams are fully read lets the process exit without filling a
                // pipe buffer.
                proc.WaitForExit();
                stdOutput.Close();
                stdError.Close();
                proc.Close();
            }
            catch (Exception exp)
            {
                // Passes the exception on to GetWlanConnectFailedEvents, which catches it and
                // returns an empty list.
                throw exp;
            }
            // Success is judged by netsh's output naming the report file, not by its exit code.
            return processOutput.Contains("wlan-report-latest");
        }

        /// <summary>
        /// ワイヤレスレポートを読み取る
        /// </summary>
        /// <returns>Wlan関連のイベント列</returns>
        public static IEnumerable<WlanConnectFailedEvent> GetWlanConnectFailedEvents()
        {
            var events = new List<WlanConnectFailedEvent>();

            try
            {
                if (ExportWlanReport())
                {
                    // Fixed folder the report is read from; it is deleted whole once parsing
                    // finishes.
                    var folderPath = @"C:\ProgramData\Microsoft\Windows\WlanReport\";
                    var filePath = @"C:\ProgramData\Microsoft\Windows\WlanReport\wlan-report-latest.xml";

                    // Appends matching events to the list in place.
                    ParseWlanReport(ref events, filePath);
                    // The delete is recursive. If parsing throws first, the delete is skipped and
                    // the events gathered so far are returned.
                    Directory.Delete(folderPath, true);
                }
            }
            catch (Exception)
            {
            }

            return events;
        }

        /// <summary>
        /// WlanReportを解析してイベントリストを作成する
        /// </summary>
        /// <param name="events">イベントリスト</param>
        /// <param name="filePath">読み取るXMLファイルのパス</param>
        private static void ParseWlanReport(ref List<WlanConnectFailedEvent> events, string filePath)
        {
            // A missing report file leaves the list unchanged.
            if (!File.Exists(filePath))
            {
                return;
            }

            XElement xml = XElement.Load(filePath);

            // Walks root > WlanEvents > WlanSession > WlanEvent, matching only direct children at
            // each level.
            foreach (var wlanEvents in xml.Elements("WlanEvents"))
            {
                foreach (var wlanSession in wlanEvents.Elements("WlanSession"))
                {
                    foreach (var wlanEvent in wlanSession.Elements("WlanEvent"))
                    {
                        var error = wlanEvent.Attribute("error");
                        // Events without an error attribute, or with 0 or less, are skipped.
                        // int.Parse throws on non-numeric text, which stops the parse and is
                        // caught by the caller.
                        if (error != null && int.Parse(error.Value) > 0)
                        {
                            events.Add(ParseWlanEvent(wlanEvent));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 各WlanEventを解析して対象情報を取得する
        /// </summary>
        /// <param name="wlanEvent">個別のWlanEvent情報</param>
        private static WlanConnectFailedEvent ParseWlanEvent(XElement wlanEvent)
        {
            // Each field is set only when its element exists, so partial events are still
            // returned.
            var e = new WlanConnectFailedEvent();
            var EventID = wlanEvent.Element("EventID");
            if (EventID != null)
            {
                e.EventID = EventID.Value;
            }

            var EventLevel = wlanEvent.Element("EventLevel");
            if (EventLevel != null)
            {
                // A non-numeric level throws and ends the whole report parse, since nothing
                // catches it between here and GetWlanConnectFailedEvents.
                e.EventLevel = int.Parse(EventLevel.Value);
            }

            var EventTime = wlanEvent.Element("EventTime");
            if (EventTime != null)
            {
                // Swaps every "T" in the value for a space, which turns the date/time separator of
                // an ISO-style timestamp into a space.
                e.EventTime = EventTime.Value.Replace("T", " ");
            }

            var EventMessage = wlanEvent.Element("EventMessage");
            if (EventMessage != null)
            {
                e.EventMessage = EventMessage.Value;
            }

            return e;
        }

        #region "インターネット接続確認・WLAN電波状態取得"

        /// <summary>
        /// Snapshot of one WLAN interface. Connection fields (addresses, rates, quality, SSID) are
        /// filled only when it is connected and otherwise stay null or 0.
        /// </summary>
        public class WlanInfo
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public int NetworkInterfaceType { get; set; }
            public string Description { get; set; }
            public bool Connect { get; set; }
            public byte[] SSID { get; set; }
            public byte[] IpAddressV4 { get; set; }
            public byte[] MAC { get; set; }
            public int SignalQuality { get; set; }
            public int RxRate { get; set; }
            public int TxRate { get; set; }
        }

        /// <summary>
        /// WLANインターフェースの情報を取得する
        /// </summary>
        /// <returns>WLAN情報</returns>
        public static List<WlanInfo> GetWlanInfo()
        {
            var result = new List<WlanInfo>();
            // No try/catch in this method, so errors from WlanClient or interface queries reach
            // the caller.
            var client = new Utils.WlanClient();

            foreach (WlanClient.WlanInterface wlanInterface in client.Interfaces)
            {
                WlanInfo wlanInfo = new WlanInfo();
                wlanInfo.Id = wlanInterface.InterfaceGuid.ToString();
                wlanInfo.Description = wlanInterface.InterfaceDescription;
                // Any state other than Connected, such as connecting or disconnected, is treated
                // as not connected and skips the connection details.
                wlanInfo.Connect = wlanInterface.InterfaceState == Utils.Wlan.WlanInterfaceState.Connected;
                wlanInfo.NetworkInterfaceType = (int)wlanInterface.NetworkInterface.NetworkInterfaceType;
                wlanInfo.Name = wlanInterface.InterfaceName;

                if (wlanInfo.Connect)
                {
                    // Every IPv4 unicast address overwrites the one before, so the last one listed
                    // is kept; without IPv4 the field stays null.
                    wlanInterface.NetworkInterface.GetIPProperties().UnicastAddresses.ToList().ForEach(
                        delegate (UnicastIPAddressInformation addr)
                        {
                            if (addr.Address.AddressFamily == global::System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                wlanInfo.IpAddressV4 = addr.Address.GetAddressBytes();
                            }
                        });

                    wlanInfo.MAC = wlanInterface.NetworkInterface.GetPhysicalAddress().GetAddressBytes();
                    // The uint counters are cast to int for the DTO.
                    wlanInfo.RxRate = (int)wlanInterface.CurrentConnection.wlanAssociationAttributes.rxRate;
                    wlanInfo.TxRate = (int)wlanInterface.CurrentConnection.wlanAssociationAttributes.txRate;
                    wlanInfo.SignalQuality = (int)wlanInterface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality;
                    // SSID is stored as the raw byte array from the association attributes.
                    wlanInfo.SSID = wlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid.SSID;
                }
                result.Add(wlanInfo);
            }

            return result;
        }

        #endregion "インターネット接続確認・WLAN電波状態取得"
    }
}
