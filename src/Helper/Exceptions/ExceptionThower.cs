/*
 * Turns a message into one of the LanletecException types and throws it, so every method here ends
 * in an exception. All but the BusinessRuleStop pair format first and pass the result on as a
 * format with no parameters; text that then holds braces, such as "{x}", makes Message fall back
 * to its unformatted form.
 */
using JALRATO.Helper.Extension;

namespace JALRATO.Helper.Exceptions
{
    public class ExceptionThower
    {
        /// <summary>
        /// 有使用者需要明確提醒的警告訊息時要print出訊息再HALT程式的時候
        /// </summary>
        /// <param name="format"></param>
        /// <param name="params"></param>
        public static void WarningAndStop(string format, params object[] @params)
        {
            // ExitScriptException derives from WarningException, so a catch for WarningException
            // also stops this one.
            throw new ExitScriptException(string.Format(format, @params));
        }

        /// <summary>
        /// 有使用者需要明確提醒的警告訊息
        /// </summary>
        /// <param name="format"></param>
        /// <param name="params"></param>
        public static void Warning(string format, params object[] @params)
        {
            throw new WarningException(string.Format(format, @params));
        }

        public static void NoAccess(string Action)
        {
            throw new SecurityException("No access to " + jalratoExtensions.Leaf(Action));
        }

        public static void SecurityStop(string format, params object[] @params)
        {
            throw new SecurityException(string.Format(format, @params));
        }

        public static void BusinessRuleStop(string msg)
        {
            throw new LanletecException(msg);
        }

        public static void BusinessRuleStop(string format, params object[] @params)
        {
            throw new LanletecException(format, @params);
        }
    }
}
