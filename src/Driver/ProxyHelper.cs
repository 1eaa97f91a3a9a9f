using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Threading;

namespace MelviRix.Driver
{
    /// <summary>
    /// 通信アクセスプロキシ管理クラス
    /// 
    /// ＜前提＞
    /// プロキシの配置場所（相対パス） Drivers\Proxy\ProxyProcess.exe
    /// 本体ドライバの配置ディレクトリ直下Drivers\Proxy\ProxyProcess.exe
    /// 本体ドライバ　Drivers\MX100\MX10X.exe
    /// 本体ドライバ　Drivers\DA100\DA10X.exe
    /// </summary>
    public class ProxyHelper
    {
        const string proxyRelativePath = @"Drivers\Proxy\ProxyProcess.exe";

        /// <summary>
        /// プロキシ起動
        /// </summary>
        /// <param name="portNo">接続ポート番号　本メソッドにより自動割当</param>
        /// <param name="p">プロキシ固有のプロセスインスタンス</param>
        /// <returns>true:成功 false:失敗</returns>
        public static bool StartProxy(out ushort portNo, out Process p)
        {
            // プロキシのルートパスを取得 プロキシの配置場所は相対パスで決定する
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The proxy is resolved next to the entry executable, so a host started from another
            // directory finds it only if that layout is copied there.
            path = Path.Combine(path, proxyRelativePath);

            // プロキシの存在チェック
            bool b = File.Exists(path);

            // ポート番号を割当取得
            portNo = ProxyPort.AllocPort();

            // プロキシプロセスをクリア
            p = null;

            // A port is taken from the pool even when the file is missing, and this path does not
            // release it.
            if( b && portNo > 0)
            {
                // プロセス起動情報インスタンスを生成
                var si = new ProcessStartInfo(path, portNo.ToString());

                // プロセス起動情報インスタンスを設定
                si.UseShellExecute = false;
                // Both streams are redirected because startup is confirmed by reading stdout and
                // shutdown is requested by writing "Exit" to stdin.
                si.RedirectStandardOutput = true;
                si.RedirectStandardInput = true;
                si.CreateNoWindow = true;
                si.WindowStyle = ProcessWindowStyle.Hidden;

                try
                {
                    // プロキシを起動
                    p = Process.Start(si);

                    // Only the first line read counts: any line, matching or not, ends the loop. A
                    // null line (the proxy has ended) gives false, and so does no line within five
                    // tries of one second each.
                    if (p != null)
                    {
                        // 最初の1行を読む（各トライで届いたかを見る）
                        var line = p.StandardOutput.ReadLineAsync();

                        // プロキシ起動メッセージ（Proxy is running）がStdOutで検出されるか5回トライする
                        for( int i = 0; i < 5; i++)
                        {
                            try
                            {
                                Thread.Sleep(1000);

                                if (!line.IsCompleted)
                                {
                                    b = false;
                                    continue;
                                }

                                b = line.Result?.StartsWith("Proxy is running") == true;

                                break;
                            }
                            catch { }
                        }
                    }

                    // If the proxy never announced itself it is told to exit and waited on for up to
                    // three seconds; one that ignores "Exit" is killed.
                    if (!b)
                    {
                        // プロキシの起動が確認できなかったら終了させる
                        p.StandardInput.WriteLine("Exit");
                        if (!p.WaitForExit(3000))
                        {
                            p.Kill();
                        }
                        p.Dispose();
                        p = null;
                    }

                }
                catch (Exception)
                {
                     // A failed start returns false with the allocated port still marked as used.
                     b = false;
                     // 終了済みのプロキシ（"Exit"が書けない）も破棄する
                     p?.Dispose();
                     p = null;
                }
            }

            return b;
        }

        /// <summary>
        /// プロキシ停止
        /// </summary>
        /// <param name="portNo">接続ポート番号</param>
        /// <param name="p">プロキシ固有のプロセスインスタンス</param>
        /// <returns>true:正常終了 false:終了失敗</returns>
        public static bool StopProxy(ushort portNo, Process p)
        {
            Thread.Sleep(1000);

            // プロキシを終了をさせる
            p.StandardInput.WriteLine("Exit");
            
            // プロキシの終了を待つ（最大３秒）
            bool b = p.WaitForExit(3000);

            // 割当の解放（プロキシの終了を待った後）
            ProxyPort.FreePort(portNo);

            // Mainウインドウを閉じる
            try
            {
                // Close releases the Process handle, so the instance must not be used afterwards.
                p.CloseMainWindow();
                p.Close();
            }
            catch (Exception)
            {
                // An exception while closing the window or handle is reported as a successful
                // stop, whatever the wait returned.
                b = true;
            }

            return b;
        }

        /// <summary>
        /// プロキシのプロセス生存確認
        /// </summary>
        /// <param name="proxy"></param>
        /// <returns>true:生存 false:死亡</returns>
        public static  bool IsProxyRunning(Process proxy)
        {
            bool b = false;

            try
            {
                // プロセスを取得（exe名で）
                Process[] ps = Process.GetProcessesByName( "ProxyProcess" );

                // プロセスが取得された
                if (ps != null && ps.Length > 0)
                {
                    // Matching is by process ID among processes named "ProxyProcess", so another
                    // instance of the proxy does not count as this one.
                    b = ps.Where(p => p.Id == proxy.Id).Count() > 0;
                }
            }
            catch { }

            return b;
        }

        /// <summary>
        /// プロキシを殺す
        /// </summary>
        /// <param name="portNo">接続ポート番号</param>
        /// <param name="proxy">プロキシ固有のプロセスインスタンス</param>
        public static void KillProxy(ushort portNo, Process proxy)
        {
            // Up to three kill attempts, checking liveness before each and waiting two seconds
            // after each. A dead process ends the loop early.
            int r = 3;

            try
            {
                // タスクキル限界トライ数分タスクキルを試みる
                for (int i = 0; i < r && IsProxyRunning(proxy); i++)
                {
                    proxy.Kill();

                    Thread.Sleep(2000);
                }
            }
            catch { }

            // 割当の解放
            ProxyPort.FreePort(portNo);
        }
    }
}
