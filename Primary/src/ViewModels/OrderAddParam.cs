/*
 * Carries one shipping order as a flat set of public fields: client and service identifiers,
 * weights and dimensions, a fee breakdown, receiver and sender details, reference numbers, and the
 * cargo and piece lists.
 */
using System.Collections.Generic;

namespace Primary.ViewModels
{
    /// <summary>
    /// The order posted to /order/add by the one-ticket-many-pieces entry page. Public fields,
    /// serialized as they are named; an unset value stays null.
    /// </summary>
    public class OrderAddParam
    {
        public int? clientId;
        public string expressModelCode;
        public int? cargoType;
        public decimal? scaleWeight;
        public decimal? weight;
        public decimal? length;
        public decimal? width;
        public decimal? height;
        /// <summary>
        /// The volumetric ratio, type and mode are plain values here, and this class applies none
        /// of them to the weights.
        /// </summary>
        public decimal? volumetricWeightRatio;
        public int? volumetricWeightType;
        public int? volumetricWeightMode;
        /// <summary>
        /// Nothing in this class derives totalAmount from the fee fields below, so the caller sets
        /// each of them.
        /// </summary>
        public decimal? totalAmount;
        public decimal? baseFee;
        public decimal? fuelFee;
        public decimal? customsFee;
        public decimal? pickFee;
        public decimal? shipFee;
        public decimal? packFee;
        public decimal? checkFee;
        public decimal? remoteFee;
        public decimal? otherFee;
        public decimal? insuranceFee;
        public decimal? discount;
        public string des;
        public string receiverName;
        public string receiverUnit;
        public string receiverAddr;
        public string receiverCity;
        public string receiverPostcode;
        public string receiverProvince;
        public string receiverCountry;
        public string receiverPhone;
        public string receiverSms;
        public string receiverEmail;
        public string receiverIdNumber;
        public string receiverTaxNumber;
        public string senderName;
        public string senderUnit;
        public string senderAddr;
        public string senderCity;
        public string senderPostcode;
        public string senderProvince;
        public string senderCountry;
        public string senderPhone;
        public string senderSms;
        public string senderEmail;
        public string waybillNum;
        public string referNum;
        public string transferNum;
        public string customsNum;
        /// <summary>
        /// pieces is set on its own, and this class does not tie it to the number of entries in
        /// orderPiecesList.
        /// </summary>
        public int? pieces;
        public string source;
        public string memo;
        public string managerName;
        public string trackingNetwork;
        public int? serviceTypeId;
        public string operMemo;
        /// <summary>
        /// Both lists stay null until the caller assigns them.
        /// </summary>
        public List<OrderCargoAddParam> cargoList;
        public List<OrderPieces> orderPiecesList;
    }
}
