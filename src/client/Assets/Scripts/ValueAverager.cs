/*
 * Keeps a sliding window of doubles plus a running total, so each added value updates the average
 * without re-summing. The window size is the list's capacity from the constructor, which defaults
 * to 10.
 */
using System.Collections.Generic;
using UnityEngine;

public class ValueAverager
{
    public double average
    {
        get;
        protected set;
    }

    public ValueAverager(int maxValues)
    {
        values = new List<double>(maxValues);
        average = 0;
    }

    public ValueAverager()
    {
        values = new List<double>(10);
        average = 0;
    }

    public void Reset()
    {
        values.Clear();
        total = 0;
        average = 0;
    }

    /// <returns>New average value after adding the value</returns>
    public double AddValue(double value)
    {
        // A full window drops its oldest value first. With capacity 3, the values 2, 4, 6 average
        // 4; adding 8 drops 2, making the total 18 and the average 6.
        if (values.Count == values.Capacity)
        {
            total -= values[0];
            values.RemoveAt(0);
        }

        values.Add(value);
        total += value;
        average = total / values.Count;

        return average;
    }

    public void RemoveLastValue()
    {
        if (values.Count > 0)
        {
            total -= values[values.Count - 1];
            values.RemoveAt(values.Count - 1);
        }

        // The average is recomputed from the running total, and an empty window averages 0.
        average = values.Count > 0 ? total / values.Count : 0;
    }

    public double GetAverage()
    {
        return average;
    }

    public double GetLast()
    {
        if (values.Count != 0)
        {
            return values[values.Count - 1];
        }

        return 0;
    }

    public bool IsFull()
    {
        return values.Count == values.Capacity;
    }

    protected List<double> values;
    protected double total;
}
