/*
 * Simulates a springy tilt that pulls an object back upright, while child objects with the same
 * component add weight and leverage. Each FixedUpdate first rotates by the current speed. It then
 * adds torque from the children's weight, a spring term toward zero local X and Z rotation, and a
 * fixed drag, all divided by a torque weight gathered from the children. punch adds a force, and
 * simulateMovement tilts the body against a movement vector.
 */
using UnityEngine;

public class UprightSpring : MonoBehaviour
{
    public float timeScale = 1;
    public float tension = 1;
    public float mass = 1;
    public float angularDrag = 1;
    private Vector3 rotationSpeed = Vector3.zero;
    private Vector3 receivedPunch = Vector3.zero;

    public void punch(Vector3 force)
    {
        // Punches add up until a FixedUpdate gets past the drag check and clears them; the early
        // return there keeps them for the next step.
        receivedPunch += force;
    }

    public void simulateMovement(Vector3 move)
    {
        float cosX = Mathf.Cos(this.transform.rotation.x), cosZ = Mathf.Cos(this.transform.rotation.z);
        
        // The push shrinks as more child mass hangs farther away, since it is 0.2 divided by the
        // torque weight.
        rotationSpeed -= (0.2f / GetCumulatedTorqueWeight(this.gameObject)) * new Vector3(move.z * cosX, 0, -move.x * cosZ);
    }
    
    private void GetCumulatedWeightForces(GameObject body, out Vector3 positional, out Vector3 rotational){
        positional = new Vector3(0, -mass, 0) + receivedPunch;
        rotational = Vector3.zero;
        // Only direct children with an UprightSpring are visited, and each reports its own subtree
        // by recursion, so a child without the component cuts off everything below it.
        foreach(Transform child in body.transform){
            GameObject childBody = child.gameObject;
            UprightSpring spring;
            if(childBody.TryGetComponent<UprightSpring>(out spring)){
                Vector3 cumulatedP, cumulatedR;
                spring.GetCumulatedWeightForces(childBody, out cumulatedP, out cumulatedR);
                Vector3 dir = (body.transform.position - childBody.transform.position).normalized;
                // Only the part of the child's force along the line from child to this body
                // carries into the positional force.
                positional += Vector3.Dot(cumulatedP, dir) * dir;
                
                Quaternion rot = body.transform.rotation;
                
                Vector3 n1 = new Vector3(Mathf.Cos(rot.z), -Mathf.Sin(rot.z), 0);
                Vector3 n2 = new Vector3(0, Mathf.Sin(rot.x), -Mathf.Cos(rot.x));
                
                rotational += 1f/12f * new Vector3(Vector3.Dot(cumulatedP, n2), 0, Vector3.Dot(cumulatedP, n1));
            }
        }
    }
    
    private float GetCumulatedTorqueWeight(GameObject body){
        float cumulatedMass = mass;
        foreach(Transform child in body.transform){
            GameObject childBody = child.gameObject;
            UprightSpring spring;
            if(childBody.TryGetComponent<UprightSpring>(out spring)){
                spring.GetCumulatedMassPoint(childBody, out float childMass, out Vector3 pos);
                // Each child's mass is weighted by the distance of its mass point from this body:
                // mass 1 plus a childless child of mass 2 whose point is 0.5 away gives 2.
                cumulatedMass += childMass * (pos - body.transform.position).magnitude;
            }
        }
        return cumulatedMass;
    }

    private void GetCumulatedMassPoint(GameObject body, out float cumulatedMass, out Vector3 pos){
        cumulatedMass = GetCumulatedMass(body);
        // Averages this body's position and its direct children's positions by mass; deeper
        // descendants are left out.
        pos = (mass / cumulatedMass) * body.transform.position;
        foreach(Transform child in body.transform){
            UprightSpring bodySpring;
            if(child.gameObject.TryGetComponent<UprightSpring>(out bodySpring)){
                pos += (bodySpring.mass / cumulatedMass) * child.position;
            }
        }
    }
    
    private float GetCumulatedMass(GameObject body){
        // This local hides the field and reads the mass of the component on body, which need not
        // be this one.
        float mass = 0;
        if(body.TryGetComponent<UprightSpring>(out UprightSpring bodySpring)){
            mass = bodySpring.mass;
        }
        foreach(Transform child in body.transform){
            UprightSpring childSpring;
            if(child.gameObject.TryGetComponent<UprightSpring>(out childSpring)){
                mass += childSpring.mass;
            }
        }
        return mass;
    }
    
    void FixedUpdate()
    {
        float radTorqueWeight = GetCumulatedTorqueWeight(this.gameObject);
        
        // Rotate takes degrees and uses the speed left from earlier steps, so the force changes
        // below only show on the next step.
        this.transform.Rotate(
            rotationSpeed.x * 10000 * timeScale * Time.deltaTime,
            -this.transform.localRotation.y,
            rotationSpeed.z * 10000 * timeScale * Time.deltaTime
        );
        
        GetCumulatedWeightForces(this.gameObject, out Vector3 cumulatedForces, out Vector3 cumulatedRotationalForces);
        
        rotationSpeed += (cumulatedRotationalForces * 1 / radTorqueWeight) * Time.deltaTime;
        
        Vector3 springForce = new Vector3(
                -transform.localRotation.x,
                0,
                -transform.localRotation.z
            ) * tension;

        float acceleration = 1 / radTorqueWeight;

        Vector3 accelCurrentFrame = acceleration * springForce;

        rotationSpeed += accelCurrentFrame * Time.deltaTime;

        Vector3 angularDragCurrentFrame;
        
        // With angularDrag 1 and torque weight 2 the drag step is 0.005; any slower speed is
        // zeroed instead, so drag never reverses the spin.
        if(rotationSpeed.magnitude > angularDrag / 100 / radTorqueWeight){
            //add angular drag is not over 0
            angularDragCurrentFrame = -rotationSpeed.normalized * angularDrag / 100 / radTorqueWeight;
        }else{
            angularDragCurrentFrame = -rotationSpeed;
            rotationSpeed = Vector3.zero;
            return;
        }

        rotationSpeed += angularDragCurrentFrame;

        receivedPunch = Vector3.zero;
    }
}
