using System;

namespace Talvavan.PCATCli
{
    /// <summary>
    /// This class is used to handle the T type of methods.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// This method is used to get the sub array from input array.
        /// </summary>
        public static T[] SubArray<T>(this T[] inputArray, int startIndex, int length)
        {
            // Returns an empty array when the input is empty or the range runs past the end. For
            // example, length 5 with start 3 and length 3 returns empty because 6 exceeds 5. A
            // negative start or length is not checked here.
            if (inputArray.Length == 0)
                return new T[0];

            if (inputArray.Length < (startIndex+length))
                return new T[0];

            T[] tempArray = new T[length];
            Array.Copy(inputArray, startIndex, tempArray, 0, length);
            return tempArray;
        }
    }
}
