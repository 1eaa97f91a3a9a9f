// スタブ：測定器と通信ライブラリ（TM通信）の代わり（実機・実ライブラリはここでは入手できない）
// 測定器は受け取ったメッセージをそのまま改行付きで返す
using System;
using System.Text;

namespace Devices
{
    /// <summary>
    /// 測定器通信ライブラリの代用
    /// 戻り値 0:正常 負:エラー
    /// </summary>
    public static class Instrument
    {
        public const int ErrHost = -1;
        public const int ErrLink = -2;
        public const int ErrNoData = -3;

        // 接続（IDごと）未読の応答
        class Link
        {
            public byte[] answer = new byte[0];
            public int read = 0;
        }

        static readonly Handles<Link> links = new Handles<Link>();

        public static int Open(string host, int commType, out int id)
        {
            id = string.IsNullOrEmpty(host) ? 0 : links.Add(new Link());
            return id > 0 ? 0 : ErrHost;
        }

        public static int Close(int id)
        {
            return links.Remove(id) ? 0 : ErrLink;
        }

        public static int Send(int id, string msg)
        {
            Link l = links.Find(id);
            if (l == null)
            {
                return ErrLink;
            }
            l.answer = Encoding.ASCII.GetBytes(msg + "\n");
            l.read = 0;
            return 0;
        }

        public static int Receive(int id, out string buf)
        {
            Link l = links.Find(id);
            int r = l == null ? ErrLink : l.read < l.answer.Length ? 0 : ErrNoData;
            buf = r == 0 ? Encoding.ASCII.GetString(l.answer, l.read, l.answer.Length - l.read).TrimEnd('\n') : "";
            if (r == 0)
            {
                l.read = l.answer.Length;
            }
            return r;
        }

        /// <summary>
        /// 応答を最大size バイトずつ読む endは応答を読み切ったとき true
        /// </summary>
        public static int ReceiveBlock(int id, byte[] buf, int size, out int received, out bool end)
        {
            Link l = links.Find(id);
            int r = l == null ? ErrLink : l.read < l.answer.Length ? 0 : ErrNoData;
            received = r == 0 ? Math.Min(Math.Min(size, buf.Length), l.answer.Length - l.read) : 0;
            if (r == 0)
            {
                Array.Copy(l.answer, l.read, buf, 0, received);
                l.read += received;
            }
            end = r != 0 || l.read == l.answer.Length;
            return r;
        }
    }
}
