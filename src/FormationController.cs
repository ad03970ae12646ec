using System.Collections.Generic;
using UnityEngine;

// 玩家（战斗一方）的阵型：上阵的英雄
public class FormationController : XSmartBehaviour
{
    private List<GameObject> m_heros = new List<GameObject>();

    public List<GameObject> GetHeros()
    {
        return m_heros;
    }
}
