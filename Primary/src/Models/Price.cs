/*
 * Plain settable properties of one price row: fees, discount, status, memo and create and modify
 * audit fields.
 */
using System;

namespace Primary.Models
{
    /// <summary>
    /// A price list (or supplier cost) of DynamicDataProvider.Price and SupplierCost.
    /// </summary>
    public class Price : Selectable
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The fee and discount figures are nullable, so a row may leave any of them unset.
        /// </summary>
        public decimal? CustomsFee { get; set; }

        public decimal? FuelFee { get; set; }

        public decimal? Discount { get; set; }

        public string CreateUser { get; set; }

        public DateTime CreateDate { get; set; }

        public string ModifyUser { get; set; }

        public DateTime ModifyDate { get; set; }

        public short Status { get; set; }

        public string Memo { get; set; }
    }
}
