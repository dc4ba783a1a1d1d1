/*
 * A projectile whose AI aims straight up, then fires OnEnemyProjectileTap repeatedly while a
 * down-left ray from it hits the stage's ship collider. The first hit fires at once and fixes
 * travelTime. Later taps wait for travelTime divided by maxSecondaryProjectiles.
 */
using UnityEngine;

public class SeldeTorProjectileParrot : SeldeTorProjectile
{
    float AITime = 0;
    float travelTime = 0;
    bool firstTime = true;

    public override bool IsMotionless()
    {
        // Counts as motionless only after it has collided.
        return collided;
    }

    public override Vector3 SelectAITarget() 
    {
        Vector3 target = base.SelectAITarget();
        // Keeps the base target's x and pushes y far above any reachable height.
        target.y = 2147483647; // max integer value
        return target;
    }

    public override void EvaluateAI(Vector2 origin, Vector2 target, Vector2 initialVelocity)
    {
        float theta = Mathf.Asin(initialVelocity.normalized.y);
        float estimatedVerticalDistance = (initialVelocity.sqrMagnitude * Mathf.Sin(2 * theta));
        float estimatedVelocityTime = Mathf.Abs(estimatedVerticalDistance/Physics2D.gravity.y);
        Vector2 projectilePosition = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);

        float initialDistance = Mathf.Abs(projectilePosition.x - origin.x);


        estimatedVelocityTime -= initialDistance;

        bool playerTargeted = false;
        // 1.25π radians is 225°, so the ray points down and to the left.
        float rayAngle = Mathf.PI * 1.25f;
        RaycastHit2D[] hit = Physics2D.RaycastAll(projectilePosition, new Vector2(Mathf.Cos(rayAngle), Mathf.Sin(rayAngle)));
        
        foreach (RaycastHit2D obj in hit)
        {   
            if (obj.collider == APBattleStage.GetInstance().ShipCollider)
            {
                playerTargeted = true;
            }
            
        }
        
        //compute the estimated time it will travel in x axis.

        
        if (playerTargeted && firstTime) {
            // Set only on the first detection. For example, 10 divided by an x velocity of 5 gives
            // 2.
            travelTime = Mathf.Abs(estimatedVelocityTime / initialVelocity.x);
        }
        
        if (playerTargeted)
        {
            // With travelTime 2 and maxSecondaryProjectiles 4, a tap fires once AITime exceeds
            // 0.5.
            if (AITime > travelTime/maxSecondaryProjectiles || firstTime)
            {
                OnEnemyProjectileTap();
                AITime = 0;
                firstTime = false;
            }
            else
            {
                // Time only accumulates while the ship is in the ray. It is kept, not reset, when
                // the ship leaves.
                AITime += Time.deltaTime;
            }
        }
        

    }

}
