/*
 * Checks that ProxyHelper starts, stops and kills the proxy process. After a stop or a kill, the
 * port must be the next one ProxyPort allocates. StartProxy must report failure when its port is
 * already bound elsewhere.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MelviRix.Driver;
using Xunit;

public class ProxyHelperTests
{
    [Fact]
    public void StartAndStopProxy()
    {
        ushort port;
        Process p;
        Assert.True(ProxyHelper.StartProxy(out port, out p));
        Assert.True(ProxyHelper.IsProxyRunning(p));

        // "Exit"で3秒以内に終了し、ポートは空きに戻る
        Assert.True(ProxyHelper.StopProxy(port, p));
        Assert.Equal(port, ProxyPort.AllocPort());
        ProxyPort.FreePort(port);
    }

    [Fact]
    public void StartFailsWhenProxyCannotListen()
    {
        // 次に割り当てられるポートを先に使っておく
        ushort next = ProxyPort.AllocPort();
        ProxyPort.FreePort(next);
        var listener = new TcpListener(IPAddress.Loopback, next);
        listener.Start();

        ushort port;
        Process p;
        Assert.False(ProxyHelper.StartProxy(out port, out p));

        listener.Stop();
        ProxyPort.FreePort(port);
    }

    [Fact]
    public void KillProxy()
    {
        ushort port;
        Process p;
        Assert.True(ProxyHelper.StartProxy(out port, out p));

        ProxyHelper.KillProxy(port, p);

        Assert.False(ProxyHelper.IsProxyRunning(p));
        // The killed proxy's port is back in the pool as the lowest free one.
        Assert.Equal(port, ProxyPort.AllocPort());
        ProxyPort.FreePort(port);
    }
}
