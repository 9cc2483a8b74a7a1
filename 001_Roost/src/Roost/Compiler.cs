using System;

namespace Roost
{
    public static class Compiler
    {
        /// <summary>
        /// Passing a value here counts as a use of it, which silences unused-variable warnings.
        /// </summary>
        public static void Unused(System.Object x)
        {
            // Needed to get rid of build warnings!
        }
    }
}
