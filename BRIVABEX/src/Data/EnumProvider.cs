/*
 * Turns fixed value lists into bindable choice lists, one read-only property per list. Proxy is a
 * using alias for Core.Proxy, so every Proxy.Language and Proxy.DataRequest call below goes to
 * that type. A getter builds its entries in the order written, fills each Name from a language
 * key, and, if the shared Optional flag is true at that moment, puts a none entry at index 0
 * before returning. Optional is the only state the getters share. QuestionType reads its rows from
 * the database, and PaymentMethod, CostCategory and CostLableType ignore Optional.
 */
using BRIVABEX.Models;
using Core;
using Proxy = Core.Proxy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVABEX.Data
{
    /// <summary>
    /// Builds the choice lists that drop-downs bind to. Each entry pairs a stored Value with
    /// display text looked up through Proxy.Language. Every list property builds a new list and
    /// fetches its texts again on each read. Nothing is cached, so a caller that edits a returned
    /// list never changes what the next read returns.
    /// </summary>
    public class EnumProvider
    {
        /// <summary>
        /// 是否选填
        /// </summary>
        public bool Optional { get; set; }
        /// <summary>
        /// Optional is read on every get, so set it before the list is read. A list already read
        /// keeps the shape it had when it was built.
        /// </summary>
        public List<IntEntry> CooperationState
        {
            // Each read calls Proxy.Language.Get twice, or three times when Optional is true,
            // because the none text is fetched again on every build like the other texts.
            get
            {
                // Value 1 is listed before 0 here, so the display order is not numeric order.
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional false, Value 1 is at index 0 and Value 0 is at index 1.
                        // With Optional true both move up one place, so code that picks an entry
                        // by position has to know which way Optional was set.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.CooperationState.1")
                    },
                    new IntEntry
                    {
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Enum.CooperationState.0")
                    }
                }.ToList();
                // The flag is tested after the fixed entries are built. A change to Optional
                // between two reads changes only the lists built after that change.
                if (Optional)
                {
                    // The empty entry goes in at index 0 so it shows first. Only Name is set;
                    // Value is left unset, so it carries whatever IntEntry gives an unset Value.
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Worked result with Optional true: index 0 is the none entry, index 1 holds Value
                // 1 and index 2 holds Value 0, three entries in all.
                return entries;
            }
        }
        /// <summary>
        /// The text keys come from the AutoPay group even though this property is named Chargeback.
        /// Stored values 1 and 0 follow the same order as CooperationState.
        /// </summary>
        public List<IntEntry> Chargeback
        {
            // Uses the same build order as CooperationState: two fixed entries first, then the
            // optional none entry in front.
            get
            {
                // The array literal is copied into a List because an array has a fixed length and
                // has no Insert, and the optional step below needs to add one entry at the front.
                var entries = new[]
                {
                    new IntEntry
                    {
                        // Each key ends with its own stored number: Value 1 is shown through
                        // AutoPay.1 and Value 0 through AutoPay.0.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.AutoPay.1")
                    },
                    new IntEntry
                    {
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Enum.AutoPay.0")
                    }
                }.ToList();
                if (Optional)
                {
                    // Inserting at index 0 moves the two fixed entries to indexes 1 and 2.
                    // Appending instead would put the none entry last in the drop-down.
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The caller receives a list that nothing else holds, so adding or removing
                // entries in it affects only that caller.
                return entries;
            }
        }

        /// <summary>
        /// 活动类型
        /// </summary>
        public List<StringEntry> ActivityType
        {
            // Builds fourteen entries. Each key is the Lang.Enum.ActivityType prefix followed by
            // the exact Value string, so a new code needs both a new entry and a language key
            // spelled the same way.
            get
            {
                // The comma after the last initializer is legal C# and adds no empty element, so
                // the list has exactly fourteen entries before the optional step.
                var entries = new[]
                {
                    new StringEntry
                    {
                        // The first four codes are the same as in OperationType. The two lists
                        // read their text from different key groups, so the same code can show
                        // different wording in each.
                        Value = "BACK",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.BACK"),
                    },
                    new StringEntry
                    {
                        Value = "REORDER",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.REORDER"),
                    },
                    new StringEntry
                    {
                        Value = "DISTORY",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.DISTORY"),
                    },
                    new StringEntry
                    {
                        Value = "TEMPORARY",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.TEMPORARY"),
                    },
                    new StringEntry
                    {
                        Value = "IN",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.IN"),
                    },
                    new StringEntry
                    {
                        Value = "NOYTEXISTS",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.NOYTEXISTS"),
                    },
                    new StringEntry
                    {
                        Value = "OWERSIZED",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.OWERSIZED"),
                    },
                    new StringEntry
                    {
                        Value = "MODEISTOP",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.MODEISTOP"),
                    },
                    new StringEntry
                    {
                        Value = "ABNORMAL",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.ABNORMAL"),
                    },
                    new StringEntry
                    {
                        Value = "SENDOUT",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.SENDOUT"),
                    },
                    new StringEntry
                    {
                        Value = "SENDIN",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.SENDIN"),
                    },
                    new StringEntry
                    {
                        Value = "OUT",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.OUT"),
                    },
                    new StringEntry
                    {
                        Value = "INTERCEPT",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.INTERCEPT"),
                    },
                    new StringEntry
                    {
                        Value = "ARREARS",
                        Name = Proxy.Language.Get("Lang.Enum.ActivityType.ARREARS"),
                    },
                }.ToList();
                // With Optional true the list has fifteen entries, and building it calls
                // Language.Get fifteen times.
                if (Optional)
                {
                    // The stored values are codes such as "BACK", so the none entry is the only
                    // one whose Value is not set.
                    entries.Insert(0, new StringEntry {Name = Proxy.Language.Get("Lang.None") });
                }
                // A stored code that is not among the fourteen, such as one that only
                // OperationType could produce, has no matching entry here.
                return entries;
            }
        }
        /// <summary>
        /// 操作类型
        /// </summary>
        public List<StringEntry> OperationType
        {
            // Holds four codes only. "IN" and the other ActivityType codes after TEMPORARY have no
            // entry here, so a record carrying one of them matches nothing in this list.
            get {
                // None of the four keys ends with its stored code (REORDER is shown through
                // ChangeOrder, DISTORY through Destruction), so the key cannot be built from the
                // Value. The pairing written here is the only link between them.
                var entries = new []
                {
                    new StringEntry
                    {
                        // The stored value "BACK" is shown through the key ending in "return".
                        // Value and key do not share a spelling here.
                        Value = "BACK",
                        Name = Proxy.Language.Get("Lang.Enum.OperationType.return"),
                    },
                    new StringEntry
                    {
                        Value = "REORDER",
                        Name = Proxy.Language.Get("Lang.Enum.OperationType.ChangeOrder"),
                    },
                    new StringEntry
                    {
                        Value = "DISTORY",
                        Name = Proxy.Language.Get("Lang.Enum.OperationType.Destruction"),
                    },
                    new StringEntry
                    {
                        Value = "TEMPORARY",
                        Name = Proxy.Language.Get("Lang.Enum.OperationType.TemporaryStorage"),
                    }
                }.ToList();
                // With Optional true, "BACK" moves from index 0 to index 1 and "TEMPORARY" ends at
                // index 4.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Five entries come back with Optional true and four without it.
                return entries;
            }
        }
        /// <summary>
        /// 分摊方式
        /// </summary>
        public List<StringEntry> ApportionType
        {
            // Four lowercase string values. Each key ends with the same lowercase word as its
            // Value, for example Value "pieces" uses the key ending in ".pieces".
            get {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // The order written here, order then pieces then weight then amount, is
                        // the display order. Nothing sorts the entries afterwards.
                        Value = "order",
                        Name = Proxy.Language.Get("Lang.Enum.ApportionType.order"),
                    },
                    new StringEntry
                    {
                        Value = "pieces",
                        Name = Proxy.Language.Get("Lang.Enum.ApportionType.pieces"),
                    },
                    new StringEntry
                    {
                        Value = "weight",
                        Name = Proxy.Language.Get("Lang.Enum.ApportionType.weight"),
                    },
                    new StringEntry
                    {
                        Value = "amount",
                        Name = Proxy.Language.Get("Lang.Enum.ApportionType.amount"),
                    }
                }.ToList();
                // With Optional true, "order" sits at index 1 and "amount" at index 4.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The Value strings are the data a bound control saves, so changing their case or
                // spelling changes what gets stored.
                return entries;
            }
        }
        /// <summary>
        /// 退赔款类型
        /// </summary>
        public List<StringEntry> CompesationType
        {
            // Ten entries: the first three take their text from the Compesation key group and the
            // last seven from the Indemnity group.
            get {
               // The stored values are Chinese text with a hyphen inside, and all ten are
               // different. A comparison against a saved record has to use the same characters
               // exactly, hyphen included.
               var entries = new[]
                {
                    new StringEntry
                    {
                        // The first three entries use the Compesation key group and the rest use
                        // the Indemnity group, while all of them stay in one list.
                        Value = "退款-其他",
                        Name =Proxy.Language.Get("Lang.Enum.Compesation.Other")
                    },
                    new StringEntry
                    {
                        Value = "退款-主营",
                        Name = Proxy.Language.Get("Lang.Enum.Compesation.Main")
                    },
                    new StringEntry
                    {
                        Value = "退款-非主营",
                        Name = Proxy.Language.Get("Lang.Enum.Compesation.NonMain")
                    },
                    new StringEntry
                    {
                        Value = "赔款-丢件",
                        Name = Proxy.Language.Get("Lang.Enum.Indemnity.Lost")
                    },
                    new StringEntry
                    {
                        Value = "赔款-破损",
                        Name = Proxy.Language.Get("Lang.Enum.Indemnity.Damaged")
                    },
                    new StringEntry
                    {
                        Value = "赔款-延误",
                        Name = Proxy.Language.Get("Lang.Enum.Indemnity.Delay")
                    },
                    new StringEntry
                    {
                        Value = "赔款-退运",
                        Name = Proxy.Language.Get("Lang.Enum.Indemnity.ReturnShipping")
                    },
                    new StringEntry
                    {
                        Value = "赔款-其他",
                        Name = Proxy.Language.Get("Lang.Enum.Indemnity.Other")
                    },
                    new StringEntry
                    {
                        Value = "赔款-仓库操作失误",
                        Name = Proxy.Language.Get("Lang.Enum.Indemnity.WarehouseOperationError")
                    },
                    new StringEntry
                    {
                        Value = "赔款-1103",
                        Name = Proxy.Language.Get("Lang.Enum.Indemnity.1103")
                    }
                }.ToList();
                // With Optional true the list holds eleven entries, and the first Compesation
                // entry moves to index 1.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The last entry's key ends in the number 1103, while its Value is the Chinese
                // text containing that number. The two strings are not the same.
                return entries;
            }
        }
        /// <summary>
        /// 组织类型
        /// </summary>
        public List<IntEntry> OrganizationType
        {
            // Three entries with values 1, 2 and 3 in rising order, each key ending with its
            // number.
            get {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // No entry has Value 0. With Optional true, the none entry at index 0 is
                        // followed by Values 1, 2 and 3 at indexes 1, 2 and 3, so each index
                        // equals its Value.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.OrganizationType.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Enum.OrganizationType.2")
                    },
                    new IntEntry
                    {
                        Value = 3,
                        Name = Proxy.Language.Get("Lang.Enum.OrganizationType.3")
                    }
                }.ToList();
                // Without Optional, Value 1 is at index 0, so index and Value differ by one.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Each read builds the three texts again, so a language change through
                // Proxy.Language shows up on the next read.
                return entries;
            }
        }
        /// <summary>
        /// 状态
        /// </summary>
        public List<IntEntry> Status
        {
            // Lists 0 before 1 and reads its text from the Lang.Status.Default keys. PayStatus
            // uses the same two keys, so both lists show the same wording for the same number.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true, Value 0 is at index 1 and Value 1 at index 2.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Status.Default.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.Default.1")
                    }
                }.ToList();
                // The none entry is the only entry without a Value set, which tells it apart from
                // the real Value 0 entry below it.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two entries come back without Optional and three with it.
                return entries;
            }
        }
        /// <summary>
        /// 业务记录
        /// </summary>
        public List<StringEntry> BusinessRecord
        {
            // Two string values, "Record" and "NoRecord", and each key ends with the same word as
            // its Value.
            get
            {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // "Record" comes first because it is first in the array literal. The
                        // returned list keeps the order written here.
                        Value = "Record",
                        Name = Proxy.Language.Get("Lang.Enum.BusinessRecord.Record")
                    },
                    new StringEntry
                    {
                        Value = "NoRecord",
                        Name = Proxy.Language.Get("Lang.Enum.BusinessRecord.NoRecord")
                    }
                }.ToList();
                // With Optional true, "Record" moves to index 1 and "NoRecord" to index 2.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The values are mixed-case words, so a saved value must match "Record" or
                // "NoRecord" exactly to find its entry.
                return entries;
            }
        }

        #region 费用页面使用
        /// <summary>
        /// 支付状态
        /// </summary>
        public List<IntEntry> PayStatus
        {
            // Built like Status with the same Default keys, but as a separate property. Editing
            // the entries of one property does not change the other.
            get
            {
                // The two entries are 0 then 1, the same pair and order as Status.
                var entries = new[]
                {
                    new IntEntry
                    {
                        // Value 0 gets the Default.0 text, the same text Status shows for 0.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Status.Default.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.Default.1")
                    }
                }.ToList();
                // With Optional true the list has three entries and Value 1 ends at index 2.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // A new list is returned on every read, so the caller can bind or change it
                // freely.
                return entries;
            }
        }
        #endregion

        /// <summary>
        /// 问题件类型
        /// </summary>
        public List<IntEntry> QuestionType
        {
            // This is the only getter here that runs a query, so each read sends one query through
            // Proxy.DataRequest and, with Optional true, also fetches the none text.
            get {
                // The query returns each distinct o.type from t_order_check as Name, with a
                // constant empty string aliased as value. The rows depend on what the table holds
                // at that moment, and their order is whatever the database returns because the
                // query has no ORDER BY.
                var entries = Proxy.DataRequest.QueryList<IntEntry>("select distinct(o.type) Name,'' value from t_order_check o", null);
                // Copying to a List makes the result support Insert for the optional none entry.
                var entrie = entries.ToList();
                // The Optional check runs on the copied list, so the database result itself is not
                // changed.
                if (Optional)
                {
                    // The none entry is added after the query, so it comes first even when the
                    // query returns no rows.
                    entrie.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // If the query yields no rows, ToList gives an empty list. With Optional true the
                // caller then gets a list whose only entry is the none entry.
                return entrie;
            }
        }
        /// <summary>
        /// 异常订单处理状态
        /// </summary>
        public List<IntEntry> OrderCheckStatus
        {
            // Two entries, 0 then 1, with text from the Lang.Status.OrderCheck keys.
            get
            {
                // The Status group is used here rather than the Enum group, the same group as
                // Status and OrderReturnStatus.
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true, Value 0 moves to index 1 and Value 1 to index 2.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Status.OrderCheck.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.OrderCheck.1")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional at the moment of the read.
                return entries;
            }
        }
        /// <summary>
        /// 是否为问题件
        /// </summary>
        public List<IntEntry> IsQuestion
        {
            // Two entries, 0 then 1, with text from the Lang.Status.IsQuestion keys. Each key ends
            // with its number.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // Value 0 comes first, so with Optional false a control showing the first
                        // entry shows the 0 text.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Status.IsQuestion.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.IsQuestion.1")
                    }
                }.ToList();
                // With Optional true the none entry goes in front of the 0 entry, so the two can
                // be told apart by Value only if the unset Value differs from 0.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Language.Get runs two or three times per read, once for each entry in the
                // result.
                return entries;
            }
        }
        /// <summary>
        /// 退件订单处理状态
        /// </summary>
        public List<IntEntry> OrderReturnStatus
        {
            // Four entries with values 0 to 3 without gaps, each key under Lang.Status.OrderReturn
            // ending with its number.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional false each index equals its Value. With Optional true
                        // Value 0 moves to index 1 and Value 3 to index 4.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Status.OrderReturn.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.OrderReturn.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Status.OrderReturn.2")
                    },
                    new IntEntry
                    {
                        Value = 3,
                        Name = Proxy.Language.Get("Lang.Status.OrderReturn.3")
                    }
                }.ToList();
                // The none entry raises the count from four to five.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The result keeps rising numeric order after the none entry.
                return entries;
            }
        }
        /// <summary>
        /// 性别
        /// </summary>
        public List<IntEntry> Gender
        {
            // Two entries, 0 then 1, with text from the Lang.Enum.Gender keys.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true, Value 0 sits at index 1 and Value 1 at index 2.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Enum.Gender.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.Gender.1")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two entries come back without Optional and three with it.
                return entries;
            }
        }
        /// <summary>
        /// 发票类型
        /// </summary>
        public List<IntEntry> InvoiceType
        {
            // Three entries with values 1 to 3, each key under Lang.Enum.InvoiceType ending with
            // its number.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // No entry has Value 0. With Optional true, each of the three entries sits
                        // at the index equal to its Value.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.InvoiceType.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Enum.InvoiceType.2")
                    },
                    new IntEntry
                    {
                        Value = 3,
                        Name = Proxy.Language.Get("Lang.Enum.InvoiceType.3")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Language.Get runs three or four times per read.
                return entries;
            }
        }
        /// <summary>
        /// 客户状态
        /// </summary>
        public List<IntEntry> ClientStatus
        {
            // Holds values 0 and 2 only. No entry has Value 1, so a record holding 1 matches
            // nothing in this list.
            get {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true, Value 0 is at index 1 and Value 2 is at index 2, so
                        // only the 2 entry has an index equal to its Value.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Status.Client.0")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Status.Client.2")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two entries come back without Optional and three with it.
                return entries;
            }
        }
        /// <summary>
        /// 客户来源
        /// </summary>
        public List<IntEntry> ClientSource
        {
            // Three entries with values 1 to 3, each key under Lang.Enum.ClientSource ending with
            // its number.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true, each index from 1 to 3 holds the entry with that
                        // Value.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.ClientSource.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Enum.ClientSource.2")
                    },
                    new IntEntry
                    {
                        Value = 3,
                        Name = Proxy.Language.Get("Lang.Enum.ClientSource.3")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The list has three or four entries, depending on Optional at the time of the
                // read.
                return entries;
            }
        }
        /// <summary>
        /// 客户类型
        /// </summary>
        public List<StringEntry> ClientType
        {
            // Two uppercase string values, each paired with a key that ends with the same
            // uppercase word.
            get
            {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // "INDIVIDUAL" is listed before "COMPANY", and that is the order a bound
                        // control shows.
                        Value = "INDIVIDUAL",
                        Name = Proxy.Language.Get("Lang.Enum.ClientType.INDIVIDUAL")
                    },
                    new StringEntry
                    {
                        Value = "COMPANY",
                        Name = Proxy.Language.Get("Lang.Enum.ClientType.COMPANY")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // A saved value must match the uppercase spelling exactly to find its entry.
                return entries;
            }
        }
        /// <summary>
        /// 计费模式
        /// </summary>
        public List<StringEntry> BillingMode
        {
            // Five uppercase string values, each key under Lang.Enum.BillingMode ending with the
            // same text as the Value.
            get {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // "HALF-MONTH" keeps its hyphen in both Value and key, so the hyphen is
                        // part of the stored value.
                        Value = "CASH",
                        Name = Proxy.Language.Get("Lang.Enum.BillingMode.CASH")
                    },
                    new StringEntry
                    {
                        Value = "DAY",
                        Name = Proxy.Language.Get("Lang.Enum.BillingMode.DAY")
                    },
                    new StringEntry
                    {
                        Value = "WEEKLY",
                        Name = Proxy.Language.Get("Lang.Enum.BillingMode.WEEKLY")
                    },
                    new StringEntry
                    {
                        Value = "HALF-MONTH",
                        Name = Proxy.Language.Get("Lang.Enum.BillingMode.HALF-MONTH")
                    },
                    new StringEntry
                    {
                        Value = "MONTHLY",
                        Name = Proxy.Language.Get("Lang.Enum.BillingMode.MONTHLY")
                    }
                }.ToList();
                // With Optional true, "CASH" moves to index 1 and "MONTHLY" ends at index 5.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Six entries come back with Optional true and five without it.
                return entries;
            }
        }
        /// <summary>
        /// 体积
        /// </summary>
        public List<IntEntry> VolumetricType
        {
            // Two entries, 0 then 1, with text from the Lang.Enum.VolumetricType keys.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true, Value 0 is at index 1, directly under the none
                        // entry.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricType.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricType.1")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// 体积除数
        /// </summary>
        public List<IntEntry> VolumetricMethod
        {
            // Ten entries from 3000 to 12000 in steps of 1000, listed in rising order.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // Value holds the plain number, while the key adds a ÷ sign before the
                        // same number. Code reading Value gets 3000, not the key text.
                        Value =3000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷3000")
                    },
                    new IntEntry
                    {
                        Value = 4000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷4000")
                    },
                    new IntEntry
                    {
                        Value = 5000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷5000")
                    },
                    new IntEntry
                    {
                        Value = 6000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷6000")
                    },
                    new IntEntry
                    {
                        Value = 7000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷7000")
                    },
                    new IntEntry
                    {
                        Value = 8000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷8000")
                    },
                    new IntEntry
                    {
                        Value = 9000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷9000")
                    },
                    new IntEntry
                    {
                        Value = 10000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷10000")
                    },
                    new IntEntry
                    {
                        Value = 11000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷11000")
                    },
                    new IntEntry
                    {
                        Value = 12000,
                        Name = Proxy.Language.Get("Lang.Enum.VolumetricMethod.÷12000")
                    }
                }.ToList();
                // With Optional true, 3000 sits at index 1 and 12000 at index 10, eleven entries
                // in all.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Language.Get runs ten times per read, or eleven times with Optional true.
                return entries;
            }
        }
        /// <summary>
        /// 用户状态
        /// </summary>
        public List<IntEntry> UserStatus
        {
            // Two entries, 1 then 2, with text from the Lang.Status.User keys.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // No entry has Value 0. With Optional true, index 1 holds Value 1 and
                        // index 2 holds Value 2.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.User.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Status.User.2")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// 定价类型
        /// </summary>
        public List<IntEntry> PriceType
        {
            // Four entries written as 0, 1, 3, 2, so 3 appears before 2 and the display order is
            // not numeric.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional false, index 2 holds Value 3 and index 3 holds Value 2.
                        // Looking entries up by position instead of by Value would swap those two.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Enum.PriceType.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.PriceType.1")
                    },
                    new IntEntry
                    {
                        Value = 3,
                        Name = Proxy.Language.Get("Lang.Enum.PriceType.3")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Enum.PriceType.2")
                    }
                }.ToList();
                // With Optional true every entry moves up one place, so Value 2 ends at index 4.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Nothing sorts the list before it is returned, so the written order reaches the
                // bound control unchanged.
                return entries;
            }
        }
        /// <summary>
        /// 日期类型
        /// </summary>
        public List<StringEntry> DateType {
            // Three Chinese string values whose text keys sit directly under Lang, outside any
            // Enum group.
            get {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // The key names do not follow the stored values, so the pairing written
                        // here is the only link between each Value and its text.
                        Value = "业务日期",
                        Name = Proxy.Language.Get("Lang.BusinessDate")
                    },
                    new StringEntry
                    {
                        Value = "出库日期",
                        Name = Proxy.Language.Get("Lang.EntryAndExitDate")
                    },
                    new StringEntry
                    {
                        Value = "签收日期",
                        Name = Proxy.Language.Get("Lang.SignDate")
                    }
                }.ToList();
                // With Optional true the list has four entries and the first date choice moves to
                // index 1.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // A saved value must match the Chinese text exactly to find its entry.
                return entries;
            }
        }
        /// <summary>
        /// 订单状态
        /// </summary>
        public List<IntEntry> OrderStatus
        {
            // Fifteen entries in rising order: 10 to 12, 20 to 22, 30, 41 to 45, then 50, 60 and
            // 70.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // Each key under Lang.Status.Order ends with the entry's number, so a new
                        // status needs a matching key.
                        Value = 10,
                        Name = Proxy.Language.Get("Lang.Status.Order.10")
                    },
                    new IntEntry
                    {
                        Value = 11,
                        Name = Proxy.Language.Get("Lang.Status.Order.11")
                    },
                    new IntEntry
                    {
                        Value = 12,
                        Name = Proxy.Language.Get("Lang.Status.Order.12")
                    },
                    new IntEntry
                    {
                        Value = 20,
                        Name = Proxy.Language.Get("Lang.Status.Order.20")
                    },
                    new IntEntry
                    {
                        Value = 21,
                        Name = Proxy.Language.Get("Lang.Status.Order.21")
                    },
                    new IntEntry
                    {
                        Value = 22,
                        Name = Proxy.Language.Get("Lang.Status.Order.22")
                    },
                    new IntEntry
                    {
                        Value = 30,
                        Name = Proxy.Language.Get("Lang.Status.Order.30")
                    },
                    new IntEntry
                    {
                        Value = 41,
                        Name = Proxy.Language.Get("Lang.Status.Order.41")
                    },
                    new IntEntry
                    {
                        Value = 42,
                        Name = Proxy.Language.Get("Lang.Status.Order.42")
                    },
                    new IntEntry
                    {
                        Value = 43,
                        Name = Proxy.Language.Get("Lang.Status.Order.43")
                    },
                    new IntEntry
                    {
                        Value = 44,
                        Name = Proxy.Language.Get("Lang.Status.Order.44")
                    },
                    new IntEntry
                    {
                        Value = 45,
                        Name = Proxy.Language.Get("Lang.Status.Order.45")
                    },
                    new IntEntry
                    {
                        Value = 50,
                        Name = Proxy.Language.Get("Lang.Status.Order.50")
                    },
                    new IntEntry
                    {
                        Value = 60,
                        Name = Proxy.Language.Get("Lang.Status.Order.60")
                    },
                    new IntEntry
                    {
                        Value = 70,
                        Name = Proxy.Language.Get("Lang.Status.Order.70")
                    }
                }.ToList();
                // With Optional true, 10 sits at index 1 and 70 at index 15, sixteen entries in
                // all.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Language.Get runs fifteen or sixteen times for one read.
                return entries;
            }
        }
        /// <summary>
        /// 订单揽收状态判定规则
        /// </summary>
        public List<IntEntry> OrderCollectionStatus
        {
            // Two entries, 1 then 2, with text from the Lang.Status.OrderCollection keys.
            get {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // No entry has Value 0. With Optional true, each index equals its Value.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.OrderCollection.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Status.OrderCollection.2")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// This list never adds the none entry. Optional has no effect here, and the list always
        /// has exactly two entries.
        /// </summary>
        public List<IntEntry> PaymentMethod {
            // A caller that expects index 0 to be the none entry gets the Value 0 entry at index 0
            // here, whatever Optional holds.
            get {
                // The list goes straight back from ToList because no later step changes it.
                return new[]
                {
                    new IntEntry
                    {
                        // Value 0 is first and Value 1 second, each key under
                        // Lang.Enum.PaymentMethod ending with its number.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.Enum.PaymentMethod.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.PaymentMethod.1")
                    }
                }.ToList();
            }
        }
        /// <summary>
        /// 操作类型
        /// </summary>
        public List<IntEntry> InputType {
            // Six entries with values 1, 2, 3, 5, 6 and 7. No entry has 4, so a record holding 4
            // matches nothing here.
            get {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // The keys use the Lang.Type prefix rather than Lang.Enum. Each key ends
                        // with the entry's number.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Type.InputType.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Type.InputType.2")
                    },
                    new IntEntry
                    {
                        Value = 3,
                        Name = Proxy.Language.Get("Lang.Type.InputType.3")
                    },
                    new IntEntry
                    {
                        Value = 5,
                        Name = Proxy.Language.Get("Lang.Type.InputType.5")
                    },
                    new IntEntry
                    {
                        Value = 6,
                        Name = Proxy.Language.Get("Lang.Type.InputType.6")
                    },
                    new IntEntry
                    {
                        Value = 7,
                        Name = Proxy.Language.Get("Lang.Type.InputType.7")
                    }
                }.ToList();
                // With Optional true, Values 1 to 3 sit at indexes 1 to 3, but Value 5 is at index
                // 4 and Value 7 at index 6.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Six or seven entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// 轨迹状态
        /// </summary>
        public List<IntEntry> TrackStatus {
            // Twenty-nine entries in rising order from 21 to 99. Every tens group from the
            // twenties to the seventies ends with a value ending in 9, and the nineties end with
            // 98 and 99.
            get {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // No value lines up with its position, so entries must be found by Value.
                        // For example, with Optional false Value 21 is at index 0 and Value 99 at
                        // index 28.
                        Value = 21,
                        Name =  Proxy.Language.Get("Lang.Status.Track.21")
                    },
                    new IntEntry
                    {
                        Value = 22,
                        Name =  Proxy.Language.Get("Lang.Status.Track.22")
                    },
                    new IntEntry
                    {
                        Value = 23,
                        Name =  Proxy.Language.Get("Lang.Status.Track.23")
                    },
                    new IntEntry
                    {
                        Value = 29,
                        Name =  Proxy.Language.Get("Lang.Status.Track.29")
                    },
                    new IntEntry
                    {
                        Value = 30,
                        Name =  Proxy.Language.Get("Lang.Status.Track.30")
                    },
                    new IntEntry
                    {
                        Value = 31,
                        Name =  Proxy.Language.Get("Lang.Status.Track.31")
                    },
                    new IntEntry
                    {
                        Value = 32,
                        Name =  Proxy.Language.Get("Lang.Status.Track.32")
                    },
                    new IntEntry
                    {
                        Value = 39,
                        Name =  Proxy.Language.Get("Lang.Status.Track.39")
                    },
                    new IntEntry
                    {
                        Value = 40,
                        Name =  Proxy.Language.Get("Lang.Status.Track.40")
                    },
                    new IntEntry
                    {
                        Value = 41,
                        Name =  Proxy.Language.Get("Lang.Status.Track.41")
                    },
                    new IntEntry
                    {
                        Value = 42,
                        Name =  Proxy.Language.Get("Lang.Status.Track.42")
                    },
                    new IntEntry
                    {
                        Value = 43,
                        Name =  Proxy.Language.Get("Lang.Status.Track.43")
                    },
                    new IntEntry
                    {
                        Value = 44,
                        Name =  Proxy.Language.Get("Lang.Status.Track.44")
                    },
                    new IntEntry
                    {
                        Value = 49,
                        Name =  Proxy.Language.Get("Lang.Status.Track.49")
                    },
                    new IntEntry
                    {
                        Value = 60,
                        Name =  Proxy.Language.Get("Lang.Status.Track.60")
                    },
                    new IntEntry
                    {
                        Value = 61,
                        Name =  Proxy.Language.Get("Lang.Status.Track.61")
                    },
                    new IntEntry
                    {
                        Value = 62,
                        Name =  Proxy.Language.Get("Lang.Status.Track.62")
                    },
                    new IntEntry
                    {
                        Value = 63,
                        Name =  Proxy.Language.Get("Lang.Status.Track.63")
                    },
                    new IntEntry
                    {
                        Value = 69,
                        Name =  Proxy.Language.Get("Lang.Status.Track.69")
                    },
                    new IntEntry
                    {
                        Value = 71,
                        Name =  Proxy.Language.Get("Lang.Status.Track.71")
                    },
                    new IntEntry
                    {
                        Value = 72,
                        Name =  Proxy.Language.Get("Lang.Status.Track.72")
                    },
                    new IntEntry
                    {
                        Value = 73,
                        Name =  Proxy.Language.Get("Lang.Status.Track.73")
                    },
                    new IntEntry
                    {
                        Value = 74,
                        Name =  Proxy.Language.Get("Lang.Status.Track.74")
                    },
                    new IntEntry
                    {
                        Value = 79,
                        Name =  Proxy.Language.Get("Lang.Status.Track.79")
                    },
                    new IntEntry
                    {
                        Value = 91,
                        Name =  Proxy.Language.Get("Lang.Status.Track.91")
                    },
                    new IntEntry
                    {
                        Value = 92,
                        Name =  Proxy.Language.Get("Lang.Status.Track.92")
                    },
                    new IntEntry
                    {
                        Value = 93,
                        Name =  Proxy.Language.Get("Lang.Status.Track.93")
                    },
                    new IntEntry
                    {
                        Value = 98,
                        Name =  Proxy.Language.Get("Lang.Status.Track.98")
                    },
                    new IntEntry
                    {
                        Value = 99,
                        Name =  Proxy.Language.Get("Lang.Status.Track.99")
                    }
                }.ToList();
                // With Optional true the list holds thirty entries, and Language.Get runs thirty
                // times for that read.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The keys under Lang.Status.Track each end with the entry's number. The keys only
                // match if the numbers stay the same.
                return entries;
            }
        }
        /// <summary>
        /// 标签类型
        /// </summary>
        public List<StringEntry> LabelType {
            // Four uppercase string values. The keys use the Lang.Enum.Label group, and each key
            // ends with the same text as its Value.
            get {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // "MAIN_ORDER" keeps its underscore in both Value and key.
                        Value = "ORDER",
                        Name = Proxy.Language.Get("Lang.Enum.Label.ORDER")
                    },
                    new StringEntry
                    {
                        Value = "PICKING",
                        Name = Proxy.Language.Get("Lang.Enum.Label.PICKING")
                    },
                    new StringEntry
                    {
                        Value = "INVOICE",
                        Name = Proxy.Language.Get("Lang.Enum.Label.INVOICE")
                    },
                    new StringEntry
                    {
                        Value = "MAIN_ORDER",
                        Name = Proxy.Language.Get("Lang.Enum.Label.MAIN_ORDER")
                    }
                }.ToList();
                // With Optional true, "ORDER" moves to index 1 and "MAIN_ORDER" to index 4.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Four or five entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// The stored values 0, 1 and 2 map to general keys that sit outside any Enum group.
        /// </summary>
        public List<IntEntry> GoodsType
        {
            // Three entries with values 0 to 2, listed in rising order.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true they occupy indexes 1 to 3, each one place above its
                        // Value.
                        Value = 0,
                        Name = Proxy.Language.Get("Lang.File")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Package")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Backpack")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Language.Get runs three or four times per read.
                return entries;
            }
        }

        /// <summary>
        /// Lists the send states 1 and 2 with text from keys under
        /// Lang.Status.SiteForwarding.SendStatus. ReceiveStatus and ReceiveResult below use the
        /// same two values under sibling key groups.
        /// </summary>
        public List<IntEntry> SendStatus
        {
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // No entry has Value 0. With Optional true, index 1 holds Value 1 and
                        // index 2 holds Value 2.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.SiteForwarding.SendStatus.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Status.SiteForwarding.SendStatus.2")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }

        /// <summary>
        /// Has the same values 1 and 2 as SendStatus, but its keys sit under ReceiveStatus. A
        /// stored 1 shows different text depending on which list a control binds to.
        /// </summary>
        public List<IntEntry> ReceiveStatus
        {
            get {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // Each key ends with its number, so the pairing stays the same if the two
                        // entries are reordered.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.SiteForwarding.ReceiveStatus.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Status.SiteForwarding.ReceiveStatus.2")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional at the time of the read.
                return entries;
            }
        }
        /// <summary>
        /// A third pair of values 1 and 2 under the SiteForwarding group, with text from the
        /// ReceiveResult keys.
        /// </summary>
        public List<IntEntry> ReceiveResult
        {
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true each index equals its Value, because the none entry
                        // takes index 0.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.SiteForwarding.ReceiveResult.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Status.SiteForwarding.ReceiveResult.2")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The list is built fresh here like its two sibling lists, so the three share no
                // entries.
                return entries;
            }
        }

        /// <summary>
        /// The stored values are type names such as "Date" and "Text". Their keys are in the
        /// Lang.Enum.InputType group, the same group name as InputType, which uses the Lang.Type
        /// prefix.
        /// </summary>
        public List<StringEntry> InputDataType
        {
            // Six string values in alphabetical order: Date, Dictionary, Enum, In, Number and
            // Text.
            get
            {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // Each key ends with the same word as its Value, so a saved type name can
                        // be turned back into its key by adding the prefix.
                        Value = "Date",
                        Name = Proxy.Language.Get("Lang.Enum.InputType.Date")
                    },
                    new StringEntry
                    {
                        Value = "Dictionary",
                        Name = Proxy.Language.Get("Lang.Enum.InputType.Dictionary")
                    },
                    new StringEntry
                    {
                        Value = "Enum",
                        Name = Proxy.Language.Get("Lang.Enum.InputType.Enum")
                    },
                    new StringEntry
                    {
                        Value = "In",
                        Name = Proxy.Language.Get("Lang.Enum.InputType.In")
                    },
                    new StringEntry
                    {
                        Value = "Number",
                        Name = Proxy.Language.Get("Lang.Enum.InputType.Number")
                    },
                    new StringEntry
                    {
                        Value = "Text",
                        Name = Proxy.Language.Get("Lang.Enum.InputType.Text")
                    }
                }.ToList();
                // With Optional true, "Date" moves to index 1 and "Text" to index 6.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Six or seven entries come back, depending on Optional.
                return entries;
            }
        }

        /// <summary>
        /// The values are digits kept as strings. Comparing them with an integer field needs a
        /// conversion, because "0" and 0 are not equal.
        /// </summary>
        public List<StringEntry> PaymentType
        {
            // Keys are named with words such as Cash and Transfer, while the Values are the digits
            // "0" to "4". The pairing written here is the only map between them.
            get
            {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // With Optional false each index equals the number in its Value string, so
                        // "0" is at index 0 and "4" at index 4.
                        Value = "0",
                        Name = Proxy.Language.Get("Lang.Enum.PaymentType.Cash")
                    },
                    new StringEntry
                    {
                        Value = "1",
                        Name = Proxy.Language.Get("Lang.Enum.PaymentType.Transfer")
                    },
                    new StringEntry
                    {
                        Value = "2",
                        Name = Proxy.Language.Get("Lang.Enum.PaymentType.Network")
                    },
                    new StringEntry
                    {
                        Value = "3",
                        Name = Proxy.Language.Get("Lang.Enum.PaymentType.WriteOff")
                    },
                    new StringEntry
                    {
                        Value = "4",
                        Name = Proxy.Language.Get("Lang.Enum.PaymentType.Other")
                    }
                }.ToList();
                // With Optional true every entry moves up one place, so "0" is at index 1.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Five or six entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// These are string values "0" and "1", not the IntEntry values used by PayStatus.
        /// </summary>
        public List<StringEntry> PaymentStatus
        {
            // Two entries, "0" then "1", with text from the Lang.Status.PaymentStatus keys.
            get
            {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // With Optional true, "0" sits at index 1 and "1" at index 2.
                        Value = "0",
                        Name = Proxy.Language.Get("Lang.Status.PaymentStatus.0")
                    },
                    new StringEntry
                    {
                        Value = "1",
                        Name = Proxy.Language.Get("Lang.Status.PaymentStatus.1")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// 账单状态
        /// </summary>
        public List<StringEntry> BillStatus {
            // Four string values in the order "0", "100", "1", "2". The list keeps that written
            // order, so "100" shows second.
            get {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // Each key under Lang.Status.BillStatus ends with the Value text,
                        // including the three-digit "100".
                        Value = "0",
                        Name = Proxy.Language.Get("Lang.Status.BillStatus.0")
                    },
                    new StringEntry
                    {
                        Value = "100",
                        Name = Proxy.Language.Get("Lang.Status.BillStatus.100")
                    },
                    new StringEntry
                    {
                        Value = "1",
                        Name = Proxy.Language.Get("Lang.Status.BillStatus.1")
                    },
                    new StringEntry
                    {
                        Value = "2",
                        Name = Proxy.Language.Get("Lang.Status.BillStatus.2")
                    }
                }.ToList();
                // With Optional true, "0" is at index 1 and "2" ends at index 4.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Four or five entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// 以前的账单状态
        /// </summary>
        public List<StringEntry> TostBillStatus {
            // Two string values, "1" and "2". The "1" entry reads the same key as the BillStatus
            // "1" entry, and the "2" entry reads its text from the Lang.Status.SBillStatus group.
            get {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // Because of that shared key, a stored "1" shows the same text here as in
                        // BillStatus.
                        Value = "1",
                        Name = Proxy.Language.Get("Lang.Status.BillStatus.1")
                    },
                    new StringEntry
                    {
                        Value = "2",
                        Name = Proxy.Language.Get("Lang.Status.SBillStatus.2")
                    }
                }.ToList();
                // With Optional true, "1" moves to index 1 and "2" to index 2.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// 匹配方式
        /// </summary>
        public List<StringEntry> MatchingMethod {
            // Three string values "0" to "2" whose text keys sit directly under Lang, outside any
            // Enum or Status group.
            get {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // The keys name what is matched, not the digit, so the pairing written
                        // here is the only map from a stored digit to its text.
                        Value = "0",
                        Name = Proxy.Language.Get("Lang.WaybillNumber")
                    },
                    new StringEntry
                    {
                        Value = "1",
                        Name = Proxy.Language.Get("Lang.TransportNumber")
                    },
                    new StringEntry
                    {
                        Value = "2",
                        Name = Proxy.Language.Get("Lang.ReferenceNo")
                    }
                }.ToList();
                // With Optional true, "0" is at index 1 and "2" at index 3.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Three or four entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// This has string values "1" and "2". Like the other lists, it adds the none entry first
        /// when Optional is set.
        /// </summary>
        public List<StringEntry> BillType {
            // Both keys sit directly under Lang and are named by words, so neither key contains
            // its stored digit.
            get {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // With Optional false, "1" is at index 0. With Optional true, "1" is at
                        // index 1 and "2" at index 2.
                        Value = "1",
                        Name = Proxy.Language.Get("Lang.MonthlyAndWeeklyBill")
                    },
                    new StringEntry
                    {
                        Value = "2",
                        Name = Proxy.Language.Get("Lang.ExCreditsBill")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// 费用类别
        /// </summary>
        public List<StringEntry> CostCategory {
            // Always two entries, because no Optional branch exists here.
            get {
                return new[]
                {
                    new StringEntry
                    {
                        // Value holds the language key itself. A saved value such as
                        // "Lang.Enum.CostCategory.0" can be passed to Proxy.Language.Get again to
                        // show the same text that Name holds here.
                        Value = "Lang.Enum.CostCategory.0",
                        Name = Proxy.Language.Get("Lang.Enum.CostCategory.0")
                    },
                    new StringEntry
                    {
                        Value = "Lang.Enum.CostCategory.1",
                        Name = Proxy.Language.Get("Lang.Enum.CostCategory.1")
                    }
                }.ToList();
            }
        }
        /// <summary>
        /// 计费类型
        /// </summary>
        public List<StringEntry> CostLableType {
            // Always exactly one entry with Value "1", because there is no Optional branch. A
            // drop-down bound here offers a single choice.
            get {
                return new[]
                {
                    new StringEntry
                    {
                        // The key under Lang.Enum.CostLableType ends with the same digit as the
                        // Value.
                        Value = "1",
                        Name = Proxy.Language.Get("Lang.Enum.CostLableType.1")
                    }
                }.ToList();
            }
        }
        /// <summary>
        /// 操作来源
        /// </summary>
        public List<StringEntry> TrackingSource
        {
            // Two string values, "PROVIDER" in uppercase and "System" in mixed case. A saved value
            // must match that case exactly to find its entry.
            get
            {
                var entries = new[]
                {
                    new StringEntry
                    {
                        // Each key under Lang.Status.TrackingItem ends with exactly the Value
                        // text, case included.
                        Value = "PROVIDER",
                        Name = Proxy.Language.Get("Lang.Status.TrackingItem.PROVIDER")
                    },
                    new StringEntry
                    {
                        Value = "System",
                        Name = Proxy.Language.Get("Lang.Status.TrackingItem.System")
                    }
                }.ToList();
                // With Optional true, "PROVIDER" moves to index 1 and "System" to index 2.
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// 来源
        /// </summary>
        public List<StringEntry> Source
        {
            // Two string values, "System" and "CLIENT". "System" is spelled the same as in
            // TrackingSource but reads its text from the Lang.Enum.Source group.
            get {
                var entries = new[]
                {
                    new StringEntry {
                        // Each key ends with the same text as its Value, so the same stored
                        // "System" can show different wording in the two lists.
                        Value = "System",
                        Name = Proxy.Language.Get("Lang.Enum.Source.System")
                    },
                    new StringEntry {
                        Value = "CLIENT",
                        Name = Proxy.Language.Get("Lang.Enum.Source.CLIENT")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new StringEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// The stored values are 1 and 2, with no 0 entry. When Optional is set, the none entry is
        /// the only one without a Value.
        /// </summary>
        public List<IntEntry> OrderCancelStatus
        {
            // Each read calls Language.Get twice, or three times with Optional true, and the text
            // keys end with the stored numbers 1 and 2.
            get
            {
                var entries = new[]
                {
                    new IntEntry
                    {
                        // With Optional true each index equals its Value, because the none entry
                        // holds index 0.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.OrderCancelStatus.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Enum.OrderCancelStatus.2")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // The result holds two or three entries, built fresh on every read.
                return entries;
            }
        }
        /// <summary>
        /// Lists three pickup states, values 0 to 2, with text from the Lang.Status.Pickup keys,
        /// each key ending with its number.
        /// </summary>
        public List<IntEntry> PickUpStatus
        {
            get
            {
                var entries = new[]
                {
                   new IntEntry
                    {
                        // With Optional false each index equals its Value. With Optional true
                        // Value 0 moves to index 1 and Value 2 to index 3.
                        Value = 0,
                        Name =Proxy.Language.Get("Lang.Status.Pickup.0")
                    },
                    new IntEntry
                    {
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Status.Pickup.1")
                    },
                    new IntEntry
                    {
                        Value = 2,
                        Name = Proxy.Language.Get("Lang.Status.Pickup.2")
                    }
                }.ToList();
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Three or four entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// The stored values run from 1 to 4 without gaps, and each key ends with its value.
        /// </summary>
        public List<IntEntry> OrderEditField
        {
            // The one-line initializers build the same kind of entries as the multi-line ones
            // elsewhere. Only the layout differs.
            get
            {
                var entries = new[]
                {
                    new IntEntry { Value = 1, Name =Proxy.Language.Get("Lang.Enum.OrderEditField.1")},
                    new IntEntry { Value = 2, Name =Proxy.Language.Get("Lang.Enum.OrderEditField.2")},
                    new IntEntry { Value = 3, Name =Proxy.Language.Get("Lang.Enum.OrderEditField.3")},
                    new IntEntry { Value = 4, Name =Proxy.Language.Get("Lang.Enum.OrderEditField.4")}
                }.ToList();
                // With Optional true, indexes 1 to 4 hold Values 1 to 4, so each index equals its
                // Value.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None")});
                }
                // Four or five entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// The stored values run from 1 to 9 without gaps, and each key ends with its value.
        /// </summary>
        public List<IntEntry> OrderQueryField
        {
            // Nine entries written one per line, each key under Lang.Enum.OrderQueryField.
            get {
                var entries = new[]
                {
                    new IntEntry { Value = 1, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.1") },
                    new IntEntry { Value = 2, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.2") },
                    new IntEntry { Value = 3, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.3") },
                    new IntEntry { Value = 4, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.4") },
                    new IntEntry { Value = 5, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.5")},
                    new IntEntry { Value = 6, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.6")},
                    new IntEntry { Value = 7, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.7")},
                    new IntEntry { Value = 8, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.8")},
                    new IntEntry { Value = 9, Name =Proxy.Language.Get("Lang.Enum.OrderQueryField.9")}
                }.ToList();
                // With Optional true, each index from 1 to 9 holds the entry with that Value. With
                // Optional false each index is one less than its Value.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Language.Get runs nine or ten times per read.
                return entries;
            }
        }
        /// <summary>
        /// The stored values are 1, 2, 3, 8 and 9, so 4 to 7 have no entry.
        /// </summary>
        public List<IntEntry> PayMethod {
            // Five entries, each key under Lang.Enum.PayMethod ending with its number.
            get {
                var entries = new[]
                {
                    new IntEntry { Value = 1, Name =Proxy.Language.Get("Lang.Enum.PayMethod.1") },
                    new IntEntry { Value = 2, Name =Proxy.Language.Get("Lang.Enum.PayMethod.2") },
                    new IntEntry { Value = 3, Name =Proxy.Language.Get("Lang.Enum.PayMethod.3") },
                    new IntEntry { Value = 8, Name =Proxy.Language.Get("Lang.Enum.PayMethod.8") },
                    new IntEntry { Value = 9, Name =Proxy.Language.Get("Lang.Enum.PayMethod.9") }
                }.ToList();
                // With Optional true, Values 1 to 3 sit at indexes 1 to 3, but Value 8 is at index
                // 4 and Value 9 at index 5.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None")});
                }
                // Five or six entries come back, depending on Optional.
                return entries;
            }
        }
        /// <summary>
        /// The stored values are 1 and 2. The text comes from the Lang.Enum.RefundState keys.
        /// </summary>
        public List<IntEntry> RefundState
        {
            // Two entries, 1 then 2, built the same way as the other two-entry lists.
            get
            {
                var entries = new[]
                {
                   new IntEntry
                   {
                        // With Optional true each index equals its Value. With Optional false
                        // Value 1 is at index 0.
                        Value = 1,
                        Name = Proxy.Language.Get("Lang.Enum.RefundState.1")
                   },
                    new IntEntry
                    {
                        Value = 2,
                        Name =  Proxy.Language.Get("Lang.Enum.RefundState.2")
                    }
                }.ToList();
                // The none text comes from the same Lang.None key as in every other list, so all
                // the lists show the same wording for it.
                if (Optional)
                {
                    entries.Insert(0, new IntEntry { Name = Proxy.Language.Get("Lang.None") });
                }
                // Two or three entries come back, depending on Optional at the moment of the read.
                return entries;
            }
        }
    }
}
