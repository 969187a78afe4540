/*
 * Moves a Rigidbody character each physics step along a requested direction, plus a small random
 * sway. It uses rings of horizontal raycasts to push the body out of walls and a downward raycast
 * to stand it on ground or let it fall. SetMovement stores the direction. FixedUpdate eases the
 * sway offset and calls Move, which computes the next position and applies it with MovePosition.
 * Update refreshes the sway target on a timer and passes the direction's length to every assigned
 * Animator.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PlayerMotor : MonoBehaviour
{
    public LayerMask colMask = 0;
    public LayerMask groundMask = 0;
    
    [Space]
    public float moveSpeed = 0.05f;
    public float playerRadius = 0.5f;
    public float playerHeight = 2;
    public Vector3 centerOffset = Vector3.zero;
    public int rayCount = 5;
    public int heightRayCount = 5;
    
    [Space]
    public Transform rotationObject = null;
    
    [Space]
    public float drunkness = 0.05f;
    public float drunkLerp = 0.5f;
    public float drunkResetTime = 0.5f;
    private Vector3 drunkPos = Vector3.zero;
    private Vector3 targetDrunkPos = Vector3.zero;
    private float drunkTime = 1;
    
    private Vector3 movementDirection = Vector3.zero;
    private Rigidbody rb = null;

    private bool grounded = false;

    private Vector3 targetLookRotation = Vector3.zero;
    public Animator[] anim = null;
    
    private void Start()
    {
        // Starts the sway timer at its base period; each later refresh adds up to ±0.1 s of random
        // jitter.
        drunkTime = drunkResetTime;
        rb = GetComponent<Rigidbody>();

        drunkPos = new Vector3(Random.Range(-drunkness, drunkness), 0, Random.Range(-drunkness, drunkness));
    }

    private void Update()
    {
        drunkTime -= Time.deltaTime;
        if(drunkTime <= 0)
        {
            drunkTime = drunkResetTime + Random.Range(-0.1f, 0.1f);
            // Each refresh picks a horizontal target with X and Z in [-drunkness, drunkness]; Y
            // stays 0, so sway never lifts or lowers the body.
            drunkPos = new Vector3(Random.Range(-drunkness, drunkness), 0, Random.Range(-drunkness, drunkness));
        }

        // anim must be assigned, even as an empty array, because foreach over null throws.
        foreach(Animator a in anim)
        {
            a.SetFloat("Walk", movementDirection.magnitude);
        }
    }
    
    private void FixedUpdate()
    {
        // Eases the applied sway toward its target by drunkLerp each fixed step; with drunkLerp
        // 0.5 the remaining gap halves every step.
        targetDrunkPos = Vector3.Lerp(targetDrunkPos, drunkPos, drunkLerp);
        Move();
    }

    public void Move()
    {   
        // moveSpeed is a distance per fixed step rather than per second, since no time delta
        // scales it.
        Vector3 position = transform.position + movementDirection * moveSpeed +  targetDrunkPos;
        
        float angle = 360f / rayCount;
        // With playerHeight 2 and heightRayCount 5 the spacing is 0.5, so the ray rings sit 0,
        // 0.5, 1, 1.5 and 2 above the bottom; heightRayCount below 2 gives no finite spacing.
        float heightSeperation = playerHeight / (heightRayCount - 1);

        float closestCollision = 9999f;
        Vector3 collisionDir = Vector3.zero;
        
        Vector3 bottom = position + centerOffset + Vector3.down * (playerHeight / 2);
        bool hit = false;
        
        for(int a = 0; a < heightRayCount; a++)
        {
            Vector3 dir = Vector3.right;
            Vector3 pos = bottom + Vector3.up * a * heightSeperation;
            for(int i = 0; i <= rayCount; i++)
            {
                // Turns the ray by 360/rayCount degrees around Y before each cast, sweeping a flat
                // circle of radius playerRadius.
                dir = Quaternion.Euler(0, angle, 0) * dir;
                Debug.DrawRay(pos, dir * playerRadius, Color.red);
                if(Physics.Raycast(pos, dir, out RaycastHit hit1, playerRadius, colMask, QueryTriggerInteraction.Ignore))
                {
                    hit = true;
                    float dist = Vector3.Distance(pos, hit1.point);
                    if(dist < closestCollision)
                    {
                        closestCollision = dist;
                        // Only the nearest hit across all rings is kept, and the push points
                        // opposite the ray that found it.
                        collisionDir = (dir * -1).normalized;
                    }
                }
            }
        }

        if(hit)
        {
            // Pushes out so the nearest hit ends 0.01 beyond the radius: radius 0.5 with a hit at
            // 0.3 moves the body 0.21.
            position += collisionDir * (playerRadius - closestCollision + 0.01f);
        }
        
        Debug.DrawLine(position + centerOffset, position + centerOffset + Vector3.down * playerHeight / 2, Color.blue);
        // The ground ray starts at the body centre and reaches 0.01 past the bottom, so ground
        // just below the feet still counts.
        if(Physics.Raycast(position + centerOffset, Vector3.down, out RaycastHit hit2, playerHeight / 2 + 0.01f, groundMask, QueryTriggerInteraction.Ignore))
        {
            // Snaps the bottom onto the hit point.
            position = hit2.point + Vector3.up * playerHeight / 2 - centerOffset;
            grounded = true;
        }
        else
        {
            grounded = false;
        }

        if(!grounded)
        {
            // Without ground the body sinks a constant 0.1 per fixed step, with no acceleration.
            position += Vector3.down * 0.1f;
        }
        
        rb.MovePosition(position);
        // Turning needs input of length 0.1 or more, which also keeps LookRotation off a zero
        // vector; each step covers 10% of the remaining turn.
        if(movementDirection.magnitude >= 0.1f)
        {
            rotationObject.localRotation = Quaternion.SlerpUnclamped(rotationObject.localRotation, Quaternion.LookRotation(movementDirection), 0.1f);
        }
    }

    public void SetMovement(Vector3 moveDir)
    {
        movementDirection = moveDir;
    }
}
