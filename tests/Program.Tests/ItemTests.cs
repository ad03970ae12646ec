/*
 * Drives the item screens of the client against a server running in the same process, through
 * typed commands: "click" presses a UI path, "wait" advances time, and "ui" returns a text dump of
 * the visible screen. Each test enters the city as a fresh actor whose record may first be edited
 * by a setup callback. It then clicks through a job and checks two things: the server-side record,
 * read under the store lock via Record, Held or HeldItems, and the texts the client shows. The
 * helpers rely on EnterWorld having set m_actor first.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

namespace Program.Tests
{
    // The item jobs of a new actor (made as /userMgr/newRole makes it, the record first changed by `setup`), from the
    // main screen: the bag, item detail, selling and crafting, buying gold and stamina, the handbook and the lottery.
    public class ItemTests : Game
    {
        /// <summary>
        /// Server-side actor that the test entered as; it stays null until EnterWorld runs, so
        /// Record, Held and HeldItems fail if called before it.
        /// </summary>
        Actor m_actor;

        void EnterWorld(Action<JsonObject> setup = null)
        {
            // The callback hands the record's Props to setup; with no setup the record stays as
            // the server made it.
            m_actor = EnterCityAs("u1", "Tester", a => setup?.Invoke(a.Props));
            // Gives the client a second after entry before any click is typed.
            Type("wait 1");
        }

        int Record(string path)
        {
            // The store is shared with the server, which handles requests alongside the test, so
            // reads take its lock to avoid racing a request being applied.
            lock (server.Store) return Rewards.Int(m_actor, path);
        }

        // the number of the item the actor's record holds, over its stacks
        int Held(string id)
        {
            lock (server.Store) return ItemPaths.Count(m_actor, id);
        }

        // the stack items.<uid> of count of the item id
        static void Item(JsonObject p, string uid, string id, int count)
        {
            // Replaces any stack with the same uid, and needs the record to already hold an items
            // object, because p["items"] is indexed directly.
            p["items"][uid] = new JsonObject { ["uid"] = uid, ["id"] = id, ["count"] = count };
        }

        /// <summary>
        /// Every click is followed by a wait, half a second by default; tests pass longer waits
        /// where a server round trip must finish before the next check.
        /// </summary>
        static void Click(string path, float wait = 0.5f)
        {
            Type("click " + path);
            Type("wait " + wait);
        }

        [Fact]
        public void SellingAnItemRaisesMoney()
        {
            EnterWorld();
            Click("MainUI/UI/Item", 1);
            Click("PacketUI/UI/Packet/list/0/vb");
            Assert.Contains("ItemDetailUI/UI/EquipName \"Small Exp Potion\"", Type("ui"));
            Click("ItemDetailUI/UI/SaleBtn");
            Click("SaleItemUI/UI/SelectNum/Plus");
            // Plus raises the quantity to sell, and the panel shows the 20 money the sale will
            // pay.
            Assert.Contains("SaleItemUI/UI/CurPrice/CanGetPanel/XLayout/money_count/Value \" X 20\"", Type("ui"));
            Click("SaleItemUI/UI/SaleBtn", 1);

            // Money rises by the 20 shown, from 1000 to 1020, and the potion count drops by the
            // quantity sold to 3.
            Assert.Equal(1020, Record("money"));
            Assert.Equal(3, Held("exp_item_1"));
            string screen = Type("ui");
            Assert.Contains("SystemBar/UI/ResourceBar/money \"1020\"", screen);
            Assert.Contains("ItemDetailUI/UI/ItemCount \"You have 3\"", screen);
            // The sale dialog closes after selling, while the detail screen stays open with its
            // count refreshed.
            Assert.False(UIMgr.instance.IsUIActive("SaleItemUI"));
        }

        [Fact]
        public void CraftingTakesTheMaterialsAndIsRefusedWithoutThem()
        {
            EnterWorld();
            Click("MainUI/UI/Item", 1);
            Click("PacketUI/UI/Category/equip");
            Click("PacketUI/UI/Packet/list/0/vb");
            Assert.Contains("ItemDetailUI/UI/FuncBtn/Label \"Craft\"", Type("ui"));
            Click("ItemDetailUI/UI/FuncBtn");
            // "10/3" reads as 10 held against 3 needed; crafting then leaves 10 - 3 = 7, and the
            // money falls from 1000 to 900.
            Assert.Contains("EquipCompoundUI/UI/CompoundContent/MaterialItemList/0/num \"10/3\"", Type("ui"));
            Click("EquipCompoundUI/UI/CompoundContent/CompoundBtn", 2);

            Assert.Contains("\"Crafted!\"", Type("ui"));
            Assert.Equal(1, Held("equip_1"));
            Assert.Equal(7, Held("material_1"));
            Assert.Equal(900, Record("money"));

            // the armour needs leather the actor lacks; the leather's source lists the levels that drop it
            Click("EquipCompoundUI/UI/Close");
            // The armour is the second row of the equip category.
            Click("ItemDetailUI/UI/Close");
            Click("PacketUI/UI/Packet/list/1/vb");
            Click("ItemDetailUI/UI/FuncBtn");
            Click("EquipCompoundUI/UI/CompoundContent/CompoundBtn");
            Assert.Contains("\"Not enough materials.\"", Type("ui"));
            Assert.Equal(0, Held("equip_2"));
            // A refused craft takes neither money nor materials.
            Assert.Equal(900, Record("money"));
            // Clicking the missing material switches the panel to that material's sources.
            Click("EquipCompoundUI/UI/CompoundContent/MaterialItemList/0/vb");
            Assert.Contains("EquipCompoundUI/UI/SourceContent/DropLevelList/0/Name \"Wolf Trail\"", Type("ui"));
        }

        // Two Iron Swords (3 ore each) and 5 more ore make a Knight's Blade: each missing sword must be craftable, and
        // a sword or the ore counted for one need is not counted again for another. The server crafts the same way.
        [Theory]
        [InlineData(0, 10, false)]
        [InlineData(0, 11, true)]
        [InlineData(1, 8, true)]
        public void KnightsBladeNeedsEveryMissingSwordCraftable(int swords, int ore, bool can)
        {
            // A worked example of the material count: with no sword, 2 × 3 + 5 = 11 ore are
            // needed, so 10 fails and 11 succeeds. With one sword, 3 + 5 = 8 ore are needed.
            EnterWorld(p => { p["money"] = 5000; Item(p, "i3", "material_1", ore); if (swords > 0) Item(p, "s1", "equip_1", swords); });
            // The client's own check must agree with what the server then does with the same
            // request.
            Assert.Equal(can, GlobalManager.main_actor.GetItemController().IsCanCompound("equip_3"));

            // Sends the craft request directly, without going through the crafting screen.
            GlobalManager.requestMgr.Request("/item/compound", JsonTree.Create("item_id", "equip_3"));
            Type("wait 1");
            Assert.Equal(can ? 1 : 0, Held("equip_3"));
            // On success every ore and sword given is used up, because each row is supplied with
            // exactly the amount needed.
            Assert.Equal(can ? 0 : ore, Held("material_1"));
            Assert.Equal(can ? 0 : swords, Held("equip_1"));
            Assert.Equal(can ? 5000 - 500 : 5000, Record("money"));
        }

        [Fact]
        public void ItemSourceListsTheLevelsThatDropItOrSaysWhereItIsFound()
        {
            EnterWorld();
            UIItemOutput.ShowItemOutputUI("material_2");
            Type("wait 0.5");
            string screen = Type("ui");
            // material_2 drops in two levels, listed in order.
            Assert.Contains("ItemOutputUI/UI/DropLevelList/0/Name \"Wolf Trail\"", screen);
            Assert.Contains("ItemOutputUI/UI/DropLevelList/1/Name \"Alpha Wolf\"", screen);

            Click("ItemOutputUI/UI/Close");
            UIItemOutput.ShowItemOutputUI("material_3");
            Type("wait 0.5");
            screen = Type("ui");
            // material_3 has no drop levels, so a description is shown in place of the list.
            Assert.Contains("ItemOutputUI/UI/DropSourceDesc \"Sold by travelling merchants.\"", screen);
            Assert.DoesNotContain("DropLevelList/0", screen);
        }

        [Fact]
        public void GoldIsBoughtWithDiamondsUntilTheDaysPurchasesAreUsedUp()
        {
            EnterWorld(p => p["vip"]["buy_money_times"] = 2);
            Click("MainUI/UI/ResourceBar/add_money");
            string screen = Type("ui");
            // Two of the three purchases of the day are already used; the price shown is 40
            // diamonds.
            Assert.Contains("BuyMoneyUI/UI/buy_times \"2/3\"", screen);
            Assert.Contains("BuyMoneyUI/UI/diamond_count \"40\"", screen);
            // 1000 * (1 + level 1 / 10) * (1 + 2 bought / 10)
            Assert.Contains("BuyMoneyUI/UI/money_count \"1320\"", screen);
            Click("BuyMoneyUI/UI/buy", 1);

            // 1000 + 1320 gold; diamonds go 100 - 40 = 60; the count of purchases reaches the
            // limit of 3.
            Assert.Equal(2320, Record("money"));
            Assert.Equal(60, Record("diamond"));
            Assert.Equal(3, Record("vip.buy_money_times"));
            Assert.Contains("MainUI/UI/ResourceBar/money \"2320\"", Type("ui"));

            Click("BuyMoneyUI/UI/Close");
            Click("MainUI/UI/ResourceBar/add_money");
            // With 3/3 used, the button shows a message and the purchase dialog does not open.
            Assert.Contains("\"No purchases left today.\"", Type("ui"));
            Assert.False(UIMgr.instance.IsUIActive("BuyMoneyUI"));
        }

        [Fact]
        public void StaminaIsBoughtAfterThePriceIsAgreedAndRefusedWithoutDiamonds()
        {
            EnterWorld(p => p["diamond"] = 30);
            Click("MainUI/UI/ResourceBar/add_stamina");
            // Stamina is bought only after this confirmation; 30 diamonds cover one purchase at
            // 20.
            Assert.Contains("MessageBoxUI/UI/msg \"Buy 60 stamina for 20 diamonds? (nation bonus 0, bought 0 times today)\"", Type("ui"));
            Click("MessageBoxUI/UI/ok", 1);
            // Stamina goes 60 + 60 = 120 and diamonds go 30 - 20 = 10.
            Assert.Equal(120, Record("stamina"));
            Assert.Equal(10, Record("diamond"));
            Assert.Contains("MainUI/UI/ResourceBar/stamina \"120\"", Type("ui"));

            Click("MainUI/UI/ResourceBar/add_stamina");
            Click("MessageBoxUI/UI/ok", 1);
            // 10 diamonds are short of 20, so the second purchase is refused, and neither the
            // stamina nor the count of purchases changes.
            Assert.Contains("MessageBoxUI/UI/msg \"Not enough diamonds.\"", Type("ui"));
            Assert.Equal(120, Record("stamina"));
            Assert.Equal(1, Record("vip.buy_stamina_times"));
        }

        [Fact]
        public void HandbookBoxIsExchangedForOneOfEachKindItNeeds()
        {
            EnterWorld(p => Item(p, "f1", "finding_1", 1));
            Click("MainUI/UI/hand_book", 1);
            string screen = Type("ui");
            // The guide point on category 1 marks a box of that type as ready to take.
            Assert.Contains("HandbookUI/UI/type_category/1/GuidePoint", screen);
            Assert.Contains("HandbookUI/UI/finding_progress/Label \"1/3\"", screen);
            Click("HandbookUI/UI/reward_1/box");
            Assert.Contains("ExchangeUI/UI/reward_layout/XLayout/XLayout/money_count/Value \" X 500\"", Type("ui"));
            Click("ExchangeUI/UI/exchange", 1);

            // The exchange pays 500 (1000 to 1500) and takes the finding it needs.
            Assert.Equal(1500, Record("money"));
            Assert.Equal(0, Held("finding_1"));
            Assert.Contains("FlowTipUI/flow_resource_tip/money_count/value \"500\"", Type("ui"));
            // An empty string means no handbook type is left to take.
            Assert.Equal("", GlobalManager.main_actor.GetHandbookController().GetCanTakeHandbookType());
        }

        // a handbook is found by its id within its type: the Mountain relics (id 2) are of type 1 as well
        [Fact]
        public void HandbookTypeCanBeTakenFromAnyOfItsBooks()
        {
            EnterWorld(p => Item(p, "f4", "finding_4", 1));
            Assert.Equal("1", GlobalManager.main_actor.GetHandbookController().GetCanTakeHandbookType());
            // The guide key for type 1's box follows the same check.
            Assert.True(GlobalManager.main_actor.GetGuideController().IsNeedHandle("actor.handbook.box.1"));
        }

        // the rewards revealed one by one, with the finding screens the reveal stops for clicked away; then OK
        static string CloseBoxReward()
        {
            string screen;
            // Polls up to 20 times, half a second apart, until the OK button shows. If it never
            // shows, the method still clicks OK and returns the last dump.
            for (int i = 0; i < 20 && !(screen = Type("ui")).Contains("BoxRewardUI/UI/FuncBtn/OK button"); ++i)
            {
                // Finding screens can interrupt the reveal, and the reveal only goes on once they
                // are closed.
                if (UIMgr.instance.IsUIActive("FindingUI")) Type("click FindingUI/UI/Close");
                Type("wait 0.5");
            }
            // The dump is taken before OK closes the reward screen, so callers can check the
            // reward list and cost.
            screen = Type("ui");
            Click("BoxRewardUI/UI/FuncBtn/OK");
            return screen;
        }

        int HeldItems()
        {
            // Sums count over every stack in the record, whatever its id, so lottery draws can be
            // checked without knowing which items they give.
            lock (server.Store) return ((JsonObject)m_actor.Props["items"]).Sum(kv => GameConfig.Int(kv.Value["count"]));
        }

        [Fact]
        public void LotteryDrawsOnceForFreeThenTenTimesForItsPrice()
        {
            EnterWorld();
            int items = HeldItems();
            Click("MainUI/UI/Lottery", 1);
            // Five free gold draws a day, none used yet.
            Assert.Contains("LotteryUI/UI/lottery_money/free_area/cd_area/no_cd/free_times \"5/5\"", Type("ui"));
            Click("LotteryUI/UI/lottery_money/buy", 1);
            Assert.Contains("BoxRewardUI/UI/Title \"Gold draw\"", Type("ui"));
            CloseBoxReward();
            // The free draw costs no money and uses one of the free draws.
            Assert.Equal(1000, Record("money"));
            Assert.Equal(4, Record("lottery.money.free_times"));
            // A single draw adds one or two items to the total.
            Assert.InRange(HeldItems(), items + 1, items + 2);
            // Once a free draw is used, the single-draw button shows its price of 100.
            Assert.Contains("LotteryUI/UI/lottery_money/once_price/lbl_money_count_once \"100\"", Type("ui"));

            Click("LotteryUI/UI/lottery_money/buy_ten", 1);
            string screen = CloseBoxReward();
            // Ten draws cost 900, which leaves 1000 - 900 = 100. The tenth row of the list shows
            // that ten rewards were revealed.
            Assert.Contains("BoxRewardUI/UI/FuncBtn/CostResource/Value \"900\"", screen);
            Assert.Contains("BoxRewardUI/UI/ItemScrollPanel/Scroll/ItemList/9/Info", screen);
            Assert.Equal(100, Record("money"));
            Assert.InRange(HeldItems(), items + 11, items + 22);
            // A paid draw leaves the count of free draws alone.
            Assert.Equal(4, Record("lottery.money.free_times"));

            Click("LotteryUI/UI/lottery_money/buy_ten");
            // 100 money cannot pay 900, and the balance is unchanged.
            Assert.Contains("\"Not enough money.\"", Type("ui"));
            Assert.Equal(100, Record("money"));
        }

        // the system bar the bag closed with comes back with the lottery, and leads back from it
        [Fact]
        public void LotteryOpenedAfterTheBagKeepsItsWayBack()
        {
            EnterWorld();
            Click("MainUI/UI/Item", 1);
            // Back from the bag returns to the main screen; the lottery then opens with the system
            // bar again.
            Click("SystemBar/UI/Back", 1);
            Click("MainUI/UI/Lottery", 1);
            Click("SystemBar/UI/Back", 1);
            // The second Back leads from the lottery to the main screen, not to the bag.
            Assert.True(UIMgr.instance.IsUIActive("MainUI"));
            Assert.False(UIMgr.instance.IsUIActive("LotteryUI"));
        }

        // a new actor's 100 diamonds pay for no draw, but its first diamond draw is free; it comes with its gift
        [Fact]
        public void FreeDiamondDrawNeedsNoDiamondsAndStartsItsCooldown()
        {
            EnterWorld();
            Click("MainUI/UI/Lottery", 1);
            Click("LotteryUI/UI/lottery_diamond/buy", 1);
            // The first diamond draw comes with one sweep ticket as a gift.
            Assert.Contains("BoxRewardUI/UI/GiftItems/GiftItemList/0/vb/RbText \"1\"", Type("ui"));
            CloseBoxReward();
            // The free draw leaves the starting 100 diamonds untouched.
            Assert.Equal(100, Record("diamond"));
            Assert.Equal(1, Held("sweep_ticket"));
            // The cooldown shown is just under 48 hours once the free draw has been used.
            Assert.Contains("LotteryUI/UI/lottery_diamond/free_area/in_cd/times_cd \"47:59:", Type("ui"));
            Assert.DoesNotContain("first_lottery_tip", Type("ui"));

            Click("LotteryUI/UI/lottery_diamond/buy");
            Assert.Contains("\"Not enough diamonds.\"", Type("ui"));
            // The refused draw adds no second gift.
            Assert.Equal(1, Held("sweep_ticket"));
        }
    }
}
