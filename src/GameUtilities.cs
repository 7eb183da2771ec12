/*
 * Computes the launch velocity a projectile of fixed speed needs to meet a target moving at
 * constant velocity, optionally aimed higher against gravity. It solves for the impact time and
 * builds the velocity that covers the distance to the intercept point in that time. The return
 * value says whether a real positive-time intercept exists. If none exists, it uses a randomly
 * guessed time and scales the resulting direction to full speed.
 */
using UnityEngine;


class GameUtilities {
    /// <summary>
    /// Integer Random.Range excludes the maximum, so the guessed impact time is 1, 2, 3 or 4
    /// seconds.
    /// </summary>
    private static float PredictiveAimWildGuessAtImpactTime()
    {
       return Random.Range(1, 5);
    }
    public static bool PredictiveAim(Vector3 muzzlePosition, float projectileSpeed, Vector3 targetPosition, Vector3 targetVelocity, float gravity, out Vector3 projectileVelocity)
    {
        // With muzzle and target at the same point any direction hits, so a random direction at
        // full speed is returned as a success.
        if (muzzlePosition == targetPosition)
        {
            projectileVelocity = projectileSpeed * (Random.rotation * Vector3.forward);
            return true;
        }

        float projectileSpeedSq = projectileSpeed * projectileSpeed; // s^2
        float targetSpeedSq = targetVelocity.sqrMagnitude; // v^2
        float targetSpeed = Mathf.Sqrt(targetSpeedSq);

        Vector3 diff = muzzlePosition - targetPosition; // p_r - p_t
        float diffSpeedSq = diff.sqrMagnitude;
        float diffSpeed = Mathf.Sqrt(diffSpeedSq);
        Vector3 diffDir = diff;
        diffDir.Normalize();
        Vector3 targetDir = targetVelocity;
        targetDir.Normalize();

        bool positiveTimeSolutionExists = true;
        float timeToImpact;

        // Equal speeds cancel the quadratic's leading term, leaving a linear solution that exists
        // only when the target moves toward the muzzle: distance 10 and speed 5 head-on give 0.5 ×
        // 10 / 5 = 1 second.
        if (Mathf.Approximately(projectileSpeedSq, targetSpeedSq))
        {
            // NOTE: same speed, linear solution
            float targDirDotDiffDir = Vector3.Dot(diffDir, targetDir);

            if (targDirDotDiffDir > 0)
            {
                timeToImpact = 0.5f * diffSpeed / (targetSpeed * targDirDotDiffDir);
            }
            else
            {
                positiveTimeSolutionExists = false;
                timeToImpact = PredictiveAimWildGuessAtImpactTime();
            }
        }
        else
        {
            // NOTE: quadratic solution
            float a = projectileSpeedSq - targetSpeedSq;
            float b = 2.0f * diffSpeed * targetSpeed * Vector3.Dot(diffDir, targetDir);
            float c = -diffSpeedSq;

            // The terms come from |targetPosition − muzzlePosition + targetVelocity·t| =
            // projectileSpeed·t; a negative discriminant means the projectile can never catch the
            // target.
            float discriminantSq = b * b - 4.0f * a * c;
            if (discriminantSq < 0)
            {
                positiveTimeSolutionExists = false;
                timeToImpact = PredictiveAimWildGuessAtImpactTime();
            }
            else
            {
                float discriminant = Mathf.Sqrt(discriminantSq);
                // Takes the smallest positive root: a still target 20 units away with speed 10
                // gives roots 2 and −2, so impact is at 2 seconds.
                float ts0 = 0.5f * (-b + discriminant) / a;
                float ts1 = 0.5f * (-b - discriminant) / a;

                timeToImpact = Mathf.Min(ts0, ts1);
                if (timeToImpact < Mathf.Epsilon)
                {
                    timeToImpact = Mathf.Max(ts0, ts1);
                }

                if (timeToImpact < Mathf.Epsilon)
                {
                    positiveTimeSolutionExists = false;
                    timeToImpact = PredictiveAimWildGuessAtImpactTime();
                }
            }
        }

        // Velocity that reaches the target's future position in timeToImpact; in the example above
        // it is 20 / 2 = 10 toward the target.
        projectileVelocity = targetVelocity + (-diff / timeToImpact);
        if (!positiveTimeSolutionExists)
        {
            // A guessed time does not match the projectile speed, so the direction is kept and the
            // length is reset to that speed.
            projectileVelocity = projectileSpeed * projectileVelocity.normalized;
        }

        if (!Mathf.Approximately(gravity, 0.0f))
        {
            // add gravity compensation
            Vector3 gravityVec = gravity * Vector3.down;
            Vector3 gravityErrorVec = 0.5f * gravityVec * timeToImpact;

            const float constantTimeMultiplier = 0.5f;
            float maxSpeedCompensation = projectileSpeed * constantTimeMultiplier;
            // Aims upward by half the gravity drop rate over the flight, capped at half the
            // projectile speed: g 9.8 over 2 seconds gives 9.8, cut to 5 when the speed is 10.
            if (gravityErrorVec.magnitude > maxSpeedCompensation)
            {
                gravityErrorVec = maxSpeedCompensation * gravityErrorVec.normalized;
            }
            projectileVelocity -= gravityErrorVec;
        }

        return positiveTimeSolutionExists;
    }//end of PredictiveAim()
}//end of class
