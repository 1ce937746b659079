namespace Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// Gives each declared member of a [Flags] enum whose bits are all set in the value; a member equal to 0 comes out too.
        /// </summary>
        public static IEnumerable<T> ExpandFlagEnum<T>(this T value) where T : struct, Enum =>
            Enum.GetValues<T>().Where(m => value.HasFlag(m));
    }
}
