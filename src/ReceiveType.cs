namespace CynapBase
{
    /// <summary>
    /// Receiveで受け取る値の種類
    /// </summary>
    internal enum ReceiveType
    {
        /// <summary>
        /// 通知無し
        /// </summary>
        None = 0,

        /// <summary>
        /// 追加ポーリング予約「高」
        /// </summary>
        pollHighAdd = 1,

        /// <summary>
        /// 追加ポーリング予約「中」
        /// </summary>
        pollMedAdd = 2,

        /// <summary>
        /// 追加ポーリング予約「低」
        /// </summary>
        pollLowAdd = 3,

        /// <summary>
        /// 追加ポーリング予約解除「高」
        /// </summary>
        pollHighRemove = 4,

        /// <summary>
        /// 追加ポーリング予約解除「中」
        /// </summary>
        pollMedRemove = 5,

        /// <summary>
        /// 追加ポーリング予約解除「低」
        /// </summary>
        pollLowRemove = 6,

        /// <summary>
        /// 先頭にキュー送信
        /// </summary>
        addToQueueStart = 10,

        /// <summary>
        /// 末尾にキュー送信
        /// </summary>
        addToQueueEnd = 11,

        /// <summary>
        /// クラウドサービスページ：ユーザーデータ設定ページ退出
        /// </summary>
        hideUserDataSettings = 20,

        /// <summary>
        /// クラウドサービスページ：ユーザーデータ設定ページ表示
        /// </summary>
        showUserDataSettings = 21,

        /// <summary>
        /// クラウドサービスページ：Boxログインページ退出
        /// </summary>
        hideBoxLoginPage = 30,

        /// <summary>
        /// クラウドサービスページ：Boxログインページ表示
        /// </summary>
        showBoxLoginPage = 31,

        /// <summary>
        /// クラウドサービスページ：Jianguoyunログインページ退出
        /// </summary>
        hideJianguoyunLoginPage = 32,

        /// <summary>
        /// クラウドサービスページ：Jianguoyunログインページ表示
        /// </summary>
        showJianguoyunLoginPage = 33,

        /// <summary>
        /// クラウドサービスページ：WebDAVログインページ退出
        /// </summary>
        hideWebDAVLoginPage = 34,

        /// <summary>
        /// クラウドサービスページ：WebDAVログインページ表示
        /// </summary>
        showWebDAVLoginPage = 35,

        /// <summary>
        /// クラウドサービスページ：接続完了App.0(Dropbox)
        /// </summary>
        connectDropbox = 36,

        /// <summary>
        /// クラウドサービスページ：接続完了App.1(Google Drive)
        /// </summary>
        connectGoogleDrive = 37,

        /// <summary>
        /// クラウドサービスページ：接続完了App.3(OneDrive)
        /// </summary>
        connectOneDrive = 38,

        /// <summary>
        /// ソース選択ページ：ローカルソースページ移行
        /// </summary>
        pressSourceLocal = 60,

        /// <summary>
        /// ソース選択ページ：クラウドソースページ移行
        /// </summary>
        pressSourceCloud = 61,

        /// <summary>
        /// バーチャル会議ページ：ディスプレイ側状態ON
        /// </summary>
        setvMeetingDisplayOn = 70,

        /// <summary>
        /// バーチャル会議ページ：ディスプレイ側状態OFF
        /// </summary>
        setvMeetingDisplayOff = 71,
    }
}
