using UnityEngine;

public class IOTLoading : MonoBehaviour
{float timer;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The image steps 30° at a time, 12 steps per second, instead of rotating smoothly.
        timer += Time.deltaTime * 12;
        transform.localRotation = Quaternion.Euler(0f,0,-30*(int)(timer));
        if(timer>= int.MaxValue)
        {
            timer = 0;
        }
    }
}
