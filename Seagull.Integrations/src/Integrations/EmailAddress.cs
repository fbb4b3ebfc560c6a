/*
 * Validates e-mail addresses with a regular expression plus MailAddress parsing, and converts
 * address lists between delimited strings and lists.
 */
using System;
using System.Net.Mail;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using OpenPop.Mime.Header;

namespace Seagull.Integrations.Integrations
{
    static class EmailAddress
    {
        internal static bool IsValid(string address)
        {
            bool result = Regex.IsMatch(address, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
            if (!result)
                return false;

            try
            {
                new MailAddress(address, "");
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits on ;, | or , with any surrounding whitespace. The line's own ends are not
        /// trimmed, so a leading space, or an empty entry after a trailing separator, fails
        /// validation and goes to invalidAddresses.
        /// </summary>
        internal static List<MailAddress> ExtractAddresses(string line, List<string> invalidAddresses = null)
        {
            string addrstr = @"\s*[;|,]\s*";
            var addrs = Regex.Split(line, addrstr);
            List<MailAddress> mails = new List<MailAddress>();
            foreach (var addr in addrs)
            {
                if (IsValid(addr))
                    mails.Add(new MailAddress(addr));
                else if (invalidAddresses != null)
                    invalidAddresses.Add(addr);
            }
            return mails;
        }

        internal static string GetInvalidAddresses(string line)
        {
            List<string> invalidAddresses = new List<string>();
            ExtractAddresses(line, invalidAddresses);
            if (invalidAddresses.Count > 0)
            {
               
                StringBuilder invaliddresses = new StringBuilder();
                foreach (string addr in invalidAddresses)
                {
                    if (invaliddresses.Length > 0)
                        invaliddresses.Append(", ");
                    invaliddresses.Append(addr);
                }
                return invaliddresses.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Joins the non-blank addresses with ";" and no spaces, dropping display names and blank
        /// entries.
        /// </summary>
        internal static string ConvertMailAddressListToString(List<RfcMailAddress> addressList)
        {
            //convert the to addresses to a string
            StringBuilder result = new StringBuilder();
            foreach (var address in addressList)
            {
                if (!string.IsNullOrWhiteSpace(address.Address))
                {
                    if (result.Length > 0)
                        result.Append(string.Format(";{0}", address.Address));
                    else
                        result.Append(address.Address);
                }
            }
            return result.ToString();
        }
    }
}
