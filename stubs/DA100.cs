// スタブ：DA100ユニットとそのドライバライブラリの代わり（実機・実ライブラリはここでは入手できない）
namespace Devices
{
    /// <summary>
    /// DA100ドライバの代用
    /// 戻り値 0以上:正常 負:エラーコード
    /// </summary>
    public static class DA100
    {
        public const int ErrAddress = -1;
        public const int ErrHandle = -2;
        public const int ErrChannel = -3;

        // ユニット毎・モジュール毎の型番（ユニット0だけ有効）
        static readonly int[][] moduleCodes =
        {
            new[] { 10, 0, 0, 0, 0, 0 },
            new[] { 0, 0, 0, 0, 0, 0 },
        };

        // ch種別毎（0:測定ch 1:演算ch）のch数、単位、小数点位置（ch番号は1から）
        static readonly int[] chNums = { 10, 4 };
        static readonly string[] chUnits = { "mV", "%" };
        static readonly int[] chPoints = { 1, 2 };

        // 測定刻み[s]
        const double interval = 0.5;

        // ユニット（ハンドル毎）ch種別・ch毎の読出し回数
        class Unit
        {
            public int[][] readCounts = { new int[chNums[0] + 1], new int[chNums[1] + 1] };
        }

        static readonly Handles<Unit> units = new Handles<Unit>();

        public static int open(string address, out int errCode)
        {
            errCode = string.IsNullOrEmpty(address) ? ErrAddress : 0;
            return errCode == 0 ? units.Add(new Unit()) : 0;
        }

        public static int close(int handle)
        {
            return units.Remove(handle) ? 0 : ErrHandle;
        }

        public static double unitInterval(int handle)
        {
            return units.Find(handle) == null ? ErrHandle : interval;
        }

        public static int unitValid(int handle, int unitNo)
        {
            int code = moduleCode(handle, unitNo, 0);
            return code < 0 ? code : System.Array.Exists(moduleCodes[unitNo], c => c > 0) ? 1 : 0;
        }

        public static int moduleCode(int handle, int unitNo, int moduleNo)
        {
            if (units.Find(handle) == null)
            {
                return ErrHandle;
            }
            bool exists = unitNo >= 0 && unitNo < moduleCodes.Length && moduleNo >= 0 && moduleNo < moduleCodes[unitNo].Length;
            return exists ? moduleCodes[unitNo][moduleNo] : ErrChannel;
        }

        public static int channelStatus(int handle, int chType, int chNo)
        {
            return Check(handle, chType, chNo);
        }

        public static int toChannelUnit(int handle, int chType, int chNo, out string unit)
        {
            int r = Check(handle, chType, chNo);
            unit = r == 0 ? chUnits[chType] : "";
            return r;
        }

        public static int channelPoint(int handle, int chType, int chNo)
        {
            int r = Check(handle, chType, chNo);
            return r == 0 ? chPoints[chType] : r;
        }

        public static int measInstCh(int handle, int chType)
        {
            int r = Check(handle, chType, 1);
            return r == 0 ? chNums[chType] : r;
        }

        public static void measGetData(int handle, int chType, int chNo, out double value, out int status)
        {
            status = Check(handle, chType, chNo);
            value = 0;
            if (status == 0)
            {
                // 測定値はch種別・ch番号と読出し回数で刻む
                int n = units.Find(handle).readCounts[chType][chNo]++;
                value = System.Math.Round((chType + 1) * ((chNo + n) % 10) * 1.25, chPoints[chType]);
            }
        }

        // ハンドル・ch種別・ch番号の確認
        static int Check(int handle, int chType, int chNo)
        {
            if (units.Find(handle) == null)
            {
                return ErrHandle;
            }
            return (chType >= 0 && chType < chNums.Length && chNo >= 1 && chNo <= chNums[chType]) ? 0 : ErrChannel;
        }
    }
}
