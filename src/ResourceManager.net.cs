/*
 * A pooled parameter object for target searches. Allocate takes an instance from a static
 * SimplePool, and Free returns it. The constructor calls Reset, so new instances start with the
 * defaults Reset sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FindParam : IResetable
{
	public enum DISTANCES_TYPE
	{
		DIRECTION,
		LINE,
	}

    public Vector3 attackerPos;
    public Vector3 refPos;			// 基准位
    public int near;				// 范围近参考点
    public int far;				// 范围远参考点
    public int num;
    public GameObject self;
    public string attackerCamp;
    public TARGET_CAMP targetCamp;
    public List<int> formationTypes;
    public TARGET_FILTER_TYPE filter;
    public bool includeSelf;
    public Predicate<GameObject> pred;
    public DISTANCES_TYPE distanceType;

    // construction
    public FindParam()
    {
        Reset();
    }

    static SimplePool<FindParam> s_pool = new SimplePool<FindParam>();
    public static FindParam Allocate()
    {
        return s_pool.Allocate();
    }

    public static void Free(FindParam p)
    {
        s_pool.Free(p);
    }

    /// <summary>
    /// Sets every reference field (self, formationTypes, pred) to null so a reused instance holds
    /// none from its last use. Defaults are an empty attacker camp, the enemy target camp, the
    /// random filter and the direction distance type.
    /// </summary>
    public void Reset()
    {
        attackerPos = Vector3.zero;
        refPos = Vector3.zero;
        near = 0;
        far = 0;
        num = 0;
        self = null;
        attackerCamp = string.Empty;
        targetCamp = TARGET_CAMP.ENEMY;
        formationTypes = null;
        filter = TARGET_FILTER_TYPE.RANDOM;
        includeSelf = false;
        pred = null;
        distanceType = FindParam.DISTANCES_TYPE.DIRECTION;
    }
}
