/*
 * Wraps the IProxy service channel so callers deal with one stored device handle instead of
 * passing it on every call. A successful openMX100 or openDA100 stores the handle the service
 * returned. Every later MX100 or DA100 call forwards that handle with its own arguments and
 * returns the service's result unchanged. The TM methods pass their arguments straight through
 * without the handle. Because one field serves both device families, the most recent successful
 * open decides which device later calls reach.
 */
using System;
using System.ServiceModel;

namespace MelviRix.Proxy
{
    /// <summary>
    /// プロキシラッパークラス
    /// </summary>
    public class ProxyClient : ClientBase<IProxy>, IDisposable
    {
        // デバイスハンドル
        private  int handle = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProxyClient()
        {

        }

        /// <summary>
        /// コンストラクタ
        ///   接続設定はconfigファイルのエンドポイント"ProxyService"を使用する
        /// </summary>
        public ProxyClient(string uri )
            : base("ProxyService", uri)
        {
            // 送受信タイムアウト
            Endpoint.Binding.SendTimeout = new TimeSpan(0, 0, 10);
            // Both limits are 10 seconds here; the parameterless constructor sets neither and
            // leaves the binding's own values.
            Endpoint.Binding.ReceiveTimeout = new TimeSpan(0, 0, 10);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="endpoint"></param>
        public ProxyClient(System.ServiceModel.Description.ServiceEndpoint endpoint)
            : base(endpoint)
        {
            // 送受信タイムアウト
            Endpoint.Binding.SendTimeout = new TimeSpan(0, 0, 10);
            // Same 10-second limits as the URI constructor; ProxyExecutor builds its client
            // through this one.
            Endpoint.Binding.ReceiveTimeout = new TimeSpan(0, 0, 10);
        }

        ////
        ////      remarks:MX100用メソッド
        ////

        // デバイスオープン
        public bool openMX100(string address, out int errCode)
        {
            int h = Channel.openMX100(address, out errCode);

            // Success needs both a positive handle and a zero error code. h = 5 with errCode = 0
            // stores 5 and returns true, while h = 5 with errCode = 3 returns false and keeps the
            // previous handle, which is 0 before any open succeeds.
            bool b = (h > 0 && errCode == 0);

            if (b)
            {
                handle = h;
            }

            return b;
        }

        // デバイスクローズ
        public int closeMX100()
        {
            // The handle field is left as it is, so calls made after closing still forward the
            // closed handle.
            return Channel.closeMX100(handle);
        }

        // 測定開始
        public int measStartMX100()
        {
            return Channel.measStartMX100(handle);
        }

        // 測定停止
        public int measStopMX100()
        {
            return Channel.measStopMX100(handle);
        }

        // シリアル番号取得
        public int toUnitSerialMX100( out string serialNo )
        {
            return Channel.toUnitSerialMX100(handle, out serialNo);
        }

        // 測定刻み取得
        public int statusFIFOIntervalMX100(int fifoNo)
        {
            return Channel.statusFIFOIntervalMX100(handle, fifoNo);
        }

        // モジュールの型番取得
        public int moduleTypeMX100(int moduleNo)
        {
            return Channel.moduleTypeMX100(handle, moduleNo);
        }

        // モジュールのch数取得
        public int moduleChNumMX100(int moduleNo)
        {
            return Channel.moduleChNumMX100(handle, moduleNo);
        }

        // ch情報取得
        public int GetChannelInfo(int chNo, out int deciPos, out double rangeMin, out double rangeMax, out double min, out double max,
                       out string tagNo, out string tagComment, out string unit)
        {
            // Forwards to the contract's GetChannelInfoMX100. The wrapper's name drops the suffix,
            // and all eight results come back through out parameters.
            return Channel.GetChannelInfoMX100(handle, chNo, out deciPos, out rangeMin, out rangeMax, out min, out max, 
                                                out tagNo, out tagComment, out unit);
        }

        // 観測中のch数取得
        public int measInstChMX100()
        {
            return Channel.measInstChMX100(handle);
        }

        // データ取得
        public void measGetDataMX100(int chNo, out double value, out int valid, out int status)
        {
             // Nothing is returned; results arrive only in value, valid and status.
             Channel.measGetDataMX100(handle, chNo, out value, out valid, out status);
        }

        ////
        ////      remarks:DA100用メソッド
        ////

        // デバイスオープン
        public bool openDA100(string address, out int errCode)
        {
            int h = Channel.openDA100(address, out errCode);

            bool b = (h > 0 && errCode == 0);

            if (b)
            {
                // Same rule as openMX100. A successful DA100 open overwrites any MX100 handle this
                // client held.
                handle = h;
            }

            return b;
        }

        // デバイスクローズ
        public int closeDA100()
        {
            return Channel.closeDA100(handle);
        }

        // 測定刻み
        public double unitIntervalDA100()
        {
            // The interval comes back as a double, unlike the int result of the MX100 interval
            // query.
            return Channel.unitIntervalDA100(handle);
        }

        // ユニット有効
        public int unitValidDA100(int unitNo)
        {
            return Channel.unitValidDA100(handle, unitNo);
        }

        // モジュールの型番
        public int moduleCodeDA100(int unitNo, int moduleNo)
        {
            return Channel.moduleCodeDA100(handle, unitNo, moduleNo);
        }

        // 入力の状態取得
        public int channelStatusDA100(int chType, int chNo)
        {
            return Channel.channelStatusDA100(handle, chType, chNo);
        }

        // 単位取得
        public int toChannelUnitDA100(int chType, int chNo, out string unit)
        {
            return Channel.toChannelUnitDA100(handle, chType, chNo, out unit);
        }

        // 小数点位置
        public int channelPointDA100(int chType, int chNo)
        {
            return Channel.channelPointDA100(handle, chType, chNo);
        }

        // 観測中のch数
        public int measInstChDA100(int chType)
        {
            return Channel.measInstChDA100(handle, chType);
        }

        // 測定値
        public void measGetDataDA100(int chType, int chNo, out double value, out int status)
        {
             Channel.measGetDataDA100(handle, chType, chNo, out value, out status);
        }

        ////
        ////      test:システム疎通確認用メソッド
        ////

        // 接続オープン
        public bool TMOpen(string host, int commType = 8)
        {
            // commType defaults to 8 here and in the contract, and is passed on unchanged.
            return Channel.TMOpen(host, commType);
        }

        // 接続クローズ
        public void TMClose()
        {
            Channel.TMClose();
        }

         // データ受信（blocking）
        public bool TMReceiveBlockData(out byte[] buf, int trimTailSize = 0, int batchDataSize = 2048)
        {
            // The defaults of 0 and 2048 match the contract's own defaults.
            return Channel.TMReceiveBlockData(out buf, trimTailSize, batchDataSize);
        }

        // データ受信
        public bool TMReceive(out string buf)
        {
            return Channel.TMReceive(out buf);
        }

        // データ送信
        public bool TMSend(string msg)
        {
            return Channel.TMSend(msg);
        }

    }
}
