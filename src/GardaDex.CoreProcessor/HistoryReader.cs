namespace GardaDex.CoreProcessor
{
    /// <summary>
    /// 履歴を読み込む方法を定義します。
    /// </summary>
    public abstract class HistoryReader
    {
        /// <summary>
        /// 履歴データを取得します。
        /// </summary>
        public abstract DateBlockedHistoryElements Histories { get; protected set; }
    }
}
