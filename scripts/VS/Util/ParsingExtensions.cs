namespace VS.Util
{
    /// <summary>
    /// Reading values out of configuration lines and binary headers.
    /// </summary>
    public static class ParsingExtensions
    {
        /// <summary>
        /// Splits "key SEP value" at the first separator: both sides trimmed, and a decimal comma
        /// in the value made a point so that it parses as a float. Without separator the whole
        /// line is the key and the value is empty.
        /// </summary>
        public static void VSParseAroundSeparatorAndPrepareStringToFloat(this string line, string separator, out string key, out string value)
        {
            int at = line.IndexOf(separator, System.StringComparison.Ordinal);
            key = (at < 0 ? line : line.Substring(0, at)).Trim();
            value = at < 0 ? "" : line.Substring(at + separator.Length).Trim().Replace(',', '.');
        }

        /// <summary>The four bytes at offset as an unsigned number, most significant first.</summary>
        public static uint VSReadUIntBigEndian(this byte[] buffer, uint offset)
        {
            return (uint)buffer[offset] << 24 | (uint)buffer[offset + 1] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 3];
        }
    }
}
