using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Reward wheel of six 60-degree slots, turned about its z axis.
/// </summary>
public class Roulette : MonoBehaviour
{
    const float SPIN_TIME = 2f;
    const int SPIN_TURNS = 3;

    public void ResetAngle()
    {
        transform.localEulerAngles = Vector3.zero;
    }

    public void DoSpin(float angle, Action onComplete)
    {
        StartCoroutine(Spin(angle, onComplete));
    }

    // Whole turns then the angle, slowing down toward the end.
    IEnumerator Spin(float angle, Action onComplete)
    {
        float total = angle - 360f * SPIN_TURNS;
        yield return Util.DoFade(SPIN_TIME, t =>
        {
            transform.localEulerAngles = new Vector3(0f, 0f, total * (1f - (1f - t) * (1f - t)));
        });
        transform.localEulerAngles = new Vector3(0f, 0f, angle);
        if (onComplete != null)
            onComplete();
    }
}
