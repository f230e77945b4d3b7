/*
 * Represents a TVOC reading as particle counts in three pools cloned from sample particles.
 * UpdateTVOCParticle splits the value into counts of 10, 50 and 100 pieces, and the Correct
 * methods destroy the oldest clones or add new ones until each pool matches its count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TVOCManager : MonoBehaviour
{
    public Transform Root;
    public ParticleMovement tvoc10Sample;
    public ParticleMovement tvoc50Sample;
    public ParticleMovement tvoc100Sample;
    /// <summary>
    /// Capacity 10 is only an initial size; the queues grow as needed.
    /// </summary>
    Queue<ParticleMovement> tvoc10s = new Queue<ParticleMovement>(10);
    Queue<ParticleMovement> tvoc50s = new Queue<ParticleMovement>(10);
    Queue<ParticleMovement> tvoc100s = new Queue<ParticleMovement>(10);

    public void UpdateTVOCParticle(int value)
    {
        int current100, current50, current10;
        current100 = 0;
        current50 = 0;
        current10 = 0;

        // Readings above 1000 use a fixed 10/6/6 split instead of the breakdown below.
        if (value > 1000)
        {
            value = 0;
            current100 = 6;
            current50 = 6;
            current10 = 6 + 4;
        }
        else
        {
            // Each full 170 adds two 10s, one 50 and one 100, which sum to 170.
            current10 += (value / 170) * 2;
            current50 += (value / 170);
            current100 += (value / 170);

            value -= (value / 170) * 170;

            // The strict comparisons pass an exact 100, 50 or 10 on to smaller pieces. For 400: 2
            // full chunks give 4, 2 and 2 with 60 left, then one more 50, and the final 10 adds
            // one more 10, ending at 5 tens, 3 fifties and 2 hundreds.
            while (value > 100)
            {
                value -= 100;
                current100 += 1;
            }
            while (value > 50)
            {
                value -= 50;
                current50 += 1;
            }
            while (value > 10)
            {
                value -= 10;
                current10 += 1;
            }
            if (value >= 1)
            {
                current10 += 1;
            }
        }



        Correct10Sample(current10);
        Correct50Sample(current50);
        Correct100Sample(current100);

    }

    /// <summary>
    /// 補足數量到目前狀態
    /// </summary>
    void Correct10Sample(int num)
    {
        while (num < tvoc10s.Count)
        {
            // Removes the oldest first; Dispose takes it out of the shared list before the object
            // is destroyed.
            var t = tvoc10s.Dequeue();
            t.Dispose();
            Destroy(t.gameObject);
        }

        while (num > tvoc10s.Count)
        {
            ParticleMovement p = Instantiate(tvoc10Sample, tvoc10Sample.transform.position, tvoc10Sample.transform.rotation, Root);
            // Activated before Setup because a coroutine cannot start on an inactive GameObject.
            p.gameObject.SetActive(true);
            tvoc10s.Enqueue(p);
            p.Setup();
        }
    }

    /// <summary>
    /// 補足數量到目前狀態
    /// </summary>
    void Correct50Sample(int num)
    {
        while (num < tvoc50s.Count)
        {
            var t = tvoc50s.Dequeue();
            t.Dispose();
            Destroy(t.gameObject);
        }

        while (num > tvoc50s.Count)
        {
            ParticleMovement p = Instantiate(tvoc50Sample, tvoc50Sample.transform.position, tvoc50Sample.transform.rotation, Root);
            p.gameObject.SetActive(true);
            tvoc50s.Enqueue(p);
            p.Setup();
        }
    }

    /// <summary>
    /// 補足數量到目前狀態
    /// </summary>
    void Correct100Sample(int num)
    {
        while (num < tvoc100s.Count)
        {
            var t = tvoc100s.Dequeue();
            t.Dispose();
            Destroy(t.gameObject);
        }

        while (num > tvoc100s.Count)
        {
            ParticleMovement p = Instantiate(tvoc100Sample, tvoc100Sample.transform.position, tvoc100Sample.transform.rotation, Root);
            p.gameObject.SetActive(true);
            tvoc100s.Enqueue(p);
            p.Setup();
        }
    }
}
