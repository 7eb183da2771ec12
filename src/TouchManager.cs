/*
 * Turns touches into target selection and virtual-joystick driving for the local player's tank. It
 * is a plain class, so whatever owns it must call Update each frame and FixedUpdate each physics
 * step. Update projects a single non-joystick touch onto a ground plane. If a tank other than the
 * local player lies near that point, it hands that tank to the local tank's AI as a target.
 * FixedUpdate turns and drives the local tank from the joystick direction.
 */
using UnityEngine;
using UnityEngine.Networking;

//구 Input Manager
public class TouchManager
{
    private enum STATE
    {
        none,
        dragging,
        drawing,
        positioning,
    };

    private float defaultHeight = 0;
    private Vector2 lastTouchPosition2D;
    private Vector3 touchPosition3D;
    private STATE currentState = STATE.none;

    public void Update()
    {
        bool isTouching = false;
        Vector2 touchPosition = new Vector2(0, 0);
        int touchCount = Input.touchCount;
        // The joystick finger is left out of the count; ended or cancelled touches still count but
        // never set the position, and the last active touch wins.
        foreach (Touch t in Input.touches)
        {
            if (t.fingerId == VirtualJoystickRegion.GetFingerId())
            {
                touchCount--;
                continue;
            }
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                continue;
            isTouching = true;
            touchPosition = t.position;
        }
        // Selection only runs with fewer than two non-joystick touches, so multi-finger gestures
        // are ignored.
        if (isTouching && touchCount < 2)
        {
            Ray ray = Camera.main.ScreenPointToRay(touchPosition);
            touchPosition3D = pickGround(ray);
            // Collider 검사
            if (CameraControl.sInstance != null && GameManager.s_Instance != null)
            {
                GameObject me = GameManager.GetMyObject();
                if (me == null)
                    return;
                float rate = CameraControl.sInstance.size;
                // The pick radius scales with camera size: size 16 gives 16 / 8 = 2 units.
                float radius = 1 * rate / 8;
                var colliders = Physics.OverlapSphere(touchPosition3D, radius, ShellExplosion.TankMask);
                foreach(Collider c in colliders)
                {
                    GameObject go = c.gameObject;
                    TankMovement tm = go.GetComponent<TankMovement>();
                    if (tm == null)
                        continue;
                    if (tm.isLocalPlayer)
                        continue;
                    TankAI ai = me.GetComponent<TankAI>();
                    ai.setTarget(go);
                    // Only the first other tank found becomes the target.
                    return;
                }
            }
            
            
        }
    }

    public void FixedUpdate()
    {
        // process input aand turn car
        ProcessInput();
    }

    Vector3 pickGround(Ray ray)
    {
        //쏠림 방지 평평한 벽 가정,높이는 defaultheight
        Plane plane = new Plane(Vector3.up, -defaultHeight);
        float dist = 0;
        Vector3 hitPoint = Vector3.zero;
        // The plane lies at height defaultHeight; Raycast fails when the ray is parallel to it or
        // meets it behind the camera, and the method then returns Vector3.zero.
        if (plane.Raycast(ray, out dist))
        {
            hitPoint = ray.GetPoint(dist);
        }

        return hitPoint;
    }

    void ProcessInput()
    {
        if (GameManager.s_Instance == null)
            return;
        GameObject myTank = GameManager.GetMyObject();
        if (myTank == null)
            return;
        processVirtualStick();
    }

    void processVirtualStick()
    {
        //Player탱크의 Movement 정보 얻기.
        var tm = GameManager.GetMyObject().GetComponent<TankMovement>();
        float finalAngle = 0;

        if(VirtualJoystickRegion.VJRnormals.x != 0 || VirtualJoystickRegion.VJRnormals.y != 0)
        {
            // Faces along the stick direction laid onto the XZ plane and then turned 90 degrees
            // about Y; tgt is that rotation relative to the tank's current rotation.
            Quaternion targetRotation = Quaternion.LookRotation(new Vector3(VirtualJoystickRegion.VJRnormals.x, 0, VirtualJoystickRegion.VJRnormals.y)) * Quaternion.AngleAxis(90, new Vector3(0, 1, 0));
            Quaternion tgt = targetRotation * Quaternion.Inverse(tm.m_Rigidbody.rotation);
            finalAngle = tm.RotateTo(tgt, true);
        }
        else
        {
            // With the stick centred, turning stops and finalAngle stays 0, so the forward input
            // below is zero too.
            tm.SetTurnInput(0);
        }
        //finalAngle은 가는 각도
        tm.SetMovementInput(finalAngle * VirtualJoystickRegion.VJRnormals.magnitude);
    }
}
