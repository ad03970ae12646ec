/*
 * These tests play one new actor through the shop, recharge, sign-in, daily task and redeem
 * screens, and check results in two places. The screen dump comes back from Type("ui"), and the
 * actor's server-side record is read by dotted path through Record. Each test first calls
 * EnterWorld, which sets m_actor and can edit the new record before entry; any later direct read
 * or write of that record takes the store lock. One test swaps the client's pay adapter for a
 * nested class that writes the order into the store's PaidOrders.
 */
using System;
using System.Collections;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The shop, recharge, sign-in, task and redeem jobs of a new actor (made as /userMgr/newRole makes it, the record
    // first changed by `setup`), entered through the login screen.
    public class RewardTests : Game
    {
        /// <summary>
        /// Set only by EnterWorld, so Record and the direct record edits below need EnterWorld to
        /// have run first in the same test.
        /// </summary>
        Actor m_actor;

        /// <summary>
        /// setup gets the new actor's Props before it enters the city; with the default null the ?.
        /// skips the call and the record stays as created.
        /// </summary>
        void EnterWorld(Action<JsonObject> setup = null)
        {
            m_actor = EnterCityAs("u1", "Tester", a => setup?.Invoke(a.Props));
        }

        // the actor's record on the server
        int Record(string path)
        {
            // Takes the same store lock as every other direct access to the server record in these
            // tests.
            lock (server.Store) return Rewards.Int(m_actor, path);
        }

        /// <summary>
        /// Opens the screen by name instead of through a button, waits half a second for it to
        /// build, then returns the dump so the caller can assert on it at once.
        /// </summary>
        static string Show(string ui)
        {
            UIMgr.instance.ShowUI(ui);
            Type("wait 0.5");
            return Type("ui");
        }

        [Fact]
        public void ShopSellsWhatIsPaidForAndRestocksForItsPrice()
        {
            // With 300 money the first item leaves 100 (300 - 200 = 100, asserted below), which is
            // too little for the second item.
            EnterWorld(p => p["money"] = 300);
            UIShop.ShowShop("normal");
            Type("wait 0.5");
            Type("click ShopUI/UI/shop_tab/vip_shop");
            Type("wait 0.2");
            // The VIP tab stays locked for a level-1 actor with no VIP, and shows its unlock rule
            // instead.
            Assert.Contains("\"Opens at level 20 or VIP 1.\"", Type("ui"));

            Type("click ShopUI/UI/inventory_panel/inventory/0");
            Type("wait 0.5");
            Assert.Contains("BuyUI/UI/name \"Stamina potion\"", Type("ui"));
            Type("click BuyUI/UI/buy");
            Type("wait 0.5");
            // The bought slot is marked sold out, and the record shows the price taken and one
            // potion added.
            Assert.Contains("inventory/0/sold_out/Label \"Sold out\"", Type("ui"));
            Assert.Equal(100, Record("money"));
            Assert.Equal(1, Record("items.stamina_potion.count"));

            // Slot 1 costs more than the 100 left, so the buy is refused and no sweep ticket
            // reaches the record.
            Type("click ShopUI/UI/inventory_panel/inventory/1");
            Type("wait 0.5");
            Type("click BuyUI/UI/buy");
            Type("wait 0.5");
            Assert.Contains("\"Not enough Gold.\"", Type("ui"));
            Assert.Equal(0, Record("items.sweep_ticket.count"));

            Type("click ShopUI/UI/restock");
            Type("wait 0.5");
            // The prompt shows the restock count before this restock, which is why it reads 0
            // while the record then reads 1.
            Assert.Contains("\"Restock the shop for 10 Diamonds? (restocked 0 times)\"", Type("ui"));
            Type("click MessageBoxUI/UI/ok");
            Type("wait 0.5");
            Assert.DoesNotContain("sold_out", Type("ui"));
            // Diamonds go from the new actor's 100 to 90, so the restock cost 10, and every
            // sold-out mark is cleared.
            Assert.Equal(90, Record("diamond"));
            Assert.Equal(1, Record("shop.general.restock_times"));
        }

        [Fact]
        public void ShopStockIsRenewedByTheSlowSyncOnceItsTimeHasCome()
        {
            EnterWorld();
            UIShop.ShowShop("normal");
            Type("wait 0.5");
            Type("click ShopUI/UI/inventory_panel/inventory/0");
            Type("wait 0.5");
            Type("click BuyUI/UI/buy");
            // Back-dates the shop's refresh time directly in the server record, so the stock is
            // already due when the next slow sync checks it.
            lock (server.Store) m_actor.Props["shop"]["general"]["refresh_time"] = "2000-01-01 00:00:00";

            // A long wait gives the periodic slow sync time to run at least once before the screen
            // is read.
            Type("wait 300");
            string screen = Type("ui");
            Assert.Contains("\"The shop has new stock.\"", screen);
            Assert.DoesNotContain("sold_out", screen);
        }

        // signed in today: today's slot offers the VIP sign-in of the day, through a recharge
        static void SignedInToday(JsonObject p)
        {
            // A sign-in at the current moment with all counts at 1 means today's normal sign-in is
            // used, so clicking today's slot leads to the VIP extra sign-in instead.
            p["signin"] = new JsonObject { ["signin_time"] = Server.Time(DateTime.Now), ["signin_count"] = 1, ["consec_signin_count"] = 1 };
        }

        [Fact]
        public void RechargeIsRefusedAsUnpaidAndCreditsNothing()
        {
            EnterWorld(SignedInToday);
            Show("SignInUI");
            Type("click SignInUI/UI/ItemList/0");
            Type("wait 0.2");
            Assert.Contains("\"Reach VIP 1 to sign in once more today. Recharge now?\"", Type("ui"));
            Type("click MessageBoxUI/UI/ok");
            Type("wait 0.5");
            // The default pay adapter is left in place here, so the purchase is answered as not
            // paid.
            Type("click RechargeShopUI/UI/switch/inventory_area/inventory/0");
            Type("wait 1");
            Assert.Contains("\"Payment is not available. Nothing was charged.\"", Type("ui"));
            // A second purchase after the refusal must not be blocked as a still-pending payment,
            // so the refused order leaves nothing open.
            Type("click RechargeShopUI/UI/switch/inventory_area/inventory/0");
            Type("wait 10");
            Assert.DoesNotContain("The last payment is not finished yet.", Type("ui"));
            // The diamonds, the recharge total and the pay history for this item all stay at their
            // starting values.
            Assert.Equal(100, Record("diamond"));
            Assert.Equal(0, Record("recharge_diamond"));
            Assert.Equal(0, Record("pay.history.quavenor_60.times"));
        }

        // the billing service and its stand-in that answers paid, for this test alone
        class PaidBilling : IPayAdapter
        {
            public Store store;

            /// <summary>
            /// Records the order id as paid for its recharge id, marks the request "ok" and yields
            /// it back as the result. It credits nothing itself, so the credit asserted later comes
            /// from the server reading PaidOrders.
            /// </summary>
            public IEnumerator StartPay(JsonTree req)
            {
                lock (store) store.PaidOrders[req.GetString("c_order_id")] = req.GetString("recharge_id");
                req.SetString("error", "ok");
                yield return req;
            }
        }

        [Fact]
        public void PaidOrderIsCreditedWhenItsResultIsQueried()
        {
            EnterWorld();
            // The adapter must be installed before the purchase click, because the recharge screen
            // pays through the current adapter.
            UserPlatformMgr.instance.currentPayAdapter = new PaidBilling { store = server.Store };
            Show("RechargeShopUI");
            Type("click RechargeShopUI/UI/switch/inventory_area/inventory/0");
            Type("wait 1");

            // The record gains 60 diamonds twice over its starting 100, and the one recharge of 60
            // reaches VIP 1, shown as 60 of the 300 needed for the next level.
            Assert.Equal(100 + 60 + 60, Record("diamond"));
            Assert.Equal(1, Record("vip_level"));
            Assert.Equal(1, Record("pay.history.quavenor_60.times"));
            Assert.Contains("RechargeShopUI/UI/vip_progress \"60/300\"", Type("ui"));
        }

        [Fact]
        public void SignInGivesTheDayRewardAndTheChestWaitsForThreeDaysInARow()
        {
            // No sign-in record yet, so slot 0 is today's normal sign-in and its reward is one
            // stamina potion.
            EnterWorld();
            Show("SignInUI");
            Type("click SignInUI/UI/ItemList/0");
            Type("wait 0.5");
            Assert.Contains("SignInRewardsUI/UI/Rewards/XLayout/signin_item_name_count/name \"Stamina potion\"", Type("ui"));
            Assert.Equal(1, Record("signin.signin_count"));
            Assert.Equal(1, Record("items.stamina_potion.count"));

            Type("click SignInRewardsUI/UI/Close");
            Type("click SignInUI/UI/box");
            Type("wait 0.2");
            // One day in a row is below three, so the chest refuses with a message and changes
            // nothing.
            Assert.Contains("\"Sign in three days in a row to open the chest.\"", Type("ui"));
        }

        [Fact]
        public void ConsecutiveChestOpensAfterThreeDaysInARow()
        {
            // Three signed days in a row, the last one today, make the chest claimable.
            EnterWorld(p => p["signin"] = new JsonObject { ["signin_time"] = Server.Time(DateTime.Now), ["signin_count"] = 3, ["consec_signin_count"] = 3 });
            Show("SignInUI");
            Type("click SignInUI/UI/box");
            Type("wait 0.5");
            Assert.Contains("ConsecSignInRewardsUI/UI/Rewards/XLayout/signin_item_name_count/name \"Sweep ticket\"", Type("ui"));
            Assert.Equal(5, Record("items.sweep_ticket.count"));
            // Opening the chest gives 5 sweep tickets and resets the consecutive count to 0.
            Assert.Equal(0, Record("signin.consec_signin_count"));
        }

        [Fact]
        public void LastYearsSignInsOfTheSameMonthAreNotCounted()
        {
            // The date is a year back in the same month, so a month-only match would count its 5
            // sign-ins; the screen must instead show slot 0 as today with nothing signed.
            EnterWorld(p => p["signin"] = new JsonObject { ["signin_time"] = Server.Time(DateTime.Now.AddYears(-1)), ["signin_count"] = 5, ["consec_signin_count"] = 5 });
            string screen = Show("SignInUI");
            Assert.Contains("SignInUI/UI/ItemList/0/Selected/Label \"Today\"", screen);
            Assert.DoesNotContain("Signed", screen);
        }

        [Fact]
        public void FinishedTaskRewardIsTakenAndTheLevelItReachesAnnouncesItsFunction()
        {
            // Sets task 1001's progress so it counts as finished but its reward is not yet taken.
            EnterWorld(p => p["tasks"]["1001"]["value"] = 1);
            Show("DailyTaskUI");
            // a claimable task is not marked as taken
            Assert.False(UIMgr.instance.FindUI("DailyTaskUI").FindSubObjectRecursive("100101").FindSubObject("finish").activeSelf);
            Type("click DailyTaskUI/UI/task_list/100101/action");
            Type("wait 0.5");
            Type("click TakeTaskRewardUI/UI/take");
            Type("wait 1");

            string screen = Type("ui");
            Assert.Contains("DailyTaskUI/UI/task_list/100101/action/Label \"Taken\"", screen);
            Assert.Contains("NewFunctionUI/UI/name \"Friends\"", screen);
            // The reward moves diamonds from 100 to 120 and the actor to level 2, which brings up
            // the Friends unlock, and the task status becomes "over".
            Assert.Equal(120, Record("diamond"));
            Assert.Equal(2, Record("level"));
            lock (server.Store) Assert.Equal("over", (string)m_actor.Props["tasks"]["1001"]["status"]);
        }

        [Fact]
        public void DailyListShowsTasksByLevelWeekDayAndOpenHours()
        {
            EnterWorld();
            string screen = Show("DailyTaskUI");
            // Read after the screen is built; the weekend and 12-to-14-hour checks compare what is
            // listed with this clock reading.
            DateTime now = DateTime.Now;
            Assert.Contains("task_list/100101/name", screen);
            // Task 100501 is not listed for the new level-1 actor.
            Assert.DoesNotContain("task_list/100501", screen);
            Assert.Equal(now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday, screen.Contains("task_list/100401"));
            Assert.Equal(now.Hour >= 12 && now.Hour < 14, screen.Contains("task_list/100301"));
        }

        [Fact]
        public void GoodCodeIsRedeemedOnceAndOthersAreRefused()
        {
            EnterWorld();
            Show("RedeemUI");
            // An unknown code gets a message box, which must be dismissed before typing the next
            // code.
            Type("type RedeemUI/UI/code nope");
            Type("click RedeemUI/UI/redeem");
            Type("wait 0.5");
            Assert.Contains("MessageBoxUI/UI/msg \"This code is not valid.\"", Type("ui"));
            Type("click MessageBoxUI/UI/ok");

            Type("type RedeemUI/UI/code welcome");
            Type("click RedeemUI/UI/redeem");
            Type("wait 0.5");
            Assert.False(UIMgr.instance.IsUIActive("RedeemUI"));
            // The accepted code closes the screen and leaves 200 diamonds and 2000 money in the
            // record.
            Assert.Equal(200, Record("diamond"));
            Assert.Equal(2000, Record("money"));

            Show("RedeemUI");
            // The same code in capitals is treated as the code already used, so matching ignores
            // case and the diamonds stay at 200.
            Type("type RedeemUI/UI/code WELCOME");
            Type("click RedeemUI/UI/redeem");
            Type("wait 0.5");
            Assert.Contains("MessageBoxUI/UI/msg \"You have already used this code.\"", Type("ui"));
            Assert.Equal(200, Record("diamond"));
        }
    }
}
