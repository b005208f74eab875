/*
 * Builds the choice lists the client binds to, one public property per list, each pairing a stored
 * code with a label fetched through Language.Get at the moment the property is read. Nearly every
 * getter follows one recipe: a literal array of IntEntry or StringEntry is turned into a List with
 * ToList, then a label-only entry is inserted at index 0 when Optional is true, and the list is
 * returned. QuestionType is the exception on the data side, filling its list from distinct values
 * in t_order_check through DataRequest.QueryList. PageNumber is the exception on the label side,
 * using each number's own text as its label. PaymentMethod, CostCategory, CostLableType and
 * PageNumber skip the Optional step. The only state shared between getters is Optional; no list is
 * cached, so two reads return two separate lists built from the current language and flag.
 */
using Core.Proxy;
using Primary.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Primary.Data
{
    /// <summary>
    /// Supplies the fixed choice lists shown in the client, each entry pairing a stored value with
    /// a translated label. Every getter builds a new list on each read, so callers may change the
    /// returned list without affecting later reads.
    /// </summary>
    public partial class EnumProvider
    {
        /// <summary>
        /// Two int codes whose resource keys end in the code itself, so the label for code 0 comes
        /// from "Lang.Enum.CooperationState.0". With Optional set, the list has three items and
        /// code 0 sits at index 2.
        /// </summary>
        public List<IntEntry> CooperationState
        {
            // Each read makes two Language.Get calls, or three with Optional. The labels therefore
            // follow whatever language is active at the time of the read, while a list kept from
            // an earlier read keeps the labels it was built with.
            get
            {
                // Value 1 is listed before 0, so the display order differs from the numeric order.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.CooperationState.1")},
                new IntEntry(){Value=0,Name=Language.Get("Lang.Enum.CooperationState.0")},
}).ToList();
                // The "none" entry goes in front of the fixed entries so it is the first choice
                // shown; it carries only a label.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                // Without Optional, index 0 holds code 1, so any caller that picks the first item
                // as a default gets 1, not 0.
                return entry;
            }
        }

        /// <summary>
        /// Same shape and order as CooperationState: code 1 first, then code 0, each label looked
        /// up by key.
        /// </summary>
        public List<IntEntry> Chargeback
        {
            get
            {
                // Labels are taken from the AutoPay resource keys even though the property is
                // named Chargeback.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.AutoPay.1")},
                new IntEntry(){Value=0,Name=Language.Get("Lang.Enum.AutoPay.0")},
}).ToList();
                // With Optional set, the list grows from two items to three, and code 1 moves from
                // index 0 to index 1.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// When true, most lists get an extra "none" entry at index 0 whose Value is never set.
        /// PaymentMethod, CostCategory and CostLableType ignore this flag. Because it is read
        /// inside each getter, changing it affects only lists read after the change.
        /// </summary>
        public bool Optional { get; set; } = false;

        /// <summary>
        /// 运费分摊
        /// </summary>
        public List<StringEntry> ApportionType
        {
            // Codes are lowercase words, and each label key is the prefix plus the same word. For
            // example, "weight" reads its label from "Lang.Enum.ApportionType.weight". Stored
            // values must match these exact lowercase strings.
            get
            {
                var entry = (new StringEntry[]{
                    new StringEntry(){Value="order",Name=Language.Get("Lang.Enum.ApportionType.order")},
                    new StringEntry(){Value="pieces",Name=Language.Get("Lang.Enum.ApportionType.pieces")},
                    new StringEntry(){Value="weight",Name=Language.Get("Lang.Enum.ApportionType.weight")},
                    new StringEntry(){Value="amount",Name=Language.Get("Lang.Enum.ApportionType.amount")
            },
                }).ToList();
                // With Optional the four codes move to indices 1 to 4. "amount", last in the
                // array, then sits at index 4.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// Ten string entries. The first three share one text before the hyphen and use Compesation
        /// resource keys. The remaining seven share a different text before the hyphen and use
        /// Indemnity keys, so the part before the hyphen separates the two groups.
        /// </summary>
        public List<StringEntry> CompesationType
        {
            get
            {
                // The stored values are fixed Chinese text, not codes. Only the Name is
                // translated, so these strings must stay as they are to match what is already
                // saved.
                var entry = (new StringEntry[]{
                new StringEntry(){Value="退款-其他",Name=Language.Get("Lang.Enum.Compesation.Other")},
                new StringEntry(){Value="退款-主营",Name=Language.Get("Lang.Enum.Compesation.Main")},
                new StringEntry(){Value="退款-非主营",Name=Language.Get("Lang.Enum.Compesation.NonMain")},
                new StringEntry(){Value="赔款-丢件",Name=Language.Get("Lang.Enum.Indemnity.Lost")},
                new StringEntry(){Value="赔款-破损",Name=Language.Get("Lang.Enum.Indemnity.Damaged")},
                new StringEntry(){Value="赔款-延误",Name=Language.Get("Lang.Enum.Indemnity.Delay")},
                new StringEntry(){Value="赔款-退运",Name=Language.Get("Lang.Enum.Indemnity.ReturnShipping")},
                new StringEntry(){Value="赔款-其他",Name=Language.Get("Lang.Enum.Indemnity.Other")},
                new StringEntry(){Value="赔款-仓库操作失误",Name=Language.Get("Lang.Enum.Indemnity.WarehouseOperationError")},
                new StringEntry(){Value="赔款-1103",Name=Language.Get("Lang.Enum.Indemnity.1103")},
}).ToList();
                // The label-only entry goes in front of all ten fixed codes, giving eleven items
                // when Optional is set.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// Codes run 1 to 3 with no 0 entry. A stored 0 therefore matches none of the fixed entries
        /// here.
        /// </summary>
        public List<IntEntry> OrganizationType
        {
            get
            {
                // Each key ends with its code, so adding a code 4 would also need a
                // "Lang.Enum.OrganizationType.4" resource for its label.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.OrganizationType.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.OrganizationType.2")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Enum.OrganizationType.3")},
}).ToList();
                // With Optional, code 1 moves to index 1, code 2 to index 2 and code 3 to index 3,
                // so index and code agree.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }
        /// <summary>
        /// 审核状态
        /// </summary>
        public List<IntEntry> Status
        {
            // Labels come from the shared "Lang.Status.Default" keys rather than keys named after
            // this list.
            get
            {
                // The codes are in numeric order 0 then 1. Without Optional, each item's index
                // equals its code.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Status.Default.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.Default.1")},
}).ToList();
                // With Optional the two codes shift to indices 1 and 2.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 出账记录
        /// </summary>
        public List<StringEntry> BusinessRecord
        {
            // Two string codes, "Record" and "NoRecord", compared as exact text including case.
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value= "Record",Name=Language.Get("Lang.Enum.BusinessRecord.Record")},
                new StringEntry(){Value= "NoRecord",Name=Language.Get("Lang.Enum.BusinessRecord.NoRecord")},

}).ToList();
                // With Optional, "Record" moves from index 0 to index 1.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 支付状态
        /// </summary>
        public List<IntEntry> PayStatus
        {
            // Selections here yield int codes 0 or 1. PaymentStatus further down carries the same
            // two codes as the strings "0" and "1", so the two lists' values cannot be compared
            // directly.
            get
            {
                // Uses the same labels as Status, so both lists show identical text for 0 and 1.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Status.Default.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.Default.1")},
}).ToList();
                // The label-only entry is inserted after the two fixed codes are built, so it ends
                // up first.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// Unlike every other list, the entries come from stored data rather than from fixed codes
        /// in this class. The SQL text is a constant with no values spliced into it.
        /// </summary>
        public List<IntEntry> QuestionType
        {
            get
            {
                // The list comes from whatever distinct type values exist in the order-check
                // records at the time of the read, so its contents and order depend on the data,
                // not on this class, and it can be empty.
                var sql = $"select distinct(o.type) Name,'' value from t_order_check o";

                // This runs a database query on every read of the property; a binding that
                // re-reads it repeats the query each time.
                var source = DataRequest.QueryList<IntEntry>(sql, null);

                // ToList copies the query result into a List the getter can insert into. A result
                // with no rows gives an empty list, or a one-item list when Optional is set.
                var list = source.ToList();
                // The "none" entry is added after the query, so it stays first even when the query
                // returns no rows.
                if (Optional)
                    list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                // Because each read re-runs the query, two reads can differ if t_order_check
                // changes in between.
                return list;
            }
        }

        /// <summary>
        /// Codes 0 and 1 labelled from "Lang.Status.OrderCheck" keys. These are separate from the
        /// Status list even though the codes are the same.
        /// </summary>
        public List<IntEntry> OrderCheckStatus
        {
            get
            {
                // Without Optional, index equals code: item 0 is code 0, item 1 is code 1.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Status.OrderCheck.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.OrderCheck.1")},
}).ToList();
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// A two-value 0/1 list with its own "Lang.Status.IsQuestion" labels.
        /// </summary>
        public List<IntEntry> IsQuestion
        {
            get
            {
                // The array is rebuilt on every read; nothing is cached between reads.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Status.IsQuestion.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.IsQuestion.1")},
}).ToList();
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// Four contiguous codes 0 to 3. Without Optional, the item at index k has code k. With
        /// Optional it sits at index k + 1, so code 2 ends up at index 3.
        /// </summary>
        public List<IntEntry> OrderReturnStatus
        {
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Status.OrderReturn.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.OrderReturn.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Status.OrderReturn.2")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Status.OrderReturn.3")},
}).ToList();
                // With Optional set the list holds five items.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 性别
        /// </summary>
        public List<IntEntry> Gender
        {
            // Codes 0 and 1, each labelled from the key ending in that code.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Enum.Gender.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.Gender.1")},
}).ToList();
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }
        /// <summary>
        ///  发票类型
        /// </summary>
        public List<IntEntry> InvoiceType
        {
            // Codes 1 to 3 with no 0 entry. The item at index k without Optional has code k + 1,
            // for example index 2 holds code 3.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.InvoiceType.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.InvoiceType.2")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Enum.InvoiceType.3")},
}).ToList();
                // With Optional, index and code agree: code 3 sits at index 3.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 客户状态
        /// </summary>
        public List<IntEntry> ClientStatus
        {
            // Codes are labelled from "Lang.Status.Client" keys ending in the code, so
            // "Lang.Status.Client.2" supplies the second label.
            get
            {
                // Only 0 and 2 are offered; 1 is not part of this list.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Status.Client.0")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Status.Client.2")},
}).ToList();
                // With Optional set, the order is the label-only entry, then code 0, then code 2.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 客户来源
        /// </summary>
        public List<IntEntry> ClientSource
        {
            // Codes 1 to 3 in ascending order, each labelled from the key ending in its code.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.ClientSource.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.ClientSource.2")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Enum.ClientSource.3")},
}).ToList();
                // With Optional the list has four items, and code 1 moves to index 1.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 客户类型
        /// </summary>
        public List<StringEntry> ClientType
        {
            // Two uppercase string codes, stored and compared exactly as "INDIVIDUAL" and
            // "COMPANY".
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value="INDIVIDUAL",Name=Language.Get("Lang.Enum.ClientType.INDIVIDUAL")},
                new StringEntry(){Value="COMPANY",Name=Language.Get("Lang.Enum.ClientType.COMPANY")},
}).ToList();
                // With Optional, "INDIVIDUAL" moves from index 0 to index 1.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 账单方式
        /// </summary>
        public List<StringEntry> BillingMode
        {
            // Five uppercase codes listed as CASH, DAY, WEEKLY, HALF-MONTH, MONTHLY. "HALF-MONTH"
            // is the only one with a hyphen, and the hyphen is also part of its resource key.
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value="CASH",Name=Language.Get("Lang.Enum.BillingMode.CASH")},
                new StringEntry(){Value="DAY",Name=Language.Get("Lang.Enum.BillingMode.DAY")},
                new StringEntry(){Value="WEEKLY",Name=Language.Get("Lang.Enum.BillingMode.WEEKLY")},
                new StringEntry(){Value="HALF-MONTH",Name=Language.Get("Lang.Enum.BillingMode.HALF-MONTH")},
                new StringEntry(){Value="MONTHLY",Name=Language.Get("Lang.Enum.BillingMode.MONTHLY")},
}).ToList();
                // With Optional, "MONTHLY" ends up at index 5 instead of 4.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 体积重类型
        /// </summary>
        public List<IntEntry> VolumetricType
        {
            // Codes 0 and 1. This list holds a kind flag, while the divisor itself comes from
            // VolumetricMethod.
            get
            {
                // Each key ends in the code, so "Lang.Enum.VolumetricType.1" labels code 1.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Enum.VolumetricType.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.VolumetricType.1")},
}).ToList();
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 体积重方式
        /// </summary>
        public List<IntEntry> VolumetricMethod
        {
            get
            {
                // Each Value is the divisor its label names, for example 5000 for the "÷5000"
                // entry. A box of 50 × 40 × 30 gives 60000 / 5000 = 12.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=3000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷3000")},
                new IntEntry(){Value=4000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷4000")},
                new IntEntry(){Value=5000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷5000")},
                new IntEntry(){Value=6000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷6000")},
                new IntEntry(){Value=7000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷7000")},
                new IntEntry(){Value=8000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷8000")},
                new IntEntry(){Value=9000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷9000")},
                new IntEntry(){Value=10000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷10000")},
                new IntEntry(){Value=11000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷11000")},
                new IntEntry(){Value=12000,Name=Language.Get("Lang.Enum.VolumetricMethod.÷12000")},
}).ToList();
                // Ten divisors run from 3000 to 12000 in steps of 1000. A larger divisor lowers
                // the result: 60000 divided by 3000 gives 20, while divided by 12000 it gives 5.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                // Without Optional, index k holds divisor (k + 3) × 1000. For example, index 2
                // holds 5000.
                return entry;
            }
        }

        /// <summary>
        /// 用户状态
        /// </summary>
        public List<IntEntry> UserStatus
        {
            // Codes 1 and 2 with no 0 entry, labelled from "Lang.Status.User" keys.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.User.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Status.User.2")},
}).ToList();
                // With Optional, code 1 moves to index 1 and code 2 to index 2.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 价格类型
        /// </summary>
        public List<IntEntry> PriceType
        {
            // Four codes 0 to 3, with the last two listed as 3 then 2.
            get
            {
                // Value 3 is placed before 2 on purpose, so the list is shown in this order rather
                // than by number.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Enum.PriceType.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.PriceType.1")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Enum.PriceType.3")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.PriceType.2")},
}).ToList();
                // Without Optional the order is 0, 1, 3, 2, so index and code agree only for 0 and
                // 1. With Optional the indices become 1, 2, 3 and 4 in the same order.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 报表时间类型
        /// </summary>
        public List<StringEntry> DateType
        {
            // Labels come from general "Lang." keys rather than a "Lang.Enum.DateType" prefix, so
            // the label key cannot be derived from the code.
            get
            {
                // As in CompesationType, the stored values are fixed Chinese text and only the
                // labels are translated.
                var entry = (new StringEntry[]{
                new StringEntry(){Value="业务日期",Name=Language.Get("Lang.BusinessDate")},
                new StringEntry(){Value="出库日期",Name=Language.Get("Lang.EntryAndExitDate")},
                new StringEntry(){Value="签收日期",Name=Language.Get("Lang.SignDate")},
}).ToList();
                // With Optional the three date kinds shift to indices 1 to 3.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 订单状态
        /// </summary>
        public List<IntEntry> OrderStatus
        {
            // Fifteen codes in groups by tens: 10 to 12, 20 to 22, 30, 41 to 45, then 50, 60 and
            // 70.
            get
            {
                // The codes are not contiguous; 40 is skipped. Lookups should match by Value and
                // not by position.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=10,Name=Language.Get("Lang.Status.Order.10")},
                new IntEntry(){Value=11,Name=Language.Get("Lang.Status.Order.11")},
                new IntEntry(){Value=12,Name=Language.Get("Lang.Status.Order.12")},
                new IntEntry(){Value=20,Name=Language.Get("Lang.Status.Order.20")},
                new IntEntry(){Value=21,Name=Language.Get("Lang.Status.Order.21")},
                new IntEntry(){Value=22,Name=Language.Get("Lang.Status.Order.22")},
                new IntEntry(){Value=30,Name=Language.Get("Lang.Status.Order.30")},
                new IntEntry(){Value=41,Name=Language.Get("Lang.Status.Order.41")},
                new IntEntry(){Value=42,Name=Language.Get("Lang.Status.Order.42")},
                new IntEntry(){Value=43,Name=Language.Get("Lang.Status.Order.43")},
                new IntEntry(){Value=44,Name=Language.Get("Lang.Status.Order.44")},
                new IntEntry(){Value=45,Name=Language.Get("Lang.Status.Order.45")},
                new IntEntry(){Value=50,Name=Language.Get("Lang.Status.Order.50")},
                new IntEntry(){Value=60,Name=Language.Get("Lang.Status.Order.60")},
                new IntEntry(){Value=70,Name=Language.Get("Lang.Status.Order.70")},
}).ToList();
                // With Optional set there are sixteen items, and code 10 moves from index 0 to
                // index 1.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }
        /// <summary>
        /// Codes 1 and 2, labelled from "Lang.Status.OrderCollection" keys ending in the code.
        /// </summary>
        public List<IntEntry> OrderCollectionStatus
        {
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.OrderCollection.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Status.OrderCollection.2")},
}).ToList();
                // With Optional the list holds three items, with code 1 at index 1.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }
        /// <summary>
        /// 支付方式
        /// </summary>
        public List<IntEntry> PaymentMethod
        {
            // Codes 0 and 1, labelled from "Lang.Enum.PaymentMethod" keys.
            get
            {
                // Only the fixed two entries are returned; no "none" entry is ever added here,
                // whatever Optional is set to.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Enum.PaymentMethod.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.PaymentMethod.1")},
}).ToList();
                // The count stays at two whether or not Optional is set.
                return entry;
            }
        }
        /// <summary>
        /// 入账类型
        /// </summary>
        public List<IntEntry> InputType
        {
            // These are int codes under "Lang.Type.InputType" keys. They are not the same list as
            // InputDataType, whose string codes use "Lang.Enum.InputType" keys.
            get
            {
                // Value 4 is not in this list; the codes run 1 to 3, then 5 to 7.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Type.InputType.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Type.InputType.2")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Type.InputType.3")},
                new IntEntry(){Value=5,Name=Language.Get("Lang.Type.InputType.5")},
                new IntEntry(){Value=6,Name=Language.Get("Lang.Type.InputType.6")},
                new IntEntry(){Value=7,Name=Language.Get("Lang.Type.InputType.7")},
}).ToList();
                // With Optional, the six codes move to indices 1 to 6, and code 5 then sits at
                // index 4.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 物流跟踪状态
        /// </summary>
        public List<IntEntry> TrackStatus
        {
            get
            {
                // The codes jump in groups, such as 21 to 23, then 29, and 91 to 93, then 98 and
                // 99. Selected items must be matched by Value, never by index.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=21,Name=Language.Get("Lang.Status.Track.21")},
                new IntEntry(){Value=22,Name=Language.Get("Lang.Status.Track.22")},
                new IntEntry(){Value=23,Name=Language.Get("Lang.Status.Track.23")},
                new IntEntry(){Value=29,Name=Language.Get("Lang.Status.Track.29")},
                new IntEntry(){Value=30,Name=Language.Get("Lang.Status.Track.30")},
                new IntEntry(){Value=31,Name=Language.Get("Lang.Status.Track.31")},
                new IntEntry(){Value=32,Name=Language.Get("Lang.Status.Track.32")},
                new IntEntry(){Value=39,Name=Language.Get("Lang.Status.Track.39")},
                new IntEntry(){Value=40,Name=Language.Get("Lang.Status.Track.40")},
                new IntEntry(){Value=41,Name=Language.Get("Lang.Status.Track.41")},
                new IntEntry(){Value=42,Name=Language.Get("Lang.Status.Track.42")},
                new IntEntry(){Value=43,Name=Language.Get("Lang.Status.Track.43")},
                new IntEntry(){Value=44,Name=Language.Get("Lang.Status.Track.44")},
                new IntEntry(){Value=49,Name=Language.Get("Lang.Status.Track.49")},
                new IntEntry(){Value=60,Name=Language.Get("Lang.Status.Track.60")},
                new IntEntry(){Value=61,Name=Language.Get("Lang.Status.Track.61")},
                new IntEntry(){Value=62,Name=Language.Get("Lang.Status.Track.62")},
                new IntEntry(){Value=63,Name=Language.Get("Lang.Status.Track.63")},
                new IntEntry(){Value=69,Name=Language.Get("Lang.Status.Track.69")},
                new IntEntry(){Value=71,Name=Language.Get("Lang.Status.Track.71")},
                new IntEntry(){Value=72,Name=Language.Get("Lang.Status.Track.72")},
                new IntEntry(){Value=73,Name=Language.Get("Lang.Status.Track.73")},
                new IntEntry(){Value=74,Name=Language.Get("Lang.Status.Track.74")},
                new IntEntry(){Value=79,Name=Language.Get("Lang.Status.Track.79")},
                new IntEntry(){Value=91,Name=Language.Get("Lang.Status.Track.91")},
                new IntEntry(){Value=92,Name=Language.Get("Lang.Status.Track.92")},
                new IntEntry(){Value=93,Name=Language.Get("Lang.Status.Track.93")},
                new IntEntry(){Value=98,Name=Language.Get("Lang.Status.Track.98")},
                new IntEntry(){Value=99,Name=Language.Get("Lang.Status.Track.99")},
}).ToList();
                // Twenty-nine fixed codes, or thirty items once the label-only entry is added.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                // Each read makes one Language.Get call per code, so this getter does the most
                // lookups of the fixed lists.
                return entry;
            }
        }

        /// <summary>
        /// 标签类型
        /// </summary>
        public List<StringEntry> LabelType
        {
            // Four uppercase string codes. "MAIN_ORDER" uses an underscore, and its resource key
            // keeps that same underscore.
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value="ORDER",Name=Language.Get("Lang.Enum.Label.ORDER")},
                new StringEntry(){Value="PICKING",Name=Language.Get("Lang.Enum.Label.PICKING")},
                new StringEntry(){Value="INVOICE",Name=Language.Get("Lang.Enum.Label.INVOICE")},
                new StringEntry(){Value="MAIN_ORDER",Name=Language.Get("Lang.Enum.Label.MAIN_ORDER")},
}).ToList();
                // With Optional, "ORDER" moves from index 0 to index 1.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 货物类型
        /// </summary>
        public List<IntEntry> GoodsType
        {
            // Labels come from plain "Lang." keys unrelated to the codes, so changing a code does
            // not change which label it shows.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.File")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Package")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Backpack")},
}).ToList();
                // With Optional, code 0 moves to index 1 and code 2 to index 3.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }


        /// <summary>
        /// 寄件状态
        /// </summary>
        public List<IntEntry> SendStatus
        {
            // Codes 1 and 2 labelled from the "Lang.Status.SiteForwarding.SendStatus" keys.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.SiteForwarding.SendStatus.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Status.SiteForwarding.SendStatus.2")},
}).ToList();
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 收件状态
        /// </summary>
        public List<IntEntry> ReceiveStatus
        {
            // Same codes 1 and 2 as SendStatus, but labelled from the ReceiveStatus keys, so the
            // shown text can differ.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.SiteForwarding.ReceiveStatus.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Status.SiteForwarding.ReceiveStatus.2")},
}).ToList();
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 验货结果
        /// </summary>
        public List<IntEntry> ReceiveResult
        {
            // A third 1/2 list in the SiteForwarding group, labelled from the ReceiveResult keys.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.SiteForwarding.ReceiveResult.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Status.SiteForwarding.ReceiveResult.2")},
}).ToList();
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 输入框类型
        /// </summary>
        public List<StringEntry> InputDataType
        {
            // Six string codes listed in alphabetical order: Date, Dictionary, Enum, In, Number,
            // Text.
            get
            {
                // The values name input kinds and are compared as exact, case-sensitive strings.
                var entry = (new StringEntry[]{
                new StringEntry(){Value="Date",Name=Language.Get("Lang.Enum.InputType.Date")},
                new StringEntry(){Value="Dictionary",Name=Language.Get("Lang.Enum.InputType.Dictionary")},
                new StringEntry(){Value="Enum",Name=Language.Get("Lang.Enum.InputType.Enum")},
                new StringEntry(){Value="In",Name=Language.Get("Lang.Enum.InputType.In")},
                new StringEntry(){Value="Number",Name=Language.Get("Lang.Enum.InputType.Number")},
                new StringEntry(){Value="Text",Name=Language.Get("Lang.Enum.InputType.Text")},
}).ToList();
                // With Optional, "Date" moves to index 1 and "Text" to index 6.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 收款方式
        /// </summary>
        public List<StringEntry> PaymentType
        {
            // Labels come from keys named for the payment kind, such as
            // "Lang.Enum.PaymentType.Cash", not from keys ending in the code.
            get
            {
                // The codes are numeric but kept as strings; compare them as text, not as numbers.
                var entry = (new StringEntry[]{
                new StringEntry(){Value="0",Name=Language.Get("Lang.Enum.PaymentType.Cash")},
                new StringEntry(){Value="1",Name=Language.Get("Lang.Enum.PaymentType.Transfer")},
                new StringEntry(){Value="2",Name=Language.Get("Lang.Enum.PaymentType.Network")},
                new StringEntry(){Value="3",Name=Language.Get("Lang.Enum.PaymentType.WriteOff")},
                new StringEntry(){Value="4",Name=Language.Get("Lang.Enum.PaymentType.Other")},
}).ToList();
                // With Optional, code "0" moves to index 1 and code "4" to index 5.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 收款状态
        /// </summary>
        public List<StringEntry> PaymentStatus
        {
            // Codes "0" and "1" held as strings, labelled from keys ending in the same digit.
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value="0",Name=Language.Get("Lang.Status.PaymentStatus.0")},
                new StringEntry(){Value="1",Name=Language.Get("Lang.Status.PaymentStatus.1")},
}).ToList();
                // With Optional the list has three items.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 账单状态
        /// </summary>
        public List<StringEntry> BillStatus
        {
            get
            {
                // Value "100" sits between "0" and "1", so the display order is not the numeric
                // order. The values are strings, so compare them as text.
                var entry = (new StringEntry[]{
                new StringEntry(){Value="0",Name=Language.Get("Lang.Status.BillStatus.0")},
                new StringEntry(){Value="100",Name=Language.Get("Lang.Status.BillStatus.100")},
                new StringEntry(){Value="1",Name=Language.Get("Lang.Status.BillStatus.1")},
                new StringEntry(){Value="2",Name=Language.Get("Lang.Status.BillStatus.2")},
}).ToList();
                // Without Optional the items run "0", "100", "1", "2" at indices 0 to 3. With
                // Optional, "100" sits at index 2.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 单号匹配方式
        /// </summary>
        public List<StringEntry> MatchingMethod
        {
            // Codes "0" to "2" are labelled with the names of three kinds of number. The keys are
            // plain "Lang." keys, not built from the code.
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value="0",Name=Language.Get("Lang.WaybillNumber")},
                new StringEntry(){Value="1",Name=Language.Get("Lang.TransportNumber")},
                new StringEntry(){Value="2",Name=Language.Get("Lang.ReferenceNo")},
}).ToList();
                // With Optional, code "0" moves to index 1.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 账单类型
        /// </summary>
        public List<StringEntry> BillType
        {
            // Two string codes, "1" and "2", with labels from plain "Lang." keys.
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value="1",Name=Language.Get("Lang.MonthlyAndWeeklyBill")},
                new StringEntry(){Value="2",Name=Language.Get("Lang.ExCreditsBill")},
}).ToList();
                // With Optional, code "1" moves to index 1.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 费用类别
        /// </summary>
        public List<StringEntry> CostCategory
        {
            get
            {
                // The stored value is the resource key itself, so a label can be looked up again
                // from the saved value. Optional is not applied.
                var entry = (new StringEntry[]{
                new StringEntry(){Value="Lang.Enum.CostCategory.0",Name=Language.Get("Lang.Enum.CostCategory.0")},
                new StringEntry(){Value="Lang.Enum.CostCategory.1",Name=Language.Get("Lang.Enum.CostCategory.1")},
}).ToList();
                // Two items whatever the value of Optional.
                return entry;
            }
        }

        /// <summary>
        /// 待录入费用标签类型
        /// </summary>
        public List<StringEntry> CostLableType
        {
            get
            {
                // A single fixed entry. Optional is not applied, so this list always has exactly
                // one item.
                var entry = (new StringEntry[]{
                new StringEntry(){Value="1",Name=Language.Get("Lang.Enum.CostLableType.1")},
}).ToList();
                return entry;
            }
        }

        /// <summary>
        /// 物流跟踪来源
        /// </summary>
        public List<StringEntry> TrackingSource
        {
            // Codes "PROVIDER" and "SYSTEM", labelled from "Lang.Status.TrackingItem" keys.
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value="PROVIDER",Name=Language.Get("Lang.Status.TrackingItem.PROVIDER")},
                new StringEntry(){Value="SYSTEM",Name=Language.Get("Lang.Status.TrackingItem.SYSTEM")},
}).ToList();
                // With Optional, "PROVIDER" moves to index 1.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 来源
        /// </summary>
        public List<StringEntry> Source
        {
            // "SYSTEM" appears here and in TrackingSource, but with different label keys. A stored
            // value only makes sense together with the list it came from.
            get
            {
                var entry = (new StringEntry[]{
                new StringEntry(){Value="SYSTEM",Name=Language.Get("Lang.Enum.Source.SYSTEM")},
                new StringEntry(){Value="CLIENT",Name=Language.Get("Lang.Enum.Source.CLIENT")},
}).ToList();
                // With Optional, "SYSTEM" moves from index 0 to index 1.
                if (Optional)
                    entry.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 取消状态
        /// </summary>
        public List<IntEntry> OrderCancelStatus
        {
            // Codes 1 and 2 with no 0 entry, labelled from keys ending in the code.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.OrderCancelStatus.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.OrderCancelStatus.2")},
}).ToList();
                // With Optional the list has three items.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 揽收状态
        /// </summary>
        public List<IntEntry> PickUpStatus
        {
            // Three contiguous codes 0 to 2. Without Optional, index equals code.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=0,Name=Language.Get("Lang.Status.Pickup.0")},
                new IntEntry(){Value=1,Name=Language.Get("Lang.Status.Pickup.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Status.Pickup.2")},
}).ToList();
                // With Optional, code k sits at index k + 1, so code 2 is at index 3.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 修改订单字段
        /// </summary>
        public List<IntEntry> OrderEditField
        {
            // Four contiguous codes 1 to 4. Without Optional, code k sits at index k − 1.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.OrderEditField.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.OrderEditField.2")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Enum.OrderEditField.3")},
                new IntEntry(){Value=4,Name=Language.Get("Lang.Enum.OrderEditField.4")},
}).ToList();
                // With Optional, index equals code: code 4 sits at index 4.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 订单查询字段
        /// </summary>
        public List<IntEntry> OrderQueryField
        {
            // Nine contiguous codes 1 to 9, each labelled from the key ending in its code.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.OrderQueryField.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.OrderQueryField.2")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Enum.OrderQueryField.3")},
                new IntEntry(){Value=4,Name=Language.Get("Lang.Enum.OrderQueryField.4")},
                new IntEntry(){Value=5,Name=Language.Get("Lang.Enum.OrderQueryField.5")},
                new IntEntry(){Value=6,Name=Language.Get("Lang.Enum.OrderQueryField.6")},
                new IntEntry(){Value=7,Name=Language.Get("Lang.Enum.OrderQueryField.7")},
                new IntEntry(){Value=8,Name=Language.Get("Lang.Enum.OrderQueryField.8")},
                new IntEntry(){Value=9,Name=Language.Get("Lang.Enum.OrderQueryField.9")},
}).ToList();
                // With Optional, the item at index k has code k, so index 5 holds code 5. Without
                // it, code 5 sits at index 4.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 付款方式
        /// </summary>
        public List<IntEntry> PayMethod
        {
            get
            {
                // Values 4 to 7 are not in this list; only 1 to 3, 8 and 9 are offered.
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.PayMethod.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.PayMethod.2")},
                new IntEntry(){Value=3,Name=Language.Get("Lang.Enum.PayMethod.3")},
                new IntEntry(){Value=8,Name=Language.Get("Lang.Enum.PayMethod.8")},
                new IntEntry(){Value=9,Name=Language.Get("Lang.Enum.PayMethod.9")},
}).ToList();
                // With Optional the list has six items, and code 8 sits at index 4.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// 退款状态
        /// </summary>
        public List<IntEntry> RefundState
        {
            // Codes 1 and 2, labelled from "Lang.Enum.RefundState" keys.
            get
            {
                var entry = (new IntEntry[]{
                new IntEntry(){Value=1,Name=Language.Get("Lang.Enum.RefundState.1")},
                new IntEntry(){Value=2,Name=Language.Get("Lang.Enum.RefundState.2")},
}).ToList();
                // With Optional, code 1 moves to index 1 and code 2 to index 2.
                if (Optional)
                    entry.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return entry;
            }
        }

        /// <summary>
        /// The page sizes a list can show; the customer data list starts at the fourth.
        /// </summary>
        public List<IntEntry> PageNumber
        {
            // Six fixed sizes in ascending order. Optional is not applied, and Language.Get is
            // never called.
            get
            {
                // Select maps each number to an entry whose Value is the number and whose Name is
                // its decimal text, so 200 becomes Value 200 with Name "200".
                return new[] { 10, 20, 50, 100, 200, 500 }.Select(n => new IntEntry { Value = n, Name = n.ToString() }).ToList();
            }
        }
    }
}
