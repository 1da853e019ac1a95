/*
 * Orbits a virtual camera around the CameraOrbit pivot while the left mouse button is held, and
 * glides it back to its start when the button is released. LateUpdate turns the stored pivot
 * offset by the accumulated mouse X. It then moves the camera a fixed fraction toward pivot plus
 * offset and aims it at the pivot. Once the offset is more than 30 degrees from the start
 * direction, _pastEdge stops further turning. Turning resumes when the X sum changes sign or the
 * button is released.
 */
using UnityEngine;

public class RotateCamera : MonoBehaviour
{
    public GameObject virtualCamera;
    public Transform CameraOrbit;
    Vector3 _cameraOffset;
    Vector3 _origPosition;
    Quaternion _origRot;
    Quaternion camTurnAngleX;

    public bool LookAtOrbit;
    public bool RotateAroundOrbit = true;

    float RotationSpeed = 0.8f;
    float SmoothFactor = 0.1f;

    Vector3 velocity = Vector3.zero;

    float xAxis;
    float yAxis;
    public bool _pastEdge = false;
    public bool _negAxis = false;
    public bool _negYAxis = false;

    // Start is called before the first frame update
    void Start()
    {
        _cameraOffset = virtualCamera.transform.position - CameraOrbit.position;
        _origPosition = virtualCamera.transform.position;
        _origRot = virtualCamera.transform.rotation;
    }

    void LateUpdate()
    {
        if (RotateAroundOrbit && Input.GetMouseButton(0) && !_pastEdge)
        {

            xAxis = xAxis + Input.GetAxis("Mouse X");
            xAxis = Mathf.Clamp(xAxis, -2, 2);
            yAxis = yAxis + Input.GetAxis("Mouse Y");
            yAxis = Mathf.Clamp(yAxis, -2, 2);
            // xAxis is a running sum clamped to ±2, and the turn is applied to the already-turned
            // offset every frame. So after a movement, holding the mouse still keeps orbiting at
            // up to 2 × 0.8 = 1.6 degrees per frame.
            camTurnAngleX = Quaternion.AngleAxis(xAxis * RotationSpeed, Vector3.up);
            Quaternion camTurnAngleY = Quaternion.AngleAxis(yAxis * RotationSpeed, Vector3.right);
            _cameraOffset = camTurnAngleX * _cameraOffset;

        }
        else if (!Input.GetMouseButton(0))
        {
            // Rebuilding the offset from the start position makes the Slerp below glide the camera
            // back. The axis sums and the edge flag are reset at the same time.
            _cameraOffset = _origPosition - CameraOrbit.position;
            xAxis = 0;
            yAxis = 0;
            _pastEdge = false;
        }
        
        Vector3 newPos = CameraOrbit.position + _cameraOffset;       
        // The angle is measured around the orbit point; beyond 30 degrees the edge state begins.
        float tempAngle = Vector3.Angle(newPos - CameraOrbit.position, _origPosition - CameraOrbit.position);

        if (tempAngle > 30)
        {
          
            _pastEdge = true;
            if (xAxis < 0)
            {
                _negAxis = true;
            }
            if (xAxis > 0)
            {
                _negAxis = false;
            }
            if (yAxis < 0)
            {
                _negYAxis = true;
            }
            if (yAxis > 0)
            {
                _negYAxis = false;
            }

            Vector3 cameraPosition = virtualCamera.transform.position;
            // Past the edge, the target is pulled toward where the camera already is, with max
            // speed 1, which damps further motion.
            newPos = Vector3.SmoothDamp(newPos, cameraPosition, ref velocity, 0.1f, 1);
            xAxis = xAxis + Input.GetAxis("Mouse X");
            xAxis = Mathf.Clamp(xAxis, -2, 2);
            yAxis = yAxis + Input.GetAxis("Mouse Y");
            yAxis = Mathf.Clamp(yAxis, -2, 2);

            // _negAxis holds the X direction at the moment the edge was crossed, and an X sum of 0
            // leaves it unchanged. Moving the sum to the other sign clears _pastEdge, so turning
            // resumes on the next frame.
            if(_negAxis && xAxis > 0)
            {
                _pastEdge = false;
            }
            if (!_negAxis && xAxis < 0)
            {
                _pastEdge = false;
            }

            
        }
        
        // A fraction of 0.1 closes a tenth of the remaining gap per frame, so a camera 10 units
        // away ends up 9 away after one frame. The glide speed therefore depends on frame rate.
        virtualCamera.transform.position = Vector3.Slerp(virtualCamera.transform.position, newPos, (SmoothFactor));

        if (LookAtOrbit || RotateAroundOrbit)
            virtualCamera.transform.LookAt(CameraOrbit);
    }
}
