/*
 * Integration tests for the money-related data classes, run against a live database. Each test
 * seeds rows under fresh identifiers from Unique, writes them with Exec or the class under test,
 * then checks what the class reads back. Seeding under unique identifiers keeps tests apart on a
 * shared database. Col flattens any DataTable or DataView result to one string column, so
 * assertions compare plain arrays. The xUnit "db" collection keeps these tests from running in
 * parallel with the other database tests in that collection.
 */
using System;
using System.Data;
using System.Linq;
using ClsDatabase;
using taltanor.system;
using Xunit;
using static ClsDatabase.Tests.TestData;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Money orders, deposits, withdrawals, banks, payment systems, Yolly payments
    /// and mobile look-ups.
    /// </summary>
    [Collection("db")]
    public class MoneyTests
    {
        /// <summary>
        /// Read once, when the type is initialised. Bank, payment, Yolly, lottery and user tables
        /// use this string, while AddOrder writes to the separate connString_money database.
        /// </summary>
        private static readonly string Main = CConnString.connString;

        // A column's values in row order, or in rowId order where the SQL numbers its rows.
        private static string[] Col(object rows, string name)
        {
            // Only a DataTable or a DataView is accepted; any other object makes the cast throw
            // InvalidCastException. ToTable copies a view's rows in view order.
            DataTable table = rows as DataTable ?? ((DataView)rows).ToTable();
            var list = table.Rows.Cast<DataRow>();
            // Paged SQL numbers its rows, and the order in which they come back is not fixed, so
            // sorting on rowId makes the array comparisons stable. For example, rowIds 3, 1, 2
            // become 1, 2, 3.
            if (table.Columns.Contains("rowId"))
            {
                list = list.OrderBy(r => Convert.ToInt64(r["rowId"]));
            }
            // A DBNull cell becomes "" through Convert.ToString, so null columns compare as empty
            // strings.
            return list.Select(r => Convert.ToString(r[name])).ToArray();
        }

        private static void AddOrder(string user, string orderId, string type, decimal money, string from, DateTime at)
        {
            // Every seeded order starts with status '否'. The six values bind positionally to @p0
            // through @p5.
            Exec(CConnString.connString_money, "insert into " + CTableName.money_order() + "(order_id,order_type,status,user_id,order_money,money_from,date_time) values(@p0,@p1,'否',@p2,@p3,@p4,@p5)",
                orderId, type, user, money, from, at);
        }

        private static void AddBank(string no, string name, string ceng, string status, string payment)
        {
            Exec(Main, "insert into bank(bank_no,bank_name,bank_number,ceng_name,status,payment_system,Mer_code,Mer_key) values(@p0,@p1,@p0,@p2,@p3,@p4,@p0,@p0)",
                no, name, ceng, status, payment);
        }

        [Fact]
        public void MoneyOrdersOfTheMonthArePagedCountedAndSummed()
        {
            string user = Unique("mo");
            DateTime now = DateTime.Now, from = now.AddHours(-1);
            // Two recharges of type 6 and one bet of type 1 are placed minutes apart inside the
            // last hour, so their times order them a, b, c.
            AddOrder(user, user + "a", "6", 10.50m, "在线充值", now.AddMinutes(-3));
            AddOrder(user, user + "b", "6", 5.25m, "在线充值", now.AddMinutes(-2));
            AddOrder(user, user + "c", "1", 50m, "下注", now.AddMinutes(-1));
            CDBMoney_order orders = new CDBMoney_order();

            Assert.Equal(3, orders.loadUserMoneyOrderCount(user, from, now));
            // With three orders in range, the paging arguments 1 and 2 are expected to return only
            // the middle order, b.
            Assert.Equal(new[] { user + "b" }, Col(orders.loadUserMoneyOrder(user, from, now, 1, 2), "order_id"));
            // The recharge sum keeps its fraction.
            Assert.Equal(15.75, orders.LoadUserRecharge4Lottery(user, from.ToString("yyyy-MM-dd HH:mm:ss")));
            // The database id is taken before the delete, so the check can look the row up by id
            // as well as by order id.
            string id = Col(orders.GetTopByOrderId(user + "c"), "id")[0];
            orders.DeleteByOrderId(user + "c");
            Assert.Empty(orders.GetTopById(id));
            Assert.Equal(2, orders.GetCountByUserId(user));
            // An unknown user counts as zero rather than raising an error.
            Assert.Equal(0, orders.GetCountByUserId(Unique("no")));
        }

        [Fact]
        public void MoneyOrderSumsAndCallerTablesKeepTheirRules()
        {
            string user = Unique("ms"), table = "[dbo].[" + CTableName.money_order() + "]";
            // Seconds are dropped so that the formatted from and to strings land exactly on stored
            // times. For example, at 14:37:52 the value of at is 14:27:00.
            DateTime at = DateTime.Today.AddMinutes((int)DateTime.Now.TimeOfDay.TotalMinutes - 10);
            AddOrder(user, user + "a", "6", 7m, "在线充值", at);
            AddOrder(user, user + "b", "1", 50m, "下注", at.AddMinutes(1));
            AddOrder(user, user + "c", "1", -20m, "下注", at.AddMinutes(2));
            CDBMoney_order orders = new CDBMoney_order();
            string from = at.ToString("yyyy-MM-dd HH:mm:ss"), to = at.AddMinutes(2).ToString("yyyy-MM-dd HH:mm:ss");

            // Recharges after, not at, the time; positive bet orders only; BETWEEN takes both ends.
            Assert.Equal(0, orders.LoadUserRecharge4Lottery(user, from));
            // The two bets are 50 and -20, and only the positive one is summed. Order c at exactly
            // to is still in range, and the 7 recharge is not a bet.
            Assert.Equal(50m, orders.GetTotalOrderMoneyById(user, from, to));
            Assert.Equal(0m, orders.GetTotalOrderMoneyById(Unique("no"), from, to));
            Assert.Equal(3, orders.GetTopByUserIdAndDate_time(user, from, to).Count);
            // Type-1 orders come back newest first: c at +2 minutes, then b at +1.
            Assert.Equal(new[] { user + "c", user + "b" }, Col(orders.GetTopByUserIdAndDate_timeAndOrder_type(user, from, to, "1"), "order_id"));
            Assert.Equal(2, orders.GetOrderByUserIdAndMoneyType(user, "下注").Rows.Count);
            // A caller's table name may be bracketed but may not carry more SQL.
            Assert.Equal(new[] { user + "a" }, Col(orders.GetOrderByUserIDAndPeriod(user, table, at, at.AddMinutes(2), 2, 2), "order_id"));
            Assert.Equal(user, orders.GetTopById(Col(orders.GetTopByOrderId(user + "a"), "id")[0], table));
            // The overload that takes a table returns the user_id, and "" when no row has that id.
            Assert.Equal("", orders.GetTopById("0", table));
            // A table name carrying trailing SQL is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => orders.GetOrderCountByUserIDandPeriod(user, table + ";--", at, at));
        }

        [Fact]
        public void DepositsReceivedAreRecordedAsNotYetHandled()
        {
            string user = Unique("rc"), trade = Unique("t");
            CDBMoney_receive receive = new CDBMoney_receive();
            // A bank deposit with a trade number, then an Alipay deposit through the shorter
            // overload, which takes no trade number.
            receive.Add(user, "工商银行", "张三", "6222", 100.50m, trade, "网银");
            receive.Add(user, "支付宝", "张三", "a@b.c", 20m, "支付宝");

            DataRowView found = Assert.Single(receive.GetTopByTrade_no(trade).Cast<DataRowView>());
            // The amount comes back as a decimal and keeps its two fraction digits.
            Assert.Equal(100.50m, found["order_money"]);
            Assert.Empty(receive.GetTopByTrade_no(Unique("t")));
            manageDB db = new manageDB();
            // manageDB takes its parameters on its shared command before getRecordQuantity runs
            // the count, and both deposits are expected to have state '否'.
            db.comm.Parameters.AddWithValue("@user", user);
            Assert.Equal(2, db.getRecordQuantity("select count(*) from money_receive where user_id=@user and state='否'"));
        }

        [Fact]
        public void WithdrawalsAreNumberedStoredHandledAndDeleted()
        {
            string user = Unique("wd");
            CDBMoney_withdraw withdraw = new CDBMoney_withdraw();
            // Each withdrawal gets its own generated id, which must be 14 digits and different
            // from the next one.
            string first = withdraw.make_order_id();
            withdraw.withdraw("否", first, "1", user, 200.5, 800, "提款", "备注", "", "否", "工商银行", "李四", "6222", "A");
            string second = withdraw.make_order_id();
            withdraw.withdraw("否", second, "1", user, 50, 750, "提款", "", "", "否", "工商银行", "李四", "6222", "A");

            Assert.Matches(@"^\d{14}$", first);
            Assert.NotEqual(first, second);
            DataView row = withdraw.GetTopByOrder_id(first);
            Assert.Equal(200.50m, row[0]["order_money"]);
            Assert.Equal("备注", row[0]["order_bz"]);
            // Marking a withdrawal handled turns its status into '是', seen through the lookup by
            // database id.
            withdraw.UpdateStatusTrueByOrder_id(first);
            Assert.Equal("是", withdraw.GetTopByid(row[0]["id"].ToString())[0]["status"]);
            withdraw.DeleteByOrder_id(second);
            Assert.Empty(withdraw.GetTopByOrder_id(second));
            // An empty order id matches nothing.
            Assert.Empty(withdraw.GetTopByOrder_id(""));
        }

        [Fact]
        public void BankAccountsAreFoundByTierStatusHostAndOrder()
        {
            string ceng = Unique("c"), name = Unique("n"), a = Unique("b"), b = Unique("b"), off = Unique("b"), order = Unique("o");
            // Bank a is active and uses transfer, b is active and named 在线充值 under zhipay, and off
            // is inactive.
            AddBank(a, name, ceng, "是", "transfer");
            AddBank(b, "在线充值", ceng, "是", "zhipay");
            AddBank(off, name, ceng, "否", "transfer");
            // Only a and b are linked to the tier in bank_ceng, and each carries a different
            // bank_name there.
            Exec(Main, "insert into bank_ceng(bank_no,ceng_name,bank_name) values(@p0,@p2,'工商银行'),(@p1,@p2,'在线充值')", a, b, ceng);
            Exec(Main, "update bank set support_weipay_mobile='是',pay_url=@p1 where bank_no=@p0", a, "https://" + a + ".example/pay");
            // Links a jftpay order to a's id so that GetByOrderId can resolve the bank.
            Exec(Main, "insert into jftpay(bank_id,orderid) select id,@p1 from bank where bank_no=@p0", a, order);
            CDBBank bank = new CDBBank();

            // getBank is expected to list b before a, while getAllBank lists only a.
            Assert.Equal(new[] { b, a }, Col(bank.getBank(ceng), "bank_no"));
            Assert.Equal(new[] { a }, Col(bank.getAllBank(ceng), "bank_no"));
            Assert.Equal(new[] { b }, Col(bank.getBank(ceng, "在线充值"), "bank_no"));
            Assert.Contains(b, Col(bank.getAllOnlineBank(), "bank_no"));
            Assert.DoesNotContain(a, Col(bank.getAllOnlineBank(), "bank_no"));
            Assert.Equal(new[] { a }, Col(bank.getsupport_weipay_mobileBank(ceng), "bank_no"));
            Assert.Equal(new[] { a }, Col(bank.getbank_nameForStatusTrue(name), "bank_no"));
            // a and off share the same name, yet the transfer list must hold that name exactly
            // once.
            Assert.Single(Col(bank.getTransferBank(), "bank_name"), name);
            Assert.Equal(new[] { a }, Col(bank.gethost(a + ".example"), "bank_no"));
            Assert.Equal(new[] { a }, Col(bank.GetByOrderId(order), "bank_no"));
            Assert.Equal(new[] { a }, Col(bank.getById(Col(bank.getByBank_no(a), "id")[0]), "bank_no"));
            // An unknown tier gives an empty table, not null.
            Assert.Empty(bank.getBank(Unique("c")).Rows);
        }

        [Fact]
        public void PaymentSystemsAreListedAndFoundByName()
        {
            string first = Unique("p"), second = Unique("p");
            Exec(Main, "insert into bank_payment(payment_system) values(@p0),(@p1)", first, second);
            CDBbank_payment payment = new CDBbank_payment();

            Assert.Contains(first, Col(payment.getAll(), "payment_system"));
            Assert.Equal(new[] { second }, Col(payment.getBypayment_system(second), "payment_system"));
            // An empty name matches no payment system.
            Assert.Empty(payment.getBypayment_system("").Rows);
        }

        private static void SaveYolly(CDBPayYolly yolly, string flow, string user, string amount, string status, int secondsAgo)
        {
            yolly.saveYolly(flow, "Y1", "C1", "F1", "", "00", "ok", flow, "", user, amount, "bank", status, "", "", "", "");
            // Moving DATE_TIME back by secondsAgo lets a test set each order's age without
            // waiting.
            Exec(Main, "update pay_yolly set DATE_TIME=DATEADD(second,@p1,DATE_TIME) where ID=@p0", flow, -secondsAgo);
        }

        [Fact]
        public void YollyOrdersAreSavedListedCountedAndTotalled()
        {
            string user = Unique("y"), a = Unique("f"), b = Unique("f");
            CDBPayYolly yolly = new CDBPayYolly();
            // Order a is 2 seconds older than b and has status 1, while b has status 2.
            SaveYolly(yolly, a, user, "10.50", "1", 2);
            SaveYolly(yolly, b, user, "20.25", "2", 0);

            Assert.Equal(user, yolly.getYolly(a)["PAYMENTNAME"]);
            Assert.Equal(2, yolly.loadPayYollyCount(user, "", null, null));
            // 10.50 + 20.25 = 30.75, returned as a string in the first summary entry.
            Assert.Equal("30.75", yolly.loadPayYollysTotal(user, "", "", "")[0].PAYMENTAMOUNT);
            // With arguments 2 and 1, only the older order a is expected.
            Assert.Equal(new[] { a }, yolly.loadPayYollys(user, "", null, null, 2, 1).Select(e => e.ID));
            Assert.Equal(new[] { a }, yolly.loadPayYollys(user, "1", null, null, 1, 10).Select(e => e.ID));
            // A date range in 2000 excludes both orders.
            Assert.Equal(0, yolly.loadPayYollyCount(user, "", "2000-01-01", "2000-01-01"));

            Assert.Null(yolly.getYolly(Unique("f")));
            // An unknown user still gets one summary entry, with the total "0".
            Assert.Equal("0", yolly.loadPayYollysTotal(Unique("y"), "", null, null)[0].PAYMENTAMOUNT);
        }

        [Fact]
        public void YollyOrdersTimeOutReopenAndSucceedOnlyFromTheRightStatus()
        {
            string user = Unique("y"), young = Unique("f"), old = Unique("f");
            CDBPayYolly yolly = new CDBPayYolly();
            // Ages of 4 and 6 minutes sit on either side of the 5-minute floor.
            SaveYolly(yolly, young, user, "1", "1", 240);
            SaveYolly(yolly, old, user, "1", "1", 360);
            Func<string, object> status = flow => yolly.getYolly(flow)["RSPSTATUS"];

            // The requested 1 minute is raised to 5, so only the 6-minute order becomes "-1".
            yolly.removeYollyOutOfTime(1);   // never less than 5 minutes
            Assert.Equal(new object[] { "1", "-1" }, new[] { status(young), status(old) });
            Assert.DoesNotContain(old, Col(yolly.loadYollys(), "ID"));
            // updateYolly leaves a timed-out order at "-1".
            yolly.updateYolly(old);
            Assert.Equal("-1", status(old));
            // reOpenYolly brings "-1" back to "1". updateYolly then makes it "2", and reopening a
            // "2" leaves it "2".
            yolly.reOpenYolly(old);
            Assert.Equal("1", status(old));
            yolly.updateYolly(old);
            yolly.reOpenYolly(old);
            Assert.Equal("2", status(old));
        }

        [Fact]
        public void YollyKeysComeFromZhipayBanksAndAreCachedUntilAMiss()
        {
            string code = Unique("m"), later = Unique("m");
            AddBank(code, "智付", "", "是", "zhipay");
            // Mer_code and Mer_key carry padding, so the lookups must trim both the code and the
            // key.
            Exec(Main, "update bank set Mer_code=@p1,Mer_key='key1 ' where bank_no=@p0", code, " " + code + " ");
            CDBPayYolly yolly = new CDBPayYolly();

            Assert.Equal("key1", yolly.getYollyKey(" " + code));
            Exec(Main, "update bank set Mer_key='key2' where bank_no=@p0", code);
            // The key changed in the database, but the cached "key1" is still returned.
            Assert.Equal("key1", yolly.getYollyKey(code));
            AddBank(later, "智付", "", "是", "zhipay");
            // A code that is not cached forces a reload, which also picks up key2 for the first
            // bank.
            Assert.Equal(later, yolly.getYollyKey(later));
            Assert.Equal("key2", yolly.getYollyKey(code));   // the miss reloaded every key
            Assert.Null(yolly.getYollyKey(""));
            Assert.Null(yolly.getYollyKey(Unique("m")));
            // Misses on several threads at once reload the map one at a time.
            for (int i = 0; i < 300; i++)
            {
                // Three hundred extra inactive zhipay banks make each reload heavier, so
                // concurrent misses overlap while the race runs.
                AddBank(Unique("m"), "智付", "", "否", "zhipay");
            }
            Race(1000, i => Assert.Null(new CDBPayYolly().getYollyKey(Unique("m"))));
        }

        [Fact]
        public void MobileReadsAMembersBetsOrdersReportAndProfile()
        {
            string user = Unique("mb"), today = DateTime.Today.ToString("yyyy-MM-dd");
            DateTime now = DateTime.Now;
            CDBUser users = new CDBUser();
            users.AddUser(user, "H", "", "pwd", "1", 0, "1");
            users.AddReport(user, "bet", 0, today);
            // Sets today's bet report item to 12.5, which GetReport must return as a decimal.
            users.UpdateReportPersonItem(user, "bet", 12.5, today);
            for (int i = 1; i <= 2; i++)
            {
                // Bet 1 has status '否' and bet 2 has '是', placed two minutes and one minute ago;
                // orders o1 and o2 of 1 and 2 share those times.
                Exec(Main, "insert into " + CTableName.GetlotteryBetTableName() + "(order_id,user_id,lottery_type,status,date_time) values(@p0,@p1,@p2,@p3,@p4)",
                    user + i, user, i.ToString(), i == 1 ? "否" : "是", now.AddMinutes(i - 3));
                AddOrder(user, user + "o" + i, "6", i, "在线充值", now.AddMinutes(i - 3));
            }
            CDBMobile mobile = new CDBMobile();

            Assert.Equal(new[] { user }, Col(mobile.GetLotteryBet(Main, user + "1"), "user_id"));
            Assert.Equal(new[] { user + "1" }, Col(mobile.GetLotteryBet(Main, user, 2, 1), "order_id"));
            Assert.Equal(new[] { user + "2" }, Col(mobile.GetLotteryBet(Main, user, 1, 10, "是"), "order_id"));
            Assert.Equal(new[] { user + "1" }, Col(mobile.GetLotteryBet(Main, user, 1, 1, 10), "order_id"));
            // Money orders come back newest first.
            Assert.Equal(new[] { user + "o2", user + "o1" }, Col(mobile.GetMoneyOrder(user, 1, 10), "order_id"));
            Assert.Equal(12.5m, mobile.GetReport(user, today).Rows[0]["bet"]);
            Assert.Equal(new[] { "H" }, Col(mobile.getUser(user), "user_type"));

            Assert.Empty(mobile.GetLotteryBet(Main, Unique("o")).Rows);
        }

        [Fact]
        public void MobileBankFallsBackToTheNameAndDrawListsSkipHiddenTypes()
        {
            string name = Unique("n"), ceng = Unique("c"), other = Unique("b"), own = Unique("b"), draw = Unique("e");
            // A bank with the same name is active in another tier, while the only bank in ceng is
            // inactive.
            AddBank(other, name, Unique("c"), "是", "transfer");
            AddBank(Unique("b"), name, ceng, "否", "transfer");
            CDBMobile mobile = new CDBMobile();
            // With no active bank of that name in the tier, the lookup falls back to the bank
            // matched by name.
            Assert.Equal(new[] { other }, Col(mobile.GetBank(ceng, name), "bank_number"));
            AddBank(own, name, ceng, "是", "transfer");
            // Once the tier has its own active bank, that bank is returned instead.
            Assert.Equal(new[] { own }, Col(mobile.GetBank(ceng, name), "bank_number"));
            Assert.Empty(mobile.GetBank(ceng, Unique("n")).Rows);

            // A random six-digit type keeps these draws apart from other lottery types.
            int type = new Random().Next(100000, 999999);
            DateTime day = new DateTime(1990, 1, 1);
            // Three draws of that type on consecutive days in 1990, plus one type-12 draw tagged h
            // and one type-20 draw tagged t.
            Exec(Main, "insert into lottery_info(lottery_type,expect_number,open_time) values(@p0,@p1+'1',@p2),(@p0,@p1+'2',@p3),(@p0,@p1+'3',@p4),('12',@p1+'h',@p2),('20',@p1+'t',@p2)",
                type.ToString(), draw, day, day.AddDays(1), day.AddDays(2));
            try
            {
                // For this type, arguments 2 and 2 are expected to return only the first draw.
                Assert.Equal(new[] { draw + "1" }, Col(mobile.GetLottery(type, 2, 2), "expect_number"));
                string[] all = Col(mobile.GetTopAllLottery(100000), "expect_number"), all2 = Col(mobile.GetTopAllLottery2(100000), "expect_number");
                Assert.Contains(draw + "3", all);
                // GetTopAllLottery leaves type 12 out, and GetTopAllLottery2 keeps it but leaves
                // type 20 out.
                Assert.DoesNotContain(draw + "h", all);
                Assert.Contains(draw + "h", all2);
                Assert.DoesNotContain(draw + "t", all2);
            }
            finally
            {
                // lottery_info rows are visible to other tests' draw lists, so they are removed in
                // finally, matched by the draw prefix.
                Exec(Main, "delete from lottery_info where expect_number like @p0", draw + "%");
            }
        }
    }
}
