/*
 * Builds log lines for methods wrapped by the AOP framework. On entry it logs the calling type and
 * method plus each argument; on exit it logs the same name plus the return value. Both go through
 * LogManager.Log.
 */
using AOP;
using System.Diagnostics;

namespace SoldaZa.Utils
{
    public class LoggingAttribute : AopAttribute
    {
        public override void OnEntry(object[] arguments)
        {
            var message = GetCallInfo() ?? "";
            for (int i = 0; i < arguments.Length; i++)
            {
                // A null argument logs as an empty value, e.g. " arg0:".
                message += $" arg{i}:{arguments[i]?.ToString()}";
            }
            LogManager.Log(message);
        }

        public override void OnExit(object returnValue)
        {
            var message = GetCallInfo();
            LogManager.Log($"{message} return:{returnValue}");
        }

        private static string GetCallInfo()
        {
            // Frame 0 is this helper and frame 1 is OnEntry or OnExit, so frame 2 is whatever
            // invoked that hook.
            var stackFrame = new StackTrace().GetFrame(2);
            var method = stackFrame.GetMethod();
            var typeName = method.DeclaringType.FullName;
            var methodName = method.Name;
            return $"{typeName}.{methodName}";
        }
    }
}
