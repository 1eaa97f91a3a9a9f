/*
 * Runs a real proxy process through ProxyHelper and checks ProxyClient and ProxyExecutor against
 * it. The expected numbers come from the MX100, DA100 and Instrument classes the proxy calls.
 * WithClient starts a proxy, builds a client for its URI, runs one test body and stops the proxy
 * in a finally block. ExecutorReconnectsAfterLostProxy instead kills and restarts the proxy on the
 * same port to check that the executor recovers.
 */
using System;
using System.Diagnostics;
using System.Text;
using MelviRix.Driver;
using MelviRix.Proxy;
using Xunit;

public class ProxyClientTests
{
    static string Uri(ushort port)
    {
        // Must match the address ProxyProcess listens on, or the client cannot connect.
        return "net.tcp://localhost:" + port + "/Proxy";
    }

    // プロキシを起動し、configのエンドポイント"ProxyService"で接続したクライアントで試す
    static void WithClient(Action<ProxyClient> test)
    {
        ushort port;
        Process p;
        Assert.True(ProxyHelper.StartProxy(out port, out p));
        try
        {
            ProxyClient c = new ProxyClient(Uri(port));
            test(c);
            // Close runs only when the test body returns normally, but the finally block below
            // stops the proxy either way.
            c.Close();
        }
        finally
        {
            ProxyHelper.StopProxy(port, p);
        }
    }

    [Fact]
    public void ExecutorReconnectsAfterLostProxy()
    {
        ushort port, again;
        Process p;
        Assert.True(ProxyHelper.StartProxy(out port, out p));
        ProxyExecutor executor = new ProxyExecutor();
        int fatal = 0;
        executor.FatalErrorEvent += (s, e) => fatal++;
        Assert.True(executor.Open(Uri(port)));

        // Preset to -1 so that the later Assert on 0 proves the lambda ran and wrote errCode.
        int errCode = -1;
        Assert.True(executor.Execute(c => c.openMX100("unit-a", out errCode)));
        Assert.Equal(0, errCode);

        // プロキシが失われると致命的不具合になり、次のExecuteで再接続する
        ProxyHelper.KillProxy(port, p);
        Assert.False(executor.Execute(c => c.openMX100("unit-a", out errCode)));
        Assert.Equal(1, fatal);

        Assert.True(ProxyHelper.StartProxy(out again, out p));
        // The same port is expected again because killing the proxy returned it to ProxyPort,
        // which hands out the lowest free port. The executor can therefore reconnect to the
        // unchanged URI.
        Assert.Equal(port, again);
        errCode = -1;
        Assert.True(executor.Execute(c => c.openMX100("unit-a", out errCode)));
        Assert.Equal(0, errCode);

        executor.Close();
        // p now holds the restarted process from the second StartProxy.
        ProxyHelper.StopProxy(port, p);
    }

