// スタブ：MX100ユニットとそのドライバライブラリの代わり（実機・実ライブラリはここでは入手できない）
namespace Devices
{
    /// <summary>
    /// MX100ドライバの代用
    /// 戻り値 0以上:正常 負:エラーコード
    /// </summary>
    public static class MX100
    {
        public const int ErrAddress = -1;
        public const int ErrHandle = -2;
        public const int ErrChannel = -3;

        // モジュール構成（スロット毎の型番とch数）
        static readonly int[] moduleTypes = { 10, 4, 0, 0, 0, 0 };
        static readonly int[] moduleChNums = { 10, 4, 0, 0, 0, 0 };

        // FIFO毎の測定刻み[ms]
        static readonly int[] fifoIntervals = { 100, 500, 1000 };

        // ch数（ch番号は1から通し番号）
        const int chNum = 14;

        // ユニット（ハンドル毎）
        class Unit
        {
            public string address;
            public bool measuring;
            public int[] readCounts = new int[chNum + 1];
        }

        static readonly Handles<Unit> units = new Handles<Unit>();

        public static int open(string address, out int errCode)
        {
            errCode = string.IsNullOrEmpty(address) ? ErrAddress : 0;
            return errCode == 0 ? units.Add(new Unit { address = address }) : 0;
        }

        public static int close(int handle)
        {
            return units.Remove(handle) ? 0 : ErrHandle;
        }

        public static int measStart(int handle)
        {
            return SetMeasuring(handle, true);
        }

        public static int measStop(int handle)
        {
            return SetMeasuring(handle, false);
        }

        public static int toUnitSerial(int handle, out string serialNo)
        {
            Unit u = units.Find(handle);
            serialNo = u == null ? "" : "MX" + ((uint)u.address.GetHashCode() % 1000000).ToString("D6");
            return u == null ? ErrHandle : 0;
        }

        public static int statusFIFOInterval(int handle, int fifoNo)
        {
            if (units.Find(handle) == null)
            {
                return ErrHandle;
            }
            return (fifoNo >= 0 && fifoNo < fifoIntervals.Length) ? fifoIntervals[fifoNo] : ErrChannel;
        }

        public static int moduleType(int handle, int moduleNo)
        {
            return ModuleValue(handle, moduleNo, moduleTypes);
        }

        public static int moduleChNum(int handle, int moduleNo)
        {
            return ModuleValue(handle, moduleNo, moduleChNums);
        }

        public static int GetChannelInfo(int handle, int chNo, out int deciPos, out double rangeMin, out double rangeMax, out double min, out double max,
                        out string tagNo, out string tagComment, out string unit)
        {
            // 1～10ch:電圧 11～14ch:温度
            bool volt = chNo <= moduleChNums[0];
            deciPos = volt ? 3 : 1;
            rangeMin = volt ? -2.0 : -200.0;
            rangeMax = volt ? 2.0 : 600.0;
            min = volt ? -1.0 : 0.0;
            max = volt ? 1.0 : 100.0;
            tagNo = "TAG" + chNo.ToString("D3");
            tagComment = "CH" + chNo;
            unit = volt ? "V" : "C";
            return units.Find(handle) == null ? ErrHandle : (chNo < 1 || chNo > chNum) ? ErrChannel : 0;
        }

        public static int measInstCh(int handle)
        {
            Unit u = units.Find(handle);
            return u == null ? ErrHandle : u.measuring ? chNum : 0;
        }

        public static void measGetData(int handle, int chNo, out double value, out int valid, out int status)
        {
            Unit u = units.Find(handle);
            value = 0;
            valid = 0;
            status = u == null ? ErrHandle : (chNo < 1 || chNo > chNum) ? ErrChannel : 0;
            if (status == 0 && u.measuring)
            {
                // 測定値はspanの中をch番号と読出し回数で刻む
                int deciPos;
                double rangeMin, rangeMax, min, max;
                string tagNo, tagComment, unit;
                GetChannelInfo(handle, chNo, out deciPos, out rangeMin, out rangeMax, out min, out max, out tagNo, out tagComment, out unit);
                int n = u.readCounts[chNo]++;
                value = System.Math.Round(min + (max - min) * ((chNo + n) % 10) / 10, deciPos);
                valid = 1;
            }
        }

        static int SetMeasuring(int handle, bool measuring)
        {
            Unit u = units.Find(handle);
            if (u == null)
            {
                return ErrHandle;
            }
            u.measuring = measuring;
            u.readCounts = new int[chNum + 1];
            return 0;
        }

        static int ModuleValue(int handle, int moduleNo, int[] values)
        {
            if (units.Find(handle) == null)
            {
                return ErrHandle;
            }
            return (moduleNo >= 0 && moduleNo < values.Length) ? values[moduleNo] : ErrChannel;
        }
    }
}
