// 挂点：成员名即骨骼/挂点对象名（AnimationController.CheckFindAttach 按名字查找）
public enum ATTACH_POINT
{
    /// <summary>
    /// Members are matched exactly as object names, so their spelling must stay unchanged.
    /// </summary>
    Attach_HitPoint,
    Attach_Top,
    Attach_Bottom,
    Attach_Center,
}
