/*
 * Defines an exception base that keeps a format string and its arguments and builds Message from
 * them each time it is read, plus subclasses that add only a distinct type for catch blocks to
 * tell apart. ExitScriptException sits under WarningException, and the others sit directly under
 * LanletecException.
 */
using System;

namespace JALRATO.Helper.Exceptions
{
    [Serializable]
    public class LanletecException : Exception
    {
        private readonly object[] _params;
        private readonly string _format = string.Empty;

        /// <summary>
        /// The base Exception gets no message, so the Message override is the only source of the
        /// text.
        /// </summary>
        public LanletecException(string format, params object[] @params)
        {
            _format = format;
            _params = @params;
        }

        public override string Message
        {
            get
            {
                // Any failure while formatting falls back to the raw format. For example, "Item
                // {0} of {1}" with one argument throws FormatException and gives "Original msg
                // without parameters: Item {0} of {1}".
                try
                {
                    return string.Format(_format, _params);
                }
                catch (Exception)
                {
                    return "Original msg without parameters: " + _format;
                }
            }
        }
    }

    [Serializable()]
    public class OverUserLimitException : LanletecException
    {
        public OverUserLimitException(string format, params object[] @params) : base(format, @params)
        {
        }
    }

    [Serializable()]
    public class SecurityException : LanletecException
    {
        public SecurityException(string format, params object[] @params) : base(format, @params)
        {
        }
    }

    [Serializable()]
    public class WarningException : LanletecException
    {
        public WarningException(string format, params object[] @params) : base(format, @params)
        {
        }
    }

    [Serializable()]
    public class ExitScriptException : WarningException
    {
        public ExitScriptException(string format, params object[] @params) : base(format, @params)
        {
        }
    }

    [Serializable()]
    public class ValidationException : LanletecException
    {
        public ValidationException(string format, params object[] @params) : base(format, @params)
        {
        }
    }
}
