/*
 * Starts the proxy process, connects a ProxyExecutor to it over net.tcp, and runs three jobs
 * through it in order. The jobs print MX100 unit, module and channel information with three rounds
 * of readings, print DA100 channel units and values, and send one message to an instrument and
 * print the reply. Each job is a lambda that Execute calls with a ProxyClient, and it captures its
 * address, host or message from the four command-line arguments. The exit code is 1 on too few
 * arguments, a failed start or a failed stop, and 0 otherwise.
 */
using System;
using System.Diagnostics;
using MelviRix.Driver;
using MelviRix.Proxy;

namespace MelviRix.Example
{
    /// <summary>
    /// ホストプログラムの代わりにプロキシを起動し、MX100・DA100・測定器を呼ぶ例
    ///   引数：MX100アドレス DA100アドレス 測定器ホスト 送信メッセージ
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Example.exe <MX100 address> <DA100 address> <instrument host> <message>");
                return 1;
            }

            // プロキシ起動
            ushort portNo;
            Process p;
            // StartProxy hands back both the chosen port and the process; StopProxy needs the same
            // pair at the end.
            if (!ProxyHelper.StartProxy(out portNo, out p))
            {
                Console.WriteLine("Proxy did not start");
                return 1;
            }
            Console.WriteLine("Proxy started on port {0}", portNo);

            ProxyExecutor executor = new ProxyExecutor();
            // The handler only prints. The executor test shows that the Execute after such an
            // error fails, and a later one reconnects.
            executor.FatalErrorEvent += (s, e) => Console.WriteLine("Proxy lost");
            executor.Open("net.tcp://localhost:" + portNo + "/Proxy");

            executor.Execute(c => MeasureMX100(c, args[0]));
            executor.Execute(c => MeasureDA100(c, args[1]));
            executor.Execute(c => CheckInstrument(c, args[2], args[3]));

            // 終了
            executor.Close();
            bool b = ProxyHelper.StopProxy(portNo, p);
            Console.WriteLine("Proxy stopped: {0}", b);

            return b ? 0 : 1;
        }

        // MX100 シリアル・モジュール・ch情報を表示し、測定値を数回読む
        static void MeasureMX100(ProxyClient c, string address)
        {
            int errCode;
            // A refused open reports the driver's error code and skips the rest of this job
            // without calling closeMX100.
            if (!c.openMX100(address, out errCode))
            {
                Console.WriteLine("MX100 {0}: open refused, error {1}", address, errCode);
                return;
            }

            string serialNo;
            c.toUnitSerialMX100(out serialNo);
            Console.WriteLine("MX100 {0}: serial {1}, FIFO interval {2} ms", address, serialNo, c.statusFIFOIntervalMX100(0));

            int chNum = 0;
            // Walks module numbers from 0 until moduleTypeMX100 returns a negative value. Modules
            // of type 0 still add their channel count, which may be 0.
            for (int m = 0; c.moduleTypeMX100(m) >= 0; m++)
            {
                Console.WriteLine("  module {0}: type {1}, {2} ch", m, c.moduleTypeMX100(m), c.moduleChNumMX100(m));
                chNum += c.moduleChNumMX100(m);
            }

            // Sized chNum + 1 so channel numbers index it directly from 1; slot 0 stays unused.
            // GetChannelInfo writes each channel's decimal count straight into its slot.
            int[] deciPos = new int[chNum + 1];
            for (int ch = 1; ch <= chNum; ch++)
            {
                double rangeMin, rangeMax, min, max;
                string tagNo, tagComment, unit;
                c.GetChannelInfo(ch, out deciPos[ch], out rangeMin, out rangeMax, out min, out max, out tagNo, out tagComment, out unit);
                Console.WriteLine("  ch {0}: {1} {2} [{3}], range {4}..{5}, span {6}..{7}", ch, tagNo, tagComment, unit, rangeMin, rangeMax, min, max);
            }

            c.measStartMX100();
            // The channel count is read after measStartMX100, and the reading loop below uses it
            // as the upper channel number.
            int instCh = c.measInstChMX100();
            for (int n = 0; n < 3; n++)
            {
                string line = "  reading " + n + ":";
                for (int ch = 1; ch <= instCh; ch++)
                {
                    double value;
                    int valid, status;
                    c.measGetDataMX100(ch, out value, out valid, out status);
                    // The decimal count becomes the format: deciPos 3 gives "F3", so 0.2 prints as
                    // "0.200". A reading with valid other than 1 prints "-".
                    line += " " + (valid == 1 ? value.ToString("F" + deciPos[ch]) : "-");
                }
                Console.WriteLine(line);
            }
            c.measStopMX100();
            c.closeMX100();
        }

        // DA100 ch種別ごとに単位と測定値を表示する
        static void MeasureDA100(ProxyClient c, string address)
        {
            int errCode;
            if (!c.openDA100(address, out errCode))
            {
                Console.WriteLine("DA100 {0}: open refused, error {1}", address, errCode);
                return;
            }

            Console.WriteLine("DA100 {0}: interval {1} s", address, c.unitIntervalDA100());
            // chType takes the two values 0 and 1, and measInstChDA100 is asked again on every
            // pass of the inner loop.
            for (int chType = 0; chType < 2; chType++)
            {
                for (int ch = 1; ch <= c.measInstChDA100(chType); ch++)
                {
                    string unit;
                    double value;
                    int status;
                    c.toChannelUnitDA100(chType, ch, out unit);
                    c.measGetDataDA100(chType, ch, out value, out status);
                    // channelPointDA100 gives the digits after the point, so 2 makes "F2" and 3.75
                    // prints as "3.75".
                    Console.WriteLine("  type {0} ch {1}: {2} {3}", chType, ch, value.ToString("F" + c.channelPointDA100(chType, ch)), unit);
                }
            }
            c.closeDA100();
        }

        // 測定器 送信し、応答を表示する
        static void CheckInstrument(ProxyClient c, string host, string msg)
        {
            string answer;
            if (!c.TMOpen(host))
            {
                Console.WriteLine("Instrument {0}: open refused", host);
                return;
            }
            // The reply is read on the same connection TMOpen opened; TMClose releases it last.
            c.TMSend(msg);
            c.TMReceive(out answer);
            Console.WriteLine("Instrument {0}: sent \"{1}\", answer \"{2}\"", host, msg, answer);
            c.TMClose();
        }
    }
}
