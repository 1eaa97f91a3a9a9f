/*
 * Owns one ProxyClient bound over net.tcp to a server URI and runs caller actions through it,
 * turning any failure into a discarded client and a FatalErrorEvent. Open builds the client.
 * Execute reopens it lazily from the remembered URI after a failure and then invokes the action.
 * Close shuts it down. All three share the client and serverUri fields.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace MelviRix.Proxy
{
    /// <summary>
    /// プロキシメソッドクラス
    /// </summary>
    public class ProxyExecutor
    {
        // サービスオブジュエクト
        private ProxyClient client = null;

        // 鯖接続先
        private string serverUri = "";

        /// <summary>
        /// プロキシ致命的不具合終了イベント
        /// </summary>
        public EventHandler FatalErrorEvent = null;

        /// <summary>
        /// Returns true when a client is ready, including when one already exists for the same URI;
        /// if building the client throws, no client remains and false is returned.
        /// </summary>
        public bool Open(string uri)
        {
            bool b = false;

            try
            {
                // A new client is built only when none exists or the URI changed. The previous
                // client is closed first.
                if (client == null || uri != serverUri)
                {
                    // 前のクライアントを閉じる
                    Close();

                    // コントラクト記述子を作る
                    ContractDescription cd;
                    // The contract comes from IProxy. The binding settings are read from the
                    // config entry named TestServiceTcpBinding, and if no such entry exists the
                    // constructor throws into the catch below.
                    cd = ContractDescription.GetContract(typeof(IProxy));

                    // バインディング
                    NetTcpBinding nb = new NetTcpBinding("TestServiceTcpBinding");

                    // エンドポイント
                    EndpointAddress ep;
                    ep = new EndpointAddress(uri);

                    // サービスのエンドポイントを作る
                    ServiceEndpoint se;
                    se = new ServiceEndpoint(cd, nb, ep);

                    // クライアント生成
                    client = new ProxyClient(se);

                    // エンドポイント保持
                    serverUri = uri;
                }

                b = true;
            }
            catch (Exception)
            {
                client = null;
            }

            return b;
        }

        public bool Execute(Action<ProxyClient> act )
        {
            bool b = false;

            try
            {
                // After a failure the client is null but serverUri still holds the last URI
                // opened, so the next call reconnects. Before any successful Open, serverUri is
                // empty, so the action is skipped and false is returned.
                if (client == null && serverUri.Length > 0)
                {
                    Open(serverUri);
                }

                if (client != null)
                {
                    act.Invoke(client);

                    b = true;
                }
            }
           catch (CommunicationException)
            {
                if (client != null)
                {
                    // The channel is aborted rather than closed, since a faulted channel cannot
                    // close normally. The next Execute then builds a fresh client.
                    client.Abort();
                }

                client = null;

                // 致命的不具合イベント
                OnFatalError( act.Method.Name );
            }
            catch (TimeoutException)
            {
                if (client != null)
                {
                    client.Abort();
                }

                client = null;

                // 致命的不具合イベント
                OnFatalError(act.Method.Name);
            }
            catch (Exception)
            {
                // Any other exception from the action also counts as fatal and discards the
                // client after aborting it.
                if (client != null)
                {
                    client.Abort();
                }

                client = null;

                // 致命的不具合イベント
                OnFatalError(act.Method.Name);
            }

            return b;
        }

        public void Close()
        {
            try
            {
                if (client != null)
                {
                    client.Close();
                }

                client = null;
            }
            catch (CommunicationException)
            {
                // A Close that fails with a communication or timeout error is followed by Abort,
                // so the channel is torn down either way.
                client.Abort();

                client = null;
            }
            catch (TimeoutException)
            {
                client.Abort();

                client = null;
            }
            catch (Exception)
            {
                client = null;
            }
        }

        // プロキシ致命的不具合終了イベント
        private void OnFatalError(string actionName = "")
        {
            if (FatalErrorEvent != null)
            {
                // Sender and event arguments are both null.
                FatalErrorEvent(null, null);
            }
        }
    }
}