    [Fact]
    public void MeasureWithMX100()
    {
        WithClient(c =>
        {
            int errCode;
            Assert.False(c.openMX100("", out errCode));
            Assert.NotEqual(0, errCode);
            Assert.True(c.openMX100("unit-a", out errCode));

            string serial;
            Assert.Equal(0, c.toUnitSerialMX100(out serial));
            Assert.StartsWith("MX", serial);
            Assert.Equal(100, c.statusFIFOIntervalMX100(0));
            // MX100 lists channel counts 10, 4 and 0 for its first three modules, and FIFO 0 has a
            // 100 ms interval.
            Assert.Equal(new[] { 10, 4, 0 }, new[] { c.moduleChNumMX100(0), c.moduleChNumMX100(1), c.moduleChNumMX100(2) });

            int deciPos;
            double rangeMin, rangeMax, min, max;
            string tagNo, tagComment, unit;
            // Channel 11 is the first one past module 0's 10 channels, so it has temperature unit
            // "C". Channel 15 is past the 14 channels in all.
            Assert.Equal(0, c.GetChannelInfo(11, out deciPos, out rangeMin, out rangeMax, out min, out max, out tagNo, out tagComment, out unit));
            Assert.Equal("C", unit);
            Assert.NotEqual(0, c.GetChannelInfo(15, out deciPos, out rangeMin, out rangeMax, out min, out max, out tagNo, out tagComment, out unit));

            // 測定中だけ有効なデータが読める
            double value, next;
            int valid, status;
            Assert.Equal(0, c.measStartMX100());
            // 14 is the sum of the two modules' 10 and 4 channels.
            Assert.Equal(14, c.measInstChMX100());
            c.measGetDataMX100(1, out value, out valid, out status);
            Assert.Equal(new[] { 1, 0 }, new[] { valid, status });
            c.measGetDataMX100(1, out next, out valid, out status);
            // MX100 advances a per-channel read count on each read. For channel 1 with span -1..1,
            // the first read gives -1 + 2 * 1/10 = -0.8 and the second gives -1 + 2 * 2/10 = -0.6.
            Assert.NotEqual(value, next);
            c.measGetDataMX100(15, out value, out valid, out status);
            Assert.NotEqual(0, status);

            Assert.Equal(0, c.measStopMX100());
            c.measGetDataMX100(1, out value, out valid, out status);
            // After measStopMX100, MX100.measGetData leaves valid at 0.
            Assert.Equal(0, valid);

            // クローズ後のハンドルは無効
            Assert.Equal(0, c.closeMX100());
            // MX100.close returns ErrHandle for a handle it has already removed.
            Assert.NotEqual(0, c.closeMX100());
        });
    }

    [Fact]
    public void MeasureWithDA100()
    {
        WithClient(c =>
        {
            int errCode;
            Assert.False(c.openDA100("", out errCode));
            Assert.True(c.openDA100("unit-b", out errCode));

            Assert.Equal(0.5, c.unitIntervalDA100());
            // DA100 unit 0 has module code 10, while every module of unit 1 is 0, so the results
            // are 1 and 0.
            Assert.Equal(new[] { 1, 0 }, new[] { c.unitValidDA100(0), c.unitValidDA100(1) });
            Assert.Equal(10, c.moduleCodeDA100(0, 0));
            Assert.Equal(new[] { 10, 4 }, new[] { c.measInstChDA100(0), c.measInstChDA100(1) });

            string unit;
            Assert.Equal(0, c.channelStatusDA100(1, 4));
            Assert.Equal(0, c.toChannelUnitDA100(1, 4, out unit));
            Assert.Equal("%", unit);
            Assert.Equal(2, c.channelPointDA100(1, 4));
            // The calculation channels (type 1) run 1 to 4, so channel 4 passes and channel 5
            // fails.
            Assert.NotEqual(0, c.channelStatusDA100(1, 5));

            double value, next;
            int status;
            c.measGetDataDA100(0, 3, out value, out status);
            c.measGetDataDA100(0, 3, out next, out status);
            Assert.Equal(0, status);
            // For type 0, channel 3, the first read gives 1 * (3 % 10) * 1.25 = 3.75, rounded to
            // one digit as 3.8. The second read gives 4 * 1.25 = 5.0.
            Assert.NotEqual(value, next);

            Assert.Equal(0, c.closeDA100());
        });
    }

    [Fact]
    public void CheckInstrumentLink()
    {
        WithClient(c =>
        {
            // 接続前の送信は失敗する
            Assert.False(c.TMSend("*IDN?"));
            Assert.True(c.TMOpen("inst-1"));

            string answer;
            Assert.True(c.TMSend("*IDN?"));
            Assert.True(c.TMReceive(out answer));
            // The echoed reply ends in a newline, which TMReceive's call to Instrument.Receive
            // trims away.
            Assert.Equal("*IDN?", answer);

            // ブロック受信は小分けに読み、末尾(改行)を除く
            byte[] block;
            Assert.True(c.TMSend("0123456789"));
            // "0123456789" plus its newline is 11 bytes, read in batches of 4; trimming 1 tail
            // byte leaves the 10 sent characters.
            Assert.True(c.TMReceiveBlockData(out block, 1, 4));
            Assert.Equal("0123456789", Encoding.ASCII.GetString(block));

            c.TMClose();
            // TMClose set tmId to 0, so there is no connection to read from.
            Assert.False(c.TMReceive(out answer));
        });
    }
}
