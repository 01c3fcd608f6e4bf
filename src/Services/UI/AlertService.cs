/*
 * Writes each message to the console and appends it to a static in-memory session log. SaveLog
 * writes the collected log to a timestamped file in the configured source folder and then clears
 * it.
 */
using System;

namespace JALRATO.Services.UI
{
    using System.IO;
    using System.Text;

    public class AlertService
    {
        /// <summary>
        /// Shared by all callers, and it grows until SaveLog clears it.
        /// </summary>
        static StringBuilder sessionLog = new StringBuilder();

        public static void ShowError(Exception ex)
        {
            string s = ex.Message;
            sessionLog.AppendLine(s);
            Console.WriteLine(s);
        }

        /// <summary>
        /// The message goes through string.Format, so braces in FormatString must match the
        /// arguments passed.
        /// </summary>
        public static void Alert(string FormatString, params object[] para)
        {
            string message = string.Format(FormatString, para);

            sessionLog.AppendLine(message);
            Console.WriteLine(message);            
        }

        /// <summary>
        /// Behaves the same as Alert.
        /// </summary>
        public static void Toast(string FormatString, params object[] para)
        {
            string message = string.Format(FormatString, para);

            sessionLog.AppendLine(message);
            Console.WriteLine(message);
        }

        public static void SaveLog()
        {
            // The name uses local time to the second, so two saves within the same second write
            // the same file and the second one overwrites it.
            string logFileName = "backup_" + DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss") + ".log";

            File.WriteAllText(Path.Combine(CopyToAzure.Settings.GetSettings().GetSourceFolder(), logFileName), AlertService.sessionLog.ToString());
            // The log is cleared only after the write succeeds. If the write throws, the collected
            // messages are kept.
            sessionLog.Clear();
        }
    }
}
