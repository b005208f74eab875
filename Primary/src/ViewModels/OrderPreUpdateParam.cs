using Primary.Models;
using System;
using System.Collections.Generic;

namespace Primary.ViewModels
{
    /// <summary>
    /// 修改预录入订单参数
    /// </summary>
    public class OrderPreUpdateParam
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public int? id;

        /// <summary>
        /// 快件类型
        /// </summary>
        public string expressModelCode;

        /// <summary>
        /// 完好状态
        /// </summary>
        public int? cargoType;

        /// <summary>
        /// 供应商ID
        /// </summary>
        public int? serviceProviderId;

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? weight;

        /// <summary>
        /// 长度
        /// </summary>
        public decimal? length;

        /// <summary>
        /// 宽度
        /// </summary>
        public decimal? width;

        /// <summary>
        /// 高度
        /// </summary>
        public decimal? height;

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? volume;

        /// <summary>
        /// 费用
        /// </summary>
        public decimal? totalAmount;

        /// <summary>
        /// 杂费
        /// </summary>
        public decimal? otherFee;

        /// <summary>
        /// 保价费
        /// </summary>
        public decimal? insuranceFee;

        /// <summary>
        /// 优惠
        /// </summary>
        public decimal? discount;

        /// <summary>
        /// 备注
        /// </summary>
        public string des;

        /// <summary>
        /// 收件人姓名
        /// </summary>
        public string receiverName;

        /// <summary>
        /// 收件单位
        /// </summary>
        public string receiverUnit;

        /// <summary>
        /// 收件人地址
        /// </summary>
        public string receiverAddr;

        /// <summary>
        /// 收件人城市
        /// </summary>
        public string receiverCity;

        /// <summary>
        /// 收件人邮编
        /// </summary>
        public string receiverPostcode;

        /// <summary>
        /// 收件人省份
        /// </summary>
        public string receiverProvince;

        /// <summary>
        /// 收件人国家
        /// </summary>
        public string receiverCountry;

        /// <summary>
        /// 收件人电话
        /// </summary>
        public string receiverPhone;

        /// <summary>
        /// 收件人短信
        /// </summary>
        public string receiverSms;

        /// <summary>
        /// 收件人邮箱
        /// </summary>
        public string receiverEmail;

        /// <summary>
        /// 收件人身份证
        /// </summary>
        public string receiverIdNumber;

        /// <summary>
        /// 收件人税号
        /// </summary>
        public string receiverTaxNumber;

        /// <summary>
        /// 运单号
        /// </summary>
        public string waybillNum;

        /// <summary>
        /// 参考号
        /// </summary>
        public string referNum;

        /// <summary>
        /// 转单号
        /// </summary>
        public string transferNum;

        /// <summary>
        /// 海关号
        /// </summary>
        public string customsNum;

        /// <summary>
        /// 数量
        /// </summary>
        public int? pieces;

        /// <summary>
        /// 出仓日期
        /// </summary>
        public DateTime? outDate;

        /// <summary>
        /// 签收日期
        /// </summary>
        public DateTime? signDate;

        /// <summary>
        /// 来源
        /// </summary>
        public string source;

        /// <summary>
        /// 操作员备注
        /// </summary>
        public string operMemo;

        /// <summary>
        /// 状态
        /// </summary>
        public int? status;

        /// <summary>
        /// 管理备注
        /// </summary>
        public string memo;

        /// <summary>
        /// 管理员操作名
        /// </summary>
        public string managerName;

        ///<summary>
        ///跟踪网
        ///</summary>
        public string trackingNetwork;

        /// <summary>
        /// 快件类型
        /// </summary>
        public int? serviceTypeId;

        #region 发件人信息
        /// <summary>
        /// 发货单位(发件人)
        /// </summary>
        public string senderName;

        /// <summary>
        /// 发货单位
        /// </summary>
        public string senderUnit;

        /// <summary>
        /// 发货地址
        /// </summary>
        public string senderAddr;

        /// <summary>
        /// 发货城市
        /// </summary>
        public string senderCity;

        /// <summary>
        /// 发货邮编
        /// </summary>
        public string senderPostcode;

        /// <summary>
        /// 发货省份
        /// </summary>
        public string senderProvince;

        /// <summary>
        /// 发货国家
        /// </summary>
        public string senderCountry;

        /// <summary>
        /// 发货方电话
        /// </summary>
        public string senderPhone;

        /// <summary>
        /// 发货方手机
        /// </summary>
        public string senderSms;

        /// <summary>
        /// 发货方邮箱
        /// </summary>
        public string senderEmail;
        #endregion

        /// <summary>
        /// 包裹列表
        /// </summary>
        public List<OrderCargoAddParam> cargoList;
    }
}
