/*
 * Builds the option lists that selection controls bind to. Each property returns a fresh list of
 * value and label pairs. The Value is what code stores or compares, and the Name is the text
 * Language.Get returns for a resource key. Every read builds its list again, so a caller may
 * change the returned list freely, and the labels are whatever Language.Get returns at that
 * moment. The only shared state is Optional, which most getters check to prepend a blank
 * "Lang.None" entry. All lists but QuestionType are fixed in code; QuestionType queries the
 * database through DataRequest on every read.
 */
using Core.Proxy;
using LineSetting.Models;
using System.Collections.Generic;
using System.Linq;

namespace LineSetting.Data
{
    /// <summary>
    /// Keeps no data apart from Optional. One instance can serve many controls, but controls that
    /// need the blank entry and controls that must not have it need either separate instances or
    /// Optional set to the right value before each read. A list read earlier is not changed when
    /// Optional changes later.
    /// </summary>
    public class EnumProvider
    {
        /// <summary>
        /// 合作状态
        /// </summary>
        public List<IntEntry> CooperationState
        {
            // Value 1 is listed before 0. Entries keep the order written here, because nothing
            // sorts them by Value.
            get
            {
                // The array is turned into a List because only a List can take the Insert below. A
                // new array is created on every read, so two reads never share one list instance,
                // and changes a caller makes to the list do not reach other callers.
                var list = new IntEntry[]
                {
                    new IntEntry{Value=1,Name= Language.Get("Lang.Enum.CooperationState.1")},
                    new IntEntry{Value=0,Name= Language.Get("Lang.Enum.CooperationState.0")}
                }.ToList();
                // Inserting at index 0 moves every fixed entry down one place. With Optional set,
                // the entry for Value 1 moves from index 0 to index 1, so code that picks entries
                // by position must allow for the blank entry. The inserted entry sets only Name
                // and leaves Value at the default of its type. The same pattern recurs in the
                // getters below.
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Takes its labels from the Lang.Enum.AutoPay keys, not from keys named after the
        /// property. It uses the same 1-then-0 order as CooperationState.
        /// </summary>
        public List<IntEntry> Chargeback
        {
            get
            {
                var list = new IntEntry[]
                {
                    new IntEntry{Value=1,Name= Language.Get("Lang.Enum.AutoPay.1")},
                    new IntEntry{Value=0,Name= Language.Get("Lang.Enum.AutoPay.0")}
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Each getter reads this flag when it runs, not when the instance is created.
        /// PaymentMethod, CostCategory and CostLableType never read it, so they never add the blank
        /// entry.
        /// </summary>
        public bool Optional { get; set; }
        /// <summary>
        /// Each Value equals the number written after ÷ in its resource key. There are ten steps of
        /// 1000, from 3000 to 12000; for example, the key ending ÷5000 pairs with Value 5000.
        /// Changing either the Value or the key alone makes the label and the stored value
        /// disagree.
        /// </summary>
        public List<IntEntry> VolumetricMethod
        {
            get
            {
                var list = new IntEntry[]
                {
                     new() {Value=3000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷3000")},
                     new() {Value=4000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷4000")},
                     new() {Value=5000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷5000")},
                     new() {Value=6000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷6000")},
                     new() {Value=7000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷7000")},
                     new() {Value=8000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷8000")},
                     new() {Value=9000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷9000")},
                     new() {Value=10000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷10000")},
                     new() {Value=11000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷11000")},
                     new() {Value=12000, Name=Language.Get("Lang.Enum.VolumetricMethod.÷12000")}
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Each of the fourteen resource keys ends with the same text as its Value, for example
        /// Value "SENDOUT" with key Lang.Enum.ActivityType.SENDOUT. Renaming a code therefore means
        /// changing both the Value and the matching localization key. The Values are upper-case
        /// strings, so a lower-case code stored elsewhere would not match under an ordinary
        /// case-sensitive string comparison.
        /// </summary>
        public List<StringEntry> ActivityType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "BACK", Name = Language.Get("Lang.Enum.ActivityType.BACK") },
                     new () { Value = "REORDER", Name = Language.Get("Lang.Enum.ActivityType.REORDER") },
                     new () { Value ="DISTORY", Name = Language.Get("Lang.Enum.ActivityType.DISTORY") },
                     new () { Value = "TEMPORARY", Name = Language.Get("Lang.Enum.ActivityType.TEMPORARY") },
                     new () { Value ="IN", Name = Language.Get("Lang.Enum.ActivityType.IN") },
                     new () { Value = "NOYTEXISTS", Name = Language.Get("Lang.Enum.ActivityType.NOYTEXISTS") },
                     new () { Value = "OWERSIZED", Name = Language.Get("Lang.Enum.ActivityType.OWERSIZED") },
                     new () { Value = "MODEISTOP", Name = Language.Get("Lang.Enum.ActivityType.MODEISTOP") },
                     new () { Value = "ABNORMAL", Name = Language.Get("Lang.Enum.ActivityType.ABNORMAL") },
                     new () { Value = "SENDOUT", Name = Language.Get("Lang.Enum.ActivityType.SENDOUT") },
                     new () { Value = "SENDIN", Name = Language.Get("Lang.Enum.ActivityType.SENDIN") },
                     new () { Value =  "OUT", Name = Language.Get("Lang.Enum.ActivityType.OUT") },
                     new () { Value = "INTERCEPT", Name = Language.Get("Lang.Enum.ActivityType.INTERCEPT") },
                     new () { Value = "ARREARS", Name = Language.Get("Lang.Enum.ActivityType.ARREARS") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Its four Values are the first four codes of ActivityType, in the same order. The labels
        /// come from separate OperationType keys with different endings, so the same code such as
        /// "BACK" can carry a different label in each list.
        /// </summary>
        public List<StringEntry> OperationType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "BACK", Name = Language.Get("Lang.Enum.OperationType.return") },
                     new () { Value = "REORDER", Name = Language.Get("Lang.Enum.OperationType.ChangeOrder") },
                     new () { Value ="DISTORY", Name = Language.Get("Lang.Enum.OperationType.Destruction") },
                     new () { Value = "TEMPORARY", Name = Language.Get("Lang.Enum.OperationType.TemporaryStorage") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values are lower-case words that match the last segment of their resource keys. The four
        /// options appear in the order order, pieces, weight and amount, and callers receive them
        /// in that order.
        /// </summary>
        public List<StringEntry> ApportionType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "order", Name = Language.Get("Lang.Enum.ApportionType.order") },
                     new () { Value = "pieces", Name = Language.Get("Lang.Enum.ApportionType.pieces") },
                     new () { Value ="weight", Name = Language.Get("Lang.Enum.ApportionType.weight") },
                     new () { Value = "amount", Name = Language.Get("Lang.Enum.ApportionType.amount") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values are fixed Chinese text and are not localized. The label changes with the
        /// language, but the Value stays the same in every language, so any comparison against
        /// Value sees this text. The first three entries take keys under Lang.Enum.Compesation and
        /// the other seven take keys under Lang.Enum.Indemnity, giving ten fixed entries.
        /// </summary>
        public List<StringEntry> CompesationType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "退款-其他", Name = Language.Get("Lang.Enum.Compesation.Other") },
                     new () { Value = "退款-主营", Name = Language.Get("Lang.Enum.Compesation.Main") },
                     new () { Value = "退款-非主营", Name = Language.Get("Lang.Enum.Compesation.NonMain") },
                     new () { Value = "赔款-丢件", Name = Language.Get("Lang.Enum.Indemnity.Lost") },
                     new () { Value = "赔款-破损", Name = Language.Get("Lang.Enum.Indemnity.Damaged") },
                     new () { Value = "赔款-延误", Name = Language.Get("Lang.Enum.Indemnity.Delay") },
                     new () { Value = "赔款-退运", Name = Language.Get("Lang.Enum.Indemnity.ReturnShipping") },
                     new () { Value = "赔款-其他", Name = Language.Get("Lang.Enum.Indemnity.Other") },
                     new () { Value = "赔款-仓库操作失误", Name = Language.Get("Lang.Enum.Indemnity.WarehouseOperationError") },
                     new () { Value = "赔款-1103", Name = Language.Get("Lang.Enum.Indemnity.1103") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        #region Status
        /// <summary>
        /// Values 1 to 3 pair with keys ending in the same number, so each Value can be read from
        /// the end of its key.
        /// </summary>
        public List<IntEntry> OrganizationType
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 1, Name = Language.Get("Lang.Enum.OrganizationType.1") },
                     new () { Value =2, Name = Language.Get("Lang.Enum.OrganizationType.2") },
                     new () { Value = 3, Name = Language.Get("Lang.Enum.OrganizationType.3") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }

        /// <summary>
        /// Builds the same two entries, with the same Lang.Status.Default keys, as PayStatus, so
        /// both lists show identical labels for 0 and 1.
        /// </summary>
        public List<IntEntry> Status
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.Status.Default.0") },
                     new () { Value = 1, Name = Language.Get("Lang.Status.Default.1") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values are the words Record and NoRecord rather than numbers, and each word matches the
        /// end of its key.
        /// </summary>
        public List<StringEntry> BusinessRecord
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "Record", Name = Language.Get("Lang.Enum.BusinessRecord.Record") },
                     new () { Value = "NoRecord", Name = Language.Get("Lang.Enum.BusinessRecord.NoRecord") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Reuses the Lang.Status.Default keys shared with Status instead of keys of its own, so
        /// changing those translations changes both lists.
        /// </summary>
        public List<IntEntry> PayStatus
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.Status.Default.0") },
                     new () { Value = 1, Name = Language.Get("Lang.Status.Default.1") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Unlike every other property here, reading this one runs a database query each time. A
        /// control that reads it repeatedly repeats the query each time, and the entries can change
        /// between reads as the table changes.
        /// </summary>
        public List<IntEntry> QuestionType
        {
            get
            {
                // Each distinct type value in t_order_check becomes one entry, with the raw stored
                // text as Name; it is not passed through Language.Get. The value column is the
                // same literal for every row, so rows differ only by Name. The query has no ORDER
                // BY, so the order of the rows is left to the database.
                var sql = "select distinct(o.type) Name,'' value from t_order_check o";
                var result = DataRequest.QueryList<IntEntry>(sql);
                // Copies the query result into a new List, which the Insert below needs.
                var list = result.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Two states, 0 and 1, each labelled from a Lang.Status.OrderCheck key ending in the same
        /// digit.
        /// </summary>
        public List<IntEntry> OrderCheckStatus
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.Status.OrderCheck.0") },
                     new () { Value = 1, Name = Language.Get("Lang.Status.OrderCheck.1") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values 0 and 1 with keys under Lang.Status.IsQuestion. A control bound to this list gets
        /// a yes/no style pair plus the blank entry when Optional is set.
        /// </summary>
        public List<IntEntry> IsQuestion
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.Status.IsQuestion.0") },
                     new () { Value = 1, Name = Language.Get("Lang.Status.IsQuestion.1") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Four states, 0 to 3, with keys ending in the same digit. The list has no gaps, so
        /// without Optional the index of each entry equals its Value.
        /// </summary>
        public List<IntEntry> OrderReturnStatus
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.Status.OrderReturn.0") },
                     new () { Value = 1, Name = Language.Get("Lang.Status.OrderReturn.1") },
                    new () { Value = 2, Name = Language.Get("Lang.Status.OrderReturn.2") },
                     new () { Value = 3, Name = Language.Get("Lang.Status.OrderReturn.3") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values 0 and 1 with keys under Lang.Enum.Gender. As in the other lists, the Value is
        /// stored and the label is only displayed.
        /// </summary>
        public List<IntEntry> Gender
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.Enum.Gender.0") },
                     new () { Value = 1, Name = Language.Get("Lang.Enum.Gender.1") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values 1 to 3 with keys ending in the same number. Without Optional, index 0 holds Value
        /// 1, so the index is one less than the Value.
        /// </summary>
        public List<IntEntry> InvoiceType
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 1, Name = Language.Get("Lang.Enum.InvoiceType.1") },
                     new () { Value = 2, Name = Language.Get("Lang.Enum.InvoiceType.2") },
                     new () { Value = 3, Name = Language.Get("Lang.Enum.InvoiceType.3") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Offers only Values 0 and 2. A stored 1 has no entry here, so a control bound to this
        /// list finds no label for it.
        /// </summary>
        public List<IntEntry> ClientStatus
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.Status.Client.0") },
                     new () { Value = 2, Name = Language.Get("Lang.Status.Client.2") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Three sources, 1 to 3, each labelled from a Lang.Enum.ClientSource key ending in the
        /// same number.
        /// </summary>
        public List<IntEntry> ClientSource
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 1, Name = Language.Get("Lang.Enum.ClientSource.1") },
                     new () { Value = 2, Name = Language.Get("Lang.Enum.ClientSource.2") },
                     new () { Value = 3, Name = Language.Get("Lang.Enum.ClientSource.3") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// String Values INDIVIDUAL and COMPANY in upper case, each matching the end of its key.
        /// </summary>
        public List<StringEntry> ClientType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "INDIVIDUAL", Name = Language.Get("Lang.Enum.ClientType.INDIVIDUAL") },
                     new () { Value = "COMPANY", Name = Language.Get("Lang.Enum.ClientType.COMPANY") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Five string codes from CASH to MONTHLY. HALF-MONTH contains a hyphen, which appears in
        /// both its Value and its key, so the two must be kept identical.
        /// </summary>
        public List<StringEntry> BillingMode
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "CASH", Name = Language.Get("Lang.Enum.BillingMode.CASH") },
                     new () { Value = "DAY", Name = Language.Get("Lang.Enum.BillingMode.DAY") },
                     new () { Value = "WEEKLY", Name = Language.Get("Lang.Enum.BillingMode.WEEKLY") },
                     new () { Value = "HALF-MONTH", Name = Language.Get("Lang.Enum.BillingMode.HALF-MONTH") },
                     new () { Value = "MONTHLY", Name = Language.Get("Lang.Enum.BillingMode.MONTHLY") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Two numeric kinds, 0 and 1, labelled from Lang.Enum.VolumetricType keys.
        /// </summary>
        public List<IntEntry> VolumetricType
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.Enum.VolumetricType.0") },
                     new () { Value = 1, Name = Language.Get("Lang.Enum.VolumetricType.1") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Produces the same ten Values as VolumetricMethod, 3000 to 12000, under a separate key
        /// prefix. The two lists share stored values, but their labels are translated
        /// independently. Each key again ends with ÷ and the Value, for example ÷8000 with 8000.
        /// </summary>
        public List<IntEntry> VolumetriLineSettingethod
        {
            get
            {
                var list = new IntEntry[]
                {
                    new IntEntry{Value=3000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷3000") },
                    new IntEntry{Value=4000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷4000") },
                    new IntEntry{Value=5000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷5000") } ,
                    new IntEntry{Value=6000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷6000") },
                    new IntEntry{Value=7000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷7000") },
                    new IntEntry{Value=8000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷8000") },
                    new IntEntry{Value=9000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷9000") },
                    new IntEntry{Value=10000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷10000")},
                    new IntEntry{Value=11000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷11000")},
                    new IntEntry{Value=12000,Name =Language.Get("Lang.Enum.VolumetriLineSettingethod.÷12000")}
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values 1 and 2 only. No entry has 0, so a stored 0 has no label in this list.
        /// </summary>
        public List<IntEntry> UserStatus
        {
            get
            {
                var list = new IntEntry[]
               {
                     new () { Value = 1, Name = Language.Get("Lang.Status.User.1") },
                     new () { Value = 2, Name = Language.Get("Lang.Status.User.2") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Entries run 0, 1, 3, 2, so Value 3 sits before Value 2. The list is never sorted, so
        /// callers receive that order, and the index is not the Value: index 2 holds Value 3 and
        /// index 3 holds Value 2.
        /// </summary>
        public List<IntEntry> PriceType
        {
            get
            {
                var list = new IntEntry[]
               {
                    new IntEntry(){ Value = 0, Name=Language.Get("Lang.Enum.PriceType.0")},
                    new IntEntry(){ Value = 1, Name=Language.Get("Lang.Enum.PriceType.1")},
                    new IntEntry(){ Value = 3, Name=Language.Get("Lang.Enum.PriceType.3")},
                    new IntEntry(){ Value = 2, Name=Language.Get("Lang.Enum.PriceType.2")}
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values are fixed Chinese text, while the labels come from general keys (BusinessDate,
        /// EntryAndExitDate, SignDate). Code that acts on the chosen date kind receives the Chinese
        /// text, not the label.
        /// </summary>
        public List<StringEntry> DateType
        {
            get
            {
                var list = new StringEntry[]
               {
                    new StringEntry(){Value="业务日期", Name=Language.Get("Lang.BusinessDate")},
                    new StringEntry(){Value="出库日期", Name=Language.Get("Lang.EntryAndExitDate")},
                    new StringEntry(){Value="签收日期", Name=Language.Get("Lang.SignDate")}
               }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Fifteen codes grouped by tens: 10 to 12, 20 to 22, 30, 41 to 45, 50, 60 and 70. Gaps
        /// such as 13 or 40 have no entry. Each key ends in its code, so a new status needs both an
        /// entry here and a matching Lang.Status.Order key.
        /// </summary>
        public List<IntEntry> OrderStatus
        {
            get
            {
                var list = new IntEntry[]
               {
                     new () { Value = 10, Name = Language.Get("Lang.Status.Order.10") },
                     new () { Value = 11, Name = Language.Get("Lang.Status.Order.11") },
                    new () { Value = 12, Name = Language.Get("Lang.Status.Order.12") },
                     new () { Value = 20, Name = Language.Get("Lang.Status.Order.20") },
                     new () { Value = 21, Name = Language.Get("Lang.Status.Order.21") },
                     new () { Value = 22, Name = Language.Get("Lang.Status.Order.22") },
                     new () { Value = 30, Name = Language.Get("Lang.Status.Order.30") },
                     new () { Value = 41, Name = Language.Get("Lang.Status.Order.41") },
                     new () { Value = 42, Name = Language.Get("Lang.Status.Order.42") },
                    new () { Value = 43, Name = Language.Get("Lang.Status.Order.43") },
                     new () { Value = 44, Name = Language.Get("Lang.Status.Order.44") },
                     new () { Value = 45, Name = Language.Get("Lang.Status.Order.45") },
                     new () { Value = 50, Name = Language.Get("Lang.Status.Order.50") },
                    new () { Value = 60, Name = Language.Get("Lang.Status.Order.60") },
                    new () { Value = 70, Name = Language.Get("Lang.Status.Order.70") }

               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Two states, 1 and 2. There is no entry for 0, so a stored 0 finds no label here.
        /// </summary>
        public List<IntEntry> OrderCollectionStatus
        {
            get
            {
                var list = new IntEntry[]
               {
                     new () { Value = 1, Name = Language.Get("Lang.Status.OrderCollection.1") },
                     new () { Value = 2, Name = Language.Get("Lang.Status.OrderCollection.2") }

               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Always returns exactly the two entries 0 and 1, because this getter never checks
        /// Optional.
        /// </summary>
        public List<IntEntry> PaymentMethod
        {
            get
            {
                var list = new IntEntry[]
               {
                   new(){ Value = 0, Name =Language.Get("Lang.Enum.PaymentMethod.0") },
                   new(){ Value = 1, Name = Language.Get("Lang.Enum.PaymentMethod.1") },
               }.ToList();
                return list;
            }
        }
        /// <summary>
        /// Values skip 4, so the six entries are 1, 2, 3, 5, 6 and 7. The keys sit under
        /// Lang.Type.InputType, apart from the Lang.Enum.InputType keys used by InputDataType.
        /// </summary>
        public List<IntEntry> InputType
        {
            get
            {
                var list = new IntEntry[]
               {
                    new(){ Value = 1, Name = Language.Get("Lang.Type.InputType.1") },
                    new(){ Value = 2, Name = Language.Get("Lang.Type.InputType.2") },
                    new(){ Value = 3, Name = Language.Get("Lang.Type.InputType.3") },
                    new(){ Value = 5, Name = Language.Get("Lang.Type.InputType.5") },
                    new(){ Value = 6, Name = Language.Get("Lang.Type.InputType.6") },
                    new(){ Value = 7, Name = Language.Get("Lang.Type.InputType.7") },
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Twenty-nine codes between 21 and 99, each with a key ending in the same number. Because
        /// of the gaps, an entry's Value cannot be worked out from its index: index 3 holds 29 and
        /// index 4 holds 30.
        /// </summary>
        public List<IntEntry> TrackStatus
        {
            get
            {
                var list = new IntEntry[]
               {
                   new IntEntry() { Value = 21, Name = Language.Get("Lang.Status.Track.21") },
                    new IntEntry(){ Value = 22, Name = Language.Get("Lang.Status.Track.22") },
                    new IntEntry(){ Value = 23, Name = Language.Get("Lang.Status.Track.23") },
                    new IntEntry(){ Value = 29, Name = Language.Get("Lang.Status.Track.29") },
                    new IntEntry(){ Value = 30, Name = Language.Get("Lang.Status.Track.30") },
                    new IntEntry(){ Value = 31, Name = Language.Get("Lang.Status.Track.31") },
                    new IntEntry(){ Value = 32, Name = Language.Get("Lang.Status.Track.32") },
                    new IntEntry(){ Value = 39, Name = Language.Get("Lang.Status.Track.39") },
                    new IntEntry(){ Value = 40, Name = Language.Get("Lang.Status.Track.40") },
                    new IntEntry(){ Value = 41, Name = Language.Get("Lang.Status.Track.41") },
                    new IntEntry(){ Value = 42, Name = Language.Get("Lang.Status.Track.42") },
                    new IntEntry(){ Value = 43, Name = Language.Get("Lang.Status.Track.43") },
                    new IntEntry(){ Value = 44, Name = Language.Get("Lang.Status.Track.44") },
                    new IntEntry(){ Value = 49, Name = Language.Get("Lang.Status.Track.49") },
                    new IntEntry(){ Value = 60, Name = Language.Get("Lang.Status.Track.60") },
                    new IntEntry(){ Value = 61, Name = Language.Get("Lang.Status.Track.61") },
                    new IntEntry(){ Value = 62, Name = Language.Get("Lang.Status.Track.62") },
                    new IntEntry(){ Value = 63, Name = Language.Get("Lang.Status.Track.63") },
                    new IntEntry(){ Value = 69, Name = Language.Get("Lang.Status.Track.69") },
                    new IntEntry(){ Value = 71, Name = Language.Get("Lang.Status.Track.71") },
                    new IntEntry(){ Value = 72, Name = Language.Get("Lang.Status.Track.72") },
                    new IntEntry(){ Value = 73, Name = Language.Get("Lang.Status.Track.73") },
                    new IntEntry(){ Value = 74, Name = Language.Get("Lang.Status.Track.74") },
                    new IntEntry(){ Value = 79, Name = Language.Get("Lang.Status.Track.79") },
                    new IntEntry(){ Value = 91, Name = Language.Get("Lang.Status.Track.91") },
                    new IntEntry(){ Value = 92, Name = Language.Get("Lang.Status.Track.92") },
                    new IntEntry(){ Value = 93, Name = Language.Get("Lang.Status.Track.93") },
                    new IntEntry(){ Value = 98, Name = Language.Get("Lang.Status.Track.98") },
                    new IntEntry(){ Value = 99, Name = Language.Get("Lang.Status.Track.99") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        #endregion
        #region Label 
        /// <summary>
        /// Four upper-case string codes, ORDER, PICKING, INVOICE and MAIN_ORDER, each matching the
        /// end of its key.
        /// </summary>
        public List<StringEntry> LabelType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "ORDER", Name = Language.Get("Lang.Enum.Label.ORDER") },
                     new () { Value = "PICKING", Name = Language.Get("Lang.Enum.Label.PICKING") },
                     new () { Value = "INVOICE", Name = Language.Get("Lang.Enum.Label.INVOICE") } ,
                     new () { Value = "MAIN_ORDER", Name = Language.Get("Lang.Enum.Label.MAIN_ORDER") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }

        /// <summary>
        /// Values 0 to 2 take general keys (Lang.File, Lang.Package, Lang.Backpack) rather than a
        /// GoodsType key family, so those translations are shared with any other user of the same
        /// keys.
        /// </summary>
        public List<IntEntry> GoodsType
        {
            get
            {
                var list = new IntEntry[]
                {
                     new () { Value = 0, Name = Language.Get("Lang.File") },
                     new () { Value = 1, Name = Language.Get("Lang.Package") },
                     new () { Value = 2, Name = Language.Get("Lang.Backpack") }
                }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values 1 and 2 with keys under Lang.Status.SiteForwarding.SendStatus.
        /// </summary>
        public List<IntEntry> SendStatus
        {
            get
            {
                var list = new IntEntry[]
               {
                     new () { Value = 1, Name = Language.Get("Lang.Status.SiteForwarding.SendStatus.1") },
                     new () { Value = 2, Name = Language.Get("Lang.Status.SiteForwarding.SendStatus.2") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Same shape as SendStatus, Values 1 and 2, but with keys under the ReceiveStatus branch.
        /// </summary>
        public List<IntEntry> ReceiveStatus
        {
            get
            {
                var list = new IntEntry[]
               {
                     new () { Value = 1, Name = Language.Get("Lang.Status.SiteForwarding.ReceiveStatus.1") },
                     new () { Value = 2, Name = Language.Get("Lang.Status.SiteForwarding.ReceiveStatus.2") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Values 1 and 2 with keys under the ReceiveResult branch of Lang.Status.SiteForwarding.
        /// </summary>
        public List<IntEntry> ReceiveResult
        {
            get
            {
                var list = new IntEntry[]
               {
                     new () { Value = 1, Name = Language.Get("Lang.Status.SiteForwarding.ReceiveResult.1") },
                     new () { Value = 2, Name = Language.Get("Lang.Status.SiteForwarding.ReceiveResult.2") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }

        /// <summary>
        /// String Values naming kinds of input, from Date to Text. These are separate from the
        /// numeric InputType list even though both have InputType in their key paths.
        /// </summary>
        public List<StringEntry> InputDataType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "Date", Name = Language.Get("Lang.Enum.InputType.Date") },
                     new () { Value = "Dictionary", Name = Language.Get("Lang.Enum.InputType.Dictionary") },
                     new () { Value = "Enum", Name = Language.Get("Lang.Enum.InputType.Enum") } ,
                     new () { Value = "In", Name = Language.Get("Lang.Enum.InputType.In") },
                     new () { Value = "Number", Name = Language.Get("Lang.Enum.InputType.Number") },
                      new () { Value = "Text", Name = Language.Get("Lang.Enum.InputType.Text") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        #endregion

        #region Bill And Payment

        /// <summary>
        /// Values are digit strings "0" to "4", so they are compared as text: the int 0, or the
        /// string "00", does not equal Value "0".
        /// </summary>
        public List<StringEntry> PaymentType
        {
            get
            {
                var list = new StringEntry[]
               {
                     new () { Value = "0", Name = Language.Get("Lang.Enum.PaymentType.Cash") },
                     new () { Value = "1", Name = Language.Get("Lang.Enum.PaymentType.Transfer") },
                     new () { Value = "2", Name = Language.Get("Lang.Enum.PaymentType.Network") },
                     new () { Value = "3", Name = Language.Get("Lang.Enum.PaymentType.WriteOff") },
                     new () { Value = "4", Name = Language.Get("Lang.Enum.PaymentType.Other") }
               }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Digit-string Values "0" and "1" labelled from Lang.Status.PaymentStatus keys.
        /// </summary>
        public List<StringEntry> PaymentStatus
        {
            get
            {
                var list = new StringEntry[]
               {
                     new () { Value = "0", Name = Language.Get("Lang.Status.PaymentStatus.0") },
                     new () { Value = "1", Name = Language.Get("Lang.Status.PaymentStatus.1") }
               }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }

        /// <summary>
        /// Entries keep the written order "0", "100", "1", "2". Because the Values are text, an
        /// ordinal sort would place "100" straight after "1", not last.
        /// </summary>
        public List<StringEntry> BillStatus
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "0", Name = Language.Get("Lang.Status.BillStatus.0") },
                     new () { Value = "100", Name = Language.Get("Lang.Status.BillStatus.100") },
                     new () { Value = "1", Name = Language.Get("Lang.Status.BillStatus.1") },
                     new () { Value = "2", Name = Language.Get("Lang.Status.BillStatus.2") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Offers only "1" and "2". The label for "1" reuses the BillStatus key, while the label
        /// for "2" comes from a Lang.Status.SBillStatus key.
        /// </summary>
        public List<StringEntry> TostBillStatus
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "1", Name = Language.Get("Lang.Status.BillStatus.1") },
                     new () { Value = "2", Name = Language.Get("Lang.Status.SBillStatus.2") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Digit-string Values "0" to "2", labelled with general keys for waybill, transport and
        /// reference numbers.
        /// </summary>
        public List<StringEntry> MatchingMethod
        {
            get
            {
                var list = new StringEntry[]
               {
                     new () { Value = "0", Name = Language.Get("Lang.WaybillNumber") },
                     new () { Value = "1", Name = Language.Get("Lang.TransportNumber") },
                     new () { Value = "2", Name = Language.Get("Lang.ReferenceNo") }
               }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Two bill kinds, "1" and "2", whose labels come from general keys rather than a BillType
        /// key family.
        /// </summary>
        public List<StringEntry> BillType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "1", Name = Language.Get("Lang.MonthlyAndWeeklyBill") },
                     new () { Value = "2", Name =Language.Get("Lang.ExCreditsBill") }
                }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }

        /// <summary>
        /// Ignores Optional. Each Value is the resource key itself and Name is its translated text,
        /// so stored data keeps the key, and passing that Value to Language.Get gives back the same
        /// text as Name.
        /// </summary>
        public List<StringEntry> CostCategory
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "Lang.Enum.CostCategory.0", Name = Language.Get("Lang.Enum.CostCategory.0") },
                     new () { Value = "Lang.Enum.CostCategory.1", Name = Language.Get("Lang.Enum.CostCategory.1") }
                }.ToList();
                return list;
            }
        }
        /// <summary>
        /// Returns a single entry, "1", and ignores Optional, so a caller always gets exactly one
        /// option.
        /// </summary>
        public List<StringEntry> CostLableType
        {
            get
            {
                var list = new StringEntry[]
                {
                     new () { Value = "1", Name = Language.Get("Lang.Enum.CostLableType.1") }
                }.ToList();
                return list;
            }
        }
        #endregion Bill And Payment

        #region Track Item

        /// <summary>
        /// Values differ in case: PROVIDER is upper case and System is not. The default .NET string
        /// equality is case-sensitive, so "SYSTEM" would not match.
        /// </summary>
        public List<StringEntry> TrackingSource
        {
            get
            {
                var list = new StringEntry[]
               {
                     new () { Value = "PROVIDER", Name = Language.Get("Lang.Status.TrackingItem.PROVIDER") },
                     new () { Value = "System", Name = Language.Get("Lang.Status.TrackingItem.System") }
               }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }

        #endregion Track Item

        #region Source

        /// <summary>
        /// Shares the System value with TrackingSource but uses CLIENT as its second code, with
        /// labels from Lang.Enum.Source keys.
        /// </summary>
        public List<StringEntry> Source
        {
            get
            {
                var list = new StringEntry[]
               {
                     new () { Value = "System", Name = Language.Get("Lang.Enum.Source.System") },
                     new () { Value = "CLIENT", Name = Language.Get("Lang.Enum.Source.CLIENT") }
               }.ToList();
                if (Optional) list.Insert(0, new StringEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        #endregion Source

        #region Waybill

        /// <summary>
        /// Two cancel states, 1 and 2, labelled from Lang.Enum.OrderCancelStatus keys.
        /// </summary>
        public List<IntEntry> OrderCancelStatus
        {
            get
            {
                var list = new IntEntry[]
               {
                     new () { Value = 1, Name = Language.Get("Lang.Enum.OrderCancelStatus.1") },
                     new () { Value = 2, Name=Language.Get("Lang.Enum.OrderCancelStatus.2") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Three pickup states, 0 to 2. Without Optional, the index of each entry equals its Value.
        /// </summary>
        public List<IntEntry> PickUpStatus
        {
            get
            {
                var list = new IntEntry[]
               {
                     new () { Value = 0, Name = Language.Get("Lang.Status.Pickup.0") },
                     new () { Value = 1, Name = Language.Get("Lang.Status.Pickup.1") },
                     new () { Value = 2, Name = Language.Get("Lang.Status.Pickup.2") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Four field codes, 1 to 4, each with a key ending in the same number.
        /// </summary>
        public List<IntEntry> OrderEditField
        {
            get
            {
                var list = new IntEntry[]
               {
                     new IntEntry(){ Value = 1, Name = Language.Get("Lang.Enum.OrderEditField.1") },
                     new IntEntry(){ Value = 2, Name = Language.Get("Lang.Enum.OrderEditField.2") },
                     new IntEntry(){ Value = 3, Name = Language.Get("Lang.Enum.OrderEditField.3") },
                     new IntEntry(){ Value = 4, Name = Language.Get("Lang.Enum.OrderEditField.4") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Nine field codes, 1 to 9, with no gaps. Without Optional, each entry sits at the index
        /// one less than its Value.
        /// </summary>
        public List<IntEntry> OrderQueryField
        {
            get
            {
                var list = new IntEntry[]
               {
                     new IntEntry(){ Value = 1, Name = Language.Get("Lang.Enum.OrderQueryField.1") },
                     new IntEntry(){ Value = 2, Name = Language.Get("Lang.Enum.OrderQueryField.2") },
                     new IntEntry(){ Value = 3, Name = Language.Get("Lang.Enum.OrderQueryField.3") },
                     new IntEntry(){ Value = 4, Name = Language.Get("Lang.Enum.OrderQueryField.4") },
                     new IntEntry(){ Value = 5, Name = Language.Get("Lang.Enum.OrderQueryField.5") },
                     new IntEntry(){ Value = 6, Name = Language.Get("Lang.Enum.OrderQueryField.6") },
                     new IntEntry(){ Value = 7, Name = Language.Get("Lang.Enum.OrderQueryField.7") },
                     new IntEntry(){ Value = 8, Name = Language.Get("Lang.Enum.OrderQueryField.8") },
                     new IntEntry(){ Value = 9, Name = Language.Get("Lang.Enum.OrderQueryField.9") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Five codes, 1, 2, 3, 8 and 9. Values 4 to 7 have no entry, so the index cannot be worked
        /// out from the Value past index 2.
        /// </summary>
        public List<IntEntry> PayMethod
        {
            get
            {
                var list = new IntEntry[]
               {
                     new IntEntry(){ Value = 1, Name = Language.Get("Lang.Enum.PayMethod.1") },
                     new IntEntry(){ Value = 2, Name = Language.Get("Lang.Enum.PayMethod.2") },
                     new IntEntry(){ Value = 3, Name = Language.Get("Lang.Enum.PayMethod.3") },
                     new IntEntry(){ Value = 8, Name = Language.Get("Lang.Enum.PayMethod.8") },
                     new IntEntry(){ Value = 9, Name = Language.Get("Lang.Enum.PayMethod.9") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }
        /// <summary>
        /// Two refund states, 1 and 2, labelled from Lang.Enum.RefundState keys.
        /// </summary>
        public List<IntEntry> RefundState
        {
            get
            {
                var list = new IntEntry[]
               {
                     new IntEntry(){ Value = 1, Name = Language.Get("Lang.Enum.RefundState.1") },
                     new IntEntry(){ Value = 2, Name = Language.Get("Lang.Enum.RefundState.2") }
               }.ToList();
                if (Optional) list.Insert(0, new IntEntry { Name = Language.Get("Lang.None") });
                return list;
            }
        }

        #endregion Waybill
    }
}
