/*
 * Hands out proxy port numbers from a pool of 300 slots, 6100 through 6399, kept as a list of used
 * flags indexed by port minus 6100. AllocPort either claims a requested in-range port or takes the
 * lowest free slot, and FreePort clears a slot. Both take the same lock, so concurrent callers
 * never interleave their flag updates.
 */
using System.Collections.Generic;

namespace MelviRix.Driver
{
    /// <summary>
    /// プロキシプロセスのポート番号
    /// 6100 ～ 6399の300個のストックから割り当てる
    /// </summary>
    public class ProxyPort
    {
        // プロキシプロセスのポート番号開始番号
        const ushort startPortNo = 6100;

        // ストック数
        const int stockPortNum = 300;

        // 空きポート番号リスト
        static List<bool> portUsedList;

        // ロックオブジェクト
        static object lockObject;

        // 静的コンストラクタ
        static ProxyPort()
        {
            portUsedList = new List<bool>();

            lockObject = new object();

            // ポート番号の全リスト化
            lock (lockObject)
            {
                portUsedList.Clear();

                // Every slot starts free, so the first automatic allocation yields 6100.
                for ( int i = 0; i < stockPortNum; i++ )
                {
                    portUsedList.Add(false);
                }
            }
        }

        /// <summary>
        /// ポートを割り当てる
        /// </summary>
        /// <param name="portNo">この番号が指定された場合は自動確定</param>
        /// <returns>ポート番号　0：割り当て失敗</returns>
        public static ushort AllocPort(ushort portNo = 0)
        {
            lock (lockObject)
            {
                // ポート番号の範囲内であればそのまま使用する
                if (portNo >= startPortNo && portNo < (startPortNo + stockPortNum))
                {
                    // A requested port inside the pool is marked used as given; its earlier flag
                    // is not consulted.
                    SetPortUsed(portNo, true);
                }
                else
                {
                    // 空いているポートを見つける
                    for ( int i = 0; i < stockPortNum && portNo <= 0; i++ )
                    {
                        // The loop continues only while portNo is still 0, so it stops at the
                        // lowest free slot: with slots 0 and 1 taken, i = 2 gives 6102. If all 300
                        // are taken, portNo stays 0, which callers read as failure.
                        if ( portUsedList[i] == false )
                        {
                            portNo = (ushort)(startPortNo + i);
                            portUsedList[i] = true;
                        }
                    }
                }
            }

            return portNo;
        }

        /// <summary>
        /// ポートを解放する
        /// </summary>
        /// <param name="portNo">解放するポート番号</param>
        public static void FreePort(ushort portNo)
        {
            lock (lockObject)
            {
                SetPortUsed(portNo, false);
            }
        }

        /// <summary>
        /// ポート使用、未使用のセット
        /// </summary>
        /// <param name="portNo">セットするポート</param>
        /// <param name="used">true:使用 false:未使用</param>
        private static void SetPortUsed(ushort portNo, bool used)
        {
            // Port 6100 maps to index 0. A port outside the pool, such as 0 from a failed
            // allocation, gives an out-of-range index and is ignored.
            int i = portNo - startPortNo;

            if (i >= 0 && i < stockPortNum)
            {
                portUsedList[i] = used;
            }
        }
    }
}
