using System.ServiceModel;

namespace MelviRix.Proxy
{
    /// <summary>
    /// プロキシインターフェース
    /// </summary>
    [ServiceContract]
    public interface IProxy
    {
        //// ※※※　メソッド追加時は、ProxyClientクラスにもラップメソッドを追加して　※※※
        ////        直接IProxyを呼ばないようにしてください。

        ////
        ////      remarks:MX100用メソッド
        ////

        // デバイスオープン
        [OperationContract]
        int openMX100(string address, out int errCode);

        // デバイスクローズ
        [OperationContract]
        int closeMX100(int daqmx100);

        // 測定開始
        [OperationContract]
        int measStartMX100(int daqmx100);

        // 測定停止
        [OperationContract]
        int measStopMX100(int daqmx100);

        // シリアル番号取得
        [OperationContract]
        int toUnitSerialMX100(int daqmx100, out string serialNo);

        // 測定刻み取得
        [OperationContract]
        int statusFIFOIntervalMX100(int daqmx100, int fifoNo);

        // モジュールの型番取得
        [OperationContract]
        int moduleTypeMX100(int daqmx100, int moduleNo);

        // モジュールのch数取得
        [OperationContract]
        int moduleChNumMX100(int daqmx100, int moduleNo);

        // ch情報取得
        [OperationContract]
        int GetChannelInfoMX100(int daqmx100, int chNo, out int deciPos, out double rangeMin, out double rangeMax, out double min, out double max,
                        out string tagNo, out string tagComment, out string unit);

        // 観測中のch数取得
        [OperationContract]
        int measInstChMX100(int daqmx100);

        // データ取得
        [OperationContract]
        void measGetDataMX100(int daqmx100, int chNo, out double value, out int valid, out int status);

        ////
        ////      remarks:DA100用メソッド
        ////

        // デバイスオープン
        [OperationContract]
        int openDA100(string address, out int errCode);

        // デバイスクローズ
        [OperationContract]
        int closeDA100(int daqda100);

        // 測定刻み
        [OperationContract]
        double unitIntervalDA100(int daqda100);

        // ユニット有効
        [OperationContract]
        int unitValidDA100(int daqda100, int unitNo);

        // モジュールの型番
        [OperationContract]
        int moduleCodeDA100(int daqda100, int unitNo, int moduleNo);

        // 入力の状態取得
        [OperationContract]
        int channelStatusDA100(int daqda100, int chType, int chNo);

        // 単位取得
        [OperationContract]
        int toChannelUnitDA100(int daqda100, int chType, int chNo, out string unit);

        // 小数点位置
        [OperationContract]
        int channelPointDA100(int daqda100, int chType, int chNo);

        // 観測中のch数
        [OperationContract]
        int measInstChDA100(int daqda100, int chType);

        // 測定値
        [OperationContract]
        void measGetDataDA100(int daqda100, int chType, int chNo, out double value, out int status);

        ////
        ////      test:システム疎通確認用メソッド
        ////

        // 接続オープン
        [OperationContract]
        bool TMOpen(string host, int commType = 8);

        // 接続クローズ
        [OperationContract]
        void TMClose();

        // データ受信（blocking）
        [OperationContract]
        bool TMReceiveBlockData(out byte[] buf, int trimTailSize = 0, int batchDataSize = 2048);

        // データ受信
        [OperationContract]
        bool TMReceive(out string buf);

        // データ送信
        [OperationContract]
        bool TMSend(string msg);
    }
}
