/*
 * Holds one email address with its display name, and derives first and last names from the display
 * name when it is set. ToString returns the bare address.
 */
using System;

namespace TorneLin
{
    public class CMEmailAddress
    {
        private string displayName;

        public CMEmailAddress()
        {
            this.EmailAddress = string.Empty;
            this.DisplayName = string.Empty;
        }

        /// <summary>
        /// The first name is the text before the first space. The last name is the rest, cut before
        /// a "(" if one occurs after its first character. For example, "A B (C)" gives "A" and "B
        /// ", keeping the trailing space. With no space, or a leading space, the whole text is the
        /// first name and the last name is empty. Null leaves both names unchanged.
        /// </summary>
        public string DisplayName 
        {
            get
            {
                return this.displayName;
            }
            set
            {
                this.displayName = value;

                if (this.displayName != null)
                {
                    int p = this.displayName.IndexOf(" ");

                    this.FirstName = p > 0 ? this.displayName.Substring(0, p) : this.displayName;

                    this.LastName = p > 0 ? this.displayName.Substring(p + 1) : "";
                    p = this.LastName.IndexOf("(");
                    this.LastName = p > 0 ? this.LastName.Substring(0, p) : this.LastName;
                }
            }
        }

        public string EmailAddress { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Type { get; set; }

        public override string ToString()
        {
            return this.EmailAddress;
        }
    }
}
