/*
 * Detects whether another process already holds a named system mutex built from the constants
 * below. The first call creates the mutex, asking for initial ownership, and caches whether it was
 * newly created. Later calls return that cached answer without touching the mutex again. The
 * static field keeps the mutex referenced for the rest of the process.
 */
using System.Threading;

namespace GardaDex.CoreProcessor.CommonProgram
{
    /// <summary>
    /// アプリケーションのインスタンスが複数かどうかを調べます。
    /// </summary>
    public static class InstanceChecker
    {
        private const string APPLICATION_NAME = "GardaDex";
        private const string APPLICATION_GUID_STRING = @"{F1AEDE9A-0AA5-4F9C-A8A1-BDC169117D36}";
        private const string APPLICATION_UNIQUE_NAME = APPLICATION_NAME + APPLICATION_GUID_STRING;

        private static bool _IsNewInstance;
        public static bool CheckInstanceIsNew()
        {
            // 初回の呼び出しにおいて
            if (_Mutex == null)
            {
                bool createdNew;

                // Mutexを生成
                _Mutex = new Mutex(true, APPLICATION_UNIQUE_NAME, out createdNew);

                // アプリケーションのインスタンスが新しいインスタンスである場合、あるいはそうでない場合を分岐処理します
                _IsNewInstance = createdNew;
                return _IsNewInstance;
            }
            else
            {
                // 2回目以降は返すだけ
                return _IsNewInstance;
            }
        }

        private static Mutex _Mutex = null;
    }
}
