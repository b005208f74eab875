/*
 * Carries an order update as public fields with no logic: ids, weights and dimensions, a set of
 * fees, receiver and sender details, reference numbers, dates, status and memos, plus cargo items
 * and pieces. Every numeric, date and status field is nullable, so a value that was not given
 * stays null and can be told apart from zero. Cargo items reuse OrderCargoAddParam, while pieces
 * use OrderPieces from the models namespace.
 */
using System.Collections.Generic;
using Primary.Models;

namespace Primary.ViewModels
{
    public class OrderUpdateParam
    {
        /// <summary>
        /// The id is nullable like the other value-type fields, so null means the id was not
        /// supplied.
        /// </summary>
        public int? id;
        public int? clientId;
        public string expressModelCode;
        public int? cargoType;
        public int? serviceProviderId;
        /// <summary>
        /// The weight figures and the ratio below are stored side by side, and nothing in this
        /// class derives one from another.
        /// </summary>
        public decimal? weight;
        public decimal? scaleWeight;
        public decimal? volumetricWeight;
        public decimal? volumetricWeightRatio;
        public decimal? volumetricWeightType;
        public int? volumetricWeightMode;
        public string volumetricWeightDescription;
        /// <summary>
        /// Length, width, height and volume are kept independently, and volume is not computed from
        /// the three dimensions here.
        /// </summary>
        public decimal? length;
        public decimal? width;
        public decimal? height;
        public decimal? volume;
        /// <summary>
        /// The total amount is not summed from the fees that follow, so any link between them
        /// depends on the code that fills the object.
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
        public decimal? tariffFee;
        public decimal? nonStandardFee;
        /// <summary>
        /// The discount is nullable like the fees, so a null discount stays distinct from a zero
        /// one.
        /// </summary>
        public decimal? discount;
        public string des;
        //收件人姓名
        public string receiverName;
        //收件公司
        public string receiverUnit;
        //收件地址
        public string receiverAddr;
        //收件人城市
        public string receiverCity;
        //收件人邮编
        public string receiverPostcode;
        //收件人省份
        public string receiverProvince;
        //收件人国家
        public string receiverCountry;
        //收件人电话
        public string receiverPhone;
        //收件人短信
        public string receiverSms;
        //收件人邮箱
        public string receiverEmail;
        //收件人身份证
        public string receiverIdNumber;
        //收件人税号
        public string receiverTaxNumber;
        //运单号
        public string waybillNum;
        //参考单号
        public string referNum;
        //转单号
        public string transferNum;
        //海关清关编码
        public string customsNum;
        //包裹件数
        public int? pieces;
        //出库日期
        public System.DateTime? outDate;
        //签收日期
        public System.DateTime? signDate;
        //订单来源
        public string source;
        //操作备注
        public string operMemo;
        //订单状态        
        public int? status;
        //备注
        public string memo;
        //自定义备注 1
        public string memo1;
        //自定义备注 2
        public string memo2;
        //自定义备注 3
        public string memo3;
        //自定义备注 4
        public string memo4;
        //自定义备注 5
        public string memo5;
        //客户经理名称
        public string managerName;
        //当地快递公司
        public string trackingNetwork;
        //发件人姓名
        public string senderName;
        //服务类型
        public int? serviceTypeId;
        //发件公司
        public string senderUnit;
        //发件地址
        public string senderAddr;
        //发件人城市
        public string senderCity;
        //发件人邮编
        public string senderPostcode;
        //发件人省份
        public string senderProvince;
        //发件人国家
        public string senderCountry;
        //发件人电话
        public string senderPhone;
        //发件人短信
        public string senderSms;
        //发件人邮箱
        public string senderEmail;
        //代理仓库
        public string checkinSite;
        //物品列表
        public List<OrderCargoAddParam> cargoList;
        //包裹列表
        public List<OrderPieces> orderPiecesList;
    }

}
