/*
 * XAML markup extension that turns a TypeEnum choice into a data source by building a
 * DynamicDataProvider with the same Cache and Optional flags and reading the provider property
 * whose name matches the enum member. A missing Type, a member with no matching property, or any
 * exception yields null instead of an error.
 */
using System;
using System.Windows.Markup;

namespace SYS.Data
{
    /// <summary>
    /// 动态加载数据
    /// </summary>
    public class DynamicDataExtension : MarkupExtension
    {
        public bool Cache { get; set; }
        public bool Optional { get; set; }
        public TypeEnum? Type { get; set; }

        public DynamicDataExtension() { }
        public DynamicDataExtension(TypeEnum type)
        {
            this.Type = type;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                if (this.Type.HasValue)
                {
                    var provider = new DynamicDataProvider
                    {
                        Cache = this.Cache,
                        Optional = this.Optional
                    };
                    // Lookup is by name, so renaming an enum member or a provider property breaks
                    // the link without a compile error; e.g. Role finds DynamicDataProvider.Role,
                    // while ServiceProvider finds no property and gives null.
                    var pi = provider.GetType().GetProperty(this.Type.ToString());
                    return pi != null ? pi.GetValue(provider) : null;
                }
                return null;
            }
            catch (Exception)
            {
                // Exceptions thrown inside a provider getter, such as a failed query, also end
                // here.
                return null;
            }
        }


        public enum TypeEnum
        {
            CostModel, //费用模板
            ExpressModel, //快递模板
            Role, //角色
            Organization, //组织
            Site, //网点
            ServiceProvider, //服务供应商
            ServiceType, //服务类别
            ReplenishmentType, //补货类别
            SortingRule, //分拣规则
            Price, //批发价
            TrackingNetwork, //物流轨迹网络
            Currency, //币种
            Schedule, //日程
            ConnectedServiceProvider, 
            ConnectedTrackNetwrok,
            User,//用户
            Client,
            Action,  //物流动作
            Destination,//目的地
            OrderTracks,//物流轨迹
            OrderTracksList,//有序物流轨迹
            BankAccount,//银行账户
            CostLableType,//账单类型
            ExpressModelGroup,//快递模板分类
        }
    }
}
