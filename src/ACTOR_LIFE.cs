// 角色对象的生命期：DONT_DELETE 切换场景时保留，SCENE 随场景销毁
public enum ACTOR_LIFE
{
    DONT_DELETE,
    SCENE,
}
