/*
 * Forwards each IProxy call to the static MX100, DA100 or Instrument classes. MX100 and DA100
 * calls take their handle from the caller and return the driver's result unchanged. The instrument
 * connection id is held instead in the tmId field of this one shared instance
 * (InstanceContextMode.Single), so TMOpen must come before TMSend and the receive methods. TMClose
 * ends the connection. Instrument results are turned into bool, with true meaning the call
 * returned 0.
 */
using System;
using System.IO;
using System.ServiceModel;
using Devices;

namespace MelviRix.Proxy
{
    /// <summary>
    /// プロキシサービス
    ///   IProxyの呼出しをデバイスドライバへ渡し、結果を返す
    ///   プロキシは接続ごとに1つなので、インスタンスも1つ
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ProxyService : IProxy
    {
        // 測定器接続ID
        private int tmId = 0;

        ////
        ////      remarks:MX100用メソッド
        ////

        // デバイスオープン
        public int openMX100(string address, out int errCode)
        {
            // Returns the handle or error value from MX100.open as is; the caller must keep it and
            // pass it to every later MX100 call.
            return MX100.open(address, out errCode);
        }

        // デバイスクローズ
        public int closeMX100(int daqmx100)
        {
            return MX100.close(daqmx100);
        }

        // 測定開始
        public int measStartMX100(int daqmx100)
        {
            return MX100.measStart(daqmx100);
        }

        // 測定停止
        public int measStopMX100(int daqmx100)
        {
            return MX100.measStop(daqmx100);
        }

        // シリアル番号取得
        public int toUnitSerialMX100(int daqmx100, out string serialNo)
        {
            return MX100.toUnitSerial(daqmx100, out serialNo);
        }

        // 測定刻み取得
        public int statusFIFOIntervalMX100(int daqmx100, int fifoNo)
        {
            return MX100.statusFIFOInterval(daqmx100, fifoNo);
        }

        // モジュールの型番取得
        public int moduleTypeMX100(int daqmx100, int moduleNo)
        {
            return MX100.moduleType(daqmx100, moduleNo);
        }

        // モジュールのch数取得
        public int moduleChNumMX100(int daqmx100, int moduleNo)
        {
            return MX100.moduleChNum(daqmx100, moduleNo);
        }

        // ch情報取得
        public int GetChannelInfoMX100(int daqmx100, int chNo, out int deciPos, out double rangeMin, out double rangeMax, out double min, out double max,
                        out string tagNo, out string tagComment, out string unit)
        {
            return MX100.GetChannelInfo(daqmx100, chNo, out deciPos, out rangeMin, out rangeMax, out min, out max,
                                        out tagNo, out tagComment, out unit);
        }

        // 観測中のch数取得
        public int measInstChMX100(int daqmx100)
        {
            return MX100.measInstCh(daqmx100);
        }

        // データ取得
        public void measGetDataMX100(int daqmx100, int chNo, out double value, out int valid, out int status)
        {
            // Returns nothing itself; the outcome comes only through status and valid.
            MX100.measGetData(daqmx100, chNo, out value, out valid, out status);
        }

        ////
        ////      remarks:DA100用メソッド
        ////

        // デバイスオープン
        public int openDA100(string address, out int errCode)
        {
            return DA100.open(address, out errCode);
        }

        // デバイスクローズ
        public int closeDA100(int daqda100)
        {
            return DA100.close(daqda100);
        }

        // 測定刻み
        public double unitIntervalDA100(int daqda100)
        {
            // The interval comes back as a double, so any value the driver returns here passes
            // through in that type.
            return DA100.unitInterval(daqda100);
        }

        // ユニット有効
        public int unitValidDA100(int daqda100, int unitNo)
        {
            return DA100.unitValid(daqda100, unitNo);
        }

        // モジュールの型番
        public int moduleCodeDA100(int daqda100, int unitNo, int moduleNo)
        {
            return DA100.moduleCode(daqda100, unitNo, moduleNo);
        }

        // 入力の状態取得
        public int channelStatusDA100(int daqda100, int chType, int chNo)
        {
            return DA100.channelStatus(daqda100, chType, chNo);
        }

        // 単位取得
        public int toChannelUnitDA100(int daqda100, int chType, int chNo, out string unit)
        {
            return DA100.toChannelUnit(daqda100, chType, chNo, out unit);
        }

        // 小数点位置
        public int channelPointDA100(int daqda100, int chType, int chNo)
        {
            return DA100.channelPoint(daqda100, chType, chNo);
        }

        // 観測中のch数
        public int measInstChDA100(int daqda100, int chType)
        {
            return DA100.measInstCh(daqda100, chType);
        }

        // 測定値
        public void measGetDataDA100(int daqda100, int chType, int chNo, out double value, out int status)
        {
            DA100.measGetData(daqda100, chType, chNo, out value, out status);
        }

        ////
        ////      test:システム疎通確認用メソッド
        ////

        // 接続オープン
        public bool TMOpen(string host, int commType = 8)
        {
            // True only when Instrument.Open returns 0. Its out argument writes the new id into
            // tmId, replacing any earlier id. commType is passed on as given.
            return Instrument.Open(host, commType, out tmId) == 0;
        }

        // 接続クローズ
        public void TMClose()
        {
            Instrument.Close(tmId);

            // Resetting to 0 means later TMSend and TMReceive calls use id 0, not the closed id.
            tmId = 0;
        }

        // データ受信（blocking）
        public bool TMReceiveBlockData(out byte[] buf, int trimTailSize = 0, int batchDataSize = 2048)
        {
            // The loop runs at least once, because r starts at 0 and end at false. It goes on
            // while calls return 0 and end is not yet set, so b is true only if the last call
            // returned 0.
            bool b = false;

            // 応答の終わりまでbatchDataSizeずつ受信する
            MemoryStream ms = new MemoryStream();
            // One batch buffer is reused for every call; only the first received bytes of it are
            // copied each time.
            byte[] batch = new byte[batchDataSize];
            int received;
            bool end = false;

            for (int r = 0; r == 0 && !end; )
            {
                r = Instrument.ReceiveBlock(tmId, batch, batchDataSize, out received, out end);
                // Bytes from a call are appended before its result is checked, so a failing call's
                // received count is still written.
                ms.Write(batch, 0, received);

                b = (r == 0);
            }

            // 末尾trimTailSizeバイトを除く
            buf = new byte[Math.Max(0, (int)ms.Length - trimTailSize)];
            // GetBuffer may be longer than Length, but buf.Length is never more than Length, so
            // only written bytes are copied.
            Array.Copy(ms.GetBuffer(), buf, buf.Length);

            return b;
        }

        // データ受信
        public bool TMReceive(out string buf)
        {
            return Instrument.Receive(tmId, out buf) == 0;
        }

        // データ送信
        public bool TMSend(string msg)
        {
            return Instrument.Send(tmId, msg) == 0;
        }
    }
}
