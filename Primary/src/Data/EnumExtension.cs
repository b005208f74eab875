/*
 * Supplies lists to WPF markup: ProvideValue builds an EnumProvider, copies the Optional flag onto
 * it, and uses reflection to read the provider property whose name equals the chosen TypeEnum
 * member's text. The result is whatever that property holds, or null when Type is unset or no
 * property matches.
 */
using System;
using System.Windows.Markup;

namespace Primary.Data
{
    /// <summary>
    /// 枚举扩展
    /// </summary>
    public class EnumExtension : MarkupExtension
    {
        /// <summary>
        /// 枚举类型
        /// </summary>
        public TypeEnum? Type { get; set; }

        /// <summary>
        /// 是否可选
        /// </summary>
        public bool Optional { get; set; } = false;

        /// <summary>
        /// Used when markup sets Type through property syntax rather than as a constructor
        /// argument.
        /// </summary>
        public EnumExtension()
        {
        }

        /// <summary>
        /// Lets markup pass the kind as a positional argument, which fills Type.
        /// </summary>
        public EnumExtension(TypeEnum type)
        {
            this.Type = type;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // With no Type set there is nothing to look up, so null is returned.
            if (this.Type != null)
            {
                // A fresh provider per call keeps this Optional setting from affecting other
                // lookups.
                EnumProvider t = new EnumProvider();
                t.Optional = Optional;
                // ToString gives the member name, so Gender looks up a property named "Gender";
                // names must match exactly, and a mismatch returns null.
                var prop = t.GetType().GetProperty(this.Type.ToString());
                return prop != null ? prop.GetValue(t) : null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each member is matched to an EnumProvider property by name, so renaming one silently
        /// breaks its lookup.
        /// </summary>
        public enum TypeEnum
        {
            CooperationState,   //合作方状态
            ApportionType,//分摊方式
            CompesationType,//赔偿方式
            OrganizationType,   //机构类型
            Status,  //启用状态  停用状态
            Gender,//性别
            InvoiceType,//发票类型
            ClientStatus,//客户状态
            ClientSource,//客户类型
            ClientType,//客户等级
            BillingMode,//计费方式
            VolumetricType,//抛货类型
            VolumetricMethod,//体积重量计算方式
            UserStatus,//用户状态
            PriceType,
            DateType,
            OrderStatus,
            TotalOrderStatus,
            PaymentMethod,
            InputType,
            TrackStatus,
            LabelType,
            CostLableType,
            GoodsType,
            InputDataType,
            PaymentType,
            PaymentStatus,
            BillStatus,
            CostCategory,
            MatchingMethod,
            BillType,
            TrackingSource,
            OrderCollectionStatus,
            ReceiveResult,
            ReceiveStatus,
            SendStatus,
            OrderEditField,
            OrderQueryField,
            BusinessRecord,
            Source,
            OrderCancelStatus,
            PickUpStatus,
            PayMethod,
            RefundState,
            OrderReturnStatus,
            QuestionType,
            OrderCheckStatus,
            IsQuestion,
            Chargeback
        }
    }
}
