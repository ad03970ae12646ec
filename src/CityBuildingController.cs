/*
 * Handles clicks on a city building. OnClick moves the main camera into its CityBuilding state for
 * this building. OpenUI opens the building's function, preferring state_name, then shop, then
 * ui_name.
 */
using UnityEngine;

// 主城中的建筑：点击后镜头移过去（look_at、camera_pos 子节点），到位后打开建筑的功能：
// ui_name 的界面，或进入 state_name 的游戏状态（探索），或打开 shop 商城
public class CityBuildingController : MonoBehaviour
{
    public string ui_name;
    public string state_name;
    public string shop;

    public void OnClick()
    {
        // 镜头已在另一座建筑上时，重新移向这一座
        GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("CityBuilding", true, false, JsonTree.Create("building", gameObject));
    }

    public void OpenUI()
    {
        if (!string.IsNullOrEmpty(state_name))
        {
            GlobalManager.instance.GotoState(state_name);
        }
        else if (!string.IsNullOrEmpty(shop))
        {
            UIShop.ShowShop(shop);
        }
        else
        {
            // Reached when both state_name and shop are empty.
            UIMgr.instance.ShowUI(ui_name);
        }
    }
}
