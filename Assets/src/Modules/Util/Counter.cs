/*
 * A countdown for waiting on several jobs: Check turns true once Decrease has taken the count to
 * zero or below, and Increase adds more.
 */
using UnityEngine;

public class Counter
{
    int count = 0;

    public Counter(int _count)
    {
        count = _count;
    }

    public void Increase()
    {
        count++;
    }

    public void Decrease()
    {
        count--;
    }

    public bool Check
    {
        get
        {
            return (count <= 0);
        }
    }
}
