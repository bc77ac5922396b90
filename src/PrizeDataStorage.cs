/*
 * Builds, on first use, one shared registry of PrizeData assets. Every asset in the "prizes"
 * resource folder goes into an id-keyed map. The two super-final folders each fill an array in
 * load order, and their prizes join the map only when the id is new. Callers reach the registry
 * through Instance, and the id and room lookups both read the map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class PrizeDataStorage
{
    private static PrizeDataStorage _instance;
    public Dictionary<int, PrizeData> prizesMap;
    public PrizeData[] superFinalPrizes;
    public PrizeData[] superFinalPrizesOnline;

    private PrizeDataStorage()
    {
        prizesMap = new Dictionary<int, PrizeData>();
        Object[] objs = Resources.LoadAll("prizes");
        Object[] objs2 = Resources.LoadAll("prizes/SuperPrizes");
        Object[] objs3 = Resources.LoadAll("prizes/SuperPrizesOnline");
        foreach (Object obj in objs)
        {
            var prize = ((PrizeData)obj);
            // A duplicate id in the main folder makes Add throw, and an asset that is not a
            // PrizeData makes the cast throw.
            prizesMap.Add(prize.id, prize);
        }
        int idx = 0;

        superFinalPrizes = new PrizeData[objs2.Length];
        foreach (Object obj in objs2)
        {
            var prize = ((PrizeData)obj);
            // The prize is still stored in the array below, so the array can hold an object other
            // than the one the map keeps for that id.
            if (!prizesMap.ContainsKey(prize.id))
            {
                prizesMap.Add(prize.id, prize);
            }
            superFinalPrizes[idx] = prize;
            idx++;
        }

        idx = 0;
        
        superFinalPrizesOnline = new PrizeData[objs3.Length];
        foreach (Object obj in objs3)
        {
            var prize = ((PrizeData)obj);
            if (!prizesMap.ContainsKey(prize.id))
            {
                prizesMap.Add(prize.id, prize);
            }
            superFinalPrizesOnline[idx] = prize;
            idx++;
        }
    }

    public static PrizeDataStorage Instance
    {
        get
        {
            // The first access pays for loading every prize asset.
            if (_instance == null)
            {
                _instance = new PrizeDataStorage();
            }
            return _instance;
        }
    }

    public Dictionary<int, PrizeData> GetPrizes()
    {
        return prizesMap;
    }

    public PrizeData GetPrize(int id)
    {
        // An unknown id throws KeyNotFoundException from the indexer.
        return prizesMap[id];
    }

    /// <summary>
    /// Scans every map value, so the order follows dictionary enumeration. A room with no prizes
    /// gives an empty array.
    /// </summary>
    public PrizeData[] GetPrizesForRoom(int roomId)
    {
        List<PrizeData> list = new List<PrizeData>();
        foreach (PrizeData prizeData in prizesMap.Values)
        {
            if (prizeData.roomId == roomId) list.Add(prizeData);
        }

        return list.ToArray();
    }
}
