/*
 * Holds a hex text and a value text as one pair and joins them with a single space. A plain string
 * converts implicitly by splitting at its first space.
 */
using System;

namespace FenneRa
{
    public class HexStringPair
    {
        private string hex;
        private string value;
        public HexStringPair(string hex, string value)
        {
            this.hex = hex;
            this.value = value;
        }
        public static implicit operator HexStringPair(string str)
        {
            // The limit of 2 keeps later spaces in the value, so "0A low byte" gives hex "0A" and
            // value "low byte".
            string[] newValues = str.Split(new[] { ' ' }, 2);
            return new HexStringPair(newValues[0], newValues[1]);
        }
        public override string ToString()
        {
            return String.Format("{0} {1}", this.hex, this.value);
        }
        public string Hex
        {
            get { return hex; }
            set { hex = value; }
        }
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
