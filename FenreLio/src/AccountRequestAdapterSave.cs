/*
 * Defines the SQLite row for table AccountRequestAdapter, keyed by account adapter id, with
 * contact, accounting and main gas meter fields. An extra list of account numbers is stored as one
 * byte blob. SetAnotherAccountNumbers packs a uint array into AnotherAccountNumbersBytes, and
 * GetAnotherAccountNumbers unpacks it, so callers round-trip the list through these two methods.
 */
namespace FenreLio
{
    [SQLite.Table("AccountRequestAdapter")]
    class AccountRequestAdapterSave
    {
        [SQLite.PrimaryKey]
        public string IdAccountAdapter { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string AccountingType { get; set; }

        public int TenantCount { get; set; }

        public float HeatedSquare { get; set; }

        public int MainGasMeterId { get; set; }

        public string MainGasMeterName { get; set; }

        /// <summary>
        /// Null clears the blob; an empty array stores a zero-length blob, which reads back as an
        /// empty array rather than null.
        /// </summary>
        public void SetAnotherAccountNumbers(uint[] numbers)
        {
            if (numbers == null)
            {
                AnotherAccountNumbersBytes = null;
                return;
            }

            const int intSize = 4;
            var bytes = new byte[numbers.Length * intSize];
            for (int i = 0; i < numbers.Length; ++i)
            {
                // Packs each value little-endian, lowest byte first: 0x01020304 becomes bytes 04
                // 03 02 01 at offsets i*4 through i*4+3.
                bytes[i * intSize + 0] = (byte)((numbers[i] >> 00) & 0xFF);
                bytes[i * intSize + 1] = (byte)((numbers[i] >> 08) & 0xFF);
                bytes[i * intSize + 2] = (byte)((numbers[i] >> 16) & 0xFF);
                bytes[i * intSize + 3] = (byte)((numbers[i] >> 24) & 0xFF);
            }
            AnotherAccountNumbersBytes = bytes;
        }

        public uint[] GetAnotherAccountNumbers()
        {
            uint[] numbers = null;

            var bytes = AnotherAccountNumbersBytes;
            if (bytes != null)
            {
                const int intSize = 4;
                // Integer division drops any 1 to 3 trailing bytes that do not form a whole value,
                // e.g. a 10-byte blob yields 2 numbers.
                var count = bytes.Length / intSize;
                numbers = new uint[count];
                for (int i = 0; i < count; ++i)
                {
                    // Reassembles each value in the same little-endian order
                    // SetAnotherAccountNumbers wrote, so the round trip restores the original
                    // array.
                    numbers[i] = (uint)bytes[i * intSize + 0] +
                                ((uint)bytes[i * intSize + 1] << 8) +
                                ((uint)bytes[i * intSize + 2] << 16) +
                                ((uint)bytes[i * intSize + 3] << 24);
                }
            }

            return numbers;
        }

        public byte[] AnotherAccountNumbersBytes { get; set; }
    }
}
