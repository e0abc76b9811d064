/*
 * Scrambles short text reversibly for fixed-width fields. Encrypt turns each character into a
 * three-digit code offset by its position and pads the text out to maxLength codes. It then
 * rotates digits within each triple and swaps adjacent digit pairs. Decrypt undoes those steps in
 * reverse through four phases. Both public methods run the calling-assembly check first, and both
 * return an empty string for empty input or a length that does not fit maxLength.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Drarotro.Platform.Security
{
    /// <summary>
    /// Contains methods to process encrypted content
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// Encrypts an input 
        /// </summary>
        /// <param name="content">input to encrypt</param>
        /// <param name="maxLength">expected input max length</param>
        /// <returns></returns>
        public static string Encrypt(string content, int maxLength)
        {
            int code;
            char aux;
            string temp, swap;
            int x;

            string result = string.Empty;
			// Runs before the input checks, so a rejected caller throws even for empty content.
			Drarotro.Platform.Security.Functions.CheckCallingAssemblySecurity(Assembly.GetCallingAssembly());

            if (String.IsNullOrEmpty(content) || content.Length > maxLength)
                return string.Empty;

            for (int i = 1; i <= content.Length; i++)
            {
                x = i - 1;
                // Adds the 1-based position to the character code, and prepending reverses the
                // order: for "AB", 'A' gives 65+1 = "066" and 'B' gives 66+2 = "068", so result is
                // "068066".
                code = content.Substring(x, 1)[0] + i;
                result = code.ToString("000", CultureInfo.InvariantCulture) + result;
            }

            // Pads with codes 524+length up to 523+maxLength, all above 523, which is how
            // DecryptPhase3 tells padding from data; "AB" with maxLength 3 prepends "526".
            for (int i = content.Length; i < maxLength; i++)
            {
                x = i + 1;
                swap = (x + 523).ToString("000", CultureInfo.InvariantCulture);
                result = swap + result;
            }

            // Rotates each triple from "abc" to "cab", so "526068066" becomes "652806606".
            for (int i = 1; i <= result.Length / 3; i++)
            {
                x = (i - 1) * 3;
                swap = result.Substring(x, 3);
                temp = swap.Substring(2, 1) + swap.Substring(0, 1) + swap.Substring(1, 1);
                result = result.Remove(x, 3);
                result = result.Insert(x, temp);
            }

            // Swaps each adjacent digit pair, leaving the last digit of an odd length in place:
            // "652806606" becomes "568260066".
            for (int i = 1; i <= result.Length / 2; i++)
            {
                x = (i - 1) * 2;
                aux = result.Substring(x + 1, 1)[0];
                string s = result.Substring(x, 1);
                result = result.Remove(x + 1, 1);
                result = result.Insert(x, s);
                result = result.Remove(x, 1);
                result = result.Insert(x, aux.ToString());
            }
            return result;
        }


        /// <summary>
        /// Decrypts an input
        /// </summary>
        /// <param name="content">input to decrypt</param>
        /// <param name="maxLength">maximum expected length for the decrypted content</param>
        /// <returns></returns>
        public static string Decrypt(string content, int maxLength)
        {
			Drarotro.Platform.Security.Functions.CheckCallingAssemblySecurity(Assembly.GetCallingAssembly());

            // Requires exactly three digits per maxLength slot, the width Encrypt yields when
            // every code stays below 1000.
            if (String.IsNullOrEmpty(content) || maxLength * 3 != content.Length)
                return String.Empty;

            // Order matters, because the pair swap and triple rotation must be undone in the
            // reverse of the order Encrypt applied them.
            content = DecryptPhase1(content);
            content = DecryptPhase2(content);
            content = DecryptPhase3(content);

            return DecryptPhase4(content);
        }




        /// <summary>
        /// Content decryption phase 1
        /// </summary>
        /// <param name="content">prisecle's content</param>
        /// <returns>decrypted content</returns>
        static String DecryptPhase1(string content)
        {
            int x;
            string swap;
            // Moving the second character of each pair before the first undoes Encrypt's swap:
            // "568260066" becomes "652806606".
            for (int i = 1; i <= content.Length / 2; i++)
            {
                x = (i - 1) * 2;
                swap = content.Substring(x + 1, 1);
                content = content.Remove(x + 1, 1);
                content = content.Insert(x, swap);
            }
            return content;
        }




        /// <summary>
        /// Content decryption phase 2
        /// </summary>
        /// <param name="content">prisecle's content</param>
        /// <returns>decrypted content</returns>
        static String DecryptPhase2(string content)
        {
            int x;
            string swap;
            string temp;
            for (int i = 1; i <= content.Length / 3; i++)
            {
                x = (i - 1) * 3;
                swap = content.Substring(x, 3);
                content = content.Remove(x, 3);
                // Rotates "abc" to "bca", which inverts Encrypt's "cab" rotation; "652806606"
                // becomes "526068066".
                temp = swap.Substring(1, 1) + swap.Substring(2, 1) + swap.Substring(0, 1);
                content = content.Insert(x, temp);
            }
            return content;
        }




        /// <summary>
        /// Content decryption phase 3
        /// </summary>
        /// <param name="content">prisecle's content</param>
        /// <returns>decrypted content</returns>
        static String DecryptPhase3(string content)
        {
            int x;
            string swap;
            string result = string.Empty;

            for (int i = 1; i <= content.Length / 3; i++)
            {
                x = (i - 1) * 3;
                swap = content.Substring(x, 3);
                // Drops codes above 523, which is the padding, and prepends the rest to restore
                // the original order: "526068066" yields "066068".
                if (int.Parse(swap, CultureInfo.CurrentCulture) <= 523)
                {
                    result = swap + result;
                }
            }
            return result;
        }




        /// <summary>
        /// Content decryption phase 4
        /// </summary>
        /// <param name="content">prisecle's content</param>
        /// <returns>decrypted content</returns>
        static String DecryptPhase4(string content)
        {
            int x;
            string swap;
            string result = string.Empty;

            for (int i = 1; i <= content.Length / 3; i++)
            {
                x = (i - 1) * 3;
                swap = content.Substring(x, 3);
                // Subtracts the 1-based position that Encrypt added: "066068" gives 66-1 = 'A' and
                // 68-2 = 'B'.
                result = result + Convert.ToChar(int.Parse(swap, CultureInfo.CurrentCulture) - i);
            }
            return result;
        }


    }
}
