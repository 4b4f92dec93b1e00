/*
 * Picks one item from a list at random, with a chance proportional to its weight. Negative weights
 * count as zero, both in the total and during the walk. The extension methods call the same logic.
 */
using System.Collections.Generic;
using UnityEngine;

public static class WeightedObjectHelper
{

    public static T get_random_object<T>(IList<T> objects) where T : IWeightedObject
    {
        if (objects.Count <= 0)
        {
            return default(T);
        }

        int max_value = get_total_weight(objects);
        if (max_value == 0)
        {
            return default(T);
        }

        // Range's upper bound is exclusive, so the roll lies in [0, total). Walking the list, the
        // roll first drops below zero inside one item's share. For weights 2, 0, 3 and a roll of
        // 3, the walk goes 1, then 1, then -2, so it picks the third item.
        int current_index = UnityEngine.Random.Range(0, max_value);
        for (int i = 0; i < objects.Count; ++i)
        {
            current_index -= Mathf.Max(objects[i].Weight, 0);

            if (current_index < 0)
            {
                return objects[i];
            }
        }

        return default(T);
    }

    public static int get_total_weight<T>(this IList<T> objects) where T : IWeightedObject
    {
        int weight = 0;
        for (int i = 0; i < objects.Count; i++)
        {
            weight += Mathf.Max(objects[i].Weight, 0);
        }
        return weight;
    }

    public static T get_random_weighted_entry<T>(this IList<T> source) where T : IWeightedObject
    {
        return get_random_object(source);
    }
}
