/*
 * Supplies the fixed option lists that drop-down controls bind to. Each list holds IntEntry or
 * StringEntry pairs whose Value is the stored code and whose Name is the text returned by calling
 * Get on a key string. Every property getter builds a fresh list on each read, so callers may sort
 * or edit what they receive without affecting later reads, and Get runs again each time. The only
 * shared state is the Optional flag: when it is true, most getters put an extra Name-only entry at
 * index 0, which moves every listed option down by one. Optional must be set before a list is
 * read, and one list, QuestionType, comes from a database query rather than from code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Proxy;
using SYS.Models;

namespace SYS.Data
{
    /// <summary>
    /// Callers set Optional and then read any number of list properties. The instance keeps no
    /// other state, so one provider can serve several controls that want the same Optional setting,
    /// while controls that want different settings need the flag changed between reads.
    /// </summary>
    public class EnumProvider
    {
        /// <summary>
        /// 是否可为空
        /// 用于枚举controls的combox列表是否可为空,需要设置不同值
        /// </summary>
        public Boolean Optional { set; get; }

        #region 基础资料 > 基础数据 > 客户信息

        /// <summary>
        /// 客户状态
        /// </summary>
        public List<IntEntry> ClientStatus
        {
            // Only codes 0 and 2 are offered, so a record holding code 1 has no matching entry in
            // this list.
            get
            {
                // A List keeps insertion order, so the entries are returned in the order written
                // here rather than sorted by Value.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 0, Name = "Lang.Status.Client.0".Get()}
                   ,new IntEntry { Value = 2, Name = "Lang.Status.Client.2".Get()}
                }.ToList();
                // The blank choice is inserted at index 0 and sets only Name, leaving Value at
                // whatever default IntEntry gives it. With Optional true this list has three
                // entries: the blank one at index 0, code 0 at index 1 and code 2 at index 2.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                // Nothing here keeps a reference to the returned list, so the caller owns it and
                // can change it freely.
                return list;
            }
        }

        /// <summary>
        /// 客户来源
        /// </summary>
        public List<IntEntry> ClientSource
        {
            // Codes 1, 2 and 3; each key ends with the same digit as its code, so a code and its
            // key are added or removed together.
            get
            {
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.ClientSource.1".Get()}
                   ,new IntEntry { Value = 2, Name = "Lang.Enum.ClientSource.2".Get()}
                   ,new IntEntry { Value = 3, Name = "Lang.Enum.ClientSource.3".Get()}
                }.ToList();
                // With Optional true, code 1 moves from index 0 to index 1, and the list grows
                // from three entries to four.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 客户类型
        /// </summary>
        public List<StringEntry> ClientType
        {
            // The stored codes are the upper-case words INDIVIDUAL and COMPANY, and each key
            // repeats its code after the ClientType prefix.
            get
            {
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry { Value = "INDIVIDUAL", Name = "Lang.Enum.ClientType.INDIVIDUAL".Get()}
                   ,new StringEntry { Value = "COMPANY", Name = "Lang.Enum.ClientType.COMPANY".Get()}
                }.ToList();
                // For a StringEntry, the blank choice likewise sets only Name, so its Value stays
                // at StringEntry's default instead of taking one of the codes above.
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 结算方式
        /// </summary>
        public List<StringEntry> BillingMode
        {
            // Five string codes; HALF-MONTH keeps its hyphen both in the stored Value and in its
            // key, so code that compares these values must match the hyphen exactly.
            get
            {
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry { Value = "CASH", Name = "Lang.Enum.BillingMode.CASH".Get()}
                   ,new StringEntry { Value = "DAY", Name = "Lang.Enum.BillingMode.DAY".Get()}
                   ,new StringEntry { Value = "WEEKLY", Name = "Lang.Enum.BillingMode.WEEKLY".Get()}
                   ,new StringEntry { Value = "HALF-MONTH", Name = "Lang.Enum.BillingMode.HALF-MONTH".Get()}
                   ,new StringEntry { Value = "MONTHLY", Name = "Lang.Enum.BillingMode.MONTHLY".Get()}
                }.ToList();
                // With Optional true, CASH sits at index 1 and MONTHLY at index 5.
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 体积类型
        /// </summary>
        public List<IntEntry> VolumetricType
        {
            // Two codes, 0 and 1, each paired with a key that ends in the same digit.
            get
            {
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 0, Name = "Lang.Enum.VolumetricType.0".Get()}
                   ,new IntEntry { Value = 1, Name = "Lang.Enum.VolumetricType.1".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 体积解法
        /// </summary>
        public List<IntEntry> VolumetricMethod
        {
            get
            {
                // Ten entries with Values from 3000 to 12000 in steps of 1000. Each key ends with
                // a division sign followed by the same number, so the fifth entry has Value 7000
                // and a key ending in ÷7000.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 3000, Name = "Lang.Enum.VolumetricMethod.÷3000".Get()}
                   ,new IntEntry { Value = 4000, Name = "Lang.Enum.VolumetricMethod.÷4000".Get()}
                   ,new IntEntry { Value = 5000, Name = "Lang.Enum.VolumetricMethod.÷5000".Get()}
                   ,new IntEntry { Value = 6000, Name = "Lang.Enum.VolumetricMethod.÷6000".Get()}
                   ,new IntEntry { Value = 7000, Name = "Lang.Enum.VolumetricMethod.÷7000".Get()}
                   ,new IntEntry { Value = 8000, Name = "Lang.Enum.VolumetricMethod.÷8000".Get()}
                   ,new IntEntry { Value = 9000, Name = "Lang.Enum.VolumetricMethod.÷9000".Get()}
                   ,new IntEntry { Value = 10000, Name = "Lang.Enum.VolumetricMethod.÷10000".Get()}
                   ,new IntEntry { Value = 11000, Name = "Lang.Enum.VolumetricMethod.÷11000".Get()}
                   ,new IntEntry { Value = 12000, Name = "Lang.Enum.VolumetricMethod.÷12000".Get()}
                }.ToList();
                // With Optional true the list grows to eleven entries and 3000 moves from index 0
                // to index 1, so any code that picks a default by position has to take the flag
                // into account.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 客户用户状态
        /// </summary>
        public List<IntEntry> UserStatus
        {
            // Codes 1 and 2 only; 0 is not offered, so it can be told apart from the blank choice
            // only by its position.
            get
            {
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Status.User.1".Get()}
                   ,new IntEntry { Value = 2, Name = "Lang.Status.User.2".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 单证类型
        /// </summary>
        public List<IntEntry> PriceType
        {
            get
            {
                // Listed as 0, 1, 3, 2: the written order is kept, so 3 comes before 2 in the
                // returned list and in anything bound to it.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 0, Name = "Lang.Enum.PriceType.0".Get()}
                   ,new IntEntry { Value = 1, Name = "Lang.Enum.PriceType.1".Get()}
                   ,new IntEntry { Value = 3, Name = "Lang.Enum.PriceType.3".Get()}
                   ,new IntEntry { Value = 2, Name = "Lang.Enum.PriceType.2".Get()}
                }.ToList();
                // With Optional true the positions shift to blank, 0, 1, 3, 2 at indexes 0 through
                // 4.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        #endregion

        #region 物流管理 > 订单

        #region 订单查询 > 常量数据

        /// <summary>
        /// 菜单下拉选择
        /// </summary>
        public List<StringEntry> DateType
        {
            get
            {
                // Here the stored Values are Chinese text rather than codes, and they differ from
                // the keys used for Name. Whatever reads the selected Value receives that text
                // exactly as written here, so renaming a Value changes what callers compare
                // against.
                List<StringEntry> list = new StringEntry[]
                {
                  new StringEntry { Value = "业务日期", Name = "Lang.BusinessDate".Get(), }
                 ,new StringEntry { Value = "出库日期", Name = "Lang.EntryAndExitDate".Get()}
                 ,new StringEntry { Value = "签收日期", Name = "Lang.SignDate".Get()}
                }.ToList();
                // The blank choice here has no Value set, so a caller can tell "no date type
                // chosen" apart from any of the three text values.
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion
        #region 订单状态

        /// <summary>
        /// 订单状态
        /// </summary>
        public List<IntEntry> OrderStatus
        {
            get
            {
                // Fifteen codes, ascending from 10 to 70, each key repeating its code after
                // Lang.Status.Order. The gaps have no entry: 13 to 19, 23 to 29, 31 to 40, 46 to
                // 49, 51 to 59 and 61 to 69.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry() { Value = 10, Name = "Lang.Status.Order.10".Get() },
                    new IntEntry {Value = 11, Name = "Lang.Status.Order.11".Get()},
                    new IntEntry {Value = 12, Name = "Lang.Status.Order.12".Get()},
                    new IntEntry {Value = 20, Name = "Lang.Status.Order.20".Get()},
                    new IntEntry {Value = 21, Name = "Lang.Status.Order.21".Get()},
                    new IntEntry {Value = 22, Name = "Lang.Status.Order.22".Get()},
                    new IntEntry {Value = 30, Name = "Lang.Status.Order.30".Get()},
                    new IntEntry {Value = 41, Name = "Lang.Status.Order.41".Get()},
                    new IntEntry {Value = 42, Name = "Lang.Status.Order.42".Get()},
                    new IntEntry {Value = 43, Name = "Lang.Status.Order.43".Get()},
                    new IntEntry {Value = 44, Name = "Lang.Status.Order.44".Get()},
                    new IntEntry {Value = 45, Name = "Lang.Status.Order.45".Get()},
                    new IntEntry {Value = 50, Name = "Lang.Status.Order.50".Get()},
                    new IntEntry {Value = 60, Name = "Lang.Status.Order.60".Get()},
                    new IntEntry {Value = 70, Name = "Lang.Status.Order.70".Get()}
                }.ToList();
                // With Optional true there are sixteen entries and code 70 sits at index 15.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;

            }
        }
        #endregion
        #region 订单与收件状态
        /// <summary>
        /// 订单与收件状态
        /// </summary>
        public List<IntEntry> OrderCollectionStatus
        {
            get
            {
                // Two codes, 1 and 2, with keys under Lang.Status.OrderCollection.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 1, Name = "Lang.Status.OrderCollection.1".Get()},
                    new IntEntry {Value = 2, Name = "Lang.Status.OrderCollection.2".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        #region 是否有问题件
        /// <summary>
        /// 是否有问题件:1:有 0:无
        /// </summary>
        public List<IntEntry> IsQuestion
        {
            get
            {
                // Code 0 is listed before 1, so without Optional the first entry is 0.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 0, Name = "Lang.Status.IsQuestion.0".Get()},
                    new IntEntry {Value = 1, Name = "Lang.Status.IsQuestion.1".Get()}
                }.ToList();
                // With Optional true the blank entry comes before code 0, so index 1 holds 0 and
                // index 2 holds 1.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        #region 订单展示条件 > 支付方式 
        /// <summary>
        /// 支付方式
        /// </summary>
        public List<IntEntry> PaymentMethod
        {
            get
            {
                // Returns straight from the array without checking Optional. This list never gets
                // the blank first entry and always has exactly two items, codes 0 and 1, whatever
                // the flag is set to.
                return new IntEntry[]
                {
                    new IntEntry {Value = 0, Name = "Lang.Enum.PaymentMethod.0".Get()},
                    new IntEntry {Value = 1, Name = "Lang.Enum.PaymentMethod.1".Get()}
                }.ToList();
            }
        }
        #endregion

        /// <summary>
        /// 单据分摊类型
        /// </summary>
        public List<StringEntry> ApportionType
        {
            get
            {
                // Lower-case string codes order, pieces, weight and amount; each key repeats its
                // code in the same case, so matching against these values depends on case.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry {Value = "order", Name = "Lang.Enum.ApportionType.order".Get()},
                    new StringEntry {Value = "pieces", Name = "Lang.Enum.ApportionType.pieces".Get()},
                    new StringEntry {Value = "weight", Name = "Lang.Enum.ApportionType.weight".Get()},
                    new StringEntry {Value = "amount", Name = "Lang.Enum.ApportionType.amount".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 客户入库类型
        /// </summary>
        public List<IntEntry> InputType
        {
            get
            {
                // Codes 1, 2, 3, 5, 6 and 7, with no entry for 4. The keys sit under
                // Lang.Type.InputType, which is a different prefix from the Lang.Enum.InputType
                // keys used by InputDataType.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 1, Name = "Lang.Type.InputType.1".Get()},
                    new IntEntry {Value = 2, Name = "Lang.Type.InputType.2".Get()},
                    new IntEntry {Value = 3, Name = "Lang.Type.InputType.3".Get()},
                    new IntEntry {Value = 5, Name = "Lang.Type.InputType.5".Get()},
                    new IntEntry {Value = 6, Name = "Lang.Type.InputType.6".Get()},
                    new IntEntry {Value = 7, Name = "Lang.Type.InputType.7".Get()}
                }.ToList();
                // With Optional true, code 7 moves to index 6 and the list holds seven entries.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 物流商跟踪状态
        /// </summary>
        public List<IntEntry> TrackStatus
        {
            get
            {
                // Twenty-nine codes, ascending from 21 to 99, each key repeating its code after
                // Lang.Status.Track. The codes run in short runs, such as 21 to 23 and 40 to 44,
                // plus separate entries such as 29, 39, 49, 69 and 79.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 21, Name = "Lang.Status.Track.21".Get()},
                    new IntEntry {Value = 22, Name = "Lang.Status.Track.22".Get()},
                    new IntEntry {Value = 23, Name = "Lang.Status.Track.23".Get()},
                    new IntEntry {Value = 29, Name = "Lang.Status.Track.29".Get()},
                    new IntEntry {Value = 30, Name = "Lang.Status.Track.30".Get()},
                    new IntEntry {Value = 31, Name = "Lang.Status.Track.31".Get()},
                    new IntEntry {Value = 32, Name = "Lang.Status.Track.32".Get()},
                    new IntEntry {Value = 39, Name = "Lang.Status.Track.39".Get()},
                    new IntEntry {Value = 40, Name = "Lang.Status.Track.40".Get()},
                    new IntEntry {Value = 41, Name = "Lang.Status.Track.41".Get()},
                    new IntEntry {Value = 42, Name = "Lang.Status.Track.42".Get()},
                    new IntEntry {Value = 43, Name = "Lang.Status.Track.43".Get()},
                    new IntEntry {Value = 44, Name = "Lang.Status.Track.44".Get()},
                    new IntEntry {Value = 49, Name = "Lang.Status.Track.49".Get()},
                    new IntEntry {Value = 60, Name = "Lang.Status.Track.60".Get()},
                    new IntEntry {Value = 61, Name = "Lang.Status.Track.61".Get()},
                    new IntEntry {Value = 62, Name = "Lang.Status.Track.62".Get()},
                    new IntEntry {Value = 63, Name = "Lang.Status.Track.63".Get()},
                    new IntEntry {Value = 69, Name = "Lang.Status.Track.69".Get()},
                    new IntEntry {Value = 71, Name = "Lang.Status.Track.71".Get()},
                    new IntEntry {Value = 72, Name = "Lang.Status.Track.72".Get()},
                    new IntEntry {Value = 73, Name = "Lang.Status.Track.73".Get()},
                    new IntEntry {Value = 74, Name = "Lang.Status.Track.74".Get()},
                    new IntEntry {Value = 79, Name = "Lang.Status.Track.79".Get()},
                    new IntEntry {Value = 91, Name = "Lang.Status.Track.91".Get()},
                    new IntEntry {Value = 92, Name = "Lang.Status.Track.92".Get()},
                    new IntEntry {Value = 93, Name = "Lang.Status.Track.93".Get()},
                    new IntEntry {Value = 98, Name = "Lang.Status.Track.98".Get()},
                    new IntEntry {Value = 99, Name = "Lang.Status.Track.99".Get()}
                }.ToList();
                // With Optional true this list has thirty entries, and code 21 sits at index 1.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 标签类型
        /// </summary>
        public List<StringEntry> LabelType
        {
            get
            {
                // Four upper-case codes; MAIN_ORDER keeps its underscore in both the Value and the
                // key.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry {Value = "ORDER", Name = "Lang.Enum.Label.ORDER".Get()},
                    new StringEntry {Value = "PICKING", Name = "Lang.Enum.Label.PICKING".Get()},
                    new StringEntry {Value = "INVOICE", Name = "Lang.Enum.Label.INVOICE".Get()},
                    new StringEntry {Value = "MAIN_ORDER", Name = "Lang.Enum.Label.MAIN_ORDER".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;

            }
        }
        #endregion

        #region 物流管理 > 网站转单

        /// <summary>
        /// 发件信息-物品类型
        /// </summary>
        public List<IntEntry> GoodsType
        {
            get
            {
                // Codes 0, 1 and 2, whose Names come from plain keys such as Lang.File rather than
                // keys that repeat the code.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 0, Name = "Lang.File".Get()},
                    new IntEntry {Value = 1, Name = "Lang.Package".Get()},
                    new IntEntry {Value = 2, Name = "Lang.Backpack".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 转单信息-发件状态
        /// </summary>
        public List<IntEntry> SendStatus
        {
            get
            {
                // Codes 1 and 2, with keys under Lang.Status.SiteForwarding.SendStatus.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 1, Name = "Lang.Status.SiteForwarding.SendStatus.1".Get()},
                    new IntEntry {Value = 2, Name = "Lang.Status.SiteForwarding.SendStatus.2".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        /// <summary>
        /// 转单信息-收件状态
        /// </summary>
        public List<IntEntry> ReceiveStatus
        {
            get
            {
                // Same codes as SendStatus, but the Names come from keys under the ReceiveStatus
                // branch, so the two lists can show different text for the same number.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 1, Name = "Lang.Status.SiteForwarding.ReceiveStatus.1".Get()},
                    new IntEntry {Value = 2, Name = "Lang.Status.SiteForwarding.ReceiveStatus.2".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        /// <summary>
        /// 转单信息-成功失败
        /// </summary>
        public List<IntEntry> ReceiveResult
        {
            get
            {
                // Codes 1 and 2 again, this time with keys under the ReceiveResult branch.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 1, Name = "Lang.Status.SiteForwarding.ReceiveResult.1".Get()},
                    new IntEntry {Value = 2, Name = "Lang.Status.SiteForwarding.ReceiveResult.2".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        #region 基础资料 > 结算管理 > 入库类型
        /// <summary>
        /// 数据类型：控件的数据类型，Dictionary字典，Enum枚举
        /// </summary>
        public List<StringEntry> InputDataType
        {
            get
            {
                // Six string codes in alphabetical order: Date, Dictionary, Enum, In, Number and
                // Text. The space before .Get() on the Enum and Text lines is allowed by C# and
                // does not change the call.
                List<StringEntry> list = new StringEntry[]
                 {
                    new StringEntry() { Value = "Date", Name = "Lang.Enum.InputType.Date".Get() },
                    new StringEntry() { Value = "Dictionary", Name = "Lang.Enum.InputType.Dictionary".Get() },
                    new StringEntry() { Value = "Enum", Name = "Lang.Enum.InputType.Enum" .Get()},
                    new StringEntry() { Value = "In", Name = "Lang.Enum.InputType.In".Get() },
                    new StringEntry() { Value = "Number", Name = "Lang.Enum.InputType.Number".Get() },
                    new StringEntry() { Value = "Text", Name = "Lang.Enum.InputType.Text" .Get()}

                 }.ToList();
                // With Optional true the blank entry comes before Date, so Text ends up at index
                // 6.
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;

            }
        }
        #endregion
        #region 网点工作台 > 网点上缴 > 支付管理
        /// <summary>
        /// 网点上缴支付方式
        /// </summary>
        public List<StringEntry> PaymentType
        {
            get
            {
                // The Values are the digit strings "0" to "4", while the keys use words such as
                // Cash and Transfer. The link between each code and its text lives only in this
                // table, and a caller holding a number has to compare it as text.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry {Value = "0", Name = "Lang.Enum.PaymentType.Cash".Get()},
                    new StringEntry {Value = "1", Name = "Lang.Enum.PaymentType.Transfer".Get()},
                    new StringEntry {Value = "2", Name = "Lang.Enum.PaymentType.Network".Get()},
                    new StringEntry {Value = "3", Name = "Lang.Enum.PaymentType.WriteOff".Get()},
                    new StringEntry {Value = "4", Name = "Lang.Enum.PaymentType.Other".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        /// <summary>
        /// 网点上缴支付状态
        /// </summary>
        public List<StringEntry> PaymentStatus
        {
            get
            {
                // Two digit-string codes, "0" and "1", with keys that repeat the digit.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry {Value = "0", Name = "Lang.Status.PaymentStatus.0".Get()},
                    new StringEntry {Value = "1", Name = "Lang.Status.PaymentStatus.1".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion
        #region 网点工作台 > 物资管理 > 购买物资
        /// <summary>
        /// 物资记账单状态
        /// </summary>
        public List<StringEntry> BillStatus
        {
            get
            {
                // Listed as "0", "100", "1", "2". These are strings, so "100" is a separate code
                // from "1", and the written order puts it second.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry {Value = "0", Name = "Lang.Status.BillStatus.0".Get()},
                    new StringEntry {Value = "100", Name = "Lang.Status.BillStatus.100".Get()},
                    new StringEntry {Value = "1", Name = "Lang.Status.BillStatus.1".Get()},
                    new StringEntry {Value = "2", Name = "Lang.Status.BillStatus.2".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        /// <summary>
        /// 物资记账单状态 已收款/已付款
        /// </summary>
        public List<StringEntry> TostBillStatus
        {
            get
            {
                // Keeps only codes "1" and "2". Code "1" uses the same key as in BillStatus, while
                // "2" reads its Name from a key under Lang.Status.SBillStatus rather than the key
                // BillStatus uses for "2".
                List<StringEntry> list = new StringEntry[]
                {             
                    new StringEntry {Value = "1", Name = "Lang.Status.BillStatus.1".Get()},
                    new StringEntry {Value = "2", Name = "Lang.Status.SBillStatus.2".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        /// <summary>
        /// 匹配方式
        /// </summary>
        public List<StringEntry> MatchingMethod
        {
            get
            {
                // Codes "0", "1" and "2", whose Names come from plain keys that do not contain the
                // code.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry {Value = "0", Name = "Lang.WaybillNumber".Get()},
                    new StringEntry {Value = "1", Name = "Lang.TransportNumber".Get()},
                    new StringEntry {Value = "2", Name = "Lang.ReferenceNo".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        /// <summary>
        /// 物资账单类型
        /// </summary>
        public List<StringEntry> BillType
        {
            get
            {
                // Codes "1" and "2", whose Names come from the plain keys
                // Lang.MonthlyAndWeeklyBill and Lang.ExCreditsBill.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry {Value = "1", Name = "Lang.MonthlyAndWeeklyBill".Get()},
                    new StringEntry {Value = "2", Name = "Lang.ExCreditsBill".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion
        #region 网点工作台 > 物资管理 > 成本标签
        /// <summary>
        /// 成本标签类别
        /// </summary>
        public List<StringEntry> CostCategory
        {
            get
            {
                // Value is set to the key string itself rather than a short code, so the stored
                // Value stays the same whatever text Get returns. Like PaymentMethod, this getter
                // ignores Optional and always returns two items.
                return new StringEntry[]
                {
                    new StringEntry {Value = "Lang.Enum.CostCategory.0", Name = "Lang.Enum.CostCategory.0".Get()},
                    new StringEntry {Value = "Lang.Enum.CostCategory.1", Name = "Lang.Enum.CostCategory.1".Get()}
                }.ToList();
            }
        }
        /// <summary>
        /// 成本类型
        /// </summary>
        public List<StringEntry> CostLableType
        {
            get
            {
                // A single entry with code "1". Optional is not checked, so the list always holds
                // exactly one item.
                return new StringEntry[]
                {
                    new StringEntry {Value = "1", Name = "Lang.Enum.CostLableType.1".Get()}
                }.ToList();
            }
        }
        #endregion
        #region 跟踪状态
        /// <summary>
        /// 跟踪状态来源
        /// </summary>
        public List<StringEntry> TrackingSource
        {
            get
            {
                // The codes PROVIDER and SYSTEM, with keys under Lang.Status.TrackingItem.
                List<StringEntry> list = new StringEntry[]
                {
                  new StringEntry { Value = "PROVIDER", Name = "Lang.Status.TrackingItem.PROVIDER".Get(), }
                 ,new StringEntry { Value = "SYSTEM", Name = "Lang.Status.TrackingItem.SYSTEM".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion
        #region 基础数据 - 作业工具 - 订单来源
        /// <summary>
        /// 订单来源
        /// </summary>
        public List<StringEntry> Source
        {
            get
            {
                // SYSTEM appears here too, as in TrackingSource, but its Name comes from a key
                // under Lang.Enum.Source, so the shared code may be shown with different text in
                // each list.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry {Value = "SYSTEM", Name = "Lang.Enum.Source.SYSTEM".Get()},
                    new StringEntry {Value = "CLIENT", Name = "Lang.Enum.Source.CLIENT".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion
        #region 网点工作台 > 采购物资-退货管理 
        /// <summary>
        /// 退货管理-订单取消状态
        /// </summary>
        public List<IntEntry> OrderCancelStatus
        {
            get
            {
                // Codes 1 and 2, with keys under Lang.Enum.OrderCancelStatus.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.OrderCancelStatus.1".Get()},
                    new IntEntry { Value = 2, Name = "Lang.Enum.OrderCancelStatus.2".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        /// <summary>
        /// 取件状态
        /// </summary>
        public List<IntEntry> PickUpStatus
        {
            get
            {
                // Codes 0, 1 and 2, with keys under Lang.Status.Pickup; the extra spaces and the
                // trailing comma inside the first initializer are allowed by C#.
                List<IntEntry> list = new IntEntry[]
                {
                  new IntEntry() { Value = 0, Name = "Lang.Status.Pickup.0".Get(), }
                 ,new IntEntry { Value = 1, Name = "Lang.Status.Pickup.1".Get() }
                 , new IntEntry { Value = 2, Name = "Lang.Status.Pickup.2".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        #endregion

        #region 仓库操作日志
        /// <summary>
        /// 修改字段
        /// </summary>
        public List<IntEntry> OrderEditField
        {
            get
            {
                // Four consecutive codes, 1 to 4, each key repeating its code.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.OrderEditField.1".Get()},
                    new IntEntry { Value = 2, Name = "Lang.Enum.OrderEditField.2".Get()},
                    new IntEntry { Value = 3, Name = "Lang.Enum.OrderEditField.3".Get()},
                    new IntEntry { Value = 4, Name = "Lang.Enum.OrderEditField.4".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;

            }
        }
        /// <summary>
        /// 查询字段
        /// </summary>
        public List<IntEntry> OrderQueryField
        {
            get
            {
                // Nine consecutive codes, 1 to 9, each key repeating its code.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.OrderQueryField.1".Get()},
                    new IntEntry { Value = 2, Name = "Lang.Enum.OrderQueryField.2".Get()},
                    new IntEntry { Value = 3, Name = "Lang.Enum.OrderQueryField.3".Get()},
                    new IntEntry { Value = 4, Name = "Lang.Enum.OrderQueryField.4".Get()},
                    new IntEntry { Value = 5, Name = "Lang.Enum.OrderQueryField.5".Get()},
                    new IntEntry { Value = 6, Name = "Lang.Enum.OrderQueryField.6".Get()},
                    new IntEntry { Value = 7, Name = "Lang.Enum.OrderQueryField.7".Get()},
                    new IntEntry { Value = 8, Name = "Lang.Enum.OrderQueryField.8".Get()},
                    new IntEntry { Value = 9, Name = "Lang.Enum.OrderQueryField.9".Get()}
                }.ToList();
                // With Optional true this list has ten entries, so code 9 sits at index 9.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        #region 问题记录 登记类型
        /// <summary>
        /// 问题类型
        /// </summary>
        public List<IntEntry> QuestionType
        {
            get
            {
                // Runs a query through DataRequest.QueryList on every read, so each access costs a
                // database round trip and reflects the rows present at that moment. The query
                // returns one row for each distinct type in t_order_check, aliased Name, plus a
                // constant empty-string column aliased value. The type text becomes the displayed
                // Name directly, without going through Get, and an empty table gives an empty
                // list.
                var list = Core.Proxy.DataRequest.QueryList<IntEntry>("select distinct(o.type) Name,'' value from t_order_check o", null).ToList();

                // Insert needs a List, which is why the query result goes through ToList before
                // this step. With no rows and Optional true, the result is just the single blank
                // entry.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        /// <summary>
        /// 订单处理完结状态 0:未完结 1：已完结
        /// </summary>
        public List<IntEntry> OrderCheckStatus
        {
            get
            {
                // Codes 0 and 1, with keys under Lang.Status.OrderCheck.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 0, Name = "Lang.Status.OrderCheck.0".Get()},
                    new IntEntry {Value = 1, Name = "Lang.Status.OrderCheck.1".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion
        #region 单票退仓 状态
        /// <summary>
        /// 单票退仓状态 0:待审核 1:审核通过 2:审核不通过
        /// </summary>
        public List<IntEntry> OrderReturnStatus
        {
            get
            {
                // Four codes, 0 through 3, each with a key under Lang.Status.OrderReturn that
                // repeats the code.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry {Value = 0, Name = "Lang.Status.OrderReturn.0".Get()},
                    new IntEntry {Value = 1, Name = "Lang.Status.OrderReturn.1".Get()},
                    new IntEntry {Value = 2, Name = "Lang.Status.OrderReturn.2".Get()},
                    new IntEntry {Value = 3, Name = "Lang.Status.OrderReturn.3".Get()}
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        /// <summary>
        /// 付款方式
        /// </summary>
        public List<IntEntry> PayMethod
        {
            get
            {
                // Codes 1, 2, 3, 8 and 9, with nothing between 4 and 7; the written order is
                // ascending.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.PayMethod.1".Get() },
                    new IntEntry { Value = 2, Name = "Lang.Enum.PayMethod.2".Get() },
                    new IntEntry { Value = 3, Name = "Lang.Enum.PayMethod.3".Get() },
                    new IntEntry { Value = 8, Name = "Lang.Enum.PayMethod.8".Get() },
                    new IntEntry { Value = 9, Name = "Lang.Enum.PayMethod.9".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 退款状态
        /// </summary>
        public List<IntEntry> RefundState
        {
            get
            {
                // Codes 1 and 2, with keys under Lang.Enum.RefundState.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.RefundState.1".Get() },
                    new IntEntry { Value = 2, Name = "Lang.Enum.RefundState.2".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }


        #region 客户资料
        /// <summary>
        /// 性别
        /// </summary>
        public List<IntEntry> Gender
        {
            get
            {
                // Codes 0 and 1, with keys under Lang.Enum.Gender.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 0, Name = "Lang.Enum.Gender.0".Get() },
                    new IntEntry { Value = 1, Name = "Lang.Enum.Gender.1".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 发票类型
        /// </summary>
        public List<IntEntry> InvoiceType
        {
            get
            {
                // Codes 1, 2 and 3, with keys under Lang.Enum.InvoiceType.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.InvoiceType.1".Get() },
                    new IntEntry { Value = 2, Name = "Lang.Enum.InvoiceType.2".Get() },
                    new IntEntry { Value = 3, Name = "Lang.Enum.InvoiceType.3".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        #region 组织机构
        /// <summary>
        /// 组织类型
        /// </summary>
        public List<IntEntry> OrganizationType
        {
            get
            {
                // Codes 1, 2 and 3, with keys under Lang.Enum.OrganizationType.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.OrganizationType.1".Get() },
                    new IntEntry { Value = 2, Name = "Lang.Enum.OrganizationType.2".Get() },
                    new IntEntry { Value = 3, Name = "Lang.Enum.OrganizationType.3".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        #region 用户管理 结算类型
        /// <summary>
        /// 结算类型
        /// </summary>
        public List<IntEntry> CooperationState
        {
            get
            {
                // Code 1 is listed before 0, so without Optional the entry for 1 sits at index 0
                // and the entry for 0 at index 1.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.CooperationState.1".Get() },
                    new IntEntry { Value = 0, Name = "Lang.Enum.CooperationState.0".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 自动扣款
        /// </summary>
        public List<IntEntry> Chargeback
        {
            get
            {
                // Reads its Names from keys under Lang.Enum.AutoPay rather than a Chargeback
                // prefix, and also lists 1 before 0.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 1, Name = "Lang.Enum.AutoPay.1".Get() },
                    new IntEntry { Value = 0, Name = "Lang.Enum.AutoPay.0".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        #region 单票退仓状态
        /// <summary>
        /// 单票退仓状态
        /// </summary>
        public List<IntEntry> Status
        {
            get
            {
                // Codes 0 and 1, using the shared keys under Lang.Status.Default.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 0, Name = "Lang.Status.Default.0".Get() },
                    new IntEntry { Value = 1, Name = "Lang.Status.Default.1".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        /// <summary>
        /// 支付状态
        /// </summary>
        public List<IntEntry> PayStatus
        {
            get
            {
                // Same codes and keys as Status, so the two getters return equal contents, but
                // each read still builds its own separate list.
                List<IntEntry> list = new IntEntry[]
                {
                    new IntEntry { Value = 0, Name = "Lang.Status.Default.0".Get() },
                    new IntEntry { Value = 1, Name = "Lang.Status.Default.1".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new IntEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 业务记录
        /// </summary>
        public List<StringEntry> BusinessRecord
        {
            get
            {
                // The codes Record and NoRecord, each key repeating its code after
                // Lang.Enum.BusinessRecord.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry { Value = "Record", Name = "Lang.Enum.BusinessRecord.Record".Get() },
                    new StringEntry { Value = "NoRecord", Name = "Lang.Enum.BusinessRecord.NoRecord".Get() }
                }.ToList();
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        #region 异常处理方式
        /// <summary>
        /// 异常处理方式
        /// </summary>
        public List<StringEntry> OperationType
        {
            get
            {
                // Each stored code is spelled differently from its key: BACK pairs with a key
                // ending in return, REORDER with ChangeOrder, DISTORY with Destruction and
                // TEMPORARY with TemporaryStorage. A code and its key therefore have to be changed
                // together here.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry { Value = "BACK", Name = "Lang.Enum.OperationType.return".Get() },
                    new StringEntry { Value = "REORDER", Name = "Lang.Enum.OperationType.ChangeOrder".Get() },
                    new StringEntry { Value = "DISTORY", Name = "Lang.Enum.OperationType.Destruction".Get() },
                    new StringEntry { Value = "TEMPORARY", Name = "Lang.Enum.OperationType.TemporaryStorage".Get() }
                }.ToList();

                // With Optional true the blank entry comes before BACK, and the list has five
                // entries.
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }

        /// <summary>
        /// 活动类型
        /// </summary>
        public List<StringEntry> ActivityType
        {
            get
            {
                // Starts with the same four codes as OperationType but reads its Names from keys
                // under Lang.Enum.ActivityType that repeat each code. There are fourteen codes in
                // all, so Optional makes fifteen entries.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry { Value = "BACK", Name = "Lang.Enum.ActivityType.BACK".Get() },
                    new StringEntry { Value = "REORDER", Name = "Lang.Enum.ActivityType.REORDER".Get() },
                    new StringEntry { Value = "DISTORY", Name = "Lang.Enum.ActivityType.DISTORY".Get() },
                    new StringEntry { Value = "TEMPORARY", Name = "Lang.Enum.ActivityType.TEMPORARY".Get() },
                    new StringEntry { Value = "IN", Name = "Lang.Enum.ActivityType.IN".Get() },
                    new StringEntry { Value = "NOYTEXISTS", Name = "Lang.Enum.ActivityType.NOYTEXISTS".Get() },
                    new StringEntry { Value = "OWERSIZED", Name = "Lang.Enum.ActivityType.OWERSIZED".Get() },
                    new StringEntry { Value = "MODEISTOP", Name = "Lang.Enum.ActivityType.MODEISTOP".Get() },
                    new StringEntry { Value = "ABNORMAL", Name = "Lang.Enum.ActivityType.ABNORMAL".Get() },
                    new StringEntry { Value = "SENDOUT", Name = "Lang.Enum.ActivityType.SENDOUT".Get() },
                    new StringEntry { Value = "SENDIN", Name = "Lang.Enum.ActivityType.SENDIN".Get() },
                    new StringEntry { Value = "OUT", Name = "Lang.Enum.ActivityType.OUT".Get() },
                    new StringEntry { Value = "INTERCEPT", Name = "Lang.Enum.ActivityType.INTERCEPT".Get() },
                    new StringEntry { Value = "ARREARS", Name = "Lang.Enum.ActivityType.ARREARS".Get() }
                }.ToList();

                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                return list;
            }
        }
        #endregion

        #region 赔偿列表 > 理赔类型
        //<Value>部分采用硬编码，勿修改</Value>
        public List<StringEntry> CompesationType
        {
            get
            {
                // Ten entries whose Values are Chinese text: three begin with 退款- and seven begin
                // with 赔款-. The text after the dash is part of the stored code, and the Names come
                // from English-worded keys, for example 赔款-1103 pairs with the key ending in 1103.
                List<StringEntry> list = new StringEntry[]
                {
                    new StringEntry { Value = "退款-其他", Name = "Lang.Enum.Compesation.Other".Get()},
                    new StringEntry { Value = "退款-主营", Name = "Lang.Enum.Compesation.Main".Get()},
                    new StringEntry { Value = "退款-非主营", Name = "Lang.Enum.Compesation.NonMain".Get()},
                    new StringEntry { Value = "赔款-丢件", Name = "Lang.Enum.Indemnity.Lost".Get()},
                    new StringEntry { Value = "赔款-破损", Name = "Lang.Enum.Indemnity.Damaged".Get()},
                    new StringEntry { Value = "赔款-延误", Name = "Lang.Enum.Indemnity.Delay".Get()},
                    new StringEntry { Value = "赔款-退运", Name = "Lang.Enum.Indemnity.ReturnShipping".Get()},
                    new StringEntry { Value = "赔款-其他", Name = "Lang.Enum.Indemnity.Other".Get()},
                    new StringEntry { Value = "赔款-仓库操作失误", Name = "Lang.Enum.Indemnity.WarehouseOperationError".Get()},
                    new StringEntry { Value = "赔款-1103", Name = "Lang.Enum.Indemnity.1103".Get()}
                }.ToList();
                // With Optional true the blank entry is placed ahead of the first refund code, so
                // 退款-其他 moves to index 1.
                if (Optional)
                    list.Insert(0, new StringEntry { Name = "Lang.None".Get() });
                // Returns the newly built list; with Optional false it has exactly ten items.
                return list;
            }
        }
        #endregion
    }
}
