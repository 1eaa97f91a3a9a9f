using System;
using System.ServiceModel;

namespace MelviRix.Proxy
{
    /// <summary>
    /// プロキシプロセス
    ///   引数：ポート番号
    ///   net.tcp://localhost:ポート番号/Proxy でIProxyを公開し、"Exit"または標準入力の終わりで終了する
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            bool b = false;

            try
            {
                // サービスホストを生成（単体実行ファイルは自分のconfigを読めないので設定はコードで行う）
                ServiceHost host = new ServiceHost(typeof(ProxyService));
                host.AddServiceEndpoint(typeof(IProxy), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + ushort.Parse(args[0]) + "/Proxy");
                host.Open();

                // 起動メッセージ（ProxyHelperが確認する）
                Console.WriteLine("Proxy is running");

                // 終了指示を待つ
                string line;
                while ((line = Console.ReadLine()) != null && line != "Exit")
                {
                }

                // Abort shuts the host at once without waiting for calls in progress.
                host.Abort();

                b = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }

            return b ? 0 : 1;
        }
    }
}
