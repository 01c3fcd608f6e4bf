using System;

namespace JALRATO.Helper
{
    public static class Str
    {
        /// <summary>
        /// Null or empty text gives the default.
        /// </summary>
        public static string Nz(this string pText, string pDefault)
        {
            return string.IsNullOrEmpty(pText) ? pDefault : pText;
        }

        /// <summary>
        /// Null, DBNull and a value whose text is empty give the default.
        /// </summary>
        public static string DNz(this object pValue, string pDefault)
        {
            if (pValue == null || pValue == DBNull.Value) return pDefault;
            return pValue.ToString().Nz(pDefault);
        }

        /// <summary>
        /// Cuts the text to the width, or pads it on the right with the fill character.
        /// </summary>
        public static string FitLeft(string pText, int pWidth, char pFill)
        {
            return pText.Length > pWidth ? pText.Substring(0, pWidth) : pText.PadRight(pWidth, pFill);
        }
    }
}
