/*
 * Decides, for a bill number bound in the view, whether the bill counts as timed out, by querying
 * the database for that bill and its client's remaining credit. Convert builds one SQL statement
 * around the number, reads the result through DataRequest.QueryDictionary, and returns true when
 * the credit left is zero or the bill date has passed. Each Convert call with a non-empty number
 * runs its own query; ConvertBack is not supported.
 */
using Core.Proxy;
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace Primary.Converters
{
    public class BillingTimeoutConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToString turns null into an empty string, so null and empty bill numbers
            // both give false without touching the database.
            string billNum = Convert.ToString(value);
            if (!string.IsNullOrEmpty(billNum))
            {
                // Doubling single quotes keeps a quote in the bill number from closing the string
                // literal it is placed into below.
                string safeBillNum = billNum.Replace("'", "''");
                // Remaining amount is the client's credit limit minus the total of orders whose
                // waybill is not yet on any bill with a nonzero status, nulls counting as 0. Only
                // bills with status 1 match. Clients whose feature is 'test', in any case, are
                // left out of the join, so their remaining amount comes back null.
                string sql = $@"
                                            select cb.bill_num, cb.status, cb.bill_date, c.remaining_amount
                                              from t_client_bill cb
                                              left join (select c.id,
                                                                nvl(c.credit_limit, 0) - nvl(ob.total_amount, 0) remaining_amount
                                                           from (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                           left join (select sum(o.total_amount) total_amount,
                                                                            o.client_id
                                                                       from t_order o
                                                                      where not exists
                                                                      (select 1
                                                                               from t_client_bill b, t_client_bill_item i
                                                                              where b.id = i.bill_id
                                                                                and i.waybill_num = o.waybill_num
                                                                                and b.status <> 0)
                                                                      group by o.client_id) ob
                                                             on ob.client_id = c. id ) c
                                                on cb.client_id = c.id
                                             where cb.status=1  and cb.bill_num='{safeBillNum}'";

                var query = DataRequest.QueryDictionary(sql, true);
                if (query != null)
                {
                    // A null remaining amount is not equal to 0 and falls through to the date
                    // check.
                    if (Converter.Convert<int?>(query["REMAINING_AMOUNT"]) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        DateTime nowDay = DateTime.Today;
                        var billDate = Converter.Convert<DateTime?>(query["BILL_DATE"]);
                        // Today is midnight, so a bill dated yesterday gives true while one dated
                        // any time today gives false; a null bill date makes the lifted comparison
                        // false.
                        if (nowDay > billDate)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
