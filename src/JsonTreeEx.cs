/*
 * Keeps a static stack of reusable StringBuilders: AllocateSB pops one or creates a new one when
 * the stack is empty.
 */
using System.Collections.Generic;
using System.Text;

public static class JsonTreeEx
{
    static Stack<StringBuilder> s_sbPool = new Stack<StringBuilder>();

    /// <summary>
    /// 分配StringBuilder
    /// </summary>
    public static StringBuilder AllocateSB()
    {
        if (s_sbPool.Count > 0)
        {
            return s_sbPool.Pop();
        }
        return new StringBuilder();
    }

    /// <summary>
    /// 回收StringBuilder，内容清空
    /// </summary>
    public static void FreeSB(StringBuilder sb)
    {
        // Clearing before pushing means a builder handed out again by AllocateSB starts with no
        // leftover text.
        sb.Length = 0;
        s_sbPool.Push(sb);
    }
}
