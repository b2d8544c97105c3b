namespace Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// A hash of the string that is the same in every run and on every machine (FNV-1a over
        /// the UTF-16 chars), unlike string.GetHashCode. A null string hashes to 0.
        /// </summary>
        public static int GetStableHashCode(this string value)
        {
            if (value == null)
            {
                return 0;
            }

            unchecked
            {
                const uint offsetBasis = 2166136261;
                const uint prime = 16777619;

                var hash = offsetBasis;
                foreach (var c in value)
                {
                    hash ^= (byte) c;
                    hash *= prime;
                    hash ^= (byte) (c >> 8);
                    hash *= prime;
                }
                return (int) hash;
            }
        }
    }
}
