/*
 * Checks ProxyPort allocation: automatic requests give the lowest free port from 6100, and an
 * explicit port in range is granted as asked. The pool holds 300 ports, after which AllocPort
 * returns 0. Test parallelism is turned off for the assembly because these tests and the proxy
 * tests depend on exact port numbers.
 */
using System.Collections.Generic;
using MelviRix.Driver;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProxyPortTests
{
    [Fact]
    public void AllocAndFreePorts()
    {
        // 自動割当は6100からの最小の空き、範囲内の指定はそのまま
        var taken = new List<ushort> { ProxyPort.AllocPort(), ProxyPort.AllocPort(6200) };
        Assert.Equal(new ushort[] { 6100, 6200 }, taken);

        // 300個で満杯になると0
        for (ushort p; (p = ProxyPort.AllocPort()) != 0; )
        {
            taken.Add(p);
        }
        Assert.Equal(300, taken.Count);

        // 範囲外の解放は何も変えず、解放したポートは再び割り当てられる
        ProxyPort.FreePort(6000);
        // Freeing 6000, outside the range, leaves the pool full, so allocation still gives 0.
        Assert.Equal(0, ProxyPort.AllocPort());
        ProxyPort.FreePort(6150);
        Assert.Equal(6150, ProxyPort.AllocPort());

        // Releases every port so later tests start from an empty pool.
        taken.ForEach(ProxyPort.FreePort);
    }
}
