/*
 * Checks that a string consists of exactly six ASCII digits, using a regular expression match.
 */
using System;
using System.Text.RegularExpressions;

namespace POST.Models
{
    public class PIN
    {
        public static bool IsValid(string strPIN)
        {
            String patern = "^[0-9]{6}$";
            if (Regex.IsMatch(strPIN, patern))
            {
                return true;
            }
            return false;
        }
    }
}
