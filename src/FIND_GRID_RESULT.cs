// 寻找落脚格子的结果：FOUND 找到可去的空格，OK 已在攻击距离内，NO_SPACE 没有空格
public enum FIND_GRID_RESULT
{
    FOUND,
    OK,
    NO_SPACE,
}
