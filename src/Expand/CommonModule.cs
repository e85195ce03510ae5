namespace Expand
{
    public static class CommonModule
    {
        /// <summary>
        /// Version of T's assembly as major*10000 + minor*100 + build, e.g. 19.1.8 gives 190108.
        /// </summary>
        public static long GetVersionNumber<T>()
        {
            var v = typeof(T).Assembly.GetName().Version;
            return v.Major * 10000L + v.Minor * 100L + v.Build;
        }
    }
}
