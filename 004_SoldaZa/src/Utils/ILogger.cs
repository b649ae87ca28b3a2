namespace SoldaZa.Utils
{
    /// <summary>
    /// Receives log text, one message per call to OnLogging.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// 输出日志
        /// </summary>
        /// <param name="log">要输出的日志</param>
        void OnLogging(string log);
    }
}
