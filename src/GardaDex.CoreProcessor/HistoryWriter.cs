namespace GardaDex.CoreProcessor
{
    /// <summary>
    /// 履歴の書き込み方法を定義します。
    /// </summary>
    public abstract class HistoryWriter
    {
        /// <summary>
        /// 指定された履歴を書き込みます。 
        /// </summary>
        public abstract void WriteHistory(DateBlockedHistoryElements collection);
    }
}
