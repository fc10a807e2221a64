/*
 * A manufacturer entry with a numeric code, a name and a country; the constructor converts the
 * code from text.
 */
using System;

namespace LibDccDomain
{
    public class NmraManufacturer
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }

        public NmraManufacturer(string name, string code, string country)
        {
            // Convert.ToInt32 returns 0 for null and throws FormatException for non-numeric text.
            this.Code = System.Convert.ToInt32(code);
            this.Name = name;
            this.Country = country;
        }
    }
}
