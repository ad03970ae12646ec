// 物品类型（配置 item.type）；ANY 用于按类型取物品时表示所有类型
public enum ITEM_TYPE
{
    /// <summary>
    /// ANY is zero, so default(ITEM_TYPE) reads as ANY.
    /// </summary>
    ANY = 0,
    CONSUMABLE = 1,
    MATERIAL = 2,
    EQUIP = 3,
    HERO_MEMORY = 4,
    FINDING = 6,
}
