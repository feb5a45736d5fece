/*
 * Checks a typed serial number against one series' definitions and, on success, returns the
 * matching product and suffix entries. The regex fixes the format. Its first group picks the
 * product by ProductID, its second picks the suffix, and its four-digit last group must lie
 * between 1001 and 9999.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace RennoNia
{
    public static class SerialNumber
    {
        /// <summary>
        /// シリアルナンバーが製品定義にあっているか
        /// </summary>
        public static bool Verify(string serial, XmlSeries series,
                 out XmlProduct product, out XmlSuffix suffix)
        {
            var productRe = new Regex(
                   @"^([0-9A-Za-z]{3})[0-9][1-9xyzXYZ][A-Za-z]([A-Za-z])([1-9]\d{3})$");

            Match productReMatch = productRe.Match(serial);

            if (productReMatch.Success)
            {
                string productID = productReMatch.Groups[1].Value.ToUpper();
                string suffixCode = productReMatch.Groups[2].Value.ToUpper();
                string lastFourDigits = productReMatch.Groups[3].Value;

                // The pattern already limits this group to 1000 through 9999; this check rejects
                // the lowest value as well.
                if (lastFourDigits == "1000")
                {
                    product = null;
                    suffix = null;
                    return false;
                }

                var products =
                    from p in series.ProductList
                    where p.ProductID.Equals(productID)
                    select p;
                if (products.Count() > 0)
                {
                    product = products.First();

                    // Takes the last suffix, in list order, whose code is not above the serial's
                    // letter. Example: serial "abc5xQd1234" gives ID "ABC" and letter "D"; with
                    // suffixes A, C and F, the matches are A and C, and C is returned.
                    var suffixes =
                        from s in product.SuffixList
                        where
                         s.SuffixCode.ToUpper().CompareTo(suffixCode.ToUpper()) <= 0
                        select s;

                    if (suffixes.Count() > 0)
                    {
                        suffix = suffixes.Last();
                        return true;
                    }
                }
            }

            product = null;
            suffix = null;
            return false;
        }
    }
}
