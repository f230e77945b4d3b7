/*
 * UI particle that, every 0.03 seconds, drifts toward its parent's origin, is pushed apart from
 * overlapping particles registered in the same ParticalContenter, and is clamped inside
 * contenterImg's size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ParticleMovement : MonoBehaviour
{
    Vector3 dirForce = Vector3.zero;

    public ParticalContenter particalContenter;
    public Image contenterImg;
    public float size;

    Image particleImg;

    /// <summary>
    /// particalContenter must be assigned before this call, and the coroutine needs the GameObject
    /// to be active.
    /// </summary>
    public void Setup()
    {
        particalContenter.particleMovementList.Add(this);
        particleImg = GetComponent<Image>();
        StartCoroutine(UpdatePos());
    }


    IEnumerator UpdatePos()
    {
        while (true)
        {
            // The pull toward the origin is one fiftieth of the offset per step: at (100, 0) the
            // particle moves by (-2, 0).
            dirForce = (-particleImg.rectTransform.localPosition / 50f);
            Vector3 nextPos = particleImg.rectTransform.localPosition + dirForce;
            // The list includes this particle; its distance to itself is 0, and normalizing the
            // zero vector gives zero, so it adds no push.
            foreach (ParticleMovement p in particalContenter.particleMovementList)
            {
                if (Vector3.Distance(p.GetImg().rectTransform.localPosition, particleImg.rectTransform.localPosition) < ((p.size + size) / 2f))
                {
                    // The push is a quarter of the overlap: sizes 20 and 20 at distance 12 overlap
                    // by 8, moving this particle 2 units away.
                    nextPos -= ((p.GetImg().rectTransform.localPosition - particleImg.rectTransform.localPosition).normalized * (((p.size + size) / 2f) - Vector3.Distance(p.GetImg().rectTransform.localPosition, particleImg.rectTransform.localPosition)) / 4);
                }
            }

            // Keeps the particle's edge inside the container: a width of 200 and a size of 20
            // bound x to -90 through 90.
            if (nextPos.x > ((contenterImg.rectTransform.sizeDelta.x / 2) - (size / 2)))
            {
                nextPos.x = ((contenterImg.rectTransform.sizeDelta.x / 2) - (size / 2));
            }
            if (nextPos.x < ((-contenterImg.rectTransform.sizeDelta.x / 2) + (size / 2)))
            {
                nextPos.x = ((-contenterImg.rectTransform.sizeDelta.x / 2) + (size / 2));
            }
            if (nextPos.y > ((contenterImg.rectTransform.sizeDelta.y / 2) - (size / 2)))
            {
                nextPos.y = ((contenterImg.rectTransform.sizeDelta.y / 2) - (size / 2));
            }
            if (nextPos.y < ((-contenterImg.rectTransform.sizeDelta.y / 2) + (size / 2)))
            {
                nextPos.y = ((-contenterImg.rectTransform.sizeDelta.y / 2) + (size / 2));
            }
            particleImg.rectTransform.localPosition = nextPos;

            yield return new WaitForSeconds(0.03f);
        }


    }

    public Image GetImg()
    {
        return particleImg;
    }

    public void Dispose()
    {
        StopCoroutine(UpdatePos());
        particalContenter.particleMovementList.Remove(this);
    }
}
