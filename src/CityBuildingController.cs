using UnityEngine;

// 主城中的建筑：点击后镜头移过去（look_at、camera_pos 子节点），到位后打开建筑的界面
public class CityBuildingController : MonoBehaviour
{
    public string ui_name;

    public void OnClick()
    {
        GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("CityBuilding", JsonTree.Create("building", gameObject));
    }

    public void OpenUI()
    {
        UIMgr.instance.ShowUI(ui_name);
    }
}
