/*
 * Holds one batch-update request as a flat set of public nullable fields with no methods or
 * checks, so any validation or mapping is done by the code that reads it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Primary.ViewModels
{
    /// <summary>
    /// Every value-type field is declared nullable, so an unset number stays null and is
    /// distinguishable from zero, just as unset strings stay null.
    /// </summary>
    public class UpdateBatch
    {
        /// <summary>
        /// 11-新单
        /// </summary>
        public Int32? status;
        public Int32? serviceTypeId;
        public String trackingNetwork;

        public String operMemo;
        public String waybillNum;
        public String transferNum;
        public String referNum;
        public String customsNum;
        public String receiverName;
        public String receiverUnit;
        public String receiverPhone;
        public String receiverSms;
        public String receiverEmail;
        public String receiverIdNumber;
        /// <summary>
        /// Unlike the string identifiers around it, this is a 32-bit integer, so it only holds
        /// values within the Int32 range.
        /// </summary>
        public Int32? receiverTaxNumber;
        public String receiverCountry;
        public String receiverProvince;
        public String receiverCity;
        public String receiverPostcode;
        public String receiverAddress;
        public String cargoName;
        public String cargoAlias;
        public String cargoHsCode;
        public String cargoSku;
        /// <summary>
        /// Money and weight fields use decimal, which keeps base-10 amounts exact instead of
        /// rounding them as float or double would.
        /// </summary>
        public Decimal? insuranceFee;
        public Decimal? cargoDeclareValue;
        public Decimal? cargoWeight;
        public Int32? cargoQuantity;
        public String cargoUrl;
        public String cargoUnit;
        public String cargoAttribute;
        public String cargoMemo;
        /// <summary>
        /// 自定义标签1
        /// </summary>
        public String memo1;
        /// <summary>
        /// 自定义标签2
        /// </summary>
        public String memo2;
        /// <summary>
        /// 自定义标签3
        /// </summary>
        public String memo3;
        /// <summary>
        /// 自定义标签4
        /// </summary>
        public String memo4;
        /// <summary>
        /// 自定义标签5
        /// </summary>
        public String memo5;
        /// <summary>
        /// 2-添加代采信息
        /// </summary>
        public Int32? updateType;
        /// <summary>
        /// Like cargoWeight this is a nullable decimal, and the class neither compares the two nor
        /// derives one from the other.
        /// </summary>
        public Decimal? scaleWeight;
    }
}
