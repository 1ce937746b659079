namespace Helpers
{
    public static class Should
    {
        /// <summary>
        /// Throws an <see cref="ArgumentException"/> when the condition is false.
        /// </summary>
        public static void True(in bool condition)
        {
            if (!condition)
                throw new ArgumentException("The condition is not met.");
        }
    }
}
