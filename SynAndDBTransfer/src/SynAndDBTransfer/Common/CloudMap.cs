/*
 * Maps each cloud table name to a SQL template that reads the matching local table, and to the
 * DataSet table name its rows are filled into. Business tables use QueryStr and ItemEx, and base
 * data tables use BaseQueryStr and BaseItemEx; each pair is keyed by the same cloud names. Values
 * enter the templates through string.Format, so {0} and {1} land inside quotes as literals, while
 * {4} in meal_diningtable_status is inserted bare as a column expression. Surplus arguments, such
 * as a {4} value for meal_bill, are ignored.
 */
using System.Collections.Generic;

namespace SynAndDBTransfer.Common
{
    /// <summary>
    /// 云端表与本地查询的对应关系。查询是string.Format模板：{0}机构编号，{1}分店编号，{2}、{3}时间范围
    /// （meal_diningtable_status为业务日和当前营业时段编号），{4}促销折扣列或0.00。每行的主键列名为PrimayId。
    /// </summary>
    public class CloudMap
    {
        /// <summary>
        /// 业务表的查询
        /// </summary>
        public static readonly Dictionary<string, string> QueryStr = new Dictionary<string, string>
        {
            { "meal_bill", "SELECT b.BillId AS PrimayId, '{0}' AS org_id, '{1}' AS branch_id, b.BillNo AS bill_no, b.TableNo AS table_no, b.GuestCount AS guest_count, b.Amount AS amount, b.OpenTime AS open_time, b.BusinessDate AS partition_date FROM dbo.Bill b WHERE b.OpenTime BETWEEN '{2}' AND '{3}'" },
            { "meal_diningtable_status", "SELECT s.TableId AS PrimayId, '{0}' AS org_id, '{1}' AS branch_id, s.TableNo AS table_no, s.Status AS status, {4} AS price_promotion_dis, s.UpdateTime AS update_time FROM dbo.DiningTableStatus s WHERE s.BusinessDate <= '{2}' AND s.BusinessHoursId = '{3}'" },
            { "crm_clubcards", "SELECT c.CardId AS PrimayId, '{0}' AS org_id, '{1}' AS branch_id, c.CardNo AS card_no, c.MemberName AS member_name, c.Balance AS balance, c.UpdateTime AS update_time FROM dbo.ClubCard c WHERE c.UpdateTime BETWEEN '{2}' AND '{3}'" }
        };

        /// <summary>
        /// 业务表的本地表名和是否按业务日手动传输（"0"不传）
        /// </summary>
        public static readonly Dictionary<string, CloudMapItem> ItemEx = new Dictionary<string, CloudMapItem>
        {
            { "meal_bill", new CloudMapItem("Bill", "1") },
            { "meal_diningtable_status", new CloudMapItem("DiningTableStatus", "0") },
            { "crm_clubcards", new CloudMapItem("ClubCard", "1") }
        };

        /// <summary>
        /// 基础资料表的查询
        /// </summary>
        public static readonly Dictionary<string, string> BaseQueryStr = new Dictionary<string, string>
        {
            { "cp_branch", "SELECT '{1}' AS PrimayId, '{0}' AS org_id, HotelName AS branch_name FROM dbo.HotelBaseInfo" },
            { "cp_dish", "SELECT d.DishId AS PrimayId, '{0}' AS org_id, '{1}' AS branch_id, d.DishCode AS dish_code, d.DishName AS dish_name, d.Price AS price FROM dbo.Dish d" }
        };

        /// <summary>
        /// Local table names for the base data tables, neither of which is transferred by business
        /// day.
        /// </summary>
        public static readonly Dictionary<string, CloudMapItem> BaseItemEx = new Dictionary<string, CloudMapItem>
        {
            { "cp_branch", new CloudMapItem("HotelBaseInfo", "0") },
            { "cp_dish", new CloudMapItem("Dish", "0") }
        };
    }

    /// <summary>
    /// Pairs a local table name with its manual-transfer flag; both are fixed at construction.
    /// </summary>
    public class CloudMapItem
    {
        public CloudMapItem(string tableName, string manualType)
        {
            TableName = tableName;
            this.manualType = manualType;
        }

        /// <summary>
        /// 本地表名，即DataSet中的表名
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// Holds "0" for tables left out of transfer by business day and "1" for tables included.
        /// </summary>
        public string manualType { get; private set; }
    }
}
