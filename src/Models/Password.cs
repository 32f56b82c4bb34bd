/*
 * Validates passwords against a fixed format and converts them to and from a string of shifted
 * characters. encrypt shifts every character by one randomly derived digit and wraps the result
 * between two marker characters. decrypt reads those markers back to find the shift, so it
 * reverses strings in the form encrypt produces.
 */
using System;
using System.Text.RegularExpressions;

namespace POST.Models
{
    public class Password
    {
        public static bool IsValid(string strPassword)
        {
            // Accepts exactly eight ASCII letters or digits with at least one uppercase letter;
            // the lookaheads also exclude strings made only of digits or only of lowercase
            // letters.
            String patern = "(?!^[0-9]*$)(?!^[a-z]*$)(?=.*[A-Z])^([a-zA-Z0-9]{8})$";
            if (Regex.IsMatch(strPassword, patern))
            {
                return true;
            }
            return false;
        }

        public static string encrypt(string rawPassword)
        {
            Random random = new Random();
            String strMillisecond, secondPair, thridPair;
            String encryptedPassword = "";
            // Millisecond is 0 to 999 and only its last two digits are kept, e.g. 347 becomes
            // "47"; a single digit such as 5 stays "5", with "0" used as the first digit.
            strMillisecond = DateTime.Now.Millisecond.ToString();
            if (strMillisecond.Length > 2) { strMillisecond = strMillisecond.Substring(strMillisecond.Length - 2); }
            if (strMillisecond.Length == 1)
            {
                secondPair = "0";
                thridPair = strMillisecond;
            }
            else
            {
                secondPair = strMillisecond.Substring(0, 1);
                thridPair = strMillisecond.Substring(1, 1);
            }

            // Char.Parse yields the digit character, so the arithmetic uses its code: '4' is 52,
            // plus a random 0 to 8 (say 2) is 54, and 54 % 10 gives "4".
            secondPair = ((Char.Parse(secondPair) + random.Next(9)) % 10).ToString();
            thridPair = ((Char.Parse(thridPair) + random.Next(9)) % 10).ToString();

            // The first digit is the shift unless it is zero, in which case the second is used;
            // e.g. shift '4' adds 52 + 40 = 92, so 'a' (97) becomes code 189.
            if (secondPair != "0")
            {
                for (int i = 0; i < rawPassword.Length; i++)
                {
                    encryptedPassword += ((char)(rawPassword[i] + Char.Parse(secondPair) + 40)).ToString();
                }
            }
            else
            {
                for (int i = 0; i < rawPassword.Length; i++)
                {
                    encryptedPassword += ((char)(rawPassword[i] + Char.Parse(thridPair) + 40)).ToString();
                }
            }

            // Both digits are kept as marker characters offset by 40, e.g. '4' becomes code 92, so
            // decrypt can recover them from the ends of the string.
            secondPair = ((char)(Char.Parse(secondPair) + 40)).ToString();
            thridPair = ((char)(Char.Parse(thridPair) + 40)).ToString();

            return secondPair + encryptedPassword + thridPair;
        }

        public static string decrypt(string password)
        {
            int firstPair, lastPair;
            String decryptedPassword = "";
            // Subtracting 40 restores each marker's digit code; 48 is the code of '0', matching
            // the rule encrypt uses to fall back to the second digit.
            firstPair = password[0] - 40;
            lastPair = password[password.Length - 1] - 40;

            if (firstPair != 48)
            {
                for (int i = 1; i < password.Length - 1; i++)
                {
                    // Characters between the two markers are shifted back by the same digit code
                    // plus 40 that encrypt added.
                    decryptedPassword += ((char)(password[i] - firstPair - 40)).ToString();
                }
            }
            else
            {
                for (int i = 1; i < password.Length - 1; i++)
                {
                    decryptedPassword += ((char)(password[i] - lastPair - 40)).ToString();
                }
            }
            return decryptedPassword;
        }
    }
}
