/*
 * Plain settable properties of one organisation row: its identity and contact details, Type and
 * Status codes, a memo, and who created and last modified it.
 */
using System;

namespace Primary.Models
{
    /// <summary>
    /// An organisation (site when Type is 3) of DynamicDataProvider.Organization.
    /// </summary>
    public class Organization : Selectable
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Alias { get; set; }

        public short Type { get; set; }

        public string Address { get; set; }

        public string Contact { get; set; }

        public string Phone { get; set; }

        public string CreateUser { get; set; }

        /// <summary>
        /// Both dates are non-nullable, so an unset one reads as DateTime.MinValue.
        /// </summary>
        public DateTime CreateDate { get; set; }

        public string ModifyUser { get; set; }

        public DateTime ModifyDate { get; set; }

        public short Status { get; set; }

        public string Memo { get; set; }
    }
}
