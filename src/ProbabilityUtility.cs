/*
 * Picks one registered item at random, weighted by its probability: each item owns a consecutive
 * slice of the total, and a random point selects the slice it lands in.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProbabilityUtility<T>
{
    List<KeyValuePair<T, float>> m_Items = new List<KeyValuePair<T, float>>();
    float m_FullChances = 0;

    public void RegisterItem(T item, float probability)
    {
        m_Items.Add(new KeyValuePair<T, float>(item, probability));
        m_FullChances += probability;
    }

    public T PickItem()
    {
        float currentPos = 0;
        float p = Random.Range(0, m_FullChances);

        for (int i = 0; i < m_Items.Count; i++)
        {
            KeyValuePair<T, float> kvp = m_Items[i];
            float chances = kvp.Value;

            // Weights 1 and 3 give slices [0,1) and [1,4), so p = 2.5 picks the second item.
            if (p >= currentPos && p < (currentPos + chances))
                return kvp.Key;

            currentPos += chances;
        }

        return default;
    }
}
