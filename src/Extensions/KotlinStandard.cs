using System;

namespace POST.Extensions
{
    /// <summary>
    /// Kotlin-style scope functions.
    /// </summary>
    public static class KotlinStandard
    {
        /// <summary>
        /// Runs block on it and returns it, for configuring an object inside an expression.
        /// </summary>
        public static T Apply<T>(this T it, Action<T> block)
        {
            block(it);
            return it;
        }
    }
}
