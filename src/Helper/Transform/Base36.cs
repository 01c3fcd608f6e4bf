namespace JALRATO.Helper.Transform
{
    public static class Base36
    {
        const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Digits 0-9 then A-Z, most significant first; a negative number gets a leading "-".
        /// Example: 35 gives "Z" and 36 gives "10".
        /// </summary>
        public static string NumberToBase36(long pNumber)
        {
            if (pNumber < 0) return "-" + NumberToBase36(-pNumber);
            string result = string.Empty;
            do
            {
                result = Digits[(int)(pNumber % 36)] + result;
                pNumber /= 36;
            } while (pNumber > 0);
            return result;
        }
    }
}
